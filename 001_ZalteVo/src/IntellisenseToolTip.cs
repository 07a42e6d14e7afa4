using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace ZalteVo
{
    /// <summary>
    /// Custom tooltip showing the description of e.g. functions, variables, etc.
    /// </summary>
    public class IntelliSenseToolTip : Form
    {
        #region Private members

        private Control _control;
        private string _stDescription = string.Empty;
        private static Brush s_textBrush;
        private static readonly StringFormat s_stringFormat;
        /// <summary>
        /// Static, so the value measured by the last Initialize call is shared by all tooltips.
        /// </summary>
        private static int s_nCharsPerLine = 100;
        private static readonly string TEST_STRING =
            "abcd efghi jklmno pqrst uvwxyz ABCD EFGHI JKLMNO PQRST UVWXYZ 0123456789_";

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #endregion

        #region Public properties

        /// <summary>
        /// Returns the number of chars per line.
        /// <remarks>Calculated in Initialize()</remarks>
        /// </summary>
        public int CharsPerLine
        {
            get { return s_nCharsPerLine; }
        }

        /// <summary>
        /// The control this tooltip is shown for.
        /// </summary>
        private Control Control
        {
            get
            {
                if (_control == null)
                {
                    throw new InvalidOperationException(
                        "This IntelliSense tooltip has not been initialized yet.");
                }
                return _control;
            }
        }

        #endregion

        /// <summary>
        /// Constructor for intellisene-tooltip.
        /// </summary>
        public IntelliSenseToolTip()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// Construtctor initializing the static members.
        /// </summary>
        static IntelliSenseToolTip()
        {
            s_textBrush = new SolidBrush(SystemColors.InfoText);

            // Create text format
            s_stringFormat = new StringFormat(StringFormat.GenericDefault);
            s_stringFormat.Alignment = StringAlignment.Near;
            s_stringFormat.FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.NoClip;
            s_stringFormat.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.None;
            s_stringFormat.LineAlignment = StringAlignment.Near;
            s_stringFormat.Trimming = StringTrimming.None;
        }

        /// <summary>
        /// Mainly called for one-time initialization after construction.
        /// </summary>
        /// <param name="control">The control this tootlip is attached onto.</param>
        public void Initialize(Control control)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }

            _control = control;

            int nScreenwidth = Screen.FromControl(control).Bounds.Width;

            int nS3TooltipMaxSize = nScreenwidth / 4;

            using (Graphics g = Control.CreateGraphics())
            {
                // The average width per character is rounded up and includes 2 pixels of slack, so
                // CharsPerLine errs on the short side. For example, 380 px measured over the 73
                // test characters gives ceil(382 / 73) = 6 px.
                int nCharWidth = (int)Math.Ceiling((float)((g.MeasureString(TEST_STRING, Font, -1, s_stringFormat).ToSize().Width + 2f) / TEST_STRING.Length));
                // The tooltip may take a quarter of the screen width. For example, 1920 / 4 = 480
                // px, and at 6 px per character that is 80 characters per line.
                s_nCharsPerLine = nS3TooltipMaxSize / nCharWidth;
            }
        }

        /// <summary>
        /// Resizes the tooltip, calculates its placement and redraws it.
        /// </summary>
        /// <param name="stDescription">The tooltip.</param>
        public void SetToolTip(string stDescription)
        {
            if (stDescription == null)
            {
                throw new ArgumentNullException("stDescription");
            }

            _stDescription = stDescription;

            // Resize to fit text.
            using (Graphics g = this.CreateGraphics())
            {
                int nMaxWidth = 0;

                StringReader reader = new StringReader(_stDescription);

                string stLine;
                // Each line is measured alone and unbounded, because the widest line sets the
                // width for the whole text.
                while ((stLine = reader.ReadLine()) != null)
                {
                    int nStringWidth = g.MeasureString(stLine, this.Font, -1, s_stringFormat).ToSize().Width;

                    if (nStringWidth > nMaxWidth)
                    {
                        nMaxWidth = nStringWidth;
                    }
                }

                // NoWrap keeps lines from wrapping at nMaxWidth, so the height follows the line
                // count.
                Size sz = g.MeasureString(_stDescription, this.Font, nMaxWidth, s_stringFormat).ToSize();
                // The extra 6 by 2 pixels leave room for the border drawn in OnPaint.
                this.Size = Size.Add(sz, new Size(6, 2));
            }

            // Determine placement
            Point pt = new Point(Owner.Right, Owner.Top);
            // If the tooltip would run past the primary screen's right edge, it moves to the
            // owner's left side. Owner must be set before this call.
            if (pt.X + this.Width > Screen.PrimaryScreen.Bounds.Width)
            {
                pt.X = Owner.Left - this.Width;
            }

            this.Location = pt;

            this.Invalidate();
        }

        /// <summary>
        /// Custom paint method for the tool tip.
        /// </summary>
        /// <param name="e">Destination bounds.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // Width - 1 and Height - 1 keep the border's right and bottom edges inside the client
            // area.
            e.Graphics.FillRectangle(SystemBrushes.Info, 0, 0, this.Width - 1, this.Height - 1);
            e.Graphics.DrawRectangle(SystemPens.InfoText, 0, 0, this.Width - 1, this.Height - 1);

            e.Graphics.DrawString(_stDescription, this.Font, s_textBrush, 0, 0, s_stringFormat);
        }

        /// <summary>
        /// Event on any mouse-down click anywhere on the tooltip.
        /// </summary>
        /// <param name="e">Parameters about which button and at which position.</param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            // Clicking the tooltip gives focus back to the attached control so typing can go on;
            // this throws if Initialize was never called.
            Control.Focus();
        }
 
        #region Windows Form Designer generated code

        /// <summary> 
        /// Clean up any resources used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
            this.BackColor = System.Drawing.SystemColors.Info;
            this.ClientSize = new System.Drawing.Size(294, 16);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "IntelliSenseToolTip";
            this.ShowInTaskbar = false;
            this.Text = "IntelliSenseToolTip";
        }
        #endregion
    }
}
