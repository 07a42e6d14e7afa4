using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace AutoPkgManager
{
    /// <summary>
    /// The history dialog: every install and uninstall record of PatchInstallHistory.xml. It keeps
    /// its state in MainForm's statics for the whole run: the order by time (IsTimeClicked, turned
    /// by each click on the time column, counted in _HistoryClick; newest first on the first show)
    /// and the kind of the last action (_checkAI: Install, else UnInstall), whose newest record is
    /// selected.
    /// </summary>
    public partial class PackageHistory : Form
    {
        public PackageHistory()
        {
            InitializeComponent();
            if (MainForm.FistShowHistory)
            {
                MainForm.IsTimeClicked = 0;
                MainForm._HistoryClick = 0;
                MainForm.FistShowHistory = false;
            }
            FillHistoryList();
        }

        private void FillHistoryList()
        {
            HistoryList.Items.Clear();
            InstallLogDataDefine logData = InstallLogDataParse.Parse();
            if (logData == null || logData.PackageInfos == null)
            {
                return;
            }
            List<PackInfo> infos = new List<PackInfo>(logData.PackageInfos);
            infos.Sort((a, b) => MainForm.IsTimeClicked == 0 ? string.CompareOrdinal(b.time, a.time) : string.CompareOrdinal(a.time, b.time));
            string sKind = MainForm._checkAI ? "Install" : "UnInstall";
            PackInfo newest = infos.Where(x => x.processType == sKind).OrderByDescending(x => x.time).FirstOrDefault();
            foreach (PackInfo info in infos)
            {
                ListViewItem item = new ListViewItem(new string[] { info.name, info.version, info.time, info.processType, info.note });
                HistoryList.Items.Add(item);
                item.Selected = info == newest;
            }
        }

        private void HistoryList_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            if (e.Column == TimeColumn.Index)
            {
                MainForm._HistoryClick++;
                MainForm.IsTimeClicked = MainForm._HistoryClick % 2;
                FillHistoryList();
            }
        }
    }
}
