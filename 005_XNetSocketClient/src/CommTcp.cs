/*
 * Implements IComm over a TcpClient to the given address and port; Connect must come before Send
 * or Recv, which use the client's network stream. Reads time out after 3000 ms unless
 * ReceiveTimeout is changed, and a timed-out read raises IOException, which Recv turns into 0.
 */
using System.IO;
using System.Net.Sockets;

namespace XNetSocketClient
{
    /// <summary>
    /// 与网关的Tcp连接
    /// </summary>
    public class CommTcp : IComm
    {
        private string _ip;
        private int _port;
        private TcpClient _client = new TcpClient();

        public CommTcp(string ip, int port)
        {
            this._ip = ip;
            this._port = port;
            this._client.ReceiveTimeout = 3000;
        }

        public int ReceiveTimeout
        {
            get { return this._client.ReceiveTimeout; }
            set { this._client.ReceiveTimeout = value; }
        }

        public void Connect()
        {
            this._client.Connect(this._ip, this._port);
        }

        public bool IsConnect()
        {
            return this._client.Connected;
        }

        public void Close()
        {
            this._client.Close();
        }

        public void Send(byte[] buf, int offset, int count)
        {
            this._client.GetStream().Write(buf, offset, count);
        }

        public int Recv(byte[] buf, int offset, int count)
        {
            try
            {
                // Read also returns 0 when the peer closes the connection, so callers see a
                // timeout and a close the same way.
                return this._client.GetStream().Read(buf, offset, count);
            }
            catch (IOException)
            {
                return 0;
            }
        }
    }
}
