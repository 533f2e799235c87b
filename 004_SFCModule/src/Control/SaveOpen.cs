/*
 * Converts SFC blocks between the editor's grid dictionaries and flat PrimitiveSaveTree records,
 * and writes or reads those records as XML or binary files. In the dictionaries, a Point key holds
 * the column in X and the row in Y. Each save flattens a dictionary with DicToList before
 * serializing. Each open deserializes a record list and rebuilds primitives with ListToDic, which
 * picks the concrete class from the stored PrimitiveType. Single-dictionary overloads throw on a
 * null path, while the list overloads store several blocks in one file and report a null path by
 * returning false. Binary reads attach a TypeCheckBinder built from IsSaveTreeType before
 * deserializing.
 */
using System.Collections.Generic;
using System.Drawing;
using SFCModule.Model;
using SFCModule.Utility;
using System.IO;
using System.Xml.Serialization;
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
/*****************************************
* 命名空间：功能分类
* 用于创建文件、打开文件和保存文件相关操作
******************************************/

namespace SFCModule.Control
{
    /// <summary>
    /// Holds only static members, so callers use the methods directly and no instance state is kept
    /// between calls.
    /// </summary>
    public class SaveOpen
    {
        #region 静态方法
        /// <summary>
        /// 前端数据类型转为储存数据类型
        /// </summary>
        /// <param name="primitiveDic"></param>
        /// <returns></returns>
        public static List<PrimitiveSaveTree> DicToList(Dictionary<Point, Primitive> primitiveDic)
        {
            // One record is produced per entry of the list that Common.SortDic builds from the
            // dictionary, so the file lists cells in that list's order rather than in the
            // dictionary's own order.
            List<PrimitiveSaveTree> dataStructures = new List<PrimitiveSaveTree>();
            //对重写的字典进行排序
            List<KeyValuePair<Point, Primitive>> sortedList = Common.SortDic(primitiveDic);
            foreach (var kvp in sortedList)
            {
                // The key's Y becomes the record's row and its X becomes the column; a cell at
                // Point(3, 5) is saved with row 5 and column 3.
                int rowIndex = kvp.Key.Y;
                int columnIndex = kvp.Key.X;
                PrimitiveType type = primitiveDic[kvp.Key].Type;
                // Nodes keep their Num and Comment. Lines store only position and type, which
                // leaves PrimitiveNum at 0 and PrimitiveComment null in their records.
                if (primitiveDic[kvp.Key] is GraphicsNode)
                {
                    GraphicsNode node = primitiveDic[kvp.Key] as GraphicsNode;
                    int num = node.Num;
                    string comment = node.Comment;
                    PrimitiveSaveTree saveNode = new PrimitiveSaveTree(rowIndex, columnIndex, type, num, comment);
                    dataStructures.Add(saveNode);
                }
                else
                {
                    
                    PrimitiveSaveTree saveLine = new PrimitiveSaveTree(rowIndex, columnIndex, type);
                    dataStructures.Add(saveLine);
                }
            }
            return dataStructures;
        }

        /// <summary>
        /// 储存数据转为前端数据类型
        /// </summary>
        /// <param name="dataStructures"></param>
        /// <returns></returns>
        static Dictionary<Point, Primitive> ListToDic(List<PrimitiveSaveTree> dataStructures)
        {
            // Rebuilds every record as a new primitive of the class named by its stored type,
            // which undoes DicToList.
            Dictionary<Point, Primitive> primitiveDic = new Dictionary<Point, Primitive>();

            foreach (PrimitiveSaveTree saveStruct in dataStructures)
            {
                // ColumnIndex goes back into X and RowIndex into Y. Two records with the same row
                // and column make Dictionary.Add throw an ArgumentException.
                Point p = new Point(saveStruct.ColumnIndex, saveStruct.RowIndex);
                Primitive primTemp;
                GraphicsNode graphicsnodeTemp;
                switch (saveStruct.PrimitiveType)
                {
                    // Node constructors take only the number, so the stored comment is copied onto
                    // the new node afterwards.
                    case PrimitiveType.NodeStart:
                        primTemp = new NodeStart(saveStruct.PrimitiveNum);
                        graphicsnodeTemp = primTemp as GraphicsNode;
                        graphicsnodeTemp.Comment = saveStruct.PrimitiveComment;
                        primitiveDic.Add(p, graphicsnodeTemp);
                        break;
                    case PrimitiveType.NodeCommon:
                        primTemp= new NodeCommon(saveStruct.PrimitiveNum);
                        graphicsnodeTemp = primTemp as GraphicsNode;
                        graphicsnodeTemp.Comment = saveStruct.PrimitiveComment;
                        primitiveDic.Add(p, graphicsnodeTemp);
                        break;
                    case PrimitiveType.NodeCondition:
                        primTemp = new NodeCondition(saveStruct.PrimitiveNum);
                        graphicsnodeTemp = primTemp as GraphicsNode;
                        graphicsnodeTemp.Comment = saveStruct.PrimitiveComment;
                        primitiveDic.Add(p, graphicsnodeTemp);
                        break;
                    case PrimitiveType.NodeJump:
                        primTemp = new NodeJump(saveStruct.PrimitiveNum);
                        graphicsnodeTemp = primTemp as GraphicsNode;
                        graphicsnodeTemp.Comment = saveStruct.PrimitiveComment;
                        primitiveDic.Add(p, graphicsnodeTemp);
                        break;
                    case PrimitiveType.NodeEnd:
                        primTemp = new NodeEnd(saveStruct.PrimitiveNum);
                        graphicsnodeTemp = primTemp as GraphicsNode;
                        graphicsnodeTemp.Comment = saveStruct.PrimitiveComment;
                        primitiveDic.Add(p, graphicsnodeTemp);
                        break;
                    // Line primitives carry no number or comment, so the type alone decides which
                    // class is created.
                    case PrimitiveType.LineSelectEnterLeft:
                        primTemp = new LineSelectEnterLeft();
                        primitiveDic.Add(p, primTemp); break;
                    case PrimitiveType.LineSelectEnterMiddle:
                        primTemp = new LineSelectEnterMiddle();
                        primitiveDic.Add(p, primTemp); break;
                    case PrimitiveType.LineSelectEnterRight:
                        primTemp = new LineSelectEnterRight();
                        primitiveDic.Add(p, primTemp); break;
                    case PrimitiveType.LineSelectExitLeft:
                        primTemp = new LineSelectExitLeft();
                        primitiveDic.Add(p, primTemp); break;
                    case PrimitiveType.LineSelectExitMiddle:
                        primTemp = new LineSelectExitMiddle();
                        primitiveDic.Add(p, primTemp); break;
                    case PrimitiveType.LineSelectExitRight:
                        primTemp = new LineSelectExitRight();
                        primitiveDic.Add(p, primTemp); break;
                    case PrimitiveType.LineParallelEnterLeft:
                        primTemp = new LineParallelEnterLeft();
                        primitiveDic.Add(p, primTemp); break;
                    case PrimitiveType.LineParallelEnterMiddle:
                        primTemp = new LineParallelEnterMiddle();
                        primitiveDic.Add(p, primTemp); break;
                    case PrimitiveType.LineParallelEnterRight:
                        primTemp = new LineParallelEnterRight();
                        primitiveDic.Add(p, primTemp); break;
                    case PrimitiveType.LineParallelExitLeft:
                        primTemp = new LineParallelExitLeft();
                        primitiveDic.Add(p, primTemp); break;
                    case PrimitiveType.LineParallelExitMiddle:
                        primTemp = new LineParallelExitMiddle();
                        primitiveDic.Add(p, primTemp); break;
                    case PrimitiveType.LineParallelExitRight:
                        primTemp = new LineParallelExitRight();
                        primitiveDic.Add(p, primTemp); break;
                    case PrimitiveType.LineDoubleBar:
                        primTemp = new LineDoubleBar();
                        primitiveDic.Add(p, primTemp); break;
                    case PrimitiveType.LineHorizontalBar:
                        primTemp = new LineHorizontalBar();
                        primitiveDic.Add(p, primTemp); break;
                    case PrimitiveType.LineVerticalBar:
                        primTemp = new LineVerticalBar();
                        primitiveDic.Add(p, primTemp); break;
                    // A record whose type matches no case adds no entry, so that cell loads empty
                    // without an error.
                    default:
                        break;
                }
            }
            return primitiveDic;
        }

        /// <summary>
        /// 储存SFC块为xml文件
        /// </summary>
        /// <param name="primitiveDic"></param>
        /// <param name="projectPath"></param>
        public static void SaveProjectXml(Dictionary<Point, Primitive> primitiveDic, string projectPath)
        {
            //将前端数据转化为可序列化数据
            List<PrimitiveSaveTree> dataStructures = DicToList(primitiveDic);

            // The dictionary has already been flattened when this check runs; a null path then
            // throws a plain Exception instead of returning false as the list overload does.
            if (projectPath == null)
                throw (new Exception("Lack path"));

            //保存为xml文件
            FileStream fs = new FileStream(projectPath, FileMode.Create);
            // FileMode.Create has already created or truncated the target file at this point. The
            // finally block closes the stream even when Serialize throws.
            try
            {
                // XmlSerializer writes the public read/write properties of each record. Reading
                // them back needs PrimitiveSaveTree's public parameterless constructor.
                XmlSerializer xmls = new XmlSerializer(typeof(List<PrimitiveSaveTree>));
                xmls.Serialize(fs, dataStructures);
            }
            finally
            {
                fs.Close();
            }
        }

        /// <summary>
        /// 从xml文件读取SFC块
        /// </summary>
        /// <param name="projectPath"></param>
        /// <returns></returns>
        public static Dictionary<Point, Primitive> OpenProjectXml(string projectPath)
        {
            if (projectPath == null)
                throw (new Exception("Lack path"));

            // FileMode.Open requires the file to exist and throws otherwise, before any
            // deserialization starts.
            FileStream fs = new FileStream(projectPath, FileMode.Open, FileAccess.Read);

            //反序列化XML文件内容
            XmlSerializer xmls = new XmlSerializer(typeof(List<PrimitiveSaveTree>));
            List<PrimitiveSaveTree> dataStructure;
            try
            {
                dataStructure = (List<PrimitiveSaveTree>)xmls.Deserialize(fs);
            }
            finally
            {
                fs.Close();
            }

            // The stream is already closed here, and the conversion works only on the records held
            // in memory.
            Dictionary<Point, Primitive> primitiveDic = ListToDic(dataStructure);

            return primitiveDic;
        }

        /// <summary>
        /// 储存SFC块为bin文件
        /// </summary>
        /// <param name="primitiveDic"></param>
        /// <param name="projectPath"></param>
        public static void SaveProjectBin(Dictionary<Point, Primitive> primitiveDic, string projectPath)
        {
            //将前端数据转化为可序列化数据
            List<PrimitiveSaveTree> dataStructures = DicToList(primitiveDic);

            // Follows the same flow as the XML save but uses BinaryFormatter, which relies on the
            // [Serializable] mark on PrimitiveSaveTree.
            if (projectPath == null)
                throw (new Exception("Lack path"));

            //保存为bin文件
            FileStream fs = new FileStream(projectPath, FileMode.Create);

            BinaryFormatter binaryFormatter = new BinaryFormatter();
            try
            {
                binaryFormatter.Serialize(fs, dataStructures);
            }
            finally
            {
                fs.Close();
            }
        }

        /// <summary>
        /// 从bin文件读取SFC块
        /// </summary>
        /// <param name="projectPath"></param>
        /// <returns></returns>
        public static Dictionary<Point, Primitive> OpenProjectBin(string projectPath)
        {
            if (projectPath == null)
                throw (new Exception("Lack path"));

            FileStream fs = new FileStream(projectPath, FileMode.Open, FileAccess.Read);

            //反序列化bin文件内容
            BinaryFormatter binaryFormatter = new BinaryFormatter();
            // The binder is set before Deserialize runs, so the type names read from the stream
            // are resolved through TypeCheckBinder, with IsSaveTreeType passed to it as the test.
            binaryFormatter.Binder = new TypeCheckBinder(IsSaveTreeType);
            List<PrimitiveSaveTree> dataStructure;
            try
            {
                // The as-cast gives null instead of throwing when the stream's root object is of
                // another type.
                dataStructure = binaryFormatter.Deserialize(fs) as List<PrimitiveSaveTree>;
            }
            finally
            {
                fs.Close();
            }
            
            Dictionary<Point, Primitive> primitiveDic = ListToDic(dataStructure);

            return primitiveDic;
        }

        /// <summary>
        /// Saves several blocks to one XML file as a list of record lists, kept in the order of
        /// primitiveDics, so the first dictionary passed is the first list in the file.
        /// </summary>
        public static bool SaveProjectXml(List<Dictionary<Point, Primitive>> primitiveDics, string projectPath)
        {
            // A null path returns false before any conversion or file access.
            if (projectPath == null)
                return false;

            //将前端数据转化为可序列化数据
            List<List<PrimitiveSaveTree>> dataStructuresList = new List<List<PrimitiveSaveTree>>();
            foreach (Dictionary<Point, Primitive> primitiveDic in primitiveDics)
            {
                List<PrimitiveSaveTree> dataStructures = DicToList(primitiveDic);
                dataStructuresList.Add(dataStructures);
            }

            //保存为xml文件
            FileStream fs = new FileStream(projectPath, FileMode.Create);

            // The root type here differs from the single-block save, so files from the two XML
            // formats cannot be read by each other's open method.
            XmlSerializer xmls = new XmlSerializer(typeof(List<List<PrimitiveSaveTree>>));
            try
            {
                xmls.Serialize(fs, dataStructuresList);
            }
            finally
            {
                fs.Close();
            }

            // True only means that the file was written; exceptions from file access or
            // serialization reach the caller after the stream is closed.
            return true;
        }

        /// <summary>
        /// Binary counterpart of the list XML save. It writes the
        /// List&lt;List&lt;PrimitiveSaveTree&gt;&gt; shape that the list overload of OpenProjectBin
        /// reads.
        /// </summary>
        public static bool SaveProjectBin(List<Dictionary<Point, Primitive>> primitiveDics, string projectPath)
        {
            if (projectPath == null)
                return false;

            //将前端数据转化为可序列化数据
            List<List<PrimitiveSaveTree>> dataStructuresList = new List<List<PrimitiveSaveTree>>();
            foreach (Dictionary<Point, Primitive> primitiveDic in primitiveDics)
            {
                List<PrimitiveSaveTree> dataStructures = DicToList(primitiveDic);
                dataStructuresList.Add(dataStructures);
            }

            //保存为bin文件
            FileStream fs = new FileStream(projectPath, FileMode.Create);

            BinaryFormatter binaryFormatter = new BinaryFormatter();
            try
            {
                binaryFormatter.Serialize(fs, dataStructuresList);
            }
            finally
            {
                fs.Close();
            }

            return true;
        }

        public static bool OpenProjectXml(string projectPath, out List<Dictionary<Point, Primitive>> primitiveDics)
        {
            // The out list is created before the path check, so a false return still hands back an
            // empty list rather than null.
            primitiveDics = new List<Dictionary<Point, Primitive>>();

            if (projectPath == null)
            {
                return false;
            }
            FileStream fs = new FileStream(projectPath, FileMode.Open, FileAccess.Read);

            //反序列化XML文件内容
            XmlSerializer xmls = new XmlSerializer(typeof(List<List<PrimitiveSaveTree>>));
            List<List<PrimitiveSaveTree>> dataStructuresList;
            try
            {
                dataStructuresList = (List<List<PrimitiveSaveTree>>)xmls.Deserialize(fs);
            }
            finally
            {
                fs.Close();
            }
            
            // Each stored record list becomes its own dictionary, added in file order.
            foreach (List<PrimitiveSaveTree> dataStructures in dataStructuresList)
            {
                Dictionary<Point, Primitive> primitiveDic = ListToDic(dataStructures);
                primitiveDics.Add(primitiveDic);
            }
            return true;
        }

        public static bool OpenProjectBin(string projectPath, out List<Dictionary<Point, Primitive>> primitiveDics)
        {
            primitiveDics = new List<Dictionary<Point, Primitive>>();
            if (projectPath == null)
            {
                return false;
            }
            FileStream fs = new FileStream(projectPath, FileMode.Open, FileAccess.Read);

            //反序列化bin文件内容
            BinaryFormatter binaryFormatter = new BinaryFormatter();
            binaryFormatter.Binder = new TypeCheckBinder(IsSaveTreeType);
            List<List<PrimitiveSaveTree>> dataStructuresList;
            try
            {
                // When the root object is of another type, the as-cast yields null; the check
                // below then returns false and primitiveDics stays empty.
                dataStructuresList = binaryFormatter.Deserialize(fs) as List<List<PrimitiveSaveTree>>;
            }
            finally
            {
                fs.Close();
            }
            if (dataStructuresList == null)
            {
                return false;
            }
            
            foreach (List<PrimitiveSaveTree> dataStructures in dataStructuresList)
            {
                Dictionary<Point,Primitive> primitiveDic = ListToDic(dataStructures);
                primitiveDics.Add(primitiveDic);
            }
            return true;
        }
        #endregion

        /// <summary>
        /// 只允许反序列化储存数据类型：记录列表、记录本身和PrimitiveType
        /// </summary>
        static bool IsSaveTreeType(Type type)
        {
            // The test uses exact type equality, so a derived type or another collection of
            // records, such as an array, does not pass.
            return type == typeof(List<PrimitiveSaveTree>) || type == typeof(List<List<PrimitiveSaveTree>>)
                || type == typeof(PrimitiveSaveTree) || type == typeof(PrimitiveType);
        }
    }
}
