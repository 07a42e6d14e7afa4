/*
 * Loads an InstallDirectoryDefine from XML with XmlSerializer, either from
 * InstallFileDirectory.xml in the application startup folder or from a path the caller gives. A
 * missing file returns null without a message. Any exception while opening or deserializing is
 * shown in a message box and also returns null, so callers must treat null as "no definition".
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace AutoPkgManager
{
    class InstallDirectoryParse
    {
        /// <summary>
        /// Holds the last result of either Parse overload. It is overwritten on each successful
        /// read and is not checked before reading, so every call rereads the file.
        /// </summary>
        private static InstallDirectoryDefine _InstallDirectoryDefine;

        public static InstallDirectoryDefine Parse()
        {
            XmlReader xmlReader = null;
            Stream fileStream = null;

            try
            {
                string filePath = Application.StartupPath + "\\InstallFileDirectory.xml";
                if (!File.Exists(filePath))
                {
                    return null;
                }

                // Opened read-only. The finally block closes both the stream and the reader
                // whether parsing succeeds, returns early or throws.
                fileStream = new FileStream(filePath, FileMode.Open, System.IO.FileAccess.Read);
                xmlReader = XmlReader.Create(fileStream);
                XmlSerializer serializer = new XmlSerializer(typeof(InstallDirectoryDefine));
                _InstallDirectoryDefine = serializer.Deserialize(xmlReader) as InstallDirectoryDefine;

                return _InstallDirectoryDefine;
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

        /// <summary>
        /// Same steps as the parameterless overload, but the caller supplies the full file path.
        /// </summary>
        public static InstallDirectoryDefine Parse(string sPath)
        {
            XmlReader xmlReader = null;
            Stream fileStream = null;

            try
            {
                if (!File.Exists(sPath))
                {
                    return null;
                }

                fileStream = new FileStream(sPath, FileMode.Open, System.IO.FileAccess.Read);
                xmlReader = XmlReader.Create(fileStream);
                XmlSerializer serializer = new XmlSerializer(typeof(InstallDirectoryDefine));
                _InstallDirectoryDefine = serializer.Deserialize(xmlReader) as InstallDirectoryDefine;

                return _InstallDirectoryDefine;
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
    }
}
