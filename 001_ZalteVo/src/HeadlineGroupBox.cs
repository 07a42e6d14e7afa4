using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;


namespace ZalteVo
{
	/// <summary>
	/// A panel control that renders a headline
	/// </summary>
	[DefaultProperty("Text")]
	[Designer(typeof(HeadlineGroupBoxDesigner))]
	[ToolboxBitmap(typeof(GroupBox))]
	public class HeadlineGroupBox : Panel
	{
		public static Font s_HeaderDefaultFont = new Font("Tahoma", 9f, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
		private readonly int s_DefaultSpace = 4;

		private bool _bCollapsed;
		private bool _bCollapsible;
		private bool _bFocusRectancleEntered;
		private Font _HeaderFont;
		private SizeF _HeaderTextSize;

		/// <summary>
		/// Collapsed height of the headline groupbox
		/// </summary>
		private int _iCollapsedHeight;

		/// <summary>
		/// Expanded / Normal height of the headline groupbox
		/// </summary>
		private int _iExpandedHeight;

		private DoubleBufferedPanel _pnlHeader;

		/// <summary>
		///     Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		private Rectangle _rFocusRectangle;

		/// <summary>
		/// Tooltip text for header
		/// </summary>
		private string _stHeaderTooltip;

		/// <summary>
		/// Headline groupbox's text
		/// </summary>
		private string _stText;

		/// <summary>
		/// Headline groupbox tooltip timer
		/// </summary>
		private Timer _TooltipTimer;

		/// <summary>
		/// Tooltip control for header
		/// </summary>
		private ToolTip _ttHeaderTooltip;
		#region Public Events

		/// <summary>
		/// Occurs when the headline groupbox has been collapsed.
		/// </summary>
		public event EventHandler AfterCollapse;

		/// <summary>
		/// Occurs when the headline groupbox has been expanded.
		/// </summary>
		public event EventHandler AfterExpand;

		#endregion Public Events

		#region Constructors

		public HeadlineGroupBox()
		{
			InitializeComponent();
			// Selectable follows Collapsible so that only a collapsible box can take focus and
			// react to arrow, space and tab keys.
			SetStyle(ControlStyles.Selectable, _bCollapsible);

			// Seed the expanded height from the designer size so that a later Collapse/Expand pair
			// restores it.
			if (!Collapsed)
				_iExpandedHeight = Height;

			_iCollapsedHeight = _pnlHeader.Height;

			// All painting is done in OnPaint with double buffering; the header panel is
			// transparent, so the header is drawn by this control.
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

			// Setting Text measures it and resizes the header panel, which in turn updates the
			// collapsed height.
			Text = Name;
		}

		#endregion Constructors


		#region Event Handling

		private void _pnlHeader_Click(object sender, EventArgs e)
		{
			if (MouseInFocusRectangle)
				OnFocusRectancleClick();
		}

		private void _pnlHeader_MouseEnter(object sender, EventArgs e)
		{
			OnHeaderMouseEvent();
		}

		/// <summary>
		/// The tooltip is driven by a timer rather than by the ToolTip itself, so it waits the
		/// configured initial delay and can be cancelled when the mouse leaves or the header is
		/// clicked.
		/// </summary>
		private void _pnlHeader_MouseHover(object sender, EventArgs e)
		{
			if (!string.IsNullOrWhiteSpace(_stHeaderTooltip) && !_TooltipTimer.Enabled)
			{
				_TooltipTimer.Interval = _ttHeaderTooltip.InitialDelay;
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

		private void _pnlHeader_SizeChanged(object sender, EventArgs e)
		{
			// The collapsed height always tracks the header height, so a font or text change also
			// changes how far the box shrinks.
			_iCollapsedHeight = _pnlHeader.Height;

			if (Collapsed)
				Height = _pnlHeader.Height;
		}

		private void _ToolTipTimer_Tick(object sender, EventArgs e)
		{
			// One-shot: the timer is stopped at once and the tooltip is shown only if the mouse is
			// still over the header.
			_TooltipTimer.Enabled = false;
			if (MouseInFocusRectangle)
			{
				Rectangle r = _rFocusRectangle;
				// An AutoPopDelay of zero or less uses the Show overload without a duration.
				if (_ttHeaderTooltip.AutoPopDelay > 0)
				{
					_ttHeaderTooltip.Show(_stHeaderTooltip,
										  _pnlHeader,
										  _rFocusRectangle.X + _rFocusRectangle.Width,
										  0,
										  _ttHeaderTooltip.AutoPopDelay);
				}
				else
				{
					_ttHeaderTooltip.Show(_stHeaderTooltip,
										  _pnlHeader,
										  _rFocusRectangle.X + _rFocusRectangle.Width,
										  0);
				}
			}
		}

		#endregion Event Handling


		#region Methods

		/// <summary>
		/// Collapses the headline groupbox.
		/// </summary>
		private void Collapse()
		{
			if (!_bCollapsed)
			{
				_bCollapsed = true;
				// Remember the current height before shrinking so that Expand can restore it.
				_iExpandedHeight = Height;
				Height = _iCollapsedHeight;

				// If a child control held focus, move focus to the box itself so focus does not
				// stay on a hidden child.
				if (ContainsFocus)
					Select();


				Invalidate();
				OnAfterCollapse(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Releases the unmanaged resources used by the headline groupbox and optionally
		/// releases the managed resources.
		/// </summary>
		/// <param name="disposing">True to release both managed and unmanaged resources;
		/// false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Draws the expand/collapse triangle and returns the width it takes up, so the caller can
		/// place the text after it.
		/// </summary>
		private int DrawCollapseIcon(Graphics g, int iHeight, int xOffset, int yOffset)
		{
			#region Create points for triangle

			// Downward-pointing triangle around the origin; it is rotated and translated before
			// drawing.
			Point[] p = new Point[] { new Point(0, iHeight), new Point(-iHeight, 0), new Point(iHeight, 0) };

			#endregion Create points for triangle

			#region Apply matrix transformations to rotate / translate triangle

			Matrix m = new Matrix();

			// -90 degrees points the arrow right when collapsed; -45 gives a diagonal arrow when
			// expanded.
			if (_bCollapsed)
				m.RotateAt(-90f, new PointF(0f, 0f), MatrixOrder.Append);
			else
				m.RotateAt(-45f, new PointF(0f, 0f), MatrixOrder.Append);

			// Distance from the origin to the far corner of the rotated triangle, used as a
			// minimum offset so the arrow is not clipped. For iHeight 7 (integer iHeight / 2 = 3)
			// this is sqrt(49 + 9) ≈ 7.6, returned as 8.
			float fOffset = (float)Math.Sqrt(Math.Pow(iHeight, 2f) + Math.Pow(iHeight / 2, 2f));

			m.Translate(Math.Max(xOffset, fOffset), Math.Max(fOffset, yOffset), MatrixOrder.Append);

			m.TransformPoints(p);

			#endregion Apply matrix transformations to rotate / translate triangle

			#region Draw colored triangle if focus rectangle is pointed, or default color otherwise

			if (MouseInFocusRectangle)
			{
				g.DrawPolygon(SystemPens.MenuHighlight, p);
				g.FillPolygon(SystemBrushes.MenuHighlight, p);
			}
			else
			{
				g.DrawPolygon(SystemPens.WindowFrame, p);
				g.FillPolygon(SystemBrushes.WindowFrame, p);
			}

			#endregion Draw colored triangle if focus rectangle is pointed, or default color otherwise

			return (int)Math.Ceiling(fOffset);
		}

		private void DrawHeader(PaintEventArgs e)
		{
			Rectangle r = _pnlHeader.ClientRectangle;

			Graphics g = e.Graphics;

			DrawBackgroud(g, r);

			int iOffset = 10;

			int xOffset = 0;

			// Initialize expand / collapse arrow
			int iArrowHeight = 7;
			// With no header text, center the arrow on its own height (7 / 2 = 3).
			int yOffset = iArrowHeight / 2;

			// Otherwise center it on the text line, below the top margin.
			if (_HeaderTextSize.Height > 0f)
				yOffset = (int)_HeaderTextSize.Height / 2 + s_DefaultSpace;

			#region Draw collapse / expand icon

			g.SmoothingMode = SmoothingMode.AntiAlias;

			if (_bCollapsible)
			{
				xOffset += DrawCollapseIcon(g, iArrowHeight, xOffset, yOffset);
				xOffset += iOffset;
			}

			#endregion Draw collapse / expand icon

			if (!String.IsNullOrEmpty(Text))
			{
				if (MouseInFocusRectangle && Collapsible)
					g.DrawString(Text, HeaderFont, SystemBrushes.MenuHighlight, xOffset, s_DefaultSpace);
				else
					g.DrawString(Text, HeaderFont, SystemBrushes.InactiveCaptionText, xOffset, s_DefaultSpace);

				xOffset += (int)_HeaderTextSize.Width + iOffset;
			}

			// The focus rectangle covers the arrow plus the text and a trailing gap. It is also
			// used to position the tooltip.
			_rFocusRectangle = new Rectangle(0, 0, xOffset, (int)_HeaderTextSize.Height + s_DefaultSpace);

			if (_bCollapsible && Focused && ShowFocusCues)
				ControlPaint.DrawFocusRectangle(g, _rFocusRectangle);
		}

		private void DrawBackgroud(Graphics g, Rectangle clientRectangle)
		{
			// Use the themed push-button background when visual styles are active, and the classic
			// 3D button otherwise.
			if (Application.RenderWithVisualStyles)
			{
				VisualStyleRenderer vsr = new VisualStyleRenderer(VisualStyleElement.Button.PushButton.Normal);
				vsr.DrawBackground(g, Rectangle.Round(clientRectangle));
			}
			else
			{
				ControlPaint.DrawButton(g, clientRectangle, ButtonState.Normal);
			}
		}

		/// <summary>
		/// Expands the headline groupbox.
		/// </summary>
		private void Expand()
		{
			if (_bCollapsed)
			{
				_bCollapsed = false;


				Height = _iExpandedHeight;

				Invalidate();
				OnAfterExpand(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Walks the tab order forward from ctrl and returns the last control reached inside ctrl,
		/// so tabbing can continue after it.
		/// </summary>
		public static Control GetHighestTabIndexControl(Control ctrl)
		{
			Control lastCtrl = ctrl;
			while (true)
			{
				// GetNextControl stays within ctrl's own descendants and returns null after the
				// last one.
				Control nextCtrl = ctrl.GetNextControl(lastCtrl, true);

				// End if no more Controls will be found
				if ((nextCtrl == null))
				{
					return lastCtrl;
				}
				else
				{
					lastCtrl = nextCtrl;
				}
			}
		}

		/// <summary>
		/// Climbs the parent chain to the top-level control, such as the form.
		/// </summary>
		public static Control GetRootControl(Control ctrl)
		{
			if (ctrl.Parent != null)
				return GetRootControl(ctrl.Parent);
			else
				return ctrl;
		}

		/// <summary>
		///     Required method for Designer support - do not modify
		///     the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			_ttHeaderTooltip = new ToolTip(components);
			_TooltipTimer = new Timer(components);
			_pnlHeader = new DoubleBufferedPanel();
			SuspendLayout();

			#region Initialize components

			// _TooltipTimer
			_TooltipTimer.Interval = 1;
			_TooltipTimer.Tick += _ToolTipTimer_Tick;

			// _pnlHeader
			_pnlHeader.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			_pnlHeader.BackColor = Color.Transparent;
			_pnlHeader.Location = new Point(0, 0);
			_pnlHeader.Margin = new Padding(0);
			_pnlHeader.Name = "_pnlHeader";
			_pnlHeader.Size = new Size(249, 40);
			_pnlHeader.TabIndex = 0;
			_pnlHeader.SizeChanged += _pnlHeader_SizeChanged;
			_pnlHeader.Click += _pnlHeader_Click;
			_pnlHeader.MouseEnter += _pnlHeader_MouseEnter;
			_pnlHeader.MouseLeave += _pnlHeader_MouseLeave;
			_pnlHeader.MouseHover += _pnlHeader_MouseHover;
			_pnlHeader.MouseMove += _pnlHeader_MouseMove;

			// HeadlineGroupBox
			BackColor = Color.Transparent;
			Controls.Add(_pnlHeader);
			Font = new Font("Tahoma", 8.25f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			Size = new Size(250, 150);
			Enter += LineSeparatorPanel_Enter;

			#endregion Initialize components

			ResumeLayout(false);
		}

		/// <summary>
		/// When collapsed, focus is kept on the box itself instead of on a child it entered.
		/// </summary>
		private void LineSeparatorPanel_Enter(object sender, EventArgs e)
		{
			if (Collapsed)
				Focus();
		}

		/// <summary>
		/// Raises the <see cref="E:AfterCollapse" /> event.
		/// </summary>
		/// <param name="e">The event data.</param>
		protected virtual void OnAfterCollapse(EventArgs e)
		{
			if (AfterCollapse != null)
			{
				AfterCollapse(this, e);
			}
		}

		/// <summary>
		/// Raises the <see cref="E:AfterExpand" /> event.
		/// </summary>
		/// <param name="e">The event data.</param>
		protected virtual void OnAfterExpand(EventArgs e)
		{
			if (AfterExpand != null)
			{
				AfterExpand(this, e);
			}
		}

		private void OnFocusRectancleClick()
		{
			if (_bCollapsible)
				Collapsed = !Collapsed;

			_TooltipTimer.Enabled = false;
			_ttHeaderTooltip.Hide(_pnlHeader);
		}

		private void OnFocusRectancleEnter()
		{
			_bFocusRectancleEntered = true;

			if (Collapsible)
				Cursor = System.Windows.Forms.Cursors.Hand;

			Invalidate(_rFocusRectangle);
			Update();
		}

		private void OnFocusRectangleLeave()
		{
			_bFocusRectancleEntered = false;

			Cursor = System.Windows.Forms.Cursors.Arrow;
			_TooltipTimer.Enabled = false;

			_ttHeaderTooltip.Hide(_pnlHeader);

			Invalidate(_pnlHeader.ClientRectangle);
			Update();
		}

		/// <summary>
		/// Raises enter/leave only on a change of state, so mouse moves within the header do not
		/// repaint again and again.
		/// </summary>
		private void OnHeaderMouseEvent()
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
		/// Called when header text has been changed.
		/// Triggers recalculation of header height and safes text size.
		/// </summary>
		private void OnHeaderTextChanged()
		{
			// Adjust header height based on header text size
			if (!String.IsNullOrEmpty(_stText))
			{
				_HeaderTextSize = TextRenderer.MeasureText(_stText, HeaderFont);
				// The header height is the text height plus the margin above and below, for
				// example 14 + 4 * 2 = 22.
				_pnlHeader.Height = (int)Math.Ceiling(_HeaderTextSize.Height) + s_DefaultSpace * 2;

				if (_bCollapsed)
					Height = _pnlHeader.Height;
				else
					Height = Math.Max(_pnlHeader.Height, Height);
			}
			else
			{
				_HeaderTextSize = new SizeF();
			}
		}

		/// <summary>
		/// Raises the <see cref="E:System.Windows.Forms.Control.Paint" /> event.
		/// </summary>
		/// <param name="e">A <see cref="T:System.Windows.Forms.PaintEventArgs" /> that contains the event data.</param>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			DrawHeader(e);
		}

		/// <summary>
		/// Raises the <see cref="E:System.Windows.Forms.Control.Resize" /> event.
		/// </summary>
		/// <param name="eventargs">An <see cref="T:System.EventArgs" /> that contains the event data.</param>
		protected override void OnResize(EventArgs eventargs)
		{
			base.OnResize(eventargs);

			// The header always spans the full width; Resize and SizeChanged both keep it in sync.
			_pnlHeader.Width = Width;

			if (!Collapsed)
				_iExpandedHeight = Height;

			Invalidate();
		}

		/// <summary>
		/// Raises the <see cref="E:System.Windows.Forms.Control.SizeChanged" /> event.
		/// </summary>
		/// <param name="e">An <see cref="T:System.EventArgs" /> that contains the event data.</param>
		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);

			_pnlHeader.Width = Width;

			if (!Collapsed)
				_iExpandedHeight = Height;

			Invalidate();
		}

		/// <summary>
		/// Processes a dialog key. This method is called during message pre-processing to handle dialog characters, such as TAB, RETURN, ESCAPE, and arrow keys. This method is called only if the <see cref="M:System.Windows.Forms.Control.IsInputKey(System.Windows.Forms.Keys)" /> method indicates that the control is not processing the key.
		/// </summary>
		/// <param name="keyData">One of the <see cref="T:System.Windows.Forms.Keys"/> values that represents the key to process.</param>
		/// <returns>
		/// true if the key was processed by the control; otherwise, false.
		/// </returns>
		/// <exception cref="T:System.Security.Permissions.SecurityPermission">
		///   <see cref="F:System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode"/> for immediate caller. Associated enumeration: <see cref="F:System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode"/>
		/// </exception>
		protected override bool ProcessDialogKey(Keys keyData)
		{
			if (Focused)
			{
				if ((keyData == Keys.Left && !Collapsed) ||
				(keyData == Keys.Right && Collapsed) ||
					keyData == Keys.Space)
				{
					OnFocusRectancleClick();
					// The key is handled here but false is returned, so base processing does not
					// run.
					return false;
				}

				// When collapsed, tab skips the hidden child controls
				if (keyData == Keys.Tab && _bCollapsed)
				{
					Control c = GetHighestTabIndexControl(this);
					Control root = GetRootControl(c);

					// Selects the control after this box's last descendant in the root's tab
					// order, so hidden children are skipped.
					root.SelectNextControl(c, true, true, true, true);
					return true;
				}
			}

			return base.ProcessDialogKey(keyData);
		}

		public void ResetHeaderFont()
		{
			// Null makes HeaderFont fall back to the shared default font; this works with
			// ShouldSerializeHeaderFont for the designer's reset.
			HeaderFont = null;
		}

		/// <summary>
		/// This method sets the Bounds of the control to the specified "factor" and "specified" values.
		/// </summary>
		/// <param name="factor">Ratio used to calculate the new control bounds.</param>
		/// <param name="specified">The value to use to determine how much a control is scaled</param>
		protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
		{
			// Stored heights are scaled too, so collapsing and expanding after a DPI or font scale
			// give scaled sizes.
			if ((specified & BoundsSpecified.Height) != 0)
			{
				_iExpandedHeight = (int)(_iExpandedHeight * factor.Height);
				_iCollapsedHeight = (int)(_iCollapsedHeight * factor.Height);
			}

			base.ScaleControl(factor, specified);

			// Children are scaled here by hand because ScaleChildren returns false; the header is
			// skipped because its height comes from the measured text.
			foreach (Control c in Controls)
			{
				if (c != _pnlHeader)
					c.Scale(factor);
			}
		}

		/// <summary>
		/// This member overrides Control.SetBoundsCore.
		/// </summary>
		/// <param name="x">The new Left property value of the control</param>
		/// <param name="y">The new Top property value of the control</param>
		/// <param name="width">The new Width property value of the control</param>
		/// <param name="height">The new Height property value of the control</param>
		/// <param name="specified">A value representing the bounds of the control.</param>
		protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
		{
			// If control should be collapsed, adjust to collapsed height
			if (_bCollapsed && _iCollapsedHeight > 0)
			{
				height = _iCollapsedHeight;
			}

			base.SetBoundsCore(x, y, width, height, specified);
		}

		public bool ShouldSerializeHeaderFont()
		{
			return (_HeaderFont != null);
		}

		/// <summary>
		/// WndProc
		/// </summary>
		/// <param name="m"></param>
		protected override void WndProc(ref Message m)
		{
			// IsDisposed is set at the beginning of Dispose
			if (IsDisposed)
			{
				return;
			}

			if (_bCollapsible)
			{
				// When collapsible, these messages are given default handling and the box is
				// repainted so the focus cue is redrawn.
				if (m.Msg == 7)
				{
					DefWndProc(ref m);
					Invalidate();
					return;
				}
				else if (m.Msg == 8)
				{
					DefWndProc(ref m);
					Invalidate();
					return;
				}
			}

			base.WndProc(ref m);
		}

		#endregion Methods


		#region Properties

		/// <summary>
		///   Gets or sets a value indicating whether this instance is collapsed.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is collapsed; otherwise, <c>false</c>.
		/// </value>
		[Category("Appearance"),
		Description("Collapses the control when set to true"),
		DefaultValue(false)]
		public bool Collapsed
		{
			get { return _bCollapsed; }

			set
			{
				// No change if value is unchanged
				if (_bCollapsed == value)
					return;

				// Collapse and Expand each raise their event; Refresh then repaints at once.
				if (value == true)
					Collapse();
				else
					Expand();

				Refresh();
			}
		}

		/// <summary>
		///   Gets or sets a value indicating whether this instance is collapsible.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is collapsible; otherwise, <c>false</c>.
		/// </value>
		[Category("Appearance"),
		Description("Specifies if the panel should be collapsible."),
		DefaultValue(false)]
		public bool Collapsible
		{
			get { return _bCollapsible; }

			set
			{
				_bCollapsible = value;
				SetStyle(ControlStyles.Selectable, _bCollapsible);
				Invalidate(_pnlHeader.DisplayRectangle);
			}
		}

		/// <summary>
		/// Gets a System.Drawing.Rectangle that represents the display area of the headline groupbox.
		/// </summary>
		/// <value></value>
		public override Rectangle DisplayRectangle
		{
			get
			{
				// The client area for children starts below the header and is reduced by its
				// height.
				int iHeight = Height - _pnlHeader.Height;

				// mutable base rect
				Rectangle r = base.DisplayRectangle;

				// adjust height to control height - header height
				r.Height = iHeight;

				// adjust Y position with header height
				int iY = r.Location.Y + _pnlHeader.Height;

				r.Location = new Point(r.X, iY);

				return r;
			}
		}

		/// <summary>
		/// Gets or sets the height of the expanded / normal headline groupbox.
		/// </summary>
		/// <value>The height.</value>
		[Browsable(false)]
		public int ExpandedHeight
		{
			get { return _iExpandedHeight; }
			set { _iExpandedHeight = value; }
		}


		/// <summary>
		/// Returns the shared static default font when none is set; changing it re-measures the
		/// header.
		/// </summary>
		public Font HeaderFont
		{
			get
			{
				if (_HeaderFont != null)
				{
					return _HeaderFont;
				}

				return s_HeaderDefaultFont;
			}

			set
			{
				_HeaderFont = value;
				OnHeaderTextChanged();
				Refresh();
			}
		}

		/// <summary>
		/// Tooltip text for header.
		/// </summary>
		[Category("Appearance"),
		Description("Specifies the tooltip text to be shown on header text.")]
		public string HeaderTooltip
		{
			get { return _stHeaderTooltip; }
			set { _stHeaderTooltip = value; }
		}

		/// <summary>
		/// AutoPopDelay for header tooltip.
		/// </summary>
		[Category("Appearance"),
		DefaultValue(5000),
		Description("Specifies the header tooltip AutoPopDelay.")]
		public int HeaderTooltipAutoPopDelay
		{
			get { return _ttHeaderTooltip.AutoPopDelay; }
			set { _ttHeaderTooltip.AutoPopDelay = value; }
		}

		/// <summary>
		/// Show tooltip after x-milliseconds delay.
		/// </summary>
		[Category("Appearance"),
		DefaultValue(500),
		Description("Specifies the header tooltip delay.")]
		public int HeaderTooltipDelay
		{
			get { return _ttHeaderTooltip.InitialDelay; }
			set { _ttHeaderTooltip.InitialDelay = value; }
		}

		/// <summary>
		/// Checks if mouse pointer is in the header area.
		/// </summary>
		private bool MouseInFocusRectangle
		{
			get
			{
				Rectangle r = _rFocusRectangle;
				// Hit-tests the whole header panel, not just _rFocusRectangle, against the mouse
				// position in this control's coordinates.
				return _pnlHeader.ClientRectangle.Contains(this.PointToClient(Control.MousePosition));
			}
		}

		/// <summary>
		/// False stops the base class from scaling children; ScaleControl scales them itself.
		/// </summary>
		protected override bool ScaleChildren
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Gets or sets the text.
		/// </summary>
		/// <value>The text.</value>
		[Category("Appearance"),
		Description("Text to show in panel's header"),
		Browsable(true)]
		public override string Text
		{
			get { return _stText; }

			set
			{
				// Header text is kept in its own field, apart from Control.Text, and each change
				// re-measures the header.
				_stText = value;
				OnHeaderTextChanged();
				Refresh();
			}
		}

		#endregion Properties
	}
}
