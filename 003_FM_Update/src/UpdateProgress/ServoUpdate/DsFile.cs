/*
 * Reads a servo firmware image into one shared static buffer and turns it into download entries
 * that the servo update code sends to the device. ParseOldDsFile handles a raw image: it shifts
 * the image up by 8K or 16K and finds a firmware info block at a fixed offset. ParseDsFile handles
 * a headered image: it checks the version and CRC16, then reads a file-info table and a section
 * table. Both parsers replace m_buffer and set DataOffsetAddr, which GetDataFram and the writer
 * then read packet by packet. Parse a file before calling GetDataFram.
 */
using System;
using System.Collections.Generic;
using System.IO;

using FM_Update.Common;
using FM_Update.Data;
using FM_Update.Data.Servo;

namespace FM_Update.UpdateProgress.ServoUpdate
{
    class DsFile
    {
        /// <summary>
        /// Size of the buffer used for raw images, 1 MiB (1048576 bytes); larger raw files are
        /// rejected.
        /// </summary>
        const uint _maxLen = 1024 * 1024;
        /// <summary>
        /// Highest header version ParseDsFile accepts; a header value of 2 or more is rejected.
        /// </summary>
        const uint _fileVer = 1;

        /// <summary>
        /// Targets whose entries get IsDownload set. The key is "CPU" plus the CPU number for Type
        /// 1 entries, and "FPGA" for any other type.
        /// </summary>
        internal static List<string> DownLoadCpu = new List<string>{"CPU1","FPGA"};

        /// <summary>
        /// Holds the most recently parsed file; every parse replaces it, and GetDataFram copies
        /// packets out of it.
        /// </summary>
        static byte[] m_buffer = null;

        /// <summary>
        /// Tries the image at a shift of 8192 bytes, then at a cumulative shift of 16384 bytes, and
        /// accepts the first shift where a DS5EFWINFO block at 0x7BFCC decodes to a known
        /// DevTypeServo. The result is one section that starts at the shift and ends at 512K-1.
        /// </summary>
        internal static UpdateErr ParseOldDsFile(string fileName, out DS5EFWINFO fmInfo, out  List<SecInfo_Basic> secInfoLst)
        {
            fmInfo = new DS5EFWINFO();
            secInfoLst = new List<SecInfo_Basic>();
            SecInfo_Basic secInfo = new SecInfo_Basic();
            // The buffer is the full 1 MiB whatever the file size, so the shifts and the read at
            // 0x7BFCC stay inside it; bytes past the file's end stay zero.
            m_buffer = new byte[_maxLen];
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                //文件大于1M 说明是多轴的伺服文件 则不支持此文件下载尝试 
                if (fs.Length > _maxLen)
                {
                    return UpdateErr.UnSupportFmFileFormat;
                }
                fs.Read(m_buffer, 0, (int) fs.Length);//读到缓冲区m_buffer
                // Copies from the top down so that each source byte i-8192 is read before it is
                // overwritten; the net effect moves the image content up by 8192.
                for (uint i = _maxLen - 1; i >= 1024 * 8; i--)
                {
                    m_buffer[i] = m_buffer[i-1024*8];//文件从1024*8处开始重新填充 前面的为0
                }
                if (!IsMatchDS5EFile(0x7BFCC, out fmInfo))
                {
                    uint offsetStart = 1024*8;
                    //不匹配 需要从16K开始填充
                    for (uint i = _maxLen - 1; i >= 1024 * 8*2; i--)
                    {
                        // Runs on the already shifted buffer, so the content ends up 16384 bytes
                        // above its place in the file.
                        m_buffer[i] = m_buffer[i - offsetStart];//文件从1024*16处开始重新填充 前面的为0
                    }
                    //判断此文件是不是此段文件
                    if (!IsMatchDS5EFile(0x7BFCC, out fmInfo))
                    {
                        return UpdateErr.UnSupportFmFileFormat;
                    }
                    secInfo.FileAddr = 1024 * 8 * 2;
                }
                else
                {
                    secInfo.FileAddr = 1024 * 8;
                }
            }
            // The section is written to device memory at the same address it has in the shifted
            // buffer.
            secInfo.MemAddr = secInfo.FileAddr;
            // Example: with an 8192 shift, SecLen = 524288 - 1 - 8192 = 516095 bytes.
            secInfo.SecLen = 512 * 1024 - 1 - secInfo.FileAddr;//伺服配置数据从512K-1;
            secInfoLst.Add(secInfo);
            return UpdateErr.Success;

        }
        /// <summary>
        /// Wraps a raw image as a single downloadable Type 1 entry for CPU 1 with one segment and
        /// ServoType 0x31.
        /// </summary>
        internal static UpdateErr ParseOldDsFile(string fileName, out List<FileDownLoadStruct> fileDowns)
        {
            fileDowns = new List<FileDownLoadStruct>();
            DS5EFWINFO fmInfo;
            List<SecInfo_Basic> secInfoLst;
            UpdateErr result = ParseOldDsFile(fileName, out fmInfo, out secInfoLst);
            if (result != UpdateErr.Success) return result;//解析错误
            FileInfomation fileInfo = new FileInfomation()
            {
                
                CPU =1, CodeOffsetAddr = 0x00, FMAddr = 0x7BFCC, SegmentCount=(uint) secInfoLst.Count, SegmentIndex =0, Type =1, IsDownload=true
            };
            FileDownLoadStruct fileDown = new FileDownLoadStruct
            {
                   FMInfo =fmInfo, SecList =secInfoLst, FileInfo = fileInfo, ServoType = 0x31
            };
            fileDowns.Add(fileDown);
            // WriteAllSecData adds DataOffsetAddr + CodeOffsetAddr + FileAddr. With both offsets
            // at zero, writes start at FileAddr (8192 or 16384) in the shifted buffer.
            DataOffsetAddr = 0x00;
            return result;

        }
        /// <summary>
        /// Decodes each byte of the struct-sized range by rotating it right by 3 bits, reinterprets
        /// the bytes as DS5EFWINFO, and accepts it only if Type is a defined DevTypeServo value.
        /// There is no range check, so callers must use an address that fits the 1 MiB buffer.
        /// </summary>
        private static unsafe bool IsMatchDS5EFile(uint startAddr, out DS5EFWINFO fmInfo)
        {
            fmInfo = new DS5EFWINFO();
            int iEmpSize = sizeof(DS5EFWINFO);
            byte[] empBuffer = new byte[iEmpSize];
            for(uint i= startAddr;i<startAddr+iEmpSize;i++)
            {
                int data =m_buffer[i];
                // The shifts followed by the byte cast form an 8-bit rotate right by 3; for
                // example 0x01 becomes 0x20 and 0x08 becomes 0x01.
                data = data >> 3 | data << 5;
                empBuffer[i-startAddr] = (byte) data;
            }
            unsafe
            {
                fixed (byte*p = empBuffer)
                {
                    // The decoded bytes must match the in-memory layout of DS5EFWINFO exactly.
                    fmInfo = *(DS5EFWINFO*)p;
                }
            }
            if (!Enum.IsDefined(typeof(DevTypeServo), fmInfo.Type))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Base offset of the data area. It is 0 after a raw parse and the header value at offset
        /// 16 after a headered parse; WriteAllSecData adds it to every section's file address.
        /// </summary>
        internal static uint DataOffsetAddr = 0;

        /// <summary>
        /// Same decode as IsMatchDS5EFile, but first returns false when the struct would run past
        /// the end of the buffer, because this address comes from file contents.
        /// </summary>
        private static unsafe bool IsMatchDS5EFile2(uint startAddr, out DS5EFWINFO fmInfo)
        {
            fmInfo = new DS5EFWINFO();
            int iEmpSize = sizeof(DS5EFWINFO);
            if (!FitsInBuffer(startAddr, (ulong)iEmpSize))
            {
                return false;
            }
            byte[] empBuffer = new byte[iEmpSize];
            for (uint i = startAddr; i < startAddr + iEmpSize; i++)
            {
                int data = m_buffer[i];
                data = data >> 3 | data << 5;
                empBuffer[i - startAddr] = (byte)data;
            }
            unsafe
            {
                fixed (byte* p = empBuffer)
                {
                    fmInfo = *(DS5EFWINFO*)p;
                }
            }
            if (!Enum.IsDefined(typeof(DevTypeServo), fmInfo.Type))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The header is five little-endian uints at offsets 0, 4, 8, 12 and 16: version, servo
        /// type, file-info table offset, section table offset and data start. A CRC16 over
        /// everything else sits in the last two bytes. Each file-info entry takes its slice of the
        /// section table, and each Type 1 entry must also decode a valid firmware info block.
        /// </summary>
        internal static UpdateErr ParseDsFile(string fileName, out List<FileDownLoadStruct> fileDowns)
        {
            fileDowns = new List<FileDownLoadStruct>();
             m_buffer = File.ReadAllBytes(fileName);
            // The minimum is 22 bytes: 20 bytes of header fields plus the 2 CRC bytes.
            if (m_buffer.Length < 22) return UpdateErr.UnSupportFmFileFormat;
            //解析文件头
            uint fileVer = BitConverter.ToUInt32(m_buffer, 0);
            if (fileVer > _fileVer) return UpdateErr.UnSupportFmFileFormat;//大于文件版本则不支持更新
            //CRC校验
            byte CRCHi, CRCLo;
            // The CRC covers every byte except the last two, which hold it low byte first.
            Utility.CRC16(m_buffer, m_buffer.Length - 2, out CRCHi, out CRCLo);
            if (m_buffer[m_buffer.Length - 2] != CRCLo || m_buffer[m_buffer.Length - 1] != CRCHi)
            {
                return UpdateErr.UnSupportFmFileFormat;
            }
            uint servoType = BitConverter.ToUInt32(m_buffer, 4);
            //文件类型 = 1 代表CPU可升级文件（如果类型为2代表是FPGA不可升级文件）
            uint fileInfoAddr = BitConverter.ToUInt32(m_buffer, 8);
            uint downLoadInfoAddr = BitConverter.ToUInt32(m_buffer, 12);
            uint dataStartAddr = BitConverter.ToUInt32(m_buffer, 16);//数据段起始位置
            DataOffsetAddr = dataStartAddr;
            List<FileInfomation> fileInfoLst = ParseFileInformations(fileInfoAddr);
            List<SecInfo_Basic> downLoadSecLst = ParseDownloadSection(downLoadInfoAddr);
            // Null means a table count or its records do not fit inside the buffer.
            if (fileInfoLst == null || downLoadSecLst == null) return UpdateErr.UnSupportFmFileFormat;
            for (int i = 0; i < fileInfoLst.Count; i++)
            {
                FileDownLoadStruct fileDown = new FileDownLoadStruct();
                fileDown.FileInfo = fileInfoLst[i];
                fileDown.ServoType = (ushort) servoType;
                //解析下载段
                if (fileInfoLst[i].SegmentIndex <= downLoadSecLst.Count &&
                    fileInfoLst[i].SegmentCount <= downLoadSecLst.Count - fileInfoLst[i].SegmentIndex)
                {
                    // The second test is written as a subtraction so that index + count cannot
                    // overflow. Example: 5 sections, index 3, count 2 gives 2 <= 2, so sections 3
                    // and 4 are taken. If the test fails, SecList is not assigned here.
                    fileDown.SecList = downLoadSecLst.GetRange((int) fileInfoLst[i].SegmentIndex,
                        (int) fileInfoLst[i].SegmentCount);
                }

                //解析FM信息
                if (fileInfoLst[i].Type == 1)
                {
                    // The block address is data start + code offset + FMAddr. The FitsInBuffer
                    // check inside IsMatchDS5EFile2 rejects any sum beyond the buffer.
                    if (!IsMatchDS5EFile2(dataStartAddr + fileInfoLst[i].CodeOffsetAddr + fileInfoLst[i].FMAddr,
                        out fileDown.FMInfo))
                    {
                        // One Type 1 entry that fails to decode rejects the whole file.
                        return UpdateErr.UnSupportFmFileFormat;
                    }
                }
                fileDowns.Add(fileDown);
            }
            return UpdateErr.Success;
        }

        /// <summary>
        /// Does the arithmetic in ulong, and tests length against the remaining space instead of
        /// computing start + length. Example: with a 100-byte buffer, start 96 and length 4 pass,
        /// while length 5 fails.
        /// </summary>
        private static bool FitsInBuffer(ulong start, ulong length)
        {
            return start <= (ulong)m_buffer.Length && length <= (ulong)m_buffer.Length - start;
        }

        /// <summary>
        /// Layout is a uint count followed by count 12-byte records of FileAddr, MemAddr and
        /// SecLen. Example: a table at offset 20 with count 2 has its records at offsets 24 and 36.
        /// </summary>
        private static List<SecInfo_Basic> ParseDownloadSection(uint segmentOffsetAddr)
        {
            if (!FitsInBuffer(segmentOffsetAddr, 4)) return null;
            uint offsetCount = BitConverter.ToUInt32(m_buffer, (int)segmentOffsetAddr);
            if (!FitsInBuffer((ulong)segmentOffsetAddr + 4, (ulong)offsetCount * 12)) return null;
            List<SecInfo_Basic> result = new List<SecInfo_Basic>();
            int offset = (int)segmentOffsetAddr + 4;//sizeof (UInt32) *3
            for (int i = 0; i < offsetCount; i++)
            {
                SecInfo_Basic segOffset = new SecInfo_Basic();
                segOffset.FileAddr = BitConverter.ToUInt32(m_buffer, offset+i*12);
                segOffset.MemAddr = BitConverter.ToUInt32(m_buffer, offset + 4 + i * 12);
                segOffset.SecLen = BitConverter.ToUInt32(m_buffer, offset + 8 + i * 12);
                result.Add(segOffset);
            }
            return result;
        }

        /// <summary>
        /// Layout is a uint count followed by 24-byte records of six uints: Type, SegmentIndex,
        /// SegmentCount, CPU, CodeOffsetAddr and FMAddr.
        /// </summary>
        private static List<FileInfomation> ParseFileInformations(uint fileInfoOffsetAddr)
        {
            if (!FitsInBuffer(fileInfoOffsetAddr, 4)) return null;
            uint infoCount = BitConverter.ToUInt32(m_buffer, (int) fileInfoOffsetAddr);
            if (!FitsInBuffer((ulong)fileInfoOffsetAddr + 4, (ulong)infoCount * 24)) return null;
            List<FileInfomation> result = new List<FileInfomation>();
            int offset = (int)fileInfoOffsetAddr + 4;//sizeof (UInt32) *6
            for (int i = 0; i < infoCount; i++)
            {
                FileInfomation fileInfo = new FileInfomation();
                fileInfo.Type = BitConverter.ToUInt32(m_buffer, offset + i * 24);
                fileInfo.SegmentIndex = BitConverter.ToUInt32(m_buffer, offset + 4 +i*24);
                fileInfo.SegmentCount = BitConverter.ToUInt32(m_buffer, offset + 8 + i*24);
                fileInfo.CPU = BitConverter.ToUInt32(m_buffer, offset + 12 + i * 24);
                fileInfo.CodeOffsetAddr = BitConverter.ToUInt32(m_buffer, offset + 16 +i*24);
                fileInfo.FMAddr = BitConverter.ToUInt32(m_buffer, offset + 20 + i * 24);
                // With the default list: Type 1 with CPU 1 gives "CPU1" and is downloaded, CPU 2
                // gives "CPU2" and is not, and any other type gives "FPGA" and is downloaded.
                string cpuAttr = fileInfo.Type == 1 ? "CPU" + fileInfo.CPU : "FPGA";
                fileInfo.IsDownload = DownLoadCpu.Contains(cpuAttr);
                result.Add(fileInfo);
            }
            // Appends ServoCPUCount - 1 copies of the first record, each with its CPU number
            // raised by the axis index. Example: a count of 3 with a first CPU of 1 adds CPU 2 and
            // CPU 3. Each copy gets IsDownload through the same list lookup.
            for (int axisIndex = 1; result.Count > 0 && axisIndex < Appconfig.ServoCPUCount; axisIndex++)
            {
                FileInfomation fileInfo = new FileInfomation();
                fileInfo.Type = result[0].Type;
                fileInfo.SegmentIndex = result[0].SegmentIndex;
                fileInfo.SegmentCount = result[0].SegmentCount;
                fileInfo.CPU = result[0].CPU + (uint) axisIndex;
                fileInfo.CodeOffsetAddr = result[0].CodeOffsetAddr;
                fileInfo.FMAddr = result[0].FMAddr;
                string cpuAttr = fileInfo.Type == 1 ? "CPU" + fileInfo.CPU : "FPGA";
                fileInfo.IsDownload = DownLoadCpu.Contains(cpuAttr);
                result.Add(fileInfo);
            }
            return result;
        }

        /// <summary>
        /// Boot version 4 or lower gives 128-byte packets; any later version gives 256-byte
        /// packets.
        /// </summary>
        internal static uint GetPackLenByBootVer(ushort boootVer)
        {
            return boootVer <= 4 ? 128u : 256u;
        }

        /// <summary>
        /// Returns false once fileAddr reaches secEndAddr, which ends the write loop. Otherwise it
        /// copies a full perLen bytes every time, so a 300-byte section with 256-byte packets
        /// yields 2 packets.
        /// </summary>
        internal static bool GetDataFram(ushort boootVer, uint perLen, uint fileAddr,uint secEndAddr, out byte[] packBuf)
        {
            // For boot version 5 or lower, packets are copied straight from fileAddr.
            if (boootVer <= 5)
            {
                packBuf = new byte[perLen];
                if (fileAddr < secEndAddr)
                {
                    Array.Copy(m_buffer, fileAddr, packBuf, 0, perLen);
                    return true;
                }
                return false;
                
            }
            //拿到后面的固定信息长度
            uint downLoadSecInfoLen = BitConverter.ToUInt32(m_buffer, 8);
            packBuf = new byte[perLen];
            if (fileAddr < secEndAddr)
            {
                // For later boot versions, the source is moved on by 12 + 12 times the uint at
                // header offset 8. Example: a value of 2 reads from fileAddr + 36.
                Array.Copy(m_buffer, fileAddr + 12 + downLoadSecInfoLen * 12, packBuf, 0, perLen);
                return true;
            }
            return false;
        }
    }
}
