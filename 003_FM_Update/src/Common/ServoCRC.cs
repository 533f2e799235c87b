/*
 * Computes a CRC-16 with polynomial 0x1021, bit by bit and most significant bit first. The caller
 * resets the running value, feeds bytes, words or longs into it, and reads the result from its ref
 * variable.
 */
namespace FM_Update.Common
{
    /// <summary>
    /// 伺服BOOT协议帧校验：CRC16/CCITT（多项式0x1021，初值0xFFFF），字和长字高字节在前
    /// </summary>
    class ServoCRC
    {
        internal static void CRC_ResetCRC(ref ushort crc)
        {
            crc = 0xFFFF;
        }

        internal static void CRC_AddByte(ref ushort crc, byte data)
        {
            crc ^= (ushort)(data << 8);
            for (int bit = 0; bit < 8; bit++)
            {
                // After the byte is XORed into the high byte, each of its eight bits is shifted
                // out at the top. The polynomial is applied whenever the bit shifted out was set.
                crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
            }
        }

        internal static void CRC_AddWord(ref ushort crc, ushort data)
        {
            CRC_AddByte(ref crc, (byte)(data >> 8));
            CRC_AddByte(ref crc, (byte)data);
        }

        internal static void CRC_AddLong(ref ushort crc, uint data)
        {
            // A long of 0x12345678 is fed as the bytes 12, 34, 56, 78.
            CRC_AddWord(ref crc, (ushort)(data >> 16));
            CRC_AddWord(ref crc, (ushort)data);
        }

        internal static void CRC_AddByteArray(ref ushort crc, byte[] buffer, int length)
        {
            // Only the first length bytes are used; a length past the end of the buffer throws.
            for (int i = 0; i < length; i++)
            {
                CRC_AddByte(ref crc, buffer[i]);
            }
        }
    }
}
