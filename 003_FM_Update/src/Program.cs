/*
 * Runs one servo firmware update from the command line. It loads the file, opens the port at
 * 115200 baud, shakes hands, checks the drive model and downloads. Each step runs only while the
 * previous one succeeded, and the exit code is 2 for wrong arguments, 0 for success and 1
 * otherwise.
 */
using System;
using System.IO;
using FM_Update.Common;
using FM_Update.Communication;
using FM_Update.UpdateProgress.ServoUpdate;

namespace FM_Update
{
    class Program
    {
        /// <summary>
        /// FM_Update 串口 固件文件
        /// </summary>
        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("用法: FM_Update <串口> <固件文件>");
                return 2;
            }
            if (!File.Exists(args[1]))
            {
                Console.WriteLine("固件文件不存在 " + args[1]);
                return 1;
            }
            CommProtocol_DoNetSerialPort protocol = new CommProtocol_DoNetSerialPort(args[0], 115200);
            ServoUpdateProgress progress = new ServoUpdateProgress();
            int max = 0, value = 0;
            progress.InitLogFuc(Console.WriteLine, m => max = m,
                v => { value = Math.Min(max, value + v); Console.WriteLine("{0}%", max == 0 ? 100 : value * 100L / max); });
            string detail;
            UpdateErr result = progress.LoadDataFile(args[1]);
            if (result == UpdateErr.Success && !progress.SetProtocol(protocol, E_CommMode.SerialPort))
            {
                Console.WriteLine("无法打开串口 " + args[0]);
                return 1;
            }
            if (result == UpdateErr.Success) result = progress.ShakeHands();
            if (result == UpdateErr.Success) result = progress.CheckModelVersionInfo(out detail);
            if (result == UpdateErr.Success) result = progress.DownloadData();
            Console.WriteLine(result);
            return result == UpdateErr.Success ? 0 : 1;
        }
    }
}
