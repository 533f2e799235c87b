/*
 * Turns a nonzero error byte from a gateway reply into an exception whose message names the
 * command group and the error. Each static instance is one group's table of error names, and Check
 * takes the group with the received code; a code of 0 returns without a lookup.
 */
using System;

namespace XNetSocketClient
{
    /// <summary>
    /// 网关错误码上下文:每组命令一张错误名表
    /// </summary>
    public class XNetErr
    {
        private string _name;
        private KeyValueCollection _errs;

        private XNetErr(string name, params string[] errs)
        {
            this._name = name;
            this._errs = new KeyValueCollection(errs, 1);
        }

        public static readonly XNetErr Manage_delete_socket = new XNetErr("Manage_delete_socket", "unknown command");
        public static readonly XNetErr Manage_config_comport = new XNetErr("Manage_config_comport", "unknown command", "invalid comport");
        public static readonly XNetErr Manage_delete_comport = new XNetErr("Manage_delete_comport", "unknown command", "invalid comport");
        public static readonly XNetErr Manage_config_network_read = new XNetErr("Manage_config_network_read", "unknown command", "invalid config type");
        public static readonly XNetErr Common_find_device = new XNetErr("Common_find_device", "unknown command", "device not found");
        public static readonly XNetErr Common_connect_remote_device = new XNetErr("Common_connect_remote_device", "unknown command", "device not found");
        public static readonly XNetErr Common_BitWord = new XNetErr("Common_BitWord", "unknown command", "invalid object type", "object address exceed");
        public static readonly XNetErr Common_Stream_Apply_Read = new XNetErr("Common_Stream_Apply_Read", "unknown command", "invalid object type", "stream not applied", "file access failed");

        /// <summary>
        /// 错误码不为0时抛出异常,异常信息含上下文和错误名
        /// </summary>
        public static void Check(XNetErr xneterr, byte errCode)
        {
            if (errCode == 0) return;
            string errName;
            try
            {
                // A code the table cannot answer, signalled by IndexOutOfRangeException, is
                // reported by its number instead, e.g. "Common_BitWord: error code 9".
                errName = xneterr._errs[errCode];
            }
            catch (IndexOutOfRangeException)
            {
                errName = "error code " + errCode;
            }
            // The error is a plain Exception, so callers can tell one error from another only by
            // the message text.
            throw new Exception(xneterr._name + ": " + errName);
        }
    }
}
