/*
 * Event data for progress updates, for the end of an install and for refreshing the parent window;
 * every value is set in the constructor and read-only afterwards.
 */
using System;

namespace AutoPkgManager
{
    public class UpdateProgressEventArgs
    {
        public UpdateProgressEventArgs(int nProgress, string sText)
        {
            Progress = nProgress;
            TextInfo = sText;
        }
        /// <summary>
        /// FileHelp passes a whole-number percentage here, with the file name prefixed by its head
        /// text.
        /// </summary>
        public int Progress { get; private set; }
        public string TextInfo { get; private set; }
    }

    /// <summary>
    /// 安装结束事件
    /// </summary>
    public class InstallFinishEventArgs
    {
        public InstallFinishEventArgs(Boolean bFinish)
        {
            InstallRst = bFinish;
        }
        public Boolean InstallRst { get; private set; }
    }

    /// <summary>
    /// 进度条刷新主界面事件
    /// </summary>
    public class RefreshParentWndEventArgs
    {
        /// <summary>
        /// Carries no data; raising the event is itself the signal.
        /// </summary>
        public RefreshParentWndEventArgs()
        {}
    }
}
