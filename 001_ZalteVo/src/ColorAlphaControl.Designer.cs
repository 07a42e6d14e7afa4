namespace ZalteVo
{
    partial class ColorAlphaControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.NumericUpDown _numericUpDown;
        private SizeableColorAlphaTrackBar _ColorSlider;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this._numericUpDown = new System.Windows.Forms.NumericUpDown();
            this._ColorSlider = new SizeableColorAlphaTrackBar();
            this._numericUpDown.BeginInit();
            this._ColorSlider.BeginInit();
            this.SuspendLayout();
            // 
            // _numericUpDown
            // 
            this._numericUpDown.Location = new System.Drawing.Point(97, 0);
            this._numericUpDown.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this._numericUpDown.Name = "_numericUpDown";
            this._numericUpDown.Size = new System.Drawing.Size(50, 20);
            this._numericUpDown.TabIndex = 0;
            this._numericUpDown.TextChanged += new System.EventHandler(this._numericUpDown_TextChanged);
            this._numericUpDown.ValueChanged += new System.EventHandler(this._numUpDown_ValueChanged);
            // 
            // _ColorSlider
            // 
            this._ColorSlider.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this._ColorSlider.Location = new System.Drawing.Point(2, 2);
            this._ColorSlider.Name = "_ColorSlider";
            this._ColorSlider.Size = new System.Drawing.Size(90, 16);
            this._ColorSlider.TabIndex = 1;
            this._ColorSlider.Value = 0;
            this._ColorSlider._ValueChanged += new System.EventHandler(this._ColorSlider__ValueChanged);
            // 
            // ColorAlphaControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._ColorSlider);
            this.Controls.Add(this._numericUpDown);
            this.Name = "ColorAlphaControl";
            this.Size = new System.Drawing.Size(150, 20);
            this._numericUpDown.EndInit();
            this._ColorSlider.EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
