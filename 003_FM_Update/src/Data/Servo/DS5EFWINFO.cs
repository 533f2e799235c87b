/*
 * Declares byte-exact layouts for the firmware info block in the file and the model reply from the
 * drive. Pack = 1 removes padding, so the fields follow each other in the order declared.
 */
using System.Runtime.InteropServices;

namespace FM_Update.Data.Servo
{
    /// <summary>
    /// 伺服类型
    /// </summary>
    enum DevTypeServo : ushort
    {
        DS5E = 0x31,
        DS5L = 0x32
    }

    /// <summary>
    /// 固件文件中的固件信息块
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct DS5EFWINFO
    {
        public ushort Type;
        public ushort Series;
        public ushort HwCompatibleMinVersion;
        public ushort BootCompatibleMinVersion;
    }

    /// <summary>
    /// 驱动器应答0x49的型号信息，22个字节
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct DS5EMODELINFO
    {
        public ushort Type;
        public ushort Series;
        public ushort ModelIndex;
        /// <summary>
        /// Three ushorts, this uint and six more ushorts add up to the 22 bytes.
        /// </summary>
        public uint ModelNum;
        public ushort HwCompatibleMinVersion;
        public ushort HwVersion;
        public ushort BootCompatibleMinVersion;
        public ushort BootVersion;
        public ushort SuitableToolVersion;
        public ushort CRC;
    }
}
