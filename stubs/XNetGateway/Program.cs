// Stand-in for the network gateway that relays commands to PLCs (the gateway commands other machines
// and is not rebuilt). It listens on 127.0.0.1, answers every command XNetSocketClient sends with one
// device it was started with, keeps the configuration blocks, a bit and a word memory per object type
// and the stream objects itself. Error codes follow the tables in XNetSocketClient's XNetErr.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace XNetGateway
{
    class Program
    {
        const int MemorySize = 65536;
        const byte ErrUnknownCommand = 1, ErrNotFound = 2, ErrAddressExceed = 3, ErrStreamNotApplied = 3, ErrFile = 4;

        static byte _type = 1, _serial = 3, _model = 5, _com = 1;
        static byte[] _devId = Fixed("XNET000001", 10);
        static readonly object _lock = new object();
        static readonly Dictionary<int, byte[]> _configs = new Dictionary<int, byte[]>();
        static readonly Dictionary<byte, byte[]> _words = new Dictionary<byte, byte[]>();
        static readonly Dictionary<byte, bool[]> _bits = new Dictionary<byte, bool[]>();
        static readonly Dictionary<long, byte[]> _streams = new Dictionary<long, byte[]>();
        static readonly Dictionary<long, int> _streamOffsets = new Dictionary<long, int>();

        /// <summary>
        /// XNetGateway port [type serial model devid comport]
        /// </summary>
        static void Main(string[] args)
        {
            if (args.Length >= 6)
            {
                _type = byte.Parse(args[1]);
                _serial = byte.Parse(args[2]);
                _model = byte.Parse(args[3]);
                _devId = Fixed(args[4], 10);
                _com = byte.Parse(args[5]);
            }
            _bits[1] = new bool[MemorySize];
            _bits[2] = new bool[MemorySize];
            _words[3] = new byte[MemorySize * 2];
            _words[4] = new byte[MemorySize * 2];
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("XNetGateway listening on 127.0.0.1:" + args[0]);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        static byte[] Fixed(string text, int length)
        {
            byte[] buf = new byte[length];
            Encoding.ASCII.GetBytes(text, 0, Math.Min(text.Length, length), buf, 0);
            return buf;
        }

        static void Serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                try
                {
                    while (true)
                    {
                        byte[] head = new byte[2];
                        stream.ReadExactly(head);
                        byte[] body = new byte[BinaryPrimitives.ReadUInt16BigEndian(head)];
                        stream.ReadExactly(body);
                        List<byte> reply;
                        lock (_lock)
                        {
                            reply = Handle(new Frame(body));
                        }
                        if (reply == null) return;
                        byte[] len = new byte[2];
                        BinaryPrimitives.WriteUInt16BigEndian(len, (ushort)reply.Count);
                        stream.Write(len.Concat(reply).ToArray());
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>
        /// 帧:命令码或地址头(0xFE 串口号 网络地址 设备地址)加命令码,然后是参数,整数为大端
        /// </summary>
        class Frame
        {
            readonly byte[] _body;
            int _pos;
            public Frame(byte[] body) { _body = body; }
            public byte Byte() { return _body[_pos++]; }
            public int Int(int count)
            {
                int value = 0;
                for (int i = 0; i < count; i++) value = (value << 8) | Byte();
                return value;
            }
            public byte[] Bytes(int count) { byte[] b = _body.Skip(_pos).Take(count).ToArray(); _pos += count; return b; }
            public byte[] Rest() { return Bytes(_body.Length - _pos); }
        }

        static List<byte> Ok(params byte[] data)
        {
            List<byte> reply = new List<byte> { 0 };
            reply.AddRange(data);
            return reply;
        }

        static List<byte> Err(byte code)
        {
            return new List<byte> { code };
        }

        static byte[] BigEndian(int value)
        {
            byte[] b = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(b, value);
            return b;
        }

        static List<byte> DeviceReply()
        {
            return Ok(_type, _serial, _model, 0, 1, 0, 2, _com);
        }

        static List<byte> Handle(Frame f)
        {
            byte cmd = f.Byte();
            if (cmd == 0xFE)
            {
                f.Bytes(5);
                cmd = f.Byte();
            }
            switch (cmd)
            {
                case 0x00:
                    f.Byte();
                    byte type = f.Byte(), serial = f.Byte(), model = f.Byte();
                    bool found = type == _type && (serial == 0 || serial == _serial) && (model == 0 || model == _model);
                    return found ? DeviceReply() : Err(ErrNotFound);
                case 0x07:
                    f.Byte();
                    return f.Rest().SequenceEqual(_devId) ? DeviceReply() : Err(ErrNotFound);
                case 0x05:
                    return f.Bytes(10).SequenceEqual(_devId) ? Ok() : Err(ErrNotFound);
                case 0x80:
                    return null;
                case 0x81:
                case 0x82:
                    byte com = f.Byte();
                    return com >= 1 && com <= 4 ? Ok() : Err(2);
                case 0x01:
                    return Config(f);
                case 0x02:
                    return BitWord(f);
                case 0x03:
                    return Stream(f);
                default:
                    return Err(ErrUnknownCommand);
            }
        }

        /// <summary>
        /// 网络(0x01,带串口号)、设备(0x02)、SLP(0x04)配置块:1写入,0读出
        /// </summary>
        static List<byte> Config(Frame f)
        {
            byte write = f.Byte(), type = f.Byte();
            if (type != 1 && type != 2 && type != 4) return Err(2);
            int key = type == 1 ? type << 8 | f.Byte() : type << 8;
            if (write == 1)
            {
                _configs[key] = f.Rest();
                return Ok();
            }
            byte[] block;
            return Ok(_configs.TryGetValue(key, out block) ? block : new byte[0]);
        }

        /// <summary>
        /// 对象类型1、2为位对象:偏移字节(0)加从低位起排列的位;3、4为字对象:每字2字节,低字节在前
        /// </summary>
        static List<byte> BitWord(Frame f)
        {
            byte rw = f.Byte(), objType = f.Byte();
            int addr = f.Int(3), count = f.Int(2);
            bool[] bits;
            byte[] words;
            _bits.TryGetValue(objType, out bits);
            _words.TryGetValue(objType, out words);
            if (bits == null && words == null) return Err(2);
            if (addr + count > MemorySize) return Err(ErrAddressExceed);
            if (rw == 0x81 && bits != null)
            {
                int offset = f.Byte();
                byte[] packed = f.Rest();
                for (int i = 0; i < count; i++) bits[addr + i] = (packed[(offset + i) / 8] >> ((offset + i) % 8) & 1) != 0;
                return Ok();
            }
            if (rw == 0x81)
            {
                f.Bytes(count * 2).CopyTo(words, addr * 2);
                return Ok();
            }
            if (words != null) return Ok(words.Skip(addr * 2).Take(count * 2).ToArray());
            byte[] reply = new byte[1 + (count + 7) / 8];
            for (int i = 0; i < count; i++)
            {
                if (bits[addr + i]) reply[1 + i / 8] |= (byte)(1 << (i % 8));
            }
            return Ok(reply);
        }

        /// <summary>
        /// 数据流:0x01申请读,0x02申请写,0x11异步读到文件,0x12从文件异步写,0x13同步读,0x14同步写,0x21状态,0x80停止
        /// </summary>
        static List<byte> Stream(Frame f)
        {
            byte sub = f.Byte(), objType = f.Byte();
            long key = (long)objType << 24 | (long)f.Int(3);
            if (objType < 1 || objType > 4) return Err(2);
            byte[] data;
            _streams.TryGetValue(key, out data);
            if (sub == 0x02)
            {
                f.Int(4);
                f.Int(4);
                int total = f.Int(4);
                if (data == null || data.Length != total) _streams[key] = new byte[total];
                _streamOffsets[key] = 0;
                return Ok();
            }
            if (data == null) return Err(ErrStreamNotApplied);
            int offset;
            switch (sub)
            {
                case 0x01:
                    return Ok(BigEndian(data.Length));
                case 0x11:
                case 0x12:
                    offset = f.Int(4);
                    string path = Encoding.Default.GetString(f.Bytes(f.Byte()));
                    try
                    {
                        if (sub == 0x11)
                        {
                            File.WriteAllBytes(path, data.Skip(offset).ToArray());
                        }
                        else
                        {
                            byte[] file = File.ReadAllBytes(path);
                            Array.Copy(file, 0, data, offset, Math.Min(file.Length, data.Length - offset));
                        }
                    }
                    catch (Exception)
                    {
                        return Err(ErrFile);
                    }
                    _streamOffsets[key] = data.Length;
                    return Ok();
                case 0x13:
                    offset = f.Int(4);
                    int length = f.Int(4);
                    _streamOffsets[key] = Math.Min(data.Length, offset + length);
                    return Ok(data.Skip(offset).Take(length).ToArray());
                case 0x14:
                    offset = f.Int(4);
                    if (offset > data.Length) return Err(ErrAddressExceed);
                    f.Int(4);
                    byte[] chunk = f.Rest();
                    Array.Copy(chunk, 0, data, offset, Math.Min(chunk.Length, data.Length - offset));
                    _streamOffsets[key] = Math.Min(data.Length, offset + chunk.Length);
                    return Ok();
                case 0x21:
                case 0x80:
                    return Ok(BigEndian(_streamOffsets[key]));
                default:
                    return Err(ErrUnknownCommand);
            }
        }
    }
}
