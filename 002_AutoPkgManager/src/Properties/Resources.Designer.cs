namespace AutoPkgManager.Properties
{
    /// <summary>
    /// The strings of Resources.resx (Chinese simplified; en and zh-CHT satellites).
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("AutoPkgManager.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string BackUp
        {
            get { return ResourceManager.GetString("BackUp", resourceCulture); }
        }

        internal static string Braneza
        {
            get { return ResourceManager.GetString("Braneza", resourceCulture); }
        }

        internal static string CancelInstallNote
        {
            get { return ResourceManager.GetString("CancelInstallNote", resourceCulture); }
        }

        internal static string Copyright
        {
            get { return ResourceManager.GetString("Copyright", resourceCulture); }
        }

        internal static string DeleteBKFile
        {
            get { return ResourceManager.GetString("DeleteBKFile", resourceCulture); }
        }

        internal static string DeleteFile
        {
            get { return ResourceManager.GetString("DeleteFile", resourceCulture); }
        }

        internal static string DeleteTemp
        {
            get { return ResourceManager.GetString("DeleteTemp", resourceCulture); }
        }

        internal static string DesAddr
        {
            get { return ResourceManager.GetString("DesAddr", resourceCulture); }
        }

        internal static string Describe
        {
            get { return ResourceManager.GetString("Describe", resourceCulture); }
        }

        internal static string ExistHigherVersion
        {
            get { return ResourceManager.GetString("ExistHigherVersion", resourceCulture); }
        }

        internal static string Finish
        {
            get { return ResourceManager.GetString("Finish", resourceCulture); }
        }

        internal static string FinishDelete
        {
            get { return ResourceManager.GetString("FinishDelete", resourceCulture); }
        }

        internal static string FinishReturn
        {
            get { return ResourceManager.GetString("FinishReturn", resourceCulture); }
        }

        internal static string FinishUnInstall
        {
            get { return ResourceManager.GetString("FinishUnInstall", resourceCulture); }
        }

        internal static string Install
        {
            get { return ResourceManager.GetString("Install", resourceCulture); }
        }

        internal static string InstallPackage
        {
            get { return ResourceManager.GetString("InstallPackage", resourceCulture); }
        }

        internal static string InstallState
        {
            get { return ResourceManager.GetString("InstallState", resourceCulture); }
        }

        internal static string LanguageConfirmRestart
        {
            get { return ResourceManager.GetString("LanguageConfirmRestart", resourceCulture); }
        }

        internal static string LanguageSetFailed
        {
            get { return ResourceManager.GetString("LanguageSetFailed", resourceCulture); }
        }

        internal static string LicenseNoteEn
        {
            get { return ResourceManager.GetString("LicenseNoteEn", resourceCulture); }
        }

        internal static string Name
        {
            get { return ResourceManager.GetString("Name", resourceCulture); }
        }

        internal static string PackageAlreadyInstall
        {
            get { return ResourceManager.GetString("PackageAlreadyInstall", resourceCulture); }
        }

        internal static string PackageNotExist
        {
            get { return ResourceManager.GetString("PackageNotExist", resourceCulture); }
        }

        internal static string RecoverFile
        {
            get { return ResourceManager.GetString("RecoverFile", resourceCulture); }
        }

        internal static string Return
        {
            get { return ResourceManager.GetString("Return", resourceCulture); }
        }

        internal static string SelPackage
        {
            get { return ResourceManager.GetString("SelPackage", resourceCulture); }
        }

        internal static string SoftIsRun
        {
            get { return ResourceManager.GetString("SoftIsRun", resourceCulture); }
        }

        internal static string SpecPackOption
        {
            get { return ResourceManager.GetString("SpecPackOption", resourceCulture); }
        }

        internal static string StartFileReturn
        {
            get { return ResourceManager.GetString("StartFileReturn", resourceCulture); }
        }

        internal static string Supplier
        {
            get { return ResourceManager.GetString("Supplier", resourceCulture); }
        }

        internal static string ToolSoftIsRun
        {
            get { return ResourceManager.GetString("ToolSoftIsRun", resourceCulture); }
        }

        internal static string UnInstallFile
        {
            get { return ResourceManager.GetString("UnInstallFile", resourceCulture); }
        }

        internal static string VerStandardCheck
        {
            get { return ResourceManager.GetString("VerStandardCheck", resourceCulture); }
        }

        internal static string Version
        {
            get { return ResourceManager.GetString("Version", resourceCulture); }
        }

        internal static string VersionRollback
        {
            get { return ResourceManager.GetString("VersionRollback", resourceCulture); }
        }

        internal static string VersionTooLow
        {
            get { return ResourceManager.GetString("VersionTooLow", resourceCulture); }
        }

        internal static string VersionUnInstall
        {
            get { return ResourceManager.GetString("VersionUnInstall", resourceCulture); }
        }

        internal static string ViewDetail
        {
            get { return ResourceManager.GetString("ViewDetail", resourceCulture); }
        }

        internal static string strNoPackage
        {
            get { return ResourceManager.GetString("strNoPackage", resourceCulture); }
        }
    }
}
