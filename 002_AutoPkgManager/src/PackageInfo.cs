/*
 * Builds the read-only text of the install dialog's first page from the package's Config.ini data:
 * a name section, a version section, then the description lines.
 */
using System;
using System.Text;
using System.Windows.Forms;
using AutoPkgManager.Properties;

namespace AutoPkgManager
{
    /// <summary>
    /// The install dialog's first page: the package's information from its Config.ini.
    /// </summary>
    public partial class PackageInfo : Form
    {
        public PackageInfo(IniData iniData)
        {
            InitializeComponent();
            // Enum.Parse takes the number or the name, so "1" and "LibPackage" both show the
            // library fields; any other kind, language packages included, shows the software name
            // and version.
            bool bLib = (PackageType)Enum.Parse(typeof(PackageType), iniData.PackageType) == PackageType.LibPackage;
            StringBuilder strBuilder = new StringBuilder();
            strBuilder.AppendLine("[" + Resources.Name + "]");
            strBuilder.AppendLine(bLib ? iniData.LibName : iniData.SoftwareName);
            strBuilder.AppendLine();
            strBuilder.AppendLine("[" + Resources.Version + "]");
            strBuilder.AppendLine(bLib ? iniData.LibVersion : iniData.SoftwareVersion);
            strBuilder.AppendLine();
            strBuilder.AppendLine(Resources.Describe);
            // UpdateNote keeps its lines joined by '|'; each piece becomes a line, so "Fix A|Fix
            // B" gives two lines.
            foreach (string str in iniData.UpdateNote.Split('|'))
            {
                strBuilder.AppendLine(str);
            }
            PackageInfoText.Text = strBuilder.ToString();
        }
    }
}
