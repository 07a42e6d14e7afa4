/*
 * Checks the updater program and two of its helpers, each test in its own temp folder. The first
 * test runs the built updater under mono in an app folder. That folder holds the test's DLLs and a
 * manager compiled on the spot. The test then checks the backup, the copied files and the
 * arguments the manager was restarted with. The other two call FileHelp.CopyDirectory with a
 * folder filter, and LanguageUtility on a config file and on culture names.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using AutoPkgUpdater;
using Xunit;

namespace Tests
{
    public class UpdaterTests
    {
        /// <summary>
        /// The "N" GUID keeps the folders of different tests and runs apart; none are deleted
        /// afterwards.
        /// </summary>
        static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "upd" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void UpdateBacksUpCopiesAndRestartsManager()
        {
            // backup0.9 lets the test check that an older backup stays out of the new one.
            string root = NewDir(), source = Path.Combine(root, "new"), target = Path.Combine(root, "app");
            Directory.CreateDirectory(source);
            Directory.CreateDirectory(Path.Combine(target, "backup0.9"));
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string f in Directory.GetFiles(bin, "*.dll")) File.Copy(f, Path.Combine(target, Path.GetFileName(f)));
            foreach (string f in new[] { "AutoPkgUpdater.exe", "AutoPkgUpdater.exe.config" }) File.Copy(Path.Combine(bin, f), Path.Combine(target, f));
            // The manager that the updater restarts: it only records its arguments.
            var parameters = new CompilerParameters { GenerateExecutable = true, OutputAssembly = Path.Combine(target, "AutoPkgManager.exe") };
            // The test expects the backup folder to be named after this file version. The relative
            // args.txt lands in target only if the manager is started there.
            CompilerResults built = CodeDomProvider.CreateProvider("CSharp").CompileAssemblyFromSource(parameters,
                "[assembly: System.Reflection.AssemblyFileVersion(\"2.1.0.0\")] class M { static void Main(string[] a) { System.IO.File.WriteAllLines(\"args.txt\", a); } }");
            Assert.Empty(built.Errors);
            File.WriteAllText(Path.Combine(target, "old.txt"), "old");
            File.WriteAllText(Path.Combine(source, "old.txt"), "new");

            // Arguments are the source folder, the target folder and the package name. With
            // UseShellExecute off, mono is looked up on the PATH.
            var info = new ProcessStartInfo("mono", string.Format("AutoPkgUpdater.exe \"{0}\" \"{1}\" pkg.autopkg", source, target)) { WorkingDirectory = target, UseShellExecute = false };
            using (Process updater = Process.Start(info))
                Assert.True(updater.WaitForExit(60000));
            string args = Path.Combine(target, "args.txt");
            // The manager runs as its own process, so args.txt may appear after the updater exits:
            // up to 100 polls, 100 ms apart.
            for (int i = 0; i < 100 && !File.Exists(args); i++) System.Threading.Thread.Sleep(100);

            Assert.Equal("old", File.ReadAllText(Path.Combine(target, "backup2.1.0.0", "old.txt")));
            Assert.False(Directory.Exists(Path.Combine(target, "backup2.1.0.0", "backup0.9")));
            Assert.Equal("new", File.ReadAllText(Path.Combine(target, "old.txt")));
            Assert.Equal(new[] { "pkg.autopkg", "1" }, File.ReadAllLines(args));
        }

        [Fact]
        public void CopyDirectorySkipsFilteredFoldersOnlyAtTopAndOverwritesOnRequest()
        {
            string src = NewDir(), dst = NewDir();
            Directory.CreateDirectory(Path.Combine(src, "backup1"));
            Directory.CreateDirectory(Path.Combine(src, "lib", "backup2"));
            File.WriteAllText(Path.Combine(src, "a.txt"), "src");
            File.WriteAllText(Path.Combine(dst, "a.txt"), "dst");

            // backup1 at the top is skipped but lib/backup2 is copied, so the filter sees only
            // direct subfolders; true lets a.txt be overwritten.
            Assert.True(FileHelp.CopyDirectory(src, dst, true, d => d.Name.StartsWith("backup")));
            Assert.Equal("src", File.ReadAllText(Path.Combine(dst, "a.txt")));
            Assert.False(Directory.Exists(Path.Combine(dst, "backup1")));
            Assert.True(Directory.Exists(Path.Combine(dst, "lib", "backup2")));
        }

        [Fact]
        public void LanguageComesFromTheManagerConfigAndChineseNamesMap()
        {
            string dir = NewDir(), exe = Path.Combine(dir, "AutoPkgManager.exe");
            File.WriteAllText(exe, "");
            File.WriteAllText(exe + ".config", "<?xml version=\"1.0\"?><configuration><appSettings><add key=\"language\" value=\"zh-CHT\"/></appSettings></configuration>");
            Assert.Equal("zh-CHT", LanguageUtility.GetToolLanguage(exe));

            // zh-CN gives 1, zh-hk gives 2 even in lower case, and a non-Chinese name gives 3.
            Assert.Equal(1, LanguageUtility.IsChineseLanguageName("zh-CN"));
            Assert.Equal(2, LanguageUtility.IsChineseLanguageName("zh-hk"));
            Assert.Equal(3, LanguageUtility.IsChineseLanguageName("de-DE"));
        }
    }
}
