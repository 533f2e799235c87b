/*
 * Turns drawing commands on the SFC grid into changes of PrimitiveTree.PrimitiveDic. AddPrimitive
 * picks the action from a state string: node states write numbered nodes, and branch states lay a
 * row of left, middle, right and bar primitives from BranchKinds. ChangeBranch edits an existing
 * branch row. Rule breaks are shown in a message box and return false.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SFCModule.Model;
using SFCModule.SFC;
using SFCModule.Utility;
using SFCModule.View;

namespace SFCModule.Control.UIAction
{
    /// <summary>
    /// 图元的绘制、删除和编号
    /// </summary>
    class HandlePrimitive
    {
        /// <summary>
        /// 四种分支：左端、中间、右端和横线的图元类型
        /// </summary>
        static readonly Dictionary<string, PrimitiveType[]> BranchKinds = new Dictionary<string, PrimitiveType[]>
        {
            { "DrawSelectEnter", new[] { PrimitiveType.LineSelectEnterLeft, PrimitiveType.LineSelectEnterMiddle, PrimitiveType.LineSelectEnterRight, PrimitiveType.LineHorizontalBar } },
            { "DrawSelectExit", new[] { PrimitiveType.LineSelectExitLeft, PrimitiveType.LineSelectExitMiddle, PrimitiveType.LineSelectExitRight, PrimitiveType.LineHorizontalBar } },
            { "DrawParallelEnter", new[] { PrimitiveType.LineParallelEnterLeft, PrimitiveType.LineParallelEnterMiddle, PrimitiveType.LineParallelEnterRight, PrimitiveType.LineDoubleBar } },
            { "DrawParallelExit", new[] { PrimitiveType.LineParallelExitLeft, PrimitiveType.LineParallelExitMiddle, PrimitiveType.LineParallelExitRight, PrimitiveType.LineDoubleBar } }
        };

        /// <summary>
        /// The enum name selects the class, so PrimitiveType.NodeStart builds
        /// SFCModule.Model.NodeStart from Primitive's assembly. DrawNodes passes a number to the
        /// constructor, while the branch code passes no arguments.
        /// </summary>
        static Primitive NewPrimitive(PrimitiveType type, params object[] args)
        {
            return (Primitive)Activator.CreateInstance(typeof(Primitive).Assembly.GetType("SFCModule.Model." + type), args);
        }

        static void ShowErr(string info)
        {
            MessageBox.Show(Lang.Tr(info));
        }

        /// <summary>
        /// 选中的单元格，按行、列排序
        /// </summary>
        static List<Point> SelectedCells(DataGridView dgv)
        {
            // Sorted row first, then column, so for cells in one row the first cell is the
            // leftmost and the last is the rightmost.
            List<Point> cells = new List<Point>();
            Common.ForEachSelectedCells(dgv, cells.Add);
            return cells.OrderBy(p => p.Y).ThenBy(p => p.X).ToList();
        }

        internal static bool AddPrimitive(DataGridView dgv, SFCBlock sfcBlock, string state)
        {
            List<Point> cells = SelectedCells(dgv);
            Dictionary<Point, Primitive> items = sfcBlock.PrimitiveTree.PrimitiveDic;
            if (cells.Count == 0) return false;
            switch (state)
            {
                case "DrawStartNode":
                    // Start and common steps share the "S" numbers, conditions use "J", and jump
                    // and end nodes get 0.
                    return DrawNodes(cells, sfcBlock, PrimitiveType.NodeStart, "S");
                case "DrawCommonNode":
                    return DrawNodes(cells, sfcBlock, PrimitiveType.NodeCommon, "S");
                case "DrawConditionNode":
                    return DrawNodes(cells, sfcBlock, PrimitiveType.NodeCondition, "J");
                case "DrawJumpNode":
                    return DrawNodes(cells, sfcBlock, PrimitiveType.NodeJump, null);
                case "DrawEndNode":
                    return DrawNodes(cells, sfcBlock, PrimitiveType.NodeEnd, null);
                case "DrawVertical":
                    // Every selected cell becomes a vertical bar, replacing whatever was there.
                    cells.ForEach(p => items[p] = new LineVerticalBar());
                    return true;
                case "AddBranch":
                case "DeleteBranch":
                    // Adding or removing a branch acts only on the top-left selected cell.
                    return ChangeBranch(cells[0], items, state == "AddBranch");
            }
            // Every other state draws or merges a branch, which needs at least two cells in one
            // row.
            if (cells.Count == 1)
            {
                ShowErr("不能只选择一个单元格来创建分支");
                return false;
            }
            if (cells.Any(p => p.Y != cells[0].Y))
            {
                ShowErr("分支必须在同一行");
                return false;
            }
            PrimitiveType[] kind;
            if (!BranchKinds.TryGetValue(state, out kind))
            {
                // Without a fixed kind, the kind comes from the left, middle and right primitives
                // already in the selection. Take(3) leaves out the bar, because two kinds share
                // it. A select-enter end together with a parallel-exit end is refused.
                List<PrimitiveType[]> kinds = BranchKinds.Values.Where(k => cells.Any(p => items.ContainsKey(p) && k.Take(3).Contains(items[p].Type))).ToList();
                if (kinds.Count > 1)
                {
                    ShowErr("不同类型的分支不能合并");
                    return false;
                }
                if (kinds.Count == 0)
                {
                    ShowErr("未知的分支类型");
                    return false;
                }
                kind = kinds[0];
            }
            // Every cell from the leftmost to the rightmost selected column is rewritten,
            // including unselected cells between them.
            DrawBranch(cells[0].X, cells[cells.Count - 1].X, cells[0].Y, items, kind);
            return true;
        }

        /// <summary>
        /// 在每个单元格画节点；nodeType为"S"或"J"时取新编号，跳转和结束节点编号为0
        /// </summary>
        static bool DrawNodes(List<Point> cells, SFCBlock sfcBlock, PrimitiveType type, string nodeType)
        {
            foreach (Point p in cells)
            {
                // A number is fetched separately for each cell, after the previous cell has been
                // written.
                sfcBlock.PrimitiveTree.PrimitiveDic[p] = NewPrimitive(type, nodeType == null ? 0 : GetNodeNum(sfcBlock, nodeType));
            }
            return true;
        }

        static bool InBranch(Dictionary<Point, Primitive> items, Point p, PrimitiveType[] kind)
        {
            // True only when the cell holds one of the kind's four types, the shared bar included.
            return items.ContainsKey(p) && kind.Contains(items[p].Type);
        }

        /// <summary>
        /// 画分支横线：两端不与同类分支相连时为左端、右端，原有分支图元为中间，其余为横线
        /// </summary>
        static void DrawBranch(int minX, int maxX, int y, Dictionary<Point, Primitive> items, PrimitiveType[] kind)
        {
            // Drawing columns 2 to 5 next to a branch whose left end is at 5 and right end at 7
            // gives a left end at 2 and bars at 3 and 4. The left end at 5 becomes a middle and
            // column 7 stays the right end, which merges the two branches.
            for (int x = minX; x <= maxX; x++)
            {
                Point p = new Point(x, y);
                PrimitiveType type = kind[3];
                if (x == minX && !InBranch(items, new Point(x - 1, y), kind))
                    type = kind[0];
                else if (x == maxX && !InBranch(items, new Point(x + 1, y), kind))
                    type = kind[2];
                else if (InBranch(items, p, kind) && items[p].Type != kind[3])
                    type = kind[1];
                // Any primitive already in the range, a node included, is replaced.
                items[p] = NewPrimitive(type);
            }
        }

        /// <summary>
        /// 在分支横线上增加分支（横线变为中间），或减少分支（中间变为横线，右端时去掉最右一个分支）
        /// </summary>
        static bool ChangeBranch(Point p, Dictionary<Point, Primitive> items, bool add)
        {
            // A kind applies when walking left from p over that kind's cells reaches its left end
            // before p. Clicking the left end itself matches nothing. When a kind matches, every
            // cell from that end to p exists, so the lookups below find their keys.
            PrimitiveType[] kind = BranchKinds.Values.FirstOrDefault(k =>
            {
                int x = p.X;
                while (InBranch(items, new Point(x, p.Y), k) && items[new Point(x, p.Y)].Type != k[0]) x--;
                return InBranch(items, new Point(x, p.Y), k) && x < p.X;
            });
            if (kind != null)
            {
                PrimitiveType type = items[p].Type;
                // A bar becomes a middle only when the next cell to the right holds a primitive.
                if (add && type == kind[3] && items.ContainsKey(new Point(p.X + 1, p.Y)))
                {
                    items[p] = NewPrimitive(kind[1]);
                    return true;
                }
                if (!add && type == kind[1])
                {
                    items[p] = NewPrimitive(kind[3]);
                    return true;
                }
                // At a right end, the search walks left over bars. With a left end at 0, a middle
                // at 2 and the right end at 4, removing at 4 deletes columns 3 and 4 and makes
                // column 2 the right end. If the left end is reached instead, the removal is
                // refused.
                int middle = p.X - 1;
                while (type == kind[2] && items[new Point(middle, p.Y)].Type == kind[3]) middle--;
                if (!add && type == kind[2] && items[new Point(middle, p.Y)].Type == kind[1])
                {
                    for (int x = middle + 1; x <= p.X; x++) items.Remove(new Point(x, p.Y));
                    items[new Point(middle, p.Y)] = NewPrimitive(kind[2]);
                    return true;
                }
            }
            // Reached when p is in no branch, or when its type suits none of the cases above.
            ShowErr(add ? "必须在分支结构中增加分支" : "必须在分支结构中减少分支");
            return false;
        }

        internal static bool DeletePrimitive(DataGridView dgv, SFCBlock sfcBlock)
        {
            // Removes every selected cell and reports whether any of them held a primitive.
            return SelectedCells(dgv).Count(p => sfcBlock.PrimitiveTree.PrimitiveDic.Remove(p)) > 0;
        }

        /// <summary>
        /// 把所点击步的名称交给宿主显示其梯形图
        /// </summary>
        internal static bool ShowPrimitiveLad(DataGridView dgv, SFCBlock sfcBlock)
        {
            string nodeName;
            if (dgv.CurrentCell != null && sfcBlock.ShowLad != null
                && sfcBlock.PrimitiveTree.GetNodeName(new Point(dgv.CurrentCell.ColumnIndex, dgv.CurrentCell.RowIndex), out nodeName))
            {
                sfcBlock.ShowLad(nodeName);
            }
            // Always false, because showing the ladder diagram leaves the primitives unchanged.
            return false;
        }

        /// <summary>
        /// 在单元格上弹出编号输入框修改节点编号；同类节点已有此编号时拒绝
        /// </summary>
        internal static bool ChangePrimitiveNum(DataGridView dgv, SFCBlock sfcBlock)
        {
            if (dgv.CurrentCell == null) return false;
            Point p = new Point(dgv.CurrentCell.ColumnIndex, dgv.CurrentCell.RowIndex);
            Primitive primitive;
            if (!sfcBlock.PrimitiveTree.PrimitiveDic.TryGetValue(p, out primitive) || !(primitive is GraphicsNode)) return false;
            GraphicsNode node = primitive as GraphicsNode;
            // Conditions use the "J" numbers; every other node, jump and end included, uses "S".
            string nodeType = node is NodeCondition ? "J" : "S";
            try
            {
                int num;
                using (NodeInfoDialog dialog = new NodeInfoDialog(nodeType, node.Num))
                {
                    dialog.StartPosition = FormStartPosition.Manual;
                    // The dialog opens at the screen position of the cell's top-left corner.
                    dialog.Location = dgv.PointToScreen(dgv.GetCellDisplayRectangle(p.X, p.Y, false).Location);
                    dialog.ShowDialog();
                    num = dialog.NodeNum;
                }
                if (num == node.Num) return false;
                // Jump and end nodes skip the uniqueness test. The node's own old number cannot
                // clash, because num differs from it.
                if (!(node is NodeJump || node is NodeEnd) && GetUsedNums(sfcBlock, nodeType).Contains(num))
                {
                    ShowErr("标号已存在，无法完成修改");
                    return false;
                }
                node.Num = num;
                return true;
            }
            catch (Exception)
            {
                // Any exception from the dialog or the lookup ends in a message and false.
                ShowErr("设置节点编号发生异常");
                return false;
            }
        }

        /// <summary>
        /// "S"：开始和普通步已用的编号；"J"：条件已用的编号
        /// </summary>
        static List<int> GetUsedNums(SFCBlock sfcBlock, string nodeType)
        {
            List<int> nums = new List<int>();
            sfcBlock.PrimitiveTree.ForEachAllNode((GraphicsNode node) =>
            {
                // The conditional operator binds more loosely than ||, so outside "J" the test is
                // start or common; jump and end numbers never count as used.
                if (nodeType == "J" ? node is NodeCondition : node is NodeStart || node is NodeCommon)
                    nums.Add(node.Num);
            });
            return nums;
        }

        /// <summary>
        /// 未使用的最小编号
        /// </summary>
        internal static int GetNodeNum(SFCBlock sfcBlock, string nodeType)
        {
            List<int> nums = GetUsedNums(sfcBlock, nodeType);
            // Counts up from 0 to the first gap: with 0, 1 and 3 used the result is 2, and with
            // none used it is 0.
            int num = 0;
            while (nums.Contains(num)) num++;
            return num;
        }
    }
}
