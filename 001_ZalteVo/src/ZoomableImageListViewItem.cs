using System;
using System.Windows.Forms;
using System.Drawing;

namespace ZalteVo
{
  /// <summary>
  /// Text and tag are passed to ListViewItem as well. The image is kept separately and is read by
  /// the owner-drawn list.
  /// </summary>
  public class ZoomableImageListViewItem : ListViewItem
  {
    private Image _image;
    private String _text;
    private Object _tag;

    /// <summary>
    /// Constructor of ZoomableImageListViewItem
    /// </summary>
    /// <param name="tag">tag given to ZoomableImageListView.Tag</param>
    /// <param name="text">text of ZoomableImageListViewItem</param>
    /// <param name="image">image of ZoomableImageListViewItem</param>
    public ZoomableImageListViewItem( Object tag, String text, Image image ) : base( text ) {            
      _tag = tag;
      _text = text;
      _image = image;
      
      Tag = tag;
    } // ZoomableImageListViewItem

    public Image Image {
      get { return _image; }
      // A null image leaves the item open to loading on demand at draw time.
      set { _image = value; }        
    } // Image
  }
}
