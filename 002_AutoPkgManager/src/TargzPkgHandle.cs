/*
 * Unpacks a .tar.gz archive with SharpZipLib into a target folder, recreating regular files,
 * folders and symbolic links. The process current directory is switched to the target while
 * entries are written, so relative entry names land there, and it is restored in a finally block.
 * Each entry name, and each link target, is checked to resolve inside the target before anything
 * is written. ProgressChanged reports 0 at the start and 100 for every entry. The result is false
 * when any symbolic link could not be created.
 */
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;
using Braneza.InoPro.InoLog;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace AutoPkgManager
{
    public class TargzPkgHandle
    {
        public string TargetDirectory
        {
            set { _targetDirectory = value; }
            get { return _targetDirectory; }
        }

        public string TargetFile
        {
            set { _targetFile = value; }
            get { return _targetFile; }
        }

        private string _targetDirectory;
        private string _targetFile;

        /// <summary>
        /// Flag 0 asks the Win32 call for a file link; it returns a one-byte BOOLEAN, hence the I1
        /// marshalling.
        /// </summary>
        [DllImport("Kernel32", EntryPoint = "CreateSymbolicLink", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool CreateSymbolicLink(string symbolLink, string targetFile, uint flag);

        public event Action<int, string> ProgressChanged;

        public bool Decompress(string sourceFile, string targetPath)
        {
            if (!File.Exists(sourceFile))
                throw new FileNotFoundException(string.Format("未能找到文件 '{0}' ", sourceFile));

            if (!Directory.Exists(targetPath))
                Directory.CreateDirectory(targetPath);
            // Resolved before the current directory changes, so a relative targetPath is taken
            // from the caller's directory.
            string baseDir = Path.GetFullPath(targetPath);
            string currentDir = Environment.CurrentDirectory;
            // This is a process-wide setting: every thread sees it until the finally block
            // restores it.
            Environment.CurrentDirectory = targetPath;
            bool bLinksCreated = true;

            try
            {
            using (GZipInputStream gzipInputStream = new GZipInputStream(File.OpenRead(sourceFile)))
            {
                using (TarInputStream tarInputStream = new TarInputStream(gzipInputStream, Encoding.ASCII))
                {
                    ProgressChanged?.Invoke(0, "Start DeCompressExternalCompileTool");
                    TarEntry entry;
                    while ((entry = tarInputStream.GetNextEntry()) != null)
                    {
                        ProgressChanged?.Invoke(100, string.Format("ExternalCompileTool: {0}", entry.Name));
                        // Example: with base C:\T, entry ../x resolves to C:\x and is skipped
                        // silently.
                        if (!IsInsideDirectory(baseDir, entry.Name))
                            continue;
                        string outputDir = Path.GetDirectoryName(entry.Name);
                        string outputFile = Path.Combine(outputDir, Path.GetFileName(entry.Name));

                        // Only directory entries create folders, so a file whose folder has no
                        // earlier entry in the archive fails to open.
                        if (outputDir.Length > 0 && entry.IsDirectory)
                        {
                            Directory.CreateDirectory(outputDir);
                        }
                        else if (outputFile != string.Empty)
                        {
                            TarHeader header = entry.TarHeader;
                            if (string.IsNullOrEmpty(header.LinkName.ToString()))
                            {
                                using (FileStream outputStream = new FileStream(outputFile, FileMode.Create, FileAccess.Write))
                                {
                                    int bufferSize = 4096;
                                    byte[] buffer = new byte[bufferSize];
                                    int bytesRead;

                                    // The tar stream yields only the current entry's data, so this
                                    // loop stops at the end of that entry.
                                    while ((bytesRead = tarInputStream.Read(buffer, 0, buffer.Length)) > 0)
                                    {
                                        outputStream.Write(buffer, 0, bytesRead);
                                    }
                                }
                            }
                            else if (IsInsideDirectory(baseDir, Path.Combine(outputDir, header.LinkName.ToString())))
                            {
                                if (!CreateSymbolicLink(outputFile, header.LinkName.ToString(), 0))
                                    bLinksCreated = false;
                            }
                        }
                    }
                }
            }
            }
            finally
            {
                Environment.CurrentDirectory = currentDir;
            }
            return bLinksCreated;
        }

        private static bool IsInsideDirectory(string baseDir, string relativePath)
        {
            // The comparison is case-insensitive and requires the separator after the root, so
            // C:\T2\a is not inside C:\T.
            string fullPath = Path.GetFullPath(Path.Combine(baseDir, relativePath)).TrimEnd(Path.DirectorySeparatorChar);
            string root = baseDir.TrimEnd(Path.DirectorySeparatorChar);
            return string.Equals(fullPath, root, StringComparison.OrdinalIgnoreCase)
                || fullPath.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }
    }
}
