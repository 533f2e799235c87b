using SFCModule.Model;
using System.Collections.Generic;

namespace SFCModule.Control.Compile {
    /// <summary>
    /// 编译后的节点对象
    /// </summary>
    public class SFCTreeNode {

        /// <summary>
        /// 前置连接模式
        /// </summary>
        public ConnectMode ConnectMode { get; set; }

        /// <summary>
        /// 这是个转折节点还是步节点
        /// </summary>
        public PrimitiveType SelfNode { get; set;}

        /// <summary>
        /// 节点编号
        /// </summary>
        public int SelfNodeNum { get; set;}

        /// <summary>
        /// 步可能通向的转折;转折可能通向的步
        /// </summary>
        public List<SFCTreeNode> ChildNodes { get; set; }

        /// <summary>
        /// 通过什么转折到达;通过什么步到达
        /// </summary>
        public List<SFCTreeNode> FatherNodes { get; set; }

        /// <summary>
        /// 节点原始坐标
        /// </summary>
        public System.Drawing.Point XY { get; set; }

        /// <summary>
        /// Label is "J" plus the number for a condition node, otherwise "S" plus the number, so a
        /// step and a transition sharing a number still get distinct tags, e.g. 3 gives "J3" or
        /// "S3".
        /// </summary>
        internal string GetTag() {
            if (SelfNode == PrimitiveType.NodeCondition) return "J" + SelfNodeNum;
            return "S" + SelfNodeNum;
        }
    }
}
