/*
 * Converts between a text picture of an SFC chart and the Point-to-Primitive dictionary the model
 * uses. Chart turns rows into PrimitiveSaveTree records and passes them to SaveOpen's private
 * loader. Rows prints a dictionary back in the same notation, so tests can compare whole charts as
 * string arrays. Both directions share the two tables below, so a primitive round-trips only if
 * its type is in one of them.
 */
using System.Collections.Generic;
using System.Drawing;
using SFCModule.Model;

namespace SFCModule.Tests
{
    /// <summary>
    /// Builds a chart from rows of space-separated cells: S0 start, C1 step, J1 condition, G0 jump,
    /// E0 end, | - = lines, se/sx/pe/px (select enter/exit, parallel enter/exit) with &lt; + &gt;
    /// for the left, middle and right piece, . for an empty cell.
    /// </summary>
    static class ChartBuilder
    {
        /// <summary>
        /// Line pieces are matched by the whole token. Rows looks them up by value, so each type
        /// appears once.
        /// </summary>
        static readonly Dictionary<string, PrimitiveType> Pieces = new Dictionary<string, PrimitiveType>
        {
            { "se<", PrimitiveType.LineSelectEnterLeft }, { "se+", PrimitiveType.LineSelectEnterMiddle }, { "se>", PrimitiveType.LineSelectEnterRight },
            { "sx<", PrimitiveType.LineSelectExitLeft }, { "sx+", PrimitiveType.LineSelectExitMiddle }, { "sx>", PrimitiveType.LineSelectExitRight },
            { "pe<", PrimitiveType.LineParallelEnterLeft }, { "pe+", PrimitiveType.LineParallelEnterMiddle }, { "pe>", PrimitiveType.LineParallelEnterRight },
            { "px<", PrimitiveType.LineParallelExitLeft }, { "px+", PrimitiveType.LineParallelExitMiddle }, { "px>", PrimitiveType.LineParallelExitRight },
            { "|", PrimitiveType.LineVerticalBar }, { "-", PrimitiveType.LineHorizontalBar }, { "=", PrimitiveType.LineDoubleBar }
        };

        /// <summary>
        /// Nodes are keyed by the first character, and the rest of the token is the node number:
        /// C12 is a common node numbered 12.
        /// </summary>
        static readonly Dictionary<char, PrimitiveType> Nodes = new Dictionary<char, PrimitiveType>
        {
            { 'S', PrimitiveType.NodeStart }, { 'C', PrimitiveType.NodeCommon }, { 'J', PrimitiveType.NodeCondition },
            { 'G', PrimitiveType.NodeJump }, { 'E', PrimitiveType.NodeEnd }
        };

        public static Dictionary<Point, Primitive> Chart(params string[] rows)
        {
            List<PrimitiveSaveTree> records = new List<PrimitiveSaveTree>();
            for (int y = 0; y < rows.Length; y++)
            {
                // A cell's column is its token index, not its character position, so extra spaces
                // add no cells; empty cells must be written as '.' to keep later cells in their
                // column.
                string[] cells = rows[y].Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
                for (int x = 0; x < cells.Length; x++)
                {
                    // Records take the row before the column. Any other token is read as a node:
                    // an unknown first letter throws KeyNotFoundException, a non-numeric rest
                    // throws FormatException, and each node's comment is "note " plus its token.
                    if (Pieces.ContainsKey(cells[x]))
                        records.Add(new PrimitiveSaveTree(y, x, Pieces[cells[x]]));
                    else if (cells[x] != ".")
                        records.Add(new PrimitiveSaveTree(y, x, Nodes[cells[x][0]], int.Parse(cells[x].Substring(1)), "note " + cells[x]));
                }
            }
            return ToDic(records);
        }

        /// <summary>The records through SaveOpen's own loader.</summary>
        static Dictionary<Point, Primitive> ToDic(List<PrimitiveSaveTree> records)
        {
            // The loader is found by name through reflection, so if ListToDic is renamed,
            // GetMethod returns null and this call throws. Exceptions thrown inside the loader
            // arrive wrapped in TargetInvocationException.
            return (Dictionary<Point, Primitive>)typeof(SFCModule.Control.SaveOpen)
                .GetMethod("ListToDic", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .Invoke(null, new object[] { records });
        }

        /// <summary>The chart back as rows, in the same notation, trailing empty cells left out.</summary>
        public static string[] Rows(Dictionary<Point, Primitive> dic)
        {
            // One row is created for each Y up to the largest key, so rows without primitives
            // still print.
            List<string> rows = new List<string>();
            foreach (KeyValuePair<Point, Primitive> kvp in dic)
            {
                while (rows.Count <= kvp.Key.Y) rows.Add("");
            }
            string[][] grid = new string[rows.Count][];
            // Rows are eight cells wide, so a primitive with X of 8 or more throws
            // IndexOutOfRangeException.
            for (int y = 0; y < rows.Count; y++) grid[y] = new[] { ".", ".", ".", ".", ".", ".", ".", "." };
            foreach (KeyValuePair<Point, Primitive> kvp in dic)
            {
                // A type found in neither table leaves text null, which string.Join prints as an
                // empty cell. Node types are cast to GraphicsNode to read their number.
                string text = null;
                foreach (KeyValuePair<string, PrimitiveType> piece in Pieces)
                    if (piece.Value == kvp.Value.Type) text = piece.Key;
                foreach (KeyValuePair<char, PrimitiveType> node in Nodes)
                    if (node.Value == kvp.Value.Type) text = node.Key.ToString() + ((GraphicsNode)kvp.Value).Num;
                grid[kvp.Key.Y][kvp.Key.X] = text;
            }
            // Trailing " ." pairs are trimmed: a row holding only C1 becomes "C1", and a row with
            // no primitives ends as a single ".".
            for (int y = 0; y < rows.Count; y++)
            {
                rows[y] = string.Join(" ", grid[y]);
                while (rows[y].EndsWith(" .")) rows[y] = rows[y].Substring(0, rows[y].Length - 2);
            }
            return rows.ToArray();
        }
    }
}
