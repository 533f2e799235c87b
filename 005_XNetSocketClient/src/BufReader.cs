/*
 * Collects a reply from an IComm into a fixed byte array and parses it big-endian. Recv appends
 * after the bytes already received, while the Read methods advance a separate read position from
 * the start, so Reset has to precede each new reply to put both back to zero.
 */
using System;

namespace XNetSocketClient
{
    /// <summary>
    /// 接收缓存读取器,大端
    /// </summary>
    public class BufReader
    {
        private byte[] _buf;
        private int _size;
        private int _pos;

        public BufReader(byte[] buf)
        {
            this._buf = buf;
        }

        public byte[] buf { get { return this._buf; } }

        /// <summary>
        /// 已接收的字节数
        /// </summary>
        public int Size { get { return this._size; } }

        public void Reset()
        {
            this._size = 0;
            this._pos = 0;
        }

        /// <summary>
        /// 接收count个字节,超时前未收齐返回false
        /// </summary>
        public bool Recv(IComm comm, int count)
        {
            // The loop is needed because a stream read can return fewer bytes than asked for; the
            // array must hold Size + count bytes. A 0 from Recv (timeout or close, per IComm)
            // fails the call, and the partial bytes stay counted in Size.
            int end = this._size + count;
            while (this._size < end)
            {
                int len = comm.Recv(this._buf, this._size, end - this._size);
                if (len <= 0) return false;
                this._size += len;
            }
            return true;
        }

        private int Read(int count)
        {
            int value = 0;
            for (int i = 0; i < count; i++)
            {
                // Most significant byte first: bytes 0x12 0x34 give 0x1234. Reads do not check
                // Size, only the array's length.
                value = (value << 8) | this._buf[this._pos++];
            }
            return value;
        }

        public byte ReadByte()
        {
            return (byte)this.Read(1);
        }

        public ushort ReadUInt16()
        {
            return (ushort)this.Read(2);
        }

        public int ReadInt()
        {
            return this.Read(4);
        }

        /// <summary>
        /// 读取剩余数据到buf,返回读取的字节数
        /// </summary>
        public int ReadBuf(byte[] buf)
        {
            return this.ReadBuf(new ArraySlice<byte>(buf, 0, buf.Length));
        }

        public int ReadBuf(ArraySlice<byte> slice)
        {
            // Copies no more than the unread received bytes, e.g. Size 20, position 12 and a
            // 16-byte slice copy 8.
            int count = Math.Min(slice.Length, this._size - this._pos);
            Buffer.BlockCopy(this._buf, this._pos, slice.Array, slice.Offset, count);
            this._pos += count;
            return count;
        }
    }
}
