using System;
using System.Drawing;
using System.Windows.Forms;
using TextRenderer = ZalteVo.SynEd.TextRenderer;

namespace ZalteVo
{
	/// <summary>
	/// The area right of the margin that paints the text: each visible screen line from the chunk
	/// cache, below it the extensions in the order of their layers, above it the bracket
	/// highlight and the caret.
	/// </summary>
	public class TextArea : UserControl, ITabExpander
	{
		SynEdControl _owner;
		private bool _bDisposed;
		// As in the margin: no repaint after the native window is gone.
		private bool _bHandleDestroyed;
		private ExtensionManager _extensionMgr = new ExtensionManager();
		private ToolTip _toolTip = new ToolTip();
		private int _nLineHeight;
		private float _fLineHeightFontSize;
		private string _stLineHeightFont;

		public TextArea()
		{
			TabStop = true;
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.UserPaint, true);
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
				// The extensions read the owner's properties as they are made.
				_extensionMgr.AddExtension((int)TextAreaLayer.LineBackground, new LineBackground(this));
				_extensionMgr.AddExtension((int)TextAreaLayer.BelowSelection, new Mark(this));
				_extensionMgr.AddExtension((int)TextAreaLayer.Selection, new PaintSelection(this));
				_extensionMgr.AddExtension((int)TextAreaLayer.WrapGuide, new WrapGuide(this));
				_extensionMgr.AddExtension((int)TextAreaLayer.BelowMostExtensions, new IndentationGuideExtension(this));
				_extensionMgr.AddExtension((int)TextAreaLayer.Whitespace, new WhitespaceExtension(this));
			}
		}

		/// <summary>
		/// The height of a screen line: that of the text font at the current zoom.
		/// </summary>
		public int LineHeight
		{
			get
			{
				Properties properties = _owner.Properties;
				if (_nLineHeight == 0 || _fLineHeightFontSize != properties.ZoomedFontSize || _stLineHeightFont != properties.Font)
				{
					_fLineHeightFontSize = properties.ZoomedFontSize;
					_stLineHeightFont = properties.Font;
					using (Font font = new Font(_stLineHeightFont, _fLineHeightFontSize))
					{
						_nLineHeight = font.Height;
					}
				}
				return _nLineHeight;
			}
		}

		public TextAreaExtension[] Extensions
		{
			get
			{
				return _extensionMgr.Extensions;
			}
		}

		public void Repaint()
		{
			Repaint(0, 0, Width, Height);
		}

		/// <summary>
		/// The rectangle is clipped to the area, as Windows does (a range from screen line -1, a
		/// line out of view, starts above it); Mono would hand it to the paint unclipped.
		/// </summary>
		public void Repaint(int x, int y, int nWidth, int nHeight)
		{
			Invalidate(Rectangle.Intersect(new Rectangle(x, y, nWidth, nHeight), ClientRectangle));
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

		/// <summary>
		/// Tab stops lie every TabSize characters from the start of the text: with a tab width of
		/// 28 pixels, a tab at x 30 ends at 56.
		/// </summary>
		public int GetNextTabStop(int x, int nTabOffset)
		{
			int nTabWidth = Math.Max(1, _owner.TabWidth);
			return (x / nTabWidth + 1) * nTabWidth;
		}

		internal void PropertiesChanged()
		{
			if (IsHandleCreated && !_bHandleDestroyed)
			{
				foreach (TextAreaExtension extension in Extensions)
				{
					extension.PropertiesChanged();
				}
				Repaint();
			}
		}

		protected override void Dispose(bool bDisposing)
		{
			if (!_bDisposed)
			{
				foreach (TextAreaExtension extension in Extensions)
				{
					if (extension is IDisposable)
					{
						((IDisposable)extension).Dispose();
					}
				}
				_toolTip.Dispose();
				base.Dispose(bDisposing);
			}
			_bDisposed = true;
		}

		protected override void OnHandleDestroyed(EventArgs e)
		{
			_bHandleDestroyed = true;
			base.OnHandleDestroyed(e);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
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
			base.WndProc(ref m);
			if (_owner != null)
			{
				_owner.HandleWndProc(ref m);
			}
		}

		protected override bool IsInputChar(char c)
		{
			return true;
		}

		/// <summary>
		/// Escape, Tab and Return reach the editor as far as it accepts them; all other keys do.
		/// </summary>
		protected override bool IsInputKey(Keys key)
		{
			switch (key & ~Keys.Shift)
			{
				case Keys.Escape:
					return _owner == null || _owner.AcceptsEscape;
				case Keys.Tab:
					return _owner == null || _owner.AcceptsTab;
				case Keys.Return:
					return _owner == null || _owner.AcceptsEnter;
			}
			return true;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			string stToolTip = _extensionMgr.GetToolTipText(e.X, e.Y);
			if (stToolTip != _toolTip.GetToolTip(this))
			{
				_toolTip.SetToolTip(this, stToolTip);
			}
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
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
			Properties properties = _owner.Properties;
			using (Brush backBrush = new SolidBrush(properties.SyntaxStyles[(int)Token.NULL].BackgroundColor))
			{
				e.Graphics.FillRectangle(backBrush, e.ClipRectangle);
			}

			int nLineHeight = LineHeight;
			int nStartLine = e.ClipRectangle.Y / nLineHeight;
			int nEndLine = (e.ClipRectangle.Y + e.ClipRectangle.Height - 1) / nLineHeight;
			_owner.ChunkCache.UpdateChunksUpTo(nEndLine);
			for (int i = nStartLine, y = nStartLine * nLineHeight; i <= nEndLine; i++, y += nLineHeight)
			{
				PaintLine(e.Graphics, i, y);
			}

			if (_owner.BracketHighlightVisible && properties.BracketHighlight && _owner.BracketLine <= _owner.LastPhysicalLine)
			{
				// A frame around the bracket that matches the one at the caret.
				Point pt = _owner.OffsetToXY(_owner.BracketLine, _owner.BracketPosition);
				int nRight = _owner.OffsetToXY(_owner.BracketLine, _owner.BracketPosition + _owner.BracketLength).X;
				using (Pen pen = new Pen(properties.BracketHighlightColor))
				{
					e.Graphics.DrawRectangle(pen, pt.X, pt.Y, Math.Max(1, nRight - pt.X - 1), nLineHeight - 1);
				}
			}

			if (_owner.ContainsFocus && _owner.CaretBlinkOn && _owner.FindScreenLineByOffset(_owner.CaretPosition) != -1)
			{
				// A bar before the character, or a bar under it when overwriting.
				Point pt = _owner.OffsetToXY(_owner.CaretPosition);
				using (Brush caretBrush = new SolidBrush(properties.CaretColor))
				{
					if (_owner.Overwrite || properties.BlockCaret)
					{
						e.Graphics.FillRectangle(caretBrush, pt.X, pt.Y + nLineHeight - 2, Math.Max(2, _owner.CharWidth), 2);
					}
					else
					{
						e.Graphics.FillRectangle(caretBrush, pt.X, pt.Y, 2, nLineHeight);
					}
				}
			}

			if (_owner.DndCaret >= 0 && _owner.FindScreenLineByOffset(_owner.DndCaret) != -1)
			{
				Point pt = _owner.OffsetToXY(_owner.DndCaret);
				e.Graphics.DrawLine(Pens.Gray, pt.X, pt.Y, pt.X, pt.Y + nLineHeight - 1);
			}

			// The widths of the lines just painted give the range of the horizontal scroll bar.
			// Showing or hiding it resizes this area, which must not happen within its paint.
			BeginInvoke(new MethodInvoker(_owner.UpdateMaxHorizontalScrollWidth));
		}

		private void PaintLine(Graphics g, int nLine, int y)
		{
			if (nLine >= _owner.ChunkCache.LineInfo.Length)
			{
				return;
			}

			LineInfo lineInfo = _owner.ChunkCache.LineInfo[nLine];
			int nPhysicalLine = lineInfo.PhysicalLine;
			if (nPhysicalLine == -1)
			{
				_extensionMgr.PaintInvalidLine(g, nLine, y);
				return;
			}

			Buffer buffer = _owner.Buffer;
			int nStart = buffer.GetLineStartOffset(nPhysicalLine) + lineInfo.Offset;
			_extensionMgr.PaintValidLine(g, nLine, nPhysicalLine, nStart, nStart + lineInfo.Length, y);
			// Chunks in the plain background leave what the extensions painted below them.
			Properties properties = _owner.Properties;
			lineInfo.Width = Chunk.PaintChunkList(buffer.GetLineText(nPhysicalLine), lineInfo.Chunks, g, _owner.HorizontalOffset, y, LineHeight, properties.SyntaxStyles[(int)Token.NULL].BackgroundColor);

			if (properties.EolMarkers && lineInfo.LastSubregion)
			{
				TextRenderer.Draw(g, _owner.HorizontalOffset + lineInfo.Width, y, Alignment.Left, properties.SyntaxStyles[(int)Token.NULL].FontHandle, properties.EolMarkerColor, "\u00b6");
			}
		}
	}
}
