namespace DLTestSever.ProtocolLayer
{
    /// <summary>
    /// 结果枚举
    /// </summary>
    public enum ResultCodeEnum
    {
        /// <summary>
        /// Success must stay 0 because it is the enum default, so an unset result reads as success.
        /// </summary>
        Success = 0,
        Error,
        UnknownCMD,
        IsBusy
    }

    /// <summary>
    /// 命令类型枚举
    /// </summary>
    public enum CMDType
    {
        /// <summary>
        /// Members are numbered implicitly from Result = 0, so inserting or reordering entries
        /// shifts every later command value.
        /// </summary>
        Result = 0, //CMD的返回值

        OpenProject,        //打开工程
        DownloadProject,    //下载工程
        WriteClock,         //设置PLC时钟

        ReleaseSerialPort,  

        PLCInit,            //PLC初始化

        WriteReg_short,     //PLC写寄存器( short  )
        WriteReg_ushort,    //PLC写寄存器( ushort )
        ReadReg_short,       //PLC读寄存器( short  )
        ReadReg_ushort,     //PLC读寄存器( ushort )


        WriteCoil,       //PLC写线圈
        ReadCoil,        //PLC读线圈

        RunPLC,          //PLC运行
        StopPLC,         //PLC停止

        DownloadUserData,    //下载自定义数据块

        Eth_Scan,           //以太网扫描下载模块
        Eth_Download,      //以太网 确认开启下载
        Eth_Active,         //以太网 连接激活（下载过程进行中的活动信号）

        /// <summary>
        /// Max stays last so it equals the number of real command values and can serve as an upper
        /// bound when validating a received command.
        /// </summary>
        Max
    }


    /// <summary>
    /// CMD执行结果
    /// </summary>
    public struct ImplementResult
    {
        /// <summary>
        ///  CMD执行结果类型。
        /// </summary>
        public string ResultType;

        /// <summary>
        ///  结果描述
        /// </summary>
        public string ErrDescription;

        /// <summary>
        /// Only meaningful for read commands; it holds the address that was read.
        /// </summary>
        public int ReadResultAddr;

        /// <summary>
        /// An int so that both short and ushort register values, and a coil as 0 or 1, fit without
        /// loss.
        /// </summary>
        public int ReadResultValue;
    }



    /// <summary>
    /// 下载参数
    /// </summary>
    public struct DLParams
    {
        /// <summary>
        /// 工程绝对路径
        /// </summary>
        public string ProjectPath;

        /// <summary>
        /// 是否加密下载
        /// </summary>
        public bool IsSerectDL;
        /// <summary>
        /// These flags mirror the DownloadPrj parameters in the same order.
        /// </summary>
        public bool IsModbusDL;
        public bool IsOnlineDL;
        public bool DLUserData;

        /// <summary>
        /// Used by register and coil writes; WriteValue is narrowed to short or ushort depending on
        /// the command.
        /// </summary>
        public int WriteAddr;
        public int WriteValue;

    }

}
