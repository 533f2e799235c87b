/*
 * Builds an outgoing frame in a caller-supplied byte array by appending at Size, and Send passes
 * bytes 0 to Size to an IComm. Multi-byte integers go out big-endian unless ToSmallEndian is
 * called, and Reset restores both Size and that order. ReserveBytes followed later by
 * WriteToOffset lets a field such as a length be filled in after the rest of the frame is written.
 * The array has to be large enough, because writes go straight to it at Size.
 */
namespace XNetSocketClient
{
    /// <summary>
    /// 发送缓存写入器,默认大端
    /// </summary>
    public class BufWriter
    {
        private byte[] _buf;
        private int _size;
        private bool _isSmallEndian;

        public BufWriter(byte[] buf)
        {
            this._buf = buf;
        }

        public byte[] buf { get { return this._buf; } }

        /// <summary>
        /// 已写入的字节数
        /// </summary>
        public int Size { get { return this._size; } }

        public void Reset()
        {
            this._size = 0;
            this._isSmallEndian = false;
        }

        public void ToSmallEndian()
        {
            this._isSmallEndian = true;
        }

        public void ToBigEndian()
        {
            this._isSmallEndian = false;
        }

        public void ReserveBytes(int count)
        {
            // Only Size moves; the skipped bytes keep whatever the array held until WriteToOffset
            // fills them.
            this._size += count;
        }

        /// <summary>
        /// 按当前字节序写入value的低count个字节
        /// </summary>
        public void Write(int value, int count)
        {
            for (int i = 0; i < count; i++)
            {
                // E.g. value 0x01020304 with count 4 writes 01 02 03 04 big-endian and 04 03 02 01
                // small-endian, while count 2 writes only the low bytes, 03 04 big-endian.
                int shift = this._isSmallEndian ? i * 8 : (count - 1 - i) * 8;
                this._buf[this._size++] = (byte)(value >> shift);
            }
        }

        public void Write(byte value)
        {
            this._buf[this._size++] = value;
        }

        public void Write(ushort value)
        {
            this.Write(value, 2);
        }

        public void Write(int value)
        {
            this.Write(value, 4);
        }

        public void Write(byte[] buf)
        {
            System.Buffer.BlockCopy(buf, 0, this._buf, this._size, buf.Length);
            this._size += buf.Length;
        }

        public void Write(ArraySlice<byte> slice)
        {
            System.Buffer.BlockCopy(slice.Array, slice.Offset, this._buf, this._size, slice.Length);
            this._size += slice.Length;
        }

        public void Write(short[] buf, int index, int count)
        {
            for (int i = index; i < index + count; i++)
            {
                // Each short widens to int, but only its low 16 bits are written, in the current
                // order, so -300 goes out as FE D4 big-endian.
                this.Write(buf[i], 2);
            }
        }

        public unsafe void Write(byte* ptr, int count)
        {
            // The array is pinned so its address stays fixed while the raw copy writes into it at
            // Size.
            fixed (byte* dst = this._buf)
            {
                Win32.memcpy(dst + this._size, ptr, count);
            }
            this._size += count;
        }

        /// <summary>
        /// 在offset处写入(不改变Size)
        /// </summary>
        public void WriteToOffset(int offset, ushort value)
        {
            // The write position is moved to offset so Write(ushort) lands there in the current
            // byte order, then restored; for the value to be sent, offset + 2 must not exceed
            // Size.
            int size = this._size;
            this._size = offset;
            this.Write(value);
            this._size = size;
        }

        public void Send(IComm comm)
        {
            comm.Send(this._buf, 0, this._size);
        }
    }
}
