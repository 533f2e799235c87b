/*
 * Represents one SFC block: its primitive tree, its undo history and callbacks set by the host for
 * monitoring and for copying, pasting and showing ladder diagrams. CheckRule runs four stages in
 * turn: figure check, building node trees, tree check and union check. Each stage runs only while
 * the previous one returned Success, and the first failing result is stored.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SFCModule.Control.Compile;
using SFCModule.Model;

namespace SFCModule.SFC
{
    /// <summary>
    /// 复制步的梯形图：由宿主给出步名对应的梯形图信息
    /// </summary>
    public delegate void CopyLadHandler(string nodeName, out string ladInfo);

    /// <summary>
    /// 一个SFC块
    /// </summary>
    public class SFCBlock
    {
        /// <summary>
        /// 图元树
        /// </summary>
        public PrimitiveTree PrimitiveTree { get; set; }

        /// <summary>
        /// 操作历史（撤销/重做）
        /// </summary>
        public OperateHistory OperateHistory { get; set; }

        /// <summary>
        /// 宿主提供的步状态查询，为null时不监视
        /// </summary>
        public Func<List<string>, Dictionary<string, bool>> GetProcessMonitor { get; set; }

        /// <summary>
        /// 宿主设置：复制步时取出梯形图
        /// </summary>
        public CopyLadHandler CopyLad { get; set; }

        /// <summary>
        /// 宿主设置：粘贴步时写入梯形图（步名，梯形图信息）
        /// </summary>
        public Action<string, string> PasteLad { get; set; }

        /// <summary>
        /// 宿主设置：显示所点击步的梯形图（步名）
        /// </summary>
        public Action<string> ShowLad { get; set; }

        public SFCBlock()
        {
            this.PrimitiveTree = new PrimitiveTree();
            // The tree is created first because the history takes its first snapshot from the
            // tree's dictionary.
            this.OperateHistory = new OperateHistory(this.PrimitiveTree.PrimitiveDic);
        }

        internal void CopyLadModule(string nodeName, out string ladInfo)
        {
            // Without a CopyLad handler the result is null.
            ladInfo = null;
            if (this.CopyLad != null)
            {
                this.CopyLad(nodeName, out ladInfo);
            }
        }

        internal void PasteLadModule(string nodeName, string ladInfo)
        {
            if (this.PasteLad != null)
            {
                this.PasteLad(nodeName, ladInfo);
            }
        }

        /// <summary>
        /// 规则检查，结果写入PrimitiveTree.Err；在副本上检查，不改变块的图元
        /// </summary>
        public void CheckRule()
        {
            // The copy is shallow: checks may add or remove keys without touching the block, but
            // the Primitive objects are shared with it.
            Dictionary<Point, Primitive> primitiveDic = new Dictionary<Point, Primitive>(this.PrimitiveTree.PrimitiveDic);
            RuleCheck ruleCheck = new RuleCheck();
            List<SFCTreeNode> nodeTrees = null;
            RuleErr err = ruleCheck.CheckPrimitiveFigure(primitiveDic);
            if (err.RuleErrType == RuleErrType.Success)
            {
                err = new NodeTree().CreateNodeTrees(primitiveDic, out nodeTrees);
            }
            if (err.RuleErrType == RuleErrType.Success)
            {
                err = ruleCheck.CheckNodeTree(nodeTrees);
            }
            if (err.RuleErrType == RuleErrType.Success)
            {
                err = ruleCheck.CheckUnionInfo(primitiveDic, nodeTrees);
            }
            // Stores Success or the result of the first stage that failed.
            this.PrimitiveTree.Err = err;
        }
    }
}
