/*
 * Maps Return.xml, the backup record of an install, to these classes through XmlSerializer. The
 * root element is Return, and each BkFile element becomes one BkFileDefine that holds a file name,
 * its install path and two flags. Parse reads such a file and SaveBackUpFileInfo writes one.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace AutoPkgManager
{
    /// <summary>
    /// The backup record of one install (Return.xml in the backup zip): what the package replaced,
    /// added and deleted, so that an uninstall can undo it.
    /// </summary>
    [Serializable]
    [XmlRoot("Return", IsNullable = false)]
    public class BackUpFileInfoDefine
    {
        public string PackageType { get; set; }
        public string OldSoftWareName { get; set; }
        public string NewSoftWareName { get; set; }
        public string OldProfileName { get; set; }
        public string NewProfileName { get; set; }
        public string BackupFileVersion { get; set; }
        public string CodesysVersion { get; set; }
        public string DependencyVersion { get; set; }
        public string BackupFileDictionary { get; set; }
        public BkFileInfoDefine BkFileInfo { get; set; }
    }

    [Serializable]
    public class BkFileInfoDefine
    {
        /// <summary>
        /// XmlElement writes the array entries as repeated BkFile elements directly inside
        /// BkFileInfo, with no wrapping array element.
        /// </summary>
        [XmlElement("BkFile")]
        public BkFileDefine[] BkFiles { get; set; }
    }

    [Serializable]
    public class BkFileDefine
    {
        public string FileName { get; set; }
        public string InstallPath { get; set; }
        public string NewAddFlag { get; set; }
        public string DetFlag { get; set; }
    }

    class BackupFileDataParse
    {
        /// <summary>
        /// Returns null when the file is missing or cannot be read.
        /// </summary>
        public static BackUpFileInfoDefine Parse(string sPath)
        {
            // Read and parse errors are shown in a message box and then turn into null, so callers
            // get null for a broken file just as for a missing one.
            try
            {
                if (!File.Exists(sPath))
                {
                    return null;
                }
                using (XmlReader reader = XmlReader.Create(sPath))
                {
                    return new XmlSerializer(typeof(BackUpFileInfoDefine)).Deserialize(reader) as BackUpFileInfoDefine;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return null;
            }
        }

        public static void SaveBackUpFileInfo(BackUpFileInfoDefine bkFileInfo, string sPath)
        {
            // FileMode.Create overwrites an existing file. Unlike Parse, write errors are not
            // caught here and reach the caller.
            using (Stream s = new FileStream(sPath, FileMode.Create, FileAccess.Write))
            {
                new XmlSerializer(typeof(BackUpFileInfoDefine)).Serialize(s, bkFileInfo);
            }
        }
    }
}
