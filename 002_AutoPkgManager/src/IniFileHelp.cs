/*
 * Reads and writes INI values by section and key through the kernel32 profile functions. When
 * kernel32 can't be loaded, reading falls back to ReadValue, which parses the file line by line.
 * An empty result, whether the key is missing or its value is blank, raises a message box before
 * the empty string is returned.
 */
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace AutoPkgManager
{
    /// <summary>
    /// 实现ini配置文件对应节及键访问
    /// </summary>
    class IniFileHelp
    {
        //声明获取INI文件的指定节类型的指定变量名值
        [DllImport("kernel32")]
        static extern long GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        //声名写INI文件的指定节类型的指定变量名值
        [DllImport("kernel32")]
        extern static long WritePrivateProfileString(string section, string key, string val, string filePath);

        /// <summary>
        /// 获取INI文件中指定节的指定变量值
        /// </summary>
        public static string GetFileInfo(string sIniFilePath, string sSection, string sKey)
        {
            string str = "";
            // Longer values are cut to fit this 2560-character buffer.
            StringBuilder retVal = new StringBuilder(2560);
            try
            {
                GetPrivateProfileString(sSection, sKey, "", retVal, 2560, sIniFilePath);
            }
            catch (System.DllNotFoundException)
            {
                // No kernel32 (Mono on Linux): the same lookup in managed code.
                retVal.Append(ReadValue(sIniFilePath, sSection, sKey));
            }
            str = retVal.ToString();
            if (string.IsNullOrEmpty(str))
            {
                MessageBox.Show("ini文件中" + sSection + " " + sKey + "内容为空");
            }
            return str;
        }

        /// <summary>
        /// The value of the key in the section (both without regard to case), or "".
        /// </summary>
        static string ReadValue(string sIniFilePath, string sSection, string sKey)
        {
            if (!System.IO.File.Exists(sIniFilePath))
            {
                return "";
            }
            // Section headers switch matching on or off, so a key counts only inside the wanted
            // section, and the first match wins: after "[A]", the line "k = 1" answers A/k with
            // "1".
            bool bInSection = false;
            foreach (string sLine in System.IO.File.ReadAllLines(sIniFilePath))
            {
                string sText = sLine.Trim();
                if (sText.StartsWith("[") && sText.EndsWith("]"))
                {
                    bInSection = string.Equals(sText.Substring(1, sText.Length - 2).Trim(), sSection, System.StringComparison.OrdinalIgnoreCase);
                }
                else if (bInSection && sText.IndexOf('=') > 0 && string.Equals(sText.Substring(0, sText.IndexOf('=')).Trim(), sKey, System.StringComparison.OrdinalIgnoreCase))
                {
                    // The value is everything after the first '=', trimmed; a line that starts
                    // with '=' has no key and is skipped.
                    return sText.Substring(sText.IndexOf('=') + 1).Trim();
                }
            }
            return "";
        }

        //设置-修改INI文件特定块的特定变量值
        public static bool SetFileInfo(string sIniFilePath, string sSection, string sKey, string sValue)
        {
            // Returns true whatever the native call reports, and writing has no managed fallback.
            WritePrivateProfileString(sSection, sKey, sValue, sIniFilePath);
            return true;
        }
    }
}
