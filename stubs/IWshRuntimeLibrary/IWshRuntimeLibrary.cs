// Stands in for the COM library IWshRuntimeLibrary (Windows Script Host), with only the members
// that the manager's ShortcutHelper calls. A shortcut is saved as a small text file of
// "Name=Value" lines at its .lnk path, and read back from there.
using System.Collections.Generic;
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string WorkingDirectory { get; set; }
        int WindowStyle { get; set; }
        string Arguments { get; set; }
        string Description { get; set; }
        string IconLocation { get; set; }
        void Save();
    }

    public class WshShell
    {
        public object CreateShortcut(string PathLink)
        {
            var shortcut = new WshShortcut(PathLink);
            if (File.Exists(PathLink))
            {
                var values = new Dictionary<string, string>();
                foreach (string line in File.ReadAllLines(PathLink))
                {
                    int n = line.IndexOf('=');
                    if (n > 0)
                        values[line.Substring(0, n)] = line.Substring(n + 1);
                }
                values.TryGetValue("TargetPath", out string target);
                values.TryGetValue("Arguments", out string arguments);
                shortcut.TargetPath = target;
                shortcut.Arguments = arguments;
            }
            return shortcut;
        }
    }

    class WshShortcut : IWshShortcut
    {
        readonly string _path;

        public WshShortcut(string path)
        {
            _path = path;
        }

        public string TargetPath { get; set; }
        public string WorkingDirectory { get; set; }
        public int WindowStyle { get; set; }
        public string Arguments { get; set; }
        public string Description { get; set; }
        public string IconLocation { get; set; }

        public void Save()
        {
            File.WriteAllLines(_path, new[] { "TargetPath=" + TargetPath, "WorkingDirectory=" + WorkingDirectory,
                "Arguments=" + Arguments, "Description=" + Description, "IconLocation=" + IconLocation });
        }
    }
}
