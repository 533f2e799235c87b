/*
 * One update procedure. Program calls InitLogFuc, LoadDataFile, SetProtocol, ShakeHands,
 * CheckModelVersionInfo and DownloadData in that order, stopping at the first failure.
 */
using System;
using FM_Update.Common;
using FM_Update.Communication;

namespace FM_Update.UpdateProgress
{
    /// <summary>
    /// 升级流程
    /// </summary>
    interface IUpdateProgress
    {
        E_ProgressType progressType { get; }

        void InitLogFuc(Action<string> showLog, Action<int> setPgValueMax, Action<int> reportPgValue);

        bool SetProtocol(ICommProtocol protocol, E_CommMode commMode);

        UpdateErr LoadDataFile(string file);

        UpdateErr ShakeHands();

        UpdateErr CheckModelVersionInfo(out string detailInfo);

        UpdateErr DownloadData();
    }
}
