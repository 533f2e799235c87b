/*
 * Defines the cell primitives of an SFC diagram: an abstract base with a type tag and a list of
 * connection directions, node classes that add a number and a comment, and line classes that add
 * nothing. Each concrete class fixes its PrimitiveType and its Directions in its constructor, the
 * only places in this file that assign them. SaveOpen.ListToDic maps each stored PrimitiveType
 * back to one of these constructors, so a class and its type tag must stay in step.
 */
using SFCModule.Model;
using System;
using System.Collections.Generic;

namespace SFCModule.Model
{
    /// <summary>
    ///  图元类
    /// </summary>
    [Serializable]
    public abstract class Primitive
    {
        #region 公共属性
        /// <summary>
        /// 图元类型
        /// </summary>
        public PrimitiveType Type { get; protected set; }

        /// <summary>
        /// 表示该图元接受并传递顺序控制器信息时的方向
        /// </summary>
        public List<Directions> DataStreamDirs { get; protected set; }
        #endregion
        /// <summary>
        /// Protected, so only subclasses create primitives; Type and DataStreamDirs stay unset
        /// until a subclass constructor assigns them.
        /// </summary>
        protected Primitive() { }
    }

    /// <summary>
    /// 节点类
    /// 1.节点名
    /// 2.备注
    /// </summary>
    [Serializable]
    abstract class GraphicsNode: Primitive
    {
        #region 公共属性
        /// <summary>
        /// 节点名，可作为初始化参数直接给出
        /// </summary>
        public int Num { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Comment { get; set; }
        #endregion 
        /// <summary>
        /// Num and Comment have public setters, which lets loading code set Comment after
        /// construction; every node constructor also takes Num.
        /// </summary>
        protected GraphicsNode() { }
    }

    /// <summary>
    /// 线类
    /// 可见组件，用于连接节点类，传递信息。
    /// </summary>
    [Serializable]
    abstract class GraphicsLine : Primitive
    {
        /// <summary>
        /// Lines hold no extra state and are fully described by Type and directions, which is why
        /// their save records keep only position and type.
        /// </summary>
        protected GraphicsLine() { }
    }

    #region 图元
    /// <summary>
    /// 初始节点
    /// </summary>
    [Serializable]
    class NodeStart : GraphicsNode
    {
        /// <summary>
        /// A start node links only downward, so no cell connects into it from above.
        /// </summary>
        public NodeStart(int nodeNum)
        {
            Num = nodeNum;
            Type = PrimitiveType.NodeStart;
            DataStreamDirs = new List<Directions>();
            DataStreamDirs.Add(Directions.Down);
        }
    }
    /// <summary>
    ///普通节点
    /// </summary>
    [Serializable]
    class NodeCommon : GraphicsNode
    {
        /// <summary>
        /// Common and condition nodes link both up and down, which places them inside a vertical
        /// chain.
        /// </summary>
        public NodeCommon(int nodeNum)
        {
            Num = nodeNum;
            Type = PrimitiveType.NodeCommon;
            DataStreamDirs = new List<Directions>();
            DataStreamDirs.Add(Directions.Down);
            DataStreamDirs.Add(Directions.Up);
        }
    }
    /// <summary>
    /// 条件节点
    /// </summary>
    [Serializable]
    class NodeCondition : GraphicsNode
    {
        public NodeCondition(int nodeNum)
        {
            Num = nodeNum;
            Type = PrimitiveType.NodeCondition;
            DataStreamDirs = new List<Directions>();
            DataStreamDirs.Add(Directions.Down);
            DataStreamDirs.Add(Directions.Up);
        }
    }
    /// <summary>
    /// 跳转节点
    /// </summary>
    [Serializable]
    class NodeJump : GraphicsNode
    {
        /// <summary>
        /// Jump and end nodes link only upward, so nothing continues below them.
        /// </summary>
        public NodeJump(int nodeNum)
        {
            Num = nodeNum;
            Type = PrimitiveType.NodeJump;
            DataStreamDirs = new List<Directions>();
            DataStreamDirs.Add(Directions.Up);
        }
    }
    /// <summary>
    /// 结束节点
    /// </summary>
    [Serializable]
    class NodeEnd : GraphicsNode
    {
        public NodeEnd(int nodeNum)
        {
            Num = nodeNum;
            Type = PrimitiveType.NodeEnd;
            DataStreamDirs = new List<Directions>();
            DataStreamDirs.Add(Directions.Up);
        }
    }

    /// <summary>
    /// 分支进入左端
    /// </summary>
    [Serializable]
    class LineSelectEnterLeft : GraphicsLine
    {
        /// <summary>
        /// The left end of a selection entry continues the vertical chain up and down and reaches
        /// right toward the middle pieces.
        /// </summary>
        public LineSelectEnterLeft()
        {
            Type = PrimitiveType.LineSelectEnterLeft;
            DataStreamDirs = new List<Directions>();
            DataStreamDirs.Add(Directions.Down);
            DataStreamDirs.Add(Directions.Up);
            DataStreamDirs.Add(Directions.Right);
        }
    }

    /// <summary>
    /// 分支进入中间
    /// </summary>
    [Serializable]
    class LineSelectEnterMiddle : GraphicsLine
    {
        /// <summary>
        /// Middle pieces pass along horizontally. Entry middles add a downward branch, while exit
        /// middles add an upward one.
        /// </summary>
        public LineSelectEnterMiddle()
        {
            Type = PrimitiveType.LineSelectEnterMiddle;
            DataStreamDirs = new List<Directions>();
            DataStreamDirs.Add(Directions.Left);
            DataStreamDirs.Add(Directions.Right);
            DataStreamDirs.Add(Directions.Down);
        }
    }

    /// <summary>
    /// 分支进入右端
    /// </summary>
    [Serializable]
    class LineSelectEnterRight : GraphicsLine
    {
        /// <summary>
        /// The right end links only left and down, so nothing continues to its right.
        /// </summary>
        public LineSelectEnterRight()
        {
            Type = PrimitiveType.LineSelectEnterRight;
            DataStreamDirs = new List<Directions>();
            DataStreamDirs.Add(Directions.Left);
            DataStreamDirs.Add(Directions.Down);
        }
    }

    /// <summary>
    /// 分支退出左端
    /// </summary>
    [Serializable]
    class LineSelectExitLeft : GraphicsLine
    {
        /// <summary>
        /// Exit pieces mirror the entry pieces, with Up in place of Down on the branch side; the
        /// left end keeps Up, Down and Right to continue the main chain.
        /// </summary>
        public LineSelectExitLeft()
        {
            Type = PrimitiveType.LineSelectExitLeft;
            DataStreamDirs = new List<Directions>();
            DataStreamDirs.Add(Directions.Up);
            DataStreamDirs.Add(Directions.Down);
            DataStreamDirs.Add(Directions.Right);
        }
    }

    /// <summary>
    /// 分支退出中间
    /// </summary>
    [Serializable]
    class LineSelectExitMiddle : GraphicsLine
    {
        public LineSelectExitMiddle()
        {
            Type = PrimitiveType.LineSelectExitMiddle;
            DataStreamDirs = new List<Directions>();
            DataStreamDirs.Add(Directions.Up);
            DataStreamDirs.Add(Directions.Left);
            DataStreamDirs.Add(Directions.Right);
        }
    }

    /// <summary>
    /// 分支退出右端
    /// </summary>
    [Serializable]
    class LineSelectExitRight : GraphicsLine
    {
        public LineSelectExitRight()
        {
            Type = PrimitiveType.LineSelectExitRight;
            DataStreamDirs = new List<Directions>();
            DataStreamDirs.Add(Directions.Up);
            DataStreamDirs.Add(Directions.Left);
        }
    }

    /// <summary>
    /// 合流进入序列左端
    /// </summary>
    [Serializable]
    class LineParallelEnterLeft : GraphicsLine
    {
        /// <summary>
        /// Each parallel piece has the same set of directions as the selection piece in the same
        /// position, and only the Type tag tells them apart; some list the directions in a
        /// different order.
        /// </summary>
        public LineParallelEnterLeft()
        {
            Type = PrimitiveType.LineParallelEnterLeft;
            DataStreamDirs = new List<Directions>();
            DataStreamDirs.Add(Directions.Up);
            DataStreamDirs.Add(Directions.Down);
            DataStreamDirs.Add(Directions.Right);
        }
    }

    /// <summary>
    /// 合流进入序列中间
    /// </summary>
    [Serializable]
    class LineParallelEnterMiddle : GraphicsLine
    {
        public LineParallelEnterMiddle()
        {
            Type = PrimitiveType.LineParallelEnterMiddle;
            DataStreamDirs = new List<Directions>();
            DataStreamDirs.Add(Directions.Left);
            DataStreamDirs.Add(Directions.Right);
            DataStreamDirs.Add(Directions.Down);
        }
    }

    /// <summary>
    /// 合流进入序列右端
    /// </summary>
    [Serializable]
    class LineParallelEnterRight : GraphicsLine
    {
        public LineParallelEnterRight()
        {
            Type = PrimitiveType.LineParallelEnterRight;
            DataStreamDirs = new List<Directions>();
            DataStreamDirs.Add(Directions.Down);
            DataStreamDirs.Add(Directions.Left);
        }
    }

    /// <summary>
    /// 合流退出左端
    /// </summary>
    [Serializable]
    class LineParallelExitLeft : GraphicsLine
    {
        public LineParallelExitLeft()
        {
            Type = PrimitiveType.LineParallelExitLeft;
            DataStreamDirs = new List<Directions>();
            DataStreamDirs.Add(Directions.Down);
            DataStreamDirs.Add(Directions.Up);
            DataStreamDirs.Add(Directions.Right);
        }
    }

    /// <summary>
    /// 合流退出中间
    /// </summary>
    [Serializable]
    class LineParallelExitMiddle : GraphicsLine
    {
        public LineParallelExitMiddle()
        {
            Type = PrimitiveType.LineParallelExitMiddle;
            DataStreamDirs = new List<Directions>();
            DataStreamDirs.Add(Directions.Up);
            DataStreamDirs.Add(Directions.Left);
            DataStreamDirs.Add(Directions.Right);
        }
    }
    /// <summary>
    /// 合流退出右端
    /// </summary>
    [Serializable]
    class LineParallelExitRight : GraphicsLine
    {
        public LineParallelExitRight()
        {
            Type = PrimitiveType.LineParallelExitRight;
            DataStreamDirs = new List<Directions>();
            DataStreamDirs.Add(Directions.Up);
            DataStreamDirs.Add(Directions.Left);
        }
    }
    /// <summary>
    ///竖线
    /// </summary>
    [Serializable]
    class LineVerticalBar : GraphicsLine
    {
        /// <summary>
        /// The vertical bar links only the cell above to the cell below.
        /// </summary>
        public LineVerticalBar()
        {
            Type = PrimitiveType.LineVerticalBar;
            DataStreamDirs = new List<Directions>();
            DataStreamDirs.Add(Directions.Up);
            DataStreamDirs.Add(Directions.Down);
        }
    }

    /// <summary>
    /// 横线
    /// </summary>
    [Serializable]
    class LineHorizontalBar : GraphicsLine
    {
        /// <summary>
        /// The horizontal bar links only left and right.
        /// </summary>
        public LineHorizontalBar()
        {
            Type = PrimitiveType.LineHorizontalBar;
            DataStreamDirs = new List<Directions>();
            DataStreamDirs.Add(Directions.Left);
            DataStreamDirs.Add(Directions.Right);
        }
    }

    /// <summary>
    /// 双横线
    /// </summary>
    [Serializable]
    class LineDoubleBar : GraphicsLine
    {
        /// <summary>
        /// The double bar has the same directions as LineHorizontalBar, so only the Type tag tells
        /// them apart.
        /// </summary>
        public LineDoubleBar()
        {
            Type = PrimitiveType.LineDoubleBar;
            DataStreamDirs = new List<Directions>();
            DataStreamDirs.Add(Directions.Left);
            DataStreamDirs.Add(Directions.Right);
        }
    }

    #endregion
}
