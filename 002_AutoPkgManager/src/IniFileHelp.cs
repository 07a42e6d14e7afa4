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
            // The buffer holds 2560 characters; longer values come back cut off.
            string str = "";
            StringBuilder retVal = new StringBuilder(2560);
            GetPrivateProfileString(sSection, sKey, "", retVal, 2560, sIniFilePath);
            str = retVal.ToString();
            if (string.IsNullOrEmpty(str))
            {
                // An empty value and a missing key look the same here, and both raise a message
                // box.
                MessageBox.Show("ini文件中" + sSection + " " + sKey + "内容为空");
            }
            return str;
        }

        //设置-修改INI文件特定块的特定变量值
        public static bool SetFileInfo(string sIniFilePath, string sSection, string sKey, string sValue)
        {
            // The result of the native call is ignored, so this always returns true.
            WritePrivateProfileString(sSection, sKey, sValue, sIniFilePath);
            return true;
        }
    }
}
