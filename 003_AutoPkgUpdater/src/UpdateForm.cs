/*
 * Performs the update when the form is first shown. It waits for the running manager to exit,
 * backs up the target folder into a version-named subfolder, copies the new files from Source over
 * Target, and restarts the manager. The work runs on the UI thread, so Application.DoEvents and
 * short sleeps let the status label repaint between steps.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace AutoPkgUpdater
{
    delegate void InvokeCallback(string msg);
    public partial class UpdateForm : Form
    {
        /// <summary>
        /// Holds the result of the Source-to-Target copy.
        /// </summary>
        bool UpdateSuccess = false;
        InvokeCallback _invokeCallBack;
        public UpdateForm()
        {
            InitializeComponent();
            this.Text = Properties.Resources.FrmTitle;
            this.lblInfo.Text = Properties.Resources.BeginUpdate;
            this._invokeCallBack = new InvokeCallback(UpdateProgramInformation);
        }
        void UpdatePkgManager(Object obj)
        {
            // obj may be a ManualResetEvent that is signalled when the work ends. The Shown
            // handler passes null, so nothing is signalled then.
            ManualResetEvent rset = obj as ManualResetEvent;
            try
            {
                String sAppName = Application.ExecutablePath;
                String AutoPkgManagerAppName = Path.Combine(Path.GetDirectoryName(sAppName), "AutoPkgManager.exe");
                DateTime StartDateTime = DateTime.Now;
                bool bFindProcess = true;
                // Polls every 100 ms for up to 30 seconds. If the manager at the expected path is
                // still running after that, a timeout message is shown and the process ends.
                while ((DateTime.Now - StartDateTime).TotalMilliseconds < 30000)
                {
                    if (ProcessHelper.CheckProcessRun(AutoPkgManagerAppName))
                    {
                        Thread.Sleep(100);
                        Application.DoEvents();
                        continue;
                    }
                    else
                    {
                        bFindProcess = false;
                        break;
                    }
                }
                if (bFindProcess)
                {
                    MessageBox.Show(Properties.Resources.InoPkgExistTimeout);
                    Environment.Exit(0);
                }
                UpdateProgramInformation(Properties.Resources.BeginUpdate);
                Application.DoEvents();
                Thread.Sleep(100);
                //进行备份
                String version = GetAutoPkgManagerVersion(AutoPkgManagerAppName);
                String backup = Path.Combine(Program.Target , string.Format("backup{0}", version));
                if (!Directory.Exists(backup))
                {
                    // The filter is needed because the new backup folder is created inside Target
                    // before Target's subfolders are listed. Skipping names that start with
                    // "backup" keeps it and older backups out of the copy.
                    UpdateProgramInformation(Properties.Resources.BeginBackup);
                    Thread.Sleep(100);
                    Application.DoEvents();
                    //不存在该版本的备份目录则进行备份，跳过已有的备份目录
                    FileHelp.CopyDirectory(Program.Target, backup, true,IsBackupDirectory);
                }
                UpdateProgramInformation(Properties.Resources.UpdatingFile);
                Thread.Sleep(100);
                Application.DoEvents();
                // The copy result is stored, and the manager is restarted only if the copy
                // succeeded; CopyDirectory has already shown why it failed.
                UpdateSuccess = FileHelp.CopyDirectory(Program.Source, Program.Target, true);
                if (!UpdateSuccess)
                {
                    Environment.Exit(0);
                }
                //启动管理器
                Program.SwitchToProcess(AutoPkgManagerAppName, new string[] {Program.UpdatePath,"1" });
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                Environment.Exit(0);
            }
            finally
            {
                if(rset!=null)
                rset.Set();
            }

        }
        bool IsBackupDirectory(DirectoryInfo directory)
        {
            if(directory.Name.StartsWith("backup"))
            return true;
            return false;
        }
        String GetAutoPkgManagerVersion(String AutoPkgManager)
        {
            FileVersionInfo info = FileVersionInfo.GetVersionInfo(AutoPkgManager);
           return info.FileVersion;
        }
        void UpdateProgramInformation(string information)
        {
            // When called from another thread, the text is marshalled to the UI thread through
            // Invoke, and it is dropped if the window handle does not exist yet. On the UI thread
            // the text is set directly.
            if (this.lblInfo.InvokeRequired)
            {
                if (this.IsHandleCreated)
                {
                    lblInfo.Invoke(_invokeCallBack, new string[] { information });
                }
            }
            else
            {
                this.lblInfo.Text = information;
            }
        }

        private void UpdateForm_Shown(object sender, EventArgs e)
        {
            UpdatePkgManager(null);
        }

    }
}
