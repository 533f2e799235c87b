/*
 * Checks an SFC diagram against drawing rules in three public passes. Each pass returns the first
 * failure as a RuleErr with the cell position and a translated message, or a fresh success RuleErr
 * when nothing fails. CheckPrimitiveFigure looks only at the cell dictionary: one start node,
 * unique step and condition numbers, and jump targets that exist. CheckNodeTree walks the trees
 * built by NodeTree depth first, and CheckUnionInfo uses both, finding nodes no tree reaches and
 * branch bars without a right end. Within a pass the checks run in a fixed order and stop at the
 * first error.
 */
using SFCModule.Model;
using SFCModule.Utility;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace SFCModule.Control.Compile
{
    public class RuleCheck
    {
        /// <summary>
        /// Walks right along the row, starting with point itself, until it finds the wanted type
        /// (true) or an empty cell (false). The loop ends because each step moves right and a
        /// finite dictionary must run out of cells. Example: a left piece at (2,5), a wire at (3,5)
        /// and a right piece at (4,5) give true; a gap at (3,5) gives false.
        /// </summary>
        private bool HaveBranchRight(Dictionary<Point, Primitive> sfcNodeDic, Point point, PrimitiveType type)
        {
            while (true)
            {
                if (!sfcNodeDic.ContainsKey(point))
                {
                    return false;
                }

                if (sfcNodeDic[point].Type == type)
                {
                    return true;
                }

                point = new Point(point.X + 1, point.Y);
            }
        }

        /// <summary>
        /// Each Left piece of the four branch kinds needs a matching Right piece on its row with no
        /// gap in between. Cells are visited in dictionary order, and the first failure is reported
        /// at its left piece.
        /// </summary>
        private RuleErr CheckLackBranchRight(Dictionary<Point, Primitive> sfcNodeDic)
        {
            RuleErr err = new RuleErr();
            //检查分支的完整性
            foreach (Point p in sfcNodeDic.Keys)
            {
                bool haveBranchRight = true;
                if (sfcNodeDic[p] is LineParallelEnterLeft)
                {
                    haveBranchRight = HaveBranchRight(sfcNodeDic, p, PrimitiveType.LineParallelEnterRight);
                }
                else if (sfcNodeDic[p] is LineParallelExitLeft)
                {
                    haveBranchRight = HaveBranchRight(sfcNodeDic, p, PrimitiveType.LineParallelExitRight);
                }
                else if (sfcNodeDic[p] is LineSelectEnterLeft)
                {
                    haveBranchRight = HaveBranchRight(sfcNodeDic, p, PrimitiveType.LineSelectEnterRight);
                }
                else if (sfcNodeDic[p] is LineSelectExitLeft)
                {
                    haveBranchRight = HaveBranchRight(sfcNodeDic, p, PrimitiveType.LineSelectExitRight);
                }

                if (!haveBranchRight)
                {
                    err.RuleErrType = RuleErrType.InvalidBranch;
                    err.XY = p;
                    err.Info = Lang.Tr("错误的分支结构");
                    return err;
                }
            }
            return err;
        }

        /// <summary>
        /// Post-order walk that strikes every reached node from the list. A node shared by several
        /// fathers is visited once per path, and the Contains guard turns each repeat into a no-op.
        /// </summary>
        private void RemoveNodeFromNodeTree(SFCTreeNode nodeTree, List<Point> allNodePoint)
        {
            List<SFCTreeNode> childNodes = nodeTree.ChildNodes;
            Point p = nodeTree.XY;
            foreach (SFCTreeNode node in childNodes)
            {
                RemoveNodeFromNodeTree(node, allNodePoint);
            }

            if (allNodePoint.Contains(p))
            {
                allNodePoint.Remove(p);
            }
        }

        /// <summary>
        /// Collecting in sorted order means the reported node is the first unreached one in SortDic
        /// order. With no start node there are no trees, so any node at all is reported.
        /// </summary>
        private RuleErr CheckHaveIsolatedNode(Dictionary<Point, Primitive> sfcNodeDic, List<SFCTreeNode> nodeTrees)
        {
            List<Point> allNodePoint = new List<Point>();
            List<KeyValuePair<Point, Primitive>> sortElements = Common.SortDic(sfcNodeDic);
            foreach (KeyValuePair<Point, Primitive> item in sortElements)
            {
                if (item.Value is GraphicsNode)
                {
                    allNodePoint.Add(item.Key);
                }
            }

            foreach (SFCTreeNode nodeTree in nodeTrees)
            {
                RemoveNodeFromNodeTree(nodeTree, allNodePoint);
            }

            RuleErr err = new RuleErr();
            if (allNodePoint.Count != 0)
            {
                err.RuleErrType = RuleErrType.IsolatedNode;
                err.XY = allNodePoint[0];
                err.Info = Lang.Tr("存在孤立节点");
            }

            return err;
        }

        /// <summary>
        /// Every father and child pair must mix one condition with one non-condition. Example: step
        /// then condition passes, and condition then Jump passes; step then step fails, reported at
        /// the child.
        /// </summary>
        private RuleErr CheckHaveInvalidNode(SFCTreeNode node)
        {
            RuleErr err = new RuleErr();
            List<SFCTreeNode> childNodes = node.ChildNodes;
            bool isCondition = node.SelfNode == PrimitiveType.NodeCondition;
            foreach (SFCTreeNode child in childNodes)
            {
                bool childIsCondition = child.SelfNode == PrimitiveType.NodeCondition;
                // The XOR is false when both are conditions or both are not.
                if (!(isCondition ^ childIsCondition))
                {
                    err.XY = child.XY;
                    err.RuleErrType = RuleErrType.InvalidNode;
                    err.Info = Lang.Tr("判断节点没有与其他节点间隔排列");
                    return err;
                }

                err = CheckHaveInvalidNode(child);
                if (err.RuleErrType != RuleErrType.Success)
                {
                    return err;
                }
            }
            return err;
        }

        private RuleErr CheckHaveInvalidNode(List<SFCTreeNode> nodeTrees)
        {
            RuleErr err = new RuleErr();
            foreach (SFCTreeNode node in nodeTrees)
            {
                err = CheckHaveInvalidNode(node);
                if (err.RuleErrType != RuleErrType.Success)
                {
                    return err;
                }
            }
            return err;
        }

        /// <summary>
        /// Every path must end in a Jump or End node, and a leaf of any other kind fails. Example:
        /// Start, then a condition with nothing below it, gives LackJumpNode at the condition.
        /// </summary>
        private RuleErr CheckIsEndByJump(SFCTreeNode node)
        {
            RuleErr err = new RuleErr();
            List<SFCTreeNode> childNodes = node.ChildNodes;
            if (childNodes.Count == 0)
            {
                if (node.SelfNode != PrimitiveType.NodeJump && node.SelfNode != PrimitiveType.NodeEnd)
                {
                    err.XY = node.XY;
                    err.RuleErrType = RuleErrType.LackJumpNode;
                    err.Info = Lang.Tr("缺少跳转节点");
                    return err;
                }
            }

            foreach (SFCTreeNode child in childNodes)
            {
                err = CheckIsEndByJump(child);
                if (err.RuleErrType != RuleErrType.Success)
                {
                    return err;
                }
            }

            return err;
        }

        private RuleErr CheckIsEndByJump(List<SFCTreeNode> nodeTrees)
        {
            RuleErr err = new RuleErr();
            foreach (SFCTreeNode node in nodeTrees)
            {
                err = CheckIsEndByJump(node);
                if (err.RuleErrType != RuleErrType.Success)
                {
                    return err;
                }
            }
            return err;
        }

        /// <summary>
        /// When a node fans out to several children, none of them may have another father, so
        /// many-to-many joins on one net are refused. Example: steps A and B both wired to
        /// conditions C and D. A has children C and D, and C has fathers A and B, so the error is
        /// at A. Plain one-to-many and many-to-one pass.
        /// </summary>
        private RuleErr CheckNodeNumOfBranch(SFCTreeNode node)
        {
            RuleErr err = new RuleErr();
            List<SFCTreeNode> childNodes = node.ChildNodes;
            if (childNodes.Count > 1)
            {
                foreach (SFCTreeNode child in childNodes)
                {
                    List<SFCTreeNode> fatherNodes = child.FatherNodes;
                    if (fatherNodes.Count > 1)
                    {
                        err.RuleErrType = RuleErrType.InvalidBranch;
                        err.XY = node.XY;
                        err.Info = Lang.Tr("分支只能有一侧有多个节点");
                        return err;
                    }
                }
            }

            foreach (SFCTreeNode child in childNodes)
            {
                err = CheckNodeNumOfBranch(child);
                if (err.RuleErrType != RuleErrType.Success)
                {
                    return err;
                }
            }

            return err;
        }

        private RuleErr CheckNodeNumOfBranch(List<SFCTreeNode> nodeTrees)
        {
            RuleErr err = new RuleErr();
            foreach (SFCTreeNode node in nodeTrees)
            {
                err = CheckNodeNumOfBranch(node);
                if (err.RuleErrType != RuleErrType.Success)
                {
                    return err;
                }
            }

            return err;
        }

        /// <summary>
        /// Allowed outgoing modes by node kind: conditions may be Common, SelectExit or
        /// ParallelEnter; Jump and End only End, since they have no Down port; other steps Common,
        /// SelectEnter or ParallelExit.
        /// </summary>
        private RuleErr ConnectModeIsCorrect(SFCTreeNode node)
        {
            RuleErr err = new RuleErr();
            if (node.SelfNode == PrimitiveType.NodeCondition)
            {
                if (node.ConnectMode != ConnectMode.Common && node.ConnectMode != ConnectMode.SelectExit && node.ConnectMode != ConnectMode.ParallelEnter)
                {
                    err.XY = node.XY;
                    err.RuleErrType = RuleErrType.InvalidConnect;
                    err.Info = Lang.Tr("错误的分支连接模式");
                    return err;
                }
            }
            else if (node.SelfNode == PrimitiveType.NodeJump || node.SelfNode == PrimitiveType.NodeEnd)
            {
                if (node.ConnectMode != ConnectMode.End)
                {
                    err.XY = node.XY;
                    err.RuleErrType = RuleErrType.InvalidConnect;
                    err.Info = Lang.Tr("错误的分支连接模式");
                    return err;
                }
            }
            else
            {
                if (node.ConnectMode != ConnectMode.Common && node.ConnectMode != ConnectMode.SelectEnter && node.ConnectMode != ConnectMode.ParallelExit)
                {
                    err.XY = node.XY;
                    err.RuleErrType = RuleErrType.InvalidConnect;
                    err.Info = Lang.Tr("错误的分支连接模式");
                    return err;
                }
            }

            return err;
        }

        /// <summary>
        /// Checks the node before its children, so the highest faulty node on a path is the one
        /// reported.
        /// </summary>
        private RuleErr CheckConnectMode(SFCTreeNode node)
        {
            RuleErr err = new RuleErr();
            List<SFCTreeNode> childNodes = node.ChildNodes;
            err = ConnectModeIsCorrect(node);
            if (err.RuleErrType != RuleErrType.Success)
            {
                return err;
            }

            foreach (SFCTreeNode child in childNodes)
            {
                err = CheckConnectMode(child);
                if (err.RuleErrType != RuleErrType.Success)
                {
                    return err;
                }
            }
            return err;
        }

        private RuleErr CheckConnectMode(List<SFCTreeNode> nodeTrees)
        {
            RuleErr err = new RuleErr();
            foreach (SFCTreeNode node in nodeTrees)
            {
                err = CheckConnectMode(node);
                if (err.RuleErrType != RuleErrType.Success)
                {
                    return err;
                }
            }
            return err;
        }

        /// <summary>
        /// Steps and start nodes share the "S" tag space and conditions use "J", so a step and a
        /// condition may share a number but two steps may not. Example: Start 1 and step 1 both
        /// give "S1", and the error is at the second one met; condition 1 gives "J1" and passes.
        /// Jump and End nodes are not tagged.
        /// </summary>
        private RuleErr CheckSameNodeNum(List<string> nodeTags, GraphicsNode node, Point p)
        {
            RuleErr err = new RuleErr();
            if (node.Type == PrimitiveType.NodeCommon || node.Type == PrimitiveType.NodeStart)
            {
                string tag = "S" + node.Num;
                if (nodeTags.Contains(tag))
                {
                    err.RuleErrType = RuleErrType.InvalidNode;
                    err.Info = Lang.Tr("存在相同的节点编号");
                    err.XY = p;
                    return err;
                }
                else
                {
                    nodeTags.Add(tag);
                }
            }
            else if (node.Type == PrimitiveType.NodeCondition)
            {
                string tag = "J" + node.Num;
                if (nodeTags.Contains(tag))
                {
                    err.RuleErrType = RuleErrType.InvalidNode;
                    err.Info = Lang.Tr("存在相同的节点编号");
                    err.XY = p;
                    return err;
                }
                else
                {
                    nodeTags.Add(tag);
                }
            }

            return err;
        }

        private RuleErr CheckSameNodeNum(Dictionary<Point, Primitive> sfcNodeDic)
        {
            RuleErr err = new RuleErr();
            List<string> nodeTags = new List<string>();
            // Dictionary order decides which of two duplicates is reported.
            foreach (Point key in sfcNodeDic.Keys)
            {
                if (sfcNodeDic[key] is GraphicsNode)
                {
                    GraphicsNode node = sfcNodeDic[key] as GraphicsNode;
                    err = CheckSameNodeNum(nodeTags, node, key);
                    if (err.RuleErrType != RuleErrType.Success)
                    {
                        return err;
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// Jump and End numbers must equal the number of some Start or Common node; condition
        /// numbers do not count as targets. Kinds are told apart by runtime type here, not by the
        /// Type property.
        /// </summary>
        private RuleErr CheckJumpNodeNum(Dictionary<Point, Primitive> sfcNodeDic)
        {
            RuleErr err = new RuleErr();
            Dictionary<Point, int> jumpList = new Dictionary<Point, int>();
            List<int> otherList = new List<int>();
            foreach (Point key in sfcNodeDic.Keys)
            {
                if (sfcNodeDic[key] is GraphicsNode)
                {
                    GraphicsNode node = sfcNodeDic[key] as GraphicsNode;
                    if (node is NodeStart || node is NodeCommon)
                    {
                        otherList.Add(node.Num);
                    }

                    if (node is NodeJump || node is NodeEnd)
                    {
                        // Keyed by position, so several jumps to the same number are all kept.
                        jumpList.Add(key, node.Num);
                    }
                }
            }

            foreach (Point p in jumpList.Keys)
            {
                if (!otherList.Contains(jumpList[p]))
                {
                    err.XY = p;
                    err.RuleErrType = RuleErrType.InvalidNode;
                    err.Info = Lang.Tr("跳转节点指向的流程编号不存在");
                    // Leaves the loop with the first missing target, in dictionary order, as the
                    // result.
                    break;
                }
            }

            return err;
        }

        /// <summary>
        /// The second NodeStart met is reported at its own position; a diagram with no start node
        /// passes this check.
        /// </summary>
        private RuleErr CheckMultipleStartNodes(Dictionary<Point, Primitive> sfcNodeDic)
        {
            RuleErr err = new RuleErr();
            bool beFound = false;
            foreach (Point p in sfcNodeDic.Keys)
            {
                if (sfcNodeDic[p] is NodeStart)
                {
                    if (!beFound)
                    {
                        beFound = true;
                    }
                    else
                    {
                        err.XY = p;
                        err.RuleErrType = RuleErrType.HasMultipleStartNodes;
                        err.Info = Lang.Tr("存在多个开始节点");
                        return err;
                    }
                }
            }
            return err;
        }

        /// <summary>
        /// Runs the start-node, duplicate-number and jump-target checks in that order and returns
        /// the first failure.
        /// </summary>
        public RuleErr CheckPrimitiveFigure(Dictionary<Point, Primitive> sfcNodeDic)
        {
            RuleErr err = new RuleErr();

            //检查多个开始节点
            err = CheckMultipleStartNodes(sfcNodeDic);
            if (err.RuleErrType != RuleErrType.Success)
            {
                return err;
            }

            //检查相同的节点编号
            err = CheckSameNodeNum(sfcNodeDic);
            if (err.RuleErrType != RuleErrType.Success)
            {
                return err;
            }

            //检查跳转节点指向的编号
            err = CheckJumpNodeNum(sfcNodeDic);
            if (err.RuleErrType != RuleErrType.Success)
            {
                return err;
            }

            return err;
        }

        /// <summary>
        /// An empty tree list passes all four checks.
        /// </summary>
        public RuleErr CheckNodeTree(List<SFCTreeNode> nodeTrees)
        {
            RuleErr err = new RuleErr();

            //检查非法的分支结构
            err = CheckHaveInvalidNode(nodeTrees);
            if (err.RuleErrType != RuleErrType.Success)
            {
                return err;
            }

            //检查分支涉及到的节点数
            err = CheckNodeNumOfBranch(nodeTrees);
            if (err.RuleErrType != RuleErrType.Success)
            {
                return err;
            }

            //检查连接模式
            err = CheckConnectMode(nodeTrees);
            if (err.RuleErrType != RuleErrType.Success)
            {
                return err;
            }

            //检查有无跳转节点
            err = CheckIsEndByJump(nodeTrees);
            if (err.RuleErrType != RuleErrType.Success)
            {
                return err;
            }

            return err;
        }

        /// <summary>
        /// Unreached nodes are reported before missing branch right ends.
        /// </summary>
        public RuleErr CheckUnionInfo(Dictionary<Point, Primitive> sfcNodeDic, List<SFCTreeNode> nodeTrees)
        {
            RuleErr err = new RuleErr();
            //检查孤立的节点
            err = CheckHaveIsolatedNode(sfcNodeDic, nodeTrees);
            if (err.RuleErrType != RuleErrType.Success)
            {
                return err;
            }

            err = CheckLackBranchRight(sfcNodeDic);
            if (err.RuleErrType != RuleErrType.Success)
            {
                return err;
            }

            return err;
        }
    }
}
