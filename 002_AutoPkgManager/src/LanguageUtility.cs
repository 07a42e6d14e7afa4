/*
 * Decides which UI language the tool uses. A "language" entry in the executable's appSettings
 * wins; without one, the installed OS UI culture is mapped to simplified Chinese, traditional
 * Chinese or English. ConfigRunLanguage applies the result to the current thread, and SaveLanguage
 * stores a new choice.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace AutoPkgManager
{
    class LanguageUtility
    {
        /// <summary>
        /// Display names for the language list. The KEY_ values are culture names stored in the
        /// setting and passed to CultureInfo.
        /// </summary>
        public const string ENGLISH = "English";
        public const string CHINESE = "中文（简体）旧版";
        public const string TRACHINESE = "繁體中文";
        public const string KEY_EN = "en";
        public const string KEY_ZH = "zh-CHS";
        public const string KEY_ZT = "zh-CHT";

        private static string GetUserSettingLanguage()
        {
            // Any failure reading the configuration counts as no setting, so GetToolLanguage falls
            // back to the OS language.
            try
            {
                var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                if (config.AppSettings.Settings.AllKeys.Contains("language"))
                {
                    return config.AppSettings.Settings["language"].Value.ToString();
                }
                return string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Changes the value only on the Configuration object opened here and does not call Save; a
        /// missing key or any other exception is swallowed.
        /// </summary>
        public static void SetLanguage(string language)
        {
            try
            {
                var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                config.AppSettings.Settings["language"].Value = language;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns 1 for simplified Chinese, 2 for traditional Chinese and 3 for anything else,
        /// ignoring case. For example, zh-TW gives 2 and ja-JP gives 3.
        /// </summary>
        public static int IsChineseLanguageName(string sLanguageName)
        {
            if (sLanguageName.Equals("zh", StringComparison.OrdinalIgnoreCase)
                || sLanguageName.Equals("zh-HANS", StringComparison.OrdinalIgnoreCase)
                || sLanguageName.Equals(KEY_ZH, StringComparison.OrdinalIgnoreCase)
                || sLanguageName.Equals("zh-CN", StringComparison.OrdinalIgnoreCase))
            {
                return 1;
            }
            else if (sLanguageName.Equals(KEY_ZT, StringComparison.OrdinalIgnoreCase)
                || sLanguageName.Equals("zh-TW", StringComparison.OrdinalIgnoreCase)
                || sLanguageName.Equals("zh-HK", StringComparison.OrdinalIgnoreCase)
                || sLanguageName.Equals("zh-Hant", StringComparison.OrdinalIgnoreCase))
            {
                return 2;
            }
            else
            {
                return 3;
            }
        }

        private static string GetDefaultLanguage()
        {
            // InstalledUICulture is the UI culture installed with the operating system, not the
            // current thread's culture.
            string sLanguageName = CultureInfo.InstalledUICulture.ToString();
            if (IsChineseLanguageName(sLanguageName) == 1)
            {
                return KEY_ZH;
            }
            if (IsChineseLanguageName(sLanguageName) == 2)
            {
                return KEY_ZT;
            }
            return KEY_EN;
        }

        public static string GetToolLanguage()
        {
            //首先获取用户选择的系统语言
            string language = GetUserSettingLanguage();
            //如果没有选择，则读取操作系统语言，将其作为默认语言
            if (string.IsNullOrEmpty(language))
            {
                language = GetDefaultLanguage();
            }

            return language;
        }

        public static CultureInfo GetToolCultureInfo()
        {
            // A stored name that is not a known culture makes GetCultureInfo throw;
            // ConfigRunLanguage catches that and leaves the thread culture unchanged.
            return CultureInfo.GetCultureInfo(GetToolLanguage());
        }

        public static void ConfigRunLanguage()
        {
            try
            {
                // Only resources looked up after this call, such as forms created later, use the
                // new culture.
                Thread.CurrentThread.CurrentUICulture = GetToolCultureInfo();
            }
            catch (Exception exc)
            {
                MessageBox.Show("Config language failed:" + exc.Message);
            }
        }

        /// <summary>
        /// Adds the key when it is missing and saves the file. Unlike in SetLanguage, exceptions
        /// here reach the caller.
        /// </summary>
        internal static void SaveLanguage(string language)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            bool existLanguage = config.AppSettings.Settings.AllKeys.Contains("language");
            if (existLanguage)
            {
                config.AppSettings.Settings["language"].Value = language;
            }
            else
            {
                config.AppSettings.Settings.Add("language", language);
            }
            config.Save();
        }
    }
}
