/*
 * Paints a filled rectangle for every mark range of the editor buffer on each screen line the mark
 * covers. PaintValidLine walks the marks from last to first, so earlier marks are drawn on top.
 * Paint picks one of four cases: the mark fits in one screen line, this line starts it, this line
 * ends it, or the line lies inside it. Each case turns buffer offsets into x positions through
 * OffsetToXY.
 */
using System;
using System.Drawing;

namespace ZalteVo
{
	/// <summary>
	/// Text area extension for painting mark ranges.
	/// </summary>
	public class Mark : TextAreaExtension
	{
		public Mark(TextArea textArea)
		{
			if (textArea == null)
			{
				throw new ArgumentNullException("textArea");
			}
			_textArea = textArea;
			_control = _textArea.Owner;
		}

		public override void PaintValidLine(Graphics g, int nScreenLine, int nPhysicalLine, int nStart, int nEnd, int y)
		{
			if (_control.Buffer.OffsetManager.Marks.Length > 0)
			{
				// Walks backwards, so the first mark in the array is painted last.
				for (int n = _control.Buffer.OffsetManager.Marks.Length - 1; n >= 0; --n)
				{
					Paint(g, nScreenLine, nPhysicalLine, nStart, nEnd, y, _control.Buffer.OffsetManager.Marks[n]);
				}
			}
		}

		private void Paint(Graphics g, int nScreenLine, int nPhysicalLine, int nStart, int nEnd, int y, MarkRange mark)
		{
			// Draws only when nEnd > Offset and nStart <= Offset + Length.
			if (nEnd > mark.Offset && nStart <= mark.Offset + mark.Length)
			{
				// Get low-level line information.

				int nMarkStartScreenLine = _control.FindScreenLineByOffset(mark.Offset);
				int nMarkEndScreenLine = _control.FindScreenLineByOffset(mark.Offset + mark.Length);
				int nLineStartOffset = _control.Buffer.GetLineStartOffset(nPhysicalLine);
				int nLineEndOffset = _control.Buffer.GetLineEndOffset(nPhysicalLine);

				int nMarkStartPos = 0;
				int nMarkEndPos = 0;
				// A screen line of -1 means the mark's start was not found, so the single-line
				// case is not used.
				if (nMarkStartScreenLine == nMarkEndScreenLine
					&& nMarkStartScreenLine != -1)
				{
					// Mark is contained in this screen line.
					nMarkStartPos = _control.OffsetToXY(nPhysicalLine, mark.Offset - nLineStartOffset).X;
					nMarkEndPos = _control.OffsetToXY(nPhysicalLine, mark.Offset + mark.Length - nLineStartOffset).X;
				}
				else if (nScreenLine == nMarkStartScreenLine)
				{
					// Current screen line is start of the mark.
					nMarkStartPos = _control.OffsetToXY(nPhysicalLine, mark.Offset - nLineStartOffset).X;
					nMarkEndPos = _control.OffsetToXY(nPhysicalLine, nLineEndOffset - nLineStartOffset).X;
				}
				else if (nScreenLine == nMarkEndScreenLine)
				{
					// Current screen line is end of the mark.
					int nSpaces = GetStartSpaces(nPhysicalLine);
					nMarkStartPos = _control.OffsetToXY(nPhysicalLine, nSpaces).X;
					nMarkEndPos = _control.OffsetToXY(nPhysicalLine, mark.Offset + mark.Length - nLineStartOffset).X;
				}
				else
				{
					// Current screen line is inside the mark.
					int nSpaces = GetStartSpaces(nPhysicalLine);
					nMarkStartPos = _control.OffsetToXY(nPhysicalLine, nSpaces).X;
					nMarkEndPos = _control.OffsetToXY(nPhysicalLine, nLineEndOffset - nLineStartOffset + nSpaces).X;
				}

				// Ensure positive values.
				nMarkStartPos = Math.Max(0, nMarkStartPos);
				nMarkEndPos = Math.Max(0, nMarkEndPos);

				g.FillRectangle(
					mark.Brush,
					new Rectangle(nMarkStartPos, y, nMarkEndPos - nMarkStartPos, _textArea.LineHeight)
				);
			}
		}

		private int GetStartSpaces(int nLine)
		{
			string line = _control.Buffer.GetLineText(nLine);
			int nSpaces = 0;
			// Counts leading spaces and tabs, stopping at the first other character. An empty line
			// gives 0.
			for (int n = 0; n < line.Length; ++n)
			{
				if (line[n] == ' ' || line[n] == '\t')
				{
					++nSpaces;
				}
				else
				{
					break;
				}
			}
			return nSpaces;
		}

		private TextArea _textArea;
		private SynEdControl _control;
	}
}
