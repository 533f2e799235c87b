/*
 * Holds what one CPU axis or FPGA image needs for a download: its file table entry, the firmware
 * info from the file, the model info reported by the drive, and its sections. Check compares the
 * two info blocks to decide whether this firmware suits the drive.
 */
using System.Collections.Generic;
using FM_Update.Common;
using FM_Update.Data.Servo;

namespace FM_Update.Data
{
    /// <summary>
    /// 下载段：文件中的地址、写入Flash的地址、长度
    /// </summary>
    struct SecInfo_Basic
    {
        public uint FileAddr;
        public uint MemAddr;
        public uint SecLen;
    }

    /// <summary>
    /// 文件信息表的一项
    /// </summary>
    struct FileInfomation
    {
        /// <summary>
        /// 1 = CPU可升级文件，2 = FPGA文件
        /// </summary>
        public uint Type;
        public uint SegmentIndex;
        public uint SegmentCount;
        public uint CPU;
        public uint CodeOffsetAddr;
        public uint FMAddr;
        public bool IsDownload;
    }

    /// <summary>
    /// 一个CPU（轴）或FPGA的下载内容
    /// </summary>
    class FileDownLoadStruct
    {
        public FileInfomation FileInfo;
        /// <summary>
        /// 文件中的固件信息
        /// </summary>
        public DS5EFWINFO FMInfo;
        /// <summary>
        /// 驱动器返回的型号信息
        /// </summary>
        public DS5EMODELINFO ModelInfo;
        public List<SecInfo_Basic> SecList;
        public ushort ServoType;

        /// <summary>
        /// 多轴伺服
        /// </summary>
        public bool IsMutiServo
        {
            // Read from the static configuration on every access, so all instances agree with the
            // current ServoCPUCount.
            get { return Appconfig.ServoCPUCount > 1; }
        }

        /// <summary>
        /// 驱动器的型号、系列与文件相同，硬件、BOOT版本不低于文件要求的最低版本
        /// </summary>
        public UpdateErr Check()
        {
            // Type and series must be equal, while the versions only need to reach the minimum. A
            // drive with HwVersion 3 against HwCompatibleMinVersion 4 gives DeviceNotMatch; with 4
            // or 5 it passes.
            if (ModelInfo.Type != FMInfo.Type || ModelInfo.Series != FMInfo.Series
                || ModelInfo.HwVersion < FMInfo.HwCompatibleMinVersion
                || ModelInfo.BootVersion < FMInfo.BootCompatibleMinVersion)
            {
                return UpdateErr.DeviceNotMatch;
            }
            return UpdateErr.Success;
        }
    }
}
