using System.Diagnostics;
using System.IO;

namespace AutoPkgManager
{
    /// <summary>
    /// Runs the batch files that a package installs (Batch/BatchExeConfig.xml).
    /// </summary>
    class InstallController
    {
        /// <summary>
        /// Runs the batch file through cmd in its own folder and waits for it to end.
        /// </summary>
        public static void ExeBatFile(string sBatPath)
        {
            ProcessStartInfo info = new ProcessStartInfo("cmd.exe", "/c \"" + sBatPath + "\"");
            info.WorkingDirectory = Path.GetDirectoryName(sBatPath);
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            using (Process process = Process.Start(info))
            {
                process.WaitForExit();
            }
        }
    }

    /// <summary>
    /// Tells the shell that file associations changed, so the desktop redraws its icons.
    /// </summary>
    class DeskRefresh
    {
        [System.Runtime.InteropServices.DllImport("shell32.dll")]
        static extern void SHChangeNotify(int wEventId, int uFlags, System.IntPtr dwItem1, System.IntPtr dwItem2);

        public static void DeskRef()
        {
            SHChangeNotify(0x08000000, 0, System.IntPtr.Zero, System.IntPtr.Zero);
        }
    }
}
