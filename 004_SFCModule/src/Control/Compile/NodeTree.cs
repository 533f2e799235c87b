/*
 * Turns a grid of SFC cells into linked trees of step and condition nodes. Cells are numbered in
 * SortDic order. Each port of a cell gets a net number taken from an already numbered neighbour
 * whose facing port points back, so wire cells that touch share one number, and nets reached from
 * two sides are merged into one. Wire cells whose net touches no node are then dropped from the
 * caller's dictionary, and branch bars are mapped from their net number to a connection mode. Two
 * nodes become father and child when the father's Down number equals the child's Up number. The
 * public CreateNodeTrees runs these steps in that order, and each later step reads the number
 * table the earlier ones filled.
 */
using SFCModule.Model;
using SFCModule.Utility;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace SFCModule.Control.Compile
{
    /// <summary>
    /// Keeps its tables in fields between the steps of one CreateNodeTrees call. The tables are
    /// rebuilt on each call, but the counter is not, so numbers keep rising across calls; this does
    /// no harm because numbers are only compared for equality.
    /// </summary>
    public class NodeTree
    {
        /// <summary>
        /// Next free line number; it starts at 1 because -1 marks "no neighbour".
        /// </summary>
        private int virturalLineNum = 1;
        /// <summary>
        /// Wire cells that found no numbered neighbour at the time they were numbered;
        /// RemoveIsolatedLine looks at them again once all cells are numbered.
        /// </summary>
        private List<Point> m_isolatedLines;
        /// <summary>
        /// Per cell, the net number of each port. It is filled in sort order, so while numbering is
        /// under way it holds only the cells already handled.
        /// </summary>
        private Dictionary<Point, VirturalLine> m_virturalLineDic;
        /// <summary>
        /// Node position mapped to the positions of nodes directly below it, meaning nodes whose Up
        /// net equals its Down net; filled by CreateTreeNodes and read when linking.
        /// </summary>
        private Dictionary<Point, List<Point>> m_childNodesDic;
        /// <summary>
        /// Node position mapped to the positions of nodes directly above it, meaning nodes whose
        /// Down net equals its Up net.
        /// </summary>
        private Dictionary<Point, List<Point>> m_fatherNodesDic;

        /// <summary>
        /// The order matters: a cell can only take numbers from neighbours earlier in the list, so
        /// a net first met from two ends gets two numbers, which a later wire cell between them
        /// must merge.
        /// </summary>
        private void CreateVirturalLineDic(List<KeyValuePair<Point, Primitive>> sortDicElements)
        {
            m_isolatedLines = new List<Point>();
            m_virturalLineDic = new Dictionary<Point, VirturalLine>();

            foreach (KeyValuePair<Point, Primitive> item in sortDicElements)
            {
                // Node cells keep a separate number per port, while every other primitive is
                // treated as a wire whose ports all share one number.
                if (item.Value is GraphicsNode)
                {
                    CreateNodeVirturalLine(item);
                }
                else
                {
                    CreateLineVirturalLine(item);
                }
            }
        }

        /// <summary>
        /// Each port of a node takes the facing neighbour's number, or a fresh one if that
        /// neighbour is not numbered yet or has no port facing back. Example: a step at (3,4) with
        /// Up and Down ports, and a wire at (3,3) already numbered 7 with a Down port. Up becomes
        /// 7, and Down gets the next free number, say 12, which the wire at (3,5) later picks up
        /// through its Up port.
        /// </summary>
        private void CreateNodeVirturalLine(KeyValuePair<Point, Primitive> keyValuePair)
        {
            List<Directions> dataStreamDirs = keyValuePair.Value.DataStreamDirs;
            VirturalLine data = new VirturalLine();
            data.IsNode = true;
            foreach (Directions item in dataStreamDirs)
            {
                // -1 means there is no numbered neighbour port facing this one.
                int lineNum = GetNextToElementNum(keyValuePair.Key, item);
                if (lineNum != -1)
                {
                    data.DataStreamNumDic.Add(item, lineNum);
                }
                else
                {
                    data.DataStreamNumDic.Add(item, virturalLineNum);
                    virturalLineNum++;
                }
            }

            m_virturalLineDic.Add(keyValuePair.Key, data);
        }

        /// <summary>
        /// Every port of a wire gets one number: the first neighbour's number, with each further
        /// neighbour's net renamed to it. Example: a wire at (5,2) with Left and Right ports, whose
        /// left neighbour is on net 3 and right neighbour on net 8. num becomes 3, then every 8 in
        /// the table becomes 3, joining both nets.
        /// </summary>
        private void CreateLineVirturalLine(KeyValuePair<Point, Primitive> keyValuePair)
        {
            int num = -1;
            List<Directions> dataStreamDirs = keyValuePair.Value.DataStreamDirs;
            VirturalLine data = new VirturalLine();
            data.IsNode = false;
            foreach (Directions item in dataStreamDirs)
            {
                int nextToNum = GetNextToElementNum(keyValuePair.Key, item);
                if (nextToNum != -1)
                {
                    if (num == -1)
                    {
                        num = nextToNum;
                    }
                    else
                    {
                        // Renames nextToNum to num across the table; when both are already equal
                        // nothing changes.
                        MergeSameLine(nextToNum, num);
                    }
                }
            }

            // With no numbered neighbour yet, the line takes a fresh number that later neighbours
            // join, and is recorded as isolated until the removal looks again.
            if (num == -1)
            {
                m_isolatedLines.Add(keyValuePair.Key);
                num = virturalLineNum;
                virturalLineNum++;
            }

            // The cell's own entries are written only after the merges, and it is stored only
            // afterwards, so the merges cannot reach it; it takes num directly.
            foreach (Directions item in dataStreamDirs)
            {
                data.DataStreamNumDic.Add(item, num);
            }

            m_virturalLineDic.Add(keyValuePair.Key, data);
        }

        /// <summary>
        /// Replaces findNum with replaceNum on every port of every stored cell, nodes included, so
        /// a node port that took the old number follows the merge. Each merge scans the whole
        /// table.
        /// </summary>
        private void MergeSameLine(int findNum, int replaceNum)
        {
            foreach (VirturalLine line in m_virturalLineDic.Values)
            {
                List<Directions> dirList = new List<Directions>();
                foreach (Directions item in line.DataStreamNumDic.Keys)
                {
                    if (line.DataStreamNumDic[item] == findNum)
                    {
                        dirList.Add(item);
                    }
                }

                foreach (Directions item in dirList)
                {
                    line.DataStreamNumDic[item] = replaceNum;
                }
            }
        }

        /// <summary>
        /// Returns the number on the neighbour's port that faces back at p, or -1 when the
        /// neighbour is not numbered yet or lacks that port. Y grows downward, so Up is Y-1.
        /// Example: p (4,6) with Left looks at the Right port of (3,6).
        /// </summary>
        private int GetNextToElementNum(Point p, Directions dir)
        {
            Directions inverseDir;
            Point nextP;
            switch (dir)
            {
                case Directions.Left:
                    nextP = new Point(p.X - 1, p.Y);
                    inverseDir = Directions.Right;
                    break;
                case Directions.Right:
                    nextP = new Point(p.X + 1, p.Y);
                    inverseDir = Directions.Left;
                    break;
                case Directions.Up:
                    nextP = new Point(p.X, p.Y - 1);
                    inverseDir = Directions.Down;
                    break;
                case Directions.Down:
                    nextP = new Point(p.X, p.Y + 1);
                    inverseDir = Directions.Up;
                    break;
                // Any other Directions value looks up (-1,-1) instead of a neighbour.
                default:
                    nextP = new Point(-1, -1);
                    inverseDir = Directions.Down;
                    break;
            }

            if (m_virturalLineDic.ContainsKey(nextP))
            {
                VirturalLine data = m_virturalLineDic[nextP];
                if (data.DataStreamNumDic.ContainsKey(inverseDir))
                {
                    return data.DataStreamNumDic[inverseDir];
                }
                else
                {
                    return -1;
                }
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// This changes the caller's dictionary, so the caller loses these cells as well. A line
        /// that a node joined later through its number is kept.
        /// </summary>
        private void RemoveIsolatedLine(Dictionary<Point, Primitive> sfcNodeDic)
        {
            // The number is read again here because merges made after the line was recorded may
            // have renamed it.
            foreach (Point item in m_isolatedLines)
            {
                // All ports of a wire share one number, so the first stands for the whole net;
                // each wire is expected to have at least one port, since First throws on an empty
                // collection.
                int num = m_virturalLineDic[item].DataStreamNumDic.Values.First();
                // Only node entries count, so a net that connects wires alone is dropped.
                if (!m_virturalLineDic.Values.Any(line => line.IsNode && line.DataStreamNumDic.ContainsValue(num)))
                {
                    // The cell is removed only from the caller's dictionary; its numbers stay in
                    // m_virturalLineDic, which later steps read only through node entries.
                    sfcNodeDic.Remove(item);
                }
            }
        }

        /// <summary>
        /// The branch cell's Down entry is its net number, because wire ports share one number. A
        /// second bar on the same net means no node stands between the two bars. Example: a
        /// select-enter bar on net 9 is stored, then a parallel-exit bar also on net 9 gives
        /// InvalidBranch at the later one. The cell must have a Down port; otherwise the indexer
        /// throws KeyNotFoundException.
        /// </summary>
        private RuleErr WriteConnectMode(Point p, ConnectMode mode, Dictionary<int, ConnectMode> connectModeDic)
        {
            RuleErr err = new RuleErr();
            int num = m_virturalLineDic[p].DataStreamNumDic[Directions.Down];
            if (connectModeDic.ContainsKey(num))
            {
                err.XY = p;
                err.RuleErrType = RuleErrType.InvalidBranch;
                err.Info = Lang.Tr("两个分支之间必须存在节点");
                return err;
            }
            else
            {
                connectModeDic.Add(num, mode);
            }
            return err;
        }

        /// <summary>
        /// Only the Left piece of each branch type is classified, so each bar is recorded once
        /// under its net; all other cells stay Common and are skipped. The method stops at the
        /// first clash, and the out dictionary then holds only the bars seen before it.
        /// </summary>
        private RuleErr CreateConnectModeDic(List<KeyValuePair<Point, Primitive>> sortElements, out Dictionary<int, ConnectMode> connectModeDic)
        {
            RuleErr err = new RuleErr();
            connectModeDic = new Dictionary<int, ConnectMode>();
            foreach (KeyValuePair<Point, Primitive> item in sortElements)
            {
                ConnectMode conMode = ConnectMode.Common;
                if (item.Value is LineSelectEnterLeft)
                {
                    conMode = ConnectMode.SelectEnter;
                }
                else if (item.Value is LineSelectExitLeft)
                {
                    conMode = ConnectMode.SelectExit;
                }
                else if (item.Value is LineParallelEnterLeft)
                {
                    conMode = ConnectMode.ParallelEnter;
                }
                else if (item.Value is LineParallelExitLeft)
                {
                    conMode = ConnectMode.ParallelExit;
                }

                if (conMode != ConnectMode.Common)
                {
                    err = WriteConnectMode(item.Key, conMode, connectModeDic);
                    if (err.RuleErrType != RuleErrType.Success)
                    {
                        return err;
                    }
                }
            }
            return err;
        }

        /// <summary>
        /// Builds an unlinked SFCTreeNode for each node, in the dictionary's own order, and records
        /// its neighbour positions; linking happens in a separate pass. Each Get*Nodes call scans
        /// all cells, so the cost grows with the square of the cell count.
        /// </summary>
        private Dictionary<Point, SFCTreeNode> CreateTreeNodes(Dictionary<Point, Primitive> sfcNodeDic, Dictionary<int, ConnectMode> connectModeDic)
        {
            m_childNodesDic = new Dictionary<Point, List<Point>>();
            m_fatherNodesDic = new Dictionary<Point, List<Point>>();
            Dictionary<Point, SFCTreeNode> treeNodeDic = new Dictionary<Point, SFCTreeNode>();
            foreach (Point p in sfcNodeDic.Keys)
            {
                if (sfcNodeDic[p] is GraphicsNode)
                {
                    GraphicsNode node = (GraphicsNode)sfcNodeDic[p];
                    SFCTreeNode treeNode = new SFCTreeNode();
                    treeNode.SelfNode = sfcNodeDic[p].Type;
                    treeNode.SelfNodeNum = node.Num;
                    treeNode.XY = p;
                    treeNode.ConnectMode = GetConnectMode(p, connectModeDic);
                    treeNodeDic.Add(p, treeNode);

                    m_childNodesDic.Add(p, GetChildNodes(p));
                    m_fatherNodesDic.Add(p, GetFatherNodes(p));
                }
            }
            return treeNodeDic;
        }

        /// <summary>
        /// A node without a Down port gets End, since nothing can follow it. Otherwise it gets the
        /// mode of a branch bar on its outgoing net, or Common if there is none. Example: a step
        /// whose Down net is 9, where a select-enter bar sits, gets SelectEnter.
        /// </summary>
        private ConnectMode GetConnectMode(Point p, Dictionary<int, ConnectMode> connectModeDic)
        {
            if (m_virturalLineDic[p].DataStreamNumDic.ContainsKey(Directions.Down))
            {
                int num = m_virturalLineDic[p].DataStreamNumDic[Directions.Down];
                if (connectModeDic.ContainsKey(num))
                {
                    return connectModeDic[num];
                }

                return ConnectMode.Common;
            }
            else
            {
                return ConnectMode.End;
            }
        }

        /// <summary>
        /// A node without an Up port has no fathers. Adjacent nodes with no wire between them share
        /// the number directly, so they are linked as well.
        /// </summary>
        private List<Point> GetFatherNodes(Point p)
        {
            List<Point> fatherNodes = new List<Point>();
            if (m_virturalLineDic[p].DataStreamNumDic.ContainsKey(Directions.Up))
            {
                int upNum = m_virturalLineDic[p].DataStreamNumDic[Directions.Up];
                foreach (Point node in m_virturalLineDic.Keys)
                {
                    if (m_virturalLineDic[node].IsNode)
                    {
                        if (m_virturalLineDic[node].DataStreamNumDic.ContainsKey(Directions.Down))
                        {
                            if (m_virturalLineDic[node].DataStreamNumDic[Directions.Down] == upNum)
                            {
                                fatherNodes.Add(node);
                            }
                        }
                    }
                }
            }

            return fatherNodes;
        }

        /// <summary>
        /// Several children found on one net are the members of a branch below this node.
        /// </summary>
        private List<Point> GetChildNodes(Point p)
        {
            List<Point> childNodes = new List<Point>();
            if (m_virturalLineDic[p].DataStreamNumDic.ContainsKey(Directions.Down))
            {
                int downNum = m_virturalLineDic[p].DataStreamNumDic[Directions.Down];
                foreach (Point node in m_virturalLineDic.Keys)
                {
                    if (m_virturalLineDic[node].IsNode)
                    {
                        if (m_virturalLineDic[node].DataStreamNumDic.ContainsKey(Directions.Up))
                        {
                            if (m_virturalLineDic[node].DataStreamNumDic[Directions.Up] == downNum)
                            {
                                childNodes.Add(node);
                            }
                        }
                    }
                }
            }

            return childNodes;
        }

        /// <summary>
        /// Links the tree nodes through the recorded positions. A node under several fathers is the
        /// same object in each father's list, so the result shares nodes rather than copying them.
        /// Only NodeStart nodes become roots; nodes no root reaches are found later by
        /// CheckHaveIsolatedNode.
        /// </summary>
        private void CreateNodeTrees(Dictionary<Point, SFCTreeNode> treeNodeDic, out List<SFCTreeNode> nodeTrees)
        {
            nodeTrees = new List<SFCTreeNode>();
            foreach (Point p in treeNodeDic.Keys)
            {
                SFCTreeNode treeNode = treeNodeDic[p];
                treeNode.ChildNodes = new List<SFCTreeNode>();
                foreach (Point child in m_childNodesDic[p])
                {
                    treeNode.ChildNodes.Add(treeNodeDic[child]);
                }

                treeNode.FatherNodes = new List<SFCTreeNode>();
                foreach (Point father in m_fatherNodesDic[p])
                {
                    treeNode.FatherNodes.Add(treeNodeDic[father]);
                }

                if (treeNodeDic[p].SelfNode == PrimitiveType.NodeStart)
                {
                    nodeTrees.Add(treeNodeDic[p]);
                }
            }
        }

        /// <summary>
        /// On a branch clash, returns that error with nodeTrees empty; otherwise returns the
        /// default success RuleErr. The dropped wire cells stay removed from sfcNodeDic even when
        /// an error is returned.
        /// </summary>
        public RuleErr CreateNodeTrees(Dictionary<Point, Primitive> sfcNodeDic, out List<SFCTreeNode> nodeTrees)
        {
            RuleErr err = new RuleErr();
            nodeTrees = new List<SFCTreeNode>();
            //获取排序后的list
            List<KeyValuePair<Point, Primitive>> sortEle = Common.SortDic(sfcNodeDic);
            //创建虚拟连线哈希表
            CreateVirturalLineDic(sortEle);
            //删除孤立连线
            RemoveIsolatedLine(sfcNodeDic);

            //获取排序后的list
            sortEle = Common.SortDic(sfcNodeDic);

            //创建连接模式哈希表
            Dictionary<int, ConnectMode> connectModeDic;
            // Uses the list sorted again after removal, so dropped cells are not classified.
            err = CreateConnectModeDic(sortEle, out connectModeDic);
            if (err.RuleErrType != RuleErrType.Success)
            {
                return err;
            }

            //创建树节点字典
            Dictionary<Point, SFCTreeNode> treeNodeDic = CreateTreeNodes(sfcNodeDic, connectModeDic);

            //搭建流程树
            CreateNodeTrees(treeNodeDic, out nodeTrees);

            return err;
        }

        /// <summary>
        /// Number table for one cell, mapping each port's direction to its net number; IsNode
        /// separates node cells from wires.
        /// </summary>
        private class VirturalLine
        {
            public Dictionary<Directions, int> DataStreamNumDic { get; set; }

            public bool IsNode { get; set; }

            public VirturalLine()
            {
                DataStreamNumDic = new Dictionary<Directions, int>();
            }
        }
    }
}
