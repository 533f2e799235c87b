/*
 * Updates servo firmware over an ICommProtocol link using single-byte commands, each framed with a
 * big-endian CRC16. Call SetProtocol, then LoadDataFile, then ShakeHands, then
 * CheckModelVersionInfo, then DownloadData. LoadDataFile fills fileDownLoad through DsFile.
 * CheckModelVersionInfo fills each entry's ModelInfo, and its BootVersion later sets the packet
 * size, the erase mode and the length field width. DownloadData erases and then writes every
 * section of each downloadable entry, and reports progress through static callbacks. _crc is
 * shared scratch space that each framing and ack routine resets before use, so these calls must
 * not overlap.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using FM_Update.Common;
using FM_Update.Communication;
using FM_Update.Data;
using FM_Update.Data.Servo;
using System.Diagnostics;
using System.Threading;
using System.Linq;
using System.IO;

namespace FM_Update.UpdateProgress.ServoUpdate
{
   internal class ServoUpdateProgress:IUpdateProgress
    {
        ICommProtocol _protocol;
        /// <summary>
        /// Scratch CRC shared by every send and receive routine; each routine resets it before
        /// computing a value.
        /// </summary>
        private ushort _crc;

        public E_ProgressType progressType
        {
            get
            {
                return E_ProgressType.Servo;
            }
        }
        /// <summary>
        /// Static callbacks, so InitLogFuc on any instance replaces them for all instances; each
        /// call site checks for null first.
        /// </summary>
        static Action<string> m_showLog;
        static Action<int> m_setPgValueMax;
        static Action<int> m_reportPgValue;
        public void InitLogFuc(Action<string> showLog, Action<int> setPgValueMax, Action<int> reportPgValue)
        {
            m_showLog = showLog;
            m_setPgValueMax = setPgValueMax;
            m_reportPgValue = reportPgValue;
        }
        void PrintNormalStr(string str)
        {
            if (m_showLog == null) return;
            m_showLog(str);
        }
        void ReportPgValue(int value)
        {
            if (m_reportPgValue != null)
            {
                m_reportPgValue(value);
            }
        }
        /// <summary>
        /// Set by LoadDataFile; every later step indexes it without a null check.
        /// </summary>
        List<FileDownLoadStruct> fileDownLoad;

        public bool SetProtocol(ICommProtocol protocol,E_CommMode commMode)
        {
            _protocol =protocol;
            // The result of Connect is returned as the method's result.
            return _protocol.Connect();
        }


        public UpdateErr LoadDataFile(string file)
        {
            // Tries the raw format first and falls back to the headered format; on a double
            // failure the headered parser's error is the one returned.
            UpdateErr ret = DsFile.ParseOldDsFile(file, out fileDownLoad);
            if (ret == UpdateErr.Success) return ret;
            return DsFile.ParseDsFile(file, out fileDownLoad);
        }

        /// <summary>
        /// 握手
        /// </summary>
        /// <returns></returns>
      public UpdateErr ShakeHands()
        {
            // Tracks each handshake code's state, keyed by code. The outer loop repeats whole
            // rounds until every code is Success, and the method returns only then or when a write
            // fails.
            Dictionary<byte, UpdateErr> dicResult = new Dictionary<byte, UpdateErr>(); 
            List<UpdateErr>resultList;
            do
            {
                for (byte i = 0; i < fileDownLoad.Count; i++)
                {
                    if (fileDownLoad[i].FileInfo.Type != 1) continue;//不是可升级文件
                    //单轴是55 多轴是55+轴号
                    byte code = fileDownLoad[i].IsMutiServo ? (byte)(0x55 + ((byte)fileDownLoad[i].FileInfo.CPU)) : (byte)0x55;
                    // Single axis uses 0x55; multi-axis uses 0x55 plus the CPU number, so CPU 2
                    // sends 0x57.
                    if (!dicResult.ContainsKey(code))//不包含添加
                    {
                        dicResult.Add(code, UpdateErr.None);
                    }
                    else if (dicResult[code] == UpdateErr.Success)//互建相应
                    {
                        // A code that has already been acknowledged is not sent again in later
                        // rounds.
                        continue;
                    }
                    if (!_protocol.WriteByte(code))
                    {
                        return UpdateErr.SendDataFail;
                    }
                    byte readedByte;
                    // A failed read leaves the code at None, which forces another round.
                    if (_protocol.ReadByte(out readedByte))
                    {
                        //单轴直接等于0xAA 多轴等于0xAA+轴号
                        if (!fileDownLoad[i].IsMutiServo)
                        {
                            if (readedByte == 0xAA)
                            {
                                dicResult[code] = UpdateErr.Success;
                            }
                        }
                        else
                        {
                            // A multi-axis reply is 0xAA plus the axis, so 0xAC marks axis 2, code
                            // 0x57. A reply below 0xAA wraps the byte to a large value, which the
                            // range check rejects.
                            byte axisIndex = (byte)(readedByte - 0xAA);
                            if (axisIndex > 0 && axisIndex <= fileDownLoad.Count)
                            {
                                byte axisCode = (byte)(0x55 + axisIndex);
                                // The dictionary indexer adds the code if it is missing, so a
                                // reply can mark an axis other than the one just sent to.
                                dicResult[axisCode] = UpdateErr.Success;
                            }
                        }
                    }
                }
                resultList = new List<UpdateErr>(dicResult.Values);
            } while (!resultList.TrueForAll(e => e == UpdateErr.Success));
            //所有的请求握手都成功了
            return UpdateErr.Success;
        }

        /// <summary>
        /// Reads 22 bytes in total: nine 16-bit fields and one 32-bit field, all big-endian, with
        /// the CRC last. The first short read aborts and leaves the remaining fields at their
        /// defaults.
        /// </summary>
        private bool ReadModelVersionInfo(out DS5EMODELINFO modelInfo)
        {
            Thread.Sleep(100);
            modelInfo = new DS5EMODELINFO();
            if (!Read16(out modelInfo.Type)) return false;
            if (!Read16(out modelInfo.Series)) return false;
            if (!Read16(out modelInfo.ModelIndex)) return false;
            if (!Read32(out modelInfo.ModelNum)) return false;
            if (!Read16(out modelInfo.HwCompatibleMinVersion)) return false;
            if (!Read16(out modelInfo.HwVersion)) return false;
            if (!Read16(out modelInfo.BootCompatibleMinVersion)) return false;
            if (!Read16(out modelInfo.BootVersion)) return false;
            if (!Read16(out modelInfo.SuitableToolVersion)) return false;
            if (!Read16(out modelInfo.CRC)) return false;
            return true;
        }

        /// <summary>
        /// Reinterprets raw bytes in native byte order, unlike Read16 and Read32, which reverse
        /// each field.
        /// </summary>
        private unsafe void ConvertToModelVersionInfo(byte[] buffer, out DS5EMODELINFO modelInfo)
        {
            fixed (byte *p = buffer)
            {
                modelInfo = *((DS5EMODELINFO*)p);
            }
        }

        /// <summary>
        /// The expected CRC covers the 0x49 command byte and then every field except CRC, in the
        /// same order they are read.
        /// </summary>
        private void GetModeleInfoCRC(DS5EMODELINFO modelInfo, ref UInt16 crc)
        {
            ServoCRC.CRC_ResetCRC(ref crc);
            ServoCRC.CRC_AddByte(ref crc, 0x49);
            ServoCRC.CRC_AddWord(ref crc, modelInfo.Type);
            ServoCRC.CRC_AddWord(ref crc, modelInfo.Series);
            ServoCRC.CRC_AddWord(ref crc, modelInfo.ModelIndex);
            ServoCRC.CRC_AddLong(ref crc, modelInfo.ModelNum);
            ServoCRC.CRC_AddWord(ref crc, modelInfo.HwCompatibleMinVersion);
            ServoCRC.CRC_AddWord(ref crc, modelInfo.HwVersion);
            ServoCRC.CRC_AddWord(ref crc, modelInfo.BootCompatibleMinVersion);
            ServoCRC.CRC_AddWord(ref crc, modelInfo.BootVersion);
            ServoCRC.CRC_AddWord(ref crc, modelInfo.SuitableToolVersion);
        }

        /// <summary>
        /// 发送0x49 然后读取设备的信息 判断识别某段文件是否能下载 
        /// </summary>
        /// <returns></returns>
        public UpdateErr CheckModelVersionInfo(out string detailInfo)
        {
            detailInfo = "";
            // Returns Success for an empty list. The wait is 12 s when the first entry is
            // multi-axis and 1 s otherwise.
            UpdateErr updateErr = UpdateErr.Success;
            if (fileDownLoad.Count == 0) return updateErr;
            //这里额外的增加了一块 因为需要判断伺服到底是不是FPGA文件

            Thread.Sleep(fileDownLoad[0].IsMutiServo ? 12000 : 1000);
            for (byte index = 0; index < fileDownLoad.Count; index++)
            {
                if (!fileDownLoad[index].FileInfo.IsDownload) continue;
                if (fileDownLoad[index].FileInfo.Type == 2)
                {
                    // A Type 2 entry borrows entry 0's info and then returns Success at once,
                    // skipping any later entries. DS5EMODELINFO is copied by value, so setting
                    // BootVersion to 5 changes only this entry: that means 256-byte packets, a
                    // single erase command, direct packet addressing and a 2-byte length field.
                    fileDownLoad[index].FMInfo = fileDownLoad[0].FMInfo;
                    fileDownLoad[index].ModelInfo = fileDownLoad[0].ModelInfo;
                    fileDownLoad[index].ModelInfo.BootVersion = 5;
                    return UpdateErr.Success;
                }
                // Multi-axis requests carry the CPU number after 0x49.
                byte[] code = fileDownLoad[index].IsMutiServo ? new byte[] {0x49,(byte) fileDownLoad[index].FileInfo.CPU} :
                    new byte[]{0x49};
                //首先发送0x49
                if (!_protocol.Write(code,code.Length))
                    return UpdateErr.SendDataFail;
                //读取设备信息 22个字节（校验码占用2个字节）
                if (!ReadModelVersionInfo(out fileDownLoad[index].ModelInfo))
                {
                    return UpdateErr.RequestDeviceInfoTimeout;
                }
                GetModeleInfoCRC(fileDownLoad[index].ModelInfo, ref _crc);
                if (_crc != fileDownLoad[index].ModelInfo.CRC)
                {
                    // A CRC mismatch is reported with the same error as a read timeout.
                    return UpdateErr.RequestDeviceInfoTimeout;
                }
                //将驱动器的型号 系列 板子硬件CRC 板子软件Crc进行判断 是否匹配文件
                updateErr = fileDownLoad[index].Check();
                if (updateErr != UpdateErr.Success) return updateErr;
            }
            return updateErr;
        }

        /// <summary>
        /// The frame is 0x45, then the axis byte for multi-axis, then the address as 4 big-endian
        /// bytes, then a big-endian CRC16 over those same bytes. Example: address 0x2000 is sent as
        /// 00 00 20 00.
        /// </summary>
        bool SendEraseCmd(UInt32 addr,byte axisNo,bool isMutiServo)
        {
            if (Appconfig.LogMode == 1)
                Log.WriteUILog(UpdateNotify.EraseAddr + string.Format("0x{0:X8}", addr));
            if (!_protocol.WriteByte(0x45)) return false;
            if (Appconfig.LogMode == 1)
                Log.WriteUILog(string.Format("==>{0}0x{1:X2}", Environment.NewLine, 0x45));
            if (isMutiServo)
            {
                if (!_protocol.WriteByte(axisNo)) return false;
                if (Appconfig.LogMode == 1)
                    Log.WriteUILog(string.Format("==>{0}0x{1:X2}", Environment.NewLine, axisNo));
            }
            byte[] addrBytes = BitConverter.GetBytes(addr);
            // On a little-endian host, BitConverter gives the low byte first; reversing the bytes
            // sends the most significant byte first.
            Array.Reverse(addrBytes);
            if (!_protocol.Write(addrBytes, 4)) return false;
            if (Appconfig.LogMode == 1)
                Log.WriteUILog(addrBytes);
            ServoCRC.CRC_ResetCRC(ref _crc);
            ServoCRC.CRC_AddByte(ref _crc, 0x45);
            if (isMutiServo)
            {
                ServoCRC.CRC_AddByte(ref _crc, axisNo);
            }
            ServoCRC.CRC_AddLong(ref _crc, addr);
            byte[] crcBytes = BitConverter.GetBytes(_crc);
            Array.Reverse(crcBytes);
            if (!_protocol.Write(crcBytes, 2)) return false;
            if (Appconfig.LogMode == 1)
                Log.WriteUILog(crcBytes);
            return true;
        }

   
        /// <summary>
        /// Polls until AckTimeOut milliseconds have passed. 0xFC followed by a CRC matching the CRC
        /// of 0xFC returns true. Any other byte whose CRC matches the CRC of 0x03 returns false at
        /// once. Any other frame is ignored and polling continues. On timeout both outputs are
        /// zero.
        /// </summary>
        bool ReadAck(out Byte ack, out UInt16 ack_crc)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < Appconfig.AckTimeOut)
            {
                if(_protocol.ReadByte(out ack))
                {
                    if (ack == 0xFC)
                    {
                        if (Read16(out ack_crc))
                        {
                            ServoCRC.CRC_ResetCRC(ref _crc);
                            ServoCRC.CRC_AddByte(ref _crc, 0xFC);
                            if (_crc == ack_crc)
                            {
                                return true;
                            }
                        }
                    }
                    else if (Read16(out ack_crc))
                    {
                        ServoCRC.CRC_ResetCRC(ref _crc);
                        ServoCRC.CRC_AddByte(ref _crc, 0x03);
                        if (_crc == ack_crc)
                        {
                            return false;
                        }
                    }
                }
                Thread.Sleep(10);
            }
            ack = 0;
            ack_crc = 0;
            return false;
        }

        UpdateErr ReadEraseAck(uint addr)
        {
            byte ack;
            UInt16 ack_crc;

            // A refusal and a timeout both map to EraseFlashTimeOut.
            if (!ReadAck(out ack, out ack_crc)) //读取CMD_ACK应答后面的固定长度数据
                return UpdateErr.EraseFlashTimeOut;
            if (Appconfig.LogMode == 1)
                Log.WriteUILog(string.Format("<== {0}0xFC{0}0x{1:X4}{0}", Environment.NewLine, ack_crc));
            return UpdateErr.Success;
        }

        /// <summary>
        /// After boot version 4, one command at the section start erases the section; earlier boot
        /// versions get one command per 8K block. Example: MemAddr 0x2000 with SecLen 0x5000 erases
        /// 0x2000, 0x4000 and 0x6000.
        /// </summary>
        UpdateErr EraseSecFlash(uint memSecAddr, uint secLen, byte axisNo, bool isMutiServo,ushort bootVersion)
        {
            if (bootVersion > 4)//BOOT的版本已经更新
            {
                if (!SendEraseCmd(memSecAddr, axisNo, isMutiServo)) return UpdateErr.SendDataFail;
                return ReadEraseAck(memSecAddr);
            }
            //每次擦8K
            for (uint addr = memSecAddr; addr < memSecAddr + secLen; addr += 1024 * 8)
            {
                if (!SendEraseCmd(addr, axisNo, isMutiServo)) return UpdateErr.SendDataFail;
                UpdateErr backInfo =  ReadEraseAck(addr);
                if (backInfo != UpdateErr.Success) return backInfo;
            }
            return UpdateErr.Success;
        }

        UpdateErr EraseAllSecFlash(FileDownLoadStruct fileDown)
        {
            UpdateErr backErr = UpdateErr.Success;
            for (int index = 0; index < fileDown.SecList.Count; index++)
            {
                uint memSecAddr = fileDown.SecList[index].MemAddr;
                uint secLen = fileDown.SecList[index].SecLen;
                // The axis number is the CPU number cut to a byte, and the entry's SecList must be
                // non-null.
                backErr = EraseSecFlash(memSecAddr, secLen, (byte)fileDown.FileInfo.CPU, fileDown.IsMutiServo, fileDown.ModelInfo.BootVersion);
                if (backErr != UpdateErr.Success) return backErr;
            }
            return UpdateErr.Success;
        }

        /// <summary>
        /// The frame is 0x57, then the axis byte, the big-endian address, the length, the data, and
        /// a CRC over all of these. The length takes one byte for boot version 4 or lower, where
        /// 128 fits; otherwise it takes 2 big-endian bytes, because 256 would wrap to 0 in a single
        /// byte.
        /// </summary>
        bool SendWirteDataFramCmd(uint addr,byte [] buffer,byte axisNo,bool isMutiServo,ushort bootVersion)
        {
            if (Appconfig.LogMode == 1)
                Log.WriteUILog(UpdateNotify.WriteAddr + string.Format("0x{0:X8}-0x{1:X8}", addr,addr+buffer.Length));
            if (!_protocol.WriteByte(0x57)) return false;
            if (Appconfig.LogMode == 1)
                Log.WriteUILog(string.Format("==>{0}0x{1:X2}", Environment.NewLine, 0x57));
            if (isMutiServo)
            {
                if (!_protocol.WriteByte(axisNo)) return false;
                if (Appconfig.LogMode == 1)
                    Log.WriteUILog(string.Format("==>{0}0x{1:X2}", Environment.NewLine, axisNo));
            }
            byte[] addrBytes = BitConverter.GetBytes(addr);
            Array.Reverse(addrBytes);
            if (!_protocol.Write(addrBytes, 4)) return false;
            if (Appconfig.LogMode == 1)
                Log.WriteUILog(addrBytes);
            //发送长度
            if (bootVersion <= 4)
            {
                if (!_protocol.WriteByte((byte)buffer.Length)) return false;
                if (Appconfig.LogMode == 1)
                    Log.WriteUILog(string.Format("0x{0:X2}", (byte)buffer.Length));
            }
            else
            {
                byte[] writeLenBytes = BitConverter.GetBytes((UInt16) buffer.Length);
                Array.Reverse(writeLenBytes);
                if (!_protocol.Write(writeLenBytes, 2)) return false;
                if (Appconfig.LogMode == 1)
                    Log.WriteUILog(string.Format("0x{0:X2}", (UInt16)buffer.Length));
            }
           
            if (!_protocol.Write(buffer, buffer.Length)) return false;
            if (Appconfig.LogMode == 1)
                Log.WriteUILog(buffer);
            ServoCRC.CRC_ResetCRC(ref _crc);
            ServoCRC.CRC_AddByte(ref _crc, 0x57);
            if (isMutiServo)
            {
                ServoCRC.CRC_AddByte(ref _crc, axisNo);
            }
            ServoCRC.CRC_AddLong(ref _crc, addr);
            if (bootVersion <= 4)
            {
                ServoCRC.CRC_AddByte(ref _crc, (byte)buffer.Length);
            }
            else
            {
                ServoCRC.CRC_AddWord(ref _crc, (UInt16)buffer.Length);
            }
            ServoCRC.CRC_AddByteArray(ref _crc, buffer, buffer.Length);
            byte[] crcBytes = BitConverter.GetBytes(_crc);
            Array.Reverse(crcBytes);
            if (!_protocol.Write(crcBytes, 2)) return false;
            if (Appconfig.LogMode == 1)
                Log.WriteUILog(crcBytes);
            return true;
        }

        UpdateErr WriteDataPackage(uint addr, byte[] packBuf, byte axisNo, bool isMutiServo, ushort bootVersion)
        {
            if (!SendWirteDataFramCmd(addr, packBuf, axisNo, isMutiServo, bootVersion))
                return UpdateErr.SendDataFail;
            return WriteAck();
        }

        /// <summary>
        /// The first complete ack byte plus CRC decides the result: Success only if the byte is
        /// 0xFC and the CRC matches. Any other complete reply fails at once, and silence fails
        /// after AckTimeOut.
        /// </summary>
        UpdateErr WriteAck()
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < Appconfig.AckTimeOut)
            {
                byte ack;
                UInt16 ack_crc;
                if (_protocol.ReadByte(out ack) && Read16(out ack_crc))
                {
                    if (Appconfig.LogMode == 1)
                        Log.WriteUILog(string.Format("<== {0}0x{1:X2}{0}0x{2:X4}{0}", Environment.NewLine, ack, ack_crc));
                    ServoCRC.CRC_ResetCRC(ref _crc);
                    ServoCRC.CRC_AddByte(ref _crc, ack);
                    if (_crc != ack_crc || ack != 0xFC)
                    {
                        return UpdateErr.WriteFlashFail;
                    }
                    else
                    {
                        return UpdateErr.Success;
                    }
                }
                Thread.Sleep(10);
            }
            return UpdateErr.WriteFlashFail;
        }

        UpdateErr WriteAllSecData(FileDownLoadStruct fileDown)
        {
            UpdateErr backErr = UpdateErr.Success;
            for (int index = 0; index < fileDown.SecList.Count; index++)
            {
                uint memStartAddr = fileDown.SecList[index].MemAddr;
                // Example for a raw image: 0 + 0 + 8192 reads from offset 8192 of the shifted
                // buffer.
                uint fileSecStartAddr = DsFile.DataOffsetAddr + fileDown.FileInfo.CodeOffsetAddr + fileDown.SecList[index].FileAddr;
                uint writeLen = fileDown.SecList[index].SecLen;
                backErr = WriteSecData(memStartAddr, fileSecStartAddr, writeLen, (byte)fileDown.FileInfo.CPU,
                    fileDown.IsMutiServo, fileDown.ModelInfo.BootVersion);
                if (backErr != UpdateErr.Success) return backErr;
            }
            return UpdateErr.Success;
        }

        /// <summary>
        /// Sends perLen-byte packets while the file address is below fileSecStartAddr + writeLen,
        /// and moves the device and file addresses on by perLen together. The first progress report
        /// holds 9 packets because the count is checked before it is added; later reports hold 10.
        /// </summary>
        UpdateErr WriteSecData(uint memStartAddr,uint fileSecStartAddr,uint writeLen,byte axisNo,bool isMutiServo,ushort bootVersion)
        {
            UpdateErr backErr;
            uint memAddr =  memStartAddr;
            uint fileAddr = fileSecStartAddr;
            int index = 0;//写的次数记录
            int iActualCount = 0;//每段实际字节数目
            byte[] packBuf;
            uint perLen = DsFile.GetPackLenByBootVer(bootVersion);
            while (DsFile.GetDataFram(bootVersion,perLen, fileAddr, fileSecStartAddr + writeLen, out packBuf))
            {
                backErr = WriteDataPackage(memAddr, packBuf, axisNo, isMutiServo, bootVersion);
                if (backErr != UpdateErr.Success) return backErr;
                memAddr += perLen;
                fileAddr += perLen;
                //每写10次报告一次进度
                if ((++index) == 10)
                {
                    ReportPgValue(iActualCount);
                    index = 0;
                    iActualCount = 0;
                }
                iActualCount += (int) perLen;
            }
            // Packets not yet reported go out here, so every packet counts once.
            if (iActualCount > 0)//还有可能有剩余
            {
                ReportPgValue(iActualCount);
            }
            // Example: 3 packets of 256 bytes report 768 in total, and then this extra 256.
            ReportPgValue((int)perLen);//写结束也增加相应的步骤信息 
            return UpdateErr.Success;
        }

        /// <summary>
        /// Stops at the first erase or write error, and in that case the total time is not printed.
        /// Each downloadable entry is fully erased before any of its sections are written.
        /// </summary>
        public UpdateErr DownloadData()
        {
            PrintNormalStr(UpdateNotify.ReadyToDownloadData);
            Stopwatch watch = new Stopwatch();
            watch.Start();
            UpdateErr backErr =UpdateErr.Success;
            SetPgValRange();//擦除前先设值
            for (byte servoIndex = 0; servoIndex < fileDownLoad.Count; servoIndex++)
            {
                FileDownLoadStruct fileDown = fileDownLoad[servoIndex];
                if (!fileDown.FileInfo.IsDownload) continue;
                //擦除所有的段
                backErr = EraseAllSecFlash(fileDown);
                if (backErr != UpdateErr.Success) return backErr;
                backErr = WriteAllSecData(fileDown);
                if (backErr != UpdateErr.Success) return backErr;

            }
            watch.Stop();
            PrintNormalStr(UpdateNotify.TotalTimeDownload + watch.Elapsed.TotalMilliseconds.ToString(CultureInfo.InvariantCulture) + "ms");
            return backErr;
        }

        /// <summary>
        /// 计算总共下载的数据大小
        /// </summary>
        private void SetPgValRange()
        {
            // Counts from the first section's start to the last section's end, so gaps between
            // sections count too. Example: sections at 0x2000 and 0x8000, each 0x1000 long, give
            // 0x7000. Each downloadable entry must have at least one section.
            int allDownLoad = 0;
            for (byte i = 0; i < fileDownLoad.Count; i++)
            {
                if (!fileDownLoad[i].FileInfo.IsDownload) continue;
                uint startAddr = fileDownLoad[i].SecList[0].MemAddr;
                uint endAddr = fileDownLoad[i].SecList[fileDownLoad[i].SecList.Count - 1].MemAddr + fileDownLoad[i].SecList[fileDownLoad[i].SecList.Count - 1].SecLen;
                allDownLoad += (int)(endAddr - startAddr);
            }
            if (m_setPgValueMax != null)
            {
                m_setPgValueMax(allDownLoad);
            }
        }

        /// <summary>
        /// Reads two bytes, most significant first, so 0x12 0x34 gives 0x1234. A short read returns
        /// false with a value of 0.
        /// </summary>
        private bool Read16(out UInt16 value)
        {
            value = 0;
            byte[] buffer = new byte[2];
            if (_protocol.Read(buffer, 2) == 2)
            {
                Array.Reverse(buffer);
                value = BitConverter.ToUInt16(buffer, 0);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same as Read16 but for four bytes; 0x00 0x00 0x20 0x00 gives 0x2000.
        /// </summary>
        private bool Read32(out UInt32 value)
        {
            value = 0;
            byte[] buffer = new byte[4];
            if (_protocol.Read(buffer, 4) == 4)
            {
                Array.Reverse(buffer);
                value = BitConverter.ToUInt32(buffer, 0);
                return true;
            }
            return false;
        }
    }
}
