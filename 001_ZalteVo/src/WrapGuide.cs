/*
 * Draws a vertical guide at the wrap margin on each screen line, and shows the maximum line length
 * as a tooltip when the pointer is near it. The guide appears only when the editor is not wrapping
 * to its width, a non-zero wrap margin is set and the guide is turned on. Its pen follows
 * WrapGuideColor and is rebuilt when the properties change.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ZalteVo
{
  public class WrapGuide : TextAreaExtension, IDisposable
  {
    #region private fields

    private bool _bDisposed;
    private SynEdControl _control;
    private TextArea _textArea;
    private Pen _wrapGuidePen;

    #endregion private fields

    #region .CTOR

    public WrapGuide(TextArea textArea)
    {
      _textArea = textArea;
      _control = _textArea.Owner;

      _wrapGuidePen = new Pen(_control.Properties.WrapGuideColor);
    } // .CTOR

    #region IDisposable implementation

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    } // Dispose

    protected virtual void Dispose(bool bDisposing)
    {
      if( !_bDisposed )
      {
        if( _wrapGuidePen != null )
        {
          _wrapGuidePen.Dispose();
          _wrapGuidePen = null;
        }
      }     
      _bDisposed = true;
    } // Dispose

    ~WrapGuide()
    {
      Dispose(false);
    } // ~WrapGuide

    #endregion IDisposable implementation
    
    #endregion .CTOR

    #region methods

    public override string GetToolTipText(int x, int y)
    {
      if( !_control.WrapToWidth && _control.WrapMargin != 0 && _control.Properties.WrapGuide )
      {
        // The test |x - margin| < 5 accepts positions up to 4 pixels either side of the guide;
        // with HorizontalOffset 0 and WrapMargin 600, any x from 596 to 604 shows the tooltip.
        int margin = _control.HorizontalOffset + _control.WrapMargin;
        if( Math.Abs( x - margin ) < 5 )
          return _control.Properties.MaxLineLength.ToString();
      }

      return null;
    } // GetToolTipText

    public override void PaintInvalidLine(Graphics g, int nScreenLine, int y)
    {
      if( !_control.WrapToWidth && _control.WrapMargin != 0 && _control.Properties.WrapGuide )
      {
        // Each call draws one segment, LineHeight tall, starting at y, so painting all the lines
        // joins the segments into one continuous line.
        int margin = _control.HorizontalOffset + _control.WrapMargin;              
        g.DrawLine( _wrapGuidePen, margin, y, margin, y + _textArea.LineHeight );
      }
    } // PaintInvalidLine
    
    public override void PaintValidLine(Graphics g, int nScreenLine, int nPhysicalLine, int nStart, int nEnd, int y)
    {
      // Valid and invalid lines get the same segment, so the guide does not depend on whether a
      // line holds text.
      PaintInvalidLine(g, nScreenLine, y);
    } // PaintValidLine

    public override void PropertiesChanged()
    {
      if( _wrapGuidePen != null )
      {
        _wrapGuidePen.Dispose();
        _wrapGuidePen = null;
      }

      _wrapGuidePen = new Pen(_control.Properties.WrapGuideColor);
    } // PropertiesChanged

    #endregion methods

  }
}
