// Stands in for the logger of the namespace Braneza.InoPro.InoLog that the manager calls (Info, Error):
// it formats and appends each line, with its time, to Log\<date>.log in the program's folder.
using System;
using System.IO;

namespace Braneza.InoPro.InoLog
{
    public static class Log
    {
        static readonly object _lock = new object();

        public static void Info(string format, params object[] args)
        {
            Write("INFO", args.Length == 0 ? format : string.Format(format, args));
        }

        public static void Error(Exception ex, string message)
        {
            Write("ERROR", message + ": " + ex);
        }

        static void Write(string level, string message)
        {
            try
            {
                lock (_lock)
                {
                    string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
                    Directory.CreateDirectory(dir);
                    File.AppendAllText(Path.Combine(dir, DateTime.Now.ToString("yyyy-MM-dd") + ".log"),
                        DateTime.Now.ToString("HH:mm:ss.fff") + " " + level + " " + message + Environment.NewLine);
                }
            }
            catch (IOException)
            {
            }
        }
    }
}
