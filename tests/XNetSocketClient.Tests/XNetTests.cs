/*
 * Tests the XNet client against an XNetGateway process and against small TcpListener servers that
 * drop the connection or cut a reply short. GatewayFixture picks a free loopback port, starts the
 * gateway with dotnet on it, and waits for the gateway's first output line; XNetTests receives
 * that port through IClassFixture, so one gateway serves the whole class. A device is made either
 * by XNet.FindLocalDevice or by connecting a CommTcp first and then calling Connect_Find_Device.
 * The tests write values and read them back, and also check error messages and timeouts. Dispose
 * kills the process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace XNetSocketClient.Tests
{
    /// <summary>
    /// Starts the XNetGateway stand-in on a free loopback port.
    /// </summary>
    public class GatewayFixture : IDisposable
    {
        /// <summary>
        /// FreePort runs in the field initialiser, so the port is known before the constructor
        /// starts the gateway with it.
        /// </summary>
        public readonly int Port = FreePort();
        readonly Process _gateway;

        public GatewayFixture()
        {
            _gateway = Process.Start(new ProcessStartInfo("dotnet", $"{Path.Combine(AppContext.BaseDirectory, "XNetGateway.dll")} {Port}") { RedirectStandardOutput = true });
            // Waits for the gateway to write one line, so tests do not begin until it has started.
            _gateway.StandardOutput.ReadLine();
        }

        public static int FreePort()
        {
            // Port 0 lets the OS pick an unused port; the listener is stopped right after its port
            // is read.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            _gateway.Kill();
        }
    }

    public class XNetTests : IClassFixture<GatewayFixture>
    {
        readonly int _port;

        public XNetTests(GatewayFixture gateway)
        {
            _port = gateway.Port;
        }

        /// <summary>
        /// Finds a PLC through the gateway; if none is found, the assertion fails with errmsg as
        /// its text.
        /// </summary>
        XNet Find()
        {
            string errmsg;
            XNet device = XNet.FindLocalDevice("127.0.0.1", _port, DeviceType.PLC, out errmsg);
            Assert.True(device != null, errmsg);
            return device;
        }

        /// <summary>
        /// The TCP connection is opened first and handed to XNet; Connect_Find_Device then selects
        /// the device that matches connectParams and throws if there is none.
        /// </summary>
        XNet Connect(XNetConnectParams connectParams)
        {
            CommTcp tcp = new CommTcp("127.0.0.1", _port);
            tcp.Connect();
            XNet device = new XNet(connectParams, tcp);
            device.Connect_Find_Device();
            return device;
        }

        [Fact]
        public void FindDevice_ByTypeByIdAndRemote()
        {
            XNet device = Find();
            // The four identifying values are compared as one array, so a mismatch shows all of
            // them at once.
            Assert.Equal(new byte[] { 1, 3, 5, 1 }, new[] { device.ConnectParams.Type, device.ConnectParams.Serial, device.ConnectParams.Model, device.ComNum });
            Assert.True(device.IsComportOpening);
            device.Disconnect();

            // Connecting without an ID still finds the device, whose model matches the one Find
            // returned.
            Assert.Equal(5, Connect(new XNetConnectParams(2, DeviceType.PLC, null, null)).ConnectParams.Model);
            Assert.Equal(3, Connect(new XNetConnectParams(0, DeviceType.PLC, "XNET000001", null)).ConnectParams.Serial);
            XNetConnectRemoteParams remote = new XNetConnectRemoteParams("XNET000001", "user", "userpsw", "psw");
            Assert.Equal(1, Connect(new XNetConnectParams(0, DeviceType.PLC, "XNET000001", remote)).ComNum);

            // An unknown ID makes Connect_Find_Device throw with a device-not-found message.
            Exception e = Assert.ThrowsAny<Exception>(() => Connect(new XNetConnectParams(0, DeviceType.PLC, "OTHER", null)));
            Assert.Equal("Common_find_device: device not found", e.Message);
        }

        [Fact]
        public void FindLocalDevice_NothingListeningOrDropped_ReturnsNullWithMessage()
        {
            string errmsg;
            // Nothing listens on a fresh free port, so the lookup returns null with a message
            // instead of throwing.
            Assert.Null(XNet.FindLocalDevice("127.0.0.1", GatewayFixture.FreePort(), DeviceType.PLC, out errmsg));
            Assert.NotEmpty(errmsg);

            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                TcpClient client = listener.AcceptTcpClient();
                client.GetStream().Read(new byte[64], 0, 64);
                // Zero-linger close makes TCP reset the connection instead of closing it normally,
                // after the request was read.
                client.LingerState = new LingerOption(true, 0);
                client.Close();
            }).Start();
            Assert.Null(XNet.FindLocalDevice("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, DeviceType.PLC, out errmsg));
            Assert.NotEmpty(errmsg);
            listener.Stop();
        }

        [Fact]
        public void Comport_OpenCloseAndDisconnect()
        {
            XNet device = Find();
            int exchanges = 0;
            // The stub is called once per request and reply, so it counts the exchanges.
            device.RegisterCommStub((send, recv) => exchanges++);
            device.CloseComport(1);
            Assert.False(device.IsComportOpening);
            device.OpenComport(2);
            Assert.True(device.IsComportOpening);
            Assert.Equal(2, device.ComNum);
            // Closing com 1 and opening com 2 take one exchange each.
            Assert.Equal(2, exchanges);

            // With the type set to MCU, closing and opening no longer reach the stub.
            device.ConnectParams.Type = (byte)DeviceType.MCU;
            device.CloseComport(2);
            device.OpenComport(3);
            Assert.Equal(2, exchanges);

            Assert.True(device.IsConnect());
            device.Disconnect();
            Assert.False(device.IsConnect());
        }

        [Fact]
        public void WordsAndBits_WriteThenReadBack()
        {
            XNet device = Find();
            // 4500 words from -9000 to 22493 in steps of 7, written at address 100 and read back
            // element for element.
            short[] words = Enumerable.Range(0, 4500).Select(i => (short)(i * 7 - 9000)).ToArray();
            device.WriteWords(3, 100, words);
            short[] readWords = new short[words.Length];
            device.ReadWords(3, 100, readWords);
            Assert.Equal(words, readWords);

            // 37 bits starting at address 3, with every third one set.
            short[] bits = Enumerable.Range(0, 37).Select(i => (short)(i % 3 == 0 ? 1 : 0)).ToArray();
            device.WriteBits(1, 3, bits);
            short[] readBits = new short[bits.Length];
            device.ReadBits(1, 3, readBits);
            Assert.Equal(bits, readBits);

            byte[] wordBytes = Enumerable.Range(0, 5000).Select(i => (byte)(i * 13)).ToArray();
            // The last argument is a count: with false it counts words, so 5000 bytes give 2500.
            device.WriteBitWord(false, 4, 7, wordBytes, wordBytes.Length / 2);
            byte[] readBytes;
            device.ReadBitWord(false, 4, 7, out readBytes, wordBytes.Length / 2);
            Assert.Equal(wordBytes, readBytes);

            byte[] packed = Enumerable.Range(0, 5000).Select(i => (byte)(i * 29 + 1)).ToArray();
            // With true the count is in bits: 40000 bits fill the 5000 packed bytes.
            device.WriteBitWord(true, 2, 0, packed, 40000);
            device.ReadBitWord(true, 2, 0, out readBytes, 40000);
            Assert.Equal(packed, readBytes);
        }

        [Fact]
        public void Configs_WriteThenReadBack()
        {
            XNet device = Find();
            // Each config block is written and then read back into a buffer of the same length.
            byte[] network = { 192, 0, 2, 7, 255, 255, 255, 0 }, dev = { 1, 2, 3 }, slp = { 9, 8, 7, 6 };
            device.ConfigNetwork_Write(1, network);
            device.ConfigDevice_Write(dev);
            device.ConfigSLP_Write(slp);
            byte[] readNetwork = new byte[8], readDev = new byte[3], readSlp = new byte[4];
            device.ConfigNetwork_Read(1, readNetwork);
            device.ConfigDevice_Read(readDev);
            device.ConfigSLP_Read(readSlp);
            Assert.Equal(network, readNetwork);
            Assert.Equal(dev, readDev);
            Assert.Equal(slp, readSlp);
        }

        [Fact]
        public void Streams_SyncAndAsync()
        {
            XNet device = Find();
            byte[] data = Enumerable.Range(0, 3000).Select(i => (byte)(i * 5)).ToArray();
            // A 3000-byte write is announced before its data is sent at offset 0.
            device.Cmd_Stream_Apply_Write(2, 9, data.Length, 0, data.Length);
            device.Cmd_Stream_Begin_Write_sync(2, 9, 0, new ArraySlice<byte>(data, 0, data.Length));
            int length, offset;
            device.Cmd_Stream_Apply_Read(2, 9, out length);
            Assert.Equal(data.Length, length);
            byte[] read = new byte[1000];
            // Reading 1000 bytes at offset 2000 returns the count and the last thousand bytes.
            Assert.Equal(1000, device.Cmd_Stream_Begin_Read_sync(2, 9, 2000, new ArraySlice<byte>(read, 0, 1000)));
            Assert.Equal(data.Skip(2000), read);

            string file = Path.GetTempFileName();
            device.Cmd_Stream_Begin_Read_async(2, 9, 0, file);
            // The status offset equals the stream length once the async read has filled the file.
            device.Cmd_Stream_ReadWrite_Status(2, 9, out offset);
            Assert.Equal(data.Length, offset);
            Assert.Equal(data, File.ReadAllBytes(file));

            File.WriteAllBytes(file, data.Reverse().ToArray());
            device.Cmd_Stream_Begin_Write_async(2, 9, 0, file);
            // Stop reports how far the async write from the reversed file got: all 3000 bytes.
            device.Cmd_Stream_Stop(2, 9, out offset);
            Assert.Equal(data.Length, offset);
            device.Cmd_Stream_Begin_Read_sync(2, 9, 0, new ArraySlice<byte>(read, 0, 1000));
            Assert.Equal(data.Reverse().Take(1000), read);
        }

        [Fact]
        public void GatewayErrors_AndCutReplies()
        {
            XNet device = Find();
            // The gateway rejects object type 9 and address 65535, and its error text becomes the
            // exception message.
            Exception e = Assert.ThrowsAny<Exception>(() => device.ReadWords(9, 0, new short[1]));
            Assert.Equal("Common_BitWord: invalid object type", e.Message);
            e = Assert.ThrowsAny<Exception>(() => device.WriteWords(3, 65535, new short[2]));
            Assert.Equal("Common_BitWord: object address exceed", e.Message);

            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    client.GetStream().Read(new byte[64], 0, 64);
                    // The server replies with only four bytes and holds the connection open for
                    // five seconds, so the client keeps waiting until its 500 ms receive timeout
                    // raises TimeoutException.
                    client.GetStream().Write(new byte[] { 0, 9, 0, 1 }, 0, 4);
                    Thread.Sleep(5000);
                }
            }).Start();
            CommTcp tcp = new CommTcp("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            tcp.Connect();
            tcp.ReceiveTimeout = 500;
            Assert.Throws<TimeoutException>(() => new XNet(new XNetConnectParams(0, DeviceType.PLC, null, null), tcp).Connect_Find_Device());
            listener.Stop();
        }

        [Fact]
        public void CommStubAndLogEvent_SeeEachExchange()
        {
            XNet device = Find();
            List<byte[]> sent = new List<byte[]>(), received = new List<byte[]>();
            List<bool> logged = new List<bool>();
            // The stub records the bytes of every request and reply.
            device.RegisterCommStub((send, recv) => { sent.Add(send); received.Add(recv); });
            // LogEvent is static and shared, so it is reset in finally even if a call throws.
            XNet.LogEvent = (ok, bw, br) => logged.Add(ok);
            try
            {
                device.WriteWords(3, 0, new short[] { 0x1234 });
                device.ReadWords(3, 0, new short[1]);
            }
            finally
            {
                XNet.LogEvent = null;
            }
            Assert.Equal(new[] { true, true }, logged);
            // The written value 0x1234 ends the request low byte first, as 0x34, 0x12.
            Assert.Equal(new byte[] { 0, 16, 0xFE, 1, 0, 1, 0, 2, 0x02, 0x81, 3, 0, 0, 0, 0, 1, 0x34, 0x12 }, sent[0]);
            // The read reply ends with the same two bytes.
            Assert.Equal(new byte[] { 0, 3, 0, 0x34, 0x12 }, received[1]);
        }
    }
}
