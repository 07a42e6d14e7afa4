// Stands in for the COM library Shell32 (Windows' shell objects), with only the members that the
// manager's ShortcutHelper calls. Folders and items are the file system's; no shell verbs exist
// here, so Verbs() is empty and pinning to the task bar does nothing.
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Shell32
{
    public class Shell
    {
        public Folder NameSpace(object vDir)
        {
            string path = vDir as string;
            return Directory.Exists(path) ? new Folder(path) : null;
        }
    }

    public class Folder
    {
        readonly string _path;

        internal Folder(string path)
        {
            _path = path;
        }

        public FolderItem ParseName(string bName)
        {
            string path = Path.Combine(_path, bName);
            return File.Exists(path) || Directory.Exists(path) ? new FolderItem() : null;
        }
    }

    public class FolderItem
    {
        public FolderItemVerbs Verbs()
        {
            return new FolderItemVerbs();
        }
    }

    public class FolderItemVerbs : IEnumerable
    {
        readonly List<FolderItemVerb> _verbs = new List<FolderItemVerb>();

        public IEnumerator GetEnumerator()
        {
            return _verbs.GetEnumerator();
        }
    }

    public class FolderItemVerb
    {
        public string Name { get; set; }

        public void DoIt()
        {
        }
    }
}
