using System;
using System.Xml.Serialization;

namespace AutoPkgManager
{
    /// <summary>
    /// The kinds of package, as Config.ini's PackType and the saved Type give them (a number or a
    /// name). A software package is the one that is rolled back rather than uninstalled.
    /// </summary>
    public enum PackageType
    {
        SoftwarePackage = 0,
        Software = SoftwarePackage,
        ProPackage = SoftwarePackage,
        LibPackage = 1,
        LanguagePackage = 2
    }

    /// <summary>
    /// One installed package, as PackageCache.xml keeps it.
    /// </summary>
    [Serializable]
    public class Package
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public string Type { get; set; }
        public string Time { get; set; }
        public string Note { get; set; }
        public string DependencyVer { get; set; }
        public string License { get; set; }
        public PatchFiles FileInfo { get; set; }
        public LicenseFiles LicFiles { get; set; }
    }

    [Serializable]
    public class PatchFiles
    {
        [XmlElement("PatchFile")]
        public PatchFile[] PtFiles { get; set; }
    }

    [Serializable]
    public class PatchFile
    {
        public string FileName { get; set; }
        public string FileVersion { get; set; }
        public string ParentPath { get; set; }
        public string FileType { get; set; }
        public string InstallState { get; set; }
    }

    [Serializable]
    public class LicenseFiles
    {
        [XmlElement("LicenseFile")]
        public LicenseFile[] LicenseFileArray { get; set; }
    }

    [Serializable]
    public class LicenseFile
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public string LibName { get; set; }
    }

    /// <summary>
    /// One entry of a package's install list: where it comes from in the package, where it goes,
    /// where its backup goes, and whether it is a file, is deleted or is new.
    /// </summary>
    public struct FilesInfo
    {
        public string sFileName;
        public string sUpdatePath;
        public string sInstallPath;
        public string sBackupPath;
        public string sParentPath;
        public bool bFile;
        public bool bIsDelete;
        public bool bIsNew;
    }

    public delegate void UpdateProgressEventHandler(object sender, UpdateProgressEventArgs e);
    public delegate void InstallFinishEventHandler(object sender, InstallFinishEventArgs e);
    public delegate void RefreshParentWndEventHandler(object sender, RefreshParentWndEventArgs e);
}
