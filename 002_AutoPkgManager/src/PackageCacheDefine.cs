/*
 * Maps a PackageCache XML document whose repeated Package elements fill the Packages array, and
 * lets callers look up a package by name or swap in a newer one.
 */
using System;
using System.Xml.Serialization;

namespace AutoPkgManager
{
    /// <summary>
    /// 组件缓存包定义操作类
    /// </summary>
    [Serializable]
    [XmlRoot("PackageCache", IsNullable = false)]
    public class PackageCacheDefine
    {
        [XmlElement("Package")]
        public Package[] Packages { get; set; }

        /// <summary>
        /// 重写索引器
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public Package this[string name]
        {
            // Linear search returning the first package whose name matches case-sensitively, or
            // null.
            get
            {
                for (int i = 0; i < Packages.Length; i++)
                {
                    Package pkg = Packages[i];
                    if (pkg != null && String.Compare(pkg.Name, name) == 0)
                    {
                        return pkg;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Replaces every entry whose name matches the new package's name; with no match the array
        /// is left unchanged and nothing is appended.
        /// </summary>
        public void ReplaceOldPk(Package newPackage)
        {
            for (int i = 0; i < Packages.Length; i++)
            {
                Package pkg0 = Packages[i];
                if (pkg0 != null && String.Compare(pkg0.Name, newPackage.Name) == 0)
                {
                    Packages[i] = newPackage;
                }
            }
        }
    }
}
