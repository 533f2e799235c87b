/*
 * Names a window of Length elements starting at Offset in Array, as a value copied on assignment;
 * the constructor validates nothing.
 */
namespace XNetSocketClient
{
    /// <summary>
    /// 数组片段
    /// </summary>
    public struct ArraySlice<T>
    {
        public T[] Array;
        public int Offset;
        public int Length;

        public ArraySlice(T[] array, int offset, int length)
        {
            this.Array = array;
            this.Offset = offset;
            this.Length = length;
        }
    }
}
