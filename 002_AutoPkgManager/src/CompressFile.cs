using System;
using System.IO;
using System.Windows.Forms;
using Braneza.InoPro.InoLog;
using ICSharpCode.SharpZipLib.Zip;

namespace AutoPkgManager
{
    /// <summary>
    /// Packs and unpacks the zips (packages and backups), reporting each entry as progress.
    /// </summary>
    class CompressFile
    {
        public static event UpdateProgressEventHandler OnUpdateProgress;

        /// <summary>
        /// Unpacks the zip into sOutPath, overwriting what is there; with bDelZipFile the zip is
        /// deleted afterwards. False when the zip cannot be read.
        /// </summary>
        public static bool DeCompressFiles(string sZipPath, string sOutPath, bool bDelZipFile)
        {
            try
            {
                long nCount;
                using (ZipFile zipFile = new ZipFile(sZipPath))
                {
                    nCount = zipFile.Count;
                }
                int nIndex = 0;
                FastZipEvents events = new FastZipEvents();
                events.ProcessFile = (sender, e) => SetProgress((int)(++nIndex * 100 / Math.Max(nCount, 1)), e.Name);
                new FastZip(events).ExtractZip(sZipPath, sOutPath, null);
                if (bDelZipFile)
                {
                    File.Delete(sZipPath);
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "CompressFile.DeCompressFiles");
                MessageBox.Show(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Packs the folder's content (not the folder itself) into sZipPath.
        /// </summary>
        public static void DoCompressFile(string sSrcPath, string sZipPath)
        {
            int nCount = FileHelp.GetFileCount(sSrcPath);
            int nIndex = 0;
            FastZipEvents events = new FastZipEvents();
            events.ProcessFile = (sender, e) => SetProgress(++nIndex * 100 / Math.Max(nCount, 1), e.Name);
            FastZip fastZip = new FastZip(events);
            fastZip.CreateEmptyDirectories = true;
            fastZip.CreateZip(sZipPath, sSrcPath, true, null);
        }

        public static void GenEmptyZip(string sZipPath)
        {
            using (ZipOutputStream zipStream = new ZipOutputStream(File.Create(sZipPath)))
            {
                zipStream.Finish();
            }
        }

        static void SetProgress(int nProgress, string sText)
        {
            if (OnUpdateProgress != null)
            {
                OnUpdateProgress(null, new UpdateProgressEventArgs(nProgress, sText));
            }
        }
    }
}
