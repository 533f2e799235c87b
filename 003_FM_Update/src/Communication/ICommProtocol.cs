namespace FM_Update.Communication
{
    /// <summary>
    /// 通讯方式
    /// </summary>
    enum E_CommMode
    {
        SerialPort
    }

    /// <summary>
    /// 通讯协议接口
    /// </summary>
    interface ICommProtocol
    {
        bool Connect();

        bool WriteByte(byte data);

        bool Write(byte[] buffer, int length);

        /// <summary>
        /// 读一个字节，超时返回false
        /// </summary>
        bool ReadByte(out byte data);

        /// <summary>
        /// 读length个字节，返回超时前实际读到的字节数
        /// </summary>
        int Read(byte[] buffer, int length);
    }
}
