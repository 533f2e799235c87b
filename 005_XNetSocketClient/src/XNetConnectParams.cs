/*
 * Holds the addressing data a gateway command needs to reach a device: comport, device type and an
 * optional fixed-length ID, with remote-login fields in a separate class whose presence makes
 * IsRemote true. NetAddr and DevAddr stay 0 until SetAddr, and SetCommAddr writes them with the
 * comport into a command's header through a BufWriter.
 */
using System.Text;

namespace XNetSocketClient
{
    /// <summary>
    /// 设备类型
    /// </summary>
    public enum DeviceType : byte
    {
        PLC = 1,
        MCU = 2
    }

    /// <summary>
    /// 远程连接参数,每项为定长字节数组
    /// </summary>
    public class XNetConnectRemoteParams
    {
        public byte[] DevID;
        public byte[] UserName;
        public byte[] UserPsw;
        public byte[] Psw;

        public XNetConnectRemoteParams(string devId, string userName, string userPsw, string psw)
        {
            // Widths are fixed: the ID is 10 bytes and the name and passwords are 20 each, ASCII,
            // truncated or zero-padded.
            this.DevID = XNetConnectParams.ToFixedBytes(devId, 10);
            this.UserName = XNetConnectParams.ToFixedBytes(userName, 20);
            this.UserPsw = XNetConnectParams.ToFixedBytes(userPsw, 20);
            this.Psw = XNetConnectParams.ToFixedBytes(psw, 20);
        }
    }

    /// <summary>
    /// 设备连接参数
    /// </summary>
    public class XNetConnectParams
    {
        /// <summary>
        /// 地址头标志
        /// </summary>
        public const byte ADDR_HEAD = 0xFE;

        public byte ComNum { get; set; }
        public byte Type { get; set; }
        public byte Serial { get; set; }
        public byte Model { get; set; }
        public ushort NetAddr { get; private set; }
        public ushort DevAddr { get; private set; }

        /// <summary>
        /// 设备ID(10字节),为null时按类型查找设备
        /// </summary>
        public byte[] DevID { get; private set; }

        public XNetConnectRemoteParams RemoteParams { get; private set; }

        public bool IsRemote { get { return this.RemoteParams != null; } }

        public XNetConnectParams(int comNum, DeviceType type, string devId, XNetConnectRemoteParams remoteParams)
        {
            this.ComNum = (byte)comNum;
            this.Type = (byte)type;
            // A null ID stays null instead of being padded, the case the DevID comment describes
            // as finding the device by type.
            this.DevID = devId == null ? null : ToFixedBytes(devId, 10);
            this.RemoteParams = remoteParams;
        }

        internal static byte[] ToFixedBytes(string str, int length)
        {
            byte[] buf = new byte[length];
            // Only the first length characters are encoded, e.g. "AB" into 10 bytes gives 41 42
            // followed by eight zeros. Non-ASCII characters become '?', and a null str throws.
            Encoding.ASCII.GetBytes(str, 0, System.Math.Min(str.Length, length), buf, 0);
            return buf;
        }

        public void SetAddr(ushort netAddr, ushort devAddr)
        {
            this.NetAddr = netAddr;
            this.DevAddr = devAddr;
        }

        /// <summary>
        /// mcu设备不需要配置串口
        /// </summary>
        public bool NeedConfigCom()
        {
            return this.Type != (byte)DeviceType.MCU;
        }

        /// <summary>
        /// 写地址头:标志,串口号,网络地址,设备地址,然后是命令码
        /// </summary>
        public void SetCommAddr(BufWriter bw, byte cmdCode)
        {
            // The header is 7 bytes, FE, comport, NetAddr in 2 bytes, DevAddr in 2 bytes, then the
            // command code, with the addresses in the writer's current byte order; byte properties
            // pick the one-byte Write overload and ushort ones the two-byte overload.
            bw.Write(ADDR_HEAD);
            bw.Write(this.ComNum);
            bw.Write(this.NetAddr);
            bw.Write(this.DevAddr);
            bw.Write(cmdCode);
        }
    }
}
