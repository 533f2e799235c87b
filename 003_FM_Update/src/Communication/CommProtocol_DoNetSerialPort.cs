/*
 * Provides the ICommProtocol byte transport over a SerialPort with one-second read and write
 * timeouts. Write failures and read timeouts come back as false or as a short byte count.
 */
using System;
using System.IO.Ports;

namespace FM_Update.Communication
{
    /// <summary>
    /// 基于System.IO.Ports.SerialPort的串口通讯
    /// </summary>
    class CommProtocol_DoNetSerialPort : ICommProtocol
    {
        SerialPort _port;

        public CommProtocol_DoNetSerialPort(string portName, int baudRate)
        {
            _port = new SerialPort(portName, baudRate);
            _port.ReadTimeout = 1000;
            _port.WriteTimeout = 1000;
        }

        public bool Connect()
        {
            try
            {
                // Opening is skipped when the port is already open. Any error while opening, such
                // as a missing or busy port, returns false.
                if (!_port.IsOpen) _port.Open();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool WriteByte(byte data)
        {
            return Write(new byte[] { data }, 1);
        }

        public bool Write(byte[] buffer, int length)
        {
            try
            {
                _port.Write(buffer, 0, length);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Only a timeout is caught here; other exceptions, such as reading from a port that is not
        /// open, reach the caller.
        /// </summary>
        public bool ReadByte(out byte data)
        {
            data = 0;
            try
            {
                data = (byte)_port.ReadByte();
                return true;
            }
            catch (TimeoutException)
            {
                return false;
            }
        }

        public int Read(byte[] buffer, int length)
        {
            int count = 0;
            try
            {
                // SerialPort.Read may return fewer bytes than asked, so the loop reads into the
                // rest of the buffer. If 10 bytes are wanted and 6 arrive before a one-second
                // stall, 6 is returned.
                while (count < length)
                {
                    count += _port.Read(buffer, count, length - count);
                }
            }
            catch (TimeoutException)
            {
            }
            return count;
        }
    }
}
