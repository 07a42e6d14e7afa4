/*
 * Draws a wrapping list of text tags as rounded gradient buttons on a scrollable panel, toggles
 * tags between Enabled and Disabled on click, and raises TagStateChanged for each tag whose state
 * a click sets. Items come from an ITagListViewItemProvider. Each Paint rebuilds the tag
 * rectangles in _positions, and Click and MouseMove hit-test against that list, so the layout is
 * only as current as the last paint. A 1x1 child panel is moved below the last row so AutoScroll
 * has content to size its scroll range against. Subscribers to TagStateChanged are held in a
 * WeakMulticastDelegate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using _3S.CoDeSys.Utilities;

namespace ZalteVo
{
  public class TagListView : System.Windows.Forms.Panel
  {
    WeakMulticastDelegate _ehTagStateChanged;
    public event EventHandler TagStateChanged
    {
      add { _ehTagStateChanged = WeakMulticastDelegate.CombineUnique(_ehTagStateChanged, value); }
      remove { _ehTagStateChanged = WeakMulticastDelegate.Remove(_ehTagStateChanged, value); }
    }
    
    /// <summary>
    /// Overlay brushes use alpha 100 so the gradient still shows beneath the active and hover
    /// highlights.
    /// </summary>
    private Brush _activeBrush = new SolidBrush(Color.FromArgb(100, Color.Lime));
    private Color _activeColor = Color.Lime;
    private Brush _backgroundBrush = new SolidBrush(Color.LightGray);
    private Color _backgroundColor = Color.LightGray;
    /// <summary>
    /// Vertical scale factor recorded by ScaleControl; it multiplies NecessaryHeight.
    /// </summary>
    float _fFactorHeight = 1.0f;
    private Font _font = new Font("Arial", 9, FontStyle.Regular);
    private Brush _fontBrush = new SolidBrush(Color.WhiteSmoke);
    private Color _fontColor = Color.WhiteSmoke;
    /// <summary>
    /// Index of the tag under the mouse pointer (hover, not click), or -1; drives the hover
    /// highlight and SelectedItem.
    /// </summary>
    int _iCurrentSelectedTag = -1;
    /// <summary>
    /// Stays -1 until the first layout pass, then holds the height the tags need, including one
    /// spare row.
    /// </summary>
    int _iNecessaryHeight = -1;
    /// <summary>
    /// Tag rectangles in client coordinates, index-aligned with _tags and rebuilt on every paint.
    /// </summary>
    List<Rectangle> _positions = new List<Rectangle>();
    ITagListViewItemProvider _provider;
    private Brush _selectionBrush = new SolidBrush(Color.FromArgb(100, Color.White));
    TagListViewSelectionMode _selectionMode = TagListViewSelectionMode.SingleTagSelection;
    TagListViewItem[] _tags;
    
    public TagListView()
    {
      InitializeComponent();

      // All painting in WM_PAINT plus double buffering keeps the full repaint on each mouse move
      // from flickering.
      this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
      this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
      this.AutoScroll = true;
      this.DoubleBuffered = true;

      _dummy.SetBounds(0, 0, 1, 1);
    }

    void _panelTags_Click(object sender, EventArgs e)
    {
      this.Focus();

      MouseEventArgs mouse = e as MouseEventArgs;
      if (mouse != null)
      {
        bool bMultiSelect = false;
        int iSelectedItem = -1;

        // Holding Shift inverts the configured mode for this one click, e.g. SingleTagSelection
        // becomes MultipleTagSelection.
        TagListViewSelectionMode eSelectionMode = _selectionMode;

        if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift)
        {
          if (eSelectionMode == TagListViewSelectionMode.SingleTagSelection)
            eSelectionMode = TagListViewSelectionMode.MultipleTagSelection;
          else
            eSelectionMode = TagListViewSelectionMode.SingleTagSelection;
        }
        for (int i = 0; i < _positions.Count; i++ )
        { 
          if (_positions[i].Contains(mouse.Location))
          {
            iSelectedItem = i;
            // The hit tag is toggled first. In single mode it is then forced to Enabled, so
            // clicking an already enabled tag keeps it enabled, while in multiple mode the same
            // click disables it.
            if (_tags[i].State == TagListViewItemState.Disabled)
              _tags[i].State = TagListViewItemState.Enabled;
            else
              _tags[i].State = TagListViewItemState.Disabled;


            if (bMultiSelect || eSelectionMode == TagListViewSelectionMode.SingleTagSelection)
              _tags[i].State = TagListViewItemState.Enabled;

            OnTagStateChanged(new TagStateChangeEventArgs(_tags[i]));
          }
        }

        // Single mode then disables every other tag and raises an event for each, even those
        // already disabled; e.g. clicking tag 1 of 3 sets tag 1 Enabled, tags 0 and 2 Disabled,
        // and raises three events.
        if (eSelectionMode == TagListViewSelectionMode.SingleTagSelection && iSelectedItem >= 0)
        {
          for (int i = 0; i < _positions.Count; i++)
          {
            if (i != iSelectedItem)
            {
              _tags[i].State = TagListViewItemState.Disabled;
              OnTagStateChanged(new TagStateChangeEventArgs(_tags[i]));
            }
          }
        }

        // A repaint is requested only when the click hit a tag.
        if(iSelectedItem >= 0)
          Invalidate();
      }
    }

    void _panelTags_MouseMove(object sender, MouseEventArgs e)
    {
      MouseEventArgs mouse = e as MouseEventArgs;
      if (mouse != null)
      {
        // If rectangles overlap, the last matching index wins; moving off every tag sets -1 but
        // does not request a repaint.
        _iCurrentSelectedTag = -1;

        for (int i = 0; i < _positions.Count; i++)
        {
          if (_positions[i].Contains(mouse.Location))
            _iCurrentSelectedTag = i;
        }

        if(_iCurrentSelectedTag >= 0)
          Invalidate();
      }
    }

    void _panelTags_Paint(object sender, PaintEventArgs e)
    {
      Graphics g = e.Graphics;

      // Layout is rebuilt against the current width and scroll offset before anything is drawn, so
      // hit-testing uses exactly what was last painted.
      MessureTagRectangles(g);

      g.FillRectangle(_backgroundBrush, DisplayRectangle);

      for (int i = 0; i < _positions.Count; i++)
      {
        if (_positions[i].Width > 0 && _positions[i].Height > 0)
        {
          DrawButton(g, _positions[i], _tags[i], i == _iCurrentSelectedTag);

          g.DrawString(_tags[i].Text, _font, _fontBrush, _positions[i], GetStringFormat());
        }
      }
    }

    void _panelTags_Resize(object sender, EventArgs e)
    {
      // The repaint rewraps the rows at the new width.
      UpdateControls();
    }

    private void DrawButton(Graphics g, Rectangle rect, TagListViewItem item, bool bSelected)
    {
      // A vertical gray gradient (153 down to 77 over six stops) forms the base; the translucent
      // active fill and then the hover fill are layered over the same rounded shape.
      g.SmoothingMode = SmoothingMode.HighQuality;
      Color old = Color.FromArgb(153, 153, 153);
      Color newC = Color.FromArgb(77, 77, 77);
      LinearGradientBrush brush = new LinearGradientBrush(rect, old, newC, LinearGradientMode.Vertical);
      ColorBlend blend = new ColorBlend();
      blend.Positions = new[] {
      0f, 
      0.26685f,
      0.4811f,
      0.6772f,
      0.8612f,
      1f};
      blend.Colors = new[] { Color.FromArgb(153, 153, 153), 
      Color.FromArgb(150, 150, 150), 
      Color.FromArgb(140, 140, 140),
      Color.FromArgb(123, 123, 123),
      Color.FromArgb(99, 99, 99),
      Color.FromArgb(77, 77, 77)};

      brush.InterpolationColors = blend;

      DrawRoundRect(g, rect, brush, new Pen(Color.FromArgb(115, 115, 115), 1.0f));
      
      if (item.State == TagListViewItemState.Enabled)
        DrawRoundRect(g, rect, _activeBrush, new Pen(Color.FromArgb(115, 115, 115), 1.0f));
      if (bSelected)
        DrawRoundRect(g, rect, _selectionBrush, new Pen(Color.FromArgb(115, 115, 115), 1.0f));
    }

    private void DrawRoundRect(Graphics g, Rectangle rect, Brush brush, Pen pen)
    {
      GraphicsPath p = new GraphicsPath();
      int nDiameter = Math.Min(rect.Width, rect.Height);
      // Corners use a fixed 10 px arc box regardless of rectangle size; the path runs clockwise
      // from the top edge, joining straight lines and quarter arcs.
      int nArcRectangleWidth = 10;
      Size sizeCorner = new Size(nArcRectangleWidth, nArcRectangleWidth);

      p.AddLine(rect.Left + sizeCorner.Width / 2, rect.Top, rect.Right - sizeCorner.Width / 2, rect.Top);
      p.AddArc(rect.Right - sizeCorner.Width, rect.Top, sizeCorner.Width, sizeCorner.Height, 270, 90);
      p.AddLine(rect.Right, rect.Top + sizeCorner.Height / 2, rect.Right, rect.Bottom - sizeCorner.Height / 2);
      p.AddArc(rect.Right - sizeCorner.Width, rect.Bottom - sizeCorner.Height, sizeCorner.Width, sizeCorner.Height, 0, 90);
      p.AddLine(rect.Right - sizeCorner.Width / 2, rect.Bottom, rect.Left + sizeCorner.Width / 2, rect.Bottom);
      p.AddArc(rect.Left, rect.Bottom - sizeCorner.Height, sizeCorner.Width, sizeCorner.Height, 90, 90);
      p.AddLine(rect.Left, rect.Bottom - sizeCorner.Height / 2, rect.Left, rect.Top + sizeCorner.Height / 2);
      p.AddArc(rect.Left, rect.Top, sizeCorner.Width, sizeCorner.Height, 180, 90);

      g.FillPath(brush, p);
      g.DrawPath(pen, p);
    }

    public static StringFormat GetStringFormat()
    {
      StringFormat fmt = null;

      // Single line, centered both ways, cut with an ellipsis when the label is wider than its
      // button; a new instance is built on each call.
      fmt = new StringFormat(StringFormatFlags.NoWrap);
      fmt.Trimming = StringTrimming.EllipsisCharacter;
      fmt.Alignment = StringAlignment.Center;
      fmt.LineAlignment = StringAlignment.Center;

      float[] fTabs = { 50, 50 };
      fmt.SetTabStops(0, fTabs);
      return fmt;
    }

    #region Component Designer generated code

    private System.Windows.Forms.Panel _dummy;

    private void InitializeComponent()
    {
      this._dummy = new System.Windows.Forms.Panel();
      this.SuspendLayout();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TagListView));
      // 
      // _dummy
      // 
      resources.ApplyResources(this._dummy, "_dummy");
      this._dummy.Name = "_dummy";
      // 
      // _panelTags
      // 
      this.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.Location = new System.Drawing.Point(3, 3);
      this.Name = "_panelTags";
      this.Size = new System.Drawing.Size(336, 307);
      this.TabIndex = 0;
      this.Click += new System.EventHandler(this._panelTags_Click);
      this.Paint += new System.Windows.Forms.PaintEventHandler(this._panelTags_Paint);
      this.MouseMove += new System.Windows.Forms.MouseEventHandler(this._panelTags_MouseMove);
      this.Resize += new System.EventHandler(this._panelTags_Resize);
      // 
      // TagListView
      // 
      this.Controls.Add(this._dummy);
      resources.ApplyResources(this, "$this");
      this.Name = "TagListView";
      this.ResumeLayout(false);

    }


    /// <summary>
    /// Wraps tags into rows 2.5 times the font size in points high (a 9 pt font gives 22 px rows
    /// and 20 px tall buttons), writes their rectangles into _positions, and stretches each row to
    /// fill the width.
    /// </summary>
    private void MessureTagRectangles(Graphics g)
    {
      // With no tags yet, _positions keeps its previous contents.
      if (g == null || _tags == null)
        return;

      int rowCount = 0;

      float fSizeInPoints = _font.SizeInPoints;
      int iRowHeight = (int)(fSizeInPoints * 2.5);

      int width = Width;
      // The vertical scrollbar's width is excluded while it is shown, so buttons never sit under
      // it.
      if (VScroll)
        width -= SystemInformation.VerticalScrollBarWidth;
      int maxWidth = width;
      width = 0;

      _positions.Clear();
      int rectIndex = 0;
      foreach (TagListViewItem tag in _tags)
      {
        SizeF size = g.MeasureString(tag.Text, _font);
        // Adds 10 px padding around the text; a 2 px gap separates neighbours.
        size.Width += 10;
        // When the tag does not fit in what is left of the row, the finished row is stretched to
        // the full width and the tag starts a new row.
        if (size.Width > maxWidth - width)
        {
          SetRemainingSpace(rectIndex, _positions.Count, maxWidth - width);
          rowCount++;
          width = 0;
          rectIndex = _positions.Count;
        }
        // AutoScrollPosition.Y is zero or negative, so adding it shifts rows up by the scrolled
        // amount and keeps rectangles in client coordinates.
        _positions.Add(new Rectangle(width, rowCount * iRowHeight + AutoScrollPosition.Y, (int)size.Width, iRowHeight - 2));
        width += (int)size.Width + 2;
      }
      // The last row is stretched as well.
      SetRemainingSpace(rectIndex, _positions.Count, maxWidth - width);

      _iNecessaryHeight = (rowCount + 1) * iRowHeight;
      // Placing the dummy just below the last row makes AutoScroll's range cover all rows.
      _dummy.SetBounds(0, _iNecessaryHeight + AutoScrollPosition.Y, 1, 1);

      // Adds one spare row plus 5 px, then applies the height scale; e.g. two rows of 22 px at
      // factor 1 give 44 + 27 = 71.
      _iNecessaryHeight += iRowHeight + 5;
      _iNecessaryHeight = (int)(_iNecessaryHeight * _fFactorHeight);
      if (_tags.Length == 0)
        _iNecessaryHeight = 0;
    }

    #endregion

    #region Events
    protected virtual void OnTagStateChanged(TagStateChangeEventArgs e)
    {
      // The weak delegate receives the sender and args packed in an object array, matching the
      // EventHandler signature.
      if(_ehTagStateChanged != null)
        _ehTagStateChanged.Invoke(new object[] { this, e });
    }

    protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
    {
      // Only height scaling is remembered; base scaling runs on every call.
      if ((specified & BoundsSpecified.Height) != 0)
      {
        if (_fFactorHeight != factor.Height)
        {
          _fFactorHeight = factor.Height;
        }
      }
      base.ScaleControl(factor, specified);
    }

    private void SetProviderItems()
    {
      if (_provider != null)
      {
        // Items are read from the provider only here, so later provider changes appear only after
        // another SetTagListViewItemProvider call.
        _tags = _provider.GetTagListViewItems();
        UpdateControls();
      }
    }

    /// <summary>
    /// Spreads iRemainingSpace evenly over the items from iStartIndex up to but excluding
    /// iEndIndex, repacking them from x = 0 with 2 px gaps. The last item is stretched to end 1 px
    /// before the usable width, which absorbs the integer-division remainder; e.g. three items with
    /// 50 px spare each gain 16 px and the third reaches the edge.
    /// </summary>
    private void SetRemainingSpace(int iStartIndex, int iEndIndex, int iRemainingSpace)
    {
      if (iEndIndex < iStartIndex)
        return;

      // An empty row would divide by zero; widening the range by one avoids that, and the Count
      // check below skips the missing item.
      if (iEndIndex == iStartIndex)
        iEndIndex++;

      int width = Width;
      if (VScroll)
        width -= SystemInformation.VerticalScrollBarWidth;

      int iAdditionalWidth = iRemainingSpace / (iEndIndex - iStartIndex);
      int iX = 0;
      for (int i = iStartIndex; i < iEndIndex; i++)
      {
        if (i < _positions.Count)
        {
          Rectangle rect = _positions[i];
          if (i == iEndIndex - 1)
            rect.Width = width - iX - 1;
          else
            rect.Width += iAdditionalWidth;
          rect.X = iX;
          _positions[i] = rect;
          iX = rect.X + rect.Width + 2;
        }
      }
    }

    public void SetTagListViewItemProvider(ITagListViewItemProvider provider)
    {
      _provider = provider;
      SetProviderItems();
    }

    public void UpdateControls()
    {
      // Invalidate followed by Update forces an immediate paint, which also rebuilds the layout.
      Invalidate();
      Update();
    }

    [System.ComponentModel.Browsable(true)]
    public Color ActiveColor
    {
      get { return _activeColor; }
      set
      {
        _activeColor = value;
        // The brush is rebuilt with alpha 100 so the active overlay stays translucent.
        _activeBrush = new SolidBrush(Color.FromArgb(100, _activeColor));
      }
    }

    [System.ComponentModel.Browsable(true)]
    public Color BackgroundColor
    {
      get { return _backgroundColor; }
      set
      {
        _backgroundColor = value;
        _backgroundBrush = new SolidBrush(_backgroundColor);
      }
    }

    public float FactorHeight
    {
      get
      {
        return _fFactorHeight;
      }
    }

    [System.ComponentModel.Browsable(true)]
    public override Font Font
    {
      get { return _font; }
      set
      {
        // The font is only stored; the next paint uses it for measuring and drawing.
        _font = value;
      }
    }

    public int NecessaryHeight
    {
      get
      {
        return _iNecessaryHeight;
      }
    }

    public TagListViewItem SelectedItem
    {
      get
      {
        // Returns the tag under the pointer, not the last clicked one, or null when there is none.
        if (_tags != null && _iCurrentSelectedTag >= 0 && _iCurrentSelectedTag < _tags.Length)
          return _tags[_iCurrentSelectedTag];
        return null;
      }
    }

    public TagListViewSelectionMode SelectionMode
    {
      get
      {
        return _selectionMode;
      }
      set
      {
        _selectionMode = value;
      }
    }

    [System.ComponentModel.Browsable(true)]
    public Color TagFontColor
    {
      get { return _fontColor; }
      set
      {
        _fontColor = value;
        _fontBrush = new SolidBrush(_fontColor);
      }
    }
    #endregion
  }
}
