/*
 * Rebuilds an SFC block's grid of primitives, which is keyed by (column, row) points, into a
 * compact layout. The public entry first checks that NodeTree can build at least one node tree
 * from the grid. It then shifts nodes and branch spans up, then shifts branch spans left, and
 * rebuilds the trees from the shifted grid. Finally it redraws every node, vertical bar and branch
 * line from the first tree into a new dictionary that replaces the block's grid.
 * TranNodeTreeHandle holds a second layout path that numbers the nodes, derives each node's row
 * from chains and its column from a depth-first walk, and then draws the primitives at those
 * computed cells.
 */
using System;
using System.Collections.Generic;
using SFCModule.Control.Compile;
using SFCModule.Model;
using SFCModule.SFC;
using SFCModule.Utility;
using System.Drawing;

namespace SFCModule.Control.UIAction
{
    /// <summary>
    /// Static holder for the layout helpers; TranNodeTree is its only public member.
    /// </summary>
    public class HandleNodeTree
    {
        /// <summary>
        /// 将一个节点树转换为图元集合
        /// </summary>
        /// <param name="sfcBlock">一个sfc块结构</param>
        /// <returns>是否转换成功 是为true 否为false </returns>
        public static bool TranNodeTree(SFCBlock sfcBlock)
        {
            // Delegates to TranNodeTreeHandle2. On false the block keeps the dictionary it already
            // had; on true the block's PrimitiveDic is set to a newly built dictionary.
            return TranNodeTreeHandle2.TranNodeTree(sfcBlock);
        }

        /// <summary>
        /// Tree node extended with the pre-order number (tagNum) and the computed grid column (X)
        /// and row (Y) used by TranNodeTreeHandle; XY still holds the node's original position and
        /// stays the lookup key.
        /// </summary>
        [Serializable]
        class NodeInfo : SFCTreeNode
        {
            /// <summary>
            /// 从上往下依次给节点编号
            /// </summary>
            internal int tagNum;            
            /// <summary>
            /// 节点在横向图元列表中的坐标
            /// </summary>
            internal int X;            
            /// <summary>
            /// 节点在横向图元列表中的坐标
            /// </summary>
            internal int Y;

            /// <summary>
            /// Leaves every inherited field and tagNum, X and Y at their defaults.
            /// </summary>
            internal NodeInfo() { }

            /// <summary>
            /// 使用 SFCTreeNode 初始化的构造函数
            /// </summary>
            /// <param name="treeNode">一个节点</param>
            internal NodeInfo(SFCTreeNode treeNode)
            {
                // Copies the tree node's own fields. tagNum, X and Y stay 0 until GetNodesInfo,
                // confirmNodeY and confirmNodeX set them. Children reached through ChildNodes are
                // still plain SFCTreeNode objects, so the layout code finds their NodeInfo through
                // the XY-keyed dictionary.
                this.ConnectMode = treeNode.ConnectMode;
                this.SelfNode = treeNode.SelfNode;
                this.SelfNodeNum = treeNode.SelfNodeNum;
                this.ChildNodes = treeNode.ChildNodes;
                this.FatherNodes = treeNode.FatherNodes;
                this.XY = treeNode.XY;
            }
        }

        /// <summary>
        /// Layout that ignores the old cell positions for drawing: it computes a new (X, Y) for
        /// every node from the tree's shape and draws all primitives at those cells.
        /// </summary>
        class TranNodeTreeHandle
        {
            /// <summary>
            /// 将一个节点树转换为图元集合
            /// </summary>
            /// <param name="sfcBlock">一个sfc块</param>
            /// <returns>是否转换成功</returns>
            internal static bool TranNodeTree(SFCBlock sfcBlock)
            {
                // Only the first tree returned by CreateNodeTrees is laid out; any further trees
                // are not used.
                NodeTree nodeTree = new NodeTree();
                List<SFCTreeNode> returnNodeTrees = new List<SFCTreeNode>();

                Dictionary<Point, Primitive> primitiveDic = sfcBlock.PrimitiveTree.PrimitiveDic;
                //转换为节点树，此处转换的目的只是为了验证
                nodeTree.CreateNodeTrees(primitiveDic, out returnNodeTrees);
                // With no tree, the block's dictionary is left as it was.
                if (returnNodeTrees.Count < 1)
                {
                    return false;
                }

                //从treeNode转换为2个有序的列表
                Dictionary<Point, NodeInfo> nodeDic;
                // Numbers every node reachable from the first root once, in pre-order starting at
                // 1, keyed by the node's original XY.
                GetNodesInfo(returnNodeTrees[0], out nodeDic);
                //nodes是记录所有节点信息的列表，其中以前缀树的方式记录了节点树各个节点信息
                Dictionary<int, NodeInfo> nodes = GetNodeDic(nodeDic);
                //左右有序
                List<List<string>> proChains = new List<List<string>>();
                //获取全部列表链
                GetProChains(returnNodeTrees[0], nodeDic, ref proChains);
                //对列表链按长度排序
                SortProChain(ref proChains);

                //确定每个节点的y值
                confirmNodeY(proChains, ref nodes);

                //确定每个节点的x值
                int x1 = 0;
                // Collects the XY of each node confirmNodeX has placed, so an exit junction is
                // only passed once all its incoming branches have columns.
                List<Point> allUsedNodes = new List<Point>();
                // x1 starts at column 0 and is advanced by reference as the walk opens parallel or
                // select branches.
                confirmNodeX(returnNodeTrees[0], nodeDic, ref allUsedNodes, ref x1);

                //创建一个图元集
                Dictionary<Point, Primitive> items = createNewPrimitiveTree(nodeDic);
                // The new dictionary replaces the block's grid outright; nothing from the old grid
                // is carried over.
                sfcBlock.PrimitiveTree.PrimitiveDic = items;
                return true;
            }

            #region 从节点树转换为有序列表链

            /// <summary>
            /// 递归遍历节点树的每个节点，输出节点信息
            /// </summary>
            private static void GetNodesInfo(SFCTreeNode treeNode, ref Dictionary<Point, NodeInfo> oldNodes, ref int tagNum)
            {
                //判断当前节点有没有记录过，记录过不处理
                if (oldNodes.ContainsKey(treeNode.XY))
                {
                    // A node reachable along several paths, such as the step below a join that
                    // lists several fathers, is numbered only on its first visit.
                    return;
                }
                // Pre-order numbering: the root gets 1, its first child 2, and that child's whole
                // subtree is numbered before the root's second child.
                tagNum++;
                //获取当前节点的信息
                NodeInfo node = new NodeInfo(treeNode);
                node.tagNum = tagNum;

                //记录当前节点
                oldNodes.Add(treeNode.XY, node);

                // Children are visited in list order, and this order fixes the numbers and so the
                // order of chains built later.
                foreach (SFCTreeNode childNode in treeNode.ChildNodes)
                {
                    GetNodesInfo(childNode, ref oldNodes, ref tagNum);
                }
            }

            /// <summary>
            /// 获取节点树的节点示意图
            /// </summary>
            /// <param name="treeNode">一个树</param>
            /// <param name="nodes">每个节点的示意图列表</param>
            private static void GetNodesInfo(SFCTreeNode treeNode, out Dictionary<Point, NodeInfo> nodes)
            {
                // Starts at 0 because the recursive overload increments before assigning, so the
                // root gets 1.
                int tagNum = 0;
                nodes = new Dictionary<Point, NodeInfo>();
                GetNodesInfo(treeNode, ref nodes, ref tagNum);
            }

            /// <summary>
            /// 节点有序列表，记录每个节点的编号和编号
            /// </summary>
            /// <param name="nodes">原有的节点树中的信息</param>
            /// <returns></returns>
            private static Dictionary<int, NodeInfo> GetNodeDic(Dictionary<Point, NodeInfo> nodes)
            {
                // Re-indexes the same NodeInfo objects by tagNum. The numbers are unique because
                // each node is numbered once, so Add cannot collide. Y values set through this
                // dictionary are seen through the Point-keyed one too.
                Dictionary<int, NodeInfo> nodeDic = new Dictionary<int, NodeInfo>();
                foreach (NodeInfo node in nodes.Values)
                {
                    nodeDic.Add(node.tagNum, node);
                }
                return nodeDic;
            }

            /// <summary>
            /// 获取全部列表链
            /// </summary>
            /// <param name="node"></param>
            /// <param name="proChains"></param>
            private static void GetProChains(SFCTreeNode node, Dictionary<Point, NodeInfo> nodes, ref List<List<string>> proChains)
            {
                // Builds chains of strings: node tags in walk order, with the ConnectMode name
                // added after each entry or exit node. Each chain runs from a NodeStart along one
                // path through the branches.
                List<string> proChain;
                //添加前移节点列表链
                if (node.SelfNode == PrimitiveType.NodeStart)
                {
                    // A NodeStart opens a new chain. The walk must start at a NodeStart, otherwise
                    // proChains is still empty and the index below throws.
                    proChain = new List<string>();
                    proChains.Add(proChain);
                }

                // The chain being extended is always the last one in the list, because entry
                // handling appends a fresh copy just before descending into each branch.
                var currentProChain = proChains[proChains.Count - 1];
                //添加当前节点
                currentProChain.Add(nodes[node.XY].tagNum.ToString());

                // At a split, the chain so far becomes a shared prefix for every branch.
                if (nodes[node.XY].ConnectMode == ConnectMode.ParallelEnter ||
                    nodes[node.XY].ConnectMode == ConnectMode.SelectEnter)
                {
                    // The mode name becomes a marker entry; confirmNodeY and InitNodeY treat it as
                    // taking one row.
                    currentProChain.Add(nodes[node.XY].ConnectMode.ToString());
                    // The prefix-only chain is dropped so that just the per-branch copies survive.
                    proChains.Remove(currentProChain);
                    foreach (SFCTreeNode childNode in nodes[node.XY].ChildNodes)
                    {
                        List<string> addedProChain;

                        // Each branch gets its own deep copy of the prefix. For example,
                        // ["1","2","ParallelEnter"] with children 3 and 4 yields two chains that
                        // continue as [..., "3", ...] and [..., "4", ...].
                        addedProChain = Common.Clone<List<string>>(currentProChain);
                        proChains.Add(addedProChain);
                        // The child appends to the copy added on the line above, because it is now
                        // the last chain in the list.
                        GetProChains(childNode, nodes, ref proChains);
                    }
                    // Children were handled in the loop, so the common-path descent below must not
                    // run.
                    return;
                }

                // Every branch reaching a join adds the marker and continues through the step
                // after the join, so that shared tail appears in every branch's chain.
                if (nodes[node.XY].ConnectMode == ConnectMode.ParallelExit ||
                    nodes[node.XY].ConnectMode == ConnectMode.SelectExit)
                {
                    currentProChain.Add(nodes[node.XY].ConnectMode.ToString());
                    GetProChains(nodes[node.XY].ChildNodes[0], nodes, ref proChains);
                    return;
                }
                // A common node follows only its first child; a node with no children ends the
                // chain.
                if (nodes[node.XY].ChildNodes.Count > 0)
                {
                    GetProChains(nodes[node.XY].ChildNodes[0], nodes, ref proChains);
                }
            }

            /// <summary>
            /// Orders chains longest first, so that the first chain fixes the rows of the longest
            /// path.
            /// </summary>
            private static void SortProChain(ref List<List<string>> proChains)
            {
                // Sorts in descending order by comparing the second chain's count against the
                // first's. List.Sort is not stable, so chains of equal length may end up in any
                // relative order.
                proChains.Sort((proChain1, proChain2) => proChain2.Count.CompareTo(proChain1.Count));
            }

            /// <summary>
            /// 初始化一条链，确定链上节点的Y值
            /// </summary>
            /// <param name="proChain"></param>
            private static void InitNodeY(List<string> proChain,
                ref Dictionary<int, NodeInfo> nodeDic, ref List<int> dealedNode)
            {
                // A node's row is its index in the chain, and each marker entry also uses an
                // index. For example, ["1","2","ParallelEnter","3"] gives rows 0, 1 and 3, leaving
                // row 2 for the split line.
                for (int i = 0; i < proChain.Count; i++)
                {
                    if (proChain[i] != "SelectEnter" && proChain[i] != "ParallelEnter" &&
                        proChain[i] != "SelectExit" && proChain[i] != "ParallelExit")
                    {
                        // Tags were written with int.ToString, so parsing them back yields the
                        // same number.
                        int tag = int.Parse(proChain[i]);
                        nodeDic[tag].Y = i;
                        // Marks the node as placed, so confirmNodeY keeps this row even when the
                        // node turns up in shorter chains.
                        dealedNode.Add(tag);
                    }
                }
            }

            /// <summary>
            /// 确定每个节点的y值
            /// </summary>
            private static void confirmNodeY(List<List<string>> proChains,
                ref Dictionary<int, NodeInfo> nodeDic)
            {
                // The longest chain is placed by index first, and every other node is placed
                // relative to the entry before it in its chain.
                List<int> dealedNode = new List<int>();
                InitNodeY(proChains[0], ref nodeDic, ref dealedNode);

                // proChains[0] is scanned again here, but all its nodes are already placed, so it
                // changes nothing.
                foreach (List<string> proChain in proChains)
                {
                    for (int i = 0; i < proChain.Count; i++)
                    {
                        if (proChain[i] == "SelectEnter" || proChain[i] == "ParallelEnter" ||
                            proChain[i] == "SelectExit" || proChain[i] == "ParallelExit")
                        {
                            continue;
                        }
                        int tag = int.Parse(proChain[i]);
                        //对未处理的节点进行处理
                        if (!dealedNode.Contains(tag))
                        {
                            // A marker just before the node means a split or join row lies between
                            // the node and its predecessor, so the predecessor tag is two entries
                            // back and the node sits two rows lower. For example, if node 2 is at
                            // row 1, node 5 after "SelectEnter" goes to row 3.
                            if (proChain[i - 1] == "SelectEnter" || proChain[i - 1] == "ParallelEnter" ||
                                 proChain[i - 1] == "SelectExit" || proChain[i - 1] == "ParallelExit")
                            {
                                // The left-to-right scan has already placed the entry two
                                // positions back, so its Y is known.
                                int fatherTag = int.Parse(proChain[i - 2]);
                                nodeDic[tag].Y = nodeDic[fatherTag].Y + 2;
                            }
                            else
                            {
                                // With no marker, the node sits directly below its predecessor.
                                // For example, a predecessor at row 4 puts this node at row 5.
                                int fatherTag = int.Parse(proChain[i - 1]);
                                nodeDic[tag].Y = nodeDic[fatherTag].Y + 1;
                            }
                            dealedNode.Add(tag);
                        }
                    }
                }
            }

            #endregion

            #region 确定X值

            /// <summary>
            /// 遍历节点树确定每个节点的x值
            /// </summary>
            /// <param name="node"></param>
            /// <param name="nodes"></param>
            /// <param name="dealedNode"></param>
            /// <param name="x"></param>
            private static void confirmNodeX(SFCTreeNode node, Dictionary<Point, NodeInfo> nodes,
                ref List<Point> dealedNode, ref int x)
            {
                // Assigns columns depth first. A chain of common nodes keeps one column, and the
                // branches of a split take consecutive columns to the right.
                NodeInfo tmpNode = nodes[node.XY];
                tmpNode.X = x;
                // Recording the node here lets an exit junction check whether all of its incoming
                // branches have been walked.
                dealedNode.Add(tmpNode.XY);
                //如果节点是普通节点且只有一个分支
                if (tmpNode.ConnectMode == ConnectMode.Common && tmpNode.ChildNodes.Count == 1)
                {
                    confirmNodeX(tmpNode.ChildNodes[0], nodes, ref dealedNode, ref x);
                }
                else if (tmpNode.ConnectMode == ConnectMode.ParallelEnter ||
                    (tmpNode.ConnectMode == ConnectMode.SelectEnter && tmpNode.ChildNodes.Count > 0))
                {
                    // Decrementing before the loop makes the first branch start in the split
                    // node's own column. For example, a split at x = 0 with two children gives the
                    // first child 0 and the second 1.
                    x = x - 1;
                    //如果节点是分支入口
                    for (int i = 0; i < tmpNode.ChildNodes.Count; i++)
                    {
                        x++;
                        // x is passed by reference, so a branch that splits again widens x, and
                        // later siblings start to the right of it. For example, if the first
                        // child's subtree uses columns 0 and 1, the second child gets column 2.
                        confirmNodeX(tmpNode.ChildNodes[i], nodes, ref dealedNode, ref x);
                    }
                }
                else if (tmpNode.ConnectMode == ConnectMode.ParallelExit ||
                    (tmpNode.ConnectMode == ConnectMode.SelectExit && tmpNode.ChildNodes.Count == 1))
                {
                    // The single step below the join, whose FatherNodes are the exit nodes of all
                    // incoming branches.
                    SFCTreeNode exitNode = tmpNode.ChildNodes[0];
                    int tmpX = x;
                    // If any incoming branch is still unplaced, the walk returns here. Only the
                    // last branch to arrive continues below the join, so the step after it is
                    // placed once.
                    foreach (SFCTreeNode fatherNode in exitNode.FatherNodes)
                    {
                        if (!dealedNode.Contains(fatherNode.XY))
                        {
                            return;
                        }
                        NodeInfo fatherNodeInfo = nodes[fatherNode.XY];
                        // The step below the join takes the leftmost column among its fathers and
                        // the current x. For example, with fathers at 0 and 2, it goes to column
                        // 0.
                        tmpX = tmpX > fatherNodeInfo.X ? fatherNodeInfo.X : tmpX;
                    }
                    // tmpX is a separate local, so walking below the join does not change the
                    // caller's x. Sibling branches still continue from the widest column used so
                    // far.
                    confirmNodeX(exitNode, nodes, ref dealedNode, ref tmpX);
                }
            }

            #endregion

            #region 创建新图元集
            /// <summary>
            /// 创建一个以节点信息中的x，y为主键的图元集
            /// </summary>
            /// <param name="nodes">一个以tagNum为主键的节点列表</param>
            /// <returns></returns>
            private static Dictionary<Point, Primitive> createNewPrimitiveTree(Dictionary<Point, NodeInfo> nodes)
            {
                // For every node, the node primitive is added first, then the vertical bars, then
                // any split or join line. Cells written with Add throw if a primitive is already
                // there, while branch lines written through the indexer overwrite.
                Dictionary<Point, Primitive> items = new Dictionary<Point, Primitive>();
                //遍历每个节点
                foreach (NodeInfo node in nodes.Values)
                {
                    //在节点的x,y位置上创建节点
                    createNode(node, ref items);
                    //根据节点的情况创建垂直连线
                    createVerticalLine(node, nodes, ref items);
                    //创建分支
                    createBranch(node, nodes, ref items);
                }
                return items;
            }

            /// <summary>
            /// 创建节点
            /// </summary>
            /// <param name="node"></param>
            /// <param name="items"></param>
            private static void createNode(NodeInfo node, ref Dictionary<Point, Primitive> items)
            {
                // Maps the node kind to its primitive and passes on SelfNodeNum. Any other
                // PrimitiveType throws with a translated message.
                Primitive prim;
                switch (node.SelfNode)
                {
                    case PrimitiveType.NodeStart:
                        prim = new NodeStart(node.SelfNodeNum);
                        break;
                    case PrimitiveType.NodeCommon:
                        prim = new NodeCommon(node.SelfNodeNum);
                        break;
                    case PrimitiveType.NodeCondition:
                        prim = new NodeCondition(node.SelfNodeNum);
                        break;
                    case PrimitiveType.NodeJump:
                        prim = new NodeJump(node.SelfNodeNum);
                        break;
                    case PrimitiveType.NodeEnd:
                        prim = new NodeEnd(node.SelfNodeNum);
                        break;
                    default:
                        throw new Exception(Lang.Tr("未知的节点类型"));
                }
                // Draws at the computed (X, Y) rather than at XY. Add throws ArgumentException if
                // an earlier node's lines already took this cell.
                items.Add(new Point(node.X, node.Y), prim);
            }

            /// <summary>
            /// 创建节点与子节点之间的垂直连线
            /// </summary>
            /// <param name="node">一个节点</param>
            /// <param name="nodes">以tagNum为主键的节点列表</param>
            /// <param name="items">一个图元集</param>
            private static void createVerticalLine(NodeInfo node, Dictionary<Point, NodeInfo> nodes,
                ref Dictionary<Point, Primitive> items)
            {
                //如果没有子节点，不创建垂直连线
                if (node.ChildNodes.Count < 1)
                {
                    // A node with no children gets no bar below it.
                    return;
                }
                else
                {
                    Primitive prim;
                    int y = node.Y;

                    //循环式		一   垂直分支出口
                    if (node.ConnectMode == ConnectMode.ParallelExit || node.ConnectMode == ConnectMode.SelectExit)
                    {
                        // The child is looked up by XY to get its computed row.
                        int childY = nodes[node.ChildNodes[0].XY].Y;
                        //创建内片垂直连线
                        for (int i = y + 1; i < childY - 1; i++)
                        {
                            prim = new LineVerticalBar();
                            // Add throws if that cell is already taken.
                            items.Add(new Point(node.X, i), prim);
                        }
                    }
                }
            }

            /// <summary>
            /// 创建水平连线段
            /// </summary>
            /// <param name="minX"></param>
            /// <param name="maxX"></param>
            /// <param name="y"></param>
            /// <param name="items"></param>
            /// <param name="isDouble"></param>
            private static void createLine(int minX, int maxX, int y, ref Dictionary<Point, Primitive> items, bool isDouble)
            {
                // Fills columns minX through maxX inclusive on row y, overwriting what is there.
                // isDouble selects the double bar used for parallel lines over the single bar used
                // for select lines.
                for (int i = minX; i <= maxX; i++)
                {
                    Point point = new Point(i, y);
                    Primitive primitive;
                    if (isDouble)
                    {
                        primitive = new LineDoubleBar();
                    }
                    else
                    {
                        primitive = new LineHorizontalBar();
                    }
                    items[point] = primitive;
                }
            }

            /// <summary>
            /// 创建循环式并列分支出的分支
            /// </summary>
            /// <param name="y">分支起始Y值</param>
            /// <param name="allChildX">所有子节点的X值</param>
            /// <param name="items">图元集 会改变</param>
            private static void createSelEnterBranch(int y, List<int> allChildX,
        ref Dictionary<Point, Primitive> items)
            {
                // Draws a select split line on row y across the children's columns. The list
                // passed in is modified by the Remove calls below.
                Primitive primitive;
                int maxX = Common.GetMaxValue(allChildX);
                int minX = Common.GetMinValue(allChildX);
                //唯一分支时	一			选择顺序支路入口
                if (maxX == minX)
                {
                    items[new Point(maxX, y)] = new LineVerticalBar();
                    return;
                }

                // Draws the full single-bar line first, so the end and middle pieces below
                // overwrite its cells at child columns. For example, children at 0, 2 and 3 give a
                // left piece at 0, a bar at 1, a middle at 2 and a right piece at 3.
                createLine(minX, maxX, y, ref items, false);
                //创建左端分支点	一			选择顺序支路左端入口
                primitive = new LineSelectEnterLeft();
                items[new Point(minX, y)] = primitive;
                //创建右端分支点	一			选择顺序支路右端入口
                primitive = new LineSelectEnterRight();
                items[new Point(maxX, y)] = primitive;

                //移除最左端和最右端的值
                allChildX.Remove(minX);
                allChildX.Remove(maxX);

                foreach (int childX in allChildX)
                {
                    //创建中间分支点	一			选择顺序支路中端入口
                    primitive = new LineSelectEnterMiddle();
                    items[new Point(childX, y)] = primitive;
                }
            }

            /// <summary>
            /// 创建循环式并列合流入口的分支
            /// </summary>
            /// <param name="y">分支起始Y值</param>
            /// <param name="allChildX">所有子节点的X值</param>
            /// <param name="items">图元集 会改变</param>
            private static void createParaEnterBranch(int y, List<int> allChildX,
                ref Dictionary<Point, Primitive> items)
            {
                // Same layout as the select split but draws a double-bar parallel line with the
                // parallel end and middle pieces.
                Primitive primitive;
                int maxX = Common.GetMaxValue(allChildX);
                int minX = Common.GetMinValue(allChildX);

                //唯一分支时
                if (maxX == minX)
                {
                    items[new Point(maxX, y)] = new LineVerticalBar();
                    return;
                }

                // Double bars mark a parallel split.
                createLine(minX, maxX, y, ref items, true);

                //创建左端分支点
                primitive = new LineParallelEnterLeft();
                items[new Point(minX, y)] = primitive;
                //创建右端分支点
                primitive = new LineParallelEnterRight();
                items[new Point(maxX, y)] = primitive;

                //移除最左端和最右端的值
                allChildX.Remove(minX);
                allChildX.Remove(maxX);

                foreach (int childX in allChildX)
                {
                    //创建中间分支点
                    primitive = new LineParallelEnterMiddle();
                    items[new Point(childX, y)] = primitive;
                }
            }

            /// <summary>
            /// 调用方法创建入口分支
            /// </summary>
            /// <param name="node"></param>
            /// <param name="items"></param>
            private static void createEnterBranch(NodeInfo node, Dictionary<Point, NodeInfo> nodes,
                ref Dictionary<Point, Primitive> items)
            {
                // Collects each child's computed column through the XY lookup.
                List<int> allChildrenX = new List<int>();
                foreach (SFCTreeNode childNode in node.ChildNodes)
                {
                    allChildrenX.Add(nodes[childNode.XY].X);
                }
                if (node.ConnectMode == ConnectMode.SelectEnter)
                {
                    // The split line goes on the row just below the node, the row a child after a
                    // marker is skipped over in confirmNodeY (father's Y + 2).
                    createSelEnterBranch(node.Y + 1, allChildrenX, ref items);
                }
                else if (node.ConnectMode == ConnectMode.ParallelEnter)
                {
                    createParaEnterBranch(node.Y + 1, allChildrenX, ref items);
                }
            }

            /// <summary>
            /// 创建循环式并列分支出的分支
            /// </summary>
            /// <param name="y">分支起始Y值</param>
            /// <param name="allChildX">所有子节点的X值</param>
            /// <param name="items">图元集 会改变</param>
            private static void createSelExitBranch(int y, List<int> allChildX,
                ref Dictionary<Point, Primitive> items)
            {
                // Draws a select join line on row y across the columns of the joined branches. The
                // list passed in is modified by the Remove calls below.
                Primitive primitive;
                int maxX = Common.GetMaxValue(allChildX);
                int minX = Common.GetMinValue(allChildX);
                //唯一分支时	一			选择循环支路出口
                if (maxX == minX)
                {
                    items[new Point(maxX, y)] = new LineVerticalBar();
                    return;
                }

                // As with the splits, end and middle pieces overwrite the plain line at the branch
                // columns.
                createLine(minX, maxX, y, ref items, false);
                //创建左端分支点	一			选择循环支路左端出口
                primitive = new LineSelectExitLeft();
                items[new Point(minX, y)] = primitive;
                //创建右端分支点	一			选择循环支路右端出口
                primitive = new LineSelectExitRight();
                items[new Point(maxX, y)] = primitive;

                //移除最左端和最右端的值
                allChildX.Remove(minX);
                allChildX.Remove(maxX);

                foreach (int childX in allChildX)
                {
                    //创建中间分支点	一			选择循环支路中端出口
                    primitive = new LineSelectExitMiddle();
                    items[new Point(childX, y)] = primitive;
                }
            }

            /// <summary>
            /// 创建循环式并列分支出口的分支
            /// </summary>
            /// <param name="y">分支起始Y值</param>
            /// <param name="allChildX">所有子节点的X值</param>
            /// <param name="items">图元集 会改变</param>
            private static void createParaExitBranch(int y, List<int> allChildX,
                ref Dictionary<Point, Primitive> items)
            {
                // Parallel counterpart of createSelExitBranch, drawn with double bars and the
                // parallel exit pieces.
                Primitive primitive;
                int maxX = Common.GetMaxValue(allChildX);
                int minX = Common.GetMinValue(allChildX);
                //唯一分支时
                if (maxX == minX)
                {
                    items[new Point(maxX, y)] = new LineVerticalBar();
                    return;
                }

                createLine(minX, maxX, y, ref items, true);

                //创建左端分支点
                primitive = new LineParallelExitLeft();
                items[new Point(minX, y)] = primitive;
                //创建右端分支点
                primitive = new LineParallelExitRight();
                items[new Point(maxX, y)] = primitive;

                //移除最左端和最右端的值
                allChildX.Remove(minX);
                allChildX.Remove(maxX);

                foreach (int childX in allChildX)
                {
                    //创建中间分支点
                    primitive = new LineParallelExitMiddle();
                    items[new Point(childX, y)] = primitive;
                }
            }

            /// <summary>
            /// 调用方法创建出口分支
            /// </summary>
            /// <param name="node"></param>
            /// <param name="items"></param>
            private static void createExitBranch(NodeInfo node, Dictionary<Point, NodeInfo> nodes,
                ref Dictionary<Point, Primitive> items)
            {
                // An exit node without a child throws on ChildNodes[0]; nodes reaching the other
                // branches here have a child.
                List<int> allChildrenX = new List<int>();
                if (node.ConnectMode == ConnectMode.SelectExit)
                {
                    SFCTreeNode childNode = node.ChildNodes[0];
                    // Columns come from every father of the step below the join, so one exit node
                    // draws the join across all incoming branches. Each exit node of the same join
                    // repeats this on the same cells, and the indexer writes in the helpers
                    // overwrite instead of throwing.
                    foreach (SFCTreeNode treeNode in childNode.FatherNodes)
                    {
                        allChildrenX.Add(nodes[treeNode.XY].X);
                    }
                    // The join line goes on the row just above the step after the join, the row
                    // createVerticalLine leaves free.
                    createSelExitBranch(nodes[childNode.XY].Y - 1, allChildrenX, ref items);
                }
                else if (node.ConnectMode == ConnectMode.ParallelExit)
                {
                    SFCTreeNode childrenNode = node.ChildNodes[0];
                    foreach (SFCTreeNode treeNode in childrenNode.FatherNodes)
                    {
                        allChildrenX.Add(nodes[treeNode.XY].X);
                    }
                    createParaExitBranch(nodes[childrenNode.XY].Y - 1, allChildrenX, ref items);
                }
            }

            /// <summary>
            /// 调用方法创建分支
            /// </summary>
            /// <param name="node"></param>
            /// <param name="items"></param>
            private static void createBranch(NodeInfo node, Dictionary<Point, NodeInfo> nodes,
                ref Dictionary<Point, Primitive> items)
            {
                // At most one of these draws anything, since each checks a different ConnectMode.
                createEnterBranch(node, nodes, ref items);
                createExitBranch(node, nodes, ref items);
            }
            #endregion
        }

        /// <summary>
        /// The layout used by HandleNodeTree.TranNodeTree. It keeps the existing cell positions,
        /// compacts them, and redraws from the tree built on the compacted grid.
        /// </summary>
        class TranNodeTreeHandle2
        {
            internal static bool TranNodeTree(SFCBlock sfcBlock)
            {
                // UpAllNode and LeftAllNode below rearrange this dictionary in place.
                Dictionary<Point, Primitive> primitiveDic = sfcBlock.PrimitiveTree.PrimitiveDic;
                List<SFCTreeNode> treeNodes;
                //转换为节点树，此处转换的目的只是为了验证
                NodeTree nodeTree = new NodeTree();
                // Checks that the grid as given forms a tree before any compaction runs; with no
                // tree, the grid is not touched.
                nodeTree.CreateNodeTrees(primitiveDic, out treeNodes);
                if (treeNodes.Count < 1)
                {
                    return false;
                }

                // Nodes and branch spans are pulled up first, then branches are pulled left.
                UpAllNode(ref primitiveDic);
                LeftAllNode(ref primitiveDic);

                // The tree is rebuilt from the compacted grid, so each node's XY is now its
                // compacted position.
                nodeTree.CreateNodeTrees(primitiveDic, out treeNodes);
                if (treeNodes.Count < 1)
                {
                    // Returns false without assigning a new dictionary to the block.
                    return false;
                }

                //创建一个图元集
                Dictionary<Point, Primitive> items = new Dictionary<Point, Primitive>();

                //创建一个以SFCTreeNode信息创建的图元集
                CreatePrimitiveDic(treeNodes[0], ref items);
                // The redrawn dictionary replaces the block's grid.
                sfcBlock.PrimitiveTree.PrimitiveDic = items;
                return true;
            }

            #region 从SFCTreeNode节点树创建图元集
            /// <summary>
            /// Redraws the tree depth first at each node's own XY. It draws the node, the bars down
            /// to its children, any split or join line, and then recurses into each child.
            /// </summary>
            private static void CreatePrimitiveDic(SFCTreeNode node, ref Dictionary<Point, Primitive> items)
            {
                // A node reachable through several fathers, such as the step below a join, is
                // drawn only on its first visit.
                if (items.ContainsKey(node.XY))
                {
                    return;
                }
                CreateNode(node, ref items);
                // A node with the enum's default value is handled like Common.
                if (node.ConnectMode == ConnectMode.Common || node.ConnectMode == default(ConnectMode))
                {
                    foreach (SFCTreeNode childNode in node.ChildNodes)
                    {
                        Point childPoint = childNode.XY;
                        // Bars fill the child's column from the row below this node to the row
                        // above the child. For example, a node at (1,2) and a child at (1,5) give
                        // bars at (1,3) and (1,4). An adjacent child gets no bar.
                        CreateVerticalLine(childPoint.X, node.XY.Y + 1, childNode.XY.Y - 1, ref items);
                    }
                }
                else if (node.ConnectMode == ConnectMode.ParallelExit || node.ConnectMode == ConnectMode.SelectExit)
                {
                    //循环结束节点
                    foreach (SFCTreeNode childNode in node.ChildNodes)
                    {
                        Point childPoint = node.XY;
                        // An exit node's bar runs in its own column down to two rows above the
                        // next step, leaving the row just above that step for the join line.
                        CreateVerticalLine(childPoint.X, node.XY.Y + 1, childNode.XY.Y - 2, ref items);
                    }

                }
                else
                {
                    if (node.ChildNodes.Count > 0)
                    {
                        Point childPoint = node.XY;
                        // A split node's bar stops two rows above its first child, leaving the row
                        // just above that child for the split line drawn by CreataBranch.
                        CreateVerticalLine(childPoint.X, node.XY.Y + 1, node.ChildNodes[0].XY.Y - 2, ref items);
                    }
                }

                // Only split or join nodes with a child get a horizontal branch line.
                if (node.ConnectMode != ConnectMode.Common && node.ConnectMode != default(ConnectMode))
                {
                    if (node.ChildNodes.Count > 0)
                    {
                        CreataBranch(node, ref items);
                    }
                }

                foreach (SFCTreeNode childNode in node.ChildNodes)
                {
                    // Recursion follows every child, including each branch of a split.
                    CreatePrimitiveDic(childNode, ref items);
                }
            }

            /// <summary>
            /// 根据节点类型在对应位置创建出节点
            /// </summary>
            /// <param name="node"></param>
            /// <param name="items"></param>
            private static void CreateNode(SFCTreeNode node, ref Dictionary<Point, Primitive> items)
            {
                // Maps the node kind to its primitive and passes on SelfNodeNum. Any other
                // PrimitiveType throws with a translated message.
                Primitive prim;
                switch (node.SelfNode)
                {
                    case PrimitiveType.NodeStart:
                        prim = new NodeStart(node.SelfNodeNum);
                        break;
                    case PrimitiveType.NodeCommon:
                        prim = new NodeCommon(node.SelfNodeNum);
                        break;
                    case PrimitiveType.NodeCondition:
                        prim = new NodeCondition(node.SelfNodeNum);
                        break;
                    case PrimitiveType.NodeJump:
                        prim = new NodeJump(node.SelfNodeNum);
                        break;
                    case PrimitiveType.NodeEnd:
                        prim = new NodeEnd(node.SelfNodeNum);
                        break;
                    default:
                        throw new Exception(Lang.Tr("未知的节点类型"));
                }
                // The ContainsKey check in the caller keeps a node from being drawn twice, but Add
                // still throws if a line already sits on this cell.
                items.Add(node.XY, prim);
            }

            /// <summary>
            /// 创建垂直线
            /// </summary>
            /// <param name="columnIndex"></param>
            /// <param name="startRowIndex"></param>
            /// <param name="endRowIndex"></param>
            /// <param name="items"></param>
            private static void CreateVerticalLine(int columnIndex, int startRowIndex, int endRowIndex, ref Dictionary<Point, Primitive> items)
            {
                // Inclusive range; a start row greater than the end row adds nothing. Add throws
                // if a cell in the range is already taken.
                for (int i = startRowIndex; i <= endRowIndex; i++)
                {
                    items.Add(new Point(columnIndex, i), new LineVerticalBar());
                }
            }

            /// <summary>
            /// 创建分支
            /// </summary>
            /// <param name="node"></param>
            /// <param name="items"></param>
            private static void CreataBranch(SFCTreeNode node, ref Dictionary<Point, Primitive> items)
            {
                // Every branch line is drawn on the row just above the node's first child, so the
                // first child's row decides where the line goes.
                List<int> lineIndex = new List<int>();
                //当前节点是并行入口
                if (node.ConnectMode == ConnectMode.ParallelEnter)
                {
                    //创建两端分支点连线
                    foreach (SFCTreeNode childNode in node.ChildNodes)
                    {
                        lineIndex.Add(childNode.XY.X);
                    }

                    // Sorting puts the leftmost branch column first and the rightmost last, so the
                    // ends and the middles can be read by index.
                    lineIndex.Sort();

                    // With one branch, a lone left piece goes in the split node's own column.
                    if (lineIndex.Count == 1)
                    {
                        items.Add(new Point(node.XY.X, node.ChildNodes[0].XY.Y - 1), new LineParallelEnterLeft());
                    }
                    else
                    {
                        // Split lines use Add, so a cell already taken in the span throws
                        // ArgumentException.
                        for (int i = lineIndex[0]; i <= lineIndex[lineIndex.Count - 1]; i++)
                        {
                            items.Add(new Point(i, node.ChildNodes[0].XY.Y - 1), new LineDoubleBar());
                        }
                        // The end pieces overwrite the first and last cells of the bar line. For
                        // example, columns 0, 1 and 3 give a left piece at 0, a middle at 1, a
                        // double bar at 2 and a right piece at 3.
                        items[new Point(lineIndex[0], node.ChildNodes[0].XY.Y - 1)] = new LineParallelEnterLeft();
                        items[new Point(lineIndex[lineIndex.Count - 1], node.ChildNodes[0].XY.Y - 1)] = new LineParallelEnterRight();

                        //创建中端分支点
                        for (int i = 1; i < lineIndex.Count - 1; i++)
                        {
                            items[new Point(lineIndex[i], node.ChildNodes[0].XY.Y - 1)] = new LineParallelEnterMiddle();
                        }
                    }
                }
                //当前节点是选择入口
                else if (node.ConnectMode == ConnectMode.SelectEnter)
                {
                    //创建两端的横线
                    foreach (SFCTreeNode childNode in node.ChildNodes)
                    {
                        // Select split counterpart of the parallel case above, with single bars
                        // and the select pieces.
                        lineIndex.Add(childNode.XY.X);
                    }
                    lineIndex.Sort();

                    if (lineIndex.Count == 1)
                    {
                        items.Add(new Point(node.XY.X, node.ChildNodes[0].XY.Y - 1), new LineSelectEnterLeft());
                    }
                    else
                    {
                        for (int i = lineIndex[0]; i <= lineIndex[lineIndex.Count - 1]; i++)
                        {
                            // Add throws if any cell of the span is already taken.
                            items.Add(new Point(i, node.ChildNodes[0].XY.Y - 1), new LineHorizontalBar());
                        }
                        items[new Point(lineIndex[0], node.ChildNodes[0].XY.Y - 1)] = new LineSelectEnterLeft();
                        items[new Point(lineIndex[lineIndex.Count - 1], node.ChildNodes[0].XY.Y - 1)] = new LineSelectEnterRight();

                        //创建中端分支点
                        for (int i = 1; i < lineIndex.Count - 1; i++)
                        {
                            items[new Point(lineIndex[i], node.ChildNodes[0].XY.Y - 1)] = new LineSelectEnterMiddle();
                        }
                    }
                }
                //当前节点是并行出口
                else if (node.ConnectMode == ConnectMode.ParallelExit)
                {
                    //创建两端分支点连线
                    foreach (SFCTreeNode childNode in node.ChildNodes[0].FatherNodes)
                    {
                        lineIndex.Add(childNode.XY.X);
                    }

                    lineIndex.Sort();

                    if (lineIndex.Count == 1)
                    {
                        // Add throws if the cell is taken; in the multi-branch case the indexer is
                        // used instead.
                        items.Add(new Point(node.XY.X, node.ChildNodes[0].XY.Y - 1), new LineParallelExitLeft());
                    }
                    else
                    {
                        for (int i = lineIndex[0]; i <= lineIndex[lineIndex.Count - 1]; i++)
                        {
                            // Each exit node of the same join reaches this code and writes the
                            // same cells, so the indexer overwrites instead of throwing as Add
                            // would.
                            items[new Point(i, node.ChildNodes[0].XY.Y - 1)] = new LineDoubleBar();
                        }
                        items[new Point(lineIndex[0], node.ChildNodes[0].XY.Y - 1)] = new LineParallelExitLeft();
                        items[new Point(lineIndex[lineIndex.Count - 1], node.ChildNodes[0].XY.Y - 1)] = new LineParallelExitRight();

                        //创建中端分支点
                        for (int i = 1; i < lineIndex.Count - 1; i++)
                        {
                            Point point = new Point(lineIndex[i], node.ChildNodes[0].XY.Y - 1);
                            items[point] = new LineParallelExitMiddle();
                        }
                    }
                }
                //当前节点是选择出口
                else if (node.ConnectMode == ConnectMode.SelectExit)
                {
                    //创建两端的横线
                    foreach (SFCTreeNode childNode in node.ChildNodes[0].FatherNodes)
                    {
                        lineIndex.Add(childNode.XY.X);
                    }
                    lineIndex.Sort();

                    if (lineIndex.Count == 1)
                    {
                        items.Add(new Point(node.XY.X, node.ChildNodes[0].XY.Y - 1), new LineSelectExitLeft());
                    }
                    else
                    {
                        for (int i = lineIndex[0]; i <= lineIndex[lineIndex.Count - 1]; i++)
                        {
                            // The indexer is used here too, because every exit node of the join
                            // redraws the same cells.
                            items[new Point(i, node.ChildNodes[0].XY.Y - 1)] = new LineHorizontalBar();
                        }
                        items[new Point(lineIndex[0], node.ChildNodes[0].XY.Y - 1)] = new LineSelectExitLeft();
                        items[new Point(lineIndex[lineIndex.Count - 1], node.ChildNodes[0].XY.Y - 1)] = new LineSelectExitRight();

                        //创建中端分支点
                        for (int i = 1; i < lineIndex.Count - 1; i++)
                        {
                            Point point = new Point(lineIndex[i], node.ChildNodes[0].XY.Y - 1);
                            items[point] = new LineSelectExitMiddle();
                        }
                    }
                }
            }
            #endregion

            #region 对图元集进行整理
            /// <summary>
            /// 将所有节点靠上移，且不改变节点的横坐标
            /// </summary>
            /// <param name="items"></param>
            private static void UpAllNode(ref Dictionary<Point, Primitive> items)
            {
                // Works on a snapshot of the entries so that items can be changed during the loop.
                // Each entry is then moved from its original key, and relativeHeight counts how
                // many rows it has risen.
                List<KeyValuePair<Point, Primitive>> itemList = new List<KeyValuePair<Point, Primitive>>(items);
                if (items.Count > 0)
                {
                    //按纵轴坐标进行排序
                    itemList.Sort((s1, s2) =>
                    {
                        // Sorts descending by row, then by column; the Reverse below turns this
                        // into top-to-bottom, left-to-right order, so upper items settle before
                        // lower ones.
                        int i = s2.Key.Y.CompareTo(s1.Key.Y);
                        if (i == 0)
                        {
                            i = s2.Key.X.CompareTo(s1.Key.X);
                        }
                        return i;
                    });
                    itemList.Reverse();

                }

                //进行移动
                foreach (KeyValuePair<Point, Primitive> itemKeyValue in itemList)
                {
                    // The current row of the entry is its original Y - relativeHeight + 1; the
                    // cell it tries to move into is Y - relativeHeight.
                    int relativeHeight = 1;

                    while (true)
                    {
                        //判断当前节点是不是节点
                        if (itemKeyValue.Value is GraphicsNode)
                        {
                            //如果是节点，判断是否能向上移动一行
                            Point upNodePoint = new Point(itemKeyValue.Key.X, itemKeyValue.Key.Y - relativeHeight);
                            //判断上一个图元是不是直线，不是直线是不能移动的
                            if (!(items.ContainsKey(upNodePoint)) || !(items[upNodePoint] is LineVerticalBar))
                            {
                                break;
                            }
                            //以上判断都通过，可以向上移动一行
                            items[upNodePoint] = itemKeyValue.Value;
                            // The vacated cell gets a new vertical bar, so the connection to
                            // whatever lies below stays drawn.
                            items[new Point(upNodePoint.X, upNodePoint.Y + 1)] = new LineVerticalBar();
                            relativeHeight += 1;
                        }
                        else
                        {
                            // Any other line primitive stays in place. Only a left end piece can
                            // start a move, and it carries its whole horizontal span with it.
                            if (!(itemKeyValue.Value is LineParallelEnterLeft)
                                && !(itemKeyValue.Value is LineParallelExitLeft)
                                && !(itemKeyValue.Value is LineSelectEnterLeft)
                                && !(itemKeyValue.Value is LineSelectExitLeft))
                            {
                                break;
                            }
                            int rightX = itemKeyValue.Key.X;
                            // Looks right along the current row, up to column 7, for the matching
                            // right end piece. If none is found, rightX stays at the left column
                            // and only that cell moves.
                            for (int i = itemKeyValue.Key.X; i < 8; i++)
                            {
                                if (items.ContainsKey(new Point(i, itemKeyValue.Key.Y - relativeHeight + 1)))
                                {
                                    if (items[new Point(i, itemKeyValue.Key.Y - relativeHeight + 1)] is LineParallelEnterRight ||
                                        items[new Point(i, itemKeyValue.Key.Y - relativeHeight + 1)] is LineParallelExitRight ||
                                        items[new Point(i, itemKeyValue.Key.Y - relativeHeight + 1)] is LineSelectEnterRight ||
                                        items[new Point(i, itemKeyValue.Key.Y - relativeHeight + 1)] is LineSelectExitRight)
                                    {
                                        rightX = i;
                                        break;
                                    }
                                }
                            }

                            //判断是否存平行横线和是否存在竖线
                            bool canMove = true;
                            Point upPoint = new Point(itemKeyValue.Key.X, itemKeyValue.Key.Y - relativeHeight);
                            // The left end can only rise into a vertical bar.
                            if (!(items.ContainsKey(upPoint)) || !(items[upPoint] is LineVerticalBar))
                            {
                                break;
                            }

                            // Every occupied cell above the rest of the span must also be a
                            // vertical bar; empty cells are allowed.
                            for (int i = itemKeyValue.Key.X + 1; i <= rightX; i++)
                            {
                                if (items.ContainsKey(new Point(i, itemKeyValue.Key.Y - relativeHeight)))
                                {
                                    if (!(items[new Point(i, itemKeyValue.Key.Y - relativeHeight)] is LineVerticalBar))
                                    {
                                        canMove = false;
                                    }
                                }
                            }

                            if (!canMove)
                            {
                                break;
                            }

                            //进行移动，只在向下连接的图元下方留下竖线
                            for (int i = itemKeyValue.Key.X; i <= rightX; i++)
                            {
                                items[new Point(i, itemKeyValue.Key.Y - relativeHeight)] = items[new Point(i, itemKeyValue.Key.Y - relativeHeight + 1)];
                                if (items[new Point(i, itemKeyValue.Key.Y - relativeHeight)].DataStreamDirs.Contains(Directions.Down))
                                    items[new Point(i, itemKeyValue.Key.Y - relativeHeight + 1)] = new LineVerticalBar();
                                else
                                    items.Remove(new Point(i, itemKeyValue.Key.Y - relativeHeight + 1));
                            }

                            // The next pass looks one row higher.
                            relativeHeight++;
                        }
                    }
                }
            }

            /// <summary>
            /// 删除只含竖线的行，遇到没有图元的行时停止
            /// </summary>
            /// <param name="items"></param>
            private static void DeleteEmptyRow(ref Dictionary<Point, Primitive> items)
            {
                //获取最大纵坐标
                int maxY = 0;
                // Finds the bottom row. The scan below checks rows 0 through maxY - 1, using
                // columns 0 to 7.
                foreach (Point point in items.Keys)
                {
                    maxY = point.Y > maxY ? point.Y : maxY;
                }

                int heightIndex = 0;
                while (heightIndex < maxY)
                {
                    // Despite its name, isEmptyRow becomes true as soon as the row holds any
                    // primitive; hasNode records whether anything other than a vertical bar is
                    // present.
                    bool isEmptyRow = false;
                    bool hasNode = false;
                    for (int i = 0; i < 8; i++)
                    {
                        if (items.ContainsKey(new Point(i, heightIndex)))
                        {
                            if (items[new Point(i, heightIndex)] is LineVerticalBar)
                            {
                                isEmptyRow = true;
                            }
                            else
                            {
                                isEmptyRow = true;
                                hasNode = true;
                            }
                        }
                    }

                    // A row with no primitives in the scanned columns ends the scan.
                    if (!isEmptyRow)
                    {
                        return;
                    }

                    // A row holding only vertical bars is removed, and everything below moves up
                    // one row.
                    if (!hasNode)
                    {
                        //删除当前行，下方所有图元上移一行
                        DeleteLine(heightIndex, ref items);
                    }
                    else
                    {
                        heightIndex++;
                    }
                }
            }

            /// <summary>
            /// 删除一行
            /// </summary>
            /// <param name="y">行号</param>
            /// <param name="items">图元集</param>
            private static void DeleteLine(int y, ref Dictionary<Point, Primitive> items)
            {
                // Positions are collected first and changed afterwards, because modifying a
                // Dictionary while enumerating its Keys throws InvalidOperationException.
                List<Point> movedPoints = new List<Point>();
                List<Point> deletedPonits = new List<Point>();

                foreach (Point currentIndex in items.Keys)
                {
                    if (currentIndex.Y == y)
                    {
                        deletedPonits.Add(currentIndex);
                    }
                    else if (currentIndex.Y > y)
                    {
                        movedPoints.Add(currentIndex);
                    }
                }

                foreach (Point deletedPoint in deletedPonits)
                {
                    items.Remove(deletedPoint);
                }

                // Row y is already empty when the moves run, so the top row has a free target.
                MovePrimitive(ref items, movedPoints);
            }

            /// <summary>
            /// Moves each listed cell up one row.
            /// </summary>
            private static void MovePrimitive(ref Dictionary<Point, Primitive> items, List<Point> movePoints)
            {
                // Sorts ascending by row, then column. Each cell then moves into a row that has
                // just been vacated, such as row y after the deletion or row y + 1 after the cells
                // from that row have moved, so Add never meets an occupied key.
                movePoints.Sort((p1, p2) =>
                {
                    if (p1.Y.CompareTo(p2.Y) != 0)
                    {
                        return p1.Y.CompareTo(p2.Y);
                    }
                    else
                    {
                        return p1.X.CompareTo(p2.X);
                    }
                });
                foreach (Point point in movePoints)
                {
                    Primitive primitive = items[point];
                    items.Remove(point);
                    items.Add(new Point(point.X, point.Y - 1), primitive);
                }
            }

            /// <summary>
            /// 以最左端的图元为基准，统一向左
            /// </summary>
            /// <param name="items"></param>
            private static void LeftAllNode(ref Dictionary<Point, Primitive> items)
            {
                //取得最大纵坐标
                int maxLong = 0;
                // Finds the bottom row, so every row in columns 1 through 7 can be scanned.
                foreach (Point point in items.Keys)
                {
                    maxLong = point.Y > maxLong ? point.Y : maxLong;
                }

                //标记列
                for (int i = 1; i < 8; i++)
                {
                    //遍历行
                    for (int j = 0; j <= maxLong; j++)
                    {
                        //判断是不是平行合流/选择
                        if (items.ContainsKey(new Point(i, j)))
                        {
                            // The top of a non-leftmost branch is a middle or right piece on a
                            // split line.
                            if (items[new Point(i, j)] is LineParallelEnterMiddle ||
                                items[new Point(i, j)] is LineParallelEnterRight ||
                                items[new Point(i, j)] is LineSelectEnterMiddle ||
                                items[new Point(i, j)] is LineSelectEnterRight)
                            {
                                //查找同一列中相应分支发出点
                                for (int k = j; k <= maxLong; k++)
                                {
                                    if (!items.ContainsKey(new Point(i, k)))
                                    {
                                        break;
                                    }
                                    if (items[new Point(i, k)] is LineParallelExitMiddle ||
                                        items[new Point(i, k)] is LineParallelExitRight ||
                                        items[new Point(i, k)] is LineSelectExitMiddle ||
                                        items[new Point(i, k)] is LineSelectExitRight ||
                                        items[new Point(i, k)] is NodeEnd ||
                                        items[new Point(i, k)] is NodeJump)
                                    {
                                        // The branch's top and bottom cells are passed on, and
                                        // MoveBranch shifts the whole column span between them.
                                        MoveBranch(new Point(i, j), new Point(i, k), ref items);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// 将分支向左移
            /// </summary>
            /// <param name="firstPoint">分支的最上端</param>
            /// <param name="lastPoint">分支的最下端</param>
            /// <param name="items"></param>
            private static void MoveBranch(Point firstPoint, Point lastPoint, ref Dictionary<Point, Primitive> items)
            {
                // Shifts the column span from firstPoint.Y to lastPoint.Y one column left per
                // pass. relativeWidth counts the passes, so the span's current column is
                // firstPoint.X - relativeWidth + 1.
                int relativeWidth = 1;
                while (true)
                {
                    //左侧已是分支线的最左端，或已到第0列
                    Primitive left;
                    // Stops when the cell to the left of the top is empty, which includes column
                    // -1, or is the split's left end piece, since the branch cannot pass the
                    // split's leftmost column.
                    if (!items.TryGetValue(new Point(firstPoint.X - relativeWidth, firstPoint.Y), out left) ||
                        left is LineSelectEnterLeft || left is LineParallelEnterLeft)
                    {
                        return;
                    }
                    // The bottom cell is always present, since LeftAllNode found it occupied and
                    // each pass copies it left.
                    if (items[new Point(firstPoint.X - relativeWidth + 1, lastPoint.Y)] is NodeJump ||
                        items[new Point(firstPoint.X - relativeWidth + 1, lastPoint.Y)] is NodeEnd)
                    {
                        //如果分支有末端终止符,则遍历到终止符，而不是分支的末端
                        for (int i = firstPoint.Y + 1; i <= lastPoint.Y; i++)
                        {
                            // The top row, firstPoint.Y, is not checked here. It lies on the entry
                            // junction's horizontal line, so the cell to its left is expected to
                            // be occupied; the loop's first check stops at the junction's left end.
                            if (items.ContainsKey(new Point(firstPoint.X - relativeWidth, i)))
                            {
                                return;
                            }
                        }
                    }
                    else
                    {
                        //如果分支没有末端终止符
                        for (int i = firstPoint.Y + 1; i < lastPoint.Y; i++)
                        {
                            if (items.ContainsKey(new Point(firstPoint.X - relativeWidth, i)))
                            {
                                return;
                            }
                        }
                    }

                    //进行移动
                    for (int i = firstPoint.Y; i <= lastPoint.Y; i++)
                    {
                        // Copies each cell of the span one column left, overwriting what is there.
                        items[new Point(firstPoint.X - relativeWidth, i)] = items[new Point(firstPoint.X - relativeWidth + 1, i)];

                        // A parallel left or middle piece leaves a double bar behind, so the split
                        // or join line stays continuous at the old column.
                        if (items[new Point(firstPoint.X - relativeWidth + 1, i)] is LineParallelEnterLeft ||
                            items[new Point(firstPoint.X - relativeWidth + 1, i)] is LineParallelExitLeft ||
                            items[new Point(firstPoint.X - relativeWidth + 1, i)] is LineParallelEnterMiddle ||
                            items[new Point(firstPoint.X - relativeWidth + 1, i)] is LineParallelExitMiddle)
                        {
                            items[new Point(firstPoint.X - relativeWidth + 1, i)] = new LineDoubleBar();
                        }
                        else if (items[new Point(firstPoint.X - relativeWidth + 1, i)] is LineSelectEnterLeft ||
                             items[new Point(firstPoint.X - relativeWidth + 1, i)] is LineSelectExitLeft ||
                             items[new Point(firstPoint.X - relativeWidth + 1, i)] is LineSelectEnterMiddle ||
                             items[new Point(firstPoint.X - relativeWidth + 1, i)] is LineSelectExitMiddle)
                        {
                            // A select left or middle piece leaves a single bar behind for the
                            // same reason.
                            items[new Point(firstPoint.X - relativeWidth + 1, i)] = new LineHorizontalBar();
                        }
                        else
                        {
                            // Any other cell is emptied, including a right end piece, so a line
                            // ending there becomes one column shorter. For example, a middle piece
                            // at (3,2) with an exit middle at (3,6) and free cells in column 2
                            // moves to column 2, leaving double bars at (3,2) and (3,6) and empty
                            // cells from (3,3) to (3,5).
                            items.Remove(new Point(firstPoint.X - relativeWidth + 1, i));
                        }
                    }

                    // The next pass tries one more column to the left.
                    relativeWidth++;
                }
            }
            #endregion
        }
    }
}
