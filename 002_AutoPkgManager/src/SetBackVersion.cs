using System.Collections.Generic;
using System.Windows.Forms;

namespace AutoPkgManager
{
    /// <summary>
    /// The roll-back dialog. It offers the versions the software can go back to: each installed
    /// software package but the newest, then the version the oldest one was installed on.
    /// </summary>
    public partial class SetBackVersion : Form
    {
        private List<Package> _Packages;

        /// <param name="packages">The installed software packages, newest first.</param>
        public SetBackVersion(List<Package> packages)
        {
            InitializeComponent();
            _Packages = packages;
            for (int i = 1; i < _Packages.Count; i++)
            {
                VersionList.Items.Add(_Packages[i].Version);
            }
            VersionList.Items.Add(_Packages[_Packages.Count - 1].DependencyVer);
            VersionList.SelectedIndex = 0;
        }

        /// <summary>
        /// The packages to remove, newest first, to go back to the chosen version; null when the
        /// dialog was cancelled.
        /// </summary>
        public List<Package> GetBackVersion()
        {
            if (DialogResult != DialogResult.OK || VersionList.SelectedIndex < 0)
            {
                return null;
            }
            return _Packages.GetRange(0, VersionList.SelectedIndex + 1);
        }
    }
}
