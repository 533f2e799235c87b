/*
 * Keeps pending-operation state in static members, so one value is shared by every caller in the
 * process. It holds a state string, where empty means nothing pending, plus flags for the Ctrl and
 * V keys.
 */
namespace SFCModule.Control.UIAction
{
    /// <summary>
    /// 待处理的用户操作状态
    /// </summary>
    public class ActionEnv
    {
        private static string m_state = "";

        /// <summary>
        /// Ctrl键已按下（粘贴后由粘贴处理复位，防止按住Ctrl+V时重复粘贴）
        /// </summary>
        internal static bool IsCtrlDown_auto { get; set; }

        /// <summary>
        /// V键已按下
        /// </summary>
        internal static bool IsVDown_auto { get; set; }

        internal static string GetState()
        {
            return m_state;
        }

        internal static void SetState(string state)
        {
            m_state = state;
        }

        /// <summary>
        /// 清除待处理的操作
        /// </summary>
        internal static void InitManualState()
        {
            m_state = "";
        }
    }
}
