namespace AutoPkgManager
{
    partial class PackageHistory
    {
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PackageHistory));
            this.HistoryList = new System.Windows.Forms.ListView();
            this.NameColumn = new System.Windows.Forms.ColumnHeader();
            this.VersionColumn = new System.Windows.Forms.ColumnHeader();
            this.TimeColumn = new System.Windows.Forms.ColumnHeader();
            this.KindColumn = new System.Windows.Forms.ColumnHeader();
            this.NoteColumn = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            resources.ApplyResources(this.HistoryList, "HistoryList");
            this.HistoryList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.NameColumn,
            this.VersionColumn,
            this.TimeColumn,
            this.KindColumn,
            this.NoteColumn});
            this.HistoryList.FullRowSelect = true;
            this.HistoryList.GridLines = true;
            this.HistoryList.HideSelection = false;
            this.HistoryList.MultiSelect = false;
            this.HistoryList.Name = "HistoryList";
            this.HistoryList.View = System.Windows.Forms.View.Details;
            this.HistoryList.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.HistoryList_ColumnClick);
            resources.ApplyResources(this.NameColumn, "NameColumn");
            resources.ApplyResources(this.VersionColumn, "VersionColumn");
            resources.ApplyResources(this.TimeColumn, "TimeColumn");
            resources.ApplyResources(this.KindColumn, "KindColumn");
            resources.ApplyResources(this.NoteColumn, "NoteColumn");
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.HistoryList);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PackageHistory";
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.ListView HistoryList;
        private System.Windows.Forms.ColumnHeader NameColumn;
        private System.Windows.Forms.ColumnHeader VersionColumn;
        private System.Windows.Forms.ColumnHeader TimeColumn;
        private System.Windows.Forms.ColumnHeader KindColumn;
        private System.Windows.Forms.ColumnHeader NoteColumn;
    }
}
