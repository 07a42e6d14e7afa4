/*
 * Static helpers that delete, copy, rename and count files and folders, plus a check on whether a
 * file can be opened for read and write. Folder deletion reports progress through the static
 * OnUpdateProgress event, using counters that DelectDir and DelDirFile share. InitFileCnt should
 * be called first with the same folder, because it counts the files for the percentage and resets
 * the counter; without it the percentages come from a stale or zero total. The helpers that catch
 * errors log them, and some also show a message box, instead of rethrowing.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using Braneza.InoPro.InoLog;

namespace AutoPkgManager
{
    class FileHelp
    {
        /// <summary>
        /// The value _lopen returns when the file can't be opened; IsFileOpen compares against it.
        /// </summary>
        public static readonly IntPtr HFILE_ERROR = new IntPtr(-1);

        /// <summary>
        /// 以指定模式打开存在的文件
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern IntPtr _lopen(string lpPathName, int iReadWrite);

        /// <summary>
        /// 关闭以前打开的对象，如文件流，文件映射等。
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// 以读写方式打开文件
        /// </summary>
        public const int OF_READWRITE = 2;

        /// <summary>
        /// 不禁止其它线程以读写方式打开文件
        /// </summary>
        public const int OF_SHARE_DENY_NONE = 0x40;

        //已经删除的文件个数
        static int _nFileCnt = 0;

        //需要删除的文件总个数
        static int _nTotalFileCnt = 0;

        //设置文件处理时的头文本
        static string _sProcessHead = "清除缓存文件";

        //进度条事件
        public static event UpdateProgressEventHandler OnUpdateProgress;

        /// <summary>
        /// 删除指定文件夹。
        /// </summary>
        public static void DelectDir(string srcPath,string strLogFilePath)
        {
            try
            {
                // A missing folder is a silent no-op.
                if (!Directory.Exists(srcPath))
                    return;

                DirectoryInfo dir = new DirectoryInfo(srcPath);
                dir.Attributes = FileAttributes.Normal & FileAttributes.Directory;

                // Only the top-level entries are walked here; subfolders are emptied by DelDirFile
                // and then removed by the final recursive delete.
                foreach (FileSystemInfo fileinfo in dir.GetFileSystemInfos())
                {
                    if (fileinfo is DirectoryInfo)    //判断是否文件夹
                    {
                        DelDirFile(fileinfo.FullName);
                    }
                    else
                    {
                        // Attributes are reset to Normal first so that read-only files can be
                        // deleted.
                        File.SetAttributes(fileinfo.FullName, FileAttributes.Normal);
                        // Each deletion waits 20 ms, so 100 files take at least two seconds.
                        Thread.Sleep(20);
                        File.Delete(fileinfo.FullName);
                    }

                    // The percentage is taken before the counter moves: with a total of 40 and 10
                    // already counted it is 10*100/40 = 25, and a zero total gives 0 instead of a
                    // division by zero. Top-level subfolders also advance the counter here; nested
                    // ones don't.
                    int nProcess = 0;
                    if (_nTotalFileCnt > 0)
                        nProcess = (_nFileCnt * 100) / _nTotalFileCnt;
                    SetFileProcess(_sProcessHead, nProcess, fileinfo.FullName);
                    _nFileCnt++;
                }

                Thread.Sleep(20);
                // Deletes the folder and whatever is left under it in one recursive call.
                dir.Delete(true);
            }
            catch (Exception ex)
            {
                // Any failure ends the walk and is only logged.
                Log.Error(ex, "FileHelp.DelectDir"); 
            }
        }

        /// <summary>
        /// 初始化文件个数查询
        /// </summary>
        public static void InitFileCnt(string srcPath, string sProcessHead)
        {
            // The total counts files in all subfolders, and _nFileCnt restarts at zero for the new
            // run.
            _nTotalFileCnt = GetFileCount(srcPath);
            _nFileCnt = 0;
            _sProcessHead = sProcessHead;
        }

        /// <summary>
        /// 递归删除文件夹下所有文件
        /// </summary>
        public static void DelDirFile(string srcPath)
        {
            try
            {
                DirectoryInfo dir = new DirectoryInfo(srcPath);
                FileSystemInfo[] fileinfo = dir.GetFileSystemInfos();
                // An empty folder is deleted at once; a non-empty folder keeps its directory
                // entries and loses only its files.
                if (fileinfo.Length == 0)
                {
                    DirectoryInfo diBak = new DirectoryInfo(srcPath);
                    diBak.Attributes = FileAttributes.Normal & FileAttributes.Directory;
                    Directory.Delete(srcPath, true); 
                }
                foreach (FileSystemInfo i in fileinfo)
                {
                    if (i is DirectoryInfo) //判断是否文件夹
                    {
                        DelDirFile(i.FullName);
                    }
                    else
                    {
                        File.SetAttributes(i.FullName, FileAttributes.Normal);
                        Thread.Sleep(20);
                        File.Delete(i.FullName);
                        int nProcess = 0;
                        // Same percentage as in DelectDir, but here only files advance the
                        // counter.
                        if (_nTotalFileCnt > 0)
                            nProcess = (_nFileCnt * 100) / _nTotalFileCnt;
                        SetFileProcess(_sProcessHead, nProcess, i.FullName);
                        _nFileCnt++;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops this folder's loop; the caller's loop goes on with its next
                // entry.
                Log.Error(ex, "FileHelp.DelDirFile");
            }
        }

        /// <summary>
        /// 复制文件夹
        /// </summary>
        public static bool CopyDirectory(string SrcPath, string DesPath, bool bOverwrite)
        {
            bool bRst = true;
            try
            {
                // The trailing backslash lets file and folder names be appended directly.
                SrcPath = SrcPath.EndsWith(@"\") ? SrcPath : SrcPath + @"\";
                DesPath = DesPath.EndsWith(@"\") ? DesPath : DesPath + @"\";
                // A missing source copies nothing and still returns true.
                if (Directory.Exists(SrcPath))
                {
                    if (!Directory.Exists(DesPath))
                        Directory.CreateDirectory(DesPath);
                    //拷贝本目录文件
                    foreach (string file in Directory.GetFiles(SrcPath))
                    {
                        FileInfo fileInfo = new FileInfo(file);
                        // With bOverwrite false, an existing target makes CopyTo throw, which ends
                        // this folder with false and a message box.
                        fileInfo.CopyTo(DesPath + fileInfo.Name, bOverwrite);
                    }
                    //拷贝子目录
                    foreach (string dir in Directory.GetDirectories(SrcPath))
                    {
                        DirectoryInfo dirInfo = new DirectoryInfo(dir);
                        string SrcDir = dir;
                        string DesDir = DesPath + dirInfo.Name;
                        // A failed subfolder makes the whole result false, but the remaining
                        // subfolders are still copied.
                        if(!CopyDirectory(SrcDir, DesDir, bOverwrite))
                            bRst = false;
                    }
                }
            }
            catch (Exception ex)
            {
                bRst = false;
                string sMsg = "CopyDirectory: " + Environment.NewLine + "源文件：" + SrcPath + Environment.NewLine + "目的文件：" + DesPath + Environment.NewLine + "错误信息" + ex.Message;
                Log.Error(ex, string.Format("FileHelp.CopyDirectory:{0}", sMsg));
                MessageBox.Show(sMsg);
            }
            return bRst;
        }

        /// <summary>
        /// 复制文件
        /// </summary>
        public static void CopyFile(string srcFile, string desDir)
        {
            try
            {
                // A missing source file is skipped silently.
                if (File.Exists(srcFile))
                {
                    desDir = desDir.EndsWith(@"\") ? desDir : desDir + @"\";
                    if (!Directory.Exists(desDir))
                        Directory.CreateDirectory(desDir);
                    DirectoryInfo dirInfo = new DirectoryInfo(desDir);
                    dirInfo.Attributes = FileAttributes.Normal & FileAttributes.Directory;
                    FileInfo fileInfo = new FileInfo(srcFile);
                    string srcFilePath = desDir + fileInfo.Name;
                    // An existing target is deleted first through DelFile, which clears its
                    // attributes, so a read-only target doesn't block the copy.
                    if (File.Exists(srcFilePath))
                        DelFile(srcFilePath);
                    File.Copy(srcFile, srcFilePath, true);
                }
            }
            catch (Exception ex)
            {
                string sMsg = "CopyFile: " + Environment.NewLine + "源文件：" + srcFile + Environment.NewLine + "目的文件：" + desDir + Environment.NewLine + "错误信息" + ex.Message;
                Log.Error(ex, string.Format("FileHelp.CopyFile:{0}", sMsg));
                MessageBox.Show(sMsg);
            }
        }

        /// <summary>
        ///  删除文件
        /// </summary>
        public static void DelFile(string srcPath)
        {
            try
            {
                if (File.Exists(srcPath))
                {
                    File.SetAttributes(srcPath, FileAttributes.Normal);
                    File.Delete(srcPath);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "FileHelp.DelFile"); 
            }
        }

        /// <summary>
        /// 重命名文件
        /// </summary>
        public static void RenameFile(string srcFile, string sRenameFile)
        {
            // MoveTo fails when the destination exists, so any file already there is removed
            // first; exceptions in this method are not caught and reach the caller.
            if (File.Exists(sRenameFile))
                DelFile(sRenameFile);
            if (File.Exists(srcFile))
            {
                FileInfo fileIfo = new FileInfo(srcFile);
                fileIfo.MoveTo(sRenameFile);
                // The moved file's attributes are reset to Normal.
                File.SetAttributes(sRenameFile, FileAttributes.Normal);
            }
        }

        /// <summary>
        /// 获取文件个数
        /// </summary>
        public static int GetFileCount(string sPath)
        {
            int nCnt = 0;
            try
            {
                // Counts files only, not folders, recursing into each subfolder: a folder with 3
                // files and one subfolder holding 2 gives 5.
                sPath = sPath.EndsWith(@"\") ? sPath : sPath + @"\";
                if (Directory.Exists(sPath))
                {
                    nCnt += Directory.GetFiles(sPath).Length;
                    foreach (string sDir in Directory.GetDirectories(sPath))
                    {
                        nCnt += GetFileCount(sDir);
                    }
                }
            }
            catch (Exception err)
            {
                // On error, the count gathered so far is returned after the message box.
                string sMsg = "GetFileCount: " + err.Message;
                Log.Error(err, "FileHelp.GetFileCount");
                MessageBox.Show(sMsg);
            }
            return nCnt;
        }

        /// <summary>
        /// 判断文件是否已被打开
        /// </summary>
        public static int IsFileOpen(string sPath)
        {
            // Return codes: 0 when the file doesn't exist, 2 when it can't be opened for
            // read/write with sharing allowed, and 1 when it opened and was closed again.
            if (!File.Exists(sPath))
                return 0;
            IntPtr vHandle = new IntPtr(unchecked((int)_lopen(sPath, OF_READWRITE | OF_SHARE_DENY_NONE).ToInt64()));

            if (vHandle == HFILE_ERROR)
            {
                return 2;
            }
            // The handle is closed at once, because the call only tests whether opening works.
            CloseHandle(vHandle);
            return 1;
        }

        static void SetFileProcess(string sHead, int nProcess, string sText)
        {
            // Nothing is built when no handler is attached.
            if (OnUpdateProgress != null)
            {
                // The display text is the head plus the file name after the last backslash, so
                // head "H" and "C:\a\b.txt" give "Hb.txt"; a path with no backslash is shown as it
                // is, without the head.
                int nPos = sText.LastIndexOf(@"\");
                string sDisplayText = sText;
                if (nPos > -1)
                    sDisplayText = sHead + sText.Substring(nPos + 1);
                // The sender is null because the event is static.
                OnUpdateProgress(null, new UpdateProgressEventArgs(nProcess, sDisplayText));
            }
        }
        
    }
}
