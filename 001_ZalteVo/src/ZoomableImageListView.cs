/*
 * Shows a provider's items as owner-drawn thumbnails with a filter box, a zoom slider and an item
 * count. The provider supplies the items for the current zoom value.
 * UpdateProviderItemsForSpecificSizeAndFilter rebuilds the list when the provider or the filter
 * text changes and when the zoom slider is released. OnDrawItem scales each image to its cell and
 * keeps the scaled bitmaps in a per-item cache that every zoom change clears. Drag, mouse-up and
 * selection changes of the inner list are raised again as this control's own events, with the
 * control as sender.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using _3S.CoDeSys.Utilities;
using _3S.CoDeSys.UtilitiesContrib;

namespace ZalteVo
{
  public class ZoomableImageListView : UserControl
  {
    /// <summary>
    /// Static, so all instances share it; each constructor reloads it when not in design mode.
    /// </summary>
    private static Image _findBMP = null;
    private static readonly SolidBrush _whiteBrush = new SolidBrush( Color.White );
    private IZoomableImageListViewItemProvider _provider = null;

    private WeakMulticastDelegate _ehItemDrag = null;
    private WeakMulticastDelegate _ehMouseUp = null;
    private WeakMulticastDelegate _ehSelectedIndexChanged = null;

    private ImageList _imageList;
    private Label _lbItems;
    private PictureBox _pbFind;
    private TextBox _tbFilter;
    private TrackBar _tbZoom;
    private DoubleBufferedListView _lvImages;

    /// <summary>
    /// Maps an item to its scaled bitmap. That bitmap's Tag holds the source image it was built
    /// from, so a replaced image is noticed and scaled again.
    /// </summary>
    private Dictionary<ZoomableImageListViewItem, Image> _ImageCache = new Dictionary<ZoomableImageListViewItem, Image>();

    #region public vars

    public ZoomableImageListView() {
      if (!DesignMode) _findBMP = ResourceHelper.LoadBitmap(GetType(), "ZalteVo.Images.Find.bmp");
      InitializeComponent();
      _tbFilter.Text = string.Empty;
      // Replaces the designer's starting value of 16. The slider runs from 16 to 200, and its
      // value is used as both the width and the height in pixels of the image cells.
      _tbZoom.Value = 100;
      _lvImages.LargeImageList.ImageSize = new Size( 100, 100 );
      if (!DesignMode) _pbFind.Image = _findBMP;
    } // ZoomableImageListView   

    #endregion public vars

    #region public events

    /// <summary>
    /// Handlers are stored in a WeakMulticastDelegate through CombineUnique, and OnItemDrag calls
    /// them with an object array holding the sender and the args. MouseUpInView and
    /// SelectedIndexChanged are built the same way.
    /// </summary>
    public event ItemDragEventHandler ItemDrag
    {
      add
      {
        _ehItemDrag = WeakMulticastDelegate.CombineUnique( _ehItemDrag, value );
      }
      remove
      {
        _ehItemDrag = WeakMulticastDelegate.Remove( _ehItemDrag, value );
      }
    }

    public event MouseEventHandler MouseUpInView
    {
      add
      {
        _ehMouseUp = WeakMulticastDelegate.CombineUnique( _ehMouseUp, value );
      }
      remove
      {
        _ehMouseUp = WeakMulticastDelegate.Remove( _ehMouseUp, value );
      }
    }

    public event EventHandler SelectedIndexChanged
    {
      add
      {
        _ehSelectedIndexChanged = WeakMulticastDelegate.CombineUnique( _ehSelectedIndexChanged, value );
      }
      remove
      {
        _ehSelectedIndexChanged = WeakMulticastDelegate.Remove( _ehSelectedIndexChanged, value );
      }
    }

    #endregion public events

    #region private methods

    private void _lvImages_SelectedIndexChanged(object sender, EventArgs e) {        
      // SelectedItem is null when nothing is selected, so a deselection is also raised as a
      // change.
      SelectedItemChangeEventArgs args = new SelectedItemChangeEventArgs(SelectedItem);
      OnSelectedIndexChanged(args);
    } // _lvImages_SelectedIndexChanged

    /// <summary>
    /// handles changes in the filter of the provider
    /// </summary>    
    private void _tbFilter_TextChanged( object sender, EventArgs e ) {
      UpdateProviderItemsForSpecificSizeAndFilter();
    } // _tbFilter_TextChanged

    /// <summary>    
    /// handles zoom change
    /// </summary>    
    private void _tbZoom_MouseUp( object sender, MouseEventArgs e ) {
      // Releasing the slider clears the cache, resizes the cells and asks the provider again for
      // items at the new size, while dragging the slider only resizes.
      int newZoomFactor = _tbZoom.Value;
      _ImageCache.Clear();
      _lvImages.LargeImageList.ImageSize = new Size( newZoomFactor, newZoomFactor );
      UpdateProviderItemsForSpecificSizeAndFilter();
    } // _tbZoom_MouseUp

    /// <summary>    
    /// handles zoom change
    /// </summary>    
    private void _tbZoom_Scroll( object sender, EventArgs e ) {
      int newZoomFactor = _tbZoom.Value;
      // While the slider is dragged, cells resize but the item list is not reloaded until MouseUp.
      _ImageCache.Clear();
      _lvImages.LargeImageList.ImageSize = new Size( newZoomFactor, newZoomFactor );
    } // _tbZoom_Scroll

    /// <summary>
    /// adjusts location of rectangle relative to other specified rectangle!
    /// </summary>    
    private void Center( ref Rectangle rToAdjust, ref Rectangle rect ) {
      // Uses integer division. For rect (0,0,100,84) and a 100x50 rectangle, the centre is (50,42)
      // and the result is (0,17,100,50).
      Point center = new Point( rect.X + rect.Width / 2, rect.Y + rect.Height / 2 );
      Rectangle centeredRect = new Rectangle( center.X - rToAdjust.Width / 2, center.Y - rToAdjust.Height / 2, rToAdjust.Width, rToAdjust.Height );
      rToAdjust = centeredRect;
    } // Center   

    /// <summary>    
    /// bubbles the itemDrag event
    /// </summary>    
    private void HandleItemDrag( object sender, ItemDragEventArgs e ) {
      // Only drags of a ZoomableImageListViewItem are passed on; drags of other items are dropped.
      ZoomableImageListViewItem item = e.Item as ZoomableImageListViewItem;
      if( item != null ) {
        ItemDragEventArgs itemArgs = new ItemDragEventArgs( e.Button, item );
        OnItemDrag( itemArgs );
      }      
    } // HandleItemDrag    

    /// <summary>    
    /// bubbles the MouseUp event
    /// </summary>    
    private void HandleMouseUp( object sender, MouseEventArgs e ) {
      OnMouseUpInView( e );
    } // HandleMouseUp   

    /// <summary>
    /// paints an image in the listView
    /// </summary>    
    private void OnDrawItem( object sender, DrawListViewItemEventArgs e ) {
      // The text band is one font line high, doubled when the measured text is wider than the cell
      // so there is room for two lines.
      int fontHeight = _lvImages.Font.Height;

      float width = e.Graphics.MeasureString( e.Item.Text, _lvImages.Font ).Width;
      Rectangle boundsToUse = e.Bounds;
      if( width > boundsToUse.Width ) {
        fontHeight *= 2;
      }
      boundsToUse = e.Bounds;
      // A cell no taller than the text band is skipped entirely, background included; otherwise
      // the image area above the text has a positive height.
      if( boundsToUse.Height > fontHeight ) {
        // determine the text bounds
        boundsToUse = new Rectangle( e.Bounds.X, e.Bounds.Y, e.Bounds.Width, e.Bounds.Height );
        boundsToUse.Height = fontHeight;
        Rectangle textBounds = boundsToUse;

        // determine the rectangle for the image       
        Rectangle imageRect = new Rectangle( e.Bounds.X, e.Bounds.Y, e.Bounds.Width, e.Bounds.Height - fontHeight );
        Rectangle imgDrawingBounds = new Rectangle();

        // determine the text bounds
        textBounds.X = textBounds.X + 2;
        // The text band sits right under the image area and is inset by 2 pixels on each side.
        textBounds.Y = textBounds.Y + imageRect.Height;
        textBounds.Width = textBounds.Width - 4;

        /* we need to draw items by ourselves because a simple re-usage of the list view is
           not sufficient for us. the standard list view does not detect any changes in an image
           if it points to the same bitmap. updating the image in MainWindow/TypeGallery does
           not help because the image remains in the image list of the list view. */       
        e.DrawBackground();
        ZoomableImageListViewItem imageitem = e.Item as ZoomableImageListViewItem;
        Image img = null;        
        // do we have to load the image from the library?
        if( imageitem != null ) {
          // An item without an image is loaded on demand at the current zoom value when the
          // provider supports it, and the image is then read back from the item.
          if (_provider != null && imageitem.Image == null && _provider is IZoomableImageOnDemandProvider)                        
            ((IZoomableImageOnDemandProvider)_provider).LoadImageFromItem(imageitem, _tbZoom.Value);          
          // see if we have a valid image
          img = imageitem.Image;
          if( img != null ) {
            // cache image bounds                        
            GraphicsUnit unit = GraphicsUnit.Pixel;
            imgDrawingBounds = Rectangle.Truncate( img.GetBounds( ref unit ) );
            
            // gather visible image dimensions
            double ratioWidth = imgDrawingBounds.Width * 1.0 / imageRect.Width;
            // A ratio above 1 means the image is larger than the image area along that axis.
            double ratioHeight = imgDrawingBounds.Height * 1.0 / imageRect.Height;
            // the image does not fit into the visible image rectangle --> resize it to fit
            if (ratioWidth > ratioHeight && ratioWidth > 1.0) {
                // The larger ratio scales both sides and keeps the aspect: a 200x100 image in a
                // 100x84 area gives ratios of 2.0 and about 1.19, so it becomes 100x50.
                imgDrawingBounds.Width = (int)(imgDrawingBounds.Width / ratioWidth);
                imgDrawingBounds.Height = (int)(imgDrawingBounds.Height / ratioWidth);
            } else {
                if (ratioHeight > ratioWidth && ratioHeight > 1.0) {
                    imgDrawingBounds.Width = (int)(imgDrawingBounds.Width / ratioHeight);
                    imgDrawingBounds.Height = (int)(imgDrawingBounds.Height / ratioHeight);
                }
                else  {
                    // Reached when the two ratios are equal and above 1; each side is divided by
                    // its own ratio, so a 200x168 image in a 100x84 area becomes 100x84.
                    if (ratioWidth > 1.0 || ratioHeight > 1.0) {
                        imgDrawingBounds.Width = (int)(imgDrawingBounds.Width / ratioWidth);
                        imgDrawingBounds.Height = (int)(imgDrawingBounds.Height / ratioHeight);
                    }
                }
            }
            Center(ref imgDrawingBounds, ref imageRect );

            // scale image if necessary - uses cached images too
            Image imgToDraw = img;            
            // An image that fits is drawn unscaled. A scaled bitmap is built once per item and
            // reused until the zoom or the item's image changes.
            if ( (ratioWidth > 1.0 || ratioHeight > 1.0) && ( !_ImageCache.TryGetValue( imageitem, out imgToDraw ) || !ReferenceEquals( imgToDraw.Tag, img ) ) ) {
              // On a miss TryGetValue sets imgToDraw to null, but the condition then rebuilds
              // before it is used. The new bitmap replaces any older cache entry for this item.
              Bitmap scaledImg = new Bitmap(imgDrawingBounds.Width, imgDrawingBounds.Height);
              Graphics g = Graphics.FromImage( scaledImg );
              g.DrawImage( img, 0, 0, imgDrawingBounds.Width, imgDrawingBounds.Height );
              g.Dispose();
              // Ties the bitmap to its source image; the cache check above compares this Tag by
              // reference.
              scaledImg.Tag = img;
              imgToDraw = scaledImg;
              _ImageCache[ imageitem ] = imgToDraw;
            } // if
            e.Graphics.DrawImage( imgToDraw, imgDrawingBounds );            
          }
        }

        // if the item is selected, draw the two rects in a 'select - color'
        bool bTextSelected = false;
        if( ( e.State & ListViewItemStates.Selected ) != 0 ) {
          // Alpha 128 lets the image show through the highlight; the text band gets an opaque fill
          // and white text instead of black.
          Brush imgSelectedBrush = new SolidBrush(Color.FromArgb(128, 51, 153, 255));
          Brush textSelectedBrush = new SolidBrush(Color.FromArgb(255, 51, 153, 255));
          if (img != null) e.Graphics.FillRectangle( imgSelectedBrush, imgDrawingBounds );
          e.Graphics.FillRectangle( textSelectedBrush, textBounds );
          bTextSelected = true;
        }

        // draw the text
        StringFormat sf = new StringFormat() { Trimming = StringTrimming.EllipsisCharacter,
                                               Alignment = StringAlignment.Center,
                                               LineAlignment = StringAlignment.Far };

        e.Graphics.DrawString( e.Item.Text, _lvImages.Font, new SolidBrush( bTextSelected ? Color.White : Color.Black ), textBounds, sf );
      }

    } // OnDrawItem

    protected virtual void OnItemDrag( ItemDragEventArgs e )
    {
      // Calls the handlers with an argument array of the control and the event args, matching the
      // (sender, e) signature.
      if ( _ehItemDrag != null )
      {
        Object[] args = { this, e };
        _ehItemDrag.Invoke( args );
      }
    } // OnItemDrag

    protected virtual void OnMouseUpInView( MouseEventArgs e )
    {
      if ( _ehMouseUp != null )
      {
        Object[] args = { this, e };
        _ehMouseUp.Invoke( args );
      }
    } // OnMouseUpInView

    protected virtual void OnSelectedIndexChanged( SelectedItemChangeEventArgs e )
    {
      if ( _ehSelectedIndexChanged != null )
      {
        Object[] args = { this, e };
        _ehSelectedIndexChanged.Invoke( args );
      }
    } // OnSelectedIndexChanged
    
    /// <summary>
    /// Matching is case-insensitive after ToLowerInvariant. Names that start with the filter come
    /// first, names that contain it elsewhere follow, and the rest are dropped, with each group
    /// keeping the provider's order. With filter "ab", "Abc" comes before "xab" and "xyz" is not
    /// shown. An empty filter keeps every item.
    /// </summary>
    private void UpdateProviderItemsForSpecificSizeAndFilter() {
      // Without a provider the current items stay as they are.
      if( _provider != null ) {
        _lvImages.BeginUpdate();
        
        // keep items starting with filter at top...
        List<ZoomableImageListViewItem> itemsWithFilterStart = new List<ZoomableImageListViewItem>();
        List<ZoomableImageListViewItem> itemsWithFilter = new List<ZoomableImageListViewItem>();
        string stFilter = _tbFilter.Text.ToLowerInvariant();
        
        foreach ( ZoomableImageListViewItem item in _provider.GetZoomableImageListViewItems( _tbZoom.Value ) ) {
          if ( String.IsNullOrEmpty( stFilter ) )
            itemsWithFilterStart.Add( item );
          else if ( item.Text.ToLowerInvariant().StartsWith( stFilter ) )
            itemsWithFilterStart.Add( item );
          else if ( item.Text.ToLowerInvariant().IndexOf( stFilter ) >= 0 )
            itemsWithFilter.Add( item );
        }
        
        // The image list and the item list are both emptied before the refill, and
        // BeginUpdate/EndUpdate hold back redrawing until the refill is done.
        _imageList.Images.Clear();
        _lvImages.Items.Clear();
        foreach( ZoomableImageListViewItem item in itemsWithFilterStart )
          _lvImages.Items.Add( item );
        foreach ( ZoomableImageListViewItem item in itemsWithFilter )
          _lvImages.Items.Add( item );

        _lbItems.Text = String.Format( "{0} items", _lvImages.Items.Count );
        _lvImages.EndUpdate();        
      }
    } // UpdateProviderItemsForSpecificSizeAndFilter

    #endregion private methods

    #region public properties

    public string FilterText 
    {
      set { _tbFilter.Text = value; }
      get { return _tbFilter.Text; }
    } // FilterText    

    public ZoomableImageListViewItem SelectedItem
    {
      get 
      {
        // MultiSelect is off, so more than one selected item is not expected; the getter returns
        // null in that case, as it does for none.
        if ( _lvImages.SelectedItems.Count == 0 ||
             _lvImages.SelectedItems.Count > 1 )
          return null;

        return _lvImages.SelectedItems[0] as ZoomableImageListViewItem;
      }
      set
      {
        // The selection is cleared first, so null or an item that is not in the list leaves
        // nothing selected.
        _lvImages.SelectedItems.Clear();
        if( value != null && 
            value is ZoomableImageListViewItem &&
            _lvImages.Items.Contains( ( ZoomableImageListViewItem ) value ) ) {
          int index = _lvImages.Items.IndexOf( ( ZoomableImageListViewItem )value );
          _lvImages.Items[ index ].Selected = true;
        }
      }
    } // SelectedItem

    public int ZoomValue
    {
      set 
      { 
        // TrackBar throws ArgumentOutOfRangeException for values outside 16..200. Unlike releasing
        // the slider, this setter clears the cache and resizes the cells but does not ask the
        // provider for new items.
        _tbZoom.Value = value;
        _ImageCache.Clear();
        _lvImages.LargeImageList.ImageSize = new Size( value, value );
      }
      get { return _tbZoom.Value; }
    }

    #endregion public properties

    #region public methods

    /// <summary>
    /// Fills the list at once with the current filter and zoom, then repaints the child controls as
    /// well; passing null keeps the items already shown.
    /// </summary>
    public void SetZoomableImageListViewItemProvider( IZoomableImageListViewItemProvider provider ) {
      _provider = provider;
      UpdateProviderItemsForSpecificSizeAndFilter();
      Invalidate( true );
    } // SetZoomableImageListViewItemProvider

    #endregion public methods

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
      components = new System.ComponentModel.Container();
      this._imageList = new System.Windows.Forms.ImageList(this.components);
      this._tbZoom = new System.Windows.Forms.TrackBar();
      this._lbItems = new System.Windows.Forms.Label();
      this._tbFilter = new System.Windows.Forms.TextBox();
      this._pbFind = new System.Windows.Forms.PictureBox();
      this._lvImages = new ZalteVo.DoubleBufferedListView();
      this._tbZoom.BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this._pbFind)).BeginInit();
      this.SuspendLayout();
      // 
      // _imageList
      // 
      this._imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
      this._imageList.ImageSize = new System.Drawing.Size(16, 16);
      this._imageList.TransparentColor = System.Drawing.Color.Transparent;
      // 
      // _tbZoom
      // 
      this._tbZoom.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this._tbZoom.Location = new System.Drawing.Point(33, 143);
      this._tbZoom.Maximum = 200;
      this._tbZoom.Minimum = 16;
      this._tbZoom.Name = "_tbZoom";
      this._tbZoom.Size = new System.Drawing.Size(104, 45);
      this._tbZoom.TabIndex = 2;
      this._tbZoom.TickStyle = System.Windows.Forms.TickStyle.None;
      this._tbZoom.Value = 16;
      this._tbZoom.Scroll += new System.EventHandler(this._tbZoom_Scroll);
      this._tbZoom.MouseUp += new System.Windows.Forms.MouseEventHandler(this._tbZoom_MouseUp);
      // 
      // _lbItems
      // 
      this._lbItems.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this._lbItems.AutoEllipsis = true;
      this._lbItems.Location = new System.Drawing.Point(147, 146);
      this._lbItems.Name = "_lbItems";
      this._lbItems.Size = new System.Drawing.Size(113, 32);
      this._lbItems.TabIndex = 3;
      this._lbItems.Text = "n items";
      // 
      // _tbFilter
      // 
      this._tbFilter.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this._tbFilter.Location = new System.Drawing.Point(18, 2);
      this._tbFilter.Margin = new System.Windows.Forms.Padding(1, 0, 1, 0);
      this._tbFilter.Name = "_tbFilter";
      this._tbFilter.Size = new System.Drawing.Size(239, 20);
      this._tbFilter.TabIndex = 4;
      this._tbFilter.TextChanged += new System.EventHandler(this._tbFilter_TextChanged);
      // 
      // _pbFind
      // 
      this._pbFind.Location = new System.Drawing.Point(2, 2);
      this._pbFind.Margin = new System.Windows.Forms.Padding(1, 0, 1, 0);
      this._pbFind.Name = "_pbFind";
      this._pbFind.Size = new System.Drawing.Size(16, 16);
      this._pbFind.TabIndex = 7;
      this._pbFind.TabStop = false;
      // 
      // _lvImages
      // 
      this._lvImages.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this._lvImages.LargeImageList = this._imageList;
      this._lvImages.Location = new System.Drawing.Point(1, 24);
      this._lvImages.MultiSelect = false;
      this._lvImages.Name = "_lvImages";
      this._lvImages.OwnerDraw = true;
      this._lvImages.Size = new System.Drawing.Size(296, 110);
      this._lvImages.TabIndex = 5;
      this._lvImages.UseCompatibleStateImageBehavior = false;
      this._lvImages.DrawItem += OnDrawItem;
      this._lvImages.ItemDrag += HandleItemDrag;
      this._lvImages.SelectedIndexChanged += new System.EventHandler(this._lvImages_SelectedIndexChanged);
      this._lvImages.MouseUp += HandleMouseUp;      
      // 
      // ZoomableImageListView
      // 
      this.Controls.Add(this._tbFilter);
      this.Controls.Add(this._pbFind);
      this.Controls.Add(this._lbItems);
      this.Controls.Add(this._tbZoom);
      this.Controls.Add(this._lvImages);
      this.Name = "ZoomableImageListView";
      this.Size = new System.Drawing.Size(298, 178);
      this._tbZoom.EndInit();
      ((System.ComponentModel.ISupportInitialize)(this._pbFind)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();

    } // InitializeComponent

    #endregion
  }
}
