/*
 * A user control with a header strip above an optional content control. The header is a panel
 * docked to the top holding a bold LinkLabel, and the content fills the rest. Clicking the link
 * raises HeaderClick, whose handlers are kept in a WeakMulticastDelegate and invoked through
 * OnHeaderClick.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using _3S.CoDeSys.Utilities;

namespace ZalteVo
{
    public class InfoBarControl : UserControl
    {

        #region Construction
        public InfoBarControl()
        {
            InitializeComponent();
        }
        #endregion

        #region publicated properties
        public Control ContentControl
        {
            get 
            {
                return _contentControl; 
            }
            set 
            {
                _contentControl = value;
                // The controls are cleared and the content is added before the header. Because the
                // last-added docked control is laid out first, the header takes the top and the
                // content fills the space below it.
                this.Controls.Clear();
                if (value != null)
                {
                    value.Dock = DockStyle.Fill;
                    this.Controls.Add(value);
                }
                this.Controls.Add(_headerPanel);
            }
        }

        public bool HeaderClickable
        {
            get
            {
                // Clickability is the label's Enabled state; a disabled LinkLabel raises no
                // LinkClicked. The disabled link colour is set to match the normal one, so the
                // header looks the same either way.
                return _headerPanelLabel.Enabled;
            }
            set
            {
                _headerPanelLabel.Enabled = value;
            }
        }

        public string HeaderText
        {
            get
            {
                return _headerPanelLabel.Text;
            }
            set
            {
                _headerPanelLabel.Text = value;
            }
        }

        public bool HeaderVisible
        {
            get
            {
                return _headerPanel.Visible;
            }
            set
            {
                _headerPanel.Visible = value;
            }
        }
        #endregion

        #region publicated event: HeaderClick
        private WeakMulticastDelegate _ehHeaderClick;
        public event EventHandler HeaderClick
        {
            add
            {
                // Handlers are added through CombineUnique and removed through Remove on the
                // WeakMulticastDelegate.
                _ehHeaderClick = WeakMulticastDelegate.CombineUnique(
                    _ehHeaderClick, value);
            }
            remove
            {
                _ehHeaderClick = WeakMulticastDelegate.Remove(
                    _ehHeaderClick, value);
            }
        }
        #endregion

        private System.ComponentModel.IContainer components = null;

        //  *********************
        //  ***  User interaction
        //  *********************

        protected virtual void OnHeaderClick(EventArgs e)
        {
            // With no handlers the field stays null, so nothing is invoked.
            if (_ehHeaderClick != null)
            {
                // Passes the sender and the arguments as an object array, in the order an
                // EventHandler expects.
                _ehHeaderClick.Invoke(new object[] { this, e });
            }
        }

        // Clean up any resources being used.
        #region Overrides
        protected override void Dispose(bool disposing)
        {
            // Only the components container is disposed here; the child controls are disposed by
            // the base class.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region initialization
        /// <summary>
        /// Designer-style setup: a 24-pixel header panel with the label anchored on all four sides
        /// so it resizes with the panel.
        /// </summary>
        private void InitializeComponent()
        {
            this._headerPanel = new System.Windows.Forms.Panel();
            this._headerPanelLabel = new System.Windows.Forms.LinkLabel();
            this._headerPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // _headerPanel
            // 
            this._headerPanel.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this._headerPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._headerPanel.Controls.Add(this._headerPanelLabel);
            this._headerPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this._headerPanel.ForeColor = System.Drawing.SystemColors.ControlText;
            this._headerPanel.Location = new System.Drawing.Point(0, 0);
            this._headerPanel.Name = "_headerPanel";
            this._headerPanel.Size = new System.Drawing.Size(320, 24);
            this._headerPanel.TabIndex = 0;
            // 
            // _headerPanelLabel
            // 
            this._headerPanelLabel.ActiveLinkColor = System.Drawing.SystemColors.HighlightText;
            this._headerPanelLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._headerPanelLabel.DisabledLinkColor = System.Drawing.SystemColors.HighlightText;
            this._headerPanelLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._headerPanelLabel.ForeColor = System.Drawing.SystemColors.HighlightText;
            this._headerPanelLabel.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this._headerPanelLabel.LinkColor = System.Drawing.SystemColors.HighlightText;
            this._headerPanelLabel.Location = new System.Drawing.Point(16, 0);
            this._headerPanelLabel.Name = "_headerPanelLabel";
            this._headerPanelLabel.Size = new System.Drawing.Size(288, 24);
            this._headerPanelLabel.TabIndex = 1;
            this._headerPanelLabel.TabStop = true;
            this._headerPanelLabel.Text = "<Label>";
            this._headerPanelLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this._headerPanelLabel.VisitedLinkColor = System.Drawing.SystemColors.HighlightText;
            this._headerPanelLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnLinkClicked);
            // 
            // InfoBarControl
            // 
            this.Controls.Add(this._headerPanel);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "InfoBarControl";
            this.Size = new System.Drawing.Size(320, 240);
            this._headerPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        #region external fields
        private Control _contentControl;
        private Panel _headerPanel;
        private LinkLabel _headerPanelLabel;
        #endregion

        /// <summary>
        /// Turns the LinkLabel click into HeaderClick with empty arguments.
        /// </summary>
        private void OnLinkClicked(
            object sender, LinkLabelLinkClickedEventArgs e)
        {
            OnHeaderClick(EventArgs.Empty);
        }

    }
}
