/*
 * Maps string keys to integers both ways, like an enum. Keys get consecutive values from a base,
 * which is 0 when none is given, or they take values from explicit pairs. Both indexers look up
 * with a linear Array.IndexOf search and throw IndexOutOfRangeException when nothing matches.
 */
using System;
using System.Collections.Generic;

namespace XNetSocketClient
{
    /// <summary>
    /// 健值对集合类,用于判断枚举
    /// 如果不设置起始Value，则默认每次递增1即Array.Length个
    /// </summary>
    public class KeyValueCollection
    {
        private string[] _keys;
        private int[] _values;

        public KeyValueCollection(string[] keys)
            : this(keys, 0)
        {
        }
        public KeyValueCollection(string[] keys, int baseValue)
        {
            // The caller's array is held by reference, so later changes to it show up in Keys and
            // in the lookups.
            this._keys = keys;
            this._values = new int[this._keys.Length];
            for (int i = 0; i < this._values.Length; i++)
            {
                // Example: keys {"A","B","C"} with baseValue 10 get the values 10, 11 and 12.
                this._values[i] = baseValue + i;
            }
        }

        public KeyValueCollection(KeyValuePair<string, int>[] kvArray)
        {
            this._keys = new string[kvArray.Length];
            this._values = new int[kvArray.Length];
            for (int i = 0; i < kvArray.Length; i++)
            {
                this._keys[i] = kvArray[i].Key;
                this._values[i] = kvArray[i].Value;
            }
        }

        public string[] Keys { get { return this._keys; } }
        public string this[int value]
        {
            get
            {
                // With duplicate values or keys, IndexOf returns the first match, so the earliest
                // entry wins.
                int index = Array.IndexOf(this._values, value);
                if (index == -1) throw new IndexOutOfRangeException("\"" + value + "\" can't support");
                return this._keys[index];
            }
        }
        public int this[string key]
        {
            get
            {
                int index = Array.IndexOf(this._keys, key);
                if (index == -1) throw new IndexOutOfRangeException("\"" + key + "\" can't support");
                return this._values[index];
            }
        }
    }
}
