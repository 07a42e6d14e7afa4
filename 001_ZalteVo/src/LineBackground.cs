using System;
using System.Drawing;

namespace ZalteVo
{
    /// <summary>
    /// Paints the background of the current-line highlight and of collapsed fold tops. Other lines
    /// are not painted. The chosen colour is kept so overlays can read it.
    /// </summary>
    public class LineBackground : TextAreaExtension, IDisposable
    {
        private SynEdControl _control;
        private TextArea _textArea;            // The text area into which this extension is being added

        private Brush _backgroundBrush;        // Brush used to draw undecorated lines.
        private Color _backgroundColor;        // The computed color for the background. Depends on whether there is a line highlight, etc.
        private bool _bCollapsedFold;          // True if the line is a fold top on a collapsed fold.
        private bool _bDisposed;
        private Brush _lineHighlightBrush;     // Brush used to draw the background behind a line.

        public LineBackground(TextArea textArea)
        {
            _textArea = textArea;
            _control = _textArea.Owner;
            // The brushes are built from the current properties. PropertiesChanged rebuilds them.
            this.UpdateCachedGraphicObjects();
        }

        public void Dispose()
        {
            this.Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Safe to call more than once: after the first call the brushes are null and nothing
        /// further is released.
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            if (!_bDisposed)
            {
                if (_lineHighlightBrush != null)
                {
                    _lineHighlightBrush.Dispose();
                    _lineHighlightBrush = null;
                }

                if (_backgroundBrush != null)
                {
                    _backgroundBrush.Dispose();
                    _backgroundBrush = null;
                }
            }

            _bDisposed = true;
        }

        ~LineBackground()
        {
            this.Dispose(false);
        }

        public override void PaintValidLine(Graphics g, int nScreenLine, int nPhysicalLine, int nStart, int nEnd, int y)
        {
            Brush brush;

            Buffer buffer = _control.Buffer;
            // A fold start counts as collapsed when the following line is hidden. The last line is
            // excluded because it has no following line.
            _bCollapsedFold = (nPhysicalLine < buffer.LineCount - 1 && buffer.IsFoldStart(nPhysicalLine) && !_control.FoldVisibilityManager.IsLineVisible(nPhysicalLine + 1));

            int nCaretPosition = _control.CaretPosition;
            // The caret range is [nStart, nEnd), so a caret at nEnd belongs to the next line.
            // There is no highlight while text is selected or the control lacks focus.
            bool bLineHighlight = _control.Properties.LineHighlight && 
                                  nCaretPosition >= nStart && 
                                  nCaretPosition < nEnd && 
                                  _control.Selection.Length == 0 && 
                                  _control.ContainsFocus;
            // The current-line highlight takes priority over collapsed-fold styling.
            if (bLineHighlight)
            {
                _backgroundColor = _control.Properties.LineHighlightColor;
                brush = _lineHighlightBrush;
            }
            else if (_bCollapsedFold)
            {
                _backgroundColor = _control.Properties.FoldLineStyle.BackgroundColor;
                brush = _control.Properties.FoldLineStyle.BackgroundBrush;
            }
            else
            {
                // For plain lines only the colour is recorded. The fill below is skipped, so
                // whatever is already drawn stays visible.
                _backgroundColor = _control.Properties.SyntaxStyles[(int)Token.NULL].BackgroundColor;
                brush = _backgroundBrush;
            }

            if (bLineHighlight || _bCollapsedFold)
            {
                // Fills the full text-area width for one line height, starting at y.
                g.FillRectangle(brush, 0, y, _textArea.Width, _textArea.LineHeight);
            }
        }

        public override void PropertiesChanged()
        {
            this.UpdateCachedGraphicObjects();
        }

        /// <summary>
        /// The old brushes are disposed before new ones are created, so repeated property changes
        /// do not pile up GDI brushes.
        /// </summary>
        private void UpdateCachedGraphicObjects()
        {
            if (_lineHighlightBrush != null)
            {
                _lineHighlightBrush.Dispose();
                _lineHighlightBrush = null;
            }

            if (_backgroundBrush != null)
            {
                _backgroundBrush.Dispose();
                _backgroundBrush = null;
            }

            _lineHighlightBrush = new SolidBrush(_control.Properties.LineHighlightColor);
            _backgroundBrush = new SolidBrush(_control.Properties.SyntaxStyles[(int)Token.NULL].BackgroundColor);
        }

        /// <summary>
        /// Useful to clients who want to overlay stuff on top of this extension. Can be transparent.
        /// </summary>

        public Color BackgroundColor
        {
            get
            {
                return _backgroundColor;
            }
        }

        /// <summary>
        /// True if the current line is the top of a collapsed fold.
        /// </summary>

        public bool CollapsedFold
        {
            get
            {
                return _bCollapsedFold;
            }
        }
    }
}
