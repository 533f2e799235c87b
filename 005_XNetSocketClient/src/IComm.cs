namespace XNetSocketClient
{
    /// <summary>
    /// 通讯接口
    /// </summary>
    public interface IComm
    {
        /// <summary>
        /// 接收超时(ms)
        /// </summary>
        int ReceiveTimeout { get; set; }

        bool IsConnect();

        void Close();

        void Send(byte[] buf, int offset, int count);

        /// <summary>
        /// 接收数据,超时或断开返回0
        /// </summary>
        int Recv(byte[] buf, int offset, int count);
    }
}
