/*
 * Paints a marker over each tab and space in a line while the editor's whitespace view is on: an
 * arrow for a tab and a bullet for a space, each centred in that character's cell. The brush and
 * font come from the control's properties at construction and are rebuilt by PropertiesChanged.
 * Dispose releases them once, guarded by a flag.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ZalteVo
{
  public class WhitespaceExtension : TextAreaExtension, IDisposable
  {
    #region Private fields

    /// <summary>
    /// Its colour comes from MarginFocusBorderColor, and it is recreated whenever the properties
    /// change.
    /// </summary>
    private Brush _brush;
    private SynEdControl _control;
    private bool _disposed;
    private Font _font;
    private StringFormat _stringFormat;
    private TextArea _textArea;

    #endregion Private fields

    #region .CTOR

    public WhitespaceExtension(TextArea textArea)
    {
      _textArea = textArea;
      _control = _textArea.Owner;
      _brush = new SolidBrush(_control.Properties.MarginFocusBorderColor);
      _font = new Font(FontFamily.GenericMonospace, _control.Properties.ZoomedFontSize);
      _stringFormat = new StringFormat();
      _stringFormat.Alignment = StringAlignment.Center;
      _stringFormat.LineAlignment = StringAlignment.Center;
    } // .CTOR

    #region IDisposable implementation

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    } // Dispose

    /// <summary>
    /// The _disposed flag makes a second call do nothing further.
    /// </summary>
    protected virtual void Dispose(bool bDisposing)
    {
      if( !_disposed )
      {
        if( _brush != null )
        {
          _brush.Dispose();
          _brush = null;
        }

        if( _font != null )
        {
          _font.Dispose();
          _font = null;
        }
      }

      _disposed = true;
    } // Dispose

    ~WhitespaceExtension()
    {
      Dispose(false);
    } // ~WhitespaceExtension

    #endregion IDisposable implementation

    #endregion .CTOR

    public override void PaintValidLine(Graphics g, int nScreenLine, int nPhysicalLine, int nStart, int nEnd, int y)
    {
      if( _control.Properties.ViewWhitespace )
      {
        string stCurLine = _control.Buffer.GetLineText( nPhysicalLine );
        // The whole physical line is scanned regardless of nStart and nEnd. Characters that are
        // not visible are painted above the view, where OffsetToXY places them, so they do not show.
        for( int nCharIndex = 0; nCharIndex < stCurLine.Length; nCharIndex++ )
        {
          switch ( stCurLine[ nCharIndex ] )
          {
            case '\t':
            case ' ':
              {
                // The cell bounds come from the screen positions of this character and the next
                // one. The X distance between them is the width the character takes, so a tab's
                // arrow is centred across the tab's whole expanded width. OffsetToXY returns
                // object, and a marker is drawn only when both results are Points.
                object curChar = _control.OffsetToXY( nPhysicalLine, nCharIndex );
                object nextChar = _control.OffsetToXY( nPhysicalLine, nCharIndex + 1 );

                if( curChar != null && curChar is Point &&
                    nextChar != null && nextChar is Point )
                {
                  int x1 = ( ( Point ) curChar ).X;
                  int y1 = ( ( Point ) curChar ).Y;
                  int x2 = ( ( Point ) nextChar ).X;
                  int y2 = ( ( Point )nextChar ).Y;
                  string charVal = stCurLine[ nCharIndex ] == '\t' ? "→" : "•";
                  // The cell's top is the Y of the character's own position rather than the y
                  // parameter, and its height is the text area's line height.
                  g.DrawString( charVal,
                                System.Drawing.SystemFonts.DefaultFont,
                                _brush,
                                new RectangleF( x1, y1, x2 - x1, _textArea.LineHeight ),
                                _stringFormat);
                }
              }
              break;
          } // switch
        } // for
      }
    } // PaintValidLine

    /// <summary>
    /// Disposes the old brush and font before building new ones from the current properties, so a
    /// colour change shows on the next paint.
    /// </summary>
    public override void PropertiesChanged()
    {
      if( _brush != null )
      {
        _brush.Dispose();
        _brush = null;
      }

      if( _font != null )
      {
        _font.Dispose();
        _font = null;
      }

      _brush = new SolidBrush(_control.Properties.MarginFocusBorderColor);
      _font = new Font(FontFamily.GenericMonospace, _control.Properties.ZoomedFontSize);
    } // PropertiesChanged
  }
}
