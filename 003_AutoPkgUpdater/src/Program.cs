/*
 * Entry point of the updater. It takes Source, Target and UpdatePath from the command line, sets
 * the UI language from the manager's configuration, then runs UpdateForm, which performs the
 * update. SwitchToProcess starts another program elevated and closes this one.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace AutoPkgUpdater
{
    public static class Program
    {
        public static string UpdatePath;
        public static string Source;
        public static string Target;
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        /// 
        [STAThread]
        static void Main(string[] args)
        {
            // Must run before the form is built, because UpdateForm's constructor reads localized
            // resources under the current UI culture.
            ParseArgs(args);

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new UpdateForm());
        }
        static void ParseArgs(string[] args)
        {
            if (args == null)
            {
                MessageBox.Show("not config parameter !");
                Environment.Exit(0);
            }
            // Exactly three arguments are required; any other count shows a message and ends the
            // process.
            if (args.Length != 3)
            {
                MessageBox.Show("parameter error! must Source/Target/UpdatePath");
                Environment.Exit(0);
                return;
            }
            Source = args[0];
            Target = args[1];
            UpdatePath = args[2];
            String sAppName = Application.ExecutablePath;
            // The language is taken from the config of AutoPkgManager.exe in the updater's own
            // folder.
            LanguageUtility.ConfigRunLanguage(string.Format("{0}\\AutoPkgManager.exe",System.IO.Path.GetDirectoryName(sAppName)) );
        }
        public static void SwitchToProcess(string processFile, string[] args)
        {
            System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo();
            info.UseShellExecute = true;
            info.WorkingDirectory = Application.StartupPath;
            info.FileName = processFile;
            if (args.Length > 0)
            {
                if (args.Length == 1)
                {
                    info.Arguments = args[0];
                }
                else
                {
                    System.Text.StringBuilder argList = new System.Text.StringBuilder();
                    for (int i = 0; i < args.Length; i++)
                    {
                        if (i == 0)
                        {
                            argList.Append(string.Format("\"{0}\"", args[i]));
                        }
                        else
                        {
                            argList.Append(string.Format(" \"{0}\"", args[i]));
                        }
                    }
                    info.Arguments = argList.ToString();
                }
            }

            // With UseShellExecute set, the runas verb asks Windows to start the program elevated.
            info.Verb = "runas";//以管理员权限启动
            try
            {
                System.Diagnostics.Process.Start(info);
            }
            catch (Exception e)
            {
                // If the start fails, the message is shown and this application keeps running;
                // only a successful start reaches Application.Exit.
                MessageBox.Show(e.Message);
                return;
            }
            Application.Exit();
        }
    }
}
