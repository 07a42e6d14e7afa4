/*
 * Lets the user pick the tool language from a drop-down that lists the current language first.
 * Initialize must be called before the form is shown, because it replaces the designer's items. OK
 * with the first item just closes. Otherwise the chosen key is saved to the executable's
 * configuration, and on Yes the application is started again.
 */
using System;
using System.Windows.Forms;
using System.Reflection;


namespace AutoPkgManager
{
    public partial class LanguageSettingForm : Form
    {
        /// <summary>
        /// Key of the language in use when Initialize ran; OkBtn_Click needs it to know the order
        /// of the list.
        /// </summary>
        private string language = string.Empty;

        public LanguageSettingForm()
        {
            InitializeComponent();
        }

        public void Initialize()
        {
            language = LanguageUtility.GetToolLanguage();
            cmbLanguageItem.Items.Clear();
            // The list order depends on the current language, so index 0 means "keep", and indices
            // 1 and 2 map to the other two languages in the order written here.
            if (language == LanguageUtility.KEY_EN)
            {
                cmbLanguageItem.Items.AddRange(new object[] { "English", LanguageUtility.CHINESE, LanguageUtility.TRACHINESE });
            }
            else if (language == LanguageUtility.KEY_ZH)
            {
                cmbLanguageItem.Items.AddRange(new object[] { LanguageUtility.CHINESE, "English", LanguageUtility.TRACHINESE });
            }
            else if (language == LanguageUtility.KEY_ZT)
            {
                cmbLanguageItem.Items.AddRange(new object[] { LanguageUtility.TRACHINESE, LanguageUtility.CHINESE, "English" });
            }
            cmbLanguageItem.SelectedIndex = 0;
        }

        private void OkBtn_Click(object sender, EventArgs e)
        {
            if (cmbLanguageItem.SelectedIndex != 0)
            {
                try
                {
                    // Each switch mirrors the order built in Initialize. For example, with zh-CHT
                    // the list is traditional, simplified, English, so index 2 selects KEY_EN.
                    string preLanguage = language;
                    string curLanguage = "";
                    // 旧版简体中文
                    if (preLanguage == LanguageUtility.KEY_ZH)
                    {
                        switch (cmbLanguageItem.SelectedIndex)
                        {
                            case 1:
                                curLanguage = LanguageUtility.KEY_EN;
                                break;
                            case 2:
                                curLanguage = LanguageUtility.KEY_ZT;
                                break;
                            default:
                                break;
                        }
                    }
                    // 英语
                    else if (preLanguage == LanguageUtility.KEY_EN)
                    {
                        switch (cmbLanguageItem.SelectedIndex)
                        {
                            case 1:
                                curLanguage = LanguageUtility.KEY_ZH;
                                break;
                            case 2:
                                curLanguage = LanguageUtility.KEY_ZT;
                                break;
                            default:
                                break;
                        }
                    }
                    // 繁体中文
                    else if (preLanguage == LanguageUtility.KEY_ZT)
                    {
                        switch (cmbLanguageItem.SelectedIndex)
                        {
                            case 1:
                                curLanguage = LanguageUtility.KEY_ZH;
                                break;
                            case 2:
                                curLanguage = LanguageUtility.KEY_EN;
                                break;
                            default:
                                break;
                        }
                    }
                    // SaveLanguage writes the executable's configuration and may throw; the catch
                    // shows the reason, and the form still closes afterwards.
                    LanguageUtility.SaveLanguage(curLanguage);
                    if (MessageBox.Show(AutoPkgManager.Properties.Resources.LanguageConfirmRestart, "", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {            
                        // Only a Yes starts a new process, through Program.SwitchToProcess with
                        // this executable's path and no arguments.
                        Program.SwitchToProcess(Assembly.GetEntryAssembly().Location, new string[0]);
                    }
                }
                catch (Exception exception)
                {
                    MessageBox.Show(AutoPkgManager.Properties.Resources.LanguageSetFailed + exception.Message);
                }
            }
            Close();
        }

        private void CancelBtn_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
