/*
 * Converts between packed bit bytes and one short per bit, bit n of the stream being bit n%8 of
 * byte n/8; Win32.memcpy is the raw byte copy BufWriter uses.
 */
using System;

namespace XNetSocketClient
{
    /// <summary>
    /// 位与short数组的转换,每个short表示一位,位从字节的低位开始排列
    /// </summary>
    public static class Bits
    {
        public static unsafe void ToShorts(IntPtr bits, int bitOffset, IntPtr shorts, int count)
        {
            byte* src = (byte*)bits.ToPointer();
            short* dst = (short*)shorts.ToPointer();
            for (int i = 0; i < count; i++)
            {
                int bit = bitOffset + i;
                // E.g. bitOffset 3 and i 6 read bit 9, which is byte 1 shifted right by 1 and
                // masked to 0 or 1.
                dst[i] = (short)((src[bit / 8] >> (bit % 8)) & 1);
            }
        }

        public static byte[] ToBits(short[] shorts, int bitOffset)
        {
            int length = bitOffset + shorts.Length;
            // The count rounds up to whole bytes: bitOffset 3 with 9 shorts gives length 12 and 2
            // bytes. Bits below bitOffset stay 0, and any nonzero short sets its bit.
            byte[] bits = new byte[length / 8 + (length % 8 == 0 ? 0 : 1)];
            for (int i = 0; i < shorts.Length; i++)
            {
                int bit = bitOffset + i;
                if (shorts[i] != 0) bits[bit / 8] |= (byte)(1 << (bit % 8));
            }
            return bits;
        }
    }

    public static class Win32
    {
        public static unsafe void memcpy(byte* dst, byte* src, int count)
        {
            Buffer.MemoryCopy(src, dst, count, count);
        }
    }
}
