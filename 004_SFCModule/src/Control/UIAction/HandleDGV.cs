/*
 * Edits the grid layout of an SFC block, whose primitives are keyed by Point, with X as column and
 * Y as row. Inserting rows or columns and deleting rows shifts entries through Move. Each method
 * returns true only when the primitives changed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SFCModule.Model;
using SFCModule.SFC;
using SFCModule.View;

namespace SFCModule.Control.UIAction
{
    /// <summary>
    /// 表格的行列操作
    /// </summary>
    class HandleDGV
    {
        /// <summary>
        /// 图元下方留出的绘图行数
        /// </summary>
        const int SpareRows = 10;

        /// <summary>
        /// 调整行数以容纳图元并留出绘图空间，图元不变
        /// </summary>
        internal static bool ReSize(SFCView view)
        {
            DataGridView dgv = view.DGV;
            // Visible rows plus one, raised to the tree's rows plus SpareRows. A 200 px client
            // with 20 px rows gives 11 rows, and a tree with 15 rows raises that to 25.
            int rowCount = dgv.ClientSize.Height / dgv.RowTemplate.Height + 1;
            if (view.SFCBlock != null)
            {
                rowCount = Math.Max(rowCount, view.SFCBlock.PrimitiveTree.RowCount() + SpareRows);
            }
            dgv.RowCount = rowCount;
            return false;
        }

        /// <summary>
        /// 把满足条件的图元移动(dx, dy)，有图元移动时返回true
        /// </summary>
        static bool Move(SFCBlock sfcBlock, Func<Point, bool> match, int dx, int dy)
        {
            Dictionary<Point, Primitive> items = sfcBlock.PrimitiveTree.PrimitiveDic;
            List<Point> moved = items.Keys.Where(match).ToList();
            if (moved.Count == 0) return false;
            // A new dictionary is built rather than rekeying in place, so a moved entry cannot
            // overwrite one that has not moved yet. The tree then gets this new dictionary object.
            Dictionary<Point, Primitive> result = items.Where(kvp => !match(kvp.Key)).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
            foreach (Point p in moved)
            {
                result[new Point(p.X + dx, p.Y + dy)] = items[p];
            }
            sfcBlock.PrimitiveTree.PrimitiveDic = result;
            return true;
        }

        internal static bool InsertRow(DataGridView dgv, SFCBlock sfcBlock)
        {
            if (dgv.CurrentCell == null) return false;
            int row = dgv.CurrentCell.RowIndex;
            return Move(sfcBlock, p => p.Y >= row, 0, 1);
        }

        /// <summary>
        /// 插入列；最右列有图元时无法右移
        /// </summary>
        internal static bool InsertColumn(DataGridView dgv, SFCBlock sfcBlock)
        {
            if (dgv.CurrentCell == null) return false;
            int column = dgv.CurrentCell.ColumnIndex;
            // A primitive in the last column would be pushed past ColumnCount, so the insert is
            // refused.
            if (sfcBlock.PrimitiveTree.PrimitiveDic.Keys.Any(p => p.X == dgv.ColumnCount - 1)) return false;
            return Move(sfcBlock, p => p.X >= column, 1, 0);
        }

        internal static bool DeleteRow(DataGridView dgv, SFCBlock sfcBlock)
        {
            if (dgv.CurrentCell == null) return false;
            int row = dgv.CurrentCell.RowIndex;
            // The keys are copied to a list before removal. Count calls Remove for every key
            // instead of stopping at the first.
            bool removed = sfcBlock.PrimitiveTree.PrimitiveDic.Keys.Where(p => p.Y == row).ToList()
                .Count(p => sfcBlock.PrimitiveTree.PrimitiveDic.Remove(p)) > 0;
            // Move comes first so it still runs when primitives were already removed from the row.
            return Move(sfcBlock, p => p.Y > row, 0, -1) || removed;
        }
    }
}
