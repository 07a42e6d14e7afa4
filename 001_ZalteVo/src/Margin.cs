/*
 * Draws the strip left of an editor's text area, one screen line at a time. For each line it
 * paints extension layers, fold markers, a bracket-range highlight and line numbers. It also draws
 * a border line whose pen depends on whether the owner has focus. The owning SynEdControl supplies
 * line height, the chunk cache, the buffer and the colour properties. Setting Owner builds cached
 * brushes, pens and a native font handle from those properties, and PropertiesChanged and
 * ZoomFactorChanged rebuild them while the handle is alive. Keys and window messages that arrive
 * here are passed on to the owner. Painting returns early until an owner is set.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using _3S.CoDeSys.PInvoke;
using TextRenderer = ZalteVo.SynEd.TextRenderer;

namespace ZalteVo
{
	/// <summary>
	/// The margin shown left from the text area.
	/// </summary>
	public class Margin : UserControl
	{
		/// <summary>
		/// Margin that is visible if no fold marker is painted.
		/// </summary>
		public int CollapsedWidth
		{
			get
			{
				// Only the decoration width is zoomed. Example at zoom 1: 12 + 16 + 3 = 31 pixels.
				return FOLD_MARKER_SIZE + DecorationWidth + 3;
			}
		}

		/// <summary>
		/// Width of margin including fold markers and line numbers.
		/// </summary>
		public int ExpandedWidth
		{
			get
			{
				// Before a handle exists it returns a fixed 10 instead of measuring. Afterwards it
				// adds the drawn width of a five-digit string in the margin font.
				if (!IsHandleCreated)
				{
					return 10;
				}

				using (Graphics g = CreateGraphics())
				{
					return CollapsedWidth + TextRenderer.GetWidth(g, _fontHandle, "12345");
				}
			}
		}

		public int DecorationWidth
		{
			get
			{
				// The zoomed size is truncated. Example: 16 * 1.1 = 17.6 gives 17.
				return (int)(DECORATION_SIZE * _owner.ZoomFactor);
			}
		}

		public int FoldMarkerSize
		{
			get
			{
				return (int)(FOLD_MARKER_SIZE * _owner.ZoomFactor);
			}
		}

		public TextAreaExtension[] Extensions
		{
			get
			{
				return _extensionMgr.Extensions;
			}
		}

		internal SynEdControl Owner
		{
			get
			{
				return _owner;
			}
			set
			{
				_owner = value;
				UpdateCachedGraphicObjects();
			}
		}

		/// <summary>
		/// Editor that supplies metrics, the buffer and colours. Painting and input forwarding skip
		/// their work while it is null.
		/// </summary>
		SynEdControl _owner;
		/// <summary>
		/// Makes Dispose run its cleanup and base.Dispose only on the first call.
		/// </summary>
		private bool _bDisposed;

		// Handle re-creation might have strange side effects if we allowed calling Repaint
		// after having destroyed the native window.
		// This was happening on Windows XP.
		private bool _bHandleDestroyed;
		/// <summary>
		/// Holds the layered extensions that draw each line and answer tooltip queries.
		/// </summary>
		private ExtensionManager _extensionMgr = new ExtensionManager();
		Brush _backBrush;
		Brush _bracketHighlightBrush;
		private Pen _forePen;
		private Pen _focusBorderPen;
		private Pen _noFocusBorderPen;
		/// <summary>
		/// Native font created from _font. It is deleted through Gdi32 whenever it is replaced or
		/// the control is disposed.
		/// </summary>
		private IntPtr _fontHandle;
		private Font _font;
		private const int FOLD_MARKER_SIZE = 12;
		/// <summary>
		/// Fold markers are painted starting with this x position.
		/// </summary>
		private const float FOLD_MARKER_START_PAINT_POS = 2;
		/// <summary>
		/// Fold markers are painted with this width.
		/// </summary>
		private const int FOLD_MARKER_PAINT_WIDTH = 8;
		private const int DECORATION_SIZE = 16;
		private System.ComponentModel.IContainer components = null;
		private ToolTip _toolTip;

		public Margin()
		{
			InitializeComponent();
			// TabStop false keeps the margin out of the tab order. The styles make it paint
			// itself, double buffered.
			TabStop = false;
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.UserPaint, true);
		}

		/// <summary>
		/// Calls Invalidate.
		/// </summary>
		public void Repaint()
		{
			this.Invalidate();
		}

		public void Repaint(int x, int y, int nWidth, int nHeight)
		{
			// Clipped to the margin as on Windows; Mono would pass a rectangle above it to OnPaint.
			Invalidate(Rectangle.Intersect(new Rectangle(x, y, nWidth, nHeight), ClientRectangle));
		}

		public void AddExtension(TextAreaExtension extension)
		{
			// Adds to layer 0. Every add and remove repaints the whole margin.
			_extensionMgr.AddExtension(0, extension);
			Repaint();
		}

		public void AddExtension(int nLayer, TextAreaExtension extension)
		{
			_extensionMgr.AddExtension(nLayer, extension);
			Repaint();
		}

		public void RemoveExtension(TextAreaExtension extension)
		{
			_extensionMgr.RemoveExtension(extension);
			Repaint();
		}

		public string GetToolTipText(MouseEventArgs e)
		{
			return _extensionMgr.GetToolTipText(e.X, e.Y);
		}

		protected override void Dispose(bool bDisposing)
		{
			// Releases each cached brush, pen and font handle and sets it to null.
			if (!_bDisposed)
			{
				if (bDisposing && (components != null))
				{
					components.Dispose();
				}
				if (_toolTip != null)
				{
					_toolTip.Dispose();
					_toolTip = null;
				}
				if (_backBrush != null)
				{
					_backBrush.Dispose();
					_backBrush = null;
				}
				if (_bracketHighlightBrush != null)
				{
					_bracketHighlightBrush.Dispose();
					_bracketHighlightBrush = null;
				}
				if (_forePen != null)
				{
					_forePen.Dispose();
					_forePen = null;
				}
				if (_focusBorderPen != null)
				{
					_focusBorderPen.Dispose();
					_focusBorderPen = null;
				}
				if (_noFocusBorderPen != null)
				{
					_noFocusBorderPen.Dispose();
					_noFocusBorderPen = null;
				}
				if (_fontHandle != IntPtr.Zero)
				{
					Gdi32.DeleteObject(_fontHandle);
					_fontHandle = IntPtr.Zero;
				}
				base.Dispose(bDisposing);
			}
			_bDisposed = true;
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			// Passes keys typed while the margin has focus to the editor. This is skipped once the
			// margin is disposed.
			if (_owner != null && !IsDisposed)
			{
				_owner.HandleKeyDown(e);
			}
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			base.OnKeyPress(e);
			if (_owner != null && !IsDisposed)
			{
				_owner.HandleKeyPress(e);
			}
		}

		protected override void WndProc(ref Message m)
		{
			// The base class handles each message first, then the owner sees it.
			base.WndProc(ref m);
			if (_owner != null)
			{
				_owner.HandleWndProc(ref m);
			}
		}

		protected override bool IsInputChar(char c)
		{
			// Returning true sends every character to OnKeyPress instead of dialog processing.
			return true;
		}

		protected override bool IsInputKey(Keys key)
		{
			// For Escape, Tab and Return, both listed key values follow the owner's matching
			// Accepts flag. With no owner, or for any other key, the result is true.
			switch (key)
			{
				case Keys.Escape:
				case Keys.Escape | Keys.RButton | Keys.Back | Keys.ShiftKey | Keys.Shift:
					if (_owner != null)
					{
						return _owner.AcceptsEscape;
					}
					return true;

				case Keys.Tab:
				case Keys.Tab | Keys.Back | Keys.Shift:
					if (_owner != null)
					{
						return _owner.AcceptsTab;
					}
					return true;

				case Keys.Return:
				case Keys.Return | Keys.MButton | Keys.Back | Keys.Shift:
					if (_owner != null)
					{
						return _owner.AcceptsEnter;
					}
					return true;
			}

			return true;
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			// Skipped while the owner has no handle or its DuringUpdateScrollBars flag is set.
			if (_owner != null && _owner.IsHandleCreated && !_owner.DuringUpdateScrollBars)
			{
				_owner.RecalculateVisibleLines();
				_owner.RecalculateLastPhysicalLine();
				_owner.PropertiesChanged();
				_owner.SetScrollBarsInitialized();
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (_owner == null)
			{
				return;
			}
			e.Graphics.FillRectangle(_backBrush, e.ClipRectangle);

			int nLineHeight = _owner.TextArea.LineHeight;
			int nStartLine = e.ClipRectangle.Y / nLineHeight;
			int nEndLine = (e.ClipRectangle.Y + e.ClipRectangle.Height - 1) / nLineHeight;
			int y = e.ClipRectangle.Y - (e.ClipRectangle.Y % nLineHeight);

			// Chunks up to the last painted line must be valid before PaintLine reads LineInfo,
			// which it asserts.
			_owner.ChunkCache.UpdateChunksUpTo(nEndLine);

			// Paint background.
			e.Graphics.FillRectangle(
				_backBrush,
				Width - DecorationWidth,
				0,
				DecorationWidth,
				Height);

			for (int i = nStartLine; i <= nEndLine; ++i)
			{
				PaintLine(e.Graphics, i, y);
				y += nLineHeight;
			}

			// The border is drawn 2 pixels left of the decoration strip, with a different pen
			// depending on the owner's focus.
			int nBorderX = 2;
			if (_owner.ContainsFocus)
			{
				e.Graphics.DrawLine(
					_focusBorderPen,
					Width - nBorderX - DecorationWidth,
					0,
					Width - nBorderX - DecorationWidth,
					Height);
			}
			else
			{
				e.Graphics.DrawLine(
					_noFocusBorderPen,
					Width - nBorderX - DecorationWidth,
					0,
					Width - nBorderX - DecorationWidth,
					Height);
			}
		}

		private void PaintLine(Graphics g, int nLine, int y)
		{
			// Screen lines past the cached line info are left as background.
			if (nLine >= _owner.ChunkCache.LineInfo.Length)
			{
				return;
			}

			Buffer buffer = _owner.Buffer;
			int nLineHeight = _owner.TextArea.LineHeight;
			LineInfo lineInfo = _owner.ChunkCache.LineInfo[nLine];
			Debug.Assert(lineInfo.ChunksValid);
			int nPhysicalLine = lineInfo.PhysicalLine;

			// A physical line of -1 marks a screen line with no buffer line. Extensions paint it
			// as invalid, and nothing else is drawn on it.
			if (nPhysicalLine == -1)
			{
				_extensionMgr.PaintInvalidLine(g, nLine, y);
			}
			else
			{
				// Valid lines give extensions the decoration strip's x range, from Width -
				// DecorationWidth to Width - 1.
				int nDecStart = Width - DecorationWidth;
				int nDecEnd = Width - 1;
				_extensionMgr.PaintValidLine(g, nLine, nPhysicalLine, nDecStart, nDecEnd, y);
			}

			if (nPhysicalLine == -1)
			{
				return;
			}

			// Start of fold region?
			if (lineInfo.FirstSubregion && nPhysicalLine != buffer.LineCount - 1 && buffer.IsFoldStart(nPhysicalLine))
			{
				// Draw plus square.

				// Background rectangle.
				g.DrawRectangle(
					_forePen,
					FOLD_MARKER_START_PAINT_POS,
					y + (nLineHeight - 8 * _owner.ZoomFactor) / 2,
					8 * _owner.ZoomFactor,
					8 * _owner.ZoomFactor);

				// Minus sign: "-".
				g.DrawLine(
					_forePen,
					FOLD_MARKER_START_PAINT_POS,
					y + nLineHeight / 2,
					FOLD_MARKER_START_PAINT_POS + 8 * _owner.ZoomFactor,
					y + nLineHeight / 2);

				// Vertical line of plus sign: "|".
				if (!_owner.FoldVisibilityManager.IsLineVisible(nPhysicalLine + 1))
				{
					// The vertical stroke appears only when the next physical line is hidden. A
					// collapsed region therefore shows a plus, and an expanded one a minus.
					g.DrawLine(
						_forePen,
						FOLD_MARKER_START_PAINT_POS + 8 * _owner.ZoomFactor / 2,
						y + (nLineHeight - 8 * _owner.ZoomFactor) / 2,
						FOLD_MARKER_START_PAINT_POS + 8 * _owner.ZoomFactor / 2,
						y + (nLineHeight + 8 * _owner.ZoomFactor) / 2);
				}
			}
			else if (_owner.Properties.MarginBracketHighlight)
			{
				// Start and end line of the highlighted matching brackets.
				int nBracketStartLine = _owner.BracketLine;
				// The highlight is shown only on physical lines between the bracket line and the
				// caret line, in either order.
				int nBracketEndLine = _owner.CaretLine;
				// Highlight the matching brackets if this line lies between them.
				if (_owner.BracketHighlightVisible
					&& nPhysicalLine >= Math.Min(nBracketEndLine, nBracketStartLine)
					&& nPhysicalLine <= Math.Max(nBracketEndLine, nBracketStartLine))
				{
					// We need to sort the lines by their screen lines because
					// FindScreenLineByOffset will return the topmost visible line
					// for collapsed lines.
					int nCaretScreenLine = nBracketEndLine <= _owner.LastPhysicalLine ? _owner.FindScreenLineByOffset(_owner.CaretPosition) : int.MaxValue;
					int nBracketScreenLine = nBracketStartLine <= _owner.LastPhysicalLine ? _owner.ChunkCache.FindScreenLineByOffset(nBracketStartLine, _owner.BracketPosition) : int.MaxValue;
					// Ends beyond LastPhysicalLine get int.MaxValue and so sort last. After the
					// swap, nCaretScreenLine is always the upper screen line.
					if (nCaretScreenLine > nBracketScreenLine)
					{
						int nTemp = nCaretScreenLine;
						nCaretScreenLine = nBracketScreenLine;
						nBracketScreenLine = nTemp;
					}

					// Nothing is drawn when both ends share one screen line. Otherwise the upper
					// end, the lower end and the lines between get strokes that join into one
					// bracket shape.
					if (nBracketScreenLine != nCaretScreenLine)
					{
						if (nLine == nCaretScreenLine)
						{
							// Draw "+" shape.
							g.FillRectangle(_bracketHighlightBrush, 5, y + nLineHeight / 2, 5, 2);
							g.FillRectangle(_bracketHighlightBrush, 5, y + nLineHeight / 2, 2, nLineHeight / 2);
						}
						else if (nLine == nBracketScreenLine)
						{
							// Draw "7" shape.
							g.FillRectangle(_bracketHighlightBrush, 5, y, 2, nLineHeight / 2);
							g.FillRectangle(_bracketHighlightBrush, 5, y + nLineHeight / 2, 5, 2);
						}
						else if (nLine > nCaretScreenLine && nLine < nBracketScreenLine)
						{
							// Draw "|" shape.
							g.FillRectangle(_bracketHighlightBrush, 5, y, 2, nLineHeight);
						}
					}
				}
			}

			// Numbers are 1-based and drawn only on a line's first subregion, so a physical line
			// spread over several screen lines is numbered once.
			if (lineInfo.FirstSubregion && _owner.Properties.MarginLineNumbers)
			{
				string str = (nPhysicalLine + 1).ToString();
				// Alignment is fixed to Right, so the offset is ExpandedWidth - CollapsedWidth -
				// 1. Example: 71 - 31 - 1 = 39, so text is placed at x = 12 + 39 = 51.
				Alignment alignment = Alignment.Right;
				int nMirrorAdjust;
				switch (alignment)
				{
					case Alignment.Left:
						nMirrorAdjust = 0;
						break;
					case Alignment.Center:
						nMirrorAdjust = (ExpandedWidth - CollapsedWidth) / 2;
						break;
					case Alignment.Right:
					default:
						nMirrorAdjust = ExpandedWidth - CollapsedWidth - 1;
						break;
				}
				// The caret line uses the highlight colour only when that option is on and the
				// selection is empty.
				bool bHighlightCurrentLine =
					_owner.Properties.MarginHighlightCurrentLine
					&& _owner.Selection.Length == 0;
				Color color = nPhysicalLine == _owner.CaretLine && bHighlightCurrentLine
					? _owner.Properties.MarginHighlightColor
					: _owner.Properties.MarginForegroundColor;

				TextRenderer.Draw(
					g,
					FOLD_MARKER_SIZE + nMirrorAdjust,
					y,
					alignment,
					_fontHandle,
					color,
					str
				);
			}
		}

		protected override void OnHandleDestroyed(EventArgs e)
		{
			// This flag is never reset in this class, so later property and zoom changes stop
			// rebuilding resources.
			_bHandleDestroyed = true;
			base.OnHandleDestroyed(e);
		}

		internal void PropertiesChanged()
		{
			// Rebuilds the cached objects, notifies every extension, then repaints, but only while
			// a live handle exists.
			if (IsHandleCreated && !_bHandleDestroyed)
			{
				UpdateCachedGraphicObjects();
				TextAreaExtension[] extensions = Extensions;
				for (int n = 0; n < extensions.Length; ++n)
				{
					extensions[n].PropertiesChanged();
				}
				Repaint();
			}
		}

		internal void ZoomFactorChanged()
		{
			if (IsHandleCreated && !_bHandleDestroyed)
			{
				// Rebuilds only the cached objects and does not repaint.
				UpdateCachedGraphicObjects();
			}
		}

		private void UpdateCachedGraphicObjects()
		{
			// Each old GDI object is disposed before being replaced, so repeated rebuilds do not
			// accumulate them. This needs _owner to be non-null.
			if (_backBrush != null)
			{
				_backBrush.Dispose();
				_backBrush = null;
			}
			if (_bracketHighlightBrush != null)
			{
				_bracketHighlightBrush.Dispose();
				_bracketHighlightBrush = null;
			}
			if (_forePen != null)
			{
				_forePen.Dispose();
				_forePen = null;
			}
			if (_focusBorderPen != null)
			{
				_focusBorderPen.Dispose();
				_focusBorderPen = null;
			}
			if (_noFocusBorderPen != null)
			{
				_noFocusBorderPen.Dispose();
				_noFocusBorderPen = null;
			}

			_backBrush = new SolidBrush(_owner.Properties.MarginBackgroundColor);
			_bracketHighlightBrush = new SolidBrush(_owner.Properties.MarginBracketHighlightColor);
			_forePen = new Pen(_owner.Properties.MarginForegroundColor, 1);
			_focusBorderPen = new Pen(_owner.Properties.MarginFocusBorderColor, 2);
			_noFocusBorderPen = new Pen(_owner.Properties.MarginNoFocusBorderColor, 2);
			if (_fontHandle != IntPtr.Zero)
			{
				Gdi32.DeleteObject(_fontHandle);
				_fontHandle = IntPtr.Zero;
			}
			// The Font is kept with the HFONT in _fontHandle: under Mono the handle is the Font's own.
			_font = new Font(_owner.Properties.MarginFont, _owner.Properties.ZoomedMarginFontSize, _owner.Properties.MarginFontStyle);
			_fontHandle = _font.ToHfont();
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this._toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Name = "Margin";
		}
	}
}
