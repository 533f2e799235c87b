/*
 * Carries one rule-check result: the error kind, the cell position and a translated message. A new
 * instance means success, with position (-1,-1) and the translated pass message.
 */
using SFCModule.Utility;
using System;
using System.Drawing;

namespace SFCModule.Control.Compile
{
    [Serializable]
    public class RuleErr
    {
        /// <summary>
        /// 规则错误类型
        /// </summary>
        public RuleErrType RuleErrType { get; set; }

        /// <summary>
        /// SFC图元的位置
        /// </summary>
        public Point XY { get; set; }

        /// <summary>
        /// 错误提示信息
        /// </summary>
        public string Info { get; set; }

        public RuleErr()
        {
            this.RuleErrType = RuleErrType.Success;
            XY = new Point(-1, -1);
            Info = Lang.Tr("规则检查通过");
        }
    }
}
