/*
 * Hosts a two-page install wizard for one package file. The constructor copies the package into
 * the temp folder and derives the package folder from its name. It then overlays the 32- or 64-bit
 * update files, reads Config.ini and runs version and duplicate checks. If any check fails, the
 * temp folder is deleted and IsCanShow returns false; otherwise an info page and an install page
 * are docked in panel1. Next switches to the install page and starts installing, and the install
 * page reports back through OnInstallFinish and OnRefreshWnd, which marshal to the UI thread.
 * Closing during an install becomes a stop request, and the form closes once the finish event
 * arrives.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace AutoPkgManager
{
    public partial class InstallForm : Form
    {
        /// <summary>
        /// Index 0 is the PackageInfo page and index 1 the PackageInstallForm page; the handlers
        /// cast index 1, so this order must stay. The list stays null when a check in InitPage
        /// fails.
        /// </summary>
        private List<Form> _PageList;
        private IniData _IniData;

        private string _sPackagePath = string.Empty;
        private string _sIniFilePath = string.Empty;
        private string _sUpdateFilePath = string.Empty;
        private string _sUpdateZipPath = string.Empty;
        /// <summary>
        /// Set when Next starts installing. Together with _bFinishInstall it decides whether Cancel
        /// and closing ask to stop the install or simply close.
        /// </summary>
        private bool _bInstallFlag;
        private bool _bFinishInstall;
        /// <summary>
        /// Cleared by the first failing check in InitPage and read through IsCanShow.
        /// </summary>
        private bool _bCanShow = true;
        /// <summary>
        /// Set when the user confirms closing during an install; OnInstallFinish then closes the
        /// form once the stop has finished.
        /// </summary>
        private bool _bCloseForm = false;
        /// <summary>
        /// The package path as passed in, kept so the updater process receives it rather than the
        /// temp copy.
        /// </summary>
        private string _sourcePackPath = string.Empty;
        public bool _checkPkg;
        public bool _autoNext;

        public event InstallFinishEventHandler OnFinish;
        public event UpdateProgressEventHandler OnUpdateProgress;

        /// <summary>
        /// The order of calls matters. The progress handler must be attached before InitPage,
        /// because InitPage may delete the temp folder and report progress. InitData needs the
        /// package folder that GetFilePath sets. _checkPkg and _autoNext are only read later, by
        /// NextBtn_Click and the Shown handler.
        /// </summary>
        public InstallForm(string sPackPath, UpdateProgressEventHandler updateProgressHandler, bool checkPkg, bool autoNext)
        {
            InitializeComponent();
            OnUpdateProgress += updateProgressHandler;
            GetFilePath(sPackPath);
            CopyPlatformFile();
            InitData();
            InitPage();
            _checkPkg = checkPkg;
            _autoNext = autoNext;
        }

        void GetFilePath(string sSrcPackPath)
        {
            _sourcePackPath = sSrcPackPath;
            string tempPath = Common.GetTempPath();
            FileHelp.CopyFile(sSrcPackPath, tempPath);
            // Example: for C:\pkgs\Lib.autopkg and temp folder T, the copy is T + Lib.autopkg, so
            // the zip path becomes T + Lib.zip and the package folder T + Lib. The temp path is
            // joined without adding a separator, and both slash styles are accepted when finding
            // the file name.
            string destPackPath = tempPath + sSrcPackPath.Substring(sSrcPackPath.LastIndexOfAny(new[] { '\\', '/' }) + 1);

            _sUpdateZipPath = destPackPath.Replace("autopkg", "zip");
            _sPackagePath = destPackPath.Replace(".autopkg", "");
        }

        public bool IsCanShow()
        {
            return _bCanShow;
        }

        public void InitData()
        {
            _sIniFilePath = _sPackagePath + "\\Config.ini";
            _sUpdateFilePath = _sPackagePath + "\\UpdatePackage";
            _IniData = new IniData(_sIniFilePath);
        }

        public void CopyPlatformFile()
        {
            string sSrcFilePath = string.Empty;
            string sFilePath = _sPackagePath + "\\UpdatePackage";
            // Overlays UpdatePackage64 or UpdatePackage32 onto UpdatePackage according to the
            // bitness of this process, so the install page, which is given the UpdatePackage
            // folder, finds files that match it.
            if (Environment.Is64BitProcess)
            {
                sSrcFilePath = string.Format("{0}64", sFilePath);
            }
            else
            {
                sSrcFilePath = string.Format("{0}32", sFilePath);
            }
            FileHelp.CopyDirectory(sSrcFilePath, sFilePath, true);
        }

        public void InitPage()
        {
            // The checks run in this order, and the first failure stops the rest: required
            // application version, upgrade rules, no newer version already recorded, then the
            // package not already installed. Each failure shows its message and deletes the temp
            // folder.
            if (!IsVersionMatch())
            {
                _bCanShow = false;
                MessageBox.Show(Properties.Resources.VersionTooLow);
                DelBackUpFile();
                return;
            }

            if (!IsStandardVersionCheck())
            {
                _bCanShow = false;
                MessageBox.Show(Properties.Resources.VerStandardCheck);
                DelBackUpFile();
                return;
            }

            if (!IsVersionIncrement())
            {
                _bCanShow = false;
                MessageBox.Show(Properties.Resources.ExistHigherVersion);
                DelBackUpFile();
                return;
            }

            if (PackageCacheParse.IsExistPackage(_IniData.PackageType, _IniData.SoftwareName, _IniData.LibName))
            {
                _bCanShow = false;
                MessageBox.Show(Properties.Resources.PackageAlreadyInstall);
                DelBackUpFile();
                return;
            }

            // Pages are non-top-level forms hosted in panel1 so they can be swapped in place; only
            // the info page is shown until Next is pressed.
            _PageList = new List<Form>();

            PackageInfo packageInfo = new PackageInfo(_IniData);
            packageInfo.TopLevel = false;
            packageInfo.Parent = panel1;
            packageInfo.Dock = DockStyle.Fill;


            PackageInstallForm packageInstall = new PackageInstallForm(_IniData, _sUpdateFilePath);
            packageInstall.TopLevel = false;
            packageInstall.Parent = panel1;
            packageInstall.Dock = DockStyle.Fill;

            _PageList.Add(packageInfo);
            _PageList.Add(packageInstall);
            packageInfo.Show();
        }

        private void DelBackUpFile()
        {
            string sBakPath = Common.GetTempPath();
            // FileHelp's progress event is static, so the forwarder is attached only for this
            // deletion and removed afterwards, which keeps later FileHelp work from reporting
            // through this form.
            FileHelp.OnUpdateProgress += OnFileProcess;
            FileHelp.InitFileCnt(sBakPath, Properties.Resources.DeleteTemp);
            FileHelp.DelDirFile(sBakPath);
            FileHelp.OnUpdateProgress -= OnFileProcess;
        }

        private void OnFileProcess(object sender, UpdateProgressEventArgs e)
        {
            // Re-raises FileHelp progress as this form's own event with the same progress value
            // and text.
            OnUpdateProgress(this, new UpdateProgressEventArgs(e.Progress, e.TextInfo));
        }

        private void NextBtn_Click(object sender, EventArgs e)
        {
            // After installation finishes, this button reads Finish and closes the form;
            // FormClosing then raises OnFinish.
            if (_bFinishInstall)
            {
                Close();
            }
            else
            {
                if (_checkPkg)
                {
                    // When the package carries files for this tool under
                    // UpdatePackage\AutoPkgManager, the updater executable next to this one is
                    // started with three arguments: that folder, this application's folder and the
                    // original package path.
                    string filePath = _sPackagePath + "\\UpdatePackage\\AutoPkgManager";
                    if (Directory.Exists(filePath) && Directory.GetFiles(filePath).Length != 0)
                    {
                        NextBtn.Enabled = false;
                        string strProcessPath = filePath;
                        string fullPath = Application.ExecutablePath;
                        string strAppPath = Path.GetDirectoryName(fullPath);
                        string strPkgPath = _sourcePackPath;
                        Program.SwitchToProcess(Path.Combine(strAppPath, "AutoPkgUpdater.exe"), new string[] { strProcessPath, strAppPath, strPkgPath });
                    }
                }
                // The install page is shown and Next disabled before StartInstall, and the finish
                // and refresh handlers are attached before it, so events from the install reach
                // this form.
                _PageList[0].Hide();
                _PageList[1].Show();
                _bInstallFlag = true;
                NextBtn.Enabled = false;

                PackageInstallForm packageInstall = (PackageInstallForm)_PageList[1];
                packageInstall.OnInstallFinish += OnInstallFinish;

                packageInstall = (PackageInstallForm)_PageList[1];
                packageInstall.OnRefreshParentWnd += OnRefreshWnd;

                ((PackageInstallForm)_PageList[1]).StartInstall();
            }
        }

        private bool IsVersionMatch()
        {
            // Language packages do not depend on the application version and pass without reading
            // any file.
            if (_IniData.PackageType == ((int)PackageType.LanguagePackage).ToString())
            {
                return true;
            }

            // DependencyVer holds '|'-separated versions, any one of which may match.
            string sSoftPath = Common.GetSoftFilePath() + "\\AutoShop.exe";
            string[] patchRequireVer = _IniData.DependencyVer.Split(new char[] { '|' });

            return CheckSoftwareVersion(sSoftPath, patchRequireVer);
        }

        private bool CheckSoftwareVersion(string strTargetPath, string[] strDependencyVer)
        {
            if (!File.Exists(strTargetPath))
            {
                return false;
            }

            // FileVersion is normalised so that comma- and space-separated forms compare like
            // dotted ones; for example "4, 11, 2, 0" becomes 4.11.2.0.
            var productVer = FileVersionInfo.GetVersionInfo(strTargetPath).FileVersion;
            productVer = productVer.Replace(',', '.');
            productVer = productVer.Replace(" ", "");
            string[] curVerBuf = productVer.Split(new char[] { '.' });

            // Each field is checked on its own rather than as a whole version. The first must be
            // at least 4 and the second at least 11, so 5.3.0 fails because 3 is below 11.
            for (int i = 0; i < curVerBuf.Length; i++)
            {
                int iBuf = int.Parse(curVerBuf[i]);
                if (i == 0 && iBuf < 4)
                {
                    return false;
                }

                if (i == 1 && iBuf < 11)
                {
                    return false;
                }
            }

            // Only the first 8 characters of SoftwareVersion are compared; a shorter one is
            // compared whole.
            string[] reqVerBuf = new string[] { _IniData.SoftwareVersion.Substring(0, Math.Min(8, _IniData.SoftwareVersion.Length)) };
            foreach (var item in reqVerBuf)
            {
                string[] curVerBuf2 = item.Split(new char[] { '.' });
                string[] bufMain = productVer.Split(new char[] { '.' });

                if (curVerBuf2.Length < 3 || bufMain.Length < 3)
                {
                    MessageBox.Show("版本号长度不够！");
                }

                for (int i = 0; i < 2; i++)
                {
                    if (curVerBuf2[i] != bufMain[i])
                    {
                        return false;
                    }
                }
            }

            // 包依赖的AutoShop版本
            foreach (var item in strDependencyVer)
            {
                string[] curVerBuf2 = item.Split(new char[] { '.' });
                string[] bufMain = productVer.Split(new char[] { '.' });

                if (curVerBuf2.Length < 3 || bufMain.Length < 3)
                {
                    MessageBox.Show("版本号长度不够！");
                }

                // An entry that does not match goes on to the next one.
                bool bMatch = true;
                for (int i = 0; i < 2; i++)
                {
                    if (curVerBuf2[i] != bufMain[i])
                    {
                        bMatch = false;
                    }
                }
                if (bMatch)
                {
                    return true;
                }
            }

            // Reached when no entry matches.
            return false;
        }

        private bool IsStandardVersionCheck()
        {
            List<Package> allPackage = null;

            // Enum.Parse accepts either a name or a number string here. A software package must
            // pass the upgrade-rule check against every cached software package, and a null cache
            // leaves nothing to compare, so it passes.
            if ((PackageType)Enum.Parse(typeof(PackageType), _IniData.PackageType) == PackageType.SoftwarePackage)  //是AutoShop软件包，要判断版本升级规范
            {
                allPackage = PackageCacheParse.GetSoftwarePackage();
                if (allPackage == null)
                {
                    return true;
                }

                foreach (var item in allPackage)
                {
                    if (!Common.CanPassStandardVersionUpdateCheck(item.Version, _IniData.SoftwareVersion))
                    {
                        return false;
                    }
                }
            }
            else
            {
                // Other packages are compared only with cached entries of the same name
                // (case-sensitive). They fail if a cached entry has a higher library version.
                allPackage = PackageCacheParse.GetUnSoftwarePackage();
                if (allPackage == null)
                {
                    return true;
                }

                foreach (var item in allPackage)
                {
                    if (string.Compare(item.Name, _IniData.LibName) == 0)
                    {
                        if (Common.CompareLibVersion(item.Version, _IniData.LibVersion) > 0)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// A software package fails if CompareSoftwareVersion ranks any cached software version
        /// above the new one. The other branch applies the same rule as the non-software branch of
        /// IsStandardVersionCheck.
        /// </summary>
        private bool IsVersionIncrement()
        {
            List<Package> allPackage = null;

            if ((PackageType)Enum.Parse(typeof(PackageType), _IniData.PackageType) == PackageType.SoftwarePackage)  //是AutoShop软件包，要判断版本升级规范
            {
                allPackage = PackageCacheParse.GetSoftwarePackage();
                if (allPackage == null)
                {
                    return true;
                }

                foreach (var item in allPackage)
                {
                    if (Common.CompareSoftwareVersion(item.Version, _IniData.SoftwareVersion) > 0)
                    {
                        return false;
                    }
                }
            }
            else
            {
                allPackage = PackageCacheParse.GetUnSoftwarePackage();
                if (allPackage == null)
                {
                    return true;
                }

                foreach (var item in allPackage)
                {
                    if (string.Compare(item.Name, _IniData.LibName) == 0)
                    {
                        if (Common.CompareLibVersion(item.Version, _IniData.LibVersion) > 0)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        private void OnInstallFinish(object sender, InstallFinishEventArgs e)
        {
            // The install page may raise this event from another thread. In that case the page's
            // OnInstallFinish delegate is invoked on this form's thread, which runs this handler
            // again with InvokeRequired false. Invoke cannot be used without a window handle, so
            // the event is then dropped.
            if (((PackageInstallForm)_PageList[1]).InvokeRequired)
            {
                if (IsHandleCreated)
                {
                    Invoke(((PackageInstallForm)_PageList[1]).OnInstallFinish, sender, e);
                }
            }
            else
            {
                // Next becomes a Finish button and the control box returns; if closing was
                // requested during the install, the form closes now.
                NextBtn.Text = AutoPkgManager.Properties.Resources.Finish;
                NextBtn.Enabled = true;
                _bFinishInstall = true;
                ControlBox = true;

                if (_bCloseForm)
                {
                    Close();
                }
            }
        }

        private void OnRefreshWnd(object sender, RefreshParentWndEventArgs e)
        {
            // Uses the same marshalling as OnInstallFinish and ends in a repaint on the UI thread.
            if (((PackageInstallForm)_PageList[1]).InvokeRequired)
            {
                if (IsHandleCreated)
                {
                    Invoke(((PackageInstallForm)_PageList[1]).OnRefreshParentWnd, sender, e);
                }
            }
            else
            {
                Refresh();
            }
        }

        private void CancelBtn_Click(object sender, EventArgs e)
        {
            // During an install, OK on the prompt only asks the install page to stop; the form
            // stays open until the finish event arrives.
            if (_bInstallFlag && !_bFinishInstall)
            {
                if (MessageBox.Show(AutoPkgManager.Properties.Resources.CancelInstallNote, "", MessageBoxButtons.OKCancel) == DialogResult.Cancel)
                {
                    return;
                }

                ((PackageInstallForm)_PageList[1]).StopInstall();
            }
            else
            {
                Close();
            }
        }

        private void InstallForm_FormClosed(object sender, FormClosedEventArgs e)
        {

        }

        private void InstallForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only a finished install raises OnFinish; closing before Next is pressed just closes
            // the form.
            if (_bFinishInstall)
            {
                OnFinish(this, new InstallFinishEventArgs(_bFinishInstall));
            }
            else
            {
                if (_bInstallFlag)
                {
                    // Closing during an install is always cancelled here. If the user confirms,
                    // the install is stopped and _bCloseForm lets OnInstallFinish close the form
                    // later.
                    e.Cancel = true;

                    if (MessageBox.Show(AutoPkgManager.Properties.Resources.CancelInstallNote, "", MessageBoxButtons.OKCancel) == DialogResult.Cancel)
                    {
                        return;
                    }

                    ((PackageInstallForm)_PageList[1]).StopInstall();
                    _bCloseForm = true;
                }
            }
        }

        private void InstallForm_Shown(object sender, EventArgs e)
        {
            // With auto-next the wizard leaves the info page as soon as the form appears; the
            // handler does not use the null arguments.
            if (_autoNext)
            {
                NextBtn_Click(null, null);
            }
        }
    }
}
