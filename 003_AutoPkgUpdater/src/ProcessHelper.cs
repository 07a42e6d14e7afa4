/*
 * Reports whether a process named AutoPkgManager is running from exactly the given executable
 * path.
 */
using System.Diagnostics;
using System.Windows.Forms;

namespace AutoPkgUpdater
{
    public static class ProcessHelper
    {
        public static bool  CheckProcessRun(string applicationFile)
        {
            var processes = Process.GetProcessesByName("AutoPkgManager");

            foreach (Process process in processes)
            {
                if (process == null) continue;
                try
                {
                    // Reading MainModule can throw for processes this one cannot inspect; such
                    // processes are skipped. The path comparison is case-sensitive.
                    if (process.MainModule == null)
                    {
                        continue;
                    }
                    if (string.Compare(process.MainModule.FileName, applicationFile) == 0)
                    {
                        return true;
                    }
                }
                catch
                {
                }
            }
            return false;
        }
    }
}
