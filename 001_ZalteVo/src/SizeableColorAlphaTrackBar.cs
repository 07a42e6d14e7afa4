using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ZalteVo
{
    /// <summary>
    /// Track bar for choosing the alpha value of a color,
    /// drawn as a color gradient over a checkerboard.
    /// </summary>
    public class SizeableColorAlphaTrackBar : UserControl, ISupportInitialize
    {
        /// <summary>
        /// A checkerboard drawn under the gradient, so the transparency shows.
        /// </summary>
        private Brush _BackgroundBrush = new System.Drawing.Drawing2D.HatchBrush(System.Drawing.Drawing2D.HatchStyle.LargeCheckerBoard, Color.LightGray, Color.White);
        private Brush _Brush = new SolidBrush(Color.Blue);
        private Color _color = Color.Black;
        private Rectangle _colorRect = new Rectangle(0, 0, 100, 10);
        private Color _colTransparent = Color.White;
        private bool _bDragging;
        private bool _bJump;
        /// <summary>
        /// Value is kept within _min.._max, which defaults to 0..255, the alpha range.
        /// </summary>
        private int _max = 255;
        private int _min;
        private Rectangle _Slider = new Rectangle(0, 0, 4, 10);
        private int _scrollwidth;

        private int _value;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Creates the alpha track bar.
        /// </summary>
        public SizeableColorAlphaTrackBar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Part of ISupportInitialize; does nothing.
        /// </summary>
        public void BeginInit()
        {
        }

        /// <summary>
        /// Part of ISupportInitialize; does nothing.
        /// </summary>
        public void EndInit()
        {
        }

        #region User defined methods

        /// <summary>
        /// function to set the values for different colors:
        /// </summary>
        /// <param name="width"> width of the control</param>
        /// <param name="value"> defined scroll value
        /// to compare with max</param>
        /// <param name="Min"> minimum value for scrolling</param>
        /// <param name="Max"> maximum scrolling value</param>
        /// <param name="Maincolor"> the main color which should be displayed
        /// in luminance states</param>
        public void InitializeValues(int width, Object value, int Min, int Max, Color Maincolor)
        {
            this._value = (int)value;
            this._min = Min;
            this._max = Max;
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            this._Slider = new Rectangle(0, 0, 0, 0);
            AutoSize = false;
            Size = new Size(width, Height);
            // The slider moves over the width minus 6 pixels, so its 6-pixel thumb stays inside
            // the control.
            _scrollwidth = width - 6;
            _colorRect.Location = new Point(Location.X, Location.Y - 2);
            _colorRect.Size = Size;
            _color = Maincolor;
            this._colTransparent = new Color();
            //set the transparent region of color create the
            // specified color just with another alpha value
            _colTransparent = Color.FromArgb(0, _color);

            //set the color region for drawing color and slider parts
            Rectangle rect = this._colorRect;
            // The rectangle is widened by one pixel to the left, so the gradient brush leaves no
            // seam at the edge.
            rect.X--;
            rect.Width++;

            //define the brush for drawing the colorctrol.
            //it's a gradient from _color.alpha=opaque to _color.alpha=transparent
            //direction from above==180
            System.Drawing.Drawing2D.LinearGradientBrush brush = new
                System.Drawing.Drawing2D.LinearGradientBrush(rect, _color, _colTransparent, 180);
            this._Brush = brush;
            LayoutSliderParts();
        }

        private void LayoutSliderParts()
        {
            Rectangle SliderPartsBounds = _Slider;
            _Slider.Size = new Size(6, Height - 4);
            float totalRange = this._max - this._min;
            // Example: width 106 gives a track of 100. With range 0..255 and Value 51, the thumb
            // sits at x = 100/255*51 = 20.
            float positionStart = (this._scrollwidth / totalRange) * (this.Value - this._min);
            _Slider.Location = Point.Round(new PointF(positionStart, 2));
        }

        #endregion

        #region Mouse events region

        /// <summary>
        /// Starts dragging the slider or jumping to the clicked position.
        /// </summary>
        /// <param name="e">event arguments to get the position</param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            if (e.Button == MouseButtons.Left)
            {
                //check if pointer is inside the canvas
                SliderDragging = _Slider.Contains(e.Location);

                if (!SliderDragging)
                    SliderJump = _colorRect.Contains(e.Location);
            }
        }

        /// <summary>
        /// Updates the value while the slider is dragged.
        /// </summary>
        /// <param name="e">event arguments to get the position</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (SliderDragging)
                Value = ValueFromPoint(e.Location);
        }

        /// <summary>
        /// Ends dragging or sets the value to the clicked position.
        /// </summary>
        /// <param name="e">event arguments to get the position</param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            if (SliderDragging)
                SliderDragging = false;
            else if (SliderJump)
            {
                Value = ValueFromPoint(e.Location);
                SliderJump = false;
            }
        }
        #endregion

        #region Overwritten event methods
        /// <summary>
        /// Draws the color gradient, the track and the slider.
        /// </summary>
        /// <param name="e">e is the information about the
        /// place where the slider should be drawn</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            if (_Brush != null)
            {
                // The checkerboard is painted first, so the semi-transparent gradient blends over
                // it.
                e.Graphics.FillRectangle(_BackgroundBrush, _colorRect);
                e.Graphics.FillRectangle(_Brush, _colorRect);
                Rectangle emptyrect = new Rectangle(3, this.Height / 2 - 1, _scrollwidth, 2);
                System.Windows.Forms.ControlPaint.DrawBorder3D(e.Graphics, emptyrect, Border3DStyle.Sunken);
                using (var brush = new SolidBrush(Color.Black))
                {
                    if (SliderDragging)
                        brush.Color = Color.Gray;
                    e.Graphics.FillRectangle(brush, _Slider);
                    if (!SliderDragging)
                    {
                        // This pen is not disposed here.
                        Pen p = new Pen(System.Drawing.Color.Gray);
                        e.Graphics.DrawRectangle(p, _Slider);
                    }
                }
            }
        }
        #endregion

        #region Class event method region
        /// <summary>
        /// Raises _ValueChanged and updates the slider.
        /// </summary>
        /// <param name="eventArgs">the changed values of
        /// the slider</param>
        private void OnValueChanged(System.EventArgs eventArgs)
        {
            if (_ValueChanged != null)
            {
                // Listeners are told before the thumb is laid out again. The Value setter has
                // already laid it out.
                _ValueChanged(this, eventArgs);
            }
            LayoutSliderParts();
            Invalidate();
        }
        #endregion

        #region value calculation methods
        /// <summary>
        /// this method calculates the current value
        /// from the dragged point.
        /// </summary>
        /// <param name="point">the actual point of dragging</param>
        /// <returns>calculated actual value</returns>
        private int ValueFromPoint(Point point)
        {
            // The inverse of LayoutSliderParts, with the 3-pixel track inset removed. _min is
            // added back, and the Value setter clamps the result.
            float totalRange = this._max - this._min;
            float pixelrange = this._scrollwidth / totalRange;
            point.Offset(-3, 0);
            return (int)(point.X / pixelrange) + this._min;
        }
        #endregion

        #region event methods sets for main parameters
        /// <summary>
        /// to set after dragging the restore the _bDragging
        /// variable
        /// </summary>
        private bool SliderDragging
        {
            get
            {
                return _bDragging;
            }
            set
            {
                if (_bDragging != value)
                {
                    _bDragging = value;
                    Invalidate();
                }
            }
        }

        private bool SliderJump
        {
            get { return _bJump; }
            set
            {
                if (_bJump != value)
                {
                    _bJump = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// to set/get the new value in this case alpha
        /// </summary>
        public int Value
        {
            get { return _value; }

            set
            {
                // The value is clamped, not rejected, and the event fires only on a real change.
                if (value < _min)
                    value = _min;
                if (value > _max)
                    value = _max;

                if (value != _value)
                {
                    _value = value;
                    LayoutSliderParts();
                    OnValueChanged(System.EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Raised after Value changes, whether set in code or by the mouse.
        /// </summary>
        public event System.EventHandler _ValueChanged;
        #endregion

        #region Dispose method and declaration

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            //
            // SizeableColorAlphaTrackBar
            //
            this.Name = "SizeableColorAlphaTrackBar";
            this.Size = new System.Drawing.Size(150, 20);
            this.ResumeLayout(false);
        }
    }
    #endregion
}
