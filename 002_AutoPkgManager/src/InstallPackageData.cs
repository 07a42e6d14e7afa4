/*
 * Installs an unpacked update package into the software's install folder, first backing up
 * whatever it will overwrite or delete so the change can be undone. StartInstall holds the
 * instance lock and calls InitData, which resolves the install, backup and Return paths from the
 * ini data. InstallFile then builds the FilesInfo list from the package folder, backs each entry
 * up, copies or merges files into place, runs listed batch files, and ends with InstallFinish,
 * which writes the backup record, cache entry and log, zips the backup and deletes the temporary
 * folders. The backup list must be complete before BackUpFile runs, because the package record and
 * the backup definition size their arrays from its count on first use. Progress goes out through
 * OnUpdateProcess, and the result goes out through OnInstallFinish; StopInstall raises a flag that
 * the loops check between entries, and a stop undoes the work done so far.
 */
using Braneza.InoPro.InoLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace AutoPkgManager
{
    /// <summary>
    /// Lists are created only when null and never cleared, so a second StartInstall on the same
    /// instance appends to the entries of the first run.
    /// </summary>
    class InstallPackageData
    {
        /// <summary>
        /// Held by StartInstall for the whole InitData and InstallFile sequence, so a second
        /// StartInstall on another thread waits until the first run ends.
        /// </summary>
        private object _InstallDataLock = new object();
        private IniData _IniData;
        /// <summary>
        /// Parsed from the default definition in InitData, then replaced in GetBackupFileInfoList
        /// when the package ships its own InstallFileDirectory.xml or DeleteFileDirectory.xml.
        /// </summary>
        private InstallDirectoryDefine _InstallDirDefine;
        private System.Text.StringBuilder _sbInstallNote;

        /// <summary>
        /// Mapping for the ini platform type from the default definition; GetBackupFileInfoList
        /// uses it when _Plat1 is null, and its null checks pick the install path for folder
        /// entries.
        /// </summary>
        private Plat _Plat;
        /// <summary>
        /// Mapping taken from the package's InstallFileDirectory.xml; when present, it decides
        /// every install path ahead of _Plat.
        /// </summary>
        private Plat _Plat1;
        /// <summary>
        /// Entries from the package's DeleteFileDirectory.xml; each DesPath that exists under the
        /// install root becomes a delete entry.
        /// </summary>
        private Plat _DeletePlat;

        private string _sUpdatePath;          //升级资料路径
        private string _sInstallPathHead;     //安装目录
        private string _sBackupPath;          //升级备份的资料路径
        /// <summary>
        /// SaveBackupXmlFile appends ".xml" to this path, so the backup definition lands beside the
        /// folder, e.g. "...\V1\Return" gives "...\V1\Return.xml".
        /// </summary>
        private string _sBackupFilePath;      //升级备份的资料+Return

        /// <summary>
        /// List position is the index into the package record's PtFiles array, and parents are
        /// added before their contents, so backup and rollback see folders first.
        /// </summary>
        private List<FilesInfo> _BackupFileInfoList;    //需要备份的文件
        private List<LicenseFile> _LicenseFileList;     //升级包中的license文件集合

        private BackUpFileInfoDefine _BkFileInfoDefine;
        private Package _Package;

        private bool _bFinishBackup;
        private bool _bFinishInstall;
        /// <summary>
        /// Checked at the top of each entry in BackUpFile's two loops and in InstallFile's copy
        /// loop; setting it after those loops have finished has no effect.
        /// </summary>
        private bool _bStopInstall;
        private bool _bIsChinese;

        public event UpdateProgressEventHandler OnUpdateProcess;
        public event InstallFinishEventHandler OnInstallFinish;
        /// <summary>
        /// Only stores the inputs; nothing is read from disk until StartInstall calls InitData.
        /// </summary>
        public InstallPackageData(IniData iniData, string updatePath)
        {
            _IniData = iniData;
            _sUpdatePath = updatePath;
            _bStopInstall = false;
        }

        /// <summary>
        /// With no ini data or an empty update path, it returns without raising OnInstallFinish.
        /// Exceptions from InitData, such as a failed Enum.Parse, are swallowed here, and no finish
        /// event is raised for them either.
        /// </summary>
        public void StartInstall()
        {
            if (_IniData == null || string.IsNullOrEmpty(_sUpdatePath) )
            {
                return;
            }
            try
            {
                // Entered inside the try so that the finally releases the lock on every path,
                // including the early return from the catch.
                EnterDataLock();
                InitData();
                InstallFile();
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                LeaveDataLock();
            }
        }

        /// <summary>
        /// Must be paired with EnterDataLock on the same thread; Monitor.Exit throws
        /// SynchronizationLockException if the caller does not hold the lock.
        /// </summary>
        public void LeaveDataLock()
        {
            System.Threading.Monitor.Exit(_InstallDataLock);
        }

        public void EnterDataLock()
        {
            System.Threading.Monitor.Enter(_InstallDataLock);
        }

        /// <summary>
        /// InstallFile depends on this having run first: it sets the note builder, both mappings
        /// and every backup path. The version is appended to GetBackupPath's result directly, so
        /// any separator has to come from that result; for a backup root "C:\Bk\" and version "V1",
        /// this gives "C:\Bk\V1" and "C:\Bk\V1\Return".
        /// </summary>
        private void InitData()
        {
            _InstallDirDefine = InstallDirectoryParse.Parse();
            _sbInstallNote = new System.Text.StringBuilder();

            _Plat = _InstallDirDefine[_IniData.PlatType];
            _sInstallPathHead = Common.GetSoftFilePath();
            _sBackupPath = Common.GetBackupPath() + _IniData.SoftwareVersion;
            _sBackupFilePath = _sBackupPath + @"\Return";

            // Enum.Parse throws ArgumentException for a string that is neither a name nor a number
            // of PackageType. Library packages key their backup folder by LibVersion instead of
            // SoftwareVersion.
            if ( (PackageType)Enum.Parse(typeof(PackageType), _IniData.PackageType) == PackageType.LibPackage)
            {
                _sBackupPath = Common.GetBackupPath() + _IniData.LibVersion;
                _sBackupFilePath = _sBackupPath+@"\Return";
            }
        }

        /// <summary>
        /// Takes the file name only and returns the digits after a capital V that have at least one
        /// dot part, without the V. For example, "Tool_V1.2.30.zip" gives "1.2.30", while
        /// "Tool_V5.zip" fails the match and returns null.
        /// </summary>
        public static string GetFdFileName(string fdfilename)
        {
            var match = System.Text.RegularExpressions.Regex.Match(Path.GetFileName(fdfilename), @"V(\d+(?:\.\d+)+)");
            if (!match.Success)
                return null;

            return match.Groups[1].Value;
        }

        /// <summary>
        /// Cuts the string at the first ".L", and only if there is none, at the first ".B"; for
        /// example "3.05.020.L1" gives "3.05.020", and "1.B2.L3" gives "1.B2". A null argument
        /// throws NullReferenceException.
        /// </summary>
        public static string GetVersionInforamtion(string sSoftwareVersion)
        {
            if (sSoftwareVersion.Contains(".L"))
            {
                var index = sSoftwareVersion.IndexOf(".L");
                return sSoftwareVersion.Remove(index);
            }
            else if (sSoftwareVersion.Contains(".B"))
            {
                var index = sSoftwareVersion.IndexOf(".B");
                return sSoftwareVersion.Remove(index);
            }
            else
            {
                return sSoftwareVersion;
            }
        }

        /// <summary>
        /// Returns true with versioned ProgramData folder paths when the old and new versions
        /// differ, and always returns false for library packages. For a profile "P(V3.05.010)" and
        /// SoftwareVersion "3.05.020.L1", it compares "3.05.010" with "3.05.020" and returns both
        /// folder paths.
        /// </summary>
        private bool MustCopyProgramData(IniData iniData, out string source, out string target)
        {
            source = string.Empty;
            target = string.Empty;
            if ((PackageType)Enum.Parse(typeof(PackageType), iniData.PackageType) == PackageType.LibPackage)
                return false;
            string oldprofilename = GetOldProfileName();
            // Reads exactly the 8 characters after "(V" and throws ArgumentOutOfRangeException if
            // fewer remain. Without "(V", IndexOf gives -1, so reading starts at index 1.
            string oldsoftwareversion = oldprofilename.Substring(oldprofilename.IndexOf("(V") + 2, 8);
            var depver = iniData.DependencyVer;
            // The version read from the installed profile wins over the DependencyVer in the ini
            // data.
            if (oldsoftwareversion != depver) depver = oldsoftwareversion;
            string version = GetVersionInforamtion(iniData.SoftwareVersion).Substring(0, 8);

            if (!string.Equals(depver, version))
            {
                var programData = Environment.ExpandEnvironmentVariables("%PROGRAMDATA%");
                source = string.Format(programData + @"\AutoShop_V{0}\", depver);
                target = string.Format(programData + @"\AutoShop_V{0}\", version);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Directory.Delete without the recursive flag removes only an empty folder; a non-empty
        /// target raises IOException, which is logged, and the copy then runs into the existing
        /// folder.
        /// </summary>
        private void CheckAndCopyProgramData()
        {
            if (MustCopyProgramData(_IniData, out string source, out string target))
            {
                if (Directory.Exists(target))
                {
                    try
                    {
                        Directory.Delete(target);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, $@"InstallPackageData.CheckAndCopyProgramData:Directory.Delete{target}");
                    }
                }

                FileHelp.CopyDirectory(source, target, true);
            }
        }

        private bool MustCopyRoaming(IniData iniData, out string source, out string target, out string target1)
        {
            source = string.Empty;
            target = string.Empty;
            target1 = string.Empty;
            if ((PackageType)Enum.Parse(typeof(PackageType), iniData.PackageType) == PackageType.LibPackage)
                return false;
            string oldprofilename = GetOldProfileName();
            string oldsoftwareversion = oldprofilename.Substring(oldprofilename.IndexOf("(V") + 2, 8);
            var depver = iniData.DependencyVer;
            if (oldsoftwareversion != depver) depver = oldsoftwareversion;
            var version = GetVersionInforamtion(iniData.SoftwareVersion);
            var depopt = depver.Remove(depver.LastIndexOf(".")) + ".opt";
            var opt = version.Substring(0, 6) + ".opt";
            var ver = version.Substring(0, 8);
            if (!string.Equals(depver, ver))
            {
                string appdata = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

                // Drops the last segment of ApplicationData and appends "\Roaming"; on the
                // standard Windows layout, this gives back the same folder.
                string roaming = appdata.Substring(0, appdata.LastIndexOf(@"\")) + @"\Roaming";
                if (Directory.Exists(roaming))
                {
                    source = string.Format(roaming + @"\AutoShop_V{0}\AutoShop_V{1}", depver, depopt);
                    target = string.Format(roaming + @"\AutoShop_V{0}\", ver);
                    target1 = string.Format(roaming + @"\AutoShop_V{0}\AutoShop_V{1}", ver, opt);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Copies only the single option file, overwriting the target; File.Copy throws
        /// FileNotFoundException when the source file is missing, and the exception reaches the
        /// caller.
        /// </summary>
        private void CheckAndCopyRoaming()
        {
            if (MustCopyRoaming(_IniData, out string source, out string target, out string target1))
            {
                if (!Directory.Exists(target))
                {
                    Directory.CreateDirectory(target);
                }
                File.Copy(source, target1, true);
            }
        }

        /// <summary>
        /// Uses the fields set by InitData, so calling it directly without StartInstall leaves
        /// those paths and the note builder null.
        /// </summary>
        public void InstallFile()
        {
            // A missing package folder is reported as 100% with the "no package" text and a failed
            // finish, and nothing is backed up.
            if (!Directory.Exists(_sUpdatePath))
            {
                SetProgress(100, Properties.Resources.strNoPackage);
                if (OnInstallFinish != null)
                {
                    OnInstallFinish(this, new InstallFinishEventArgs(false));
                }
                return;
            }

            try
            {
                // The list has to be complete before BackUpFile, because SavePackageInfo and
                // SaveBkFileInfo size their arrays from its count on their first call.
                GetBackupFileInfoList();
                Log.Info("InstallFile: GetBackupFileInfoList success");

                BackUpFile();
                Log.Info("InstallFile: BackUpFile success");

                _bFinishBackup = true;
                int nIndex = 0;
                int nCount = _BackupFileInfoList.Count;
                foreach (FilesInfo fi in _BackupFileInfoList)
                {
                    if (_bStopInstall)
                    {
                        StopInstallFile();
                        return;
                    }
                    nIndex++;
                    // File.Exists is false for folders and for delete entries, whose source is the
                    // install path that BackUpFile already removed, so those entries only advance
                    // nIndex.
                    if (File.Exists(fi.sUpdatePath))
                    {
                        if ((File.GetAttributes(fi.sUpdatePath) & FileAttributes.Directory) == FileAttributes.Directory)
                        {
                            if (nCount > 0)
                            {
                                // The percentage uses integer division; for example, the 3rd of 12
                                // entries gives 300 / 12 = 25.
                                SetProgress((int)((nIndex * 100) / nCount), fi.sFileName);
                            }
                            System.Threading.Thread.Sleep(100);
                        }
                        else
                        {
                            // Merging applies only when "Option" is a whole path segment, with a
                            // backslash on both sides after normalising slashes; otherwise
                            // continue skips the entry with no copy, note or progress. Slash
                            // replacement keeps the length, so the index found in the raw path
                            // still lines up.
                            if (fi.sUpdatePath.Contains("Option"))
                            {
                                int index = fi.sUpdatePath.IndexOf("Option");
                                string path1 = fi.sUpdatePath.Replace('/', '\\').Substring(index - 1, 1);
                                string path2 = fi.sUpdatePath.Replace('/', '\\').Substring(index + 6, 1);
                                if (!(path1 == "\\" && path2 == "\\")) continue;
                                // The ordinal Replace swaps every lowercase "opt" in the path and
                                // leaves the capitalised "Option" folder name intact; for example
                                // "...\Option\a.opt" becomes "...\Option\a.xml".
                                string sUpdateFileDirNew = fi.sUpdatePath.Replace("opt", "xml");
                                FileHelp.RenameFile(fi.sUpdatePath, sUpdateFileDirNew);
                                string sInstallFilePathNew = fi.sInstallPath.Replace("opt", "xml");
                                FileHelp.RenameFile(fi.sInstallPath, sInstallFilePathNew);

                                // Both files are parsed under the .xml name, the update data is
                                // merged into the installed data, and the installed file is saved
                                // in place. Both files are then renamed back to their original
                                // names, so the package copy itself is never copied over.
                                OptDataDefine updateOpt = OptDataParse.Parse(sUpdateFileDirNew);
                                OptDataDefine InstallOpt = OptDataParse.Parse(sInstallFilePathNew);
                                OptDataParse.SynNewOptDataFile(InstallOpt, updateOpt);
                                OptDataParse.SaveOptData(sInstallFilePathNew, InstallOpt);
                                FileHelp.RenameFile(sInstallFilePathNew, fi.sInstallPath);
                                FileHelp.RenameFile(sUpdateFileDirNew, fi.sUpdatePath);
                            }
                            else
                            {
                                // The destination passed is the folder part of the install path;
                                // for example "C:\Soft\bin\a.dll" gives "C:\Soft\bin".
                                FileHelp.CopyFile(fi.sUpdatePath, fi.sInstallPath.Remove(fi.sInstallPath.LastIndexOfAny(new[] { '\\', '/' })));
                            }
                            SetInstallNote(fi.sBackupPath, fi.sInstallPath);

                            // The progress text is the Install resource followed by the last
                            // segment of the backup path, which is the file name.
                            string nProgressTxt = Properties.Resources.Install + fi.sBackupPath.Substring(fi.sBackupPath.LastIndexOf(@"\") + 1);
                            if (nCount > 0)
                            {
                                SetProgress((int)((nIndex * 100) / nCount), nProgressTxt);
                            }
                        }
                    }
                }

                //install build tool
                var externalCompilerInstall = new ExternalCompilerInstall();
                // The handler is detached only when InstallExternalCompileTool returns normally;
                // if it throws, the exception goes to the catch below and the handler stays
                // attached.
                externalCompilerInstall.TargzPkgHandle.ProgressChanged += SetProgress;
                externalCompilerInstall.InstallExternalCompileTool(ExternalCompilerInstall.PickExternalCompileInfo(_BackupFileInfoList));
                externalCompilerInstall.TargzPkgHandle.ProgressChanged -= SetProgress;
                //exe bat-
                if (_BackupFileInfoList != null && _BackupFileInfoList.Count > 0)
                {
                    const string BatchFolderName = "Batch";
                    const string batchExeConfigFile = "BatchExeConfig.xml";
                    // Matches only a config file whose install path's parent folder is named
                    // "Batch". It reads the installed copy, so this has to run after the copy
                    // loop.
                    var ExeExistInList = _BackupFileInfoList.Where(x => x.sFileName.EndsWith(batchExeConfigFile)).Where(x => Path.GetFileName(Path.GetDirectoryName(x.sInstallPath)).Equals(BatchFolderName));

                    if (ExeExistInList != null && ExeExistInList.Count() > 0)
                    {
                        // Only the first matching config is read, even if several entries match.
                        var batFiles = GetExebatFilesFromConfig(ExeExistInList.First().sInstallPath);

                        foreach (var batFile in batFiles)
                        {
                            // Each name from the config is matched as a suffix, so "a.bat" also
                            // runs "xa.bat", and every matching entry in a Batch folder runs in
                            // list order.
                            var ExebatExistInList = _BackupFileInfoList.Where(x => x.sFileName.EndsWith(batFile)).Where(x => Path.GetFileName(Path.GetDirectoryName(x.sInstallPath)).Equals(BatchFolderName));

                            if (ExebatExistInList != null && ExebatExistInList.Count() > 0)
                            {
                                foreach (var fi in ExebatExistInList)
                                {
                                    InstallController.ExeBatFile(fi.sInstallPath);
                                }
                            }
                        }

                    }
                }

                // _BkFileInfoDefine is created in SaveBkFileInfo; with an empty backup list it is
                // still null here, and the resulting exception is reported as a failure by the
                // catch below.
                if (_BkFileInfoDefine.PackageType != "1")
                {
                    string sSoftpath = Common.GetSoftFilePath();
                    string sProfileName = _BkFileInfoDefine.NewProfileName;
                    Common.SetDefaultOpenMethod(sSoftpath, sProfileName);//set last used profile
                }
                // Runs after every file step and before InstallFinish, so a failure in any earlier
                // step leaves this registry value unwritten.
                SetCommonCMD();

                System.Threading.Thread.Sleep(100);
                _bFinishInstall = true;
                InstallFinish();
            }
            catch (Exception ex)
            {
                SetProgress(100, ex.Message);
                if (OnInstallFinish != null)
                {
                    OnInstallFinish(this, new InstallFinishEventArgs(false));
                }
            }
        }


        /// <summary>
        /// Under HKCU, it sets the Windows compatibility layer RUNASADMIN for the main executable
        /// in the install folder, which makes that executable request elevation when it starts.
        /// </summary>
        private void SetCommonCMD()
        {
            using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows NT\CurrentVersion\AppCompatFlags"))
            {
                var installPath = Common.GetSoftFilePath() + "\\AutoShop.exe";
                var layers = key.CreateSubKey("Layers");
                var value = "RUNASADMIN";
                layers.SetValue(installPath, value, Microsoft.Win32.RegistryValueKind.String);
            }
        }

        /// <summary>
        /// With XmlResolver set to null, external DTDs and entities are not fetched.
        /// SelectNodes("BatchFile") takes only direct children of the root, and duplicates are kept
        /// once in first-seen order; for example, a.bat, a.bat, b.bat gives [a.bat, b.bat].
        /// </summary>
        private List<string> GetExebatFilesFromConfig(string batchExeConfigFile)
        {
            var xmldoc = new XmlDocument();
            xmldoc.XmlResolver = null;
            xmldoc.Load(batchExeConfigFile);
            var nodeList = xmldoc.DocumentElement.SelectNodes("BatchFile");
            var batchFileList = new List<string>();
            foreach (XmlNode item in nodeList)
            {
                if (!batchFileList.Contains(item.InnerText))
                {
                    batchFileList.Add(item.InnerText);
                }
            }
            return batchFileList;
        }

        /// <summary>
        /// Runs two passes. The first pass reads only the top-level directory XML files, which set
        /// _Plat1 or _DeletePlat and add the delete entries. The second pass maps every folder and
        /// file to an install path. The first pass must come first, because the second pass chooses
        /// between _Plat1 and _Plat.
        /// </summary>
        private void GetBackupFileInfoList()
        {
            if (!Directory.Exists(_sBackupFilePath))
            {
                // The Return folder is created before any entry is built, because
                // Directory.GetParent is called on backup paths below it.
                Directory.CreateDirectory(_sBackupFilePath);
            }
            if (_BackupFileInfoList == null)
            {
                _BackupFileInfoList = new List<FilesInfo>();
            }

            foreach (string sTopPath in Directory.GetFiles(_sUpdatePath))
            {
                string sName = sTopPath.Substring(sTopPath.LastIndexOfAny(new[] { '\\', '/' }) + 1);
                if (sName == "InstallFileDirectory.xml")
                {
                    _InstallDirDefine = InstallDirectoryParse.Parse(sTopPath);
                    _Plat1 = _InstallDirDefine[_IniData.PlatType];

                    FilesInfo fi1 = new FilesInfo();
                    fi1.sFileName = sTopPath.Substring(sTopPath.LastIndexOfAny(new[] { '\\', '/' }) + 1);
                    fi1.sUpdatePath = sTopPath;
                    fi1.sInstallPath = _sInstallPathHead + @"\" + @"AutoPkgManager\" + @"InstallFileDirectory.xml";
                    fi1.sBackupPath = sTopPath.Replace(_sUpdatePath, _sBackupFilePath);
                    fi1.sParentPath = Directory.GetParent(fi1.sBackupPath).FullName;
                    fi1.bFile = true;
                    fi1.bIsDelete = false;
                    fi1.bIsNew = false;
                    _BackupFileInfoList.Add(fi1);
                    AddLicenseFileList(fi1);
                }
                else if (sName == "DeleteFileDirectory.xml")
                {
                    _InstallDirDefine = InstallDirectoryParse.Parse(sTopPath);
                    _DeletePlat = _InstallDirDefine[_IniData.PlatType];

                    FilesInfo fi1 = new FilesInfo();
                    fi1.sFileName = sTopPath.Substring(sTopPath.LastIndexOfAny(new[] { '\\', '/' }) + 1);
                    fi1.sUpdatePath = sTopPath;
                    fi1.sInstallPath = _sInstallPathHead + @"\" + @"AutoPkgManager\" + @"DeleteFileDirectory.xml";
                    fi1.sBackupPath = sTopPath.Replace(_sUpdatePath, _sBackupFilePath);
                    fi1.sParentPath = Directory.GetParent(fi1.sBackupPath).FullName;
                    fi1.bFile = true;
                    fi1.bIsDelete = false;
                    fi1.bIsNew = true;
                    _BackupFileInfoList.Add(fi1);
                    AddLicenseFileList(fi1);

                    // Delete entries use the install path as their update path too; names that
                    // exist as neither a file nor a folder are skipped.
                    for (int i = 0; i < _DeletePlat.FileDirectorys.Length; i++)
                    {
                        string def_path = string.Empty;
                        def_path = _sInstallPathHead + @"\" + _DeletePlat.FileDirectorys[i].DesPath;

                        if (File.Exists(def_path))
                        {
                            AddFileInfoToBackupList(def_path, def_path, true, true);
                        }
                        else if (Directory.Exists(def_path))
                        {
                            AddFileInfoToBackupList(def_path, def_path, false, true);
                        }
                    }
                }
            }

            foreach (string sSelfPath in Directory.GetFileSystemEntries(_sUpdatePath))
            {
                //Do not record yourself to prevent exception when returning
                if (sSelfPath.Replace('/', '\\').EndsWith(@"UpdatePackage\AutoPkgManager"))
                {
                    continue;
                }
                if ((File.GetAttributes(sSelfPath) & FileAttributes.Directory) == FileAttributes.Directory)//Calculate relative paths
                {
                    string sPath = sSelfPath.Substring(sSelfPath.LastIndexOfAny(new[] { '\\', '/' }) + 1);
                    string sInstallPath = string.Empty;
                    if (sPath == "Option")
                    {
                        string sTempPath = Common.GetTempPath();
                        // The profile name becomes a folder under ApplicationData, with "(" turned
                        // into "_" and ")" dropped; for example "Name(V1.2)" gives "Name_V1.2".
                        sInstallPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + _IniData.ProfileName.Replace("(", "_").Replace(")", "");
                        AddFileInfoToBackupList(sSelfPath, sInstallPath, false, false);
                    }
                    else
                    {
                        // Any folder name without a dot must have an entry in whichever mapping is
                        // used, because .DesPath is read from the indexer result directly.
                        if (_Plat1 != null)
                        {
                            sInstallPath = _sInstallPathHead + @"\" + _Plat1[sPath].DesPath;
                        }
                        else
                        {
                            if (sPath.Contains("."))
                            {
                                sInstallPath = _sInstallPathHead;
                            }
                            else
                            {
                                sInstallPath = _sInstallPathHead + @"\" + _Plat[sPath].DesPath;
                            }
                        }

                        // When the default mapping knows the folder, the folder entry itself
                        // points at the install root; its contents still use sInstallPath through
                        // GetBackUpFileInfo below.
                        if (_Plat[sPath] == null)
                        {
                            AddFileInfoToBackupList(sSelfPath, sInstallPath, false, false);
                        }
                        else
                        {
                            AddFileInfoToBackupList(sSelfPath, _sInstallPathHead, false, false);
                        }
                    }
                    GetBackUpFileInfo(sSelfPath, sInstallPath);

                    //add setting files except profile file
                    if (sPath == "Settings")
                    {
                        // This also records the user's current .keyb, .menu and .tbar files, with
                        // the same path as source and target, so BackUpFile copies them to Return
                        // before its second loop deletes them.
                        sInstallPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\" + _IniData.ProfileName.Replace("(", "_").Replace(")", "");
                        foreach (string sFilePath in Directory.GetFileSystemEntries(sInstallPath))
                        {
                            if (sFilePath.Contains(".keyb") || sFilePath.Contains(".menu") || sFilePath.Contains(".tbar"))
                            {
                                FilesInfo fiSetting = new FilesInfo();
                                fiSetting.sFileName = sFilePath.Substring(sFilePath.LastIndexOfAny(new[] { '\\', '/' }) + 1);
                                fiSetting.sUpdatePath = sFilePath;
                                fiSetting.sInstallPath = sFilePath;
                                fiSetting.sBackupPath = sFilePath.Replace(sInstallPath, _sBackupFilePath);
                                fiSetting.sParentPath = Directory.GetParent(fiSetting.sBackupPath).FullName;
                                fiSetting.bFile = true;
                                fiSetting.bIsDelete = false;
                                fiSetting.bIsNew = false;
                                _BackupFileInfoList.Add(fiSetting);
                                AddLicenseFileList(fiSetting);
                            }
                        }
                    }
                }
                else
                {
                    // Top-level files are added with bIsAdd, so their backup path mirrors the
                    // install layout rather than the package layout.
                    string sFileName = sSelfPath.Substring(sSelfPath.LastIndexOfAny(new[] { '\\', '/' }) + 1);
                    if (sFileName != "InstallFileDirectory.xml" && sFileName != "DeleteFileDirectory.xml")
                    {
                        string sInstallPath = string.Empty;
                        if (_Plat1 != null)
                        {
                            sInstallPath = _sInstallPathHead + @"\" + _Plat1[sFileName].DesPath;
                        }
                        else
                        {
                            if (sFileName.Contains("."))
                            {
                                sInstallPath = _sInstallPathHead + @"\" + sFileName;
                            }
                            else
                            {
                                sInstallPath = _sInstallPathHead + @"\" + _Plat[sFileName].DesPath;
                            }
                        }

                        if (_Plat[sFileName] == null)
                        {
                            AddFileInfoToBackupList(sSelfPath, sInstallPath, true, false, true);
                        }
                        else
                        {
                            AddFileInfoToBackupList(sSelfPath, sInstallPath, true, false, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks the tree recursively; each target is the destination part plus the entry path with
        /// the source prefix removed. For example, source "C:\Upd\bin" and entry
        /// "C:\Upd\bin\sub\a.dll" with part "C:\Soft\bin" give "C:\Soft\bin\sub\a.dll". A folder is
        /// added before its contents.
        /// </summary>
        private void GetBackUpFileInfo(string sSrcPath, string sDesPathPart, bool bIsDelete = false)
        {
            foreach (string sInfo in Directory.GetFileSystemEntries(sSrcPath))
            {
                FileAttributes attr = File.GetAttributes(sInfo);
                string sDesPath = sDesPathPart + sInfo.Replace(sSrcPath, "");

                if ((attr & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    AddFileInfoToBackupList(sInfo, sDesPath, false, bIsDelete);
                    GetBackUpFileInfo(sInfo, sDesPath, bIsDelete);
                }
                else
                {
                    AddFileInfoToBackupList(sInfo, sDesPath, true, bIsDelete);
                }
            }
        }

        /// <summary>
        /// bIsNew is true only when nothing exists at the install path while the list is being
        /// built. That flag makes the record say Install rather than Overwrite, and it decides
        /// whether rollback deletes the entry or restores it.
        /// </summary>
        private void AddFileInfoToBackupList(string file, string sDesPath, bool bFile, bool bIsDelete = false, bool bIsAdd = false)
        {
            FilesInfo fi = new FilesInfo();
            fi.sFileName = file.Substring(file.LastIndexOfAny(new[] { '\\', '/' }) + 1);
            fi.sUpdatePath = file;
            fi.sInstallPath = sDesPath;
            if (bIsDelete)
            {
                // For a delete entry, the install root is swapped for the Return folder; for
                // example "C:\Soft\old\x.dll" becomes "<Return>\old\x.dll".
                fi.sBackupPath = file.Replace(_sInstallPathHead, _sBackupFilePath);
            }
            else if (bIsAdd)
            {
                // For update root "C:\Upd", file "C:\Upd\a.dll" and install path
                // "C:\Soft\bin\a.dll", the install path relative to the root gives
                // "<Return>\bin\a.dll". Removing "\a.dll" gives "<Return>\bin", and the file's
                // update root is replaced with that, ending at "<Return>\bin\a.dll".
                var backpath = (_sBackupFilePath + sDesPath.Replace(_sInstallPathHead, "")).Replace(@"\" + fi.sFileName, "");
                fi.sBackupPath = file.Replace(_sUpdatePath, backpath);
            }
            else
            {
                fi.sBackupPath = file.Replace(_sUpdatePath, _sBackupFilePath);
            }
            fi.sParentPath = Directory.GetParent(fi.sBackupPath).FullName;
            fi.bFile = bFile;
            fi.bIsDelete = bIsDelete;
            fi.bIsNew = true;

            if (Directory.Exists(fi.sInstallPath) || File.Exists(fi.sInstallPath))
            {
                fi.bIsNew = false;
            }
            _BackupFileInfoList.Add(fi);

            AddLicenseFileList(fi);
        }

        /// <summary>
        /// The extension check is case-sensitive, so only a lowercase ".lic" counts. Version is the
        /// name of the backup parent folder and LibName is the name of the folder above it; for
        /// example "...\MyLib\1.0" gives LibName "MyLib" and Version "1.0".
        /// </summary>
        private void AddLicenseFileList(FilesInfo fileInfo)
        {
            if (string.Compare(Path.GetExtension(fileInfo.sFileName), ".lic") == 0)
            {
                LicenseFile licenseFile = new LicenseFile();
                licenseFile.Name = fileInfo.sFileName;
                licenseFile.Version = fileInfo.sParentPath.Substring(fileInfo.sParentPath.LastIndexOfAny(new[] { '\\', '/' }) + 1);
                string LibraryFolder = Directory.GetParent(fileInfo.sParentPath).FullName;
                licenseFile.LibName = LibraryFolder.Substring(LibraryFolder.LastIndexOfAny(new[] { '\\', '/' }) + 1);
                if (_LicenseFileList == null)
                {
                    _LicenseFileList = new List<LicenseFile>();
                }
                _LicenseFileList.Add(licenseFile);
            }
        }

        /// <summary>
        /// nIndex counts every entry and indexes PtFiles, while nCount counts only the entries
        /// written to BkFiles. Existing folders that are not being deleted are neither copied nor
        /// recorded.
        /// </summary>
        private void BackUpFile()
        {
            int nIndex = 0;
            int nCount = 0;
            foreach (FilesInfo fi in _BackupFileInfoList)
            {
                if (_bStopInstall)
                {
                    StopBackUpFile();
                    return;
                }
                // The post-increment means the progress below already includes the current entry;
                // for example, the 5th of 20 entries gives 25.
                SavePackageInfo(nIndex++, fi);

                if (fi.bIsDelete)
                {
                    if (!fi.bFile)// folder
                    {
                        if (Directory.Exists(fi.sInstallPath))
                        {
                            FileHelp.CopyDirectory(fi.sInstallPath, fi.sBackupPath, true);
                            FileHelp.DelectDir(fi.sInstallPath, "");

                            // Called before nCount++, so each record lands in the next free
                            // BkFiles slot.
                            SaveBkFileInfo(nCount, fi);
                            string nProgressTxt = Properties.Resources.BackUp + fi.sBackupPath.Substring(fi.sBackupPath.LastIndexOf(@"\") + 1);
                            SetProgress((int)((nIndex * 100) / _BackupFileInfoList.Count), nProgressTxt);
                            nCount++;
                        }
                    }
                    else//file
                    {
                        // Delete files are not recorded in this branch; bFile is true, so they are
                        // recorded once by the branch below, whose inner check stops a second
                        // copy.
                        FileHelp.CopyFile(fi.sInstallPath, fi.sBackupPath.Remove(fi.sBackupPath.LastIndexOfAny(new[] { '\\', '/' })));
                        FileHelp.DelFile(fi.sInstallPath);
                    }
                }

                //new file or new folder
                if (fi.bFile || fi.bIsNew)
                {
                    // Only files that already exist and are not being deleted are copied to the
                    // backup here; new entries are recorded with nothing to copy.
                    if (!fi.bIsNew && !fi.bIsDelete)
                    {
                        FileHelp.CopyFile(fi.sInstallPath, fi.sBackupPath.Remove(fi.sBackupPath.LastIndexOfAny(new[] { '\\', '/' })));
                    }

                    SaveBkFileInfo(nCount, fi);
                    string nProgressTxt = Properties.Resources.BackUp + fi.sBackupPath.Substring(fi.sBackupPath.LastIndexOf(@"\") + 1);
                    SetProgress((int)((nIndex * 100) / _BackupFileInfoList.Count), nProgressTxt);
                    nCount++;
                }
            }

            //delete _user.profile
            foreach (FilesInfo fi in _BackupFileInfoList)
            {
                if (_bStopInstall)
                {
                    StopBackUpFile();
                    return;
                }
                // Every entry whose name contains this prefix repeats the scan of the profile
                // folder; only the first pass finds files to delete. GetFileSystemEntries throws
                // DirectoryNotFoundException if the folder is missing.
                if (fi.sFileName.Contains("AutoShop_"))
                {
                    var sInstallPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + _IniData.ProfileName.Replace("(", "_").Replace(")", "");
                    foreach (string path in Directory.GetFileSystemEntries(sInstallPath))
                    {
                        if (path.Contains(".keyb") || path.Contains(".menu") || path.Contains(".tbar"))
                        {
                            File.Delete(sInstallPath + "\\" + path.Substring(path.LastIndexOfAny(new[] { '\\', '/' }) + 1));
                        }
                    }
                }
            }

            nIndex = 0;
            if (_LicenseFileList == null)
            {
                return;
            }
            // The license array was sized when SavePackageInfo first ran; by then the license list
            // was already complete, so every license has a slot.
            foreach (LicenseFile licFile in _LicenseFileList)
            {
                _Package.LicFiles.LicenseFileArray[nIndex] = licFile;
                nIndex++;
            }
        }

        /// <summary>
        /// The first call creates the package header, with PtFiles sized to the full list; each
        /// later call fills slot nIdex. Library packages overwrite Name and Version with the
        /// library values.
        /// </summary>
        private void SavePackageInfo(int nIdex, FilesInfo fi)
        {
            if (_Package == null)
            {
                _Package = new Package();
                _Package.Name = _IniData.SoftwareName;
                _Package.Version = _IniData.SoftwareVersion;
                _Package.DependencyVer = _IniData.DependencyVer;
                _Package.Time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                _Package.License = " ";

                _Package.Note = _IniData.UpdateNote;
                _Package.Type = _IniData.PackageType;
                _Package.FileInfo = new PatchFiles();
                _Package.FileInfo.PtFiles = new PatchFile[_BackupFileInfoList.Count];

                _Package.LicFiles = new LicenseFiles();

                if ((PackageType)Enum.Parse(typeof(PackageType), _IniData.PackageType) == PackageType.LibPackage)
                {
                    _Package.Name = _IniData.LibName;
                    _Package.Version = _IniData.LibVersion;
                }

                if (_LicenseFileList == null)
                {
                    // Without licenses, this one-slot array stays null, because the copy loop in
                    // BackUpFile returns before it runs.
                    _Package.LicFiles.LicenseFileArray = new LicenseFile[1];
                }
                else _Package.LicFiles.LicenseFileArray = new LicenseFile[_LicenseFileList.Count];
            }

            PatchFile ptFile = new PatchFile();
            ptFile.FileName = fi.sFileName;
            ptFile.FileVersion = GetFileVersion(fi);
            ptFile.ParentPath = fi.sParentPath;
            ptFile.FileType = fi.bFile ? "File" : "Directory";
            ptFile.InstallState = fi.bIsNew ? "Install" : "Overwrite";
            _Package.FileInfo.PtFiles[nIdex] = ptFile;
        }

        /// <summary>
        /// Reads the version resource of the update path, which for delete and settings entries is
        /// the installed file itself. GetVersionInfo throws FileNotFoundException for a missing
        /// file, and folders get a single space.
        /// </summary>
        private string GetFileVersion(FilesInfo fi)
        {
            if (fi.bFile)
            {
                FileVersionInfo myFileVersionInfo;
                myFileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(fi.sUpdatePath);
                return myFileVersionInfo.FileVersion;
            }
            return " ";
        }

        /// <summary>
        /// Adds one line per installed file: the backup name, then the DesAddr resource, then the
        /// full install path.
        /// </summary>
        private void SetInstallNote(string sSrc, string sDes)
        {
            string sTxt = sSrc.Substring(sSrc.LastIndexOf(@"\") + 1) + Properties.Resources.DesAddr + sDes;
            _sbInstallNote.Append(sTxt);
            _sbInstallNote.Append(System.Environment.NewLine);
        }

        /// <summary>
        /// The zip has to be built before RemoveTempFile, because that step deletes _sBackupPath,
        /// the folder the zip is made from. The last progress message carries the whole install
        /// note.
        /// </summary>
        private void InstallFinish()
        {
            SaveBackupXmlFile();
            AddPackageInfoToPackageCache();
            AddPackInstallLog();
            CompressBackupFile();
            RemoveTempFile();

            SetProgress(100, _sbInstallNote.ToString());
            if (OnInstallFinish != null)
            {
                OnInstallFinish(this, new InstallFinishEventArgs(true));
            }
        }

        /// <summary>
        /// Starts RefreshIcon.bat next to the running executable through the shell, and blocks
        /// until it exits.
        /// </summary>
        private void RefreshIcon()
        {
            string sPath = Application.ExecutablePath;
            string sDir = sPath.Substring(0, sPath.LastIndexOf(@"\"));
            string str_path = string.Format(@"{0}\RefreshIcon.bat ", sDir);
            Process process = Process.Start(new ProcessStartInfo { FileName = str_path, UseShellExecute = true });
            process.WaitForExit();
        }

        /// <summary>
        /// 根据升级包中的文件信息更改程序快捷方式和开始菜单程序名称
        /// </summary>
        private void ChangeShortCut()
        {
            string softPath = Common.GetSoftFilePath();
            string allusersprofile = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            if ((PackageType)Enum.Parse(typeof(PackageType), _IniData.PackageType) == PackageType.LibPackage) return;

            if (PackageCacheParse.GetLatestSoftwarePackage() == null)
            {
                //清理安装重合的快捷方式和开始菜单项
                string depver = _BkFileInfoDefine.DependencyVersion;
                // Takes 8 characters starting at the "V" after "(" in DependencyVersion and
                // compares them with the whole DependencyVersion; when they differ, the shortcut
                // named by DependencyVersion is replaced and the method returns early.
                string oldsoftwareversion = depver.Substring(depver.IndexOf("(V") + 1, 8);//old codesys  
                var curcodesys = _BkFileInfoDefine.DependencyVersion;//current choose codesys ininame
                if (oldsoftwareversion != curcodesys)
                {
                    ShortcutHelper.DeleteShortcut(depver, "");
                    ShortcutHelper.CreateShortcut(softPath, _BkFileInfoDefine.NewSoftWareName, _BkFileInfoDefine.NewProfileName);
                    if (_BkFileInfoDefine.PackageType != "1")
                    {
                        Common.ChangeRegedit(depver, _BkFileInfoDefine.NewSoftWareName);
                    }
                    return;
                }
            }
            ShortcutHelper.DeleteShortcut(_BkFileInfoDefine.OldSoftWareName, "");
            ShortcutHelper.CreateShortcut(softPath, _BkFileInfoDefine.NewSoftWareName, _BkFileInfoDefine.NewProfileName);
            if (_BkFileInfoDefine.PackageType != "1")
            {
                Common.ChangeRegedit(_BkFileInfoDefine.OldSoftWareName, _BkFileInfoDefine.NewSoftWareName);
            }
        }


        /// <summary>
        /// The handler is attached after the first InitFileCnt and detached at the end, so progress
        /// from both deletions is forwarded through OnSetProgress.
        /// </summary>
        private void RemoveTempFile()
        {
            FileHelp.InitFileCnt(_sBackupPath, Properties.Resources.DeleteBKFile);
            FileHelp.OnUpdateProgress += OnSetProgress;
            FileHelp.DelectDir(_sBackupPath, "");
            string tempPath = Common.GetTempPath();
            FileHelp.InitFileCnt(tempPath, Properties.Resources.DeleteTemp);
            FileHelp.DelectDir(tempPath, "");
            FileHelp.OnUpdateProgress -= OnSetProgress;
        }

        #region Backup Package
        private void SaveBackupXmlFile()
        {
            string sSavePath = _sBackupFilePath + ".xml";
            BackupFileDataParse.SaveBackUpFileInfo(_BkFileInfoDefine, sSavePath);
        }

        private void AddPackageInfoToPackageCache()
        {
            // After this, GetLatestSoftwarePackage can return this package, which changes how
            // GetOldSoftwareName and ChangeShortCut behave on the next run.
            PackageCacheParse.AddNewPackage(_Package);
        }
        #endregion

        private void AddPackInstallLog()
        {
            PackInfo packInfo = new PackInfo();
            // An enum value of 0 logs the software name and version, and any other value logs the
            // library name and version.
            if (((int)((PackageType)Enum.Parse(typeof(PackageType), _IniData.PackageType))) == 0)
            {
                packInfo.name = _IniData.SoftwareName;
                packInfo.version = _IniData.SoftwareVersion;
            }
            else
            {
                packInfo.name = _IniData.LibName;
                packInfo.version = _IniData.LibVersion;
            }
            packInfo.note = _IniData.UpdateNote;
            packInfo.processType = "Install";
            packInfo.time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            InstallLogDataParse.AddPack(packInfo);
        }

        #region  压缩备份文件
        private void CompressBackupFile()
        {
            CompressFile.OnUpdateProgress += OnSetProgress;
            // IsEmptyDirectory is false for a missing folder as well, so a missing backup folder
            // goes to DoCompressFile. The zip path is the folder path plus ".zip".
            if (IsEmptyDirectory(_sBackupPath))
            {                
                CompressFile.GenEmptyZip(_sBackupPath + ".zip");
            }
            else
            {
                CompressFile.DoCompressFile(_sBackupPath, _sBackupPath + ".zip");
            }
            CompressFile.OnUpdateProgress -= OnSetProgress;
        }

        private bool IsEmptyDirectory(string fileName)
        {
            if (Directory.Exists(fileName) && Directory.GetFileSystemEntries(fileName).Length == 0)
            {
                return true;
            }
            return false;
        }
        #endregion

        #region 停止备份和升级
        /// <summary>
        /// Only raises the flag; the running loop reacts at its next entry.
        /// </summary>
        public void StopInstall()
        {
            _bStopInstall = true;
        }

        /// <summary>
        /// Stopped during backup: the delete entries already moved into the backup are put back
        /// into the install folder before the backup files are deleted. Finish is reported as true.
        /// </summary>
        private void StopBackUpFile()
        {
            // Only delete entries are restored, because BackUpFile has removed them from the
            // install folder, while overwritten files are still untouched at this stage.
            foreach (FilesInfo fi in _BackupFileInfoList.Where(x => x.bIsDelete))
            {
                if (fi.bFile)
                    FileHelp.CopyFile(fi.sBackupPath, fi.sInstallPath.Remove(fi.sInstallPath.LastIndexOfAny(new[] { '\\', '/' })));
                else
                    FileHelp.CopyDirectory(fi.sBackupPath, fi.sInstallPath, true);
            }
            DelBackFiles();
            if (OnInstallFinish != null)
            {
                OnInstallFinish(this, new InstallFinishEventArgs(true));
            }
        }

        /// <summary>
        /// The progress bar goes back to 0, installed entries are undone, and backups are deleted;
        /// the finish event still reports true.
        /// </summary>
        private void StopInstallFile()
        {
            SetProgress(0, Properties.Resources.StartFileReturn);
            ResetOldVersion();
            DelBackFiles();
            if (OnInstallFinish != null)
            {
                OnInstallFinish(this, new InstallFinishEventArgs(true));
            }
        }

        /// <summary>
        /// New entries are deleted, and existing files are copied back from the backup. The folder
        /// passed keeps its trailing separator; for example "C:\Soft\bin\a.dll" gives
        /// "C:\Soft\bin\". The first exception ends the loop silently, and the progress always
        /// finishes at 100.
        /// </summary>
        private void ResetOldVersion()
        {
            try
            {
                int nIndex = 0;
                foreach (FilesInfo fi in _BackupFileInfoList)
                {
                    if (fi.bIsNew)
                    {
                        if (File.Exists(fi.sInstallPath))
                        {
                            FileHelp.DelFile(fi.sInstallPath);
                        }
                        else if (Directory.Exists(fi.sInstallPath))
                        {
                            FileHelp.DelectDir(fi.sInstallPath, "");
                        }
                    }
                    else if (fi.bFile)
                    {
                        FileHelp.CopyFile(fi.sBackupPath, fi.sInstallPath.Remove(fi.sInstallPath.LastIndexOfAny(new[] { '\\', '/' }) + 1));
                        string nProgressTxt = Properties.Resources.Return + fi.sFileName;
                        SetProgress((int)((nIndex * 100) / _BackupFileInfoList.Count), nProgressTxt);
                    }
                    nIndex++;
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                SetProgress(100, Properties.Resources.FinishReturn);
            }
        }

        /// <summary>
        /// Each backup path is passed to both the file delete and the folder delete, because an
        /// entry may be either. The first exception stops the loop quietly, and progress still ends
        /// at 100.
        /// </summary>
        private void DelBackFiles()
        {
            try
            {
                int nIndex = 0;
                foreach (FilesInfo fi in _BackupFileInfoList)
                {
                    FileHelp.DelFile(fi.sBackupPath);
                    FileHelp.DelectDir(fi.sBackupPath, "");
                    string nProgressTxt = Properties.Resources.DeleteBKFile + fi.sFileName;
                    SetProgress((int)((nIndex * 100) / _BackupFileInfoList.Count), nProgressTxt);
                    nIndex++;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                SetProgress(100, Properties.Resources.FinishDelete);
            }
        }
        #endregion

        /// <summary>
        /// Does nothing when no one is subscribed.
        /// </summary>
        private void SetProgress(int nProgressValue, string sText)
        {
            if (OnUpdateProcess != null)
            {
                OnUpdateProcess(this, new UpdateProgressEventArgs(nProgressValue, sText));
            }
        }

        /// <summary>
        /// Re-raises progress from the file and zip helpers with this object as the sender.
        /// </summary>
        private void OnSetProgress(object sender, UpdateProgressEventArgs e)
        {
            if (OnUpdateProcess != null)
            {
                OnUpdateProcess(this, new UpdateProgressEventArgs(e.Progress, e.TextInfo));
            }
        }

        /// <summary>
        /// The first call builds the header, with BkFiles sized to the whole list, so slots past
        /// the last recorded index stay null. The flags are stored as the strings "True" and
        /// "False".
        /// </summary>
        private void SaveBkFileInfo(int nIdex, FilesInfo fi)
        {
            if (_BkFileInfoDefine == null)
            {
                _BkFileInfoDefine = new BackUpFileInfoDefine();
                _BkFileInfoDefine.PackageType = _IniData.PackageType;
                _BkFileInfoDefine.OldSoftWareName = GetOldSoftwareName();
                _BkFileInfoDefine.NewSoftWareName = _IniData.SoftwareName;
                _BkFileInfoDefine.NewProfileName = _IniData.ProfileName;
                _BkFileInfoDefine.BackupFileVersion = _IniData.SoftwareVersion;
                _BkFileInfoDefine.CodesysVersion = _IniData.CodesysSoftwareVer;
                _BkFileInfoDefine.DependencyVersion = _IniData.DependencyVer;
                _BkFileInfoDefine.BackupFileDictionary = _sBackupFilePath;

                _BkFileInfoDefine.BkFileInfo = new BkFileInfoDefine();
                _BkFileInfoDefine.BkFileInfo.BkFiles = new BkFileDefine[_BackupFileInfoList.Count];
                // Library packages record LibVersion and skip OldProfileName; the profile lookup
                // runs only for other types.
                if ((PackageType)Enum.Parse(typeof(PackageType), _IniData.PackageType) == PackageType.LibPackage)
                {
                    _BkFileInfoDefine.BackupFileVersion = _IniData.LibVersion;
                }
                else _BkFileInfoDefine.OldProfileName = GetOldProfileName();
            }

            _BkFileInfoDefine.BkFileInfo.BkFiles[nIdex] = new BkFileDefine();
            _BkFileInfoDefine.BkFileInfo.BkFiles[nIdex].FileName = fi.sFileName;
            _BkFileInfoDefine.BkFileInfo.BkFiles[nIdex].InstallPath = fi.sInstallPath;
            _BkFileInfoDefine.BkFileInfo.BkFiles[nIdex].NewAddFlag = fi.bIsNew.ToString();
            _BkFileInfoDefine.BkFileInfo.BkFiles[nIdex].DetFlag = fi.bIsDelete.ToString();
        }

        /// <summary>
        /// Returns the newest cached package's name. Without one, the text between "(V" and the
        /// last ")" in the profile name is replaced by DependencyVer; for example "Name(V1.0)" with
        /// "0.9" gives "Name(V0.9)". Replace swaps every occurrence of that text in the name.
        /// </summary>
        private string GetOldSoftwareName()
        {
            Package currentPackage = PackageCacheParse.GetLatestSoftwarePackage();
            if (currentPackage == null)
            {
                string ProfilesNameNew1 = null;
                //第一次升级，读取codesys安装路径里边的Profiles名称
                string profilename = _IniData.ProfileName;
                int start = profilename.LastIndexOf("(");
                int end = profilename.LastIndexOf(")");
                string versionName = profilename.Substring(start + 2, end - start - 2);

                string sCodesysPath = Common.GetSoftFilePath();
                if (ProfilesNameNew1 != null)
                {
                    profilename = profilename.Replace(versionName, ProfilesNameNew1);
                }
                else profilename = profilename.Replace(versionName, _IniData.DependencyVer);
                return profilename;
            }
            return currentPackage.Name;
        }

        /// <summary>
        /// Collects the names, cut before ".profile", of files in the Profiles folder that also
        /// contain the fixed prefix. A single match wins; otherwise the old software name up to its
        /// first ")" is used if it is among them, else the first match. An empty list throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private string GetOldProfileName()
        {
            DirectoryInfo theFolder = new DirectoryInfo(Common.GetSoftFilePath() + "\\Profiles");
            FileSystemInfo[] fileInfos = theFolder.GetFileSystemInfos();
            string oldprofile = GetOldSoftwareName();
            string oldprofileName = oldprofile.Substring(0, oldprofile.IndexOf(')') + 1);
            List<string> userprofiles = new List<string>();
            //Fetch profiles
            foreach (var info in fileInfos)
            {
                if (info is FileInfo && info.Name.Contains(".profile") && info.Name.Contains("AutoShop"))
                {
                    userprofiles.Add(info.Name.Substring(0, info.Name.IndexOf(".profile")));
                }
            }
            if (userprofiles.Count == 1)
            {
                return userprofiles[0];
            }
            else if (userprofiles.Contains(oldprofileName))
            {
                return oldprofileName;
            }
            else return userprofiles[0];
        }
    }
}
