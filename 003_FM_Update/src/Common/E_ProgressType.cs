namespace FM_Update.Common
{
    /// <summary>
    /// 升级类型
    /// </summary>
    public enum E_ProgressType
    {
        Servo
    }
}
