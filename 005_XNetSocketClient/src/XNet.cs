/*
 * Drives one TCP-connected gateway device through a length-prefixed request/reply protocol. Each
 * command takes the lock, starts a frame in the shared send buffer with StartWrite and appends its
 * fields. Send_Recv then writes the length prefix, sends through IComm, receives the reply into
 * the shared receive buffer and checks its error byte, and the command parses what follows.
 * Finding a device, after an optional remote connect and port configuration, fills ConnectParams
 * with the type, addresses and port number used by later commands. Large bit and word transfers
 * are split into several requests, and the static LogEvent and the optional comm stub see the
 * exchanges.
 */
using System;
using System.Text;
using System.Threading;

namespace XNetSocketClient
{
    /// <summary>
    /// Tcp网络设备类
    /// <remarks>
    /// 一个Tcp网络设备可以连接多个串口对象
    /// </remarks>
    /// </summary>
    public class XNet
    {
        /// <summary>
        /// Upper bound on words per request. WriteWords, ReadWords and WriteWord split larger
        /// arrays into requests of at most this many words.
        /// </summary>
        private const int WORD_COUNT = 2000;/// 每次字数

        public IComm Comm{ get { return this._comm; } }

        /// <summary>
        /// Both buffers are allocated once and wrapped by _bw and _br in the constructor, so every
        /// request and every reply reuses them and their size bounds a frame.
        /// </summary>
        private byte[] _sendBuf = new byte[1024 * 200];             /// 最大发送包长
        private byte[] _recvBuf = new byte[1024 * 200];              /// 最大接收包长

        /// <summary>
        /// Guards _bw, _br, _curXNetErr and _commStub; every command builds, sends and parses under
        /// it, so two threads cannot interleave the bytes of one exchange.
        /// </summary>
        private object _lock = new object();

        private IComm _comm;
        private BufWriter _bw;
        private BufReader _br;

        /// <summary>
        /// Error context of the request being built; StartWrite sets it and CheckResult hands it to
        /// XNetErr.Check with a nonzero reply code.
        /// </summary>
        private XNetErr _curXNetErr;
        private XNetConnectParams _connectParams;

        //如果为null,表示该Tcp没有与任何端口对象连接
        public XNetConnectParams ConnectParams { get { return this._connectParams; } }
        /// <summary>
        /// Reads and writes ConnectParams.ComNum directly; the port configuration and find commands
        /// update it from their results.
        /// </summary>
        public byte ComNum
        {
            get
            {
                return this.ConnectParams.ComNum;
            }
            set
            {
                this.ConnectParams.ComNum = value;
            }
        }
        /// <summary>
        /// 串口是否已经配置
        /// </summary>
        private bool _isComportOpening;
        /// <summary>
        /// Set after a port configuration succeeds or when a find reply reports a port above 0;
        /// cleared while a configuration exchange is in flight and after a port is deleted.
        /// </summary>
        public bool IsComportOpening { get { return this._isComportOpening; } }


        /// <summary>
        /// 装配通讯代理
        /// </summary>
        /// <param name="commStub">发送与接受的数据</param>
        public void RegisterCommStub(Action<byte[], byte[]> commStub)
        {
            // Taken under the exchange lock, so the stub cannot change in the middle of an
            // exchange.
            lock (this._lock)
            {
                this._commStub = commStub;
            }
        }

        /// <summary>
        /// 通讯代理
        /// </summary>
        private Action<byte[], byte[]> _commStub;

        /// <summary>
        /// 通讯日志
        /// </summary>
        public static Action<bool, BufWriter, BufReader> LogEvent;

        /// <summary>
        /// 构造函数
        /// </summary>
        public XNet(XNetConnectParams connectParams, IComm comm)
        {
            this._connectParams = connectParams;
            this._comm = comm;

            /// 创建收发缓存区
            this._bw = new BufWriter(this._sendBuf);
            // Writer and reader wrap the fixed buffers once; each request resets them instead of
            // allocating.
            this._br = new BufReader(this._recvBuf);
        }

        /// <summary>
        /// 检测结果
        /// </summary>
        /// <param name="errCode"></param>
        private void CheckResult(byte errCode)
        {
            // Zero means success; any other code logs the failed exchange before XNetErr.Check
            // interprets it against the current request's error context.
            if (errCode == 0) return;

            /// 扔到log渲染去
            if (LogEvent != null)
                LogEvent(false, this._bw, this._br);

            XNetErr.Check(this._curXNetErr, errCode);
        }

        private void Recv()
        {
            //初始化读取buf的起始地址
            this._br.Reset();

            // Reset rewinds the reader so each reply is parsed from its start; the first two bytes
            // give the length of the rest of the reply.
            bool bSuss = this._br.Recv(_comm, 2);//由于底层socket返回数据，不等于2字节，就代表接收失败
            if (!bSuss)
            {
                if (LogEvent != null)
                    LogEvent(false, this._bw, this._br);
                // Both failure paths log the partial exchange and throw TimeoutException, so
                // callers see a timeout whether the header or the body came up short.
                throw new System.TimeoutException("失败！");
            }
            // Example: a length of 5 means five more bytes follow; the first is the error code
            // checked below and the other four are left for the calling command to read.
            ushort len = this._br.ReadUInt16();
            // A zero length carries no error byte and is logged as a success.
            if (len > 0)
            {
                bSuss = this._br.Recv(_comm, len);

                if (!bSuss)
                {
                    if (LogEvent != null)
                        LogEvent(false, this._bw, this._br);
                    throw new System.TimeoutException("失败！");
                }
                // Reading the error byte here leaves the reader at the start of the
                // command-specific reply data.
                this.CheckResult(this._br.ReadByte());
            }

            /// 扔到log渲染去
            if (LogEvent != null)
                LogEvent(true, this._bw, this._br);
        }
        private void Send()
        {
            // StopWrite must run first so the two reserved bytes hold the final body length before
            // the frame goes out.
            this.StopWrite();
            this._bw.Send(this._comm);
        }
        private void CommStub()
        {
            // Copies exactly Size bytes of each shared buffer into fresh arrays, so the stub gets
            // this exchange's frames and can keep them after the buffers are reused.
            byte[] sendBuf = new byte[this._bw.Size];
            byte[] recvBuf = new byte[this._br.Size];
            Buffer.BlockCopy(this._bw.buf, 0, sendBuf, 0, this._bw.Size);
            Buffer.BlockCopy(this._br.buf, 0, recvBuf, 0, this._br.Size);
            this._commStub(sendBuf, recvBuf);
        }
        private void Send_Recv()
        {
            this.Send();
            this.Recv();
            // The stub runs only after Recv returns, so exchanges in which Recv throws never reach
            // it.
            if (this._commStub != null)
                this.CommStub();
        }

        private void Send_Recv(int recvTimeOut)
        {
            this.Send();
            this.Recv(recvTimeOut);
            if (this._commStub != null)
                this.CommStub();
        }

        private void Recv(int recvTimeOut)
        {
            // The given timeout applies to this reply only; the finally block restores the
            // previous value even when Recv throws, so later commands keep the old setting.
            int originalTimeout = this._comm.ReceiveTimeout;//保存之前的默认超时时间 
            this._comm.ReceiveTimeout = recvTimeOut;
            try
            {
                this.Recv();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                this._comm.ReceiveTimeout = originalTimeout;
            }
        }

        //开始查找设备
        public static XNet FindLocalDevice(string ip, int port, DeviceType devType, out string errmsg)
        {
            errmsg = "";
            XNet device = null;
            bool hadFindThisDev = false;
            try
            {
                /// 打开ng网关
                CommTcp tcp = new CommTcp(ip, port);
                // Any exception from here on is caught below and turned into errmsg.
                tcp.Connect();

                int comNum = 0;
                string dev = null;
                // ComNum 0 skips Cmd_ConfigComport and selects the 20000 timeout in
                // GetFindDeviceTimeout for the search.
                device = new XNet(new XNetConnectParams(comNum, devType, dev, null), tcp);//创建一个设备
                device.Connect_Find_Device();//由设备发起socket查找

                //至此查找已结束
                hadFindThisDev = true;
            }
            catch (Exception ex)
            {
                // A failure in connecting or in the find exchange is reported only through errmsg
                // and leads to the cleanup below instead of propagating.
                errmsg = ex.Message;
            }

            if (hadFindThisDev) return device;

            /// 销毁ng网关
            try
            {
                // device is still null if the failure came before it was built; otherwise
                // Disconnect sends the delete-socket command and closes the connection in its
                // finally block.
                if (device != null) device.Disconnect();
            }
            catch (Exception)
            {
                // The delete command can't be sent once the gateway has dropped the connection;
                // errmsg keeps the reason the search failed.
            }
            return null;
        }
        public void Connect_Find_Device()
        {
            // With remote parameters, the remote-connect command goes out before the find command.
            if (this.ConnectParams.IsRemote)
            {
                this.Connect_RemoteDevice();
            }

            // With a device id set, the search is by id (command 7); otherwise it is by type,
            // serial and model (command 0).
            if (this.ConnectParams.DevID == null)
                this.FindDevice();
            else
                this.FindDeviceByDevID();
        }

        /// <summary>
        /// 设置网络地址参数,远程连接时无效
        /// </summary>
        /// <param name="netAddr"></param>
        /// <param name="devAddr"></param>
        public void SetAddr(ushort netAddr, ushort devAddr)
        {
            this.ConnectParams.SetAddr(netAddr, devAddr);
        }

        public void Connect_RemoteDevice()
        {
            // Works only when ConnectParams carries remote parameters; local mode gets a plain
            // Exception.
            if (!this.ConnectParams.IsRemote) throw new Exception("unsupport on local connect mode");

            XNetConnectRemoteParams remoteParams = this.ConnectParams.RemoteParams;

            /// 连接远程设备
            this.Cmd_Connect_Remote_Device(remoteParams.DevID, remoteParams.UserName, remoteParams.UserPsw, remoteParams.Psw);
        }
        private void FindDeviceByDevID()
        {
            // Port numbers above 0 are configured before the find request; port 0 goes straight to
            // the find.
            if (this.ConnectParams.ComNum > 0) this.Cmd_ConfigComport(this.ConnectParams.ComNum); //<mcu设备不需要配置串口>
            this.Cmd_FindDeviceByDevID(this.ConnectParams.ComNum, this.ConnectParams.DevID);
        }

        private void FindDevice()
        {
            if (this.ConnectParams.ComNum > 0) this.Cmd_ConfigComport(this.ConnectParams.ComNum); //<mcu设备不需要配置串口>
            this.Cmd_FindDevice(this.ConnectParams.ComNum,
                this.ConnectParams.Type,
                this.ConnectParams.Serial, this.ConnectParams.Model);
        }

        /// <summary>
        /// 关闭串口
        /// </summary>
        public void CloseComport(byte comNum)
        {
            // Returns without sending anything when ConnectParams reports that no port
            // configuration is needed.
            if (!this.ConnectParams.NeedConfigCom())
                return;

            this.Cmd_DeleteComport(comNum);

            //若不等待响应的话查找设备函数可能会搜寻到之前那个设备
            Thread.Sleep(50);
        }

        /// <summary>
        /// 开启串口
        /// </summary>
        /// <param name="comNum"></param>
        public void OpenComport(byte comNum)
        {
            /// mcu不需要配置串口
            if (!this.ConnectParams.NeedConfigCom())
                return;

            this.Cmd_ConfigComport(comNum);
        }

        public bool IsConnect()
        {
            return this._comm.IsConnect();
        }

        /// <summary>
        /// 断开连接
        /// </summary>
        public void Disconnect()
        {
            try
            {
                // The delete-socket command is sent without waiting for a reply; whether or not
                // sending throws, the finally block closes the connection, and any exception still
                // reaches the caller.
                this.Cmd_DeleteSocket();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                this._comm.Close();
            }
        }

        /// <summary>
        /// 开始写设备
        /// </summary>
        /// <param name="cmdCode"></param>
        /// <param name="needAddr"> 是否写入地址</param>
        private void StartWrite(byte cmdCode, bool needAddr, XNetErr xneterr)
        {
            // Records which error context CheckResult uses for this request's reply.
            this._curXNetErr = xneterr;
            // Reset starts a new frame in the shared send buffer and discards the previous
            // request.
            this._bw.Reset();
            // The frame layout is two reserved length bytes, then either SetCommAddr's address
            // header with the code or the bare command code, then the command's own fields.
            this._bw.ReserveBytes(2);
            if (needAddr)
                this.ConnectParams.SetCommAddr(this._bw, cmdCode);
            else
                this._bw.Write(cmdCode);
        }

        /// <summary>
        /// 停止写
        /// </summary>
        private void StopWrite()
        {
            // The prefix counts everything after its own two bytes; e.g. Cmd_ConfigComport writes
            // code 0x81 and one port byte, so Size is 4 and the prefix holds 2.
            this._bw.WriteToOffset(0, (ushort)(this._bw.Size - 2));
        }

        /// <summary>
        /// 删除socket
        /// </summary>
        private void Cmd_DeleteSocket()
        {
            lock (this._lock)
            {
                // The management commands 0x80, 0x81 and 0x82 carry no device address header.
                this.StartWrite(0x80, false, XNetErr.Manage_delete_socket);

                this.Send();
            }
        }

        /// <summary>
        /// 配置设备的串口
        /// </summary>
        /// <param name="comNum"></param>
        private void Cmd_ConfigComport(byte comNum)
        {
            lock (this._lock)
            {
                this.StartWrite(0x81, false, XNetErr.Manage_config_comport);

                this._bw.Write(comNum);

                // Cleared before the exchange and set only once Send_Recv returns, so a
                // configuration that throws leaves it false.
                this._isComportOpening = false;
                this.Send_Recv();
                this._isComportOpening = true;

                // The port number is stored only after the configuration exchange has returned.
                this.ComNum = comNum;
            }
        }

        private void Cmd_ConfigNetwork_Write(byte type, bool existCom, byte comNum, Action<BufWriter> actWriter)
        {
            lock (this._lock)
            {
                // Command 1 with a first body byte of 1 writes a configuration block; the type
                // selects the block and is followed by the port number when existCom is set, then
                // actWriter appends the block bytes.
                this.StartWrite(0X01, true, XNetErr.Manage_config_network_read);

                this._bw.Write((byte)1);
                this._bw.Write(type);
                if (existCom) this._bw.Write(comNum);
                actWriter(this._bw);

                this.Send_Recv();
            }
        }
        private void Cmd_ConfigNetwork_Read(byte type, bool existCom, byte comNum, Action<BufReader> actReader)
        {
            lock (this._lock)
            {
                // The same command with first body byte 0 reads the block of the given type.
                this.StartWrite(0X01, true, XNetErr.Manage_config_network_read);

                this._bw.Write((byte)0);
                this._bw.Write(type);
                if (existCom) this._bw.Write(comNum);
                this.Send_Recv();
                // The reader sits just after the reply's error byte, so actReader starts at the
                // configuration data.
                actReader(this._br);
            }
        }

        public void ConfigNetworkType_Read(byte type, bool existCom, byte comNum, byte[] buf)
        {
            this.Cmd_ConfigNetwork_Read(type, existCom, comNum, br => br.ReadBuf(buf));
        }
        public void ConfigNetworkType_Write(byte type, bool existCom, byte comNum, byte[] buf)
        {
            this.Cmd_ConfigNetwork_Write(type, existCom, comNum, bw => bw.Write(buf));
        }

        public void ConfigNetwork_Read(byte comNum, byte[] buf)
        {
            // Network configuration (type 0x01) includes the port number; device (0x02) and SLP
            // (0x04) blocks omit it, and their comNum argument of 0 is not sent.
            this.ConfigNetworkType_Read(0x01, true, comNum, buf);
        }
        public void ConfigNetwork_Write(byte comNum, byte[] buf)
        {
            this.ConfigNetworkType_Write(0x01, true, comNum, buf);
        }

        public void ConfigDevice_Read(byte[] buf)
        {
            this.ConfigNetworkType_Read(0X02, false, 0, buf);
        }
        public void ConfigDevice_Write(byte[] buf)
        {
            this.ConfigNetworkType_Write(0X02, false, 0, buf);
        }

        public void ConfigSLP_Read(byte[] buf)
        {
            this.ConfigNetworkType_Read(0X04, false, 0, buf);
        }
        public void ConfigSLP_Write(byte[] buf)
        {
            this.ConfigNetworkType_Write(0X04, false, 0, buf);
        }




        /// <summary>
        /// 删除设备的串口
        /// </summary>
        private void Cmd_DeleteComport(byte comNum)
        {
            lock (this._lock)
            {
                this.StartWrite(0x82, false, XNetErr.Manage_delete_comport);

                this._bw.Write(comNum);

                // If Recv throws, the flag below is left unchanged.
                this.Send_Recv();

                /// 禁止
                this._isComportOpening = false;
            }
        }

        /// <summary>
        /// 超时时间
        /// </summary>
        /// <param name="comNum"></param>
        /// <returns></returns>
        private int GetFindDeviceTimeout(int comNum)
        {
            // Port 0 means a broadcast search and gets 20000 as the receive timeout; a specific
            // port gets 2000.
            return comNum == 0 ? 20000 : 2000;
        }

        /// <summary>
        /// 查找设备
        /// </summary>
        /// <param name="type"></param>
        /// <param name="serial"></param>
        /// <param name="model"></param>
        public void Cmd_FindDevice(byte comNum, byte type, byte serial, byte model)
        {
            int recvTimeOut;
            lock (this._lock)
            {
                this.StartWrite(0, false, XNetErr.Common_find_device);

                this._bw.Write(comNum);
                this._bw.Write(type);
                this._bw.Write(serial);
                this._bw.Write(model);

                /*
                 * 如果COM=0 会调用EnumerateTcpDevices算法去广播
                 * mcu会udp广播返回   
                 * ng会进入一个2s的tcp广播,若不返回最少延时2s
                 */
                recvTimeOut = GetFindDeviceTimeout(comNum);

                this.Send_Recv(recvTimeOut);

                // Reply layout after the error byte is type, serial and model bytes, then two
                // 16-bit addresses (network, device), then the port number; each one overwrites
                // ConnectParams in that order.
                this.ConnectParams.Type = this._br.ReadByte();
                this.ConnectParams.Serial = this._br.ReadByte();
                this.ConnectParams.Model = this._br.ReadByte();

                ushort netAddr = this._br.ReadUInt16();
                ushort devAddr = this._br.ReadUInt16();

                this.ConnectParams.SetAddr(netAddr, devAddr);

                this.ComNum = this._br.ReadByte();
                // A reported port above 0 marks the serial port as configured; 0 clears the flag.
                this._isComportOpening = this.ComNum > 0;
            }
        }

        /// <summary>
        /// 查找设备
        /// </summary>
        /// <param name="comNum"></param>
        /// <param name="devid"></param>
        public void Cmd_FindDeviceByDevID(byte comNum, byte[] devid)
        {
            int recvTimeOut;
            lock (this._lock)
            {
                // Command 7 sends the raw device id bytes instead of type, serial and model; its
                // reply is parsed the same way as in Cmd_FindDevice.
                this.StartWrite(7, false, XNetErr.Common_find_device);

                this._bw.Write(comNum);
                this._bw.Write(devid);

                recvTimeOut = GetFindDeviceTimeout(comNum);

                this.Send_Recv(recvTimeOut);

                this.ConnectParams.Type = this._br.ReadByte();
                this.ConnectParams.Serial = this._br.ReadByte();
                this.ConnectParams.Model = this._br.ReadByte();

                ushort netAddr = this._br.ReadUInt16();
                ushort devAddr = this._br.ReadUInt16();

                this.ConnectParams.SetAddr(netAddr, devAddr);

                this.ComNum = this._br.ReadByte();
                this._isComportOpening = this.ComNum > 0;
            }
        }


        public unsafe void Cmd_ReadBitWord(bool isBit, byte objType, int objAddr, ushort count, Action<IntPtr, int> act)
        {
            lock (this._lock)
            {
                // Command 2 with a first body byte of 1 reads count bits or words starting at
                // objAddr, which is sent in 3 bytes.
                this.StartWrite(0x02, true, XNetErr.Common_BitWord);

                this._bw.Write((byte)1);
                this._bw.Write(objType);
                this._bw.Write(objAddr, 3);
                this._bw.Write(count);

                this.Send_Recv();

                // Expected payload: for bits, one offset byte plus count/8 bytes rounded up, e.g.
                // count 10 gives 1 + 1 + 1 = 3; for words, two bytes each, e.g. count 5 gives 10.
                int expectedSize = 0;
                if (isBit)
                {
                    expectedSize++;
                    int bitOffset = 0;
                    int length = bitOffset + count;
                    expectedSize += length / 8;
                    if (length % 8 != 0)
                        expectedSize++;
                }
                else
                {
                    expectedSize += count * 2;
                }

                // The 3 subtracted from Size are the two length bytes and the error byte read by
                // Recv; a mismatch throws before act can read past the payload.
                if (expectedSize != this._br.Size - 3)
                    throw new Exception(string.Format("invalid comm buf size {0},should be {1}", this._br.Size, expectedSize + 3));

                // The receive buffer is pinned only while act runs, so act has to copy the data
                // out rather than keep the pointer.
                fixed (byte* buf = this._br.buf)
                {
                    act(new IntPtr(buf + 3), this._br.Size - 3);
                }
            }
        }

        /// <summary>
        /// 写位或寄存器bit 8   word 16
        /// </summary>
        /// <param name="objType"></param>
        /// <param name="objAddr"></param>
        /// <param name="buf"></param>
        public void Cmd_WriteBitWord(bool isBit, byte objType, int objAddr, ushort count, Action<BufWriter> act)
        {
            lock (this._lock)
            {
                this.StartWrite(0x02, true, XNetErr.Common_BitWord);
                // A first body byte of 0x81 marks a write; the rest of the header matches the read
                // request in Cmd_ReadBitWord.
                this._bw.Write((byte)0x81);
                this._bw.Write(objType);
                this._bw.Write(objAddr, 3);
                this._bw.Write(count);

                // act writes the payload in little-endian order; big-endian order is restored
                // afterwards so the next request built on the shared writer starts in that order.
                this._bw.ToSmallEndian();
                act(this._bw);
                this._bw.ToBigEndian();

                this.Send_Recv();
            }
        }

        private void Cmd_Connect_Remote_Device(byte[] devid, byte[] username, byte[] userpsw, byte[] psw)
        {
            lock (this._lock)
            {
                // Sends device id, user name, user password and password bytes in that order;
                // nothing beyond the error code is read from the reply.
                this.StartWrite(0x05, false, XNetErr.Common_connect_remote_device);
                this._bw.Write(devid);
                this._bw.Write(username);
                this._bw.Write(userpsw);
                this._bw.Write(psw);

                this.Send_Recv();
            }
        }


        /// <summary>
        /// 申请数据流
        /// </summary>
        public void Cmd_Stream_Apply_Read(byte objType, int objNo, out int length)
        {
            lock (this._lock)
            {
                // Every stream command uses command 3 with the Common_Stream_Apply_Read context;
                // the first body byte picks the operation: 0x01 apply read, 0x02 apply write,
                // 0x11/0x12 async file read/write, 0x21 status, 0x80 stop, 0x13/0x14 sync
                // read/write.
                this.StartWrite(0x03, true, XNetErr.Common_Stream_Apply_Read);

                this._bw.Write((byte)0x01);
                this._bw.Write(objType);
                this._bw.Write(objNo, 3);

                this.Send_Recv();

                // The stream length is the int that follows the error byte.
                length = this._br.ReadInt();
            }
        }

        public unsafe void Cmd_Stream_Apply_Write(byte objType, int objNo, int totalLength, int curOffset, int curLength)
        {
            lock (this._lock)
            {
                this.StartWrite(0x03, true, XNetErr.Common_Stream_Apply_Read);

                this._bw.Write((byte)0x02);
                this._bw.Write(objType);
                this._bw.Write(objNo, 3);
                // Offset, chunk length and total length follow in that order, then a 32-byte block
                // written from stack memory.
                this._bw.Write(curOffset);
                this._bw.Write(curLength);
                this._bw.Write(totalLength);

                byte* digest = stackalloc byte[32];
                this._bw.Write(digest, 32);

                this.Send_Recv(45 * 1000);//长达45秒超时
            }
        }

        /// <summary>
        /// 读异步流文件
        /// </summary>
        /// <param name="filePath"></param>
        public void Cmd_Stream_Begin_Read_async(byte objType, int objNo, int offset, string filePath)
        {
            lock (this._lock)
            {
                this.StartWrite(0x03, true, XNetErr.Common_Stream_Apply_Read);

                //类型
                this._bw.Write((byte)0x11);
                //目标类型
                this._bw.Write(objType);
                //目标地址
                this._bw.Write(objNo, 3);
                //偏移地址
                this._bw.Write(offset);
                //文件路径
                byte[] nameBuf = Encoding.Default.GetBytes(filePath);
                // The length travels as one byte, so a path that encodes to more than 255 bytes
                // under Encoding.Default is rejected before anything is sent.
                if (nameBuf.Length > 255) throw new Exception("file path is tool long:" + nameBuf.Length);
                this._bw.Write((byte)nameBuf.Length);
                this._bw.ToSmallEndian();
                this._bw.Write(nameBuf);
                this._bw.ToBigEndian();

                this.Send_Recv();
            }
        }
        /// <summary>
        /// 写异步流文件
        /// </summary>
        /// <param name="objType"></param>
        /// <param name="objNo"></param>
        /// <param name="offset"></param>
        /// <param name="filePath"></param>
        public void Cmd_Stream_Begin_Write_async(byte objType, int objNo, int offset, string filePath)
        {
            lock (this._lock)
            {
                this.StartWrite(0x03, true, XNetErr.Common_Stream_Apply_Read);

                //类型
                this._bw.Write((byte)0x12);
                //目标类型
                this._bw.Write(objType);
                //目标地址
                this._bw.Write(objNo, 3);
                //偏移地址
                this._bw.Write(offset);
                //文件路径
                byte[] nameBuf = Encoding.Default.GetBytes(filePath);
                // Same framing as the async read; only the operation byte 0x12 differs.
                if (nameBuf.Length > 255) throw new Exception("file path is tool long:" + nameBuf.Length);
                this._bw.Write((byte)nameBuf.Length);
                this._bw.ToSmallEndian();
                this._bw.Write(nameBuf);
                this._bw.ToBigEndian();

                this.Send_Recv();
            }
        }

        /// <summary>
        /// 读写异步流文件的状态命令
        /// </summary>
        ///<returns>当前已经读写的偏移地址</returns>
        public void Cmd_Stream_ReadWrite_Status(byte objType, int objNo, out int offset)
        {
            lock (this._lock)
            {
                this.StartWrite(0x03, true, XNetErr.Common_Stream_Apply_Read);

                this._bw.Write((byte)0x21);
                this._bw.Write(objType);
                this._bw.Write(objNo, 3);

                this.Send_Recv();

                // The returned int is the offset the asynchronous transfer has reached.
                offset = this._br.ReadInt();
            }
        }

        public void Cmd_Stream_Stop(byte objType, int objNo, out int offset)
        {
            lock (this._lock)
            {
                this.StartWrite(0x03, true, XNetErr.Common_Stream_Apply_Read);

                this._bw.Write((byte)0x80);
                this._bw.Write(objType);
                this._bw.Write(objNo, 3);

                this.Send_Recv();

                /// 停止时当前偏移地址
                offset = this._br.ReadInt();
            }
        }

        /// <summary>
        /// 同步读文件到缓存,这个函数会专用数据流
        /// </summary>
        public int Cmd_Stream_Begin_Read_sync(byte objType, int objNo, int offset, ArraySlice<byte> buf)
        {
            lock (this._lock)
            {
                this.StartWrite(0x03, true, XNetErr.Common_Stream_Apply_Read);

                // Asks for buf.Length bytes from offset; the reply bytes after the error code go
                // into buf, and the count from ReadBuf is returned.
                this._bw.Write((byte)0x13);
                this._bw.Write(objType);
                this._bw.Write(objNo, 3);
                this._bw.Write(offset);
                this._bw.Write(buf.Length);

                /// 申请数据流
                this.Send_Recv();

                /// 读取数据流到buf
                return this._br.ReadBuf(buf);
            }
        }

        public void Cmd_Stream_Begin_Write_sync(byte objType, int objNo, int offset, ArraySlice<byte> buf)
        {
            lock (this._lock)
            {
                this.StartWrite(0x03, true, XNetErr.Common_Stream_Apply_Read);

                // Sends offset and buf.Length, then the data itself written in little-endian mode.
                this._bw.Write((byte)0x14);
                this._bw.Write(objType);
                this._bw.Write(objNo, 3);
                this._bw.Write(offset);
                this._bw.Write(buf.Length);

                this._bw.ToSmallEndian();
                this._bw.Write(buf);
                this._bw.ToBigEndian();

                this.Send_Recv();
            }
        }




        public void ReadBits(byte objType, int objAddr, short[] buf)
        {
            // The bit count travels as a ushort, so only lengths up to 65535 are carried
            // unchanged.
            this.Cmd_ReadBitWord(true, objType, objAddr, (ushort)buf.Length, (ptr, size) =>
            {
                unsafe
                {
                    /// 第一个字节是一个偏移量
                    byte* pBuf = (byte*)ptr.ToPointer();
                    // The reply's first payload byte is a bit offset; it is passed, with a pointer
                    // to the packed bits after it, to Bits.ToShorts to fill buf.
                    byte byOffset = *pBuf;
                    pBuf += 1;
                    fixed (short* shortBuf = buf)
                    {
                        Bits.ToShorts(new IntPtr(pBuf), byOffset, new IntPtr(shortBuf), buf.Length);
                    }
                }
            });
        }
        public void WriteBits(byte objType, int objAddr, short[] buf)
        {
            this.Cmd_WriteBitWord(true, objType, objAddr, (ushort)buf.Length, bw =>
            {
                // Sends a bit offset of 0, then the bits packed by Bits.ToBits with that same
                // offset.
                byte offset = 0;

                bw.Write(offset);

                bw.Write(Bits.ToBits(buf, offset));

            });
        }

        public void ReadWords(byte objType, int objAddr, short[] buf)
        {
            int length = buf.Length;

            int curLen = 0;
            int index = 0;
            // Each chunk takes the lock separately, so other commands can run between chunks.
            while (length > 0)
            {
                // index moves on by the previous chunk's size; e.g. 4500 words are read as 2000 at
                // objAddr, 2000 at objAddr+2000 and 500 at objAddr+4000.
                index += curLen;

                curLen = length > WORD_COUNT ? WORD_COUNT : length;
                length -= curLen;

                // The lambda runs inside Cmd_ReadBitWord before the loop goes on, so it copies
                // with this iteration's index and curLen.
                this.Cmd_ReadBitWord(false, objType, objAddr + index, (ushort)curLen, (ptr, size) => System.Runtime.InteropServices.Marshal.Copy(ptr, buf, index, curLen));
            }
        }
        public void WriteWords(byte objType, int objAddr, short[] buf)
        {
            int length = buf.Length;

            int curLen = 0;
            int index = 0;

            while (length > 0)
            {
                // Same chunking as ReadWords; each chunk writes buf[index] to buf[index+curLen-1]
                // as its payload.
                index += curLen;
                curLen = length > WORD_COUNT ? WORD_COUNT : length;
                length -= curLen;

                this.Cmd_WriteBitWord(false, objType, objAddr + index, (ushort)curLen, bw =>
                {
                    bw.Write(buf, index, curLen);
                });
            }
        }

        /// <summary>
        /// 读位或字
        /// </summary>
        /// <param name="isBit">bool</param>
        /// <param name="objType"></param>
        /// <param name="objAddr"></param>
        public void ReadBitWord(bool isBit, byte objType, int objAddr, out byte[] buf, int count)
        {
            int length = 0; /*count这个字节数*/
            int curLen = 0; /*选取length当前长度*/
            int index = 0;  /*当前读取objAddr+index*/

            byte[] resultBuf;

            // For bits, length counts bits and buf holds them packed, rounded up to whole bytes
            // (count 10 gives 2 bytes); for words, length counts bytes, two per word.
            if (isBit)
            {
                int sizeByBits = count / 8 + (count % 8 == 0 ? 0 : 1);
                buf = new byte[sizeByBits];
                length = count;
            }
            else
            {
                buf = new byte[count * 2];
                length = buf.Length;
            }

            curLen = 0;
            index = 0;
            resultBuf = new byte[0];

            while (length > 0)
            {
                index += curLen;

                /// 4000代表'# object words exceed'
                curLen = length > 4000 ? 4000 : length;
                // Example for words with count 3000: buf is 6000 bytes; the first chunk is 4000
                // bytes read as 2000 words at objAddr, and the second is 2000 bytes read as 1000
                // words at objAddr+2000 and copied to byte 4000.
                length -= curLen;

                /// count代表8或16，2代表每次count/2代表字
                ushort len = 0;
                if (isBit) len = (ushort)curLen;
                else len = (ushort)(curLen / 2);

                // For words index is a byte offset, so halving it gives the word address; for bits
                // it is already a bit address.
                int addr = objAddr + (isBit ? index : index / 2);

                /*循环读*/
                this.Cmd_ReadBitWord(isBit, objType, addr, len, (ptr, size) =>
                {
                    // Bit replies start with an offset byte, which is skipped; only the data after
                    // it is kept in resultBuf.
                    int offsetSize = isBit ? 1 : 0;
                    resultBuf = new byte[size - offsetSize];
                    unsafe
                    {
                        fixed (byte* buffPtr = resultBuf)
                        {
                            Win32.memcpy(buffPtr, (byte*)ptr.ToPointer() + offsetSize, size - offsetSize);
                        }
                    }
                });
                //拷贝读出的数据
                Array.Copy(resultBuf, 0, buf, isBit ? index / 8 : index, resultBuf.Length);
            }
        }

        /// <summary>
        /// 写位或字,word 两个字节用一个ushort，bit只有一个字节，用一个byte表示
        /// </summary>
        /// <param name="isBit"></param>
        /// <param name="objType"></param>
        /// <param name="objAddr"></param>
        /// <param name="buf"></param>
        /// <param name="count"></param>
        public void WriteBitWord(bool isBit, byte objType, int objAddr, byte[] buf, int count)
        {
            if (isBit)
                this.WriteBit(objType, objAddr, buf, count);
            else
                this.WriteWord(objType, objAddr, buf, count);
        }

        /// <summary>
        /// 按字节写
        /// ushort消息体2个字节，小端，读写的都是16位（两个字节，分开写）
        /// </summary>
        /// <param name="objType"></param>
        /// <param name="objAddr"></param>
        /// <param name="buf"></param>
        /// <param name="count"></param>
        private void WriteWord(byte objType, int objAddr, byte[] buf, int count)
        {
            // count is a number of words and buf is read as consecutive 16-bit values; each chunk
            // of up to WORD_COUNT words starts at word index, which is byte index*2.
            int length = count;

            int curLen = 0;
            int index = 0;

            unsafe
            {
                while (length > 0)
                {
                    index += curLen;
                    curLen = length > WORD_COUNT ? WORD_COUNT : length;
                    length -= curLen;
                    ushort len = (ushort)curLen;
                    int addr = objAddr + index;/*字移buf的偏移*/
                    this.Cmd_WriteBitWord(false, objType, addr, len, bw =>
                    {
                        fixed (byte* ushortBufPtr = buf)
                        {
                            // Copies curLen*2 bytes from that word offset; e.g. index 2000 with
                            // curLen 500 writes bytes 4000 to 4999 of buf.
                            bw.Write((byte*)(((ushort*)ushortBufPtr) + index), curLen * 2);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// 写位，发位时，消息体会多发一个字节，用来标记多有多余的字节，(无效数据)  
        /// </summary>
        /// <param name="objType"></param>
        /// <param name="objAddr"></param>
        /// <param name="buf"></param>
        /// <param name="count"></param>
        private void WriteBit(byte objType, int objAddr, byte[] buf, int count)
        {
            // count is a number of bits; chunks of up to 32000 bits are written to
            // objAddr+offIndex.
            int length = count;

            ushort curLen = 0;
            ushort offIndex = 0;

            unsafe
            {
                while (length > 0)
                {
                    offIndex += curLen;
                    curLen = (ushort)(length > 32000 ? 32000 : length);
                    length -= curLen;

                    ushort len = curLen;

                    int addr = objAddr + offIndex;
                    this.Cmd_WriteBitWord(true, objType, addr, len, bw =>
                    {

                        bw.Write((byte)0x00);//第1字节，占位
                        fixed (byte* buffPtr = buf)
                        {
                            // Each chunk sends its bits rounded up to whole bytes, starting at
                            // byte offIndex/8; e.g. 40000 bits go as 4000 bytes from byte 0, then
                            // 1000 bytes from byte 4000.
                            bw.Write(buffPtr + offIndex / 8, curLen / 8 + (curLen % 8 == 0 ? 0 : 1));
                        }
                    });
                }
            }
        }

        /// <summary>
        /// 设备封装
        /// </summary>
        public class DevInfo
        {
            /// <summary>
            /// the id of this NC no
            /// </summary>
            public byte[] DevId = new byte[10];

            /// <summary>
            /// the current ip of this nc
            /// </summary>
            public byte[] DevIp = new byte[4];

            /// <summary>
            /// the name of this nc device
            /// </summary>
            public byte[] DevName = new byte[60];

            /// <summary>
            /// the type of this nc device
            /// </summary>
            public byte[] DevType = new byte[2];

            /// <summary>
            /// the serial of this nc device
            /// </summary>
            public byte[] DevSerial = new byte[1];

            /// <summary>
            /// the model of this nc device
            /// </summary>
            public byte[] DevModel = new byte[1];

            /// <summary>
            /// net addr
            /// </summary>
            public byte[] DevNet = new byte[2];

            /// <summary>
            /// station no
            /// </summary>
            public byte[] DevStation = new byte[2];
        }
    }
}
