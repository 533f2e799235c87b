/*
 * Drives an SFCView hosted in a real, shown form through its command strings and checks the chart,
 * grid cells, dialogs and cell colours that result. Each test selects a rectangle of grid cells
 * and runs DoAction with a command name. Meanwhile a timer answers any modal dialog the command
 * opens. The chart is then read back as one text row per grid row. Each test gets its own form,
 * view and block. The block is bound only after the form is shown, and Dispose closes the form.
 * Tests in the "SFC" collection run one after another, not in parallel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SFCModule.Control.Compile;
using SFCModule.Model;
using SFCModule.SFC;
using SFCModule.View;
using Xunit;
using static SFCModule.Tests.ChartBuilder;

namespace SFCModule.Tests
{
    /// <summary>
    /// The editor's commands through UIAction.Action on a real SFCView in a shown form.
    /// </summary>
    [Collection("SFC")]
    public class ViewTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of the class for every test, so each test starts with a
        /// fresh form, view and empty block.
        /// </summary>
        readonly Form _form = new Form();
        readonly SFCView _view = new SFCView { Dock = DockStyle.Fill };
        readonly SFCBlock _block = new SFCBlock();

        /// <summary>
        /// The view is docked into the form and the form is shown before SFCBlock is set, so the
        /// block is bound to a view that is already visible.
        /// </summary>
        public ViewTests()
        {
            _form.Controls.Add(_view);
            _form.Show();
            _view.SFCBlock = _block;
        }

        public void Dispose()
        {
            // Disposing the form also disposes the view, because the view is one of its child
            // controls.
            _form.Dispose();
        }

        /// <summary>
        /// Reads the block's current primitive dictionary as text rows, the form every Chart
        /// assertion compares against; "S0 C2", for example, is a row with two filled columns.
        /// </summary>
        string[] Chart()
        {
            return Rows(_block.PrimitiveTree.PrimitiveDic);
        }

        /// <summary>
        /// The current cell goes to the first corner, then every cell from column x1 to x2 and row
        /// y1 to y2 inclusive is selected; DGV indexers take the column first. Select(0, 3, 0, 4)
        /// selects rows 3 and 4 of column 0.
        /// </summary>
        void Select(int x1, int y1, int x2, int y2)
        {
            _view.DGV.CurrentCell = _view.DGV[x1, y1];
            for (int x = x1; x <= x2; x++)
                for (int y = y1; y <= y2; y++)
                    _view.DGV[x, y].Selected = true;
        }

        /// <summary>
        /// Runs a command on the selection; answers each modal dialog it opens with the given
        /// result (and number, for the node number dialog) and returns what the dialogs said.
        /// </summary>
        List<string> Do(string state, DialogResult answer = DialogResult.OK, string number = null)
        {
            // Collects, in the order they appear, the message text or class name of each dialog
            // the command opens.
            List<string> met = new List<string>();
            // A WinForms timer fires on the UI thread's message loop, which keeps running while a
            // modal ShowDialog blocks DoAction, so the timer can answer dialogs; it polls every 50
            // ms.
            using (Timer timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    // ToList copies the matching dialogs first, so closing one does not change the
                    // collection being enumerated.
                    foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != _form && f.Modal).ToList())
                    {
                        // A dialog with a private msgbox_text field reports that text; any other
                        // dialog reports its class name, such as "NodeInfoDialog" or
                        // "PasteSectionForm".
                        FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        met.Add(text != null ? (string)text.GetValue(f) : f.GetType().Name);
                        // Every direct text box gets the given number; with the default null, the
                        // Text of a WinForms control becomes empty.
                        foreach (TextBox box in f.Controls.OfType<TextBox>()) box.Text = number;
                        // Setting DialogResult on a modal form closes it and makes its ShowDialog
                        // return this value.
                        f.DialogResult = answer;
                    }
                };
                timer.Start();
                // Runs synchronously; disposing the timer right after means only dialogs opened
                // during this command are answered.
                _view.DoAction(state);
            }
            return met;
        }

        /// <summary>
        /// Selects the rectangle and runs the command; an empty result means no dialog was opened.
        /// </summary>
        List<string> Draw(string state, int x1, int y1, int x2, int y2)
        {
            Select(x1, y1, x2, y2);
            return Do(state);
        }

        [Fact]
        public void DrawNodesAndLines_NumbersAreTheLowestFree()
        {
            Draw("DrawStartNode", 0, 0, 0, 0);
            Draw("DrawConditionNode", 0, 1, 0, 1);
            Draw("DrawCommonNode", 0, 2, 0, 2);
            Draw("DrawVertical", 0, 3, 0, 4);
            Draw("DrawConditionNode", 0, 5, 0, 5);
            Draw("DrawJumpNode", 0, 6, 0, 6);
            Draw("DrawEndNode", 1, 6, 1, 6);
            Draw("DrawCommonNode", 1, 0, 1, 0);
            // Deleting the common node at row 2 frees its number before the same kind of node is
            // drawn there again.
            Draw("Delete", 0, 2, 0, 2);
            Draw("DrawCommonNode", 0, 2, 0, 2);
            // The redrawn node takes number 1 again while the one at (1,0) keeps 2, so the lowest
            // free number is reused; the conditions are numbered J0 and J1 in the order they were
            // drawn.
            Assert.Equal(new[] { "S0 C2", "J0", "C1", "|", "|", "J1", "G0 E0" }, Chart());
            // The grid cell shows this node as "[S1]", which differs from its "C1" text in the
            // chart.
            Assert.Equal("[S1]", _view.DGV[0, 2].Value);
        }

        [Fact]
        public void DrawBranches_AcrossOneRowOnly()
        {
            // A branch covers the selected cells of one row, with end marks at both ends and "-"
            // between them: columns 0..2 give "se< - se>".
            Draw("DrawSelectEnter", 0, 0, 2, 0);
            Draw("DrawSelectExit", 0, 1, 1, 1);
            Draw("DrawParallelEnter", 0, 2, 3, 2);
            Draw("DrawParallelExit", 1, 3, 2, 3);
            Assert.Equal(new[] { "se< - se>", "sx< sx>", "pe< = = pe>", ". px< px>" }, Chart());
            // A one-cell selection is refused with a message and draws nothing.
            Assert.Equal(new[] { "不能只选择一个单元格来创建分支" }, Draw("DrawSelectEnter", 0, 5, 0, 5));
            Assert.Equal(new[] { "分支必须在同一行" }, Draw("DrawParallelExit", 0, 5, 1, 6));
            // Still four rows, so neither refused command changed the chart.
            Assert.Equal(4, Chart().Length);
        }

        [Fact]
        public void Branches_AddDeleteAndExtend()
        {
            Draw("DrawSelectEnter", 0, 0, 3, 0);
            // AddBranch on the inner cell of an existing branch turns its "-" into a branch point
            // "se+".
            Draw("AddBranch", 1, 0, 1, 0);
            Assert.Equal("se< se+ - se>", Chart()[0]);
            // Deleting the branch at its right end, column 3, leaves a two-cell enter whose end
            // mark is now at column 1.
            Draw("DeleteBranch", 3, 0, 3, 0);
            Assert.Equal("se< se>", Chart()[0]);
            // Drawing a line from column 1 to 4 extends the branch to column 4, and column 1
            // becomes a branch point again.
            Draw("DrawBranchLine", 1, 0, 4, 0);
            Assert.Equal("se< se+ - - se>", Chart()[0]);
            // Deleting the branch point at column 1 turns it back into a plain "-".
            Draw("DeleteBranch", 1, 0, 1, 0);
            Assert.Equal("se< - - - se>", Chart()[0]);

            // Column 5 lies outside any branch, so AddBranch is refused; column 2 is only a line
            // segment, so DeleteBranch is refused as well.
            Assert.Equal(new[] { "必须在分支结构中增加分支" }, Draw("AddBranch", 5, 0, 5, 0));
            Assert.Equal(new[] { "必须在分支结构中减少分支" }, Draw("DeleteBranch", 2, 0, 2, 0));
            Draw("DrawParallelEnter", 5, 0, 6, 0);
            // A line joining the select branch end at column 4 to the parallel enter at column 5
            // is refused.
            Assert.Equal(new[] { "不同类型的分支不能合并" }, Draw("DrawBranchLine", 4, 0, 5, 0));
            // Row 2 holds no branch for the line to take its kind from.
            Assert.Equal(new[] { "未知的分支类型" }, Draw("DrawBranchLine", 0, 2, 2, 2));
            // Only the parallel enter drawn at columns 5..6 was added; the refused commands left
            // the row as it was.
            Assert.Equal(new[] { "se< - - - se> pe< pe>" }, Chart());
        }

        [Fact]
        public void DeleteAndRowsAndColumns()
        {
            _block.PrimitiveTree.PrimitiveDic = ChartBuilder.Chart(CompileTests.Linear);
            // Delete clears the cells in rows 1..2 to "." but keeps the rows.
            Draw("Delete", 0, 1, 0, 2);
            Assert.Equal(new[] { "S0", ".", ".", "J1", "G0" }, Chart());
            // InsertRow at row 3 moves J1 and G0 down by one.
            Draw("InsertRow", 0, 3, 0, 3);
            Assert.Equal(new[] { "S0", ".", ".", ".", "J1", "G0" }, Chart());
            // InsertColumn at column 0 shifts every node one column to the right.
            Draw("InsertColumn", 0, 0, 0, 0);
            Assert.Equal(new[] { ". S0", ".", ".", ".", ". J1", ". G0" }, Chart());
            // After row 1 is removed the later rows move up, so DeleteRow at row 4 then removes
            // G0, which was at row 5.
            Draw("DeleteRow", 0, 1, 0, 1);
            Draw("DeleteRow", 0, 4, 0, 4);
            Assert.Equal(new[] { ". S0", ".", ".", ". J1" }, Chart());
        }

        [Fact]
        public void Actions_GrowTheGridToHoldTheChart()
        {
            _block.PrimitiveTree.PrimitiveDic = ChartBuilder.Chart(CompileTests.Linear);
            int rows = _view.DGV.RowCount;
            // Inserting as many rows at the top as the grid had pushes the chart below the grid's
            // former last row.
            for (int i = 0; i < rows; i++) Draw("InsertRow", 0, 0, 0, 0);
            // Linear's row-4 node now sits at row rows + 4 and still shows its text, so the grid
            // grew to hold it.
            Assert.Equal("↓ S0", _view.DGV[0, rows + 4].Value);
            int last = _view.DGV.RowCount - 1;
            // Drawing in the grid's last row makes the grid add more rows below it.
            Draw("DrawEndNode", 1, last, 1, last);
            Assert.Equal("END S0", _view.DGV[1, last].Value);
            Assert.True(_view.DGV.RowCount > last + 1);
        }

        [Fact]
        public void CopyCutPaste_FreshNumbersAndLadderSections()
        {
            // Ladder sections keyed by node name; CopyLad reads the section of a copied node, and
            // PasteLad stores it under the name of the pasted node.
            Dictionary<string, string> ladders = new Dictionary<string, string> { { "S0", "LD X0" }, { "J0", "LD X1" }, { "S1", "OUT Y0" } };
            _block.CopyLad = (string name, out string info) => ladders.TryGetValue(name, out info);
            _block.PasteLad = (name, info) => ladders[name] = info;
            _block.PrimitiveTree.PrimitiveDic = ChartBuilder.Chart("S0", "J0", "C1", "|");
            Draw("Ctrl+C", 0, 0, 0, 3);
            Select(1, 0, 1, 0);
            // Pasting opens one PasteSectionForm, which is answered with OK.
            Assert.Equal(new[] { "PasteSectionForm" }, Do("Ctrl+V"));
            // The pasted nodes get fresh numbers: S2 for S0, J1 for J0 and C3 for C1.
            Assert.Equal(new[] { "S0 S2", "J0 J1", "C1 C3", "| |" }, Chart());
            Assert.Equal("LD X1", ladders["J1"]);
            // After OK, each copied section is stored under the new name: J0's text goes to J1,
            // and S1's text, the section of node C1, goes to S3.
            Assert.Equal("OUT Y0", ladders["S3"]);

            // Cutting rows 2..3 of columns 0..1 removes both rows.
            Draw("Ctrl+X", 0, 2, 1, 3);
            Assert.Equal(new[] { "S0 S2", "J0 J1" }, Chart());
            Select(7, 4, 7, 4);
            Do("Ctrl+V", DialogResult.Cancel);
            // Pasting at (7,4) past the chart's end places the cut nodes there with their names
            // unchanged.
            Assert.Equal(new[] { "S0 S2", "J0 J1", ".", ".", ". . . . . . . C1", ". . . . . . . |" }, Chart());
            // Three original sections plus three pasted ones; the paste answered with Cancel added
            // none.
            Assert.Equal(6, ladders.Count);
        }

        [Fact]
        public void UndoRedo_ByKeys()
        {
            Draw("DrawStartNode", 0, 0, 0, 0);
            Draw("DrawConditionNode", 0, 1, 0, 1);
            Draw("Delete", 0, 0, 0, 0);
            MethodInfo keyDown = typeof(DataGridView).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance);
            // OnKeyDown is protected, so it is called by reflection to make the grid handle Ctrl+Z
            // as a key press.
            keyDown.Invoke(_view.DGV, new object[] { new KeyEventArgs(Keys.Control | Keys.Z) });
            Assert.Equal(new[] { "S0", "J0" }, Chart());
            keyDown.Invoke(_view.DGV, new object[] { new KeyEventArgs(Keys.Control | Keys.Z) });
            // The first undo restores S0, and the second removes J0.
            Assert.Equal(new[] { "S0" }, Chart());
            keyDown.Invoke(_view.DGV, new object[] { new KeyEventArgs(Keys.Control | Keys.Y) });
            keyDown.Invoke(_view.DGV, new object[] { new KeyEventArgs(Keys.Control | Keys.Y) });
            // Two redos reapply the condition node and then the deletion, leaving row 0 empty.
            Assert.Equal(new[] { ".", "J0" }, Chart());
        }

        [Fact]
        public void DoubleClick_ChangesNumberUnlessInUse()
        {
            _block.PrimitiveTree.PrimitiveDic = ChartBuilder.Chart(CompileTests.Linear);
            Select(0, 2, 0, 2);
            // Double-clicking opens NodeInfoDialog; the timer enters 7 and answers OK, which
            // renumbers the row-2 node.
            Assert.Equal(new[] { "NodeInfoDialog" }, Do("DoubleClickCell", number: "7"));
            Assert.Equal("C7", Chart()[2]);
            // Number 0 is already in use, so a message box follows the dialog and the node keeps
            // 7.
            Assert.Equal(new[] { "NodeInfoDialog", "标号已存在，无法完成修改" }, Do("DoubleClickCell", number: "0"));
            Assert.Equal("C7", Chart()[2]);
        }

        [Fact]
        public void Click_RuleCheckAndMonitor()
        {
            string shown = null;
            // Records the node name the view asks to show a ladder for.
            _block.ShowLad = name => shown = name;
            _block.PrimitiveTree.PrimitiveDic = ChartBuilder.Chart(CompileTests.Linear);
            Select(0, 2, 0, 2);
            // OnCellClick is protected and is called by reflection; clicking the row-2 node asks
            // for ladder "S1".
            typeof(DataGridView).GetMethod("OnCellClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(_view.DGV, new object[] { new DataGridViewCellEventArgs(0, 2) });
            Assert.Equal("S1", shown);
            Assert.Equal(RuleErrType.Success, _block.PrimitiveTree.Err.RuleErrType);
            // Deleting G0 at row 4 makes the rule check report LackJumpNode and marks row 3's cell
            // LightCoral.
            Draw("Delete", 0, 4, 0, 4);
            Assert.Equal(RuleErrType.LackJumpNode, _block.PrimitiveTree.Err.RuleErrType);
            Assert.Equal(Color.LightCoral, _view.DGV[0, 3].Style.BackColor);

            // The monitor callback reports only S1 as active.
            _block.GetProcessMonitor = names => names.ToDictionary(n => n, n => n == "S1");
            _view.Monitor = true;
            DateTime end = DateTime.Now.AddSeconds(2);
            while (_view.DGV[0, 2].Style.BackColor != Color.LightGreen && DateTime.Now < end) Application.DoEvents();
            Assert.Equal(Color.LightGreen, _view.DGV[0, 2].Style.BackColor);
            Assert.Equal(Color.LightGray, _view.DGV[0, 0].Style.BackColor);
            // Monitoring is turned off so no updates continue after the test.
            _view.Monitor = false;
        }
    }
}
