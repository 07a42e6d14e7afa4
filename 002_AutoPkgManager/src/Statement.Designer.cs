namespace AutoPkgManager
{
    public class Statement : System.Windows.Forms.Form
    {
        /// <summary>
        /// IContainer of form
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Text content of License
        /// </summary>
        private System.Windows.Forms.RichTextBox StatementText;
        private System.Windows.Forms.CheckBox checkBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBox1;

        /// <summary>
        /// Constructor function
        /// </summary>
        public Statement()
        {
            InitializeComponent();
            InitData();
        }

        private void InitData()
        {
            textBox1.Text = "Please carefully read the license agreement below.You must accept the license agreement to continue with setup";
            System.Reflection.Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
            
            string resName = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Namespace + ".Resources.3SLicense.rtf";
            System.IO.Stream stream = asm.GetManifestResourceStream(resName);
            StatementText.LoadFile(stream, System.Windows.Forms.RichTextBoxStreamType.RichText);
        }


        /// <summary>
        /// Form dispose function
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Designer support operation
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Statement));
            this.StatementText = new System.Windows.Forms.RichTextBox();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // StatementText
            // 
            resources.ApplyResources(this.StatementText, "StatementText");
            this.StatementText.Name = "StatementText";
            // 
            // checkBox1
            // 
            resources.ApplyResources(this.checkBox1, "checkBox1");
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // textBox1
            // 
            resources.ApplyResources(this.textBox1, "textBox1");
            this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBox1.Name = "textBox1";
            // 
            // Statement
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.StatementText);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "Statement";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
