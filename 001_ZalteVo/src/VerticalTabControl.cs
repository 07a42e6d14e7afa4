/*
 * Owner-drawn TabControl that lays out its tabs as a fixed-size column on the left and paints
 * every part itself. That covers the outer frame, a white slanted panel below the last tab and the
 * page area. Each tab also gets a background, a colored marker strip, a separator line, an
 * optional image and an optional error icon before its text. Painting runs from OnPaint through
 * DrawControl, and mouse events track the hovered tab in _hotTrackTab so that only the old and new
 * tab rectangles are invalidated. Adding or removing pages recomputes the minimum size and the
 * panel coordinates, and hooks each VerticalTabPage's RefreshTabPage event, which redraws the
 * error icon directly to make it blink. Colors come from a page's appearance object when it
 * supplies one, and from the control's own settings otherwise.
 */
using _3S.CoDeSys.Utilities;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ZalteVo
{
    public class VerticalTabControl : TabControl
    {
        #region Private_Fields

        /// <summary>
        /// Read by the AutoLocation and AutoMargin properties, which the constructor consults
        /// before setting Location and Margin.
        /// </summary>
        private bool _bAutoLocation = true;

        private bool _bAutoMargin = true;

        private bool _bShowIcons;
        /// <summary>
        /// The default ErrorProvider icon as a bitmap, drawn at the right end of tabs whose
        /// behavior reports error text. It is released in Dispose.
        /// </summary>
        private Bitmap _errorProviderBitmap;
        /// <summary>
        /// Index of the tab under the mouse, or -1 when there is none. Both the hovered tab and the
        /// selected tab get the page color and a full-strength marker.
        /// </summary>
        private int _hotTrackTab = -1;
        private int _iconMargin = 10;
        private Color _markerColor = SystemColors.Highlight;
        /// <summary>
        /// Width of the marker strip at the left of each tab. ShowIcons switches it between 3 and
        /// 36, which also moves where the tab text starts.
        /// </summary>
        private int _markerWidth = 3;
        private int _minWidth = 500;
        /// <summary>
        /// Holds SeparatorColor. The property reads and writes this brush's Color directly, so the
        /// brush is the only place the value is stored.
        /// </summary>
        private SolidBrush _separatorBrush = new SolidBrush(Color.White);
        private Color _tabPageBackColor = Color.White;

        /// <summary>
        /// Heigth of the tab area of a vertical tab page.
        /// </summary>
        private int _tabPageHeight = 35;

        /// <summary>
        /// Width of the tab area of a vertical tab page.
        /// </summary>
        private int _tabPageWidth = 200;

        private int _textMargin = 5;
        /// <summary>
        /// Vertical distances below _triangleStartY at which the panel's slanted top edge meets the
        /// left border (10) and the tab column's right edge (40).
        /// </summary>
        private int _triangleHeight = 40;
        /// <summary>
        /// Right edge and bottom of the tab column: the largest X + Width and Y + Height over all
        /// tab rectangles. UpdateFrameCoordinates fills them in, and DrawFrame uses them for the
        /// slanted panel.
        /// </summary>
        private int _triangleMaxX;
        private int _triangleOffset = 10;
        private int _triangleStartY;
        private System.ComponentModel.IContainer components;

        #endregion Private_Fields

        #region Public_Constructors

        public VerticalTabControl()
        {
            // Runs first because it makes the tabs owner-drawn, fixed-size and left-aligned, and
            // both ItemSize below and all the drawing code depend on that.
            InitializeComponent();

            // the dock style needed to be none to control the size of the control.
            this.Dock = DockStyle.None;

            // ItemSize must be set
            // If ItemSize is set vertically TabPages StripAlignment needs to be changed
            // Make sure width > height if drawing a TabPage as a tab
            ItemSize = new Size(_tabPageHeight, _tabPageWidth);

            // set the anchor style to Top to span the control.
            this.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right));

            // Sets a margin of 5 on every side. Its Top value is also added to the minimum height
            // in SetMinimumSize.
            if (AutoMargin)
            {
                Margin = new Padding(5);
            }

            if (AutoLocation)
            {
                Location = new Point(5, 5);
            }

            // UserPaint hands all painting to OnPaint and DrawControl. AllPaintingInWmPaint and
            // DoubleBuffer draw off-screen in a single pass, and ResizeRedraw repaints the whole
            // control on every resize.
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);

            // With no pages yet, this gives a minimum size of 500 by Margin.Top, which is 500 x 5
            // with the automatic margin.
            SetMinimumSize();

            // The ErrorProvider is used only to get its standard icon, converted once here into
            // the bitmap that DrawErrorProvider paints.
            var _errorProvider = new ErrorProvider();
            _errorProviderBitmap = _errorProvider.Icon.ToBitmap();
        }

        #endregion Public_Constructors

        #region Protected_Methods

        protected override void Dispose(bool disposing)
        {
            // The separator brush and the error bitmap are released together with the designer
            // container when disposing from managed code.
            if (disposing && (components != null))
            {
                components.Dispose();

                _separatorBrush.Dispose();
                _errorProviderBitmap.Dispose();
            }
            base.Dispose(disposing);
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);

            // The minimum size and the slanted panel depend on how many tabs there are and where
            // they sit, so both are recomputed for every added control.
            SetMinimumSize();
            UpdateFrameCoordinates();

            if (e.Control is VerticalTabPage)
            {
                // RefreshTabPage is hooked only if the page already has a behavior when it is
                // added. A behavior assigned later is not connected to this control's redraw.
                if ((e.Control as VerticalTabPage).VerticalTabPageBehavior != null)
                {
                    (e.Control as VerticalTabPage).RefreshTabPage += new BehaviorEventHandler(RefreshTabPage);
                }

                // backcolor is the default.
                e.Control.BackColor = _tabPageBackColor;

                // An appearance object supplies the tooltip. Its background color, when not
                // Color.Empty, replaces the default page color assigned just above.
                if ((e.Control as VerticalTabPage).VerticalTabPageAppearance != null)
                {
                    (e.Control as VerticalTabPage).ToolTipText = ((e.Control as VerticalTabPage).VerticalTabPageAppearance as IVerticalTabPageAppearance).ToolTipText;
                    if ((!(e.Control as VerticalTabPage).VerticalTabPageAppearance.BackgroundColor.IsEmpty))
                    {
                        e.Control.BackColor = (e.Control as VerticalTabPage).VerticalTabPageAppearance.BackgroundColor;
                    }
                }
            }
            else if ((e.Control as TabPage) != null)
            {
                // Plain TabPages get only the control's default page color.
                e.Control.BackColor = _tabPageBackColor;
            }
        }

        protected override void OnControlRemoved(ControlEventArgs e)
        {
            base.OnControlRemoved(e);

            // Recomputed after removal as well. UpdateFrameCoordinates can only raise the stored
            // panel coordinates, never lower them.
            SetMinimumSize();
            UpdateFrameCoordinates();

            // Detaches the handler added in OnControlAdded, so a removed page no longer triggers
            // drawing on this control.
            if ((e.Control is VerticalTabPage) && (e.Control as VerticalTabPage).VerticalTabPageBehavior != null)
            {
                (e.Control as VerticalTabPage).RefreshTabPage -= new BehaviorEventHandler(RefreshTabPage);
            }
        }

        /// <summary>
        /// All three mouse handlers funnel into UpdateHotTrack, which reads Cursor.Position itself
        /// and ignores the event arguments. On MouseLeave the cursor is normally outside every tab,
        /// which clears the hover state.
        /// </summary>
        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);

            UpdateHotTrack();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);

            UpdateHotTrack();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            UpdateHotTrack();
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);

            // Base painting runs first, and the custom drawing is laid over it.
            DrawControl(pe.Graphics);
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);

            // Refresh repaints the whole control at once. This drops the selected look from the
            // previous tab and recolors the page area for the new page.
            Refresh();
        }

        #endregion Protected_Methods

        #region Internal_Methods

        internal void DrawControl(Graphics g)
        {
            // Nothing is drawn while the control is hidden or has no pages. The order matters:
            // frame and slanted panel first, then the page area, then the tabs on top.
            if (Visible && TabPages.Count > 0)
            {
                DrawFrame(g);
                DrawTabArea(g);

                int i = 0;
                foreach (TabPage tabPage in TabPages)
                {
                    DrawTab(g, tabPage, i);
                    ++i;
                }
            }
        }

        internal void DrawFrame(Graphics g)
        {
            Rectangle rectFrame = this.ClientRectangle;
            // Shrinks the client rectangle so the whole border stays visible, because
            // DrawRectangle draws the right and bottom edges one pixel beyond the given width and
            // height.
            rectFrame.X++;
            rectFrame.Width -= 2;
            rectFrame.Height--;

            Pen borderPen = new Pen(SystemColors.ControlDark);
            g.DrawRectangle(borderPen, rectFrame);

            // With icons shown, a strip in MarkerColor runs down the left edge starting just below
            // the last tab, continuing the marker column into the panel.
            if (_bShowIcons)
            {
                //Draw the marker, a long rectangle on the left side of the tab control to highlight a selected tab
                Rectangle rectMarkerFrame = new Rectangle(2, _triangleStartY + 1, _markerWidth, _triangleStartY + rectFrame.Height - 1);
                SolidBrush markerBrush = new SolidBrush(_markerColor);
                g.FillRectangle(markerBrush, rectMarkerFrame);
                markerBrush.Dispose();
            }

            // Draw the triangle from where the workspace starts.
            var _prevSmoothing = g.SmoothingMode;
            // High-quality smoothing is used for the slanted line. The previous mode is restored
            // afterwards so later drawing is unaffected.
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            // Four-sided panel below the tab column. Its left side runs from _triangleStartY + 10
            // down to the bottom, and its bottom runs out to _triangleMaxX - 2. Its slanted top
            // joins the column edge at _triangleStartY + 40. Example: if the tabs end at Y 105,
            // the top runs from (-1, 115) to (_triangleMaxX - 2, 145).
            Point[] pts = new Point[]
            {
                new Point(-1, _triangleStartY + _triangleOffset),
                new Point(-1, _triangleStartY + rectFrame.Height),
                new Point(_triangleMaxX - 2, _triangleStartY + rectFrame.Height),
                new Point(_triangleMaxX - 2, _triangleStartY + _triangleHeight)
            };

            g.FillPolygon(Brushes.White, pts);
            // Only the slanted top and the right side get border lines. The left and bottom sides
            // lie on the frame drawn above.
            g.DrawLine(borderPen, new Point(1, _triangleStartY + _triangleOffset), new Point(_triangleMaxX - 2, _triangleStartY + _triangleHeight));
            g.DrawLine(borderPen, new Point(_triangleMaxX - 2, _triangleStartY + rectFrame.Height), new Point(_triangleMaxX - 2, _triangleStartY + _triangleHeight));
            g.SmoothingMode = _prevSmoothing;

            borderPen.Dispose();
        }

        internal void DrawTab(Graphics g, TabPage tabPage, int nIndex)
        {
            // recTabStrip is the whole tab, recMarker is its left strip _markerWidth pixels wide,
            // and recSeparator becomes the text area.
            Rectangle recTabStrip = GetTabRect(nIndex);

            // Draw the marker for the tab
            Rectangle recMarker = new Rectangle(recTabStrip.X, recTabStrip.Y, _markerWidth, recTabStrip.Height);

            //Draw a rectangle where the text is displayed
            Rectangle recSeparator = GetTabRect(nIndex);
            // Inflate shrinks both sides by the marker width plus the text margin. A 200-pixel tab
            // keeps 200 - 2 * (3 + 5) = 184 pixels for text, or 200 - 2 * (36 + 5) = 118 with
            // icons.
            recSeparator.Inflate(-(_markerWidth + _textMargin), 0);

            Brush tabTextBrush = new SolidBrush(tabPage.ForeColor);
            Color tabBackColor = GetTabPageColor(tabPage, nIndex);
            SolidBrush tabBackground = new SolidBrush(tabBackColor);
            SolidBrush tabMarkerBackground = new SolidBrush(GetMarkerColor(tabPage, nIndex));
            var tabBorderPen = new Pen(SystemColors.ControlDark);

            // Selected
            if (SelectedIndex == nIndex)
            {
                // The selected tab fills its full rectangle in the page color, with a
                // full-strength marker and border lines along its top and bottom.
                g.FillRectangle(tabBackground, recTabStrip);
                g.FillRectangle(tabMarkerBackground, recMarker);

                // draws a rect around selected tabstrip
                g.DrawLine(tabBorderPen, new Point(recTabStrip.Left, recTabStrip.Top), new Point(recTabStrip.Right, recTabStrip.Top));
                g.DrawLine(tabBorderPen, new Point(recTabStrip.Left, recTabStrip.Bottom), new Point(recTabStrip.Right, recTabStrip.Bottom));
                // The right edge is redrawn in the tab's own background color, which covers the
                // frame line there so the tab opens into the page area.
                tabBorderPen.Color = tabBackColor;
                g.DrawLine(tabBorderPen, new Point(recTabStrip.Right, recTabStrip.Top + 1), new Point(recTabStrip.Right, recTabStrip.Bottom - 1));
            }
            else if (_hotTrackTab == nIndex)
            {
                // hover over tab
                recTabStrip.Inflate(0, -1);
                // A hovered tab shrinks its rectangle and marker by one pixel at top and bottom,
                // so the border lines drawn next sit inside the tab.
                recMarker.Inflate(0, -1);

                g.FillRectangle(tabBackground, recTabStrip);
                g.FillRectangle(tabMarkerBackground, recMarker);

                // draws a rect around tabstrip
                g.DrawLine(tabBorderPen, new Point(recTabStrip.Left, recTabStrip.Top), new Point(recTabStrip.Right, recTabStrip.Top));
                g.DrawLine(tabBorderPen, new Point(recTabStrip.Left, recTabStrip.Bottom), new Point(recTabStrip.Right, recTabStrip.Bottom));

                DrawSeparator(g, tabPage, nIndex);
            }
            else
            {
                // default
                if (nIndex > 0)
                {
                    // Unselected tabs after the first move down one pixel and lose one pixel of
                    // height, leaving a one-pixel row between neighbouring tabs. Without icons the
                    // marker loses a pixel of height as well.
                    recTabStrip.Height--;
                    recTabStrip.Y++;
                    recMarker.Y++;
                    if (!_bShowIcons)
                    {
                        recMarker.Height--;
                    }
                }

                // Plain tabs are drawn in SystemColors.Control with a lightened marker, colors
                // that GetTabPageColor and GetMarkerColor choose from the tab's index.
                g.FillRectangle(tabBackground, recTabStrip);
                g.FillRectangle(tabMarkerBackground, recMarker);
                DrawSeparator(g, tabPage, nIndex);
            }

            if (_bShowIcons)
            {
                // Drawn after the background so the image appears on top of it.
                DrawIcon(g, tabPage, nIndex);
            }

            // A VerticalTabPage whose behavior has non-empty error text gets the error icon. The
            // text area gives up 24 pixels on the right to keep clear of it, so 184 becomes 160
            // without icons.
            if ((tabPage is VerticalTabPage) && ((tabPage as VerticalTabPage).VerticalTabPageBehavior != null) && (!(tabPage as VerticalTabPage).VerticalTabPageBehavior.ErrorText.Equals(string.Empty)))
            {
                DrawErrorProvider(g, tabPage, nIndex);
                recSeparator.Width -= 24;
            }

            // Text is left-aligned and vertically centered within recSeparator.
            StringFormat tabTextStringFormat = new StringFormat()
            {
                Alignment = StringAlignment.Near,
                LineAlignment = StringAlignment.Center
            };

            // DrawString
            g.DrawString(tabPage.Text, tabPage.Font, tabTextBrush, recSeparator, new StringFormat(tabTextStringFormat));

            // The brushes, pen and format created above are disposed here, because DrawTab runs
            // once per tab on every paint.
            tabTextBrush.Dispose();
            tabBackground.Dispose();
            tabMarkerBackground.Dispose();
            tabBorderPen.Dispose();
            tabTextStringFormat.Dispose();
        }

        internal void DrawTabArea(Graphics g)
        {
            //The DisplayRectangle property gets the portion where the tab pages are drawn
            Rectangle tabArea = this.DisplayRectangle;
            // DisplayRectangle excludes the page border, so it is grown by the 3D border size on
            // every side to cover it. It is then cut by one pixel so DrawRectangle's far edges
            // stay inside.
            int nBorder3DSize = SystemInformation.Border3DSize.Width;
            tabArea.Inflate(nBorder3DSize, nBorder3DSize);
            tabArea.Width--;
            tabArea.Height--;

            Color backColor = _tabPageBackColor;
            // The page area uses the selected VerticalTabPage's appearance background when one is
            // set, and TabPageBackColor otherwise.
            if ((SelectedTab is VerticalTabPage) && ((SelectedTab as VerticalTabPage).VerticalTabPageAppearance != null) && (!(SelectedTab as VerticalTabPage).VerticalTabPageAppearance.BackgroundColor.IsEmpty))
            {
                backColor = (SelectedTab as VerticalTabPage).VerticalTabPageAppearance.BackgroundColor;
            }

            SolidBrush brush = new SolidBrush(backColor);
            g.FillRectangle(brush, tabArea);
            Pen borderPen = new Pen(SystemColors.ControlDark);
            g.DrawRectangle(borderPen, tabArea);

            brush.Dispose();
            borderPen.Dispose();
        }

        #endregion Internal_Methods

        #region Private_Methods

        /// <summary>
        /// if the tabpage has no individual marker color, the default color is returned
        /// </summary>
        /// <param name="tabPage"></param>
        /// <param name="nIndex"></param>
        /// <returns></returns>
        private Color GetMarkerColor(TabPage tabPage, int nIndex)
        {
            // Starts from the control's MarkerColor and switches to the page's own marker color
            // when its appearance sets one.
            Color result = _markerColor;

            if ((tabPage is VerticalTabPage) && ((tabPage as VerticalTabPage).VerticalTabPageAppearance != null) && (!(tabPage as VerticalTabPage).VerticalTabPageAppearance.MarkerColor.IsEmpty))
            {
                result = (tabPage as VerticalTabPage).VerticalTabPageAppearance.MarkerColor;
            }

            // Tabs that are neither selected nor hovered get a much lighter variant from
            // ControlPaint.LightLight, so the strong marker picks out the active tab.
            if ((nIndex != SelectedIndex) && (nIndex != _hotTrackTab))
            {
                result = ControlPaint.LightLight(result);
            }

            return result;
        }

        /// <summary>
        /// Linear search by reference. If the page is not found, the result equals TabPages.Count.
        /// </summary>
        private int GetTabIndex(TabPage tabPage)
        {
            int nIndex = 0;

            foreach (TabPage tp in TabPages)
            {
                if (tabPage == tp)
                {
                    return nIndex;
                }
                ++nIndex;
            }

            return nIndex;
        }

        private Color GetTabPageColor(TabPage tabPage, int nIndex)
        {
            Color result = _tabPageBackColor;

            //hover over tab or selected tab
            if ((nIndex == SelectedIndex) || (nIndex == _hotTrackTab))
            {
                //if tab has no individual backcolor, the default value is returned
                if ((tabPage is VerticalTabPage) && ((tabPage as VerticalTabPage).VerticalTabPageAppearance != null) && (!(tabPage as VerticalTabPage).VerticalTabPageAppearance.BackgroundColor.IsEmpty))
                {
                    result = (tabPage as VerticalTabPage).VerticalTabPageAppearance.BackgroundColor;
                }
                return result;
            }
            else
            {
                return SystemColors.Control;
            }
        }

        private int GetTabUnderCursor()
        {
            // Cursor.Position is in screen coordinates, so it is converted to client coordinates
            // before each tab rectangle is tested. A result of -1 means no tab is under the
            // cursor.
            Point cursorPosition = PointToClient(Cursor.Position);
            for (int nIndex = 0; nIndex < TabPages.Count; ++nIndex)
            {
                if (GetTabRect(nIndex).Contains(cursorPosition))
                {
                    return nIndex;
                }
            }

            return -1;
        }

        /// <summary>
        /// OwnerDrawFixed with a Fixed size mode gives every tab the size set in ItemSize and
        /// leaves drawing to this control. Left alignment stacks the tabs in a column, and
        /// ShowToolTips lets the ToolTipText set on pages appear.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            components = new System.ComponentModel.Container();
            this.Name = "VerticalTabPage";
            this.Size = new System.Drawing.Size(372, 322);
            this.ResumeLayout(false);

            DrawMode = TabDrawMode.OwnerDrawFixed;
            HotTrack = true;
            Multiline = true;
            SelectedIndex = 0;
            SizeMode = TabSizeMode.Fixed;
            Alignment = TabAlignment.Left;
            ShowToolTips = true;
        }

        /// <summary>
        /// calculates the bounds of this seperator line which is to be drawn.
        /// </summary>
        /// <param name="g"></param>
        /// <param name="tabPage"></param>
        /// <param name="nIndex"></param>
        private void DrawSeparator(Graphics g, TabPage tabPage, int nIndex)
        {
            // Draws a line along the bottom of the tab in SeparatorColor, ending at Width - 25,
            // which is X 175 for a 200-wide tab. Without icons the line starts 25 pixels right of
            // the tab's left edge.
            Rectangle recSeparator = GetTabRect(nIndex);
            Pen sepPen = new Pen(_separatorBrush);
            Point startPoint = new Point(recSeparator.X, recSeparator.Bottom);
            Point endPoint = new Point(recSeparator.Width - 25, recSeparator.Bottom);

            if (!_bShowIcons)
            {
                startPoint.X += 25;
            }

            g.DrawLine(sepPen, startPoint, endPoint);

            sepPen.Dispose();
        }

        private void DrawIcon(Graphics g, TabPage tabPage, int nIndex)
        {
            // Drawn only when the page's ImageIndex is 0 or more, the control has an ImageList,
            // and that image exists.
            if (tabPage.ImageIndex >= 0 && this.ImageList != null && this.ImageList.Images[tabPage.ImageIndex] != null)
            {
                var imageToDraw = this.ImageList.Images[tabPage.ImageIndex];
                var stripeRect = GetTabRect(nIndex);
                // The image sits _iconMargin (10) pixels in from the tab's left and is centered
                // vertically. In a 35-pixel tab a 16-pixel image lands at Y + 1 + (35 - 16) / 2 =
                // Y + 10.
                var imageRect = new Rectangle(stripeRect.X + _iconMargin, stripeRect.Y + 1, imageToDraw.Width, imageToDraw.Height);
                var imageX = _iconMargin;
                var imageWidth = imageToDraw.Width;
                imageRect.Y += (stripeRect.Height - imageToDraw.Height) / 2;
                g.DrawImage(imageToDraw, imageRect);
                imageToDraw.Dispose();
            }
        }

        private void DrawErrorProvider(Graphics g, TabPage tabPage, int nIndex)
        {
            var tabPageExt = tabPage as VerticalTabPage;
            if (tabPageExt?.VerticalTabPageBehavior != null)
            {
                var stripeRect = GetTabRect(nIndex);
                // The icon is right-aligned to the configured 200-pixel tab width with 8 pixels
                // spare. A 16-pixel bitmap therefore starts at X + 200 - 16 - 8 = X + 176,
                // centered vertically like the page image.
                var imageRect = new Rectangle(stripeRect.X + _tabPageWidth - _errorProviderBitmap.Width - 8, stripeRect.Y + 1, _errorProviderBitmap.Width, _errorProviderBitmap.Height);
                var imageX = _iconMargin;
                var imageWidth = _errorProviderBitmap.Width;
                imageRect.Y += (stripeRect.Height - _errorProviderBitmap.Height) / 2;

                // BlinkErrorProvider flips on each of the page's timer ticks. When it is false the
                // icon area is painted over in the tab background, so successive calls make the
                // icon blink.
                if (tabPageExt.BlinkErrorProvider)
                {
                    //Draws the default ErrorProvider Bitmap
                    g.DrawImage(_errorProviderBitmap, imageRect);
                }
                else
                {
                    using (var brush = new SolidBrush(GetTabPageColor(tabPage, nIndex)))
                    {
                        g.FillRectangle(brush, imageRect);
                    }
                }
            }
        }

        private void RefreshTabPage(object sender, BehaviorEventArgs e)
        {
            // Raised by a VerticalTabPage when its error state changes and on each tick of its
            // blink timer.
            VerticalTabPage tabPage = sender as VerticalTabPage;
            if (tabPage != null && tabPage.VerticalTabPageBehavior != null)
            {
                // Any exception while drawing or updating the tooltip is caught and discarded, so
                // it does not propagate back into the page that raised the event.
                try
                {
                    int index = GetTabIndex(tabPage);
                    // Draws straight onto a new Graphics instead of invalidating, so only the
                    // error icon area changes between blink steps.
                    Graphics g = this.CreateGraphics();
                    DrawErrorProvider(g, tabPage, index);

                    // Tooltip priority is error text first, then the appearance tooltip, then the
                    // tab text.
                    if (!tabPage.VerticalTabPageBehavior.ErrorText.Equals(string.Empty))
                    {
                        tabPage.ToolTipText = tabPage.VerticalTabPageBehavior.ErrorText;
                    }
                    else if (tabPage.VerticalTabPageAppearance != null)
                    {
                        tabPage.ToolTipText = tabPage.VerticalTabPageAppearance.ToolTipText;
                    }
                    else
                    {
                        tabPage.ToolTipText = tabPage.Text;
                    }

                    g.Dispose();
                }
                catch
                { }
            }
        }

        private void SetMinimumSize()
        {
            // Height fits all tabs stacked at 35 pixels each plus the top margin, so 4 pages give
            // 4 * 35 + 5 = 145. The width is fixed at 500.
            int height = TabPages.Count * _tabPageHeight + this.Margin.Top;

            this.MinimumSize = new Size(_minWidth, height);
        }

        private void UpdateFrameCoordinates()
        {
            // Keeps the largest bottom and right edge over all tab rectangles. Because the stored
            // values take part in the comparison, they can only grow.
            int i = 0;
            foreach (TabPage tabPage in TabPages)
            {
                Rectangle recTabStrip = GetTabRect(i);
                if (recTabStrip.Y + recTabStrip.Height > _triangleStartY)
                {
                    _triangleStartY = recTabStrip.Y + recTabStrip.Height;
                }
                if (recTabStrip.X + recTabStrip.Width > _triangleMaxX)
                {
                    _triangleMaxX = recTabStrip.X + recTabStrip.Width;
                }
                ++i;
            }
        }

        private void UpdateHotTrack()
        {
            int tabUnderCursor = GetTabUnderCursor();

            // Work is done only when the hovered tab changes, so moving the mouse within one tab
            // costs nothing beyond the hit test.
            if (tabUnderCursor != _hotTrackTab)
            {
                // The remembered index is checked against TabCount because that tab may have been
                // removed since it was stored.
                if (_hotTrackTab != -1 && _hotTrackTab < TabCount)
                {
                    this.Invalidate(GetTabRect(_hotTrackTab));
                }

                this._hotTrackTab = tabUnderCursor;

                if (_hotTrackTab != -1 && _hotTrackTab < TabCount)
                {
                    this.Invalidate(GetTabRect(_hotTrackTab));
                }

                // Update paints the invalidated tab rectangles immediately instead of waiting for
                // the next paint message.
                this.Update();
            }
        }

        #endregion Private_Methods

        #region Public_Properties

        /// <summary>
        /// Read by the constructor to decide whether Location starts at (5, 5).
        /// </summary>
        [DefaultValue(true)]
        [Category("Behavior")]
        public bool AutoLocation
        {
            get { return _bAutoLocation; }
            set { _bAutoLocation = value; }
        }

        /// <summary>
        /// Read by the constructor to decide whether Margin is set to 5 on every side.
        /// </summary>
        [DefaultValue(true)]
        [Category("Behavior")]
        public bool AutoMargin
        {
            get { return _bAutoMargin; }
            set { _bAutoMargin = value; }
        }

        /// <summary>
        /// Default marker color for tabs whose appearance gives none. Setting it triggers no
        /// repaint, so a change shows at the next paint.
        /// </summary>
        [Category("Appearance")]
        public Color MarkerColor
        {
            get { return _markerColor; }
            set { _markerColor = value; }
        }

        /// <summary>
        /// Stored in the separator brush itself rather than in a separate field.
        /// </summary>
        [DefaultValue(typeof(Color), "White")]
        [Category("Appearance")]
        public Color SeparatorColor
        {
            get { return _separatorBrush.Color; }
            set { _separatorBrush.Color = value; }
        }

        /// <summary>
        /// Turning icons on widens the marker from 3 to 36 pixels. That shifts the tab text right,
        /// removes the 25-pixel separator indent and adds the left marker strip in DrawFrame.
        /// </summary>
        [DefaultValue(false)]
        [Category("Appearance")]
        public bool ShowIcons
        {
            get { return _bShowIcons; }
            set
            {
                _bShowIcons = value;
                if (_bShowIcons)
                {
                    _markerWidth = 36;
                }
                else
                {
                    _markerWidth = 3;
                }
            }
        }

        /// <summary>
        /// Default page color. Pages receive it as BackColor when they are added, and DrawTabArea
        /// and GetTabPageColor read it when painting.
        /// </summary>
        [DefaultValue(typeof(Color), "White")]
        [Category("Appearance")]
        public Color TabPageBackColor
        {
            get { return _tabPageBackColor; }
            set { _tabPageBackColor = value; }
        }

        #endregion Public_Properties
    }
}
