/*
 * Recursively deletes, copies and counts directory trees, deletes and renames single files, and
 * tests whether a file can be opened for read-write. Deletion reports progress through the static
 * OnUpdateProgress event. InitFileCnt must run first: it stores the total file count, a zero
 * counter and a heading in shared static fields. DelectDir then walks the top level and hands each
 * subdirectory to DelDirFile, and both advance the same counter. The copy and count helpers show a
 * message box on error, while the delete helpers swallow exceptions without any message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace AutoPkgUpdater
{
    /// <summary>
    /// Carries a percentage and a display line for one progress step; both are set only through the
    /// constructor.
    /// </summary>
    public class UpdateProgressEventArgs
    {
        public UpdateProgressEventArgs(int nProgress,string sText)
        {
            Progress = nProgress;
            TextInfo = sText;
        }
        public int Progress { get; private set; }
        public string TextInfo { get; private set; }
    }
    public delegate void UpdateProgressEventHandler(object sender, UpdateProgressEventArgs e);
    class FileHelp
    {
        /// <summary>
        /// Number of entries already reported during the current delete; InitFileCnt resets it to
        /// zero, and it is the numerator of the percentage.
        /// </summary>
        private static int _nFileCnt = 0;
        /// <summary>
        /// Total file count of the tree, taken from GetFileCount; while it is zero, every reported
        /// percentage stays zero instead of dividing by it.
        /// </summary>
        private static int _nTotalFileCnt = 0;
        /// <summary>
        /// Heading put in front of each file name in the progress text; InitFileCnt replaces this
        /// default.
        /// </summary>
        private static string _sProcessHead = "清除缓存文件";
        public static event UpdateProgressEventHandler OnUpdateProgress;
        /// <summary>
        /// Value _lopen returns when the open fails; IsFileOpen compares against it.
        /// </summary>
        public static readonly IntPtr HFILE_ERROR = new IntPtr(-1);
        public const int OF_READWRITE = 2;
        /// <summary>
        /// Sharing flag so that the probe open does not itself deny access to other readers or
        /// writers.
        /// </summary>
        public const int OF_SHARE_DENY_NONE = 0x40;
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        public static extern IntPtr _lopen(string lpPathName, int iReadWrite);
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        public static extern bool CloseHandle(IntPtr hObject);
        /// <summary>
        /// Deletes everything under srcPath and then srcPath itself; a missing directory returns at
        /// once. Any exception ends the walk without a message, and whatever was deleted before it
        /// stays deleted.
        /// </summary>
        public static void DelectDir(string srcPath,string strLogFilePath)
        {
            try
            {
                if (!Directory.Exists(srcPath))
                {
                    return;
                }
                DirectoryInfo dir = new DirectoryInfo(srcPath);
                dir.Attributes = FileAttributes.Normal & FileAttributes.Directory;
                FileSystemInfo[] fileinfo = dir.GetFileSystemInfos();  //返回目录中所有文件和子目录
                foreach (FileSystemInfo i in fileinfo)
                {
                    string s1 = i.FullName;
                    // Subdirectories are emptied file by file through DelDirFile so that each file
                    // gets its own progress event; the recursive Delete at the end removes the
                    // emptied folders.
                    if (i is DirectoryInfo)     //判断是否文件夹
                    {
                        DelDirFile(i.FullName);
                    }
                    else
                    {
                        //如果 使用了 streamreader 在删除前 必须先关闭流 ，否则无法删除 sub.Delete(True)同理
                        File.SetAttributes(i.FullName, FileAttributes.Normal);
                        //----杀毒软件的原因造成文件瞬间独占
                        System.Threading.Thread.Sleep(20);
                        File.Delete(i.FullName);
                    }
                    // The percentage uses the count before this entry, so with 4 total files the
                    // reports run 0, 25, 50, 75. Here each top-level entry, file or directory,
                    // advances the counter once, in addition to the files that DelDirFile counts.
                    int nProcess = 0;
                    if (_nTotalFileCnt > 0)
                    {
                        nProcess = (_nFileCnt * 100) / _nTotalFileCnt;
                    }
                    SetFileProcess(_sProcessHead, nProcess, i.FullName);
                    _nFileCnt++;
                }
                //----杀毒软件的原因造成文件瞬间独占
                System.Threading.Thread.Sleep(20);
                // The recursive delete removes srcPath together with the folder shells that
                // DelDirFile left behind.
                dir.Delete(true);
            }
            catch (Exception e)
            {
            }
        }
        /// <summary>
        /// Must run before DelectDir. It sets the denominator, restarts the counter at zero and
        /// sets the heading used in the progress text.
        /// </summary>
        public static void InitFileCnt(string srcPath,string sProcessHead)
        {
            _nTotalFileCnt = FileHelp.GetFileCount(srcPath);
            _nFileCnt = 0;
            _sProcessHead = sProcessHead;
        }
        /// <summary>
        /// Recursively deletes and reports each file under srcPath. A directory that is already
        /// empty when entered is deleted outright; non-empty directories are left for the caller's
        /// recursive delete. Exceptions are swallowed.
        /// </summary>
        public static void DelDirFile(string srcPath)
        {
            try
            {
                DirectoryInfo dir = new DirectoryInfo(srcPath);
                FileSystemInfo[] fileinfo = dir.GetFileSystemInfos();  //返回目录中所有文件和子目录

                // Only a directory found empty on entry is removed here; with an empty array the
                // loop below does nothing.
                if(fileinfo.Length==0)
                {
                    DirectoryInfo DelDir = new DirectoryInfo(srcPath);
                    DelDir.Attributes = FileAttributes.Normal & FileAttributes.Directory;
                    Directory.Delete(srcPath, true);
                }
                foreach (FileSystemInfo i in fileinfo)
                {
                    if (i is DirectoryInfo)     //判断是否文件夹
                    {
                        string s1 = i.FullName;
                        DelDirFile(i.FullName);
                    }
                    else
                    {
                        //如果 使用了 streamreader 在删除前 必须先关闭流 ，否则无法删除 sub.Delete(True)同理
                        File.SetAttributes(i.FullName, FileAttributes.Normal);
                        //----杀毒软件的原因造成文件瞬间独占
                        System.Threading.Thread.Sleep(20);
                        File.Delete(i.FullName);
                        // In this method only files advance progress, which matches GetFileCount,
                        // since that counts files only.
                        int nProcess = 0;
                        if (_nTotalFileCnt > 0)
                        {
                            nProcess = (_nFileCnt * 100) / _nTotalFileCnt;
                        }
                        SetFileProcess(_sProcessHead, nProcess, i.FullName);
                        _nFileCnt++;
                    }
                }
                //如果目录下有文件夹的话  递归 直到删除所有文件 再退回上一次遍历的目录  删除 文件...
            }
            catch (Exception e)
            {
            }
        }
        /// <summary>
        /// 拷贝文件夹到另一个文件夹
        /// </summary>
        /// <param name="SrcPath">源文件夹</param>
        /// <param name="DesPath">目的文件夹</param>
        public static bool CopyDirectory(string SrcPath, string DesPath, bool bOverwrite)
        {
            // Copies the files first, then recurses into each subdirectory. Returns false if this
            // level threw or any nested copy failed; a missing source returns true with nothing
            // copied.
            bool bResult = true;
            try
            {
                // A trailing backslash is forced so that destination paths can be built by plain
                // concatenation, e.g. "D:\out" and "a.txt" give "D:\out\a.txt".
                SrcPath = SrcPath.EndsWith("\\") ? SrcPath : SrcPath + "\\";
                DesPath = DesPath.EndsWith("\\") ? DesPath : DesPath + "\\";
                if (Directory.Exists(SrcPath))
                {
                    if (!Directory.Exists(DesPath))
                    {
                        Directory.CreateDirectory(DesPath);
                    }
                    foreach (string i in Directory.GetFiles(SrcPath))
                    {
                        FileInfo file = new FileInfo(i);
                        file.CopyTo(DesPath + file.Name, bOverwrite);
                    }
                    foreach (string i in Directory.GetDirectories(SrcPath))
                    {
                        DirectoryInfo subdir = new DirectoryInfo(i);
                        string DirPath = DesPath + subdir.Name;
                        // A failing subtree does not stop its remaining siblings; the failing call
                        // has already shown its own message box.
                        if (!FileHelp.CopyDirectory(i, DirPath, bOverwrite))
                        {
                            bResult = false;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                bResult = false;
                MessageBox.Show("CopyDirectory: " + System.Environment.NewLine + "源文件：" + SrcPath + System.Environment.NewLine + "目的文件：" + DesPath + System.Environment.NewLine + "错误信息" + e.Message);
            }
            return bResult;
        }
       /// <summary>
       ///  copy 排除已经备份的路径
       /// </summary>
       /// <param name="SrcPath">Source dir</param>
       /// <param name="DesPath">Des dir</param>
       /// <param name="bOverwrite"></param>
       /// <param name="IsBackupDirectory"></param>
       /// <returns></returns>
        public static bool CopyDirectory(string SrcPath, string DesPath, bool bOverwrite, Func<DirectoryInfo,bool > IsBackupDirectory)
        {
            // Works like the three-argument overload, but skips each immediate subdirectory for
            // which IsBackupDirectory returns true. Deeper levels are copied by the plain
            // overload, so the predicate applies only to the first level.
            bool bResult = true;
            try
            {
                SrcPath = SrcPath.EndsWith("\\") ? SrcPath : SrcPath + "\\";
                DesPath = DesPath.EndsWith("\\") ? DesPath : DesPath + "\\";
                if (Directory.Exists(SrcPath))
                {
                    if (!Directory.Exists(DesPath))
                    {
                        Directory.CreateDirectory(DesPath);
                    }
                    foreach (string i in Directory.GetFiles(SrcPath))
                    {
                        FileInfo file = new FileInfo(i);
                        file.CopyTo(DesPath + file.Name,bOverwrite);
                    }
                    foreach (string i in Directory.GetDirectories(SrcPath))
                    {
                        DirectoryInfo subdir = new DirectoryInfo(i);
                        if(!IsBackupDirectory(subdir))
                        {
                            string DirPath = DesPath  + subdir.Name;
                            if (!FileHelp.CopyDirectory(i, DirPath, bOverwrite))
                            {
                                bResult = false;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                bResult = false;
                MessageBox.Show("CopyDirectory: "+System.Environment.NewLine+"源文件："+SrcPath+System.Environment.NewLine+"目的文件："+DesPath+System.Environment.NewLine+"错误信息"+e.Message);
            }
            return bResult;
        }
        public static void CopyFile(string srcFile,string desDir)
        {
            // Does nothing when srcFile is missing. Otherwise it makes sure desDir exists, removes
            // any existing copy through DelFile (which first clears attributes such as read-only),
            // then copies with overwrite.
            try
            {
                if (File.Exists(srcFile))
                {
                    desDir = desDir.EndsWith("\\") ? desDir : desDir + "\\";
                    if (!Directory.Exists(desDir))
                    {
                        Directory.CreateDirectory(desDir);
                    }
                    DirectoryInfo desDirInfo = new DirectoryInfo(desDir);
                    desDirInfo.Attributes = FileAttributes.Normal & FileAttributes.Directory;
                    FileInfo srcFileInfo = new FileInfo(srcFile);
                    string desFile = desDir + srcFileInfo.Name;
                    if (File.Exists(desFile))
                    {
                        DelFile(desFile);
                    }
                    File.Copy(srcFile, desFile,true);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("CopyFile: " + System.Environment.NewLine + "源文件：" + srcFile + System.Environment.NewLine + "目的文件：" + desDir + System.Environment.NewLine + "错误信息" + e.Message);
            }
        }
        public static void DelFile(string srcPath)
        {
            try
            {
                if (File.Exists(srcPath))
                {
                    // Attributes are reset to Normal first because File.Delete throws on a
                    // read-only file.
                    File.SetAttributes(srcPath, FileAttributes.Normal);
                    File.Delete(srcPath);
                }
            }
            catch (Exception e)
            {
            }
        }
        public static void RenameFile(string srcFile,string sRenameFile)
        {
            // Has no try/catch, so a failing delete or move throws to the caller. The target is
            // cleared first because MoveTo throws when the destination already exists. If srcFile
            // is missing, the target is still deleted and nothing is moved.
            if (File.Exists(sRenameFile))
            {
                DelFile(sRenameFile);
            }
            if (File.Exists(srcFile))
            {
                FileInfo srcFileInfo = new FileInfo(srcFile);
                srcFileInfo.MoveTo(sRenameFile);
                File.SetAttributes(sRenameFile, FileAttributes.Normal);
            }
        }
        public static int GetFileCount(string sPath)
        {
            // Counts files only, recursively. On an error the message box is shown and the total
            // gathered so far at this level is returned.
            int nCount = 0;
            try
            {
                sPath = sPath.EndsWith("\\") ? sPath : sPath + "\\";
                if (Directory.Exists(sPath))
                {
                    nCount = nCount + Directory.GetFiles(sPath).Length;
                    foreach (string i in Directory.GetDirectories(sPath))
                    {
                        nCount = nCount + FileHelp.GetFileCount(i);
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("GetFileCount: " + e.Message);
            }
            return nCount;
        }
        public static int IsFileOpen(string sPath) //判断文件是否打开 0：文件不存在 1：文件可以打开 2：文件无法打开
        {
          if (!File.Exists(sPath))
          {
             return 0;
          }
          // The returned handle is compared with HFILE_ERROR (-1). A failed read-write open
          // returns 2; otherwise the handle is closed at once and 1 is returned.
          IntPtr vHandle = new IntPtr(unchecked((int)FileHelp._lopen(sPath, FileHelp.OF_READWRITE | FileHelp.OF_SHARE_DENY_NONE).ToInt64()));
          if (vHandle == FileHelp.HFILE_ERROR)
          {
            return 2;  
          }
          CloseHandle(vHandle);  
          return 1;
        }
        private static void SetFileProcess(string sHead,int nProcess,string sText)
        {
            if(OnUpdateProgress!=null)
            {
                // Only the part after the last backslash is shown, with the heading in front, e.g.
                // head "H" and "C:\t\a.dll" give "Ha.dll". Text without a backslash is passed
                // through with no heading. The sender is always null.
                int nPos = sText.LastIndexOf("\\");
                string sInfo = sText;
                if(nPos>-1)
                {
                    sInfo = sHead + sText.Substring(nPos + 1);
                }
                OnUpdateProgress(null, new UpdateProgressEventArgs(nProcess, sInfo));
            }
        }
    }
}
