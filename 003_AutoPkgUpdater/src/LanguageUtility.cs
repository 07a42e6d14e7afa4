/*
 * Picks the updater's UI culture from the manager's configuration file. ConfigRunLanguage calls
 * GetToolCultureInfo, which calls GetToolLanguage. That reads the "language" app setting from the
 * given executable's config. If the setting is empty or cannot be read, it maps the installed OS
 * UI culture to zh-CHS, zh-CHT or en. The chosen culture becomes the current thread's
 * CurrentUICulture, which the generated resource lookups use.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Threading;
using System.Globalization;
using System.Windows.Forms;

namespace AutoPkgUpdater
{
    class LanguageUtility
    {  //英文
        public const string ENGLISH = "English";
        //中文
        public const string CHINESE = "中文（简体）旧版";

        public const string TRACHINESE = "繁體中文";

        /// <summary>  
        /// 界面精简列表里面对应的Key  
        /// </summary>  
        public const string KEY_EN = "en";
        /// <summary>
        /// Culture names passed to CultureInfo.GetCultureInfo; GetDefaultLanguage returns only
        /// these three keys.
        /// </summary>
        public const string KEY_ZH = "zh-CHS";
        public const string KEY_ZT = "zh-CHT";
        /// <summary>  
        /// 获取用户设置的语言  
        /// </summary>  
        /// <returns>语言Key</returns>  
        private static string GetUserSettingLanguage(string AutoPkgManagerConfig)
        {
            // OpenExeConfiguration loads the config file that belongs to the given executable
            // path. A missing "language" key yields an empty string. Any error is shown in a
            // message box and also yields empty, which sends GetToolLanguage to the OS default.
            try
            {
                //获取应用程序配置文件  
                Configuration config = ConfigurationManager.OpenExeConfiguration(AutoPkgManagerConfig);
                string language = string.Empty;
                //是否包含语言配置节点  
                if (config.AppSettings.Settings.AllKeys.Contains("language"))
                {
                    language = config.AppSettings.Settings["language"].Value.ToString();
                }
                return language;
            }
            catch (Exception ex)
            { // 读取语言出错时使用系统默认语言
                MessageBox.Show(ex.ToString());
                return string.Empty;
            }
        }
        /// <summary>  
        /// 根据指定的语言名称来判断是否是中文环境  
        /// </summary>  
        /// <param name="sLanguageName"></param>  
        /// <returns></returns>  
        public static int IsChineseLanguageName(string sLanguageName)
        {
           // Case-insensitive match: 1 for simplified Chinese names, 2 for traditional Chinese
           // names, 3 for anything else. For example, "ZH-tw" gives 2 and "en-US" gives 3.
           if (sLanguageName.Equals("zh", StringComparison.OrdinalIgnoreCase)
                || sLanguageName.Equals("zh-HANS", StringComparison.OrdinalIgnoreCase)
                || sLanguageName.Equals(KEY_ZH, StringComparison.OrdinalIgnoreCase)
                || sLanguageName.Equals("zh-CN", StringComparison.OrdinalIgnoreCase))
            {
               return 1;
            }
            if (sLanguageName.Equals(KEY_ZT, StringComparison.OrdinalIgnoreCase)
               || sLanguageName.Equals("zh-TW", StringComparison.OrdinalIgnoreCase)
               || sLanguageName.Equals("zh-HK", StringComparison.OrdinalIgnoreCase)
               || sLanguageName.Equals("zh-Hant", StringComparison.OrdinalIgnoreCase))
            {
               return 2;
            }
            return 3;
        }
 
        /// <summary>  
        /// 获取操作系统的默认使用语言(如果操作系统设置的语言不是中文则使用英文)  
        /// </summary>  
        /// <returns></returns>  
        private static string GetDefaultLanguage()
        {
            // InstalledUICulture is the language the OS was installed with, not the user's current
            // choice; a name such as "zh-CN" maps to KEY_ZH.
            string osLang = System.Globalization.CultureInfo.InstalledUICulture.ToString();

            if (IsChineseLanguageName(osLang) == 1)
            {
                return KEY_ZH;
            }
            else if (IsChineseLanguageName(osLang) == 2)
            {
                return KEY_ZT;
            }
            else
            {
               return KEY_EN;
            }
        }
        /// <summary>  
        /// 界面精简版本支持的语言简称
        /// </summary>  
        /// <returns></returns>  
        public static string GetToolLanguage(string AutoPkgManagerConfig)
        {
            // The configured value is returned as read, without checking it against the three
            // keys.
            string language = GetUserSettingLanguage(AutoPkgManagerConfig);
            // 如果没有读取到语言，则设置为系统使用的语言（中文或英文）  
            if (string.IsNullOrEmpty(language))
            {
                language = GetDefaultLanguage();
            }
            return language;
        }
        /// <summary>  
        /// 界面精简版本支持的语言实例
        /// </summary>  
        /// <returns></returns>  
        public static CultureInfo GetToolCultureInfo(string AutoPkgManagerConfig)
        {
            // An unknown culture name makes GetCultureInfo throw; ConfigRunLanguage catches that.
            return CultureInfo.GetCultureInfo(GetToolLanguage(AutoPkgManagerConfig));
        }
        /// <summary>  
        /// 设置当前线程的语言  
        /// </summary>  
        /// <param name="AutoPkgManagerConfig">管理器程序路径，从其配置文件读取语言</param>  
        public static void ConfigRunLanguage(string AutoPkgManagerConfig)
        {
            try
            {
                // On failure the thread keeps its previous UI culture, and resources load for that
                // culture.
                Thread.CurrentThread.CurrentUICulture = GetToolCultureInfo(AutoPkgManagerConfig);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Config language failed:" + ex.Message);
            }
        }
    }
}
