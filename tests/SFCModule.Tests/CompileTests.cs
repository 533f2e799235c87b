/*
 * Runs the SFC rule check, save and open, arrange and monitor on charts drawn as text rows. Block
 * wraps a ChartBuilder dictionary in an SFCBlock, and results are compared as rows, error cells
 * and messages, or monitor states. The SFC collection keeps these tests from running in parallel
 * with other tests in that collection, which matters because one test changes the static language
 * setting.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using SFCModule.Control;
using SFCModule.Control.Compile;
using SFCModule.Control.UIAction;
using SFCModule.Model;
using SFCModule.SFC;
using SFCModule.Utility;
using Xunit;
using static SFCModule.Tests.ChartBuilder;

namespace SFCModule.Tests
{
    /// <summary>
    /// Rule check, save/open, arrange and monitor through SFCBlock, SaveOpen, HandleNodeTree and UIAction.
    /// </summary>
    [Collection("SFC")]
    public class CompileTests
    {
        /// <summary>
        /// Start, condition, step, condition, then a jump back to 0: the smallest chart here that
        /// passes.
        /// </summary>
        public static readonly string[] Linear = { "S0", "J0", "C1", "J1", "G0" };

        /// <summary>
        /// A two-way select branch followed by a two-way parallel branch, each opened and closed by
        /// its left and right bar pieces.
        /// </summary>
        public static readonly string[] Branches =
        {
            "S0", "se< se>", "J0 J1", "C1 C2", "J2 J3", "sx< sx>", "C3", "J4", "pe< pe>", "C4 C5", "px< px>", "J5", "G0"
        };

        static SFCBlock Block(Dictionary<Point, Primitive> dic)
        {
            // The dictionary goes into the block's tree as given, so the caller's reference sees
            // whatever the block changes.
            SFCBlock block = new SFCBlock();
            block.PrimitiveTree.PrimitiveDic = dic;
            return block;
        }

        static RuleErr Check(params string[] rows)
        {
            SFCBlock block = Block(Chart(rows));
            // CheckRule reports through PrimitiveTree.Err rather than a return value.
            block.CheckRule();
            return block.PrimitiveTree.Err;
        }

        [Fact]
        public void WellFormedCharts_PassTheRuleCheck()
        {
            // The last chart's merge bar starts under a jump, so its left end is numbered only from the right.
            string[] mergeAfterJump = { "S0", "se< se+ se>", "J0 J1 J2", "C1 C2 C3", "J3 J4 J5", "G0 | |", "sx< sx+ sx>", "C4", "J6", "G0" };
            foreach (string[] chart in new[] { Linear, Branches, mergeAfterJump })
            {
                RuleErr err = Check(chart);
                Assert.Equal(RuleErrType.Success, err.RuleErrType);
                Assert.Equal("规则检查通过", err.Info);
            }
        }

        /// <summary>
        /// XY is (column, row): the multiple-start case points at S1 in column 1 of row 0, and the
        /// isolated-node case at C2, the third cell of row 2.
        /// </summary>
        [Theory]
        [InlineData(RuleErrType.HasMultipleStartNodes, 1, 0, "存在多个开始节点", "S0 S1", "J0 J1", "G0 G1")]
        [InlineData(RuleErrType.InvalidNode, 0, 4, "存在相同的节点编号", "S0", "J0", "C1", "J1", "C1", "J2", "G0")]
        [InlineData(RuleErrType.InvalidNode, 0, 4, "跳转节点指向的流程编号不存在", "S0", "J0", "C1", "J1", "G9")]
        [InlineData(RuleErrType.InvalidNode, 0, 2, "判断节点没有与其他节点间隔排列", "S0", "J0", "J1", "C1", "J2", "G0")]
        [InlineData(RuleErrType.LackJumpNode, 0, 2, "缺少跳转节点", "S0", "J0", "C1")]
        [InlineData(RuleErrType.IsolatedNode, 2, 2, "存在孤立节点", "S0", "J0", "C1 . C2", "J1", "G0")]
        [InlineData(RuleErrType.InvalidBranch, 0, 1, "错误的分支结构", "S0", "se<", "J0", "C1", "J1", "G0")]
        [InlineData(RuleErrType.InvalidBranch, 0, 2, "两个分支之间必须存在节点", "S0", "se< se>", "pe< pe>", "J0 J1", "G0 G0")]
        [InlineData(RuleErrType.InvalidConnect, 0, 0, "错误的分支连接模式", "S0 C1", "sx< sx>", "J0", "G0")]
        [InlineData(RuleErrType.InvalidBranch, 0, 0, "分支只能有一侧有多个节点", "S0 C1", "sx< sx+ se>", "J0 . J1")]
        public void EachRule_GivesItsErrorAndCell(RuleErrType type, int x, int y, string info, params string[] rows)
        {
            RuleErr err = Check(rows);
            Assert.Equal(type, err.RuleErrType);
            Assert.Equal(new Point(x, y), err.XY);
            Assert.Equal(info, err.Info);
        }

        [Fact]
        public void CheckRule_KeepsTheChartAndSpeaksEnglish()
        {
            SFCBlock block = Block(Chart("S0", "J0", "C1", ". |"));
            // Lang.Init runs before the language is switched to English.
            Lang.Init();
            Lang.Nation = "en";
            try
            {
                block.CheckRule();
                Assert.Equal("Missing jump node", block.PrimitiveTree.Err.Info);
            }
            finally
            {
                // Restored in the finally so other tests' Chinese messages still match even if the
                // assert above fails.
                Lang.Nation = Lang.N_ZH;
            }
            // CheckRule must leave the chart unchanged, including the lone bar under C1.
            Assert.Equal(new[] { "S0", "J0", "C1", ". |" }, Rows(block.PrimitiveTree.PrimitiveDic));
        }

        [Fact]
        public void SaveAndOpen_XmlAndBinary_KeepNumbersAndComments()
        {
            Dictionary<Point, Primitive> dic = Chart(Branches);
            string path = Path.GetTempFileName();
            // Both formats reuse one temp file. Comparing Rows checks positions, types and
            // numbers, while comments are checked separately on the binary copy.
            SaveOpen.SaveProjectXml(dic, path);
            Assert.Equal(Rows(dic), Rows(SaveOpen.OpenProjectXml(path)));
            SaveOpen.SaveProjectBin(dic, path);
            Dictionary<Point, Primitive> opened = SaveOpen.OpenProjectBin(path);
            Assert.Equal(Rows(dic), Rows(opened));
            // (1, 9) is C5 in the row "C4 C5", whose comment ChartBuilder set to "note C5".
            Assert.Equal("note C5", ((GraphicsNode)opened[new Point(1, 9)]).Comment);

            // The list overloads save several blocks in one file, report success as a bool and
            // hand the opened blocks back through out.
            List<Dictionary<Point, Primitive>> blocks = new List<Dictionary<Point, Primitive>> { dic, Chart(Linear) }, openedBlocks;
            Assert.True(SaveOpen.SaveProjectXml(blocks, path));
            Assert.True(SaveOpen.OpenProjectXml(path, out openedBlocks));
            Assert.Equal(Linear, Rows(openedBlocks[1]));
            Assert.True(SaveOpen.SaveProjectBin(blocks, path));
            Assert.True(SaveOpen.OpenProjectBin(path, out openedBlocks));
            Assert.Equal(Rows(dic), Rows(openedBlocks[0]));

            using (FileStream fs = new FileStream(path, FileMode.Create))
            {
                // A valid BinaryFormatter stream of another type must make OpenProjectBin throw
                // SerializationException rather than return.
                new BinaryFormatter().Serialize(fs, new List<string> { "not a chart" });
            }
            Assert.Throws<SerializationException>(() => SaveOpen.OpenProjectBin(path));
        }

        [Fact]
        public void Arrange_CompactsGapsAndBranches()
        {
            // The two empty rows under the start and the three empty columns between the branch
            // ends must go, leaving the select part of Branches.
            SFCBlock block = Block(Chart("S0", "|", "|", "se< - - - se>", "J0 . . . J1", "| . . . |", "C1 . . . C2",
                "J2 . . . J3", "sx< - - - sx>", "C3", "J4", "G0"));
            Assert.True(HandleNodeTree.TranNodeTree(block));
            Assert.Equal(new[] { "S0", "se< se>", "J0 J1", "C1 C2", "J2 J3", "sx< sx>", "C3", "J4", "G0" }, Rows(block.PrimitiveTree.PrimitiveDic));
            block.CheckRule();
            Assert.Equal(RuleErrType.Success, block.PrimitiveTree.Err.RuleErrType);

            // A chart with no start node is refused, and TranNodeTree returns false.
            Assert.False(HandleNodeTree.TranNodeTree(Block(Chart("C1", "J0", "G1"))));
        }

        [Fact]
        public async Task Arrange_ReturnsAndKeepsTheNodesWhenColumnZeroIsFree()
        {
            SFCBlock block = Block(Chart("S0", "se< se>", ". J0", ". C1", ". J1", ". G0"));
            block.CheckRule();
            Assert.Equal(RuleErrType.Success, block.PrimitiveTree.Err.RuleErrType);
            // TranNodeTree runs on a task with a 10 s guard; WhenAny returns the arrange task only
            // if it finished first.
            Task arrange = Task.Run(() => HandleNodeTree.TranNodeTree(block));
            Assert.Same(arrange, await Task.WhenAny(arrange, Task.Delay(10000)));
            // All five nodes (S0, J0, C1, J1 and G0) must still be present afterwards.
            Assert.Equal(5, block.PrimitiveTree.PrimitiveDic.Values.OfType<GraphicsNode>().Count());
        }

        [Fact]
        public void MonitorProcess_MarksStepsOnOffOrErr()
        {
            SFCBlock block = Block(Chart("S0", "J0", "C1", "J1", "C2", "J2", "G0"));
            // With no GetProcessMonitor delegate set, no states are recorded.
            UIAction.MonitorProcess(block);
            Assert.Empty(block.PrimitiveTree.Monitor);
            List<string> asked = null;
            // The delegate records the names it is asked for and answers only S0 on and S1 off,
            // leaving S2 unanswered.
            block.GetProcessMonitor = names =>
            {
                asked = names;
                return new Dictionary<string, bool> { { "S0", true }, { "S1", false } };
            };
            UIAction.MonitorProcess(block);
            // Each step node is asked for as S plus its number (S0, C1 and C2 give S0, S1 and S2).
            // The order is not fixed, so the names are sorted.
            Assert.Equal(new[] { "S0", "S1", "S2" }, asked.OrderBy(n => n));
            Assert.Equal(MonitorState.ON, block.PrimitiveTree.Monitor[new Point(0, 0)]);
            Assert.Equal(MonitorState.OFF, block.PrimitiveTree.Monitor[new Point(0, 2)]);
            // A step missing from the answer is marked ERR. Conditions and the jump get no entry,
            // hence the count of 3.
            Assert.Equal(MonitorState.ERR, block.PrimitiveTree.Monitor[new Point(0, 4)]);
            Assert.Equal(3, block.PrimitiveTree.Monitor.Count);
        }
    }
}
