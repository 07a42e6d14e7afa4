/*
 * Lets the user type a zoom as a percentage and hands it back as a factor through ZoomFactor. The
 * caller sets ZoomFactor before the form loads; OnLoad then writes it into the text box as a
 * percentage. Each edit parses the text back into the factor and enables OK only for values from
 * 10 to 400.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ZalteVo
{
  public class ZoomDialog : Form
  {
    #region private fields

    private float _fZoomFactor;
    private Button _cancelButton;
    private Button _okButton;
    private TextBox _textBox;
    private Label label1;

    #endregion private fields

    #region .CTOR

    public ZoomDialog() {
      InitializeComponent();
    } // .CTOR

    #endregion .CTOR
    
    #region overrides

    protected override void OnLoad( EventArgs e ) {
      base.OnLoad( e );

      // Setting Text raises TextChanged, so the factor is at once worked out again from the
      // written text; a factor of 1.5 shows as 150.
      _textBox.Text = ( 100 * _fZoomFactor ).ToString();
    } // OnLoad

    #endregion overrides

    #region private methods

    private void _textBox_TextChanged( object sender, EventArgs e ) {
      float result = 0.0f;
      // A failed parse leaves result at 0, so ZoomFactor becomes 0 while OK is disabled. Typing 5
      // gives 0.05 with OK disabled, and typing 250 gives 2.5 with OK enabled.
      _okButton.Enabled = float.TryParse( _textBox.Text, out result ) && result >= 10 && result <= 400;
      _fZoomFactor = result / 100;
    } // _textBox_TextChanged

    #endregion private methods

    #region public properties

    public float ZoomFactor {
      get { return _fZoomFactor; }
      set { _fZoomFactor = value; }
    } // ZoomFactor

    #endregion public properties 

    #region Generated code

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose( bool disposing ) {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose( disposing );
    } // Dispose

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ZoomDialog));
      this._textBox = new System.Windows.Forms.TextBox();
      this._cancelButton = new System.Windows.Forms.Button();
      this._okButton = new System.Windows.Forms.Button();
      this.label1 = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // _textBox
      // 
      resources.ApplyResources(this._textBox, "_textBox");
      this._textBox.Name = "_textBox";
      this._textBox.TextChanged += new System.EventHandler(this._textBox_TextChanged);
      // 
      // _cancelButton
      // 
      this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      resources.ApplyResources(this._cancelButton, "_cancelButton");
      this._cancelButton.Name = "_cancelButton";
      this._cancelButton.UseVisualStyleBackColor = true;
      // 
      // _okButton
      // 
      this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
      resources.ApplyResources(this._okButton, "_okButton");
      this._okButton.Name = "_okButton";
      this._okButton.UseVisualStyleBackColor = true;
      // 
      // label1
      // 
      resources.ApplyResources(this.label1, "label1");
      this.label1.Name = "label1";
      // 
      // ZoomDialog
      // 
      this.AcceptButton = this._okButton;
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this._cancelButton;
      this.Controls.Add(this.label1);
      this.Controls.Add(this._okButton);
      this.Controls.Add(this._cancelButton);
      this.Controls.Add(this._textBox);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "ZoomDialog";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.ResumeLayout(false);
      this.PerformLayout();

    } // InitializeComponent

    #endregion
  }
}
