namespace AutoPkgManager
{
    partial class DetailForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DetailForm));
            this.DetailTabCtrl = new System.Windows.Forms.TabControl();
            this.PackBaseInfoPage = new System.Windows.Forms.TabPage();
            this.PatchBaseInfoText = new System.Windows.Forms.RichTextBox();
            this.PackDetailInfoPage = new System.Windows.Forms.TabPage();
            this._treeTableView = new ZalteVo.TreeTableView();
            this.LicenseFilesPage = new System.Windows.Forms.TabPage();
            this.LicenseGridView = new System.Windows.Forms.DataGridView();
            this.LibName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.LibVersion = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.LicenseName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DetailTabCtrl.SuspendLayout();
            this.PackBaseInfoPage.SuspendLayout();
            this.PackDetailInfoPage.SuspendLayout();
            this.LicenseFilesPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.LicenseGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // DetailTabCtrl
            // 
            resources.ApplyResources(this.DetailTabCtrl, "DetailTabCtrl");
            this.DetailTabCtrl.Controls.Add(this.PackBaseInfoPage);
            this.DetailTabCtrl.Controls.Add(this.PackDetailInfoPage);
            this.DetailTabCtrl.Controls.Add(this.LicenseFilesPage);
            this.DetailTabCtrl.Name = "DetailTabCtrl";
            this.DetailTabCtrl.SelectedIndex = 0;
            // 
            // PackBaseInfoPage
            // 
            resources.ApplyResources(this.PackBaseInfoPage, "PackBaseInfoPage");
            this.PackBaseInfoPage.Controls.Add(this.PatchBaseInfoText);
            this.PackBaseInfoPage.Name = "PackBaseInfoPage";
            this.PackBaseInfoPage.UseVisualStyleBackColor = true;
            // 
            // PatchBaseInfoText
            // 
            resources.ApplyResources(this.PatchBaseInfoText, "PatchBaseInfoText");
            this.PatchBaseInfoText.BackColor = System.Drawing.SystemColors.ControlLight;
            this.PatchBaseInfoText.Name = "PatchBaseInfoText";
            // 
            // PackDetailInfoPage
            // 
            resources.ApplyResources(this.PackDetailInfoPage, "PackDetailInfoPage");
            this.PackDetailInfoPage.Controls.Add(this._treeTableView);
            this.PackDetailInfoPage.Name = "PackDetailInfoPage";
            this.PackDetailInfoPage.UseVisualStyleBackColor = true;
            // 
            // _treeTableView
            // 
            resources.ApplyResources(this._treeTableView, "_treeTableView");
            this._treeTableView.AllowColumnReorder = false;
            this._treeTableView.AutoRestoreSelection = false;
            this._treeTableView.BackColor = System.Drawing.SystemColors.ControlLight;
            this._treeTableView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._treeTableView.DoNotShrinkColumnsAutomatically = false;
            this._treeTableView.ForceFocusOnClick = false;
            this._treeTableView.GridLines = true;
            this._treeTableView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Clickable;
            this._treeTableView.ImmediateEdit = false;
            this._treeTableView.Indent = 20;
            this._treeTableView.KeepColumnWidthsAdjusted = false;
            this._treeTableView.Model = null;
            this._treeTableView.MultiSelect = true;
            this._treeTableView.Name = "_treeTableView";
            this._treeTableView.NoSearchStrings = false;
            this._treeTableView.OnlyWhenFocused = false;
            this._treeTableView.OpenEditOnDblClk = false;
            this._treeTableView.ReadOnly = false;
            this._treeTableView.Scrollable = true;
            this._treeTableView.ShowLines = true;
            this._treeTableView.ShowPlusMinus = true;
            this._treeTableView.ShowRootLines = true;
            this._treeTableView.ToggleOnDblClk = false;
            // 
            // LicenseFilesPage
            // 
            resources.ApplyResources(this.LicenseFilesPage, "LicenseFilesPage");
            this.LicenseFilesPage.BackColor = System.Drawing.SystemColors.ControlLight;
            this.LicenseFilesPage.Controls.Add(this.LicenseGridView);
            this.LicenseFilesPage.Name = "LicenseFilesPage";
            // 
            // LicenseGridView
            // 
            resources.ApplyResources(this.LicenseGridView, "LicenseGridView");
            this.LicenseGridView.BackgroundColor = System.Drawing.SystemColors.Control;
            this.LicenseGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.LicenseGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.LibName,
            this.LibVersion,
            this.LicenseName});
            this.LicenseGridView.Name = "LicenseGridView";
            this.LicenseGridView.RowTemplate.Height = 23;
            // 
            // LibName
            // 
            resources.ApplyResources(this.LibName, "LibName");
            this.LibName.Name = "LibName";
            // 
            // LibVersion
            // 
            resources.ApplyResources(this.LibVersion, "LibVersion");
            this.LibVersion.Name = "LibVersion";
            // 
            // LicenseName
            // 
            resources.ApplyResources(this.LicenseName, "LicenseName");
            this.LicenseName.Name = "LicenseName";
            // 
            // DetailForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.DetailTabCtrl);
            this.Name = "DetailForm";
            this.DetailTabCtrl.ResumeLayout(false);
            this.PackBaseInfoPage.ResumeLayout(false);
            this.PackDetailInfoPage.ResumeLayout(false);
            this.LicenseFilesPage.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.LicenseGridView)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TabControl DetailTabCtrl;
        private System.Windows.Forms.TabPage PackBaseInfoPage;
        private System.Windows.Forms.RichTextBox PatchBaseInfoText;
        private System.Windows.Forms.TabPage PackDetailInfoPage;
        private System.Windows.Forms.TabPage LicenseFilesPage;
        private ZalteVo.TreeTableView _treeTableView;
        private System.Windows.Forms.DataGridView LicenseGridView;
        private System.Windows.Forms.DataGridViewTextBoxColumn LibName;
        private System.Windows.Forms.DataGridViewTextBoxColumn LibVersion;
        private System.Windows.Forms.DataGridViewTextBoxColumn LicenseName;
    }
}
