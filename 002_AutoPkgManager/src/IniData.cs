/*
 * Gives a typed, lazily read view of one INI file's settings for a package: platform type,
 * software name and version, update note, library name and version, option-file names, backup file
 * details, version dependencies and package type. On first access, each property reads its key
 * from a fixed section through IniFileHelp.GetFileInfo and caches the string. The cache test is
 * string.IsNullOrEmpty, so a missing or empty key is read again on every access, and each such
 * read shows GetFileInfo's empty-value message box. Setters replace the cached value without
 * writing to the file.
 */
namespace AutoPkgManager
{
    public class IniData
    {
        /// <summary>
        /// ini绝对路径(初始化时保存路径即可)
        /// </summary>
        private string sIniFilePath = string.Empty;

        /// <summary>
        /// 传参地址
        /// </summary>
        /// <param name="sPath"></param>
        public IniData(string sPath)
        {
            // The path is only stored; nothing is read until a property is first used, so a
            // missing file shows up then as empty values.
            sIniFilePath = sPath;
        }

        /// <summary>
        /// Cached value for PlatType; empty means it has not been read yet.
        /// </summary>
        private string sPlatType = string.Empty;

        //PlatType 平台类型(机器人，PLC,..)
        public string PlatType
        {
            get
            {
                // Reads section PlatFormType, key platType; the properties that follow read
                // section UpdateOption unless noted.
                if (string.IsNullOrEmpty(sPlatType))
                    sPlatType = IniFileHelp.GetFileInfo(sIniFilePath, "PlatFormType", "platType");
                return sPlatType;
            }
            // A set changes only this object, and setting an empty string makes the next get read
            // the file again.
            set { sPlatType = value; }
        }

        private string sSoftwareName = string.Empty;

        //SoftwareName 软件名称
        public string SoftwareName
        {
            get
            {
                if (string.IsNullOrEmpty(sSoftwareName))
                    sSoftwareName = IniFileHelp.GetFileInfo(sIniFilePath, "UpdateOption", "SoftwareName");
                return sSoftwareName;
            }
            set { sSoftwareName = value; }
        }

        private string sSoftwareVersion = string.Empty;

        //SoftwareVersion 软件版本
        public string SoftwareVersion
        {
            get
            {
                if (string.IsNullOrEmpty(sSoftwareVersion))
                    sSoftwareVersion = IniFileHelp.GetFileInfo(sIniFilePath, "UpdateOption", "SoftwareVersion");
                return sSoftwareVersion;
            }
            set { sSoftwareVersion = value; }
        }

        private string sUpdateNote = string.Empty;

        //UpdateNote 更新日志：使用说明书，硬件，屏幕，..等
        public string UpdateNote
        {
            get
            {
                if (string.IsNullOrEmpty(sUpdateNote))
                    sUpdateNote = IniFileHelp.GetFileInfo(sIniFilePath, "UpdateOption", "UpdateNote");
                return sUpdateNote;
            }
            set { sUpdateNote = value; }
        }

        private string sProfileName = string.Empty;

        //sProfileName   prf com端能识别的软件名称
        public string ProfileName
        {
            get
            {
                if (string.IsNullOrEmpty(sProfileName))
                    sProfileName = IniFileHelp.GetFileInfo(sIniFilePath, "UpdateOption", "ProfileName");
                return sProfileName;
            }
            set { sProfileName = value; }
        }

        private string sLibName = string.Empty;

        //sLibName 库名称
        public string LibName
        {
            get
            {
                if (string.IsNullOrEmpty(sLibName))
                    sLibName = IniFileHelp.GetFileInfo(sIniFilePath, "UpdateOption", "LibName");
                return sLibName;
            }
            set { sLibName = value; }
        }

        private string sLibVersion = string.Empty;

        //sLibVersion 库版本
        public string LibVersion
        {
            get
            {
                if (string.IsNullOrEmpty(sLibVersion))
                    sLibVersion = IniFileHelp.GetFileInfo(sIniFilePath, "UpdateOption", "LibVersion");
                return sLibVersion;
            }
            set { sLibVersion = value; }
        }

        private string sDefaultSoftwareName = string.Empty;

        //DefaultSoftwareName 软件默认字符串
        public string DefaultSoftwareName
        {
            get
            {
                // The key starts with a lower-case letter; both lookups in IniFileHelp ignore
                // case.
                if (string.IsNullOrEmpty(sDefaultSoftwareName))
                    sDefaultSoftwareName = IniFileHelp.GetFileInfo(sIniFilePath, "UpdateOption", "defaultSoftwareName");
                return sDefaultSoftwareName;
            }
            set { sDefaultSoftwareName = value; }
        }

        private string sOptFileName = string.Empty;

        //OptFileName OPT升级文件名称
        public string OptFileName
        {
            get
            {
                // OptFileName and OptDirectoryName come from section OptionFile.
                if (string.IsNullOrEmpty(sOptFileName))
                    sOptFileName = IniFileHelp.GetFileInfo(sIniFilePath, "OptionFile", "OptFileName");
                return sOptFileName;
            }
            set { sOptFileName = value; }
        }

        private string sOptDirectoryName = string.Empty;

        //OptDirectoryName OPT文件中存放升级档案所在的目录
        public string OptDirectoryName
        {
            get
            {
                if (string.IsNullOrEmpty(sOptDirectoryName))
                    sOptDirectoryName = IniFileHelp.GetFileInfo(sIniFilePath, "OptionFile", "OptDirectoryName");
                return sOptDirectoryName;
            }
            set { sOptDirectoryName = value; }
        }

        private string sBackupFileName = string.Empty;

        //sBackupFileName 要备份的文件名称
        public string BackupFileName
        {
            get
            {
                // Reads section BackUpFile, key BackUpFileName; the differing capitals don't
                // matter because lookups ignore case.
                if (string.IsNullOrEmpty(sBackupFileName))
                    sBackupFileName = IniFileHelp.GetFileInfo(sIniFilePath, "BackUpFile", "BackUpFileName");
                return sBackupFileName;
            }
            set { sBackupFileName = value; }
        }

        private string sBackupFileVersion = string.Empty;

        //sBackupFileVersion 要备份的详细文件信息描述:"checksum/version/内部产品号/软件发行模式/发行版本"
        public string BackupFileVersion
        {
            get
            {
                // The value is returned as one string; any slash-separated fields in it are not
                // split here.
                if (string.IsNullOrEmpty(sBackupFileVersion))
                    sBackupFileVersion = IniFileHelp.GetFileInfo(sIniFilePath, "BackUpFile", "BackUpFileVersion");
                return sBackupFileVersion;
            }
            set { sBackupFileVersion = value; }
        }

        private string sCodesysSoftwareVer = string.Empty;

        //CodesysSoftwareVer Codesys软件版本号
        public string CodesysSoftwareVer
        {
            get
            {
                // This setting and DependencyVer each read their own section rather than
                // UpdateOption.
                if (string.IsNullOrEmpty(sCodesysSoftwareVer))
                    sCodesysSoftwareVer = IniFileHelp.GetFileInfo(sIniFilePath, "CodesysVersion", "CodesysSoftwareVer");
                return sCodesysSoftwareVer;
            }
            set { sCodesysSoftwareVer = value; }
        }

        private string sDependencyVer = string.Empty;

        //DependencyVer 包依赖Codesys版本
        public string DependencyVer
        {
            get
            {
                // Reads section DependencyVersion, key DependVersion, a name that differs from the
                // property's.
                if (string.IsNullOrEmpty(sDependencyVer))
                    sDependencyVer = IniFileHelp.GetFileInfo(sIniFilePath, "DependencyVersion", "DependVersion");
                return sDependencyVer;
            }
            set { sDependencyVer = value; }
        }

        private string sPackageType = string.Empty;
        //PackageType 包类型
        public string PackageType
        {
            get
            {
                // Reads section PackageType, key PackType.
                if (string.IsNullOrEmpty(sPackageType))
                    sPackageType = IniFileHelp.GetFileInfo(sIniFilePath, "PackageType", "PackType");
                return sPackageType;
            }
            set { sPackageType = value; }
        }
    }
}
