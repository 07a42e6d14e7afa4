using System;
using System.Windows.Forms;

namespace AutoPkgManager
{
    public static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            LanguageUtility.ConfigRunLanguage();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm(args));
        }

        /// <summary>
        /// Starts the program with the arguments (two or more are each quoted), then ends this one,
        /// so that the updater can replace it or the restarted manager can take its place.
        /// </summary>
        public static void SwitchToProcess(string processFile, string[] args)
        {
            System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo();
            info.UseShellExecute = true;
            info.WorkingDirectory = Application.StartupPath;
            info.FileName = processFile;
            if (args.Length == 1)
            {
                info.Arguments = args[0];
            }
            else if (args.Length > 1)
            {
                info.Arguments = "\"" + string.Join("\" \"", args) + "\"";
            }
            info.Verb = "runas";//以管理员权限启动
            try
            {
                System.Diagnostics.Process.Start(info);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                return;
            }
            Environment.Exit(0);
        }
    }
}
