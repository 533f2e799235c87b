/*
 * Shared helpers for the SFC editor: deep copy through binary serialization, row-then-column
 * sorting of primitive dictionaries, min and max of integer lists, and access to the grid's
 * selected and current cells, with X as column and Y as row.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using SFCModule.Model;

namespace SFCModule.Utility
{
    /// <summary>
    /// 公共方法
    /// </summary>
    public class Common
    {
        /// <summary>
        /// 按行排序，同一行按列排序
        /// </summary>
        public static List<KeyValuePair<Point, Primitive>> SortDic(Dictionary<Point, Primitive> dic)
        {
            return dic.OrderBy(kvp => kvp.Key.Y).ThenBy(kvp => kvp.Key.X).ToList();
        }

        /// <summary>
        /// 深拷贝
        /// </summary>
        public static T Clone<T>(T obj)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(ms, obj);
                // Rewinds the stream so deserialization reads from the start. Every object in the
                // graph must be serializable, or Serialize throws.
                ms.Position = 0;
                return (T)bf.Deserialize(ms);
            }
        }

        public static int GetMaxValue(List<int> values)
        {
            // Enumerable.Max throws on an empty list, and so does Min below.
            return values.Max();
        }

        public static int GetMinValue(List<int> values)
        {
            return values.Min();
        }

        /// <summary>
        /// 遍历选中的单元格，X为列，Y为行
        /// </summary>
        public static void ForEachSelectedCells(DataGridView dgv, Action<Point> act)
        {
            // Cells come in the grid's SelectedCells order, not sorted.
            foreach (DataGridViewCell cell in dgv.SelectedCells)
            {
                act(new Point(cell.ColumnIndex, cell.RowIndex));
            }
        }

        /// <summary>
        /// 获取鼠标右键最后聚焦的单元格（粘贴位置）
        /// </summary>
        public static Point GetRightButtomFoucedCell(DataGridView dgv)
        {
            DataGridViewCell cell = dgv.CurrentCell;
            // Falls back to (0, 0) when there is no current cell.
            return cell == null ? new Point(0, 0) : new Point(cell.ColumnIndex, cell.RowIndex);
        }
    }
}
