/*
 * Hosts one install. The constructor wires InstallPackageData's progress and finish events,
 * StartInstall runs the install on a background thread, and each progress report is passed to the
 * UI thread before the parent window is asked to refresh.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace AutoPkgManager
{
    /// <summary>
    /// The install dialog's second page: runs InstallPackageData on a worker thread and shows its
    /// progress. The two callbacks are fields, so that InstallForm can hand them to Invoke.
    /// </summary>
    public partial class PackageInstallForm : Form
    {
        private InstallPackageData _InstallData;

        public InstallFinishEventHandler OnInstallFinish;
        public RefreshParentWndEventHandler OnRefreshParentWnd;

        public PackageInstallForm(IniData iniData, string sUpdatePath)
        {
            InitializeComponent();
            _InstallData = new InstallPackageData(iniData, sUpdatePath);
            _InstallData.OnUpdateProcess += OnInstallProgress;
            // The finish event is raised again with this form as the sender; with no subscriber it
            // is dropped.
            _InstallData.OnInstallFinish += (sender, e) => OnInstallFinish?.Invoke(this, e);
        }

        public void StartInstall()
        {
            Thread thread = new Thread(_InstallData.StartInstall);
            // A background thread does not keep the process alive if the window closes
            // mid-install.
            thread.IsBackground = true;
            thread.Start();
        }

        public void StopInstall()
        {
            _InstallData.StopInstall();
        }

        private void OnInstallProgress(object sender, UpdateProgressEventArgs e)
        {
            Action invoke = () =>
            {
                // Clamped to 0..100, the bar's default range; a report of 130 shows as 100.
                InstallProgressBar.Value = Math.Min(Math.Max(e.Progress, 0), 100);
                ProgressText.AppendText(e.TextInfo + Environment.NewLine);
            };
            // Invoke needs a window handle, so before one exists the report is skipped, while the
            // parent refresh below still fires.
            if (IsHandleCreated)
            {
                Invoke(invoke);
            }
            OnRefreshParentWnd?.Invoke(this, new RefreshParentWndEventArgs());
        }
    }
}
