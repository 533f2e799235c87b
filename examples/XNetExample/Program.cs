/*
 * Console check of the XNet client: with the gateway address and port as its two arguments it
 * finds a PLC, writes four words and nine bits, reads both back and prints them, then disconnects.
 * It returns 1 when no device is found, and a missing or non-numeric argument throws.
 */
using System;
using XNetSocketClient;

namespace XNetExample
{
    /// <summary>
    /// XNetExample 网关地址 端口:查找设备,写入并读回字和位
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            string errmsg;
            XNet device = XNet.FindLocalDevice(args[0], int.Parse(args[1]), DeviceType.PLC, out errmsg);
            if (device == null)
            {
                Console.WriteLine("find device failed: " + errmsg);
                return 1;
            }
            Console.WriteLine("found device type {0} serial {1} model {2} on comport {3}",
                device.ConnectParams.Type, device.ConnectParams.Serial, device.ConnectParams.Model, device.ComNum);

            // The -300 shows whether a negative word survives the round trip.
            short[] words = { 100, 200, -300, 400 };
            device.WriteWords(3, 10, words);
            short[] readWords = new short[words.Length];
            device.ReadWords(3, 10, readWords);
            Console.WriteLine("words: " + string.Join(" ", readWords));

            short[] bits = { 1, 0, 1, 1, 0, 0, 1, 0, 1 };
            device.WriteBits(1, 5, bits);
            short[] readBits = new short[bits.Length];
            device.ReadBits(1, 5, readBits);
            Console.WriteLine("bits: " + string.Join(" ", readBits));

            device.Disconnect();
            return 0;
        }
    }
}
