namespace FM_Update.Common
{
    /// <summary>
    /// 升级结果
    /// </summary>
    public enum UpdateErr
    {
        /// <summary>
        /// 尚未得到结果
        /// </summary>
        None,
        Success,
        /// <summary>
        /// 不支持的固件文件格式
        /// </summary>
        UnSupportFmFileFormat,
        SendDataFail,
        RequestDeviceInfoTimeout,
        EraseFlashTimeOut,
        WriteFlashFail,
        /// <summary>
        /// 驱动器的型号、系列或版本与固件文件不匹配
        /// </summary>
        DeviceNotMatch
    }
}
