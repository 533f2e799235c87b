/*
 * Computes a reflected CRC-16 with polynomial 0xA001, shifting each byte in least significant bit
 * first.
 */
namespace FM_Update.Common
{
    class Utility
    {
        /// <summary>
        /// Modbus CRC16（多项式0xA001，初值0xFFFF），结果低字节在前存放
        /// </summary>
        internal static void CRC16(byte[] buffer, int length, out byte crcHi, out byte crcLo)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= buffer[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            // The result is only split here: a crc of 0x1234 gives crcHi 0x12 and crcLo 0x34, and
            // the caller picks the byte order.
            crcHi = (byte)(crc >> 8);
            crcLo = (byte)crc;
        }
    }
}
