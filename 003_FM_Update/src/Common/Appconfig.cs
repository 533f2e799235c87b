/*
 * Holds three integer settings in static properties. They are given defaults and then overridden
 * from Appconfig.ini beside the executable when the class is first used. Without that file, the
 * defaults stay.
 */
using System;
using System.IO;

namespace FM_Update.Common
{
    /// <summary>
    /// 程序设置，从程序目录下的Appconfig.ini（键=值）读取
    /// </summary>
    class Appconfig
    {
        /// <summary>
        /// 伺服CPU（轴）个数
        /// </summary>
        internal static int ServoCPUCount { get; set; }

        /// <summary>
        /// 日志模式，1 = 输出协议数据
        /// </summary>
        internal static int LogMode { get; set; }

        /// <summary>
        /// 等待擦除、写入应答的最长时间（毫秒）
        /// </summary>
        internal static int AckTimeOut { get; set; }

        static Appconfig()
        {
            ServoCPUCount = 1;
            LogMode = 0;
            AckTimeOut = 30000;
            string file = Path.Combine(AppContext.BaseDirectory, "Appconfig.ini");
            if (!File.Exists(file)) return;
            foreach (string line in File.ReadAllLines(file))
            {
                string[] pair = line.Split('=');
                int value;
                // Only a line that splits into exactly two parts on '=' and has an integer value
                // counts. A line like "LogMode=1=2", a blank line or a non-number is skipped. An
                // unknown key is ignored, and a later line for the same key overrides an earlier
                // one.
                if (pair.Length != 2 || !int.TryParse(pair[1].Trim(), out value)) continue;
                if (pair[0].Trim() == "ServoCPUCount") ServoCPUCount = value;
                else if (pair[0].Trim() == "LogMode") LogMode = value;
                else if (pair[0].Trim() == "AckTimeOut") AckTimeOut = value;
            }
        }
    }
}
