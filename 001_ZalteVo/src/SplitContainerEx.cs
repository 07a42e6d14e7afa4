/*
 * Extends SplitContainer with two arrow buttons painted in the middle of the splitter bar:
 * clicking one collapses the panel it points at, and clicking the other one afterwards restores
 * the earlier layout. Before collapsing, the splitter position is saved as the ratio of
 * SplitterDistance to Height, which RestorePanels and RestoredSplitterRatio apply back. A
 * collapsed Panel2 is remembered in a flag that OnSizeChanged uses to keep it collapsed while the
 * control resizes. Splitter moves bring that flag back in line with the real position. Mouse and
 * focus overrides keep the hot arrow state, the cursor and keyboard focus right while the splitter
 * is used.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using _3S.CoDeSys.Utilities;

using _3S.CoDeSys.ControlsContrib.Common;

namespace ZalteVo
{
    public class SplitContainerEx : System.Windows.Forms.SplitContainer
    {
        #region Construction and Destruction

        public SplitContainerEx()
            : base()
        {
            #region Assumption based on implementation for SplitterMoved event handling
            
            // Ensure min-size of both panels is 0.
            Panel1MinSize = 0;
            // Both minimum sizes are 0 so that MinimizePanel1 and MinimizePanel2, which move the
            // splitter to these sizes, push it right to the edge, and the Panel1Minimized and
            // Panel2Minimized tests match those positions.
            Panel2MinSize = 0;
            
            #endregion

            #region Init collapsing

            // Keeps _panel2Minimized in step with the splitter whenever it moves.
            SplitterMoved += new SplitterEventHandler(OnSplitterMoved);

            #endregion

            #region Init Panel Enter

            // The Enter events record which panel last had focus, for OnEnter.
            Panel1.Enter += new System.EventHandler(OnPanel1Enter);
            Panel2.Enter += new System.EventHandler(OnPanel2Enter);

            #endregion
        }

        #endregion

        #region Painting

        /// <summary>
        /// Draws a small closed triangle around position: the tip lies 2 pixels from the centre in
        /// the arrow's direction and the 8-pixel base lies 2 pixels the other way. The fourth point
        /// repeats the first so DrawPolygon closes the outline; an unknown direction puts all four
        /// points at the origin.
        /// </summary>
        private static void DrawArrow(Graphics g, ArrowDirection direction, Point position, ArrowState arrowState)
        {
            Color colBorder = Color.Black;
            Color colFace   = Color.Black;

            Point[] arrowPoints = new Point[4];
            switch (direction)
            {
                case ArrowDirection.Left:
                    arrowPoints[0] = new Point(position.X - 2, position.Y);
                    arrowPoints[1] = new Point(position.X + 2, position.Y - 4);
                    arrowPoints[2] = new Point(position.X + 2, position.Y + 4);
                    arrowPoints[3] = arrowPoints[0];
                    break;
                case ArrowDirection.Up:
                    arrowPoints[0] = new Point(position.X, position.Y - 2);
                    arrowPoints[1] = new Point(position.X + 4, position.Y + 2);
                    arrowPoints[2] = new Point(position.X - 4, position.Y + 2);
                    arrowPoints[3] = arrowPoints[0];
                    break;
                case ArrowDirection.Right:
                    arrowPoints[0] = new Point(position.X + 2, position.Y);
                    arrowPoints[1] = new Point(position.X - 2, position.Y - 4);
                    arrowPoints[2] = new Point(position.X - 2, position.Y + 4);
                    arrowPoints[3] = arrowPoints[0];
                    break;
                case ArrowDirection.Down:
                    arrowPoints[0] = new Point(position.X, position.Y + 2);
                    arrowPoints[1] = new Point(position.X + 4, position.Y - 2);
                    arrowPoints[2] = new Point(position.X - 4, position.Y - 2);
                    arrowPoints[3] = arrowPoints[0];
                    break;
                default:
                    arrowPoints[0] = Point.Empty;
                    arrowPoints[1] = Point.Empty;
                    arrowPoints[2] = Point.Empty;
                    arrowPoints[3] = Point.Empty;
                    break;
            }
            // Hot uses the selection colour from ColorHelper with a darkened border; Disabled is
            // drawn close to the control colour.
            switch (arrowState)
            {
                case ArrowState.Normal:
                    colBorder = SystemColors.ControlDarkDark;
                    colFace   = SystemColors.ControlDark;
                    break;
                case ArrowState.Hot:
                    colBorder = ControlPaint.Dark(ColorHelper.GetVSNetSelectionColor());
                    colFace   =                   ColorHelper.GetVSNetSelectionColor()  ;
                    break;
                case ArrowState.Disabled:
                    colBorder = SystemColors.ControlDark;
                    colFace   = SystemColors.Control;
                    break;
                default:
                    colBorder = SystemColors.Control;
                    colFace   = SystemColors.Control;
                    break;
            }

            using ( SolidBrush brushArrow = new SolidBrush ( colFace   ) )
            using ( Pen        penArrow   = new Pen        ( colBorder ) )
            {
                g.FillPolygon(brushArrow, arrowPoints);
                g.DrawPolygon(penArrow  , arrowPoints);
            }
        }

        #endregion

        #region Panel Docking

        /// <summary>
        /// Collapses Panel1 by moving the splitter to Panel1MinSize; the Height check avoids
        /// dividing by zero when saving the ratio, e.g. SplitterDistance 150 at Height 500 stores
        /// 0.3.
        /// </summary>
        public void MinimizePanel1()
        {
            // Remember state for restoring
            if (this.Height > 0)
            {
                _restoredSplitterRatio = (double) this.SplitterDistance / (double) this.Height;
            }
            // Collapse Panel
            this.SplitterDistance = Panel1MinSize;

        }

        /// <summary>
        /// Collapses Panel2 by moving the splitter to the far edge, Height in horizontal and Width
        /// in vertical orientation, and sets _panel2Minimized so later resizes keep it there.
        /// </summary>
        public void MinimizePanel2()
        {
            // Remember state for restoring
            if (this.Height > 0)
            {
                _restoredSplitterRatio = (double) this.SplitterDistance / (double) this.Height;
            }
            // Collapse Panel
            if (this.Orientation == Orientation.Horizontal)
            {
                this.SplitterDistance = this.Height - this.Panel2MinSize;
            }
            else
            {
                this.SplitterDistance = this.Width - this.Panel2MinSize;
            }
            _panel2Minimized = true;
        }

        /// <summary>
        /// Before either panel has raised Enter, neither is selected here.
        /// </summary>
        protected override void OnEnter(EventArgs e)
        {
            // Explicitly select the element, which shall get focus  
            // when one clicks into the Control (because keyboard-navigation 
            // does not work as expected with SplitContainer)
            
            if (_inPanel1)
            {
                Panel1.Select();
            }
            else if (_inPanel2)
            {
                Panel2.Select();
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Remembered at mouse down so OnMouseUp can give focus back to it.
            _restoreFocusAfterSplitterMove = UIHelper.GetFirstFocusedUiElement<Control>();

            Point ptMousePos = PointToClient(Control.MousePosition);

            // A press on an arrow never reaches the base handler, so the base splitter handling
            // does not see it. Each arrow restores when the opposite panel is collapsed, collapses
            // its own panel when neither is, and does nothing when its own panel is already
            // collapsed.
            if (Panel1ArrowArea.Contains(ptMousePos))
            {
                if (this.Panel2Minimized)
                {
                    this.RestorePanels();
                }
                else if (!this.Panel1Minimized)
                {
                    this.MinimizePanel1();
                }
            }
            else if (Panel2ArrowArea.Contains(ptMousePos))
            {
                if (this.Panel1Minimized)
                {
                    this.RestorePanels();
                }    
                else if (!this.Panel2Minimized)
                {
                    this.MinimizePanel2();
                }
            }
            else
            {
                base.OnMouseDown(e);
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            // Repaints so the Hot arrow state, taken from the mouse position at paint time,
            // follows the pointer.
            this.Invalidate();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            this.Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            // restore focus
            if (_restoreFocusAfterSplitterMove != null)
            {
                // Focus goes back only once; clearing the field keeps later mouse-ups from
                // refocusing it.
                _restoreFocusAfterSplitterMove.Focus();
                _restoreFocusAfterSplitterMove = null;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // The whole control is filled with the control colour, then the splitter border and
            // both arrows are drawn over it.
            e.Graphics.FillRectangle(SystemBrushes.Control, new Rectangle(0,0, Width, Height));
            using (Pen pen = new Pen(SystemColors.ControlDark, 0.1f))
            {
                // Width and Height are reduced by 1 so the outline fits inside the splitter
                // rectangle.
                Rectangle rctBorder = new Rectangle(SplitterRectangle.X, SplitterRectangle.Y, SplitterRectangle.Width - 1, SplitterRectangle.Height - 1);
                e.Graphics.DrawRectangle(pen, rctBorder);
            }
            DrawArrow(e.Graphics, Panel1ArrowDirection, Panel1ArrowPosition, Panel1ArrowState);
            DrawArrow(e.Graphics, Panel2ArrowDirection, Panel2ArrowPosition, Panel2ArrowState);
        }

        void OnPanel1Enter(object sender, System.EventArgs e)
        {
            _inPanel1 = true;
            _inPanel2 = false;
        }
  
        void OnPanel2Enter(object sender, System.EventArgs e)
        {
            _inPanel1 = false;
            _inPanel2 = true;
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            // Re-pins the splitter to the far edge before the base handling, so a collapsed Panel2
            // stays collapsed when the control grows or shrinks.
            if (_panel2Minimized)
            {
                if (this.Orientation == Orientation.Horizontal)
                {
                    this.SplitterDistance = this.Height - this.Panel2MinSize;
                }
                else
                {
                    this.SplitterDistance = this.Width - this.Panel2MinSize;
                }
            }
            base.OnSizeChanged(e);
            // The arrows sit at the centre of Width or Height, so a resize moves them.
            this.Invalidate();
        }

        private void OnSplitterMoved(object sender, SplitterEventArgs e)
        {
            // A drag away from the edge clears the flag, and a drag to the edge sets it.
            _panel2Minimized = this.Panel2Minimized;
        }

        /// <summary>
        /// Only acts while a panel is collapsed; the ratio is multiplied by Height and truncated,
        /// so 0.3 at a Height of 600 puts the splitter at 180.
        /// </summary>
        public void RestorePanels()
        {
            if (Panel1Minimized || Panel2Minimized)
            {
                this.SplitterDistance = (int) (this.RestoredSplitterRatio * this.Height);
            }
        }

        protected override void WndProc(ref Message msg)
        {
            base.WndProc (ref msg);

            // brute but simple work around for the problem, that the mouse cursor might be changed outside the mouse move event
            if (msg.Msg == 0x0020 ) // WM_SETCURSOR
            {
                Point ptMousePos = PointToClient(Control.MousePosition);
                if ((Cursor.Current == Cursors.HSplit || Cursor.Current == Cursors.VSplit) && 
                    (Panel1ArrowArea.Contains(ptMousePos) || Panel2ArrowArea.Contains(ptMousePos)))
                {
                    Cursor.Current = Cursors.Arrow;
                }
            }
        }


        /// <summary>
        /// A hit area 16 pixels long and SplitterWidth thick on the splitter bar, ending just
        /// before the centre line, where Panel2's area starts. For example, with a horizontal split
        /// and Width 400, Panel1's area spans x 184 to 199 and Panel2's spans x 200 to 215.
        /// </summary>
        private Rectangle Panel1ArrowArea
        {
            get 
            { 
                if (Orientation == Orientation.Horizontal)
                {
                    return new Rectangle(this.Width / 2 - 16, this.SplitterDistance, 16, this.SplitterWidth); 
                }
                else
                {
                    return new Rectangle(this.SplitterDistance, this.Height / 2 - 16, this.SplitterWidth, 16); 
                }

            }
        }

        private ArrowDirection Panel1ArrowDirection
        {
            get { return (this.Orientation == Orientation.Horizontal)?(ArrowDirection.Up):(ArrowDirection.Left); }
        }

        /// <summary>
        /// Centre of the arrow area, where DrawArrow places the triangle.
        /// </summary>
        private Point Panel1ArrowPosition
        {
            get { return new Point(Panel1ArrowArea.X + Panel1ArrowArea.Width / 2, Panel1ArrowArea.Top + Panel1ArrowArea.Height / 2); }
        }

        /// <summary>
        /// Disabled wins over Hot, so a collapsed panel's arrow never highlights.
        /// </summary>
        private ArrowState Panel1ArrowState
        {
            get 
            {
                if (Panel1Minimized)
                {
                    return ArrowState.Disabled;
                }
                else if (Panel1ArrowArea.Contains(PointToClient(Control.MousePosition)))
                {
                     return ArrowState.Hot;
                }
                return ArrowState.Normal;
            }
        }

        public bool Panel1Minimized
        {
            // With Panel1MinSize 0, this is true only when the splitter sits at the leading edge.
            get { return this.SplitterDistance <= Panel1MinSize; }
        }

        private Rectangle Panel2ArrowArea
        {
            get 
            { 
                if (Orientation == Orientation.Horizontal)
                {
                    return new Rectangle(this.Width / 2, this.SplitterDistance, 16, this.SplitterWidth); 
                }
                else
                {
                    return new Rectangle(this.SplitterDistance, this.Height / 2, this.SplitterWidth, 16); 
                }
            }
        }

        private ArrowDirection Panel2ArrowDirection
        {
            get { return (this.Orientation == Orientation.Horizontal)?(ArrowDirection.Down):(ArrowDirection.Right); }
        }

        private Point Panel2ArrowPosition
        {
            get { return new Point(Panel2ArrowArea.X + Panel2ArrowArea.Width / 2, Panel2ArrowArea.Top + Panel2ArrowArea.Height / 2); }
        }

        private ArrowState Panel2ArrowState
        {
            get 
            {
                if (Panel2Minimized)
                {
                    return ArrowState.Disabled;
                }
                else if (Panel2ArrowArea.Contains(PointToClient(Control.MousePosition)))
                {
                    return ArrowState.Hot;
                }
                return ArrowState.Normal;
            }
        }

        public bool Panel2Minimized
        {
            get 
            {
                if (this.Orientation == Orientation.Horizontal)
                {
                    // Allows for the splitter bar itself: with Height 500, Panel2MinSize 0 and
                    // SplitterWidth 4, any distance of 496 or more counts as collapsed.
                    return this.SplitterDistance >= this.Height - Panel2MinSize - SplitterWidth;
                }
                else
                {
                    return this.SplitterDistance >= this.Width - Panel2MinSize - SplitterWidth;
                }
            }
        }

        /// <summary>
        /// While a panel is collapsed the saved ratio is returned; otherwise the live ratio of
        /// SplitterDistance to Height, or 0.3 when Height is 0.
        /// </summary>
        public double RestoredSplitterRatio 
        { 
            get 
            {
                if ((Panel1Minimized || Panel2Minimized) && _restoredSplitterRatio.HasValue)
                {
                    return _restoredSplitterRatio.Value;
                }
                
                if (Height > 0)
                {
                    return (double) SplitterDistance / Height;
                }

                return 0.3;                
            }
            set
            {
                // While a panel is collapsed the value is only stored and takes effect on the next
                // RestorePanels.
                _restoredSplitterRatio = value;
                if (!Panel1Minimized && !Panel2Minimized)
                {
                    SplitterDistance = (int) (value * Height);
                }
            }
        }
        #endregion

        #region Fields

        private bool _inPanel1;
        private bool _inPanel2;
        /// <summary>
        /// Set by MinimizePanel2 and resynced on each splitter move; OnSizeChanged reads it to keep
        /// Panel2 collapsed.
        /// </summary>
        private bool _panel2Minimized;
        /// <summary>
        /// Null until a panel is first collapsed or the property is set.
        /// </summary>
        private double? _restoredSplitterRatio;
        /// <summary>
        /// Control focused at mouse down, held until the next mouse-up.
        /// </summary>
        private Control _restoreFocusAfterSplitterMove;

        #endregion
        
        #region Nested enumerations

        private enum ArrowDirection
        {
            Left,
            Up,
            Right,
            Down
        }

        private enum ArrowState
        {
            Normal,
            Hot,
            Disabled
        }

        #endregion
    }
}
