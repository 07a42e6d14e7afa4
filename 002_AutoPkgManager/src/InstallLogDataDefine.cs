using System;
using System.Xml.Serialization;

namespace AutoPkgManager
{
    /// <summary>
    /// The install history (PatchInstallHistory.xml): one record per package name and kind of
    /// action ("Install" or "UnInstall").
    /// </summary>
    [Serializable]
    [XmlRoot("PatchInstallHistory", IsNullable = false)]
    public class InstallLogDataDefine
    {
        [XmlElement("Package")]
        public PackInfo[] PackageInfos { get; set; }

        /// <summary>
        /// Looks a record up by { name, processType }; null when there is none.
        /// </summary>
        public PackInfo this[string[] keys]
        {
            get
            {
                if (PackageInfos == null)
                {
                    return null;
                }
                foreach (PackInfo info in PackageInfos)
                {
                    if (info != null && info.name == keys[0] && info.processType == keys[1])
                    {
                        return info;
                    }
                }
                return null;
            }
        }
    }

    [Serializable]
    public class PackInfo
    {
        public string name;
        public string version;
        public string note;
        public string processType;
        public string time;
    }
}
