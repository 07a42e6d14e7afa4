/*
 * Keeps a process-wide, in-memory cache of installed packages, loaded from BackUp\PackageCache.xml
 * under Common.GetSoftFilePath, and rewrites that file after each change. Parse loads the file
 * once into static state; AddNewPackage and DeletePackage change the package array and then save
 * the whole document. Two sorted lists split the packages into Software and every other type.
 * These lists are built lazily from the array and then kept in step with it, so the getters return
 * null until Parse or AddNewPackage has created the cache. PackageComparer orders packages by type
 * string and, within one type, newest version first.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Collections.Generic;

namespace AutoPkgManager
{
    /// <summary>
    /// Plain data holder. Neither constructor sets ToolInfoList, so it starts out null.
    /// </summary>
    class PackageBaseInfo
    {
        public string PackageName;
        public string PackageVersion;
        public string InstallTime;
        public string PackageNote;
        public bool MainVersionFlag;
        public List<ExeToolInfo> ToolInfoList;   //执行工具信息list

        public PackageBaseInfo() { }
        public PackageBaseInfo(string sName, string sVersion, string sTime, string sNote)
        {
            PackageName = sName;
            PackageVersion = sVersion;
            InstallTime = sTime;
            PackageNote = sNote;
        }
    }
    class ExeToolInfo
    {
        public string ToolName;
        public string ToolVersion;
    }

    class UpdatePackInfo
    {
        public string FileName;
        public string FileVersion;
        public string FileType;
    }

    class PackageCacheParse
    {
        /// <summary>
        /// The loaded document, shared by every method. Null means nothing has been loaded or the
        /// file had no packages.
        /// </summary>
        private static PackageCacheDefine _PackageCacheDefine;
        /// <summary>
        /// Lazily built views over the package array, each sorted with PackageComparer; both are
        /// null until first requested.
        /// </summary>
        private static List<Package> _SoftwarePackageList;
        private static List<Package> _OtherPackageList;
        /// <summary>
        /// Package count kept alongside the array. AddNewPackage and DeletePackage size their new
        /// arrays from it, so it has to match the array length.
        /// </summary>
        private static int _nPackageCnt;

        /// <summary>
        /// After the first successful load, returns the cached document without reading the file
        /// again. A document with no Packages array is discarded, and null is returned with the
        /// count reset to 0.
        /// </summary>
        public static PackageCacheDefine Parse()
        {
            if (_PackageCacheDefine != null)
            {
                return _PackageCacheDefine;
            }
            Stream s = null;
            XmlReader reader = null;
            try
            {
                string sPath = GetPackageCacheFilePath();
                if (!File.Exists(sPath))
                {
                    return null;
                }
                s = new FileStream(sPath, FileMode.Open, FileAccess.Read);
                reader = XmlReader.Create(s);
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(PackageCacheDefine));
                _PackageCacheDefine = xmlSerializer.Deserialize(reader) as PackageCacheDefine;
                if (_PackageCacheDefine.Packages == null)
                {
                    _PackageCacheDefine = null;
                    _nPackageCnt = 0;
                }
                else
                {
                    _nPackageCnt = _PackageCacheDefine.Packages.Length;
                }
                return _PackageCacheDefine;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return null;
            }
            finally
            {
                if (s != null)
                {
                    s.Close();
                }
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// 添加新增的pk
        /// </summary>
        /// <param name="pk"></param>
        public static void AddNewPackage(Package pk)
        {
            try
            {
                // When nothing is loaded, starts a fresh document whose array has _nPackageCnt + 1
                // empty slots.
                if (_PackageCacheDefine == null)   //以防止被删除
                {
                    _PackageCacheDefine = new PackageCacheDefine();
                    _PackageCacheDefine.Packages = new Package[_nPackageCnt + 1];
                }
                Package oldPk = _PackageCacheDefine[pk.Name];
                // Same name and same type: the existing package is replaced through ReplaceOldPk
                // and the count stays unchanged.
                if(oldPk != null && oldPk.Type == pk.Type)   //新添加的包在原来的列表里存在
                {
                    _PackageCacheDefine.ReplaceOldPk(pk);
                }
                else
                {
                    // Otherwise the array grows by one, with the old packages copied to the front
                    // and pk in the last slot. Example: with 2 packages the new array has 3 slots;
                    // indexes 0 and 1 receive the old packages and index 2 receives pk.
                    Package[] newPackages = new Package[_nPackageCnt + 1];
                    newPackages[0] = pk;
                    Array.Copy(_PackageCacheDefine.Packages, newPackages, _nPackageCnt);
                    newPackages[_nPackageCnt] = pk;
                    _PackageCacheDefine.Packages = newPackages;
                    _nPackageCnt++;
                }

                // The sorted list is updated before saving. Any exception in this method is shown
                // in a message box and swallowed.
                RefreshPackageList(pk);
                SavePackageCache();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
        }

        /// <summary>
        /// 刷新类型列表
        /// </summary>
        private static void RefreshPackageList(Package pk)
        {
            // pk.Type holds a PackageType name or numeric value as text; Enum.Parse accepts either
            // form and throws on anything else.
            bool bRet = ((PackageType)Enum.Parse(typeof(PackageType), pk.Type) == PackageType.Software);
            if (bRet)
            {
                // Builds the list from the array if needed. Because pk is already in the array at
                // this point, the name loop below may find pk itself and remove it before it is
                // added again.
                if (_SoftwarePackageList == null)
                {
                    GetSoftwarePackage();
                }
                // Removes only the first package with the same name, whatever its version. The
                // break also ends the enumeration, so the list is never modified while the foreach
                // is still iterating.
                foreach (Package iPk in _SoftwarePackageList)
                {
                    if (iPk.Name == pk.Name)
                    {
                        _SoftwarePackageList.Remove(iPk);
                        break;
                    }
                }
                _SoftwarePackageList.Add(pk);
                PackageComparer pc = new PackageComparer();
                _SoftwarePackageList.Sort(pc);
            }
            else
            {
                if (_OtherPackageList == null)
                {
                    GetUnSoftwarePackage();
                }
                foreach (Package iPk in _OtherPackageList)
                {
                    if (iPk.Name == pk.Name)
                    {
                        _OtherPackageList.Remove(iPk);
                        break;
                    }
                }
                _OtherPackageList.Add(pk);
                PackageComparer pc = new PackageComparer();
                _OtherPackageList.Sort(pc);
            }
        }

        /// <summary>
        /// 删除的pk
        /// </summary>
        /// <param name="pk"></param>
        public static void DeletePackage(Package pk)
        {
                // Returns without saving when no cache is loaded or when pk is in neither list.
                // Otherwise it rebuilds the array without the packages that match both name and
                // type, then saves.
                if (_PackageCacheDefine == null)
                {
                    return;
                }
                bool bRet = IsCanDelPackage(pk);
                Package[] newPackages = null;
                {
                    if (!bRet)
                    {
                        return;
                    }
                    // IsCanDelPackage has already decremented _nPackageCnt, so the new array is
                    // one slot shorter. Example: 4 packages give a count of 3, and the three
                    // non-matching packages fill indexes 0 to 2.
                    newPackages = new Package[_nPackageCnt];
                    int j = 0;
                    for (int i = 0; i < _PackageCacheDefine.Packages.Length; i++)
                    {
                        if (_PackageCacheDefine.Packages[i].Name != pk.Name || _PackageCacheDefine.Packages[i].Type != pk.Type)
                        {
                            newPackages[j++] = _PackageCacheDefine.Packages[i];
                        }
                    }
                    _PackageCacheDefine.Packages = newPackages;
                    SavePackageCache();
                  
                }
        }

        /// <summary>
        /// 判断包是不是可以删除
        /// </summary>
        /// <param name="pk"></param>
        /// <returns></returns>
        private static bool IsCanDelPackage(Package pk)
        {
            // Membership is tested with List.Contains, which uses the default equality for
            // Package. This check also removes pk from its list and decrements the count, so it
            // must run only once per deletion. An exception returns whatever bRet held at that
            // moment.
            bool bRet = false;
            try
            {
                if (GetSoftwarePackage().Contains(pk))
                {
                    _SoftwarePackageList.Remove(pk);
                    bRet = true;
                    _nPackageCnt--;
                }
                else if (GetUnSoftwarePackage().Contains(pk))
                {
                    _OtherPackageList.Remove(pk);
                    bRet = true;
                    _nPackageCnt--;
                }

                return bRet;
            }
            catch (Exception)
            {
                return bRet;
            }
        }

        /// <summary>
        /// Does nothing when no cache is loaded. Otherwise the file is deleted and rewritten, so a
        /// shorter document leaves no old tail behind.
        /// </summary>
        public static void SavePackageCache()
        {
            if (_PackageCacheDefine == null)
            {
                return;
            }
            Stream s = null;
            try
            {
                string sPath = GetPackageCacheFilePath();
                if (File.Exists(sPath))
                {
                    File.Delete(sPath);
                }
                s = new FileStream(sPath, FileMode.OpenOrCreate, FileAccess.Write);
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(PackageCacheDefine));
                xmlSerializer.Serialize(s, _PackageCacheDefine);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            finally
            {
                if (s != null)
                {
                    s.Close();
                }
            }
            return;
        }

        public static string GetPackageCacheFilePath()
        {
            return Common.GetSoftFilePath() + @"\BackUp\PackageCache.xml";
        }

        /// <summary>
        /// 获取所有的软件包
        /// </summary>
        /// <returns></returns>
        public static List<Package> GetSoftwarePackage()
        {
            // Built once from the array; later calls return the same list object, which later adds
            // and deletes change in place.
            if (_PackageCacheDefine == null)
            {
                return null;
            }
            if (_SoftwarePackageList != null)
            {
                return _SoftwarePackageList;
            }
            _SoftwarePackageList = new List<Package>();
            foreach (var PackageItem in _PackageCacheDefine.Packages)
            {
                if ((PackageType)Enum.Parse(typeof(PackageType), PackageItem.Type) == PackageType.Software)
                {
                    _SoftwarePackageList.Add(PackageItem);
                }
            }
            PackageComparer pc = new PackageComparer();
            _SoftwarePackageList.Sort(pc);
            return _SoftwarePackageList;
        }

        public static List<Package> GetUnSoftwarePackage()
        {
            if (_PackageCacheDefine == null)
            {
                return null;
            }
            if (_OtherPackageList != null)
            {
                return _OtherPackageList;
            }
            _OtherPackageList = new List<Package>();
            foreach (var PackageItem in _PackageCacheDefine.Packages)
            {
                // Every type other than Software lands in this list.
                if ((PackageType)Enum.Parse(typeof(PackageType), PackageItem.Type) != PackageType.Software)
                {
                    _OtherPackageList.Add(PackageItem);
                }
            }
            PackageComparer pc = new PackageComparer();
            _OtherPackageList.Sort(pc);
            return _OtherPackageList;
        }

        /// <summary>
        /// Unlike the two getters above, builds a new, unsorted list in array order on every call,
        /// for one exact type.
        /// </summary>
        public static List<Package> GetPackage(PackageType pkgType)
        {
            if (_PackageCacheDefine == null)
            {
                return null;
            }
            List<Package> list = new List<Package>();
            foreach (Package iPk in _PackageCacheDefine.Packages)
            {
                if ((PackageType)Enum.Parse(typeof(PackageType), iPk.Type) == pkgType)
                {
                    list.Add(iPk);
                }
            }
            return list;
        }

        /// <summary>
        /// 最新的升级版本
        /// </summary>
        /// <returns></returns>
        public static Package GetLatestSoftwarePackage()
        {
            // Index 0 is the newest package, because PackageComparer sorts versions in descending
            // order within a type.
            List<Package> listSoftPackage = GetSoftwarePackage();
            if (listSoftPackage != null && listSoftPackage.Count > 0)
            {
                return listSoftPackage[0];
            }
            return null;
        }


        /// <summary>
        /// Searches only the cached lists, not the array, so it returns false until the matching
        /// getter or an add has built the list. The software name is checked for the Software type
        /// and the library name for every other type.
        /// </summary>
        public static bool IsExistPackage(string pkgType, string sSoftName, string sLibName)
        {
            if ((PackageType)Enum.Parse(typeof(PackageType), pkgType) == PackageType.Software)
            {
                if (_SoftwarePackageList == null)
                {
                    return false;
                }
                foreach (Package iPk in _SoftwarePackageList)
                {
                    if (string.Compare(iPk.Name, sSoftName) == 0)
                    {
                        return true;
                    }
                }
            }
            else
            {
                if (_OtherPackageList == null)
                {
                    return false;
                }
                foreach (Package iPk in _OtherPackageList)
                {
                    if (string.Compare(iPk.Name, sLibName) == 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Primary order is the Type string under string.Compare. Within one type, the version
    /// comparison result is inverted, so higher versions sort first.
    /// </summary>
    class PackageComparer : IComparer<Package>
    {
        public int Compare(Package A, Package B)
        {
            if (string.Compare(A.Type, B.Type) > 0)
            {
                return 1;
            }
            if (string.Compare(A.Type, B.Type) < 0)
            {
                return -1;
            }
            // Software is recognised here only when Type holds the enum's numeric value as text; a
            // Type stored as the enum name falls through to CompareLibVersion.
            if (A.Type == ((int)PackageType.Software).ToString())
            {
                if (Common.CompareSoftwareVersion(A.Version, B.Version) < 0)
                {
                    return 1;
                }
                if (Common.CompareSoftwareVersion(A.Version, B.Version) > 0)
                {
                    return -1;
                }
            }
            else
            {
                if (Common.CompareLibVersion(A.Version, B.Version) < 0)
                {
                    return 1;
                }
                if (Common.CompareLibVersion(A.Version, B.Version) > 0)
                {
                    return -1;
                }
            }
            return 0;
        }
    }
}
