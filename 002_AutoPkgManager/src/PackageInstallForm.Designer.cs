namespace AutoPkgManager
{
    partial class PackageInstallForm
    {
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PackageInstallForm));
            this.TitleLabel = new System.Windows.Forms.Label();
            this.InstallProgressBar = new System.Windows.Forms.ProgressBar();
            this.ProgressText = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            resources.ApplyResources(this.TitleLabel, "TitleLabel");
            this.TitleLabel.Name = "TitleLabel";
            resources.ApplyResources(this.InstallProgressBar, "InstallProgressBar");
            this.InstallProgressBar.Name = "InstallProgressBar";
            resources.ApplyResources(this.ProgressText, "ProgressText");
            this.ProgressText.Multiline = true;
            this.ProgressText.Name = "ProgressText";
            this.ProgressText.ReadOnly = true;
            this.ProgressText.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.Controls.Add(this.ProgressText);
            this.Controls.Add(this.InstallProgressBar);
            this.Controls.Add(this.TitleLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "PackageInstallForm";
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label TitleLabel;
        private System.Windows.Forms.ProgressBar InstallProgressBar;
        private System.Windows.Forms.TextBox ProgressText;
    }
}
