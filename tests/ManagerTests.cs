/*
 * Runs end-to-end checks of the package manager against a throwaway host folder that each test
 * builds for itself. NewHost lays out the host; Package writes a package source and zips it into
 * an .autopkg; Install runs the manager as a separate mono process and polls for the backup zip it
 * leaves behind. Checks that touch forms or static state run inside InHost. InHost passes the host
 * path and the test body into a fresh AppDomain through SetData, then unloads that domain. Where a
 * test installs, it does so before InHost, because the in-domain checks read the records that the
 * install wrote under BackUp.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AutoPkgManager;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The manager's jobs on a host laid out as the program expects: a temp folder holding the
    /// host stand-in AutoShop.exe (file version 4.11.0.0) and the manager's folder. Installs run
    /// the manager itself from the command line (with "%1", so Next is pressed by itself); the
    /// other jobs run in an AppDomain based in the manager's folder, so that the host is found
    /// there and the program's statics start afresh.
    /// </summary>
    public class ManagerTests
    {
        /// <summary>
        /// Builds a host in a uniquely named temp folder and returns its path. Every file under the
        /// test's base directory, subfolders included, is copied into host/AutoPkgManager by
        /// swapping the base-path prefix. AutoShop.exe and Profiles are then moved up to the host
        /// root.
        /// </summary>
        static string NewHost()
        {
            string host = Path.Combine(Path.GetTempPath(), "host" + Guid.NewGuid().ToString("N"));
            string dir = Path.Combine(host, "AutoPkgManager");
            Directory.CreateDirectory(dir);
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string f in Directory.GetFiles(bin, "*", SearchOption.AllDirectories))
            {
                // The directory is created first because File.Copy does not create missing
                // folders; swapping the base path for dir plus a slash keeps each file's relative
                // path under dir.
                Directory.CreateDirectory(Path.GetDirectoryName(f.Replace(bin, dir + "/")));
                File.Copy(f, f.Replace(bin, dir + "/"));
            }
            // Both moves throw if the test output holds no AutoShop.exe or no Profiles folder, so
            // the tests' output must include both.
            File.Move(Path.Combine(dir, "AutoShop.exe"), Path.Combine(host, "AutoShop.exe"));
            Directory.Move(Path.Combine(dir, "Profiles"), Path.Combine(host, "Profiles"));
            string config = Path.Combine(dir, "AutoPkgManager.exe.config");
            // The pattern accepts any current value, empty included, so the language always ends
            // as en, and the English texts the tests assert are the ones loaded.
            File.WriteAllText(config, System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(config), "key=\"language\" value=\"[^\"]*\"", "key=\"language\" value=\"en\""));
            return host;
        }

        /// <summary>A package: Config.ini, the two directory lists and the given UpdatePackage files.</summary>
        static string Package(string host, int type, string name, string version, string depend, string lib, params string[] files)
        {
            // A unique source folder lets one host hold several packages; the zip is written
            // beside it with the .autopkg extension.
            string src = Path.Combine(host, "src" + Guid.NewGuid().ToString("N")), update = Path.Combine(src, "UpdatePackage");
            Directory.CreateDirectory(update);
            File.WriteAllText(Path.Combine(src, "Config.ini"), string.Format("[PlatFormType]\nplatType=PLC\n[UpdateOption]\nSoftwareName={0}\nSoftwareVersion={1}\n" +
                "UpdateNote=note {0}\nProfileName=AutoShop(V{1})\nLibName={3}\nLibVersion=1.0.0\n[CodesysVersion]\nCodesysSoftwareVer=3.5\n" +
                "[DependencyVersion]\nDependVersion={2}\n[PackageType]\nPackType={4}\n", name, version, depend, lib, type));
            string map = "<InstallDirectory><PlatType name=\"PLC\">{0}</PlatType></InstallDirectory>";
            string dirs = "";
            // Each of the four folders maps to a destination of the same name under the PLC
            // platform type, matching platType in Config.ini.
            foreach (string d in new[] { "Profiles", "Library", "InoProShopTool", "InoProShopRepairTool" })
                dirs += string.Format("<Directory name=\"{0}\"><DesPath>{0}</DesPath></Directory>", d);
            File.WriteAllText(Path.Combine(update, "InstallFileDirectory.xml"), string.Format(map, dirs));
            // The delete list names Profiles\Old.txt, which is why the first test expects a
            // prepared Old.txt to disappear and to reappear under Return/Profiles in the backup
            // zip.
            File.WriteAllText(Path.Combine(update, "DeleteFileDirectory.xml"), string.Format(map, "<Directory name=\"Old\"><DesPath>Profiles\\Old.txt</DesPath></Directory>"));
            for (int i = 0; i < files.Length; i += 2)
            {
                string path = Path.Combine(update, files[i]);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, files[i + 1]);
            }
            string pkg = src + ".autopkg";
            // Entries are stored relative to src with recursion and no filter, so Config.ini and
            // UpdatePackage sit at the archive root.
            new FastZip().CreateZip(pkg, src, true, null);
            return pkg;
        }

        /// <summary>Installs as a user does from the command line: "AutoPkgManager.exe package x%1".</summary>
        static void Install(string host, string pkg, string version)
        {
            // The working directory is the manager folder, so the relative exe name resolves
            // there. MONO_IOMAP=all lets mono match Windows-style backslash paths and
            // case-insensitive names.
            var info = new ProcessStartInfo("mono", string.Format("AutoPkgManager.exe \"{0}\" x%1", pkg)) { WorkingDirectory = Path.Combine(host, "AutoPkgManager"), UseShellExecute = false };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process manager = Process.Start(info))
            {
                // The backup zip is named after the version argument, so callers pass the package
                // version, or the library version 1.0.0 for a library package.
                string zip = Path.Combine(host, "BackUp", version + ".zip");
                // Polls every 100 ms for at most 600 rounds, about 60 s, until the zip exists and
                // Temp is gone. On timeout the loop just ends and the later assertions fail.
                for (int i = 0; i < 600 && !(File.Exists(zip) && !Directory.Exists(Path.Combine(host, "Temp"))); i++)
                    Thread.Sleep(100);
                // Kill is the only way this code ends the manager process; the extra 300 ms gives
                // the manager time to run past the polled condition.
                Thread.Sleep(300);
                manager.Kill();
            }
        }

        /// <summary>
        /// Runs body, then a collection pass in the same domain; the domain is unloaded even when
        /// body throws, and body's exception surfaces from DoCallBack.
        /// </summary>
        static void InHost(string host, CrossAppDomainDelegate body)
        {
            string dir = Path.Combine(host, "AutoPkgManager");
            AppDomain domain = AppDomain.CreateDomain("host", null, new AppDomainSetup { ApplicationBase = dir, ConfigurationFile = Path.Combine(dir, "AutoPkgManager.exe.config") });
            // The delegate is passed into the domain rather than called directly, so bodies use
            // Host instead of capturing the test's locals.
            domain.SetData("host", host);
            domain.SetData("body", body);
            try
            {
                domain.DoCallBack(RunBody);
                // Frees MainForm's named mutex, so that the next MainForm is not a second instance.
                domain.DoCallBack(() => { GC.Collect(); GC.WaitForPendingFinalizers(); });
            }
            finally
            {
                // Unloading in finally releases the domain and its loaded assemblies when an
                // assertion fails, too.
                AppDomain.Unload(domain);
            }
        }

        /// <summary>Assertion failures cross back to the test as plain exceptions.</summary>
        static void RunBody()
        {
            try
            {
                ((CrossAppDomainDelegate)AppDomain.CurrentDomain.GetData("body"))();
            }
            catch (Exception e)
            {
                // e.ToString() keeps the original type, message and stack in the test output.
                throw new Exception(e.ToString());
            }
        }

        /// <summary>
        /// Meaningful only inside a domain made by InHost; elsewhere no "host" data is set.
        /// </summary>
        static string Host => (string)AppDomain.CurrentDomain.GetData("host");

        /// <summary>
        /// Reads a private instance field by name. A wrong name makes GetField return null and the
        /// call then throws; private fields declared on base classes are not found.
        /// </summary>
        static T Field<T>(object obj, string name) => (T)obj.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(obj);

        /// <summary>
        /// Looks the method up by name alone, so an overloaded name throws AmbiguousMatchException;
        /// an exception thrown by the method arrives wrapped in TargetInvocationException.
        /// </summary>
        static object Call(object obj, string name, params object[] args) => obj.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(obj, args);

        static string P1(string host) => Package(host, 0, "AutoShop(V4.11.0.1)", "4.11.0.1", "4.11.0.0", "-", "Profiles/Settings.txt", "v1",
            "Profiles/AutoShop(V4.11.0.1).profile", "p1", "InoProShopTool/tool.txt", "t", "InoProShopRepairTool/repair.txt", "r");

        static string P2(string host) => Package(host, 0, "AutoShop(V4.11.0.2)", "4.11.0.2", "4.11.0.0", "-", "Profiles/Settings.txt", "v2",
            "Profiles/AutoShop(V4.11.0.2).profile", "p2");

        [Fact]
        public void InstallFromCommandLinePlacesFilesWritesRecordsAndListsPackage()
        {
            string host = NewHost();
            // Old.txt is the file the package's delete list names.
            File.WriteAllText(Path.Combine(host, "Profiles", "Old.txt"), "old");
            Install(host, P1(host), "4.11.0.1");

            Assert.Equal("v1", File.ReadAllText(Path.Combine(host, "Profiles", "Settings.txt")));
            Assert.True(File.Exists(Path.Combine(host, "InoProShopTool", "tool.txt")));
            Assert.False(File.Exists(Path.Combine(host, "Profiles", "Old.txt")));
            Assert.Contains("<Name>AutoShop(V4.11.0.1)</Name>", File.ReadAllText(Path.Combine(host, "BackUp", "PackageCache.xml")));
            Assert.Contains("<processType>Install</processType>", File.ReadAllText(Path.Combine(host, "BackUp", "PatchInstallHistory.xml")));
            using (ZipFile zip = new ZipFile(Path.Combine(host, "BackUp", "4.11.0.1.zip")))
            {
                Assert.NotNull(zip.GetEntry("Return.xml"));
                Assert.NotNull(zip.GetEntry("Return/Profiles/Old.txt"));
            }
            // The listing check runs after the install, because it reads the records written under
            // BackUp.
            InHost(host, ListSelectAndDetails);
        }

        static void ListSelectAndDetails()
        {
            // The config written by NewHost is applied before any form is made, so the English
            // button text can be asserted.
            LanguageUtility.ConfigRunLanguage();
            var form = new MainForm(new string[0]);
            form.Show();
            // Lets the shown form process pending window messages before its fields are read.
            Application.DoEvents();
            TreeListView list = Field<TreeListView>(form, "PackageInfoTreeView");
            Assert.Equal(1, list.Items.Count);
            // P1's tool files appear as the package's two child rows, in this order.
            Assert.Equal(new[] { "InoProShopTool", "InoProShopRepairTool" }, new[] { list.Items[0].Items[0].SubItems[1].Text, list.Items[0].Items[1].SubItems[1].Text });
            list.Items[0].Selected = true;
            Application.DoEvents();
            Assert.Equal("AutoShop(V4.11.0.1)", Field<ToolStripStatusLabel>(form, "CrrentState").Text);
            Assert.Equal("Roll back", Field<Button>(form, "SoftwareRecover").Text);

            // The package cache is keyed by software name.
            var detail = new DetailForm(PackageCacheParse.Parse()["AutoShop(V4.11.0.1)"]);
            Assert.Contains("note AutoShop(V4.11.0.1)", Field<RichTextBox>(detail, "PatchBaseInfoText").Text);
            ZalteVo.TreeTableView files = Field<ZalteVo.TreeTableView>(detail, "_treeTableView");
            bool nested = false;
            // P1 puts two files into Profiles and one into each tool folder, so the check passes
            // when any top-level node has exactly two children.
            foreach (ZalteVo.TreeTableViewNode node in files.Nodes)
                nested |= node.Nodes.Count == 2;
            Assert.True(nested);
            detail.Dispose();
            form.Dispose();
        }

        [Fact]
        public void UninstallOfLibraryRestoresReplacedFileDeletesAddedOnesAndRecordsIt()
        {
            string host = NewHost();
            // The software package goes in first, so Settings.txt holds v1 before the library
            // replaces it.
            Install(host, P1(host), "4.11.0.1");
            // A library installs on a host whose Profiles folder holds no profile.
            foreach (string profile in Directory.GetFiles(Path.Combine(host, "Profiles"), "*.profile"))
                File.Delete(profile);
            // PackType 1 with LibName MyLib; the version argument 1.0.0 is the library version,
            // which names the backup zip.
            Install(host, Package(host, 1, "AutoShop(V4.11.0.1)", "4.11.0.1", "4.11.0.0", "MyLib", "Profiles/Settings.txt", "lib",
                "Library/MyLib/1.0.0/MyLib.lib", "l", "Library/MyLib/1.0.0/MyLib.lic", "c"), "1.0.0");
            Assert.Equal("lib", File.ReadAllText(Path.Combine(host, "Profiles", "Settings.txt")));
            // After the uninstall, v1 should be back, the MyLib folder gone, and both the backup
            // zip and the cache entry removed.
            InHost(host, UninstallLibrary);
            Assert.Equal("v1", File.ReadAllText(Path.Combine(host, "Profiles", "Settings.txt")));
            Assert.False(Directory.Exists(Path.Combine(host, "Library", "MyLib")));
            Assert.False(File.Exists(Path.Combine(host, "BackUp", "1.0.0.zip")));
            Assert.DoesNotContain("MyLib", File.ReadAllText(Path.Combine(host, "BackUp", "PackageCache.xml")));
        }

        static void UninstallLibrary()
        {
            var form = new MainForm(new string[0]);
            TreeListView list = Field<TreeListView>(form, "PackageInfoTreeView");
            // The library is the second top-level row, after the software package.
            Assert.Equal("MyLib", list.Items[1].SubItems[1].Text);
            Package lib = PackageCacheParse.Parse()["MyLib"];
            Assert.Equal("MyLib.lic", lib.LicFiles.LicenseFileArray[0].Name);
            Assert.Equal("MyLib", lib.LicFiles.LicenseFileArray[0].LibName);
            // UnStallPackage is invoked directly by reflection, with no button click or dialog
            // involved.
            Call(form, "UnStallPackage", lib);
            form.Dispose();

            var history = new PackageHistory();
            ListView records = Field<ListView>(history, "HistoryList");
            // The history holds two installs and the uninstall, and item 0 is the uninstall.
            // Columns 0, 1 and 3 hold name, version and process type; column 2 is not checked.
            Assert.Equal(3, records.Items.Count);
            Assert.Equal(new[] { "MyLib", "1.0.0", "UnInstall" }, new[] { records.Items[0].SubItems[0].Text, records.Items[0].SubItems[1].Text, records.Items[0].SubItems[3].Text });
            history.Dispose();
        }

        [Fact]
        public void RollBackOffersEarlierVersionsAndGoingBackRestoresTheirFiles()
        {
            string host = NewHost();
            Install(host, P1(host), "4.11.0.1");
            Install(host, P2(host), "4.11.0.2");
            InHost(host, RollBack);
            Assert.Equal("v1", File.ReadAllText(Path.Combine(host, "Profiles", "Settings.txt")));
            Assert.False(File.Exists(Path.Combine(host, "Profiles", "AutoShop(V4.11.0.2).profile")));
            Assert.True(File.Exists(Path.Combine(host, "Profiles", "AutoShop(V4.11.0.1).profile")));
            // The open command for AutoShop.Project must name the profile of the version rolled
            // back to.
            using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Classes\AutoShop.Project\shell\open\command"))
                Assert.Contains("--profile=\"AutoShop(V4.11.0.1)\"", (string)key.GetValue(""));
        }

        static void RollBack()
        {
            var form = new MainForm(new string[0]);
            var dialog = new SetBackVersion(PackageCacheParse.GetSoftwarePackage());
            ListBox versions = Field<ListBox>(dialog, "VersionList");
            Assert.Equal(new object[] { "4.11.0.1", "4.11.0.0" }, new[] { versions.Items[0], versions.Items[1] });
            dialog.DialogResult = DialogResult.Cancel;
            Assert.Null(dialog.GetBackVersion());
            dialog.DialogResult = DialogResult.OK;
            // With OK and no selection set by the test, the packages to undo are just 4.11.0.2.
            List<Package> back = dialog.GetBackVersion();
            Assert.Equal(new[] { "4.11.0.2" }, back.ConvertAll(p => p.Version));
            Call(form, "UnStallPackage", back[0]);
            // InitPackList rebuilds the tree, so the remaining package's version column reads
            // 4.11.0.1.
            Call(form, "InitPackList");
            Assert.Equal("4.11.0.1", Field<TreeListView>(form, "PackageInfoTreeView").Items[0].SubItems[2].Text);
            form.Dispose();

            // A backed-up file that is no longer installed, alone in its record, is put back.
            string backup = Path.Combine(Host, "BackUp", "gone");
            Directory.CreateDirectory(Path.Combine(backup, "Profiles"));
            File.WriteAllText(Path.Combine(backup, "Profiles", "Gone.txt"), "gone");
            // A hand-built record with PackageType "1" and one file flagged neither new nor
            // deleted, backed up under BackUp/gone; StartUnInstall copies it back to InstallPath.
            UnInstallHelper.StartUnInstall(new BackUpFileInfoDefine { PackageType = "1", BackupFileDictionary = backup, BkFileInfo = new BkFileInfoDefine { BkFiles = new[] {
                new BkFileDefine { FileName = "Gone.txt", InstallPath = Host + "\\Profiles\\Gone.txt", NewAddFlag = "False", DetFlag = "False" } } } });
            Assert.Equal("gone", File.ReadAllText(Path.Combine(Host, "Profiles", "Gone.txt")));
        }

        [Fact]
        public void InstallChecksRefuseOlderInstalledAndTooNewPackages()
        {
            string host = NewHost();
            Install(host, P2(host), "4.11.0.2");
            foreach (string[] c in new[] { new[] { "4.11.0.1", "4.11.0.0", "IsVersionIncrement" }, new[] { "4.11.0.2", "4.11.0.0", "installed" }, new[] { "4.12.0.1", "4.12.0.0", "IsVersionMatch" }, new[] { "4.11.0.3", "4.12.0.0|4.11.0.0", "" }, new[] { "4.11.3", "4.11.0.0", "" }, new[] { "4.11.0.4", "4.12.0.0|4.13.0.0", "NoHostVersion" } })
            {
                // The folder name ends in the expected tag, which Refusals reads back with
                // EndsWith; an empty tag means every check passes and the package is not
                // installed.
                string dir = Path.Combine(host, "ini" + c[0] + c[2]);
                Directory.CreateDirectory(dir);
                File.WriteAllText(Path.Combine(dir, "Config.ini"), string.Format("[UpdateOption]\nSoftwareName=AutoShop(V{0})\nSoftwareVersion={0}\nLibName=-\nLibVersion=-\n" +
                    "[DependencyVersion]\nDependVersion={1}\n[PackageType]\nPackType=0\n", c[0], c[1]));
            }
            InHost(host, Refusals);
        }

        static void Refusals()
        {
            // Loads the package cache before the checks query it.
            PackageCacheParse.Parse();
            foreach (string dir in Directory.GetDirectories(Host, "ini*"))
            {
                // No constructor runs, so _IniData is the only state set on the form when the
                // three checks are invoked.
                var form = (InstallForm)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(InstallForm));
                var ini = new IniData(Path.Combine(dir, "Config.ini"));
                typeof(InstallForm).GetField("_IniData", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, ini);
                bool match = (bool)Call(form, "IsVersionMatch"), standard = (bool)Call(form, "IsStandardVersionCheck"), increment = (bool)Call(form, "IsVersionIncrement");
                bool installed = PackageCacheParse.IsExistPackage(ini.PackageType, ini.SoftwareName, ini.LibName);
                Assert.Equal(!dir.EndsWith("IsVersionMatch") && !dir.EndsWith("NoHostVersion"), match);
                Assert.Equal(!dir.EndsWith("IsVersionMatch"), standard);
                Assert.Equal(!dir.EndsWith("IsVersionIncrement"), increment);
                Assert.Equal(dir.EndsWith("installed"), installed);
            }
        }

        [Fact]
        public void LanguageChoiceIsSavedToTheConfigAndReadBack()
        {
            string host = NewHost();
            InHost(host, () =>
            {
                Assert.Equal("en", LanguageUtility.GetToolLanguage());
                // The choice is written to the manager's config file, which the test then reads
                // from outside the domain.
                LanguageUtility.SaveLanguage(LanguageUtility.KEY_ZH);
            });
            Assert.Contains("key=\"language\" value=\"zh-CHS\"", File.ReadAllText(Path.Combine(host, "AutoPkgManager", "AutoPkgManager.exe.config")));
            // A new domain reads the config afresh, so the resources follow the saved choice and
            // VersionUnInstall yields the Chinese text.
            InHost(host, () =>
            {
                LanguageUtility.ConfigRunLanguage();
                Assert.Equal("卸载", AutoPkgManager.Properties.Resources.VersionUnInstall);
            });
        }

        [Fact]
        public void HelpHandsTheLanguagesFileToTheOpener()
        {
            string host = NewHost(), opener = Path.Combine(host, "bin");
            Directory.CreateDirectory(opener);
            // A shell script named xdg-open writes its first argument to opened.txt; putting its
            // folder first on PATH makes it the opener that gets found.
            File.WriteAllText(Path.Combine(opener, "xdg-open"), "#!/bin/sh\necho \"$1\" > \"" + Path.Combine(host, "opened.txt") + "\"\n");
            Process.Start("chmod", "+x " + Path.Combine(opener, "xdg-open")).WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            // PATH belongs to the test process, so it is restored in finally even if the body
            // throws.
            Environment.SetEnvironmentVariable("PATH", opener + ":" + path);
            try
            {
                InHost(host, () => Call(new MainForm(new string[0]), "Help_Click", null, EventArgs.Empty));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
            // The opener runs as a separate process, so the test waits up to about 5 s for its
            // output.
            for (int i = 0; i < 50 && !File.Exists(Path.Combine(host, "opened.txt")); i++) Thread.Sleep(100);
            // The expected file name carries the en suffix, matching the language NewHost set.
            Assert.Equal(Path.Combine(Application.StartupPath, "AutoPackageNote_en.pdf"), File.ReadAllText(Path.Combine(host, "opened.txt")).Trim());
        }

        [Fact]
        public void CancelAfterTheBackupRestoresReplacedFilesAndRemovesNewOnes()
        {
            string host = NewHost();
            Install(host, P1(host), "4.11.0.1");
            // The copy gets a fixed name so that CancelInstall can find it through Host.
            File.Copy(P2(host), Path.Combine(host, "p2.autopkg"));
            // The user confirms Cancel once the first file has been installed.
            InHost(host, () => CancelInstall(data => Field<bool>(data, "_bFinishBackup")));
            Assert.Equal("v1", File.ReadAllText(Path.Combine(host, "Profiles", "Settings.txt")));
            Assert.False(File.Exists(Path.Combine(host, "Profiles", "AutoShop(V4.11.0.2).profile")));
            Assert.DoesNotContain("4.11.0.2", File.ReadAllText(Path.Combine(host, "BackUp", "PackageCache.xml")));

            // A Cancel during the backup, once the file that the package deletes is gone, puts it back.
            File.WriteAllText(Path.Combine(host, "Profiles", "Old.txt"), "old");
            // The second run stops once the package has removed Old.txt, which was recreated just
            // above.
            InHost(host, () => CancelInstall(data => !File.Exists(Path.Combine(Host, "Profiles", "Old.txt"))));
            Assert.Equal("old", File.ReadAllText(Path.Combine(host, "Profiles", "Old.txt")));
        }

        static void CancelInstall(Func<InstallPackageData, bool> stop)
        {
            var form = new MainForm(new string[0]);
            string pkg = Path.Combine(Host, "p2.autopkg");
            // CopyPackFile runs on the package before InstallForm is built from the same path.
            Call(form, "CopyPackFile", pkg);
            var install = new InstallForm(pkg, null, true, false);
            // Page 1 of the wizard is the install page; its InstallPackageData drives the install.
            var page = (PackageInstallForm)Field<List<Form>>(install, "_PageList")[1];
            InstallPackageData data = Field<InstallPackageData>(page, "_InstallData");
            // The predicate is checked on every progress event and StopInstall is called once it
            // holds, possibly on more than one event.
            data.OnUpdateProcess += (s, e) => { if (stop(data)) page.StopInstall(); };
            data.StartInstall();
            form.Dispose();
        }

        [Fact]
        public void VersionRulesAndPackageTypes()
        {
            // Parts compare numerically: 10 beats 9, so 1.10.0 is greater than 1.9.5, and 1.0
            // ranks below 1.0.1.
            Assert.Equal(1, Common.CompareLibVersion("1.10.0", "1.9.5"));
            Assert.Equal(-1, Common.CompareLibVersion("1.0", "1.0.1"));
            // Text after the four numeric parts is ignored (L01 and B02 compare equal), and 1 is
            // less than 10 in the fourth part.
            Assert.Equal(0, Common.CompareSoftwareVersion("4.11.0.1.L01", "4.11.0.1.B02"));
            Assert.Equal(-1, Common.CompareSoftwareVersion("4.11.0.1", "4.11.0.10"));
            Assert.True(Common.CanPassStandardVersionUpdateCheck("4.11.0.0", "4.11.2.1"));
            Assert.False(Common.CanPassStandardVersionUpdateCheck("4.10.0.0", "4.11.0.1"));
            // Enum.Parse accepts the numeric string or the name, so PackType 0 and 1 map to
            // ProPackage and LibPackage.
            Assert.Equal(PackageType.ProPackage, (PackageType)Enum.Parse(typeof(PackageType), "0"));
            Assert.Equal(PackageType.LibPackage, (PackageType)Enum.Parse(typeof(PackageType), "LibPackage"));
            Assert.Equal("1", ((int)(PackageType)Enum.Parse(typeof(PackageType), "LibPackage")).ToString());
        }

        [Fact]
        public void OptMergeKeepsUserEntriesAddsNewOnesAndTakesNewValues()
        {
            string dir = Path.Combine(Path.GetTempPath(), "opt" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // A root Single holding one plain Single and a Dictionary named Main of type D; entry
            // is one string key and value pair.
            string opt = "<Single xml:space=\"preserve\" Type=\"T\" Method=\"M\"><Single Name=\"n\" Type=\"s\">1</Single><Dictionary Type=\"D\" Name=\"Main\">{0}</Dictionary></Single>";
            string entry = "<Entry><Key><Single Type=\"string\">{0}</Single></Key><Value><Single Type=\"string\">{1}</Single></Value></Entry>";
            // The old file has user=mine and shared=old; the new file has shared=new and added=x.
            File.WriteAllText(Path.Combine(dir, "old.xml"), string.Format(opt, string.Format(entry, "user", "mine") + string.Format(entry, "shared", "old")));
            File.WriteAllText(Path.Combine(dir, "new.xml"), string.Format(opt, string.Format(entry, "shared", "new") + string.Format(entry, "added", "x")));
            OptDataDefine installed = OptDataParse.Parse(Path.Combine(dir, "old.xml"));
            OptDataParse.SynNewOptDataFile(installed, OptDataParse.Parse(Path.Combine(dir, "new.xml")));
            OptDataParse.SaveOptData(Path.Combine(dir, "old.xml"), installed);

            Entry[] entries = OptDataParse.Parse(Path.Combine(dir, "old.xml")).GetOptDic("Main", "D").OptDictionaryEntrys;
            // The merge keeps the user's entry, gives shared its new value and appends added, in
            // that order.
            Assert.Equal(new[] { "user=mine", "shared=new", "added=x" }, Array.ConvertAll(entries, e => e.EntryKey.keySingle.KeySingleValue + "=" + e.entryValue.EntryValueSingle.SingleValue));

            // An installed dictionary without entries takes the new ones.
            File.WriteAllText(Path.Combine(dir, "empty.xml"), string.Format(opt, ""));
            installed = OptDataParse.Parse(Path.Combine(dir, "empty.xml"));
            OptDataParse.SynNewOptDataFile(installed, OptDataParse.Parse(Path.Combine(dir, "new.xml")));
            Assert.Equal(2, installed.GetOptDic("Main", "D").OptDictionaryEntrys.Length);
        }
    }
}
