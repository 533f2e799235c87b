/*
 * A window that drives SFCModule: menus pass command names to SFCView.DoAction, each block gets
 * callbacks for ladder text and monitoring, and the File menu loads or saves the block's primitive
 * map as XML or binary. Ladder sections live in a dictionary from step name to text, edited in the
 * side panel, and monitored step states come from two boxes of step names separated by spaces or
 * commas.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SFCModule.Control;
using SFCModule.Model;
using SFCModule.SFC;
using SFCModule.Utility;
using SFCModule.View;

namespace SFCHost
{
    /// <summary>
    /// 宿主示例：代替编程环境加载SFCModule，提供命令菜单、打开保存、语言、监视和梯形图文本
    /// </summary>
    class HostForm : Form
    {
        static readonly string[] DrawCommands = { "DrawStartNode", "DrawCommonNode", "DrawConditionNode", "DrawJumpNode", "DrawEndNode",
            "DrawVertical", "DrawSelectEnter", "DrawSelectExit", "DrawParallelEnter", "DrawParallelExit", "AddBranch", "DeleteBranch",
            "DrawBranchLine", "Delete" };
        static readonly string[] EditCommands = { "Ctrl+C", "Ctrl+X", "Ctrl+V", "Ctrl+Z", "Ctrl+Y", "InsertRow", "InsertColumn", "DeleteRow", "Arrange" };

        SFCView m_view = new SFCView { Dock = DockStyle.Fill };
        TextBox m_onSteps = new TextBox { Dock = DockStyle.Top };
        TextBox m_offSteps = new TextBox { Dock = DockStyle.Top };
        TextBox m_ladder = new TextBox { Dock = DockStyle.Fill, Multiline = true };
        Label m_ladderName = new Label { Dock = DockStyle.Top };
        Dictionary<string, string> m_ladders = new Dictionary<string, string>();

        HostForm()
        {
            Text = "SFCHost";
            Size = new Size(900, 600);
            Panel side = new Panel { Dock = DockStyle.Right, Width = 220 };
            // Docking processes the collection from its end, so the last item takes the outermost
            // edge: top to bottom the panel shows ON:, its box, OFF:, its box and the ladder name,
            // and the ladder text fills the rest.
            side.Controls.AddRange(new System.Windows.Forms.Control[] { m_ladder, m_ladderName, m_offSteps, new Label { Text = "OFF:", Dock = DockStyle.Top },
                m_onSteps, new Label { Text = "ON:", Dock = DockStyle.Top } });
            // Edits are stored under the step name currently shown, and nothing is stored while
            // the name is empty.
            m_ladder.TextChanged += (s, e) => { if (m_ladderName.Text != "") m_ladders[m_ladderName.Text] = m_ladder.Text; };

            MenuStrip menu = new MenuStrip();
            ToolStripMenuItem file = new ToolStripMenuItem("File");
            file.DropDownItems.Add("Open", null, (s, e) => Open());
            file.DropDownItems.Add("Save", null, (s, e) => Save());
            menu.Items.Add(file);
            menu.Items.Add(Commands("Draw", DrawCommands));
            menu.Items.Add(Commands("Edit", EditCommands));
            ToolStripMenuItem language = new ToolStripMenuItem("Language");
            language.DropDownItems.Add("中文", null, (s, e) => SetLanguage(Lang.N_ZH));
            language.DropDownItems.Add("English", null, (s, e) => SetLanguage(Lang.N_EN));
            menu.Items.Add(language);
            ToolStripMenuItem monitor = new ToolStripMenuItem("Monitor") { CheckOnClick = true };
            // CheckOnClick toggles the item, and its checked state switches SFCView.Monitor and
            // with it the poll timer.
            monitor.CheckedChanged += (s, e) => m_view.Monitor = monitor.Checked;
            menu.Items.Add(monitor);

            // By the same docking rule the menu, added last, takes the top, the side panel takes
            // the right, and the view fills what is left.
            Controls.Add(m_view);
            Controls.Add(side);
            Controls.Add(menu);
            MainMenuStrip = menu;
            m_view.SFCBlock = NewBlock();
        }

        ToolStripMenuItem Commands(string text, string[] states)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(text);
            foreach (string state in states)
            {
                // state is the foreach variable, which C# 5 and later captures per iteration, so
                // each item sends its own command name.
                item.DropDownItems.Add(state, null, (s, e) => m_view.DoAction(state));
            }
            return item;
        }

        SFCBlock NewBlock()
        {
            SFCBlock block = new SFCBlock();
            // From the names asked for, keeps those listed in either box and maps them to true
            // when in the ON box; a name in both boxes counts as ON, and the boxes are split again
            // for every name.
            block.GetProcessMonitor = names => names.Where(n => Steps(m_onSteps).Contains(n) || Steps(m_offSteps).Contains(n))
                .ToDictionary(n => n, n => Steps(m_onSteps).Contains(n));
            // Copied and pasted ladder sections go to the dictionary by step name; CopyLad returns
            // false for a step without one.
            block.CopyLad = (string name, out string info) => m_ladders.TryGetValue(name, out info);
            block.PasteLad = (name, info) => m_ladders[name] = info;
            block.ShowLad = name =>
            {
                // Blanking the name first stops the TextChanged raised by the next line from
                // storing the new text under the previous step.
                m_ladderName.Text = "";
                string text;
                m_ladder.Text = m_ladders.TryGetValue(name, out text) ? text : "";
                m_ladderName.Text = name;
            };
            return block;
        }

        static string[] Steps(TextBox box)
        {
            // E.g. "S1, S3 S4" gives S1, S3 and S4, because the empty piece between the comma and
            // the space is dropped.
            return box.Text.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
        }

        void SetLanguage(string nation)
        {
            // Lang is initialised again before the nation is set, then an empty action state is
            // run so the view redraws.
            Lang.Init();
            Lang.Nation = nation;
            m_view.DoAction("");
        }

        void Open()
        {
            OpenFileDialog dialog = new OpenFileDialog { Filter = "SFC (*.xml;*.bin)|*.xml;*.bin" };
            if (dialog.ShowDialog() != DialogResult.OK) return;
            SFCBlock block = NewBlock();
            // Only an extension of exactly ".bin" reads binary, so "a.BIN" is read as XML. The
            // loaded map replaces the new block's map, and a new OperateHistory is built on it.
            block.PrimitiveTree.PrimitiveDic = Path.GetExtension(dialog.FileName) == ".bin"
                ? SaveOpen.OpenProjectBin(dialog.FileName) : SaveOpen.OpenProjectXml(dialog.FileName);
            block.OperateHistory = new OperateHistory(block.PrimitiveTree.PrimitiveDic);
            m_view.SFCBlock = block;
        }

        void Save()
        {
            SaveFileDialog dialog = new SaveFileDialog { Filter = "XML (*.xml)|*.xml|Binary (*.bin)|*.bin" };
            if (dialog.ShowDialog() != DialogResult.OK) return;
            // As in Open, only an extension of exactly ".bin" saves binary, and any other name is
            // written as XML.
            if (Path.GetExtension(dialog.FileName) == ".bin")
                SaveOpen.SaveProjectBin(m_view.SFCBlock.PrimitiveTree.PrimitiveDic, dialog.FileName);
            else
                SaveOpen.SaveProjectXml(m_view.SFCBlock.PrimitiveTree.PrimitiveDic, dialog.FileName);
        }

        /// <summary>
        /// Windows Forms, including the file dialogs, needs a single-threaded apartment thread.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.Run(new HostForm());
        }
    }
}
