using System;

namespace DLTestSever
{
    /// <summary>
    /// Every method returns null on success and an error description otherwise, so callers test for
    /// null rather than for an empty string.
    /// </summary>
    public interface IDownloadSever
    {

        /// <summary>
        /// 打开工程
        /// </summary>
        /// <param name="filePath">工程绝对路径</param>
        /// <returns>错误描述，若为null则成功</returns>
        string OpenPrj(string filePath);


        /// <summary>
        ///  下载工程
        /// </summary>
        /// <param name="IsSerectDL">标识是否加密下载</param>
        /// <param name="IsModbusDL">标识是否为Modbus下载</param>
        /// <param name="IsOnlineDL">标识是否为在线下载</param>
        /// <param name="DLUserData">标识是否下载自定义数据</param>
        /// <returns>String为null表示下载成功；非null String为错误描述</returns>
        string DownloadPrj(bool IsSerectDL, bool IsModbusDL, bool IsOnlineDL, bool DLUserData);

        /// <summary>
        ///  设置下到PLC中的时间
        /// </summary>

        string WriteClock();


        /// <summary>
        ///  本地使用CH340串口完成下载后，可用此可命令释放串口
        /// </summary>
        string ReleaseSerialPort();

        /// <summary>
        ///  PLC上电初始化（此时PLC执行工程程序）
        /// </summary>
        string PLCInit();


        /// <summary>
        ///  PLC运行
        /// </summary>
        string RunPLC();

        /// <summary>
        /// PLC停止
        /// </summary>
        string StopPLC();

        /// <summary>
        ///  下载自定义数据块
        /// </summary>
        string DownLoadUserData(int DataIndex);


        /// <summary>
        /// 写入16bit有符号
        /// </summary>
        string WriteReg(int FstRegAddr, Int16 Val);

        /// <summary>
        /// 写入16bit无符号
        /// </summary>
        string WriteReg(int FstRegAddr, UInt16 Val);

        /// <summary>
        /// 读取16bit有符号
        /// </summary>
        string ReadReg(int FstRegAddr, out Int16 Val);


        /// <summary>
        /// 读取16bit无符号
        /// </summary>
        string ReadReg(int FstRegAddr, out UInt16 Val);

        /// <summary>
        ///  写COIL
        /// </summary>
        string WriteCoil(int FstCoilAddr, bool Val);

        /// <summary>
        ///  读COIL
        /// </summary>
        string ReadCoil(int FstCoilAddr, out bool Val);


        /// <summary>
        /// 以太网主机首先调用此函数开启监听
        /// </summary>
        string Eth_Scan();

        /// <summary>
        /// 以太网确认开启下载
        /// </summary>
        string Eth_Download();


        /// <summary>
        /// 以太网连接激活（下载过程进行中的活动信号）
        /// </summary>
        string Eth_Active();
    }
}
