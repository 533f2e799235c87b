/*
 * Holds one SFC block's grid of primitives, keyed by cell Point with X as column and Y as row,
 * together with per-cell monitor states and a rule error object. It also defines
 * PrimitiveSaveTree, the flat record used to write one cell to XML or binary files.
 * PrimitiveTree's helpers scan the dictionary to find the highest row and to visit every primitive
 * or node. They also translate between a node's cell and its name, which is S plus Num for start
 * and common nodes and J plus Num for condition nodes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SFCModule.Control.Compile;
using SFCModule.Control.UIAction;

namespace SFCModule.Model
{
    [Serializable]
    public class PrimitiveSaveTree
    {
        public int RowIndex { get; set; }
        public int ColumnIndex { get; set; }

        public PrimitiveType PrimitiveType { get; set; }

        public int PrimitiveNum { get; set; }

        public string PrimitiveComment { get; set; }

        /// <summary>
        /// The public parameterless constructor and public setters let XmlSerializer create a
        /// record and fill it while reading.
        /// </summary>
        public PrimitiveSaveTree()
        {

        }
        /// <summary>
        /// Used for lines, so PrimitiveNum keeps 0 and PrimitiveComment keeps null.
        /// </summary>
        public PrimitiveSaveTree(int row, int column, PrimitiveType type)
        {
            RowIndex = row;
            ColumnIndex = column;
            PrimitiveType = type;
        }
        public PrimitiveSaveTree(int row, int column, PrimitiveType type, int num, string comment)
        {
            RowIndex = row;
            ColumnIndex = column;
            PrimitiveType = type;
            PrimitiveNum = num;
            PrimitiveComment = comment;
        }
    }

    public class PrimitiveTree
    {
        #region private变量
        Dictionary<Point, MonitorState> m_monitor;
        #endregion

        #region public属性
        /// <summary>
        /// 一个SFC块的图元树字典
        /// Key为节点位置
        /// </summary>
        public Dictionary<Point, Primitive> PrimitiveDic { get; set; }

        /// <summary>
        /// 状态监视字典
        /// </summary>
        internal Dictionary<Point, MonitorState> Monitor { get => m_monitor; set => m_monitor = value; }

        /// <summary>
        /// 读取错误
        /// </summary>
        public RuleErr Err { get; set; }
        #endregion
        /// <summary>
        /// All three members start non-null, so a new tree has no primitives, no monitor states and
        /// a fresh RuleErr.
        /// </summary>
        public PrimitiveTree()
        {
            PrimitiveDic = new Dictionary<Point, Primitive>();
            Monitor = new Dictionary<Point, MonitorState>();
            Err = new RuleErr();
        }

        /// <summary>
        /// 获取图元树的行数
        /// </summary>
        /// <returns></returns>
        public int RowCount()
        {
            // Returns the largest Y among the keys, not the number of distinct rows: keys at Y 0,
            // 2 and 5 give 5, and an empty dictionary gives 0.
            int rowCount = 0;
            foreach (Point p in PrimitiveDic.Keys)
            {
                rowCount = p.Y > rowCount ? p.Y : rowCount;
            }
            return rowCount;
        }

        #region 图元字典的遍历方法
        /// <summary>
        /// 遍历图元树的所有图元
        /// </summary>
        /// <param name="act"></param>
        internal void ForEachAllPrimitives(Action<Point> act)
        {
            // act must not add or remove dictionary entries, because changing the dictionary while
            // Keys is enumerated throws an InvalidOperationException.
            foreach (Point p in PrimitiveDic.Keys)
            {
                act(p);
            }
        }

        /// <summary>
        /// 遍历图元树的所有节点
        /// </summary>
        /// <param name="act"></param>
        internal void ForEachAllNode(Action<Point> act)
        {
            ForEachAllPrimitives(p =>
            {
                if (PrimitiveDic[p] is GraphicsNode)
                {
                    act(p);
                }
            });
        }

        /// <summary>
        /// 遍历图元树的所有节点
        /// </summary>
        /// <param name="act"></param>
        internal void ForEachAllNode(Action<GraphicsNode> act)
        {
            ForEachAllPrimitives(p =>
            {
                if (PrimitiveDic[p] is GraphicsNode)
                {
                    act(PrimitiveDic[p] as GraphicsNode);
                }
            });
        }

        /// <summary>
        /// 获取节点位置
        /// </summary>
        /// <param name="nodeName"></param>
        /// <param name="cell"></param>
        /// <returns></returns>
        internal bool GetNodeXY(string nodeName, out Point cell)
        {
            // (-1, -1) stands for not found. The walk does not stop at a match, so when several
            // nodes share a name, the last one visited is returned.
            Point temp = new Point(-1, -1);
            ForEachAllNode(p =>
            {
                string nameTemp = null;
                GraphicsNode node = PrimitiveDic[p] as GraphicsNode;
                // Jump and end nodes get no name, so a non-null nodeName never matches them.
                if (node is NodeCommon || node is NodeStart)
                    nameTemp = $"S{node.Num}";
                else if (node is NodeCondition)
                    nameTemp = $"J{node.Num}";
                if (nameTemp == nodeName)
                    temp = p;
            });
            cell = temp;
            return temp == new Point(-1, -1) ? false : true;
        }

        /// <summary>
        /// 获取节点名
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        internal bool GetNodeName(Point cell, out string nodeName)
        {
            nodeName = null;
            // Returns false with nodeName null for an empty cell, a line, or a jump or end node.
            if (PrimitiveDic.ContainsKey(cell) && PrimitiveDic[cell] is GraphicsNode)
            {
                GraphicsNode node = PrimitiveDic[cell] as GraphicsNode;
                if (node is NodeCommon || node is NodeStart)
                {
                    nodeName = $"S{node.Num}";
                    return true;
                }
                else if (node is NodeCondition)
                {
                    nodeName = $"J{node.Num}";
                    return true;
                }
            }
            return false;
        }
        #endregion
    }
}
