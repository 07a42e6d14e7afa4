/*
 * Runs the main window of a package manager that installs, uninstalls and rolls back .autopkg
 * packages and lists what is installed. A named mutex in the constructor lets only one instance
 * run; a second launch brings the first window to the front and exits. InitData converts the
 * install log, loads the package cache and fills the tree list. Installs pass through CopyPackFile
 * (copy to temp, rename to zip, unpack) and then InstallForm. Uninstall and rollback unpack a
 * versioned backup and replay its Return.xml. Progress from the static CompressFile,
 * UnInstallHelper and FileHelp events goes through OnInstallProgress to the status bar.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace AutoPkgManager
{
    public class MainForm : Form
    {
        #region 成员变量
        /// <summary>
        /// True when the selected package is not a ProPackage, so SoftwareRecover_Click uninstalls
        /// it. False means the click opens the rollback dialog. It is set only by SetBtnState.
        /// </summary>
        private bool bDelLibFlag;
        /// <summary>
        /// Filled once by InitData. The other methods call PackageCacheParse.Parse again to get
        /// fresh data rather than reading this field.
        /// </summary>
        private PackageCacheDefine _PackageCache;
        //是否由资源管理器自动启动
        private bool _checkPkg = true;
        //启动时运行包含的数据
        private string[] _sCmdLine = null;
        #endregion
        //mutex对象的名称
        private readonly string MUTEX_NAME_AutoPkgManager = "AutoPkgManager_Mutex";
        //mutex对象
        private System.Threading.Mutex _processMutex;

        #region 构造函数
        /// <summary>
        /// Runs the single-instance check before any UI is built, so a duplicate process exits
        /// without creating controls.
        /// </summary>
        public MainForm(string[] args)
        {
            bool isRun;
            // initiallyOwned is true, and isRun reports whether this call created the mutex. The
            // Mutex object stays in a field so the named mutex exists for as long as this process
            // holds it.
            _processMutex = new System.Threading.Mutex(true, MUTEX_NAME_AutoPkgManager, out isRun);
            if (isRun)
            {
                _processMutex.ReleaseMutex();
            }
            // After the inversion, isRun means another instance already created the mutex.
            isRun = !isRun;
            
            if (isRun)
            {
                //防止启动两次
                HandleRunningInstance(RuningInstance());
                System.Environment.Exit(0);
            }

            // Must come before InitData, which fills PackageInfoTreeView and the status bar
            // controls that this call creates.
            InitializeComponent();
            
            //初始化数据
            InitData();

            // Stored here and used only later, by MainForm_Shown and StartInstall.
            _sCmdLine = args;


        }
        #endregion

        #region 运行方式标志
        /// <summary>
        /// False only after a command-line launch with more than one argument; every other install
        /// path sets it to true before calling StartInstall.
        /// </summary>
        public bool CheckPkg
        {
            get
            {
                return _checkPkg;
            }
        }
        #endregion

        #region 带参数运行
        /// <summary>
        /// The first argument, with any "--project:" text removed, is taken as the package path.
        /// For example, "--project:D:\a.autopkg" gives "D:\a.autopkg".
        /// </summary>
        private void RunWithArgs()
        {
            string strArg = _sCmdLine[0];
            strArg = strArg.Replace("--project:","");
            if(_sCmdLine.Length ==1)
            {
                _checkPkg = true;
            }
            else
            {
                _checkPkg = false;
            }
            // Same guard as Install_Click: nothing is installed while either program reported by
            // Common is running.
            if (Common.IsSoftWareRun())
            {
                MessageBox.Show(AutoPkgManager.Properties.Resources.SoftIsRun);
                return;
            }
            else if (Common.IsToolSoftWareRun())
            {
                MessageBox.Show(AutoPkgManager.Properties.Resources.ToolSoftIsRun);
                return;
            }
            SetProcessState(false);
            SetCurrentProcess(AutoPkgManager.Properties.Resources.InstallPackage);
            StartInstall(strArg);
        }
        #endregion

        #region  初始化数据
        /// <summary>
        /// The order matters: the log format is converted and the cache parsed before InitPackList
        /// reads the packages into the list.
        /// </summary>
        private void InitData()
        {
            //修改安装记录格式
            ParseInstallLogData();
            //读取缓存信息
            GetPackageCacheData();
            InitPackList();
            SetProcessState(false);
        }
        #endregion

        #region 解析安装log记录
        private void ParseInstallLogData()
        {
            //改变xml格式
            InstallLogDataParse.Parse();
        }
        #endregion

        #region 获得缓存的包数据
        private void GetPackageCacheData()
        {
            //修改pkg格式
            _PackageCache = PackageCacheParse.Parse();
        }
        #endregion

        #region 初始化安装记录列表
        /// <summary>
        /// Rebuilds the list from scratch. The latest software package comes first, then each
        /// non-software package. A null or empty non-software list leaves only that first row.
        /// </summary>
        private void InitPackList()
        {
            //添加安装记录
            PackageInfoTreeView.Items.Clear();

            Package packformXML = PackageCacheParse.GetLatestSoftwarePackage();
            AddPackageInfoToTreeView(packformXML);

            //获取其他非软件包的信息
            List<Package> UnSoftPkgs = PackageCacheParse.GetUnSoftwarePackage();
            if (UnSoftPkgs == null || UnSoftPkgs.Count <= 0)
            {
                return;
            }
            foreach (Package pkg in UnSoftPkgs)
            {
                AddPackageInfoToTreeView(pkg);
            }
        }
        #endregion

        /// <summary>
        /// One bold row per package, with columns name, version, time and note. Tag holds the
        /// package name.
        /// </summary>
        private void AddPackageInfoToTreeView(Package pkg)
        {
            if (pkg == null)
            {
                return;
            }
            TreeListViewItem item = new TreeListViewItem();
            item.Font = new Font(item.Font, FontStyle.Bold);
            // Keeps only the text before the first space. A time such as "d t" shows as "d". A
            // space at index 0 or no space keeps the whole string.
            int number = pkg.Time.IndexOf(" ");
            string strtime = pkg.Time;
            if (number > 0)
            {
                strtime = pkg.Time.Remove(pkg.Time.IndexOf(" "));
            }

            item.SubItems.Add(pkg.Name);
            item.SubItems.Add(pkg.Version);
            item.SubItems.Add(strtime);
            item.SubItems.Add(pkg.Note);
            item.Tag = pkg.Name;
            // Enum.Parse throws if pkg.Type is not a PackageType name. Only ProPackage rows get
            // child rows, and only for patch files with one of the two tool names.
            if ((PackageType)Enum.Parse(typeof(PackageType), pkg.Type) == PackageType.ProPackage)
            {
                foreach (PatchFile pf in pkg.FileInfo.PtFiles)
                {
                    if (pf.FileName == "InoProShopTool" || pf.FileName == "InoProShopRepairTool")
                    {
                        // Child rows use image 1 of PackImageList and leave the time and note
                        // blank. GetTreeViewSelectName maps them back to this parent row.
                        TreeListViewItem item1 = new TreeListViewItem();
                        item1.ImageIndex = 1;
                        item1.SubItems.Add(pf.FileName);
                        item1.SubItems.Add(pf.FileVersion);
                        item1.SubItems.Add("");
                        item1.SubItems.Add("");
                        item1.Tag = pf.FileName;
                        item.Items.Add(item1);
                    }
                }
            }
            PackageInfoTreeView.Items.Add(item);
        }

        #region 查看打补包的信息
        private void toolStripButton1_Click(object sender, EventArgs e)
        {
            PackageHistory history = new PackageHistory();
            history.ShowDialog();
        }
        #endregion


        #region 选择某一行刷新数据
        /// <summary>
        /// On each new selection this refreshes the recover button for the selected package. It
        /// also shows the name from column 1 and resets the progress bar.
        /// </summary>
        private void PackageInfoTreeView_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (PackageInfoTreeView.SelectedItems.Count == 0)
            {
                return;
            }
            TreeListViewItem selectedItem = PackageInfoTreeView.SelectedItems[0];
            SetBtnState();
            SetCurrentProcess(selectedItem.SubItems[1].Text);
            SetProcessState(false);
        }
        #endregion

        #region 修改button的状态
        /// <summary>
        /// Looks the selected package up in a fresh parse of the cache. ProPackage switches the
        /// button to rollback with image 0. Every other type switches it to uninstall with image 1.
        /// When the lookup yields null, a warning is shown and the button and flag keep their
        /// previous state.
        /// </summary>
        private void SetBtnState()
        {
            //获得选中的item的名称，如果包含了补包获得父列的item的名称
            string strSel = GetTreeViewSelectName();
            //获得缓存的pack信息
            PackageCacheDefine packCache = PackageCacheParse.Parse();
            Package pk = packCache[strSel];
            if (pk == null)
            {
                MessageBox.Show(AutoPkgManager.Properties.Resources.PackageNotExist);
                return;
            }
            if ((PackageType)Enum.Parse(typeof(PackageType), pk.Type) == PackageType.ProPackage)
            {
                SoftwareRecover.Text = AutoPkgManager.Properties.Resources.VersionRollback;
                bDelLibFlag = false;
                SoftwareRecover.ImageIndex = 0;
            }
            else
            {
                SoftwareRecover.Text = AutoPkgManager.Properties.Resources.VersionUnInstall;
                bDelLibFlag = true;
                SoftwareRecover.ImageIndex = 1;
            }
        }
        #endregion

        #region 显示帮助文件
        private void Help_Click(object sender, EventArgs e)
        {
            StartHelpFile();
        }

        /// <summary>
        /// Picks the help PDF next to the executable by tool language. For a language other than
        /// the three listed, the file name stays empty.
        /// </summary>
        private void StartHelpFile()
        {
            string sLang = LanguageUtility.GetToolLanguage();
            string sFileName = "";
            if (sLang == "en")
            {
                sFileName = Application.StartupPath + "\\AutoPackageNote_en.pdf";
            }
            else if (sLang == "zh-CHS")
            {
                sFileName = Application.StartupPath + "\\AutoPackageNote.pdf";
            }
            else if (sLang == "zh-CHT")
            {
                sFileName = Application.StartupPath + "\\AutoPackageNote_zt.pdf";
            }
            // Mono's shell-execute starts only programs: there the desktop's opener opens the document.
            if (Type.GetType("Mono.Runtime") != null)
            {
                // Backslashes become slashes and the path is quoted, so a path containing spaces
                // reaches xdg-open as one argument.
                Process.Start("xdg-open", "\"" + sFileName.Replace('\\', '/') + "\"");
                return;
            }
            Process.Start(sFileName);
        }
        #endregion

        #region 查看补丁包
        /// <summary>
        /// Opens DetailForm for the package of the selected row. For a child row this is its parent
        /// package. Nothing opens if the cache no longer has that name.
        /// </summary>
        private void Detail_Click(object sender, EventArgs e)
        {
            if (PackageInfoTreeView.SelectedItems.Count == 0)
            {
                SetCurrentProcess("");
                MessageBox.Show(AutoPkgManager.Properties.Resources.SpecPackOption);
                return;
            }
            SetCurrentProcess(AutoPkgManager.Properties.Resources.ViewDetail);
            //获得选中的item的名称，如果包含了补包获得父列的item的名称
            string strSel = GetTreeViewSelectName();
            //获得缓存的pack信息
            Package pk = PackageCacheParse.Parse()[strSel];
            if (pk != null)
            {
                DetailForm detailForm = new DetailForm(pk);
                detailForm.ShowDialog();
            }
        }
        #endregion

        #region 获得选中的TreeViewItem的相应名称
        /// <summary>
        /// SubItems[1] is the PackName column, because SubItems[0] belongs to the first ("head")
        /// column. A child row returns its parent's name, and no selection returns "".
        /// </summary>
        private string GetTreeViewSelectName()
        {
            if (PackageInfoTreeView.SelectedItems.Count == 0)
            {
                return "";
            }
            TreeListViewItem selItem = PackageInfoTreeView.SelectedItems[0];
            string strName = selItem.SubItems[1].Text;
            if (selItem.Parent != null)
            {
                strName = selItem.Parent.SubItems[1].Text;
            }
            return strName;
        }
        #endregion

        #region 安装升级包
        /// <summary>
        /// Sets the static _checkAI to true, the opposite of SoftwareRecover_Click. It then refuses
        /// to continue while the guarded programs run and asks for one .autopkg file.
        /// </summary>
        private void Install_Click(object sender, EventArgs e)
        {
            _checkAI = true;
            //首先检查是否有机台正在运行
            if (Common.IsSoftWareRun())
            {
                MessageBox.Show(AutoPkgManager.Properties.Resources.SoftIsRun);
                return;
            }
            else if (Common.IsToolSoftWareRun())
            {
                MessageBox.Show(AutoPkgManager.Properties.Resources.ToolSoftIsRun);
                return;
            }

            SetProcessState(false);
            SetCurrentProcess(AutoPkgManager.Properties.Resources.InstallPackage);
            //打开对话框
            OpenFileDialog openfile = new OpenFileDialog();
            openfile.Multiselect = false;
            openfile.Title = AutoPkgManager.Properties.Resources.SelPackage;
            openfile.Filter = "*.autopkg|*.autopkg";
            if (openfile.ShowDialog() == DialogResult.OK)
            {
                _checkPkg = true;
                StartInstall(openfile.FileName);
            }
        }

        /// <summary>
        /// If unpacking fails, the progress bar and status text are reset and no InstallForm is
        /// created.
        /// </summary>
        private void StartInstall(string sPath)
        {
            //获得pack文件路径
            string sPack = sPath;
            //备份包文件到temp的文件夹中
            if (!CopyPackFile(sPack))
            {
                SetProcessState(false);
                SetCurrentProcess("");
                return;
            }

            //开始解压
            SetProcessState(true);

            //关闭对话框
            bool autoNext = false;
            // autoNext comes from the last command-line argument: the text after its last '%',
            // trimmed, must equal "1". "x%1" gives true. "1" also gives true, because with no '%'
            // LastIndexOf returns -1 and the whole string is compared.
            if (_sCmdLine == null)
            {
                Braneza.InoPro.InoLog.Log.Info("MainForm.StartInstall _sCmdLine = null");
                autoNext = false;
            }
            else
            {
                Braneza.InoPro.InoLog.Log.Info($"MainForm.StartInstall _sCmdLine.Length = {_sCmdLine.Length}");
                if (_sCmdLine.Length > 0)
                {
                    Braneza.InoPro.InoLog.Log.Info($"MainForm.StartInstall _sCmdLine.Last = {_sCmdLine[_sCmdLine.Length - 1].Substring(_sCmdLine[_sCmdLine.Length - 1].LastIndexOf("%") + 1)}");
                    if (string.Equals(_sCmdLine[_sCmdLine.Length - 1].Substring(_sCmdLine[_sCmdLine.Length - 1].LastIndexOf("%") + 1).Trim(), "1"))
                    {
                        autoNext = true;
                    }
                }
            }

            Braneza.InoPro.InoLog.Log.Info($"MainForm.StartInstall autoNext = {autoNext}");

            // InstallForm gets the original package path, the progress callback, the check flag
            // and autoNext. OnFinish is attached before ShowDialog so the list refreshes after a
            // successful install.
            InstallForm insForm = new InstallForm(sPack, new UpdateProgressEventHandler(OnInstallProgress), _checkPkg, autoNext);
            //安装状态
            insForm.OnFinish += new InstallFinishEventHandler(OnFinishInstall);
            // When InstallForm reports that it cannot be shown, the window is reset to idle
            // instead.
            if (insForm.IsCanShow())
            {
                insForm.ShowDialog();
            }
            else
            {
                SetProcessState(false);
                SetCurrentProcess("");
            }
        }

        /// <summary>
        /// Returns false only when decompression fails. The copy and rename are expected to succeed
        /// or throw.
        /// </summary>
        private bool CopyPackFile(string sSrcPackPath)
        {
            SetProcessState(true);
            //获得备份路径
            string sDesPackPath = Common.GetTempPath();
            //备份到temp文件夹中
            FileHelp.CopyFile(sSrcPackPath, sDesPackPath);
            //把.autopkg文件改为zip文件
            string strInPath = sDesPackPath + sSrcPackPath.Substring(sSrcPackPath.LastIndexOfAny(new[] { '\\', '/' }) + 1);
            // Replace changes every "autopkg" in the whole path, not only the extension, so the
            // temp path must not contain that text.
            string strPath = strInPath.Replace("autopkg", "zip");
            string strOutPath = strInPath.Replace(".autopkg", "");
            FileHelp.RenameFile(strInPath, strPath);
            //更新进度
            CompressFile.OnUpdateProgress += new UpdateProgressEventHandler(OnInstallProgress);
            // The handler is attached just for this unpack, because the static event is shared
            // with other callers.
            if (!CompressFile.DeCompressFiles(strPath, strOutPath, false))
            {
                return false;
            }
            CompressFile.OnUpdateProgress -= new UpdateProgressEventHandler(OnInstallProgress);
            SetProcessState(false);
            SetCurrentProcess("");
            return true;
        }

        /// <summary>
        /// Can be raised from worker threads, so the UI update is marshalled with Invoke. Values
        /// above 100 are clamped to 100. Before the window handle exists, updates are dropped.
        /// </summary>
        private void OnInstallProgress(object sender, UpdateProgressEventArgs e)
        {
            Action invoke = () =>
            {
                SetCurrentProcess(e.TextInfo);
                if (e.Progress > 100)
                {
                    DelProgress.ProgressBar.Value = 100;
                }
                else
                {
                    DelProgress.ProgressBar.Value = e.Progress;
                }
                // Update forces a repaint so progress stays visible while the UI thread is busy
                // with synchronous work.
                Update();
            };
            if (this.IsHandleCreated)
            {
                Invoke(invoke);
            }
        }

        /// <summary>
        /// Only a successful install rebuilds the list, again through Invoke. A failed install
        /// leaves the window as it is.
        /// </summary>
        private void OnFinishInstall(object sender, InstallFinishEventArgs e)
        {
            if (e.InstallRst)
            {
                Action invoke = () =>
                {
                    InitPackList();
                    SetProcessState(false);
                };
                if (this.IsHandleCreated)
                {
                    Invoke(invoke);
                }
            }
        }
        #endregion

        #region 软件回退或卸载
        /// <summary>
        /// The branch depends on bDelLibFlag from the last SetBtnState. Uninstall removes the
        /// selected package. Rollback uninstalls every package the SetBackVersion dialog returns,
        /// in the order it returns them.
        /// </summary>
        private void SoftwareRecover_Click(object sender, EventArgs e)
        {
            _checkAI = false;
            Braneza.InoPro.InoLog.Log.Info($"MainForm.SoftwareRecover_Click");
            if (PackageInfoTreeView.SelectedItems.Count == 0)
            {
                SetCurrentProcess("");
                MessageBox.Show(AutoPkgManager.Properties.Resources.SpecPackOption);
                return;
            }
            if (Common.IsSoftWareRun())
            {
                MessageBox.Show(AutoPkgManager.Properties.Resources.SoftIsRun);
                return;
            }
            else if (Common.IsToolSoftWareRun())
            {
                MessageBox.Show(AutoPkgManager.Properties.Resources.ToolSoftIsRun);
                return;
            }
            SetProcessState(true);
            if (bDelLibFlag)
            {
                SetCurrentProcess(AutoPkgManager.Properties.Resources.VersionUnInstall);
                // Uses the selected row's own name. A child row's name is a patch file name, not a
                // package name.
                string strSel = ((TreeListViewItem)PackageInfoTreeView.SelectedItems[0]).SubItems[1].Text;
                Package pk = PackageCacheParse.Parse()[strSel];
                UnStallPackage(pk);
                System.Threading.Thread.Sleep(100);//延时显示
            }
            else
            {
                SetCurrentProcess(AutoPkgManager.Properties.Resources.VersionRollback);
                //选择了参数包要求版本回退
                SetBackVersion backVerion = new SetBackVersion(PackageCacheParse.GetSoftwarePackage());
                backVerion.ShowDialog();
                List<Package> pkgList = backVerion.GetBackVersion();
                // A null list from the dialog ends the click here. The finish message and the list
                // refresh are skipped.
                if (pkgList == null)
                {
                    return;
                }
                foreach (Package pk in pkgList)
                {
                    Braneza.InoPro.InoLog.Log.Info($"MainForm.SoftwareRecover_Click:Name:{pk.Name},Version:{pk.Version},Type:{pk.Type}");
                    UnStallPackage(pk);
                    System.Threading.Thread.Sleep(100);//延时显示
                }
            }
            MessageBox.Show(AutoPkgManager.Properties.Resources.FinishUnInstall);
            DelProgress.ProgressBar.Value = 100;
            InitPackList();
            SetCurrentProcess("");
            SetProcessState(false);
        }

        /// <summary>
        /// When CheckProgramData finds a version change, copies every file in the target folder
        /// whose path contains "AutoShop_V" and ".opt" into the source folder. Directory.GetFiles
        /// throws if the target folder does not exist.
        /// </summary>
        private void CheckAndCopyProgramData(Package pk)
        {
            string source, target;
            if (CheckProgramData(pk, out source, out target))
            {
                string[] files = Directory.GetFiles(target);
                if (files.Length > 0)
                {
                    foreach (string file in files)
                    {
                        if (file.Contains("AutoShop_V") && file.Contains(".opt"))
                        {
                            FileHelp.CopyFile(file, source);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// LibPackage returns false. Otherwise source and target are
        /// %PROGRAMDATA%\AutoShop_V&lt;ver&gt;\ folders for DependencyVer and for the package
        /// version. They are returned only when the two versions differ.
        /// </summary>
        private bool CheckProgramData(Package pk, out string source,out string target)
        {
            source = string.Empty;
            target = string.Empty;
            if (((PackageType)Enum.Parse(typeof(PackageType), pk.Type) == PackageType.LibPackage))
                return false;
            string currentVersion = pk.DependencyVer;
            //此处截取前7个字符，是由于原来的软件版本修改之后，全部按照7个字符作为版本号进行存储
            string nextVersion = GetVersionInforamtion(pk.Version).Substring(0, 7);
            if (!string.Equals(currentVersion, nextVersion))
            {
                var ProgramData = System.Environment.ExpandEnvironmentVariables(@"%PROGRAMDATA%");
                source = $@"{ProgramData}\AutoShop_V{currentVersion}\";
                target = $@"{ProgramData}\AutoShop_V{nextVersion}\";
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Cuts at the first ".L", or, if there is none, at the first ".B". "1.0.L2" gives "1.0". A
        /// string with neither is returned unchanged.
        /// </summary>
        public string GetVersionInforamtion(string sSoftwareVersion)
        {
            if (sSoftwareVersion.Contains(".L"))
            {
                int index = sSoftwareVersion.IndexOf(".L");
                return sSoftwareVersion.Remove(index);
            }
            else if (sSoftwareVersion.Contains(".B"))
            {
                int index = sSoftwareVersion.IndexOf(".B");
                return sSoftwareVersion.Remove(index);
            }
            return sSoftwareVersion;
        }

        private void SetCurrentProcess(string sProcess)
        {
            CrrentState.Text = sProcess;
        }


        #endregion

        #region 设置进度条状态
        /// <summary>
        /// Hiding also resets the value to 0, so the next operation starts from an empty bar.
        /// </summary>
        private void SetProcessState(bool bShow)
        {
            if (bShow)
            {
                DelProgress.ProgressBar.Show();
            }
            else
            {
                DelProgress.ProgressBar.Hide();
                DelProgress.ProgressBar.Value = 0;
            }

        }
        #endregion

        #region 卸载这个版本的软件

        /// <summary>
        /// The backup is &lt;backup path&gt;&lt;version&gt;.zip and unpacks into &lt;backup
        /// path&gt;&lt;version&gt;. Its Return.xml drives UnInstallHelper. After that, the package
        /// is removed from the cache, an uninstall record is logged, and the zip and folder are
        /// deleted. Any exception shows a message box and skips the remaining steps.
        /// </summary>
        private void UnStallPackage(Package pk)
        {
            try
            {
                string sBackupPath = Common.GetBackupPath() + pk.Version + ".zip";
                string sDeCompPath = Common.GetBackupPath() + pk.Version;
                Braneza.InoPro.InoLog.Log.Info($"MainForm.UnStallPackage:{sBackupPath},{sDeCompPath}");
                SetCurrentProcess("Package: " + pk.Name + AutoPkgManager.Properties.Resources.UnInstallFile);
                System.Threading.Thread.Sleep(50);
                //解压备份包
                CompressFile.OnUpdateProgress += new UpdateProgressEventHandler(OnInstallProgress);
                Braneza.InoPro.InoLog.Log.Info($"MainForm.UnStallPackage:CompressFile.DeCompressFiles, sBackupPath={sBackupPath}, sDeCompPath={sDeCompPath}" );
                // The return value is not checked here. A failed unpack shows up as an exception
                // when Return.xml is parsed.
                CompressFile.DeCompressFiles(sBackupPath, sDeCompPath, false);
                CompressFile.OnUpdateProgress -= new UpdateProgressEventHandler(OnInstallProgress);
                //获得返回var文件
                string sBackUpXml = sDeCompPath + @"\Return.xml";
                Braneza.InoPro.InoLog.Log.Info($"MainForm.UnStallPackage:sBackUpXml:={sBackUpXml}");
                BackUpFileInfoDefine backInfo = BackupFileDataParse.Parse(sBackUpXml);
                //根据返回var进行文件卸载
                UnInstallHelper.OnUpdateProgress += new UpdateProgressEventHandler(OnInstallProgress);
                UnInstallHelper.StartUnInstall(backInfo);
                UnInstallHelper.OnUpdateProgress -= new UpdateProgressEventHandler(OnInstallProgress);
                //删除/Common/*.PKG
                PackageCacheParse.DeletePackage(pk);
                //写卸载log
                AddUnInstallLog(pk);

                //删除临时文件
                FileHelp.InitFileCnt(sBackupPath, AutoPkgManager.Properties.Resources.DeleteTemp);
                // FileHelp.InitFileCnt is called before each delete, with the status text for that
                // step.
                FileHelp.OnUpdateProgress += new UpdateProgressEventHandler(OnInstallProgress);
                FileHelp.DelFile(sBackupPath);
                //删除备份文件
                FileHelp.InitFileCnt(sBackupPath, AutoPkgManager.Properties.Resources.DeleteBKFile);
                FileHelp.DelectDir(sDeCompPath, "");
                FileHelp.OnUpdateProgress -= new UpdateProgressEventHandler(OnInstallProgress);
            }
            catch (Exception ee)
            {
                MessageBox.Show("UnStallPackage" + ee.Message);
            }
        }

        /// <summary>
        /// Writes an "UnInstall" entry stamped with the current local time as yyyy-MM-dd HH:mm:ss.
        /// </summary>
        private void AddUnInstallLog(Package pk)
        {
            //写卸载記録
            PackInfo info = new PackInfo();
            info.name = pk.Name;
            info.version = pk.Version;
            info.note = pk.Note;
            info.processType = "UnInstall";
            info.time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            InstallLogDataParse.AddPack(info);
        }

        #endregion

        //查看历史记录
        public static bool FistShowHistory = true;
        /// <summary>
        /// Install_Click sets it to true and SoftwareRecover_Click sets it to false. Being static,
        /// it is shared with any other form that reads it.
        /// </summary>
        public static bool _checkAI = true;
        public static int _HistoryClick = 0;
        public static int IsTimeClicked = 0;

        private void MainForm_Load(object sender, EventArgs e)
        {

        }

        [System.Runtime.InteropServices.DllImport("User32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);
        [System.Runtime.InteropServices.DllImport("User32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        private const int SW_SHOWNOMAL = 1;
        /// <summary>
        /// 1 is the Win32 SW_SHOWNORMAL value, which restores a minimized window before it is
        /// brought to the foreground. A null process does nothing.
        /// </summary>
        private static void HandleRunningInstance(Process instance)
        {
            if (instance != null)
            {
                ShowWindowAsync(instance.MainWindowHandle, SW_SHOWNOMAL);
                SetForegroundWindow(instance.MainWindowHandle);
            }
        }

        /// <summary>
        /// 返回已经运行的相同进程
        /// </summary>
        /// <returns></returns>
        private static Process RuningInstance()
        {
            Process currentProcess = System.Diagnostics.Process.GetCurrentProcess();
            // Returns the first process with the same process name and a different id, provided
            // the executing assembly path with '/' changed to '\' equals this process's main
            // module file name. Otherwise it returns null.
            foreach (Process process in Process.GetProcessesByName(currentProcess.ProcessName))
            {
                if ((process.Id != currentProcess.Id) && (System.Reflection.Assembly.GetExecutingAssembly().Location.Replace("/", @"\") == currentProcess.MainModule.FileName))
                {
                    return process;
                }
            }
            return null;
        }

        /// <summary>
        /// Shown runs once, after the window is first displayed, so a command-line install starts
        /// with the main window visible.
        /// </summary>
        private void MainForm_Shown(object sender, EventArgs e)
        {
            if(_sCmdLine.Length!= 0)
            RunWithArgs();
        }

        private void tsbLanguage_Click(object sender, EventArgs e)
        {
            LanguageSettingForm frm = new LanguageSettingForm();
            frm.Initialize();
            frm.ShowDialog(this);
        }

        #region 窗体设计器生成的代码
        private IContainer components = null;
        private Button Install;
        private Button SoftwareRecover;
        private GroupBox groupBox1;
        private ImageList PackImageList;
        private ToolStrip toolStrip1;
        private ToolStripButton toolStripButton1;
        private TreeListView PackageInfoTreeView;
        private ColumnHeader head;
        private ColumnHeader PackName;
        private ColumnHeader packVersion;
        private ColumnHeader PackInstallTime;
        private ColumnHeader PackNote;
        private ToolStripButton Help;
        private Button Detail;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel StatusLabel1;
        private ToolStripStatusLabel CurrentProcess;
        private ToolStripStatusLabel toolStripStatusLabel4;
        private ToolStripStatusLabel toolStripStatusLabel3;
        private ImageList BtnImageList;
        private ToolStripProgressBar DelProgress;
        private ToolStripStatusLabel toolStripStatusLabel1;
        private ToolStripStatusLabel CrrentState;
        private ToolStripButton tsbLanguage;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Column order here fixes the SubItems indexes used above: head is 0, PackName 1,
        /// packVersion 2, time 3, note 4. BtnImageList images 0 and 1 are the ones SetBtnState
        /// selects.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            System.Windows.Forms.TreeListViewItemCollection.TreeListViewItemCollectionComparer treeListViewItemCollectionComparer1 = new System.Windows.Forms.TreeListViewItemCollection.TreeListViewItemCollectionComparer();
            this.Install = new System.Windows.Forms.Button();
            this.SoftwareRecover = new System.Windows.Forms.Button();
            this.BtnImageList = new System.Windows.Forms.ImageList(this.components);
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.PackageInfoTreeView = new System.Windows.Forms.TreeListView();
            this.head = new System.Windows.Forms.ColumnHeader();
            this.PackName = new System.Windows.Forms.ColumnHeader();
            this.packVersion = new System.Windows.Forms.ColumnHeader();
            this.PackInstallTime = new System.Windows.Forms.ColumnHeader();
            this.PackNote = new System.Windows.Forms.ColumnHeader();
            this.PackImageList = new System.Windows.Forms.ImageList(this.components);
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
            this.tsbLanguage = new System.Windows.Forms.ToolStripButton();
            this.Help = new System.Windows.Forms.ToolStripButton();
            this.Detail = new System.Windows.Forms.Button();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.StatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.CurrentProcess = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel4 = new System.Windows.Forms.ToolStripStatusLabel();
            this.CrrentState = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel3 = new System.Windows.Forms.ToolStripStatusLabel();
            this.DelProgress = new System.Windows.Forms.ToolStripProgressBar();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.groupBox1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // Install
            // 
            resources.ApplyResources(this.Install, "Install");
            this.Install.Name = "Install";
            this.Install.UseVisualStyleBackColor = true;
            this.Install.Click += new System.EventHandler(this.Install_Click);
            // 
            // SoftwareRecover
            // 
            resources.ApplyResources(this.SoftwareRecover, "SoftwareRecover");
            this.SoftwareRecover.ImageList = this.BtnImageList;
            this.SoftwareRecover.Name = "SoftwareRecover";
            this.SoftwareRecover.UseVisualStyleBackColor = true;
            this.SoftwareRecover.Click += new System.EventHandler(this.SoftwareRecover_Click);
            // 
            // BtnImageList
            // 
            this.BtnImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("BtnImageList.ImageStream")));
            this.BtnImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.BtnImageList.Images.SetKeyName(0, "版本回退.png");
            this.BtnImageList.Images.SetKeyName(1, "卸载.png");
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.PackageInfoTreeView);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // PackageInfoTreeView
            // 
            resources.ApplyResources(this.PackageInfoTreeView, "PackageInfoTreeView");
            this.PackageInfoTreeView.AutoArrange = false;
            this.PackageInfoTreeView.BackColor = System.Drawing.Color.WhiteSmoke;
            this.PackageInfoTreeView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.head,
            this.PackName,
            this.packVersion,
            this.PackInstallTime,
            this.PackNote});
            treeListViewItemCollectionComparer1.Column = 0;
            treeListViewItemCollectionComparer1.SortOrder = System.Windows.Forms.SortOrder.None;
            this.PackageInfoTreeView.Comparer = treeListViewItemCollectionComparer1;
            this.PackageInfoTreeView.ExpandMethod = System.Windows.Forms.TreeListViewExpandMethod.EntireItemDbleClick;
            this.PackageInfoTreeView.GridLines = true;
            this.PackageInfoTreeView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.PackageInfoTreeView.HideSelection = false;
            this.PackageInfoTreeView.MultiSelect = false;
            this.PackageInfoTreeView.Name = "PackageInfoTreeView";
            this.PackageInfoTreeView.SmallImageList = this.PackImageList;
            this.PackageInfoTreeView.Sorting = System.Windows.Forms.SortOrder.None;
            this.PackageInfoTreeView.UseCompatibleStateImageBehavior = false;
            this.PackageInfoTreeView.SelectedIndexChanged += new System.EventHandler(this.PackageInfoTreeView_SelectedIndexChanged);
            // 
            // head
            // 
            resources.ApplyResources(this.head, "head");
            // 
            // PackName
            // 
            resources.ApplyResources(this.PackName, "PackName");
            // 
            // packVersion
            // 
            resources.ApplyResources(this.packVersion, "packVersion");
            // 
            // PackInstallTime
            // 
            resources.ApplyResources(this.PackInstallTime, "PackInstallTime");
            // 
            // PackNote
            // 
            resources.ApplyResources(this.PackNote, "PackNote");
            // 
            // PackImageList
            // 
            this.PackImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("PackImageList.ImageStream")));
            this.PackImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.PackImageList.Images.SetKeyName(0, "工程升级包.png");
            this.PackImageList.Images.SetKeyName(1, "软件升级包.png");
            this.PackImageList.Images.SetKeyName(2, "版本回退.ico");
            this.PackImageList.Images.SetKeyName(3, "卸载.ico");
            // 
            // toolStrip1
            // 
            this.toolStrip1.BackColor = System.Drawing.SystemColors.ControlLight;
            resources.ApplyResources(this.toolStrip1, "toolStrip1");
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton1,
            this.tsbLanguage,
            this.Help});
            this.toolStrip1.Name = "toolStrip1";
            // 
            // toolStripButton1
            // 
            resources.ApplyResources(this.toolStripButton1, "toolStripButton1");
            this.toolStripButton1.Name = "toolStripButton1";
            this.toolStripButton1.Click += new System.EventHandler(this.toolStripButton1_Click);
            // 
            // tsbLanguage
            // 
            resources.ApplyResources(this.tsbLanguage, "tsbLanguage");
            this.tsbLanguage.Name = "tsbLanguage";
            this.tsbLanguage.Click += new System.EventHandler(this.tsbLanguage_Click);
            // 
            // Help
            // 
            resources.ApplyResources(this.Help, "Help");
            this.Help.Name = "Help";
            this.Help.Click += new System.EventHandler(this.Help_Click);
            // 
            // Detail
            // 
            resources.ApplyResources(this.Detail, "Detail");
            this.Detail.Name = "Detail";
            this.Detail.UseVisualStyleBackColor = true;
            this.Detail.Click += new System.EventHandler(this.Detail_Click);
            // 
            // statusStrip1
            // 
            resources.ApplyResources(this.statusStrip1, "statusStrip1");
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.StatusLabel1,
            this.CurrentProcess,
            this.toolStripStatusLabel4,
            this.CrrentState,
            this.toolStripStatusLabel3,
            this.DelProgress,
            this.toolStripStatusLabel1});
            this.statusStrip1.Name = "statusStrip1";
            // 
            // StatusLabel1
            // 
            resources.ApplyResources(this.StatusLabel1, "StatusLabel1");
            this.StatusLabel1.Name = "StatusLabel1";
            // 
            // CurrentProcess
            // 
            resources.ApplyResources(this.CurrentProcess, "CurrentProcess");
            this.CurrentProcess.Name = "CurrentProcess";
            // 
            // toolStripStatusLabel4
            // 
            this.toolStripStatusLabel4.Name = "toolStripStatusLabel4";
            resources.ApplyResources(this.toolStripStatusLabel4, "toolStripStatusLabel4");
            // 
            // CrrentState
            // 
            resources.ApplyResources(this.CrrentState, "CrrentState");
            this.CrrentState.Name = "CrrentState";
            // 
            // toolStripStatusLabel3
            // 
            resources.ApplyResources(this.toolStripStatusLabel3, "toolStripStatusLabel3");
            this.toolStripStatusLabel3.Name = "toolStripStatusLabel3";
            // 
            // DelProgress
            // 
            resources.ApplyResources(this.DelProgress, "DelProgress");
            this.DelProgress.Name = "DelProgress";
            this.DelProgress.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            // 
            // toolStripStatusLabel1
            // 
            resources.ApplyResources(this.toolStripStatusLabel1, "toolStripStatusLabel1");
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            // 
            // MainForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlLight;
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.Detail);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.SoftwareRecover);
            this.Controls.Add(this.Install);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "MainForm";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.Shown += new System.EventHandler(this.MainForm_Shown);
            this.groupBox1.ResumeLayout(false);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
        
    }
}
