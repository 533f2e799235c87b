/*
 * Writes log text to the console, either as a plain string or as a byte array in hex.
 */
using System;

namespace FM_Update.Common
{
    /// <summary>
    /// 界面日志（控制台输出）
    /// </summary>
    class Log
    {
        internal static void WriteUILog(string str)
        {
            Console.WriteLine(str);
        }

        /// <summary>
        /// 以十六进制输出数据
        /// </summary>
        internal static void WriteUILog(byte[] buffer)
        {
            // BitConverter gives "0A-FF", and replacing the dashes prints "0A FF".
            Console.WriteLine(BitConverter.ToString(buffer).Replace('-', ' '));
        }
    }
}
