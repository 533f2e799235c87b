// Stand-in for the servo drive's serial bootloader (the drive is a device and is not rebuilt).
// It answers what FM_Update sends on the other end of a serial line (e.g. a socat pty pair):
// the handshake, the model information (0x49), erase (0x45) and write (0x57) frames, and keeps
// its flash image in a file so that a run can be compared with the firmware bytes. An image
// that is already there is kept, and writing only clears bits, as on flash, so that a write to
// an unerased area shows.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using FM_Update.Common;

namespace ServoDrive
{
    class Program
    {
        const int FlashSize = 1024 * 1024;

        static SerialPort _port;
        static FileStream _flash;
        static int _axes;
        static ushort _bootVersion;

        /// <summary>
        /// ServoDrive 串口 Flash映像文件 类型 系列 型号 硬件版本 BOOT版本 轴数 [badcrc|refusewrite|silenterase|silentwrite]
        /// </summary>
        static int Main(string[] args)
        {
            if (args.Length < 8)
            {
                Console.WriteLine("usage: ServoDrive <port> <flash image> <type> <series> <model> <hw version> <boot version> <axes> [badcrc|refusewrite|silenterase|silentwrite]");
                return 2;
            }
            ushort[] words = new ushort[5];
            for (int i = 0; i < 5; i++) words[i] = (ushort)ParseNumber(args[2 + i]);
            _bootVersion = words[4];
            _axes = (int)ParseNumber(args[7]);
            // The optional ninth argument makes this drive misbehave on purpose, unlike a working
            // drive: badcrc flips bits of the model-information CRC, refusewrite answers every
            // write frame with the 0x03 reply, and silenterase or silentwrite read their frame and
            // send no reply at all.
            string fault = args.Length > 8 ? args[8] : "";

            _flash = new FileStream(args[1], FileMode.OpenOrCreate, FileAccess.ReadWrite);
            if (_flash.Length == 0) WriteFlash(0, FlashSize, null);
            _port = new SerialPort(args[0], 115200);
            _port.Open();
            Console.WriteLine("ServoDrive ready on " + args[0]);

            bool handshakeDone = false;
            while (true)
            {
                byte code = ReadByte();
                int axis = code - 0x55;
                if (!handshakeDone && (_axes == 1 ? axis == 0 : axis >= 1 && axis <= _axes))
                {
                    Send(new byte[] { (byte)(0xAA + axis) });
                    continue;
                }
                if (code == 0x49)
                {
                    handshakeDone = true;
                    if (_axes > 1) ReadByte();
                    SendModelInfo(words, fault == "badcrc");
                }
                else if (code == 0x45 || code == 0x57)
                {
                    HandleFrame(code, fault);
                }
            }
        }

        static uint ParseNumber(string text)
        {
            return text.StartsWith("0x") ? Convert.ToUInt32(text.Substring(2), 16) : uint.Parse(text);
        }

        static byte ReadByte()
        {
            return (byte)_port.ReadByte();
        }

        static byte[] ReadBytes(int count)
        {
            byte[] buffer = new byte[count];
            for (int read = 0; read < count; )
            {
                read += _port.Read(buffer, read, count - read);
            }
            return buffer;
        }

        static uint ReadBigEndian(List<byte> frame, int count)
        {
            uint value = 0;
            foreach (byte b in ReadBytes(count))
            {
                frame.Add(b);
                value = (value << 8) | b;
            }
            return value;
        }

        static void Send(byte[] data)
        {
            _port.Write(data, 0, data.Length);
        }

        static void SendWithCRC(List<byte> reply)
        {
            ushort crc = 0;
            ServoCRC.CRC_ResetCRC(ref crc);
            ServoCRC.CRC_AddByteArray(ref crc, reply.ToArray(), reply.Count);
            reply.Add((byte)(crc >> 8));
            reply.Add((byte)crc);
            Send(reply.ToArray());
        }

        /// <summary>
        /// 型号信息：类型、系列、型号索引、型号（长字）、硬件最低兼容版本、硬件版本、BOOT最低兼容版本、BOOT版本、工具版本，高字节在前
        /// </summary>
        static void SendModelInfo(ushort[] words, bool badCRC)
        {
            ushort[] fields = { words[0], words[1], words[2], 0, words[2], 1, words[3], 1, words[4], 1 };
            List<byte> reply = new List<byte> { 0x49 };
            foreach (ushort field in fields)
            {
                reply.Add((byte)(field >> 8));
                reply.Add((byte)field);
            }
            ushort crc = 0;
            ServoCRC.CRC_ResetCRC(ref crc);
            ServoCRC.CRC_AddByteArray(ref crc, reply.ToArray(), reply.Count);
            reply.RemoveAt(0);
            if (badCRC) crc ^= 0x5A5A;
            reply.Add((byte)(crc >> 8));
            reply.Add((byte)crc);
            Send(reply.ToArray());
        }

        /// <summary>
        /// 擦除帧：0x45 [轴号] 地址(4) CRC(2)；写帧：0x57 [轴号] 地址(4) 长度(BOOT版本不大于4时1字节，否则2字节) 数据 CRC(2)
        /// </summary>
        static void HandleFrame(byte code, string fault)
        {
            List<byte> frame = new List<byte> { code };
            if (_axes > 1) frame.Add(ReadByte());
            uint addr = ReadBigEndian(frame, 4);
            byte[] data = null;
            if (code == 0x57)
            {
                int length = (int)ReadBigEndian(frame, _bootVersion <= 4 ? 1 : 2);
                data = ReadBytes(length);
                frame.AddRange(data);
            }
            ushort crc = 0;
            ServoCRC.CRC_ResetCRC(ref crc);
            ServoCRC.CRC_AddByteArray(ref crc, frame.ToArray(), frame.Count);
            uint frameCRC = ReadBigEndian(new List<byte>(), 2);
            if (fault == (data != null ? "silentwrite" : "silenterase")) return;
            if (frameCRC != crc || addr >= FlashSize || (data != null && fault == "refusewrite"))
            {
                SendWithCRC(new List<byte> { 0x03 });
                return;
            }
            if (data != null)
            {
                WriteFlash(addr, Math.Min(data.Length, FlashSize - (int)addr), data);
            }
            else
            {
                // BOOT版本不大于4时每次擦8K，否则一次擦到Flash末尾
                WriteFlash(addr, _bootVersion <= 4 ? Math.Min(8192, FlashSize - (int)addr) : FlashSize - (int)addr, null);
            }
            SendWithCRC(new List<byte> { 0xFC });
        }

        /// <summary>
        /// data为null时擦除（写0xFF），否则写入只能把1变成0
        /// </summary>
        static void WriteFlash(uint addr, int length, byte[] data)
        {
            if (data == null)
            {
                data = new byte[length];
                for (int i = 0; i < length; i++) data[i] = 0xFF;
            }
            else
            {
                byte[] old = new byte[length];
                _flash.Seek(addr, SeekOrigin.Begin);
                _flash.ReadExactly(old, 0, length);
                for (int i = 0; i < length; i++) data[i] &= old[i];
            }
            _flash.Seek(addr, SeekOrigin.Begin);
            _flash.Write(data, 0, length);
            _flash.Flush();
        }
    }
}
