/*
 * Rolls back an installed update package from its backup record. StartUnInstall walks the record's
 * BkFiles three times. First it deletes cached .keyb, .menu and .tbar files of each profile named
 * in the entries, then it removes the external compiler tool if an entry path mentions
 * ExternalCompilePkg. Last, it deletes newly added entries, restores deleted ones from the backup
 * folder and replaces changed ones with their backed-up copies. Progress goes to OnUpdateProgress
 * as a percentage of the GetBkupFileCount total, and unless PackageType is "1" the default open
 * method is reset to the old profile.
 */
using System;
using System.IO;
using System.Windows.Forms;
using zip = ICSharpCode.SharpZipLib.Zip;

namespace AutoPkgManager
{
    /// <summary>
    /// 升级卸载辅助类
    /// </summary>
    class UnInstallHelper
    {
        /// <summary>
        /// 进度事件
        /// </summary>
        public static event UpdateProgressEventHandler OnUpdateProgress;

        /// <summary>
        /// 开始卸载
        /// </summary>
        /// <param name="bkUpFileInfo"></param>
        public static void StartUnInstall(BackUpFileInfoDefine bkUpFileInfo)
        {
            Braneza.InoPro.InoLog.Log.Info("UnInstallHelper.StartUnInstall Start");
            // A null record returns after the first log line, with no progress events.
            if (null == bkUpFileInfo)
            {
                return;
            }

            Braneza.InoPro.InoLog.Log.Info("UnInstallHelper.StartUnInstall start handle .keyb|.menu|.tbar");
            foreach (BkFileDefine bkfile in bkUpFileInfo.BkFileInfo.BkFiles)
            {
                string strSoftFilePath = Common.GetSoftFilePath();
                //如果是快捷菜单
                if (bkfile.FileName.Contains(".keyb") || bkfile.FileName.Contains(".menu") || bkfile.FileName.Contains(".tbar"))
                {
                    //获取appdata/roaming路径
                    string strAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    //获取Profile版本号
                    string strProfileName = bkfile.FileName.Substring(bkfile.FileName.LastIndexOf('(') + 1);
                    strProfileName = strProfileName.Substring(0, strProfileName.IndexOf(')'));
                    //构建Profile下的caches路径
                    string strCachesFolderPath = strAppDataPath + @"\AutoShop_" + strProfileName;
                    if (Directory.Exists(strCachesFolderPath))
                    {
                        string[] cacheItems = Directory.GetFileSystemEntries(strCachesFolderPath);
                        foreach (var cacheItem in cacheItems)
                        {
                            //遍历caches文件夹下的快捷操作菜单文件
                            if (cacheItem.Contains(".keyb") || cacheItem.Contains(".menu") || cacheItem.Contains(".tbar"))
                            {
                                // Rebuilds the path from the cache folder and the entry's own
                                // name. The extension test is a substring match, so any name
                                // containing .keyb, .menu or .tbar is deleted.
                                string cacheItemPath = strCachesFolderPath + "\\" + cacheItem.Substring(cacheItem.LastIndexOfAny(new[] { '\\', '/' }) + 1);
                                //如果是快捷菜单则直接删除即可，不用理会更新包中也有此内容
                                File.Delete(cacheItemPath);
                                Braneza.InoPro.InoLog.Log.Info(string.Format("UnInstallHelper.StartUnInstall Delete ={0}",cacheItemPath));
                            }
                        }
                    }
                }
            }

            Braneza.InoPro.InoLog.Log.Info("UnInstallHelper.StartUnInstall start handle ExternalCompilePkg");
            foreach (BkFileDefine bkfile in bkUpFileInfo.BkFileInfo.BkFiles)
            {
                // Runs once per matching entry; a repeated run finds the tool folder and its PATH
                // entries already gone.
                if (bkfile.InstallPath.Contains("ExternalCompilePkg"))
                    new ExternalCompilerInstall().UnInstallExternalCompileTool();
            }

            //获取备份文件数量
            // At least 1, as a record may have none of its install paths left to count.
            int nAllFileCount = Math.Max(GetBkupFileCount(bkUpFileInfo), 1);

            // index counts handled files and nProcess is index*100/nAllFileCount, e.g. 10 of 40
            // gives 25.
            int index = 0;
            int nProcess = 0;

            Braneza.InoPro.InoLog.Log.Info("UnInstallHelper.StartUnInstall start handle All (NewAddFlag!DetFlag!Other)");
            foreach (BkFileDefine bkfile in bkUpFileInfo.BkFileInfo.BkFiles)
            {
                Braneza.InoPro.InoLog.Log.Info(String.Format("UnInstallHelper.StartUnInstall start handle All (NewAddFlag!DetFlag!Other) bkFile ={0}",bkfile.InstallPath));
                // Flags are strings compared exactly with "True". NewAddFlag is tested first, so
                // an entry with both flags is treated as newly added.
                if ("True" == bkfile.NewAddFlag)
                {
                    // A newly added entry is only removed and nothing is restored; if neither a
                    // file nor a folder exists, it is skipped without progress.
                    if (File.Exists(bkfile.InstallPath))
                    {
                        //删除文件
                        FileHelp.DelFile(bkfile.InstallPath);
                        Braneza.InoPro.InoLog.Log.Info(String.Format("UnInstallHelper.StartUnInstall start handle All NewAddFlag=TRUE：DelFile file = {0}",bkfile.InstallPath));
                        index++;
                        nProcess = (index * 100) / nAllFileCount;
                        SetProcess(AutoPkgManager.Properties.Resources.DeleteFile, nProcess, bkfile.FileName);
                    }
                    else if (Directory.Exists(bkfile.InstallPath))
                    {
                        //删除文件夹
                        FileHelp.DelectDir(bkfile.InstallPath, "");
                        Braneza.InoPro.InoLog.Log.Info($"UnInstallHelper.StartUnInstall start handle All NewAddFlag=TRUE：DelFile directory",bkfile.InstallPath);
                        index += FileHelp.GetFileCount(bkfile.InstallPath);
                        // A folder advances the counter by the file count reported for it, not by
                        // one.
                        nProcess = (index * 100) / nAllFileCount;

                        SetProcess(AutoPkgManager.Properties.Resources.DeleteFile, nProcess, bkfile.FileName);
                    }
                }
                else if ("True" == bkfile.DetFlag)
                {
                    string strSoftFilePath = Common.GetSoftFilePath();
                    string sSrcFile = "";
                    // Example: InstallPath C:\Soft\CODESYS\a.dll with software folder C:\Soft and
                    // backup folder D:\Bk gives D:\Bk\CODESYS\a.dll.
                    sSrcFile = bkfile.InstallPath.Replace(strSoftFilePath, bkUpFileInfo.BackupFileDictionary);
                    // A deleted file is copied back only if its backup exists; a backed-up folder
                    // is copied whole.
                    if (File.Exists(sSrcFile))
                    {
                        // Removing the file name leaves the folder, e.g. C:\Soft\x\a.dll gives
                        // C:\Soft\x\; Replace removes every occurrence of that text.
                        string sDesPath = bkfile.InstallPath.Replace(bkfile.FileName, "");
                        FileHelp.CopyFile(sSrcFile, sDesPath);
                        Braneza.InoPro.InoLog.Log.Info(String.Format("UnInstallHelper.StartUnInstall start handle All DetFlag=TRUE：CopyFile file sSrcFile ={0}, sDesPath ={1}",sSrcFile,sDesPath));

                        index++;
                        nProcess = (index * 100) / nAllFileCount;
                        SetProcess(AutoPkgManager.Properties.Resources.RecoverFile, nProcess, bkfile.FileName);
                    }
                    else if (Directory.Exists(sSrcFile))
                    {
                        FileHelp.CopyDirectory(sSrcFile, bkfile.InstallPath, true);
                        Braneza.InoPro.InoLog.Log.Info($"UnInstallHelper.StartUnInstall start handle All DetFlag=TRUE：CopyFile directory: sSrcFile={sSrcFile}, bkFile.InstallPath={bkfile.InstallPath}");
                        index += FileHelp.GetFileCount(bkfile.InstallPath);
                        nProcess = (index * 100) / nAllFileCount;
                        SetProcess(AutoPkgManager.Properties.Resources.RecoverFile, nProcess, bkfile.FileName);
                    }
                }
                else
                {
                    // Entries with neither flag were changed by the update. The backup location is
                    // chosen by where the file lives, the current file is deleted, and the backup
                    // copy, if any, is copied back.
                    string strSoftFilePath = Common.GetSoftFilePath();
                    string sSrcFile = "";
                    //不同路径，要得到对应的备份路径
                    if (bkfile.InstallPath.Contains("InstallFileDirectory.xml"))
                    {
                        string strAutoPkgManagerPath = strSoftFilePath + @"\AutoPkgManager";
                        // InstallFileDirectory.xml is mapped relative to the AutoPkgManager
                        // folder, so its backup sits at the backup root.
                        sSrcFile = bkfile.InstallPath.Replace(strAutoPkgManagerPath, bkUpFileInfo.BackupFileDictionary);
                    }
                    else if (bkfile.InstallPath.Contains("CODESYS"))
                    {
                        string strCodesysPath = strSoftFilePath + @"\CODESYS";
                        sSrcFile = bkfile.InstallPath.Replace(strCodesysPath, bkUpFileInfo.BackupFileDictionary);
                        // CODESYS files are mapped relative to the CODESYS folder and every
                        // Repository text is dropped, so repository backups lack that folder
                        // level.
                        if (sSrcFile.Contains("Repository"))
                        {
                            sSrcFile = sSrcFile.Replace("Repository", "");
                        }
                    }
                    else if (Path.GetExtension(bkfile.InstallPath) == ".opt")
                    {
                        // .opt files come from the backup's Option subfolder, located by file name
                        // alone.
                        sSrcFile = bkUpFileInfo.BackupFileDictionary + @"\Option\" + bkfile.FileName;
                    }
                    else if (bkfile.FileName.Contains("AutoShop_"))
                    {
                        // Names containing AutoShop_ come straight from the backup root.
                        sSrcFile = bkUpFileInfo.BackupFileDictionary + @"\" + bkfile.FileName;
                    }
                    else
                    {
                        sSrcFile = bkfile.InstallPath.Replace(strSoftFilePath, bkUpFileInfo.BackupFileDictionary);
                    }
                    Braneza.InoPro.InoLog.Log.Info($"UnInstallHelper.StartUnInstall start handle All Other:sSrcFile = {sSrcFile}");
                    // The current file is deleted before the copy; when no backup exists it stays
                    // deleted.
                    if (File.Exists(bkfile.InstallPath))
                    {
                        //删除文件
                        FileHelp.DelFile(bkfile.InstallPath);
                        Braneza.InoPro.InoLog.Log.Info(String.Format("UnInstallHelper.StartUnInstall start handle All Other DelFile={0}",bkfile.InstallPath));
                    }
                    else
                    {
                        Braneza.InoPro.InoLog.Log.Info($"UnInstallHelper.StartUnInstall start handle All Other CopyFile not exist File ={bkfile.InstallPath}");
                    }

                    if (File.Exists(sSrcFile))
                    {
                        string sDesPath = bkfile.InstallPath.Replace(bkfile.FileName, "");
                        //源文件存在，说明文件有将备份的旧文件覆盖，没有的话就应该是解压最新的备份包
                        FileHelp.CopyFile(sSrcFile, sDesPath);
                        Braneza.InoPro.InoLog.Log.Info($"UnInstallHelper.StartUnInstall start handle All Other CopyFile: sSrcFile ={sSrcFile}, sDesPath={sDesPath}");
                    }
                    else
                    {
                        Braneza.InoPro.InoLog.Log.Info(String.Format("UnInstallHelper.StartUnInstall start handle All Other CopyFile not exist File ={0}",sSrcFile));
                    }

                    // Progress advances by one for each such entry, whether or not anything was
                    // copied.
                    index++;
                    nProcess = (index * 100) / nAllFileCount;
                    SetProcess(AutoPkgManager.Properties.Resources.RecoverFile, nProcess, bkfile.FileName);
                }
            }
            Braneza.InoPro.InoLog.Log.Info(String.Format("UnInstallHelper.StartUnInstall RemoveOldShortCut={0}",bkUpFileInfo));
            // PackageType is compared as text; for "1" the open-method reset is skipped.
            if (bkUpFileInfo.PackageType != "1")
            {
                // The old profile name from the record becomes the default open method for the
                // software folder.
                string strSoftFilePath = Common.GetSoftFilePath();
                string sOldProfile = bkUpFileInfo.OldProfileName;
                Common.SetDefaultOpenMethod(strSoftFilePath, sOldProfile);
            }

            Braneza.InoPro.InoLog.Log.Info("UnInstallHelper.StartUnInstall End");
        }

        /// <summary>
        /// 判断是否需要拷贝Roaming
        /// </summary>
        /// <param name="bkUpFileInfo"></param>
        /// <returns></returns>
        static void CheckAndCopyRoaming(BackUpFileInfoDefine bkUpFileInfo)
        {
            string source, target, target1;
            // Copies the new profile's .opt file into the old profile's Roaming folder when
            // MustCopyRoaming yields paths. It creates that folder first and overwrites any
            // existing file.
            if (MustCopyRoaming(bkUpFileInfo, out source, out target, out target1))
            {
                if (!Directory.Exists(target))
                {
                    Directory.CreateDirectory(target);
                }
                System.IO.File.Copy(source, target1, true);
            }
        }
        /// <summary>
        /// 判断是否需要拷贝Roaming
        /// </summary>
        /// <param name="bkUpFileInfo"></param>
        /// <returns></returns>
        static bool MustCopyRoaming(BackUpFileInfoDefine bkUpFileInfo, out string source, out string target,
            out string target1)
        {
            source = string.Empty;
            target = string.Empty;
            target1 = string.Empty;

            // For PackageType "1" the method returns false with all three outputs empty.
            if (bkUpFileInfo.PackageType == "1") return false;

            string strPackVer = bkUpFileInfo.NewProfileName;
            string sNewProfileVer = strPackVer.Substring((strPackVer.IndexOf("(V") + 2), 8);//新的profile的版本
            string sCurProfileVer = bkUpFileInfo.DependencyVersion;//得到的开发组件版本应和sNewProfileVer是一样的，但是为了统一，应以.opt文件里的版本为主
            // Whatever DependencyVersion holds, sCurProfileVer ends up equal to sNewProfileVer.
            if (sNewProfileVer != sCurProfileVer)
            {
                sCurProfileVer = sNewProfileVer;
            }
            // The offset comes from the new profile name, so both names must place "(V" at the
            // same position.
            string sOldProfileVer = bkUpFileInfo.OldProfileName.Substring((strPackVer.IndexOf("(V") + 2), 8);//profile的旧版本
            // Drops the last dotted part, e.g. 01.02.03 gives 01.02.opt.
            string sCurOptVer = sCurProfileVer.Remove(sCurProfileVer.LastIndexOf(".")) + ".opt";
            string sOldOptVer = sOldProfileVer.Substring(0, 6) + ".opt";
            string sVer = sOldProfileVer.Substring(0, 8);

            // Paths are produced only when the versions differ and the Roaming folder exists;
            // otherwise the outputs stay empty.
            if (sCurProfileVer != sVer)
            {
                string appdatapath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string CommonAppDataPath = appdatapath.Substring(0, appdatapath.LastIndexOf("\\")) + "\\Roaming";
                if (Directory.Exists(CommonAppDataPath))
                {
                    // With current version 01.02.03 the source is
                    // Roaming\AutoShop_V01.02.03\AutoShop_V01.02.opt.
                    source = string.Format(string.Format(@"{0}\AutoShop_V{1}\AutoShop_V{2}", CommonAppDataPath,
                        sCurProfileVer, sCurOptVer));
                    target = string.Format(string.Format(@"{0}\AutoShop_V{1}\", CommonAppDataPath, sVer));
                    target1 = string.Format(string.Format(@"{0}\AutoShop_V{1}\AutoShop_V{2}", CommonAppDataPath,
                        sVer, sOldOptVer));
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// 如果版本不匹配则恢复，删除新快捷方式，新建旧快捷方式
        /// </summary>
        /// <param name="bkUpFileInfo"></param>
        static void RemoveOldShortCut(BackUpFileInfoDefine bkUpFileInfo)
        {
            // Enum.Parse throws when PackageType is neither a member name nor a number; library
            // packages keep their shortcuts.
            if ((PackageType)Enum.Parse(typeof(PackageType), bkUpFileInfo.PackageType) != PackageType.LibPackage)
            {
                string strCodesysPath = Common.GetCodesysFolderPath();
                string strSoftWareFolderPath = Common.GetSoftFilePath();
                String commonAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                // AutoShop desktop shortcuts and the new software's Start menu entry are removed
                // first, then shortcuts for the old software name and profile are created.
                ShortcutHelper.DeleteShortcut(bkUpFileInfo.NewSoftWareName,"");
                string strRepositoryPath = Common.GetRepositoryPath(strCodesysPath);
                ShortcutHelper.CreateShortcut(strSoftWareFolderPath, bkUpFileInfo.OldSoftWareName, bkUpFileInfo.OldProfileName);
                Common.DeleteCaches(strRepositoryPath, commonAppDataPath);
                // ChangeRegedit runs only when PackageType is not "1", checked as text after the
                // enum test.
                if (bkUpFileInfo.PackageType != "1")
                {
                    Common.ChangeRegedit(bkUpFileInfo.NewSoftWareName, bkUpFileInfo.OldSoftWareName);
                }
            }
        }

        /// <summary>
        /// 获取备份文件个数
        /// </summary>
        /// <param name="bkUpFileInfo"></param>
        /// <returns></returns>
        static int GetBkupFileCount(BackUpFileInfoDefine bkUpFileInfo)
        {
            // Counts per entry: deleted entries by their backup copy, all others by their current
            // install path. A folder adds its file count and a missing path adds 0.
            int nFileCount = 0;
            foreach (BkFileDefine bkfile in bkUpFileInfo.BkFileInfo.BkFiles)
            {
                if ("True" == bkfile.DetFlag)
                {
                    string strSoftFilePath = Common.GetSoftFilePath();
                    string sSrcFile = "";
                    sSrcFile = bkfile.InstallPath.Replace(strSoftFilePath, bkUpFileInfo.BackupFileDictionary);

                    if (File.Exists(sSrcFile))
                    {
                        ++nFileCount;
                    }
                    else if (Directory.Exists(sSrcFile))
                    {
                        nFileCount += FileHelp.GetFileCount(sSrcFile);
                    }
                }
                else
                {
                if (File.Exists(bkfile.InstallPath))
                {
                    ++nFileCount;
                }
                else if (Directory.Exists(bkfile.InstallPath))
                {
                    nFileCount += FileHelp.GetFileCount(bkfile.InstallPath);
                }
            }
            }
            return nFileCount;
        }

        /// <summary>
        /// 设置进度
        /// </summary>
        /// <param name="nProcess"></param>
        /// <param name="sText"></param>
        static void SetProcess(string sHead, int nProcess, string sText)
        {
            if (OnUpdateProgress != null)
            {
                // Only the part after the last backslash is shown, e.g. a\b\c.dll becomes the
                // header plus c.dll; with no subscribers nothing is built.
                int index = sText.LastIndexOf("\\");
                string sTxt = sHead + sText;
                if (index > -1)
                {
                    sTxt = sHead + sText.Substring(index + 1);
                }
                OnUpdateProgress(null, new UpdateProgressEventArgs(nProcess, sTxt));

            }
        }
    }
}
