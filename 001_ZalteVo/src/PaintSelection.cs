using System;
using System.Drawing;

namespace ZalteVo
{
	/// <exclude/>
	public class PaintSelection : TextAreaExtension, IDisposable
	{
		bool _bDisposed; // Dispose() called?
		TextArea _textArea;
		SynEdControl _control;
		Brush _selectionBrush;
		Brush _inactiveSelectionBrush;

		public PaintSelection (TextArea textArea)
		{
			_textArea = textArea;
			_control = _textArea.Owner;
			_selectionBrush = new SolidBrush (_control.Properties.SelectionColor);
			_inactiveSelectionBrush = new SolidBrush (_control.Properties.InactiveSelectionColor);
		}

		// Paint a single code line background.
		public override void PaintValidLine (Graphics g, int nScreenLine, int nPhysicalLine, int nStart, int nEnd, int y)
		{
			// Handle selections.
			if (_control.Selection.Length > 0)
				for (int nSelection = _control.Selection.Length - 1; nSelection >= 0; nSelection--)
					Paint (g, nScreenLine, nPhysicalLine, nStart, nEnd, y, _control.Selection [nSelection]);
		}

		/// <summary>
		/// Brushes capture their colour when created, so a colour change in Properties only takes
		/// effect through this rebuild.
		/// </summary>
		public override void PropertiesChanged ()
		{
			// Create new GDI+ objects.
			if (_selectionBrush != null)
			{
				_selectionBrush.Dispose();
				_selectionBrush = null;
			}
			if (_inactiveSelectionBrush != null)
			{
				_inactiveSelectionBrush.Dispose();
				_inactiveSelectionBrush = null;
			}
			_selectionBrush = new SolidBrush (_control.Properties.SelectionColor);
			_inactiveSelectionBrush = new SolidBrush (_control.Properties.InactiveSelectionColor);
		}

		/// <summary>
		/// Fills the part of line nPhysicalLine covered by selection s; nStart and nEnd are
		/// absolute buffer offsets of the line's visible span. Returns without painting when s does
		/// not reach the span.
		/// </summary>
		void Paint (Graphics g, int nScreenLine, int nPhysicalLine, int nStart, int nEnd, int y, Selection s)
		{
			// Test whether the selection intersects the line. Any selection/line intersection is based
			// on the half-open interval.
			if (nEnd <= s.Start || nStart > s.End)
				return;

			int nScreenLineStart = _control.FindScreenLineByOffset (s.Start);
			int nScreenLineEnd = _control.FindScreenLineByOffset (s.End);
			Buffer buffer = _control.Buffer;

			// Find range of selection relative to the start of the line.
			int nLineOffset = buffer.GetLineStartOffset (nPhysicalLine);
			int nRectangleStart, nRectangleEnd;
			// A rectangular selection is bounded by virtual columns, not offsets, so it is mapped
			// onto this line column by column.
			if (s is RectSelection)
			{
				// Compute the rectangular selection rectangle.
				nStart -= nLineOffset;
				// From here on nStart and nEnd are relative to the line start, matching the
				// offsets returned by FindOffsetByVirtualColumn.
				nEnd -= nLineOffset;

				RectSelection rectSelection = (RectSelection)s;
				int nStartColumn = rectSelection.GetStartColumn (buffer);
				int nEndColumn = rectSelection.GetEndColumn (buffer);

				int nLineLength = buffer.GetLineLength (nPhysicalLine);
				int nActualColumn;
				int nOffset = buffer.FindOffsetByVirtualColumn (nPhysicalLine, nStartColumn, out nActualColumn);
				// -1 means the column lies past the last character, e.g. start column 20 on a line
				// ending at actual column 14 gives (20 - 14) * CharWidth of padding after the
				// text.
				if (nOffset == -1)
				{
					// If there is no character in the column start position, add difference.
					nRectangleStart = (nStartColumn - nActualColumn) * _control.CharWidth;
					// The rectangle is then anchored at the end of the line, and the padding is
					// added to that X position.
					nOffset = nLineLength;
				}
				else
					nRectangleStart = 0;

				int nEndOffset = buffer.FindOffsetByVirtualColumn (nPhysicalLine, nEndColumn, out nActualColumn);
				if (nEndOffset == -1)
				{
					// If there is no character in the column end position, add difference.
					nRectangleEnd = (nEndColumn - nActualColumn) * _control.CharWidth;
					nEndOffset = nLineLength;
				}
				else
					nRectangleEnd = 0;

				// Test whether the selection intersects the line.
				if (nEnd <= nOffset || nStart > nEndOffset)
					return;

				// Clip. End test if greater, because text area always has selected rest of area.
				nRectangleStart = nOffset >= nStart ? nRectangleStart + _control.OffsetToXY (nPhysicalLine, nOffset).X : 0;
				// When the selection runs past this screen line's span, it is painted to the full
				// text area width.
				nRectangleEnd = nEndOffset > nEnd ? _textArea.Width : nRectangleEnd + _control.OffsetToXY (nPhysicalLine, nEndOffset).X;
			}
			else
			{
				// Compute the selection rectangle.
				if (nScreenLineStart == nScreenLineEnd && nScreenLineStart != -1)
				{
					nRectangleStart = _control.OffsetToXY (nPhysicalLine, s.Start - nLineOffset).X;
					nRectangleEnd = _control.OffsetToXY (nPhysicalLine, s.End - nLineOffset).X;
				}
				else if (nScreenLine == nScreenLineStart)
				{
					nRectangleStart = _control.OffsetToXY (nPhysicalLine, s.Start - nLineOffset).X;
					nRectangleEnd = _textArea.Width;
				}
				else if (nScreenLine == nScreenLineEnd)
				{
					nRectangleStart = _control.OffsetToXY (nPhysicalLine, 0).X;
					nRectangleEnd = _control.OffsetToXY (nPhysicalLine, s.End - nLineOffset).X;
				}
				else
				{
					nRectangleStart = _control.OffsetToXY (nPhysicalLine, 0).X;
					nRectangleEnd = _textArea.Width;
				}
			}

			// Offsets that map left of the visible area give negative X; clamp so FillRectangle
			// gets a non-negative start and width.
			if (nRectangleStart < 0)
				nRectangleStart = 0;
			if (nRectangleEnd < 0)
				nRectangleEnd = 0;

			// A rectangular selection of zero width, such as one spanning no columns, still gets
			// one pixel so it stays visible.
			if (s is RectSelection && nRectangleStart == nRectangleEnd)
				nRectangleEnd++;

			// Selections are shown in a different colour when the editor does not contain focus.
			g.FillRectangle (_control.ContainsFocus ? _selectionBrush : _inactiveSelectionBrush, nRectangleStart, y, nRectangleEnd - nRectangleStart,
				_textArea.LineHeight);
		}

		#region IDisposable implementation
		/// <summary>
		/// IDisposable implementation.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Destructor.
		/// </summary>
		~PaintSelection()
		{
			Dispose(false);
		}

		/// <summary>
		/// Handle disposing/finalization.
		/// </summary>
		protected virtual void Dispose (bool bDisposing)
		{
			// Brushes are disposed even on the finalizer path (bDisposing false); a second call
			// does nothing.
			if (!_bDisposed)
			{
				if (_selectionBrush != null)
				{
					_selectionBrush.Dispose();
					_selectionBrush = null;
				}
				if (_inactiveSelectionBrush != null)
				{
					_inactiveSelectionBrush.Dispose();
					_inactiveSelectionBrush = null;
				}
			}
			_bDisposed = true;
		}

		#endregion // IDisposable implementation
	}
}
