/*
 * Keeps a linear undo history of deep copies of the primitive dictionary. m_index points at the
 * current snapshot, and the constructor's snapshot is the baseline that Undo never goes below. At
 * either end, Undo and Redo hand back a copy of the current snapshot.
 */
using System.Collections.Generic;
using System.Drawing;
using SFCModule.Model;
using SFCModule.Utility;

namespace SFCModule.SFC
{
    /// <summary>
    /// 操作历史：每次改动后记录图元字典的副本
    /// </summary>
    public class OperateHistory
    {
        private List<Dictionary<Point, Primitive>> m_history = new List<Dictionary<Point, Primitive>>();
        private int m_index = -1;

        public OperateHistory(Dictionary<Point, Primitive> primitiveDic)
        {
            this.OperateDic(primitiveDic);
        }

        /// <summary>
        /// 记录一次改动，丢弃当前位置之后的记录
        /// </summary>
        public void OperateDic(Dictionary<Point, Primitive> primitiveDic)
        {
            // Drops any redo entries first. With three snapshots and m_index at 0 after two undos,
            // a new edit removes two entries and leaves m_index at 1.
            this.m_history.RemoveRange(this.m_index + 1, this.m_history.Count - this.m_index - 1);
            this.m_history.Add(Common.Clone(primitiveDic));
            this.m_index++;
        }

        public void Undo(out Dictionary<Point, Primitive> primitiveDic)
        {
            if (this.m_index > 0) this.m_index--;
            // A copy is handed out, so the caller's edits cannot alter the stored snapshot.
            primitiveDic = Common.Clone(this.m_history[this.m_index]);
        }

        public void Redo(out Dictionary<Point, Primitive> primitiveDic)
        {
            if (this.m_index < this.m_history.Count - 1) this.m_index++;
            primitiveDic = Common.Clone(this.m_history[this.m_index]);
        }
    }
}
