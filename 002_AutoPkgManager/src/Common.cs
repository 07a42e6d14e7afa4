using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace AutoPkgManager
{
    /// <summary>
    /// The host's folders, whether the host or its tools run, and the version rules.
    /// </summary>
    class Common
    {
        /// <summary>
        /// The host's folder: it holds AutoShop.exe, Profiles, BackUp and this program's own folder.
        /// </summary>
        public static string GetSoftFilePath()
        {
            return Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/')).FullName;
        }

        /// <summary>
        /// Where a package is copied and unpacked while it is installed; emptied afterwards.
        /// </summary>
        public static string GetTempPath()
        {
            return GetSoftFilePath() + "\\Temp\\";
        }

        /// <summary>
        /// Holds PackageCache.xml, PatchInstallHistory.xml and each install's backup zip.
        /// </summary>
        public static string GetBackupPath()
        {
            return GetSoftFilePath() + "\\BackUp\\";
        }

        public static string GetCodesysFolderPath()
        {
            return GetSoftFilePath() + "\\CODESYS";
        }

        public static string GetRepositoryPath(string sCodesysPath)
        {
            return sCodesysPath + "\\Repository";
        }

        public static string GetAllUsersDesktopFolderPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory);
        }

        public static bool IsSoftWareRun()
        {
            return Process.GetProcessesByName("AutoShop").Length > 0;
        }

        /// <summary>
        /// The host's tools, which a software package carries (see MainForm's child rows).
        /// </summary>
        public static bool IsToolSoftWareRun()
        {
            return Process.GetProcessesByName("InoProShopTool").Length > 0 || Process.GetProcessesByName("InoProShopRepairTool").Length > 0;
        }

        /// <summary>
        /// Compares dotted versions field by field, as numbers where both fields are numbers
        /// ("1.10" is newer than "1.9"); a version with fewer fields is the older. Returns 1, 0 or -1.
        /// </summary>
        public static int CompareLibVersion(string sVersion1, string sVersion2)
        {
            string[] buf1 = sVersion1.Split('.');
            string[] buf2 = sVersion2.Split('.');
            for (int i = 0; i < buf1.Length || i < buf2.Length; i++)
            {
                if (i >= buf1.Length || i >= buf2.Length)
                {
                    return i >= buf1.Length ? -1 : 1;
                }
                int n1, n2;
                int nRst = int.TryParse(buf1[i], out n1) && int.TryParse(buf2[i], out n2) ? n1.CompareTo(n2) : string.CompareOrdinal(buf1[i], buf2[i]);
                if (nRst != 0)
                {
                    return Math.Sign(nRst);
                }
            }
            return 0;
        }

        /// <summary>
        /// Software versions compare by their numbers alone: a ".L" or ".B" build suffix does not
        /// make a version newer.
        /// </summary>
        public static int CompareSoftwareVersion(string sVersion1, string sVersion2)
        {
            return CompareLibVersion(InstallPackageData.GetVersionInforamtion(sVersion1), InstallPackageData.GetVersionInforamtion(sVersion2));
        }

        /// <summary>
        /// The version upgrade rule: a software package updates an installed one only within the
        /// same main version, the first two numbers ("4.11.0.1" may follow "4.11.0.0", not "4.10.2.0").
        /// </summary>
        public static bool CanPassStandardVersionUpdateCheck(string sInstalledVersion, string sNewVersion)
        {
            string[] buf1 = sInstalledVersion.Split('.');
            string[] buf2 = sNewVersion.Split('.');
            return buf1.Length >= 2 && buf2.Length >= 2 && buf1[0] == buf2[0] && buf1[1] == buf2[1];
        }

        /// <summary>
        /// Makes the host, started with the given profile, the program that opens project files.
        /// </summary>
        public static void SetDefaultOpenMethod(string sSoftPath, string sProfileName)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Classes\.project"))
            {
                key.SetValue("", "AutoShop.Project");
            }
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Classes\AutoShop.Project\shell\open\command"))
            {
                key.SetValue("", string.Format("\"{0}\\AutoShop.exe\" --profile=\"{1}\" \"%1\"", sSoftPath, sProfileName));
            }
        }

        /// <summary>
        /// Moves the settings the host keeps under its software name to the new name.
        /// </summary>
        public static void ChangeRegedit(string sOldSoftwareName, string sNewSoftwareName)
        {
            using (RegistryKey oldKey = Registry.CurrentUser.OpenSubKey(@"Software\" + sOldSoftwareName))
            {
                if (oldKey == null || sOldSoftwareName == sNewSoftwareName)
                {
                    return;
                }
                using (RegistryKey newKey = Registry.CurrentUser.CreateSubKey(@"Software\" + sNewSoftwareName))
                {
                    foreach (string sName in oldKey.GetValueNames())
                    {
                        newKey.SetValue(sName, oldKey.GetValue(sName));
                    }
                }
            }
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\" + sOldSoftwareName);
        }

        /// <summary>
        /// Deletes the caches that the host builds from its repository, so they are built anew.
        /// </summary>
        public static void DeleteCaches(string sRepositoryPath, string sCommonAppDataPath)
        {
            FileHelp.DelectDir(sRepositoryPath + "\\Caches", "");
            FileHelp.DelectDir(sCommonAppDataPath + "\\AutoShop\\Caches", "");
        }
    }
}
