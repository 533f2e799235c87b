/*
 * Shows an SFC diagram in an eight-column read-only DataGridView, where each cell shows the
 * primitive stored at that column and row of the block's PrimitiveTree, as a box-drawing glyph or
 * a step label. Cell clicks, the Delete and Ctrl shortcuts, resizing and a newly assigned SFCBlock
 * each become a state string that DoAction hands through ActionEnv to UIAction.Action, after which
 * RefreshView redraws from the tree. While Monitor is on, a 500 ms timer calls
 * UIAction.MonitorProcess and redraws, so step states appear as background colours. The tree's Err
 * point and message are painted last.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SFCModule.Control.UIAction;
using SFCModule.Model;
using SFCModule.SFC;

namespace SFCModule.View
{
    /// <summary>
    /// SFC编辑控件：8列的表格，每个单元格显示一个图元
    /// </summary>
    public class SFCView : UserControl
    {
        /// <summary>
        /// 图元的显示文本
        /// </summary>
        static readonly Dictionary<PrimitiveType, string> LineTexts = new Dictionary<PrimitiveType, string>
        {
            { PrimitiveType.LineSelectEnterLeft, "├" }, { PrimitiveType.LineSelectEnterMiddle, "┬" }, { PrimitiveType.LineSelectEnterRight, "┐" },
            { PrimitiveType.LineSelectExitLeft, "├" }, { PrimitiveType.LineSelectExitMiddle, "┴" }, { PrimitiveType.LineSelectExitRight, "┘" },
            { PrimitiveType.LineParallelEnterLeft, "╞" }, { PrimitiveType.LineParallelEnterMiddle, "╤" }, { PrimitiveType.LineParallelEnterRight, "╕" },
            { PrimitiveType.LineParallelExitLeft, "╞" }, { PrimitiveType.LineParallelExitMiddle, "╧" }, { PrimitiveType.LineParallelExitRight, "╛" },
            { PrimitiveType.LineVerticalBar, "│" }, { PrimitiveType.LineHorizontalBar, "─" }, { PrimitiveType.LineDoubleBar, "═" }
        };

        /// <summary>
        /// RefreshView indexes this map directly, so a MonitorState without an entry here would
        /// throw KeyNotFoundException.
        /// </summary>
        static readonly Dictionary<MonitorState, Color> MonitorColors = new Dictionary<MonitorState, Color>
        {
            { MonitorState.ON, Color.LightGreen }, { MonitorState.OFF, Color.LightGray }, { MonitorState.ERR, Color.Yellow }
        };

        /// <summary>
        /// Null until the host assigns SFCBlock; each use of it in this class checks for null
        /// first.
        /// </summary>
        private SFCBlock m_sfcBlock;
        /// <summary>
        /// Docked at the bottom; it shows the tree's Err.Info and is cleared when no block is set.
        /// </summary>
        private Label m_errInfo = new Label();
        /// <summary>
        /// A Windows Forms timer, so Tick runs on the UI thread and can touch the grid directly;
        /// its Enabled flag is the Monitor state.
        /// </summary>
        private Timer m_monitorTimer = new Timer();

        /// <summary>
        /// 图元表格
        /// </summary>
        public DataGridView DGV { get; private set; }

        /// <summary>
        /// 显示和编辑的SFC块，宿主给出前为null
        /// </summary>
        public SFCBlock SFCBlock
        {
            get { return m_sfcBlock; }
            set
            {
                m_sfcBlock = value;
                // This goes through the same ReSize action that a control resize raises, so
                // UIAction handles the new block before RefreshView redraws it.
                DoAction("ReSize");
            }
        }

        /// <summary>
        /// 监视开关：打开时定时查询步状态并刷新
        /// </summary>
        public bool Monitor
        {
            get { return m_monitorTimer.Enabled; }
            set
            {
                m_monitorTimer.Enabled = value;
                // Turning monitoring off empties the tree's Monitor map, so the last ON/OFF
                // colours do not stay painted after the redraw below.
                if (!value && m_sfcBlock != null) m_sfcBlock.PrimitiveTree.Monitor.Clear();
                RefreshView();
            }
        }

        public SFCView()
        {
            DGV = new DataGridView();
            DGV.Dock = DockStyle.Fill;
            DGV.ReadOnly = true;
            DGV.AllowUserToAddRows = false;
            DGV.AllowUserToResizeRows = false;
            DGV.RowHeadersVisible = false;
            DGV.ColumnHeadersVisible = false;
            DGV.SelectionMode = DataGridViewSelectionMode.CellSelect;
            DGV.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            DGV.ColumnCount = 8;
            DGV.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            // These handlers drop the event's row and column; the actions work from the grid's
            // current cell, as DoAction describes.
            DGV.CellClick += (s, e) => DoAction("ClickCell");
            DGV.CellDoubleClick += (s, e) => DoAction("DoubleClickCell");
            DGV.CellMouseDown += DGV_CellMouseDown;
            DGV.KeyDown += DGV_KeyDown;
            DGV.KeyUp += DGV_KeyUp;
            m_errInfo.Dock = DockStyle.Bottom;
            // 500 ms between monitor polls, and each tick repaints the whole grid.
            m_monitorTimer.Interval = 500;
            m_monitorTimer.Tick += (s, e) =>
            {
                if (m_sfcBlock != null) UIAction.MonitorProcess(m_sfcBlock);
                RefreshView();
            };
            Controls.Add(DGV);
            Controls.Add(m_errInfo);
            Resize += (s, e) => DoAction("ReSize");
        }

        /// <summary>
        /// 对当前选中的单元格执行一个操作（绘图、行列、分支、Arrange等），然后刷新
        /// </summary>
        public void DoAction(string state)
        {
            // The state reaches UIAction through the static ActionEnv rather than as an argument,
            // so SetState must run before Action. An empty string, as the host's language switch
            // sends, still ends in a redraw.
            ActionEnv.SetState(state);
            UIAction.Action(this);
            RefreshView();
        }

        /// <summary>
        /// 右键聚焦单元格，作为粘贴位置
        /// </summary>
        void DGV_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            // This moves the current cell on a right click, so a following paste targets the
            // clicked cell. An index of -1 denotes a header cell and would make the indexer throw.
            if (e.Button == MouseButtons.Right && e.RowIndex >= 0 && e.ColumnIndex >= 0)
            {
                DGV.CurrentCell = DGV[e.ColumnIndex, e.RowIndex];
            }
        }

        void DGV_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                DoAction("Delete");
            }
            else if (e.Control && e.KeyCode == Keys.V)
            {
                // 按住不放时不重复粘贴
                if (ActionEnv.IsCtrlDown_auto && ActionEnv.IsVDown_auto) return;
                // Both flags stay set until KeyUp of V or Ctrl clears them, so auto-repeated
                // KeyDown events while the keys are held are ignored, and releasing either key
                // allows the next paste.
                ActionEnv.IsCtrlDown_auto = true;
                ActionEnv.IsVDown_auto = true;
                DoAction("Ctrl+V");
            }
            else if (e.Control && (e.KeyCode == Keys.C || e.KeyCode == Keys.X || e.KeyCode == Keys.Z || e.KeyCode == Keys.Y))
            {
                // KeyCode converts to its enum name, so Ctrl with C gives "Ctrl+C", the same names
                // the host's Edit menu sends.
                DoAction("Ctrl+" + e.KeyCode);
            }
        }

        void DGV_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.V || e.KeyCode == Keys.ControlKey)
            {
                ActionEnv.IsCtrlDown_auto = false;
                ActionEnv.IsVDown_auto = false;
            }
        }

        /// <summary>
        /// Nodes show their number, e.g. a common node with Num 3 gives "[S3]" and a condition node
        /// gives "┼ J3". node is read only in the node cases, so a line primitive that is not a
        /// GraphicsNode reaches the LineTexts lookup without touching it, and a type missing there
        /// throws.
        /// </summary>
        static string GetText(Primitive primitive)
        {
            GraphicsNode node = primitive as GraphicsNode;
            switch (primitive.Type)
            {
                case PrimitiveType.NodeStart:
                    return "[[S" + node.Num + "]]";
                case PrimitiveType.NodeCommon:
                    return "[S" + node.Num + "]";
                case PrimitiveType.NodeCondition:
                    return "┼ J" + node.Num;
                case PrimitiveType.NodeJump:
                    return "↓ S" + node.Num;
                case PrimitiveType.NodeEnd:
                    return "END S" + node.Num;
                default:
                    return LineTexts[primitive.Type];
            }
        }

        /// <summary>
        /// 重画所有单元格：图元文本、监视颜色和规则错误
        /// </summary>
        public void RefreshView()
        {
            // Every cell is blanked and uncoloured first, so a cell whose primitive was deleted or
            // moved does not keep its old text or colour.
            foreach (DataGridViewRow row in DGV.Rows)
            {
                foreach (DataGridViewCell cell in row.Cells)
                {
                    cell.Value = null;
                    cell.Style.BackColor = Color.Empty;
                }
            }
            // With no block the grid stays empty and the error line is cleared.
            if (m_sfcBlock == null)
            {
                m_errInfo.Text = "";
                return;
            }
            PrimitiveTree tree = m_sfcBlock.PrimitiveTree;
            foreach (KeyValuePair<Point, Primitive> kvp in tree.PrimitiveDic)
            {
                // Keys are X = column and Y = row, e.g. point (2,5) fills column 2 of row 5;
                // points beyond the current row or column count are skipped instead of throwing.
                if (kvp.Key.Y < DGV.RowCount && kvp.Key.X < DGV.ColumnCount) DGV[kvp.Key.X, kvp.Key.Y].Value = GetText(kvp.Value);
            }
            foreach (KeyValuePair<Point, MonitorState> kvp in tree.Monitor)
            {
                // Monitor colours are painted after the texts, and the error colour below can
                // overwrite one of them.
                if (kvp.Key.Y < DGV.RowCount && kvp.Key.X < DGV.ColumnCount) DGV[kvp.Key.X, kvp.Key.Y].Style.BackColor = MonitorColors[kvp.Value];
            }
            // A negative X or Y in Err.XY marks no cell, but Err.Info is shown either way.
            Point err = tree.Err.XY;
            if (err.X >= 0 && err.Y >= 0 && err.Y < DGV.RowCount && err.X < DGV.ColumnCount) DGV[err.X, err.Y].Style.BackColor = Color.LightCoral;
            m_errInfo.Text = tree.Err.Info;
        }
    }
}
