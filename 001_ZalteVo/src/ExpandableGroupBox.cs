/*
 * A group box with a header strip at the top. The header shows an optional triangle icon, the
 * title text and a two-tone separator line, and clicking it switches the box between its full
 * height and the height of the header alone. All header drawing happens in this control's OnPaint,
 * behind a transparent child header panel. Each paint recomputes the clickable area in
 * _rFocusRectangle, and the header's mouse events test the cursor against it to drive hover
 * highlighting, the cursor shape and a delayed tooltip. Collapse, Expand, the resize overrides and
 * SetBoundsCore share _bCollapsed, _iExpandedHeight and _iCollapsedHeight, so the order in which
 * the flag and the height are set matters.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Automation;
using System.Drawing.Design;

namespace ZalteVo
{
    [ToolboxBitmap(typeof(GroupBox))]
    [DefaultProperty("Text")]
    [Designer(typeof(ExpandableGroupBoxDesigner))]
    public class ExpandableGroupBox : Panel
    {
        /// <summary>
        /// Win32 focus-gained and focus-lost message ids, intercepted in WndProc so the focus cue
        /// is redrawn.
        /// </summary>
        private const int WM_SETFOCUS = 0x0007;
        private const int WM_KILLFOCUS = 0x0008;

        bool _bCollapsed;
        bool _bCollapsible;
        /// <summary>
        /// True while the cursor was inside the focus rectangle at the last header mouse event, so
        /// the enter and leave handlers run only on a transition.
        /// </summary>
        bool _bFocusRectancleEntered;
        Font _HeaderFont;
        /// <summary>
        /// Size of Text measured in HeaderFont, or empty when there is no text; it sets the header
        /// height and the focus-rectangle width.
        /// </summary>
        SizeF _HeaderTextSize;
        /// <summary>
        /// Height enforced while collapsed; it follows the header panel's height.
        /// </summary>
        int _iCollapsedHeight;
        /// <summary>
        /// Last height seen while expanded, restored by Expand.
        /// </summary>
        int _iExpandedHeight;
        DoubleBufferedPanel _pnlHeader;
        /// <summary>
        /// Clickable header area (icon, text and padding), rebuilt on every paint; it is empty
        /// until the first paint, so hit tests fail before then.
        /// </summary>
        Rectangle _rFocusRectangle;
        string _stHeaderTooltip;
        string _stText;
        /// <summary>
        /// Timer used as a one-shot delay between hover and showing the tooltip.
        /// </summary>
        Timer _TooltipTimer;
        ToolTip _ttHeaderTooltip;
        System.ComponentModel.IContainer components;

        #region Events

        /// <summary>
        /// Raised after the height has already changed.
        /// </summary>
        public event EventHandler AfterCollapse;
        public event EventHandler AfterExpand;

        #endregion Events

        #region Constructor & Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ExpandableGroupBox"/> class.
        /// </summary>
        public ExpandableGroupBox()
        {
            // Must run first, because the lines below read _pnlHeader and the size set there.
            InitializeComponent();

            // The box is focusable only when collapsible, which is what enables the keyboard
            // toggling in ProcessDialogKey.
            this.SetStyle(ControlStyles.Selectable, _bCollapsible);
            if (!Collapsed)
            {
                // Picks up the 150-pixel height set by InitializeComponent.
                _iExpandedHeight = this.Height;
            }
            _iCollapsedHeight = _pnlHeader.Height;

            //stop flickering
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

            // Assigning Text runs the header measurement and a refresh.
            Text = Name;
        }
        #endregion Constructor & Destructor

        #region Event Handlers

        /// <summary>
        /// Clicks on the header outside the focus rectangle, such as on the separator line, do
        /// nothing.
        /// </summary>
        private void _pnlHeader_Click(object sender, EventArgs e)
        {
            if (MouseInFocusRectangle)
            {
                OnFocusRectancleClick();
            }
        }

        /// <summary>
        /// Enter, leave and move all feed OnHeaderMouseEvent, which reacts only when the cursor
        /// crosses the focus-rectangle boundary.
        /// </summary>
        private void _pnlHeader_MouseEnter(object sender, EventArgs e)
        {
            OnHeaderMouseEvent();
        }

        /// <summary>
        /// Starts the delay only for non-blank tooltip text and only if no delay is already
        /// pending; the interval is clamped to at least 1 because a timer interval must be
        /// positive, so an InitialDelay of 0 becomes 1 ms.
        /// </summary>
        private void _pnlHeader_MouseHover(object sender, EventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(_stHeaderTooltip) && !_TooltipTimer.Enabled)
            {
                _TooltipTimer.Interval = Math.Max(1, _ttHeaderTooltip.InitialDelay);
                _TooltipTimer.Enabled = true;
            }
        }

        private void _pnlHeader_MouseLeave(object sender, EventArgs e)
        {
            OnHeaderMouseEvent();
        }

        private void _pnlHeader_MouseMove(object sender, MouseEventArgs e)
        {
            OnHeaderMouseEvent();
        }

        /// <summary>
        /// Keeps the collapsed height in step with the header, shrinking the box right away if it
        /// is already collapsed.
        /// </summary>
        private void _pnlHeader_SizeChanged(object sender, EventArgs e)
        {
            _iCollapsedHeight = _pnlHeader.Height;
            if (Collapsed)
            {
                this.Height = _pnlHeader.Height;
            }
        }

        void _ToolTipTimer_Tick(object sender, EventArgs e)
        {
            // Stopping the timer before anything else makes it fire once per hover.
            _TooltipTimer.Enabled = false; //first
            // The tooltip appears only if the cursor is still in the clickable area, anchored at
            // that area's right edge on the header's top line.
            if (MouseInFocusRectangle)
            {
                // A positive AutoPopDelay is passed as the display duration; otherwise the
                // overload without a duration is used.
                if (_ttHeaderTooltip.AutoPopDelay > 0)
                {
                    _ttHeaderTooltip.Show(_stHeaderTooltip, _pnlHeader, _rFocusRectangle.X + _rFocusRectangle.Width, 0, _ttHeaderTooltip.AutoPopDelay);
                }
                else
                {
                    _ttHeaderTooltip.Show(_stHeaderTooltip, _pnlHeader, _rFocusRectangle.X + _rFocusRectangle.Width, 0);
                }
            }
        }

        #endregion Event Hanlders

        #region Methods

        /// <summary>
        /// Does nothing if already collapsed.
        /// </summary>
        private void Collapse()
        {
            if (!_bCollapsed)
            {
                // The flag is set before the height changes, so OnResize and OnSizeChanged do not
                // overwrite the saved expanded height and SetBoundsCore clamps to the header
                // height.
                _bCollapsed = true;
                _iExpandedHeight = this.Height;
                this.Height = _iCollapsedHeight;
                // If a child held focus, focus moves to the box itself so it does not stay on a
                // hidden child.
                if (ContainsFocus)
                {
                    Select();
                }
                this.Invalidate();
                OnAfterCollapse(EventArgs.Empty);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Draws the triangle icon and returns the horizontal space it takes up. The points form a
        /// triangle iHeight long and 2·iHeight wide, which is rotated about the origin by -90° when
        /// collapsed or -45° when expanded.
        /// </summary>
        int DrawCollapseIcon(Graphics g, int iHeight, int xOffset, int yOffset)
        {
            System.Drawing.Point[] points = { new Point(0, iHeight), new Point(-iHeight, 0), new Point(iHeight, 0) };
            System.Drawing.Drawing2D.Matrix m = new System.Drawing.Drawing2D.Matrix();
            if (_bCollapsed)
            {
                m.RotateAt(-90, new PointF(0, 0), System.Drawing.Drawing2D.MatrixOrder.Append);
            }
            else
            {
                m.RotateAt(-45, new PointF(0, 0), System.Drawing.Drawing2D.MatrixOrder.Append);
            }

            // Offset that keeps the rotated triangle on-screen; with iHeight 5, integer 5/2 is 2,
            // so the value is sqrt(25+4) ≈ 5.385.
            float addition = Convert.ToSingle(Math.Sqrt(Math.Pow(iHeight, 2f) + Math.Pow((iHeight / 2), 2f)));
            // Moves the icon right by at least that offset and down to the text's vertical centre
            // when that is larger; with text 16 pixels high it moves to (5.385, 8).
            m.Translate(Math.Max(xOffset, addition), Math.Max(addition, yOffset), System.Drawing.Drawing2D.MatrixOrder.Append);
            m.TransformPoints(points);

            // The icon uses the highlight colour while hovered and the shadow colour otherwise,
            // and it is filled only when expanded.
            if (MouseInFocusRectangle)
            {
                g.DrawPolygon(SystemPens.MenuHighlight, points);
                if (!_bCollapsed)
                {
                    g.FillPolygon(SystemBrushes.MenuHighlight, points);
                }
            }
            else
            {
                g.DrawPolygon(SystemPens.ButtonShadow, points);
                if (!_bCollapsed)
                {
                    g.FillPolygon(SystemBrushes.ButtonShadow, points);
                }
            }
            // Rounds up, so 5.385 reports 6 pixels used.
            return Convert.ToInt32(Math.Ceiling(addition));
        }

        /// <summary>
        /// Lays out the header left to right: icon, 8-pixel gap, text, 8-pixel gap, then the
        /// separator line up to the right edge.
        /// </summary>
        void DrawHeader(PaintEventArgs e)
        {
            Rectangle r = _pnlHeader.ClientRectangle;
            Graphics g = e.Graphics;

            int iXAdcanced = 8;
            int iXpos = 0;
            // Icon size in pixels; halfTextHeight, the vertical centre for the icon and the line,
            // is 2 when there is no measured text.
            int iHeight = 5;
            int halfTextHeight = iHeight / 2;
            if (_HeaderTextSize.Height > 0)
            {
                halfTextHeight = (int)_HeaderTextSize.Height / 2;
            }

            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            if (_bCollapsible)
            {
                iXpos += DrawCollapseIcon(g, iHeight, iXpos, halfTextHeight);
                iXpos += iXAdcanced; //x adcanced
            }

            if (!string.IsNullOrEmpty(Text))
            {
                // Hover highlighting of the text applies only when the box is collapsible.
                if (MouseInFocusRectangle && Collapsible)
                {
                    g.DrawString(Text, HeaderFont, SystemBrushes.MenuHighlight, iXpos, 0);
                }
                else
                {
                    g.DrawString(Text, HeaderFont, SystemBrushes.ControlText, iXpos, 0);
                }
                // Example: icon 6 + gap 8 = 14, then text 40 wide + gap 8 gives 62.
                iXpos += (int)_HeaderTextSize.Width + iXAdcanced;
            }
            // The clickable area spans everything drawn so far, for example 62 × text height, and
            // is reused by all hit tests until the next paint.
            _rFocusRectangle = new Rectangle(0, 0, iXpos, (int)_HeaderTextSize.Height);
            // The dotted focus cue is shown only when the box is collapsible and focused, and
            // Windows currently wants focus cues shown.
            if (_bCollapsible && Focused && ShowFocusCues)
            {
                ControlPaint.DrawFocusRectangle(g, _rFocusRectangle);
            }
            // Dark line with a white line one pixel below it, giving an etched separator centred
            // on the text.
            g.DrawLine(Pens.DarkGray, new Point(iXpos, halfTextHeight), new Point(r.Width, halfTextHeight));
            g.DrawLine(Pens.White, new Point(iXpos, halfTextHeight + 1), new Point(r.Width, halfTextHeight + 1));
        }

        /// <summary>
        /// The flag is cleared before the height is set so SetBoundsCore does not clamp it, and the
        /// resize overrides then record the restored height.
        /// </summary>
        private void Expand()
        {
            if (_bCollapsed)
            {
                _bCollapsed = false;
                this.Height = _iExpandedHeight;
                this.Invalidate();
                OnAfterExpand(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Walks forward through ctrl's descendants in tab order until GetNextControl returns null,
        /// giving the last control in that order, or ctrl itself when it has no children.
        /// </summary>
        public static Control GetHighestTabIndexControl(Control ctrl)
        {
            Control child = ctrl;
            while (true)
            {
                Control container = ctrl.GetNextControl(child, true);
                if (container == null)
                {
                    return child;
                }
                child = container;
            }
        }

        /// <summary>
        /// Follows Parent links recursively up to the top-level control, usually the form.
        /// </summary>
        public static Control GetRootControl(Control ctrl)
        {
            if (ctrl.Parent != null)
            {
                return GetRootControl(ctrl.Parent);
            }
            return ctrl;
        }

        void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this._ttHeaderTooltip = new System.Windows.Forms.ToolTip(this.components);
            this._TooltipTimer = new System.Windows.Forms.Timer(this.components);
            _pnlHeader = new DoubleBufferedPanel();
            this.SuspendLayout();
            // 
            // _TooltipTimer
            // 
            this._TooltipTimer.Interval = 1; //when MouseHover detected no need to wait
            this._TooltipTimer.Tick += new System.EventHandler(this._ToolTipTimer_Tick);
            // 
            // _pnlHeader
            // 
            _pnlHeader.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
			| AnchorStyles.Right)));
            _pnlHeader.BackColor = Color.Transparent;
            _pnlHeader.Location = new System.Drawing.Point(0, 0);
            _pnlHeader.Margin = new System.Windows.Forms.Padding(0);
            _pnlHeader.Name = "_pnlHeader";
            _pnlHeader.Size = new System.Drawing.Size(249, 30);
            _pnlHeader.TabIndex = 0;
            _pnlHeader.SizeChanged += new System.EventHandler(this._pnlHeader_SizeChanged);
            _pnlHeader.Click += new System.EventHandler(this._pnlHeader_Click);
            _pnlHeader.MouseEnter += new System.EventHandler(this._pnlHeader_MouseEnter);
            _pnlHeader.MouseLeave += new System.EventHandler(this._pnlHeader_MouseLeave);
            _pnlHeader.MouseHover += new System.EventHandler(this._pnlHeader_MouseHover);
            _pnlHeader.MouseMove += new System.Windows.Forms.MouseEventHandler(this._pnlHeader_MouseMove);
            // 
            // ExpandableGroupBox
            // 
            this.BackColor = Color.Transparent;
            this.Controls.Add(_pnlHeader);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Size = new System.Drawing.Size(250, 150);
            this.Enter += new System.EventHandler(LineSeparatorPanel_Enter);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// If focus enters while collapsed, for example by tabbing into a hidden child, it is
        /// pulled back onto the box itself.
        /// </summary>
        void LineSeparatorPanel_Enter(object sender, EventArgs e)
        {
            if (Collapsed)
            {
                this.Focus();
            }
        }

        /// <summary>
        /// Raises the <see cref="AfterCollapse"/> event.
        /// </summary>
        /// <param name="e">A <see cref="EventArgs"/> that contains the event data.</param>
        protected virtual void OnAfterCollapse(EventArgs e)
        {
            if (AfterCollapse != null)
                AfterCollapse(this, e);
        }

        /// <summary>
        /// Raises the <see cref="AfterExpand"/> event.
        /// </summary>
        /// <param name="e">A <see cref="EventArgs"/> that contains the event data.</param>
        protected virtual void OnAfterExpand(EventArgs e)
        {
            if (AfterExpand != null)
                AfterExpand(this, e);
        }

        /// <summary>
        /// Toggles only when collapsible, but always cancels a pending tooltip and hides one
        /// already shown.
        /// </summary>
        void OnFocusRectancleClick()
        {
            if (_bCollapsible)
            {
                Collapsed = !Collapsed;
            }
            _TooltipTimer.Enabled = false; //first
            _ttHeaderTooltip.Hide(_pnlHeader);
        }

        /// <summary>
        /// Repaints the clickable area right away so the hover highlight appears without waiting
        /// for the next paint.
        /// </summary>
        void OnFocusRectancleEnter()
        {
            _bFocusRectancleEntered = true;
            if (Collapsible)
            {
                Cursor = Cursors.Hand;
            }
            Invalidate(_rFocusRectangle);
            Update();
        }

        /// <summary>
        /// Resets the cursor, cancels the tooltip and repaints the whole header to remove the
        /// highlight.
        /// </summary>
        void OnFocusRectangleLeave()
        {
            _bFocusRectancleEntered = false;
            Cursor = Cursors.Arrow;
            _TooltipTimer.Enabled = false; //first
            _ttHeaderTooltip.Hide(_pnlHeader);
            Invalidate(_pnlHeader.ClientRectangle);
            Update();
        }

        void OnHeaderMouseEvent()
        {
            if (MouseInFocusRectangle && !_bFocusRectancleEntered)
            {
                OnFocusRectancleEnter();
            }
            else if (!MouseInFocusRectangle && _bFocusRectancleEntered)
            {
                OnFocusRectangleLeave();
            }
        }

        /// <summary>
        /// Measures the text with typographic flags, counting trailing spaces, and wraps it at the
        /// control's width. The header height is the measured height rounded up; a collapsed box
        /// shrinks to it, and an expanded one grows to at least that height. Empty text clears the
        /// size but leaves the header height unchanged.
        /// </summary>
        private void OnHeaderTextChanged()
        {
            if (!string.IsNullOrEmpty(_stText))
            {
                using (Graphics g = this.CreateGraphics())
                {
                    _HeaderTextSize = g.MeasureString(Text, HeaderFont, Width, new StringFormat(StringFormat.GenericTypographic.FormatFlags | StringFormatFlags.MeasureTrailingSpaces));
                    _pnlHeader.Height = (int)Math.Ceiling(_HeaderTextSize.Height);

                    if (_bCollapsed)
                    {
                        this.Height = _pnlHeader.Height;
                    }
                    else
                    {
                        this.Height = Math.Max(_pnlHeader.Height, this.Height);
                    }
                }
            }
            else _HeaderTextSize = new SizeF();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // The header is drawn over the base paint.
            DrawHeader(e);
        }

        /// <summary>
        /// Keeps the header as wide as the box and remembers the height as the expanded height, but
        /// only while expanded.
        /// </summary>
        protected override void OnResize(EventArgs eventargs)
        {
            base.OnResize(eventargs);
            _pnlHeader.Width = Width;
            if (!Collapsed)
            {
                _iExpandedHeight = this.Height;
            }
            this.Invalidate();
        }

        /// <summary>
        /// Same bookkeeping as OnResize.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            _pnlHeader.Width = this.Width;
            if (!Collapsed)
            {
                _iExpandedHeight = this.Height;
            }
            this.Invalidate();
        }

        /// <summary>
        /// While focused, Left collapses, Right expands and Space toggles, each reporting the key
        /// as not processed. Tab on a collapsed box moves focus to the control after the box's last
        /// descendant in tab order, searching from the root, so hidden children are skipped, and
        /// consumes the key.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            if (Focused)
            {
                if (((keyData == Keys.Left) && !Collapsed) ||
                     ((keyData == Keys.Right) && Collapsed) ||
                     (keyData == Keys.Space))
                {
                    OnFocusRectancleClick();
                    return false;
                }
                else if ((keyData == Keys.Tab) && _bCollapsed)
                {
                    Control focusForControl = ExpandableGroupBox.GetHighestTabIndexControl(this);
                    Control rootControl = ExpandableGroupBox.GetRootControl(focusForControl);
                    rootControl.SelectNextControl(focusForControl, true, true, true, true);
                    return true;
                }
            }
            return base.ProcessDialogKey(keyData);
        }

        /// <summary>
        /// Clearing the field makes HeaderFont fall back to the shared default; it pairs with
        /// ShouldSerializeHeaderFont under the designer's Reset/ShouldSerialize naming rule.
        /// </summary>
        public void ResetHeaderFont()
        {
            HeaderFont = null;
        }

        /// <summary>
        /// When scaling vertically, both stored heights are scaled and truncated, so 150 × 1.25
        /// becomes 187. Children are scaled here instead of by the base class, because
        /// ScaleChildren is false, and the header is left out because its height comes from text
        /// measurement.
        /// </summary>
        protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
        {
            if ((specified & BoundsSpecified.Height) != 0) //if scaled vertically
            {
                _iExpandedHeight = (int)(_iExpandedHeight * factor.Height);
                _iCollapsedHeight = (int)(_iCollapsedHeight * factor.Height);
            }
            base.ScaleControl(factor, specified);

            //scale the children from here instead of OnLayout
            foreach (Control c in Controls)
            {
                if (c != _pnlHeader)
                {
                    c.Scale(factor);
                }
            }
        }

        protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
        {
            // While collapsed, every bounds change keeps the header height, so anchoring, layout
            // or the designer cannot enlarge the box; no clamp applies while the collapsed height
            // is still 0.
            if (Collapsed && _iCollapsedHeight > 0)
            {
                height = _iCollapsedHeight;
            }
            base.SetBoundsCore(x, y, width, height, specified);
        }

        /// <summary>
        /// The font is written to designer code only when one was set explicitly.
        /// </summary>
        public bool ShouldSerializeHeaderFont()
        {
            return _HeaderFont != null;
        }

        /// <summary>
        /// Messages arriving after disposal are dropped. When collapsible, focus messages get
        /// default handling and a repaint so the focus cue appears or disappears, and they skip the
        /// base handler.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (!IsDisposed)
            {
                if (_bCollapsible)
                {
                    if (m.Msg == WM_SETFOCUS)
                    {
                        DefWndProc(ref m);
                        Invalidate();
                        return;
                    }
                    else if (m.Msg == WM_KILLFOCUS)
                    {
                        DefWndProc(ref m);
                        Invalidate();
                        return;
                    }
                }
                base.WndProc(ref m);
            }
        }

        #endregion Methods

        #region Properties

        /// <summary>
        /// Gets or sets whether the panel should be collapsed.
        /// </summary>
        [Category("Appearance"), DefaultValue(false), Description("Collapses the control when set to true")]
        public bool Collapsed
        {
            get { return _bCollapsed; }
            set
            {
                if (value)
                {
                    Collapse();
                }
                else
                {
                    Expand();
                }
                // Forces a synchronous repaint even when the state did not change.
                this.Refresh();
            }
        }


        /// <summary>
        /// Gets or sets whether the panel should be collapsible.
        /// </summary>
        [Category("Appearance")]
        [DefaultValue(false)]
        [Description("Specifies if the panel should be collapsible.")]
        public bool Collapsible
        {
            get { return _bCollapsible; }
            set
            {
                _bCollapsible = value;
                this.SetStyle(ControlStyles.Selectable, _bCollapsible);
                // Only the header area is repainted, since collapsibility affects the icon and the
                // focus cue.
                this.Invalidate(_pnlHeader.DisplayRectangle);
            }
        }

        /// <summary>
        /// Moves the client area below the header so children lay out under it; with Height 150 and
        /// header 30, the area starts 30 pixels lower and is 120 high, and 0 high when collapsed.
        /// </summary>
        public override Rectangle DisplayRectangle
        {
            get
            {
                int iHeight = Height - _pnlHeader.Height;
                Rectangle r = base.DisplayRectangle;
                r.Height = iHeight;
                int y = r.Location.Y + _pnlHeader.Height;
                r.Location = new Point(r.X, y);
                return r;
            }
        }

        [Browsable(false)]
        public int ExpandedHeight
        {
            get { return _iExpandedHeight; }
            // Stores the value without resizing; Expand applies it later.
            set { _iExpandedHeight = value; }
        }

        /// <summary>
        /// The panel header font.
        /// </summary>
        public Font HeaderFont
        {
            get
            {
                // Falls back to the shared default when no font has been set.
                if (_HeaderFont != null)
                {
                    return _HeaderFont;
                }
                else return s_HeaderDefaultFont;
            }
            set
            {
                _HeaderFont = value;
                // A new font changes the text size, so the header is measured again.
                OnHeaderTextChanged();
                this.Refresh();
            }
        }

        /// <summary>
        /// Gets or sets the tooltip text shown on the header text.
        /// </summary>
        [Category("Appearance"), Description("Specifies the tooltip text to be shown on header text.")]
        public string HeaderTooltip
        {
            get { return _stHeaderTooltip; }
            set { _stHeaderTooltip = value; }
        }

        [Category("Appearance"), DefaultValue(5000), Description("Specifies the header tooltip AutoPopDelay.")]
        public int HeaderTooltipAutoPopDelay
        {
            // Forwards to the internal ToolTip, which also drives how long the tooltip stays open
            // in the timer tick.
            get { return _ttHeaderTooltip.AutoPopDelay; }
            set { _ttHeaderTooltip.AutoPopDelay = value; }
        }

        [Category("Appearance"), DefaultValue(500), Description("Specifies the header tooltip delay.")]
        public int HeaderTooltipDelay
        {
            // Also used as the hover-to-tooltip delay in the MouseHover handler.
            get { return _ttHeaderTooltip.InitialDelay; }
            set { _ttHeaderTooltip.InitialDelay = value; }
        }

        private bool MouseInFocusRectangle
        {
            get
            {
                // Converts the screen cursor position into this control's client coordinates,
                // which match the header's because the header sits at (0,0).
                return (_rFocusRectangle.Contains(PointToClient(Control.MousePosition)));
            }
        }

        protected override bool ScaleChildren
        {
            get
            {
                // Turns off base child scaling so ScaleControl can scale children itself and leave
                // the header out.
                return false;
            }
        }

        /// <summary>
        /// Gets or sets the text associated with the control.
        /// </summary>
        [Category("Appearance")]
        [Description("Text to show in panel's header")]
        [Browsable(true)]
        public override string Text
        {
            get { return _stText; }

            set
            {
                // Stored before measuring because OnHeaderTextChanged reads it.
                _stText = value;
                OnHeaderTextChanged();
                this.Refresh();
            }
        }

        #endregion Properties

        #region Fields
        /// <summary>
        /// Shared by every instance that has no HeaderFont of its own.
        /// </summary>
        public static Font s_HeaderDefaultFont = new Font("Tahoma", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
        #endregion Fields
    }
}
