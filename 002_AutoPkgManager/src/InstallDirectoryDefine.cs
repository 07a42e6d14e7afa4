/*
 * XML-serialized map of install directories: an InstallDirectory root holds PlatType elements,
 * each with a name attribute and Directory elements that give a name and a DesPath. The string
 * indexers look up a platform, then a directory within that platform.
 */
using System.Xml.Serialization;

namespace AutoPkgManager
{
    [System.Serializable()]
    [System.Xml.Serialization.XmlRoot("InstallDirectory", IsNullable = false)]
    public class InstallDirectoryDefine
    {
        [XmlElement("PlatType")]
        public Plat[] Plats { set; get; }

        /// <summary>
        /// Linear search with string.Compare, which is case-sensitive; it returns the first match,
        /// or null when nothing matches.
        /// </summary>
        public Plat this[string name]
        {
            get
            {
                for (int i = 0; i < Plats.Length; i++)
                {
                    Plat plat = Plats[i];
                    if (string.Compare(plat.name, name) == 0)
                        return plat;
                }
                return null;
            }
        }
    }

    [System.Serializable()]
    public class Plat
    {
        [XmlAttribute("name")]
        public string name { set; get; }

        [XmlElement("Directory")]
        public FileDirectory[] FileDirectorys { set; get; }

        /// <summary>
        /// The same lookup, over this platform's directories.
        /// </summary>
        public FileDirectory this[string name]
        {
            get
            {
                for (int i = 0; i < FileDirectorys.Length; i++)
                {
                    FileDirectory plat = FileDirectorys[i];
                    if (string.Compare(plat.name, name) == 0)
                        return plat;
                }
                return null;
            }
        }
    }

    [System.Serializable()]
    public class FileDirectory
    {
        [XmlAttribute("name")]
        public string name { set; get; }

        [XmlElement("DesPath")]
        public string DesPath { set; get; }
    }
}
