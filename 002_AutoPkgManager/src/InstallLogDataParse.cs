/*
 * Keeps the patch install history from BackUp\PatchInstallHistory.xml under the software folder in
 * a static cache. Parse loads it once, AddPack updates or appends an entry and then saves, and
 * SavePackageCache rewrites the whole file. Load and save errors are shown in a message box and
 * not rethrown.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace AutoPkgManager
{
    internal class InstallLogDataParse
    {
        private static InstallLogDataDefine _InstallLogData;
        /// <summary>
        /// Length of PackageInfos. It is set on load and raised by AddPack on append, and it stays
        /// 0 when the file was missing.
        /// </summary>
        private static int _nPackageCnt;

        public static InstallLogDataDefine Parse()
        {
            // Once the history is loaded, later calls return the cached object without rereading
            // the file. A missing file leaves the cache null, so the next call looks again.
            if(_InstallLogData != null)
            {
                return _InstallLogData;
            }

            XmlReader xmlReader = null;
            Stream fileStream = null;

            try
            {
                string filePath = GetPatchInstallFilePath();
                if (!File.Exists(filePath))
                {
                    return null;
                }

                fileStream = new FileStream(filePath, FileMode.Open, System.IO.FileAccess.Read);
                xmlReader = XmlReader.Create(fileStream);
                XmlSerializer serializer = new XmlSerializer(typeof(InstallLogDataDefine));
                _InstallLogData = serializer.Deserialize(xmlReader) as InstallLogDataDefine;

                _nPackageCnt = _InstallLogData.PackageInfos.Length;
                return _InstallLogData;
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
                return null;
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                }

                if (xmlReader != null)
                {
                    xmlReader.Close();
                }
            }
        }

        public static string GetPatchInstallFilePath()
        {
            return Common.GetSoftFilePath() + "\\BackUp\\PatchInstallHistory.xml";
        }

        public static void AddPack(PackInfo pkInfo)
        {
            if (_InstallLogData == null)
            {
                _InstallLogData = new InstallLogDataDefine();
            }

            // Entries are keyed by name and process type together, so the same name with a
            // different process type becomes a new entry.
            string[] arysKey = new string[] { pkInfo.name, pkInfo.processType };
            if (_InstallLogData[arysKey] != null)
            {
                _InstallLogData[arysKey].version = pkInfo.version;
                _InstallLogData[arysKey].note = pkInfo.note;
                _InstallLogData[arysKey].processType = pkInfo.processType;
                _InstallLogData[arysKey].time = pkInfo.time;
            }
            else
            {
                // Example: with 3 entries, a new array of 4 is made, the 3 are copied and the new
                // entry goes to index 3, then the count becomes 4. With no loaded history, the
                // first entry makes an array of 1.
                PackInfo[] tempPackInfos = new PackInfo[_nPackageCnt + 1];
                if (_nPackageCnt > 0)
                {
                    Array.Copy(_InstallLogData.PackageInfos, tempPackInfos, _nPackageCnt);
                }

                tempPackInfos[_nPackageCnt] = pkInfo;
                _InstallLogData.PackageInfos = tempPackInfos;
                _nPackageCnt += 1;
            }
            SavePackageCache();
        }

        public static void SavePackageCache()
        {
            if(_InstallLogData == null)
            {
                return;
            }

            Stream fileStream = null;

            try
            {
                string sFilePath = GetPatchInstallFilePath();
                // The old file is deleted first because OpenOrCreate does not truncate, and a
                // shorter new document would otherwise leave old bytes at the end.
                if (File.Exists(sFilePath))
                {
                    File.Delete(sFilePath);
                }

                fileStream = new FileStream(sFilePath, FileMode.OpenOrCreate, FileAccess.Write);
                XmlSerializer serializer = new XmlSerializer(typeof(InstallLogDataDefine));
                serializer.Serialize(fileStream, _InstallLogData);
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }
        }
    }
}
