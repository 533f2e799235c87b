/*
 * Fixed Chinese prompt texts for download messages; the labels ending in a colon are prefixes for
 * a value.
 */
namespace FM_Update.Common
{
    /// <summary>
    /// 升级提示信息
    /// </summary>
    class UpdateNotify
    {
        internal const string ReadyToDownloadData = "准备下载数据...";
        internal const string TotalTimeDownload = "下载总耗时：";
        internal const string EraseAddr = "擦除地址：";
        internal const string WriteAddr = "写入地址：";
    }
}
