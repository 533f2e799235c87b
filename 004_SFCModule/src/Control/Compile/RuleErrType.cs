/*
 * Outcome codes of the SFC rule checks; SFCBlock.CheckRule goes on only while the result is
 * Success.
 */
namespace SFCModule.Control.Compile
{
    /// <summary>
    /// 规则错误类型
    /// </summary>
    public enum RuleErrType
    {
        Success,
        HasMultipleStartNodes,
        InvalidNode,
        InvalidBranch,
        InvalidConnect,
        IsolatedNode,
        LackJumpNode
    }
}
