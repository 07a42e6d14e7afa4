namespace AutoPkgManager
{
    partial class PackageInfo
    {
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PackageInfo));
            this.TitleLabel = new System.Windows.Forms.Label();
            this.PackageInfoText = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            resources.ApplyResources(this.TitleLabel, "TitleLabel");
            this.TitleLabel.Name = "TitleLabel";
            resources.ApplyResources(this.PackageInfoText, "PackageInfoText");
            this.PackageInfoText.BackColor = System.Drawing.Color.WhiteSmoke;
            this.PackageInfoText.Name = "PackageInfoText";
            this.PackageInfoText.ReadOnly = true;
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.Controls.Add(this.PackageInfoText);
            this.Controls.Add(this.TitleLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "PackageInfo";
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label TitleLabel;
        private System.Windows.Forms.RichTextBox PackageInfoText;
    }
}
