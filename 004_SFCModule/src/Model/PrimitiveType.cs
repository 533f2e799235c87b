/*
 * Enumerations for the SFC model: primitive kinds, flow directions, downward connection modes and
 * step monitor states.
 */
namespace SFCModule.Model
{
    /// <summary>
    /// 图元类型
    /// </summary>
    public enum PrimitiveType
    {
        /// <summary>
        /// HandlePrimitive builds the class SFCModule.Model plus the member name by reflection, so
        /// renaming a member it draws that way breaks drawing it.
        /// </summary>
        NodeStart,
        NodeCommon,
        NodeCondition,
        NodeJump,
        NodeEnd,
        LineSelectEnterLeft,
        LineSelectEnterMiddle,
        LineSelectEnterRight,
        LineSelectExitLeft,
        LineSelectExitMiddle,
        LineSelectExitRight,
        LineParallelEnterLeft,
        LineParallelEnterMiddle,
        LineParallelEnterRight,
        LineParallelExitLeft,
        LineParallelExitMiddle,
        LineParallelExitRight,
        LineVerticalBar,
        LineHorizontalBar,
        LineDoubleBar
    }

    /// <summary>
    /// 数据流方向
    /// </summary>
    public enum Directions
    {
        Left,
        Right,
        Up,
        Down
    }

    /// <summary>
    /// 节点向下的连接模式；从1开始，0为未设置
    /// </summary>
    public enum ConnectMode
    {
        /// <summary>
        /// Starting at 1 keeps 0, the default of an unassigned value, free to mean unset.
        /// </summary>
        Common = 1,
        SelectEnter,
        SelectExit,
        ParallelEnter,
        ParallelExit,
        End
    }

    /// <summary>
    /// 步的监视状态
    /// </summary>
    public enum MonitorState
    {
        ON,
        OFF,
        ERR
    }
}
