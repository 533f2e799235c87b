/*
 * Copy, cut, paste, undo and redo for an SFC grid shown in a DataGridView, working on the block's
 * PrimitiveTree.PrimitiveDic, which maps grid cells to primitives. Copy and cut gather the
 * primitive under each selected cell into a ClipboardData with its cell. For step and condition
 * nodes they also store the ladder module text from CopyLadModule. The list is then
 * binary-serialized to the clipboard under "CopyData". Paste reads that list back through a
 * type-checking binder, shifts the cells so the copied region's top-left lands on the focused
 * cell, and gives step and condition nodes fresh numbers. Undo and redo swap in whole dictionaries
 * from the block's OperateHistory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SFCModule.Model;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Drawing;
using SFCModule.View;
using System.Windows.Forms;
using SFCModule.Utility;
using SFCModule.SFC;

namespace SFCModule.Control.UIAction
{
    public class HandleEdit
    {
        /// <summary>
        /// Always returns false, while Paste and Shear pass on the result of their helpers.
        /// </summary>
        public static bool Copy(DataGridView dgv, SFCBlock sfcBlock)
        {
            CopyHandle.CopyPrimitive(dgv, sfcBlock);

            return false;
        }
        public static bool Paste(DataGridView dgv, SFCBlock sfcBlock)
        {
            bool isActSuccess = PasteHandle.PastePrimitive(dgv, sfcBlock);
            return isActSuccess;
        }
        public static bool Shear(DataGridView dgv, SFCBlock sfcBlock)
        {
            bool isActSuccess = ShearHandle.ShearPrimitive(dgv, sfcBlock);
            return isActSuccess;
        }
        /// <summary>
        /// Redo and Undo both return false whatever the history does.
        /// </summary>
        public static bool Redo(SFCBlock sfcBlock)
        {
            RedoHandle.Redo(sfcBlock);
            return false;
        }
        public static bool Undo(SFCBlock sfcBlock)
        {
            UndoHande.Undo(sfcBlock);
            return false;
        }

        /// <summary>
        /// Must stay serializable because the clipboard list is written with BinaryFormatter.
        /// NodeInfo is filled only for condition, common and start nodes and stays null for any
        /// other primitive.
        /// </summary>
        [Serializable]
        public class ClipboardData
        {
            public ClipboardData() { }
            public ClipboardData(Point p, Primitive node)
            {
                this.P = p;
                this.Node = node;
            }
            public Point P;
            public Primitive Node;
            public string NodeInfo;
        }

        class CopyHandle
        {
            public static void CopyPrimitive(DataGridView dgv, SFCBlock sfcBlock)
            {
                Primitive primitive;
                ClipboardData copyData;
                // This is the live grid dictionary; copying only reads it.
                Dictionary<Point, Primitive> items = sfcBlock.PrimitiveTree.PrimitiveDic;
                List<ClipboardData> copyDatas = new List<ClipboardData>();
                // primitive and copyData are captured locals reused for every selected cell.
                Common.ForEachSelectedCells(dgv, (p) =>
                {
                    if (items.TryGetValue(p, out primitive))
                    {
                        copyData = new ClipboardData(p, primitive);
                        copyDatas.Add(copyData);
                        string nodeInfo;
                        // The key names the node by type and number, for example a NodeCommon with
                        // Num 3 gives "S3". Any other primitive type leaves the lambda here, after
                        // its entry was already added, so it is copied without ladder data.
                        if (primitive.Type == PrimitiveType.NodeCondition)
                            nodeInfo = "J" + (primitive as GraphicsNode).Num;
                        else if (primitive.Type == PrimitiveType.NodeCommon || primitive.Type == PrimitiveType.NodeStart)
                            nodeInfo = "S" + (primitive as GraphicsNode).Num;
                        else
                            return;
                        // The out argument writes straight into the entry already held in
                        // copyDatas.
                        sfcBlock.CopyLadModule(nodeInfo, out copyData.NodeInfo);
                    }
                });
                MemoryStream bs = new MemoryStream();
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(bs, copyDatas);
                // The clipboard holds a byte array, not the list, so Paste must deserialize it. An
                // empty selection still writes an empty list and replaces what was there.
                Clipboard.SetData("CopyData", bs.ToArray());
            }
        }

        class PasteHandle
        {
            /// <summary>
            /// Takes the smallest X and the smallest Y separately, so the result need not be a
            /// copied cell: keys (3,5) and (1,7) give (1,5). An empty dictionary yields (-1,-1).
            /// </summary>
            static void GetTopLeftPoint(Dictionary<Point, Primitive> copySFCNodesDict, out Point topLeftPoint)
            {
                int x = -1, y = -1;
                foreach (Point p in copySFCNodesDict.Keys)
                {
                    if (x == -1 || y == -1)
                    {
                        x = p.X; y = p.Y;
                    }
                    else
                    {
                        x = x < p.X ? x : p.X;    // 较小的x
                        y = y < p.Y ? y : p.Y;    // 较小的y
                    }
                }
                topLeftPoint = new Point(x, y);
            }
            /// <summary>
            /// Returns true when any copied value is a NodeStart.
            /// </summary>
            static bool HasStartNode(Dictionary<Point, Primitive> copySFCNodes)
            {
                foreach (Primitive node in copySFCNodes.Values)
                {
                    if (node is SFCModule.Model.NodeStart)
                        return true;
                }
                return false;
            }
            public static bool PastePrimitive(DataGridView dgv, SFCBlock sfcBlock)
            {
                bool isActSuccess = false;
                // The dialog result only decides whether ladder modules are pasted along with the
                // nodes. On cancel, the grid nodes are still pasted.
                PasteSectionForm form = new PasteSectionForm();
                if (form.ShowDialog() == DialogResult.OK)
                {
                    isActSuccess = true;
                }
                form.Dispose();

                ActionEnv.IsVDown_auto = false;
                ActionEnv.IsCtrlDown_auto = false;

                //--------------转换成需要的数据结构------------------//
                try
                {
                    // Any exception from the clipboard check is treated as having nothing to
                    // paste.
                    if (!Clipboard.ContainsData("CopyData"))
                        return false;
                }
                catch
                {
                    return false;
                }


                byte[] buf = Clipboard.GetData("CopyData") as Byte[];
                if (buf == null)
                    return false;
                MemoryStream stream = new MemoryStream(buf);
                BinaryFormatter bf = new BinaryFormatter();
                // IsClipboardType is passed to the binder as the check for which types may be
                // read.
                bf.Binder = new TypeCheckBinder(IsClipboardType);
                List<ClipboardData> copyData;
                try
                {
                    copyData = bf.Deserialize(stream) as List<ClipboardData>;
                }
                catch (SerializationException)
                {
                    // Only SerializationException is caught; other exceptions from Deserialize
                    // propagate.
                    return false;
                }
                if (copyData == null)
                    return false;
                Dictionary<Point, Primitive> copySFCNodesDict = new Dictionary<Point, Primitive>();
                foreach (ClipboardData data in copyData)
                {
                    // Dictionary.Add throws if two entries share a cell.
                    copySFCNodesDict.Add(data.P, data.Node);
                }

                //-----------------------------------------------//

                Dictionary<Point, Primitive> sfcNodes = sfcBlock.PrimitiveTree.PrimitiveDic;
                Point a = Common.GetRightButtomFoucedCell(dgv);                 //获得当前点击的焦点
                Point topLeftPoint;
                GetTopLeftPoint(copySFCNodesDict, out topLeftPoint);            // 获得被复制区域的左上角第一个节点

                foreach (ClipboardData d in copyData)
                {
                    // 将被剪切的矩形的拷贝相对与a进行逆向偏移
                    Point c = d.P;
                    // Example: top-left (1,5), focused cell (4,2) and copied cell (3,7) give
                    // target (6,4).
                    Point p = new Point(a.X + c.X - topLeftPoint.X, a.Y + c.Y - topLeftPoint.Y);

                    // Targets with X of 8 or more are dropped. There is no check on Y or on
                    // negative values.
                    if (p.X >= 8)
                        continue;

                    // Whatever already sits on the target cell is overwritten.
                    if (sfcNodes.ContainsKey(p))
                    {
                        sfcNodes.Remove(p);
                    }

                    Primitive newPrimitive;
                    // Step and condition nodes are rebuilt with new numbers from GetNodeNum. The
                    // ladder module is then stored under the new name, so the paste does not reuse
                    // the source number. All other primitives are deep-cloned by Common.Clone.
                    if (copySFCNodesDict[c].Type == PrimitiveType.NodeStart)
                    {
                        int num = HandlePrimitive.GetNodeNum(sfcBlock, "S");
                        newPrimitive = new NodeStart(num);
                        if (isActSuccess)
                            sfcBlock.PasteLadModule(string.Format("S{0}", num), d.NodeInfo);
                    }
                    else if (copySFCNodesDict[c].Type == PrimitiveType.NodeCommon)
                    {
                        int num = HandlePrimitive.GetNodeNum(sfcBlock, "S");
                        newPrimitive = new NodeCommon(num);
                        if (isActSuccess)
                            sfcBlock.PasteLadModule(string.Format("S{0}", num), d.NodeInfo);
                    }
                    else if (copySFCNodesDict[c].Type == PrimitiveType.NodeCondition)
                    {
                        int num = HandlePrimitive.GetNodeNum(sfcBlock, "J");
                        newPrimitive = new SFCModule.Model.NodeCondition(num);
                        if (isActSuccess)
                            sfcBlock.PasteLadModule(string.Format("J{0}", num), d.NodeInfo);
                    }
                    else
                    {
                        newPrimitive = Common.Clone<Primitive>(copySFCNodesDict[c]);
                    }
                    sfcNodes.Add(p, newPrimitive);
                }
                // Returns true once the loop ends, even when the dialog was cancelled or every
                // cell was skipped.
                return true;
            }
        }

        /// <summary>
        /// 只允许反序列化剪贴板数据类型
        /// </summary>
        static bool IsClipboardType(Type type)
        {
            // Allows the list and its element type, Point, Directions and its list, PrimitiveType,
            // and subclasses of Primitive. IsSubclassOf is false for Primitive itself, so only
            // derived types pass.
            return type == typeof(List<ClipboardData>) || type == typeof(ClipboardData) || type == typeof(Point)
                || type == typeof(List<Directions>) || type == typeof(Directions) || type == typeof(PrimitiveType)
                || (type != null && type.IsSubclassOf(typeof(Primitive)));
        }

        class ShearHandle
        {
            /// <summary>
            /// Works like copy, but each found primitive is also removed from the live dictionary.
            /// Returns true if at least one selected cell held a primitive.
            /// </summary>
            public static bool ShearPrimitive(DataGridView dgv, SFCBlock sfcBlock)
            {
                bool isActSuccess = false;
                Primitive primitive;
                ClipboardData copyData;
                Dictionary<Point, Primitive> items = sfcBlock.PrimitiveTree.PrimitiveDic;
                List<ClipboardData> copyDatas = new List<ClipboardData>();
                Common.ForEachSelectedCells(dgv, (p) =>
                {
                    if (items.TryGetValue(p, out primitive))
                    {
                        copyData = new ClipboardData(p, primitive);
                        copyDatas.Add(copyData);
                        // Removal comes before the type check below, so every found primitive
                        // leaves the grid, including those without ladder data.
                        items.Remove(p);
                        isActSuccess = true;
                        string nodeInfo;
                        if (primitive.Type == PrimitiveType.NodeCondition)
                            nodeInfo = "J" + (primitive as GraphicsNode).Num;
                        else if (primitive.Type == PrimitiveType.NodeCommon || primitive.Type == PrimitiveType.NodeStart)
                            nodeInfo = "S" + (primitive as GraphicsNode).Num;
                        else
                            return;
                        sfcBlock.CopyLadModule(nodeInfo, out copyData.NodeInfo);

                    }
                });
                MemoryStream bs = new MemoryStream();
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(bs, copyDatas);
                Clipboard.SetData("CopyData", bs.ToArray());
                return isActSuccess;
            }
        }
        class RedoHandle
        {
            public static void Redo(SFCBlock sfcBlock)
            {
                Dictionary<Point, Primitive> primitiveDic;
                // The history hands back a whole dictionary, which replaces the reference. Code
                // holding the old PrimitiveDic no longer sees the block's cells.
                sfcBlock.OperateHistory.Redo(out primitiveDic);
                sfcBlock.PrimitiveTree.PrimitiveDic = primitiveDic;
            }
        }
        class UndoHande
        {
            public static void Undo(SFCBlock sfcBlock)
            {
                Dictionary<Point, Primitive> primitiveDic;
                // Mirrors Redo: the dictionary from the history replaces the current one outright.
                sfcBlock.OperateHistory.Undo(out primitiveDic);
                sfcBlock.PrimitiveTree.PrimitiveDic = primitiveDic;
            }
        }
    }


}
