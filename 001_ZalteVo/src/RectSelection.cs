using System;
using System.Collections.Generic;
using System.Linq;

using _3S.CoDeSys.Utilities;
using System.Diagnostics;

namespace ZalteVo
{
	/// <summary>
	/// Block selection in the editor: Start and End are buffer offsets, while the columns are
	/// virtual, so tabs are counted by their display width.
	/// </summary>
	public class RectSelection : Selection
	{
		/// <summary>
		/// Virtual columns that lie past the end of the line at Start; they are added back when the
		/// start column is computed.
		/// </summary>
		private int _nExtraStartVirt;
		private int _nExtraEndVirt;
		private bool _bEditStarted;

		/// <summary>
		/// The position, which are introduced because the start-column would be in some
		/// unexisting placed.
		/// </summary>
		public int ExtraStartVirt
		{
			get { return _nExtraStartVirt; }
			set { _nExtraStartVirt = value; }
		}

		/// <summary>
		/// The position, which are introduced because the end-column would be in some
		/// unexisting placed.
		/// </summary>
		public int ExtraEndVirt
		{
			get { return _nExtraEndVirt; }
			set { _nExtraEndVirt = value; }
		}

		public bool EditStarted
		{
			get { return _bEditStarted; }
			set { _bEditStarted = value; }
		}

		/// <summary>
		/// Creates a rect selection with a start-/end-column value of 0 and a start-/end-line of 0
		/// </summary>
		public RectSelection()
		{
		}
		/// <summary>
		/// Creates a ect selection and copies start-offset and end-offset of
		/// passed selection.
		/// </summary>
		/// <param name="s"></param>
		public RectSelection(Selection s) : base(s)
		{
		}

		/// <summary>
		/// Constructs a RectSelection and sets the start-offset and end-offset
		/// </summary>
		/// <param name="nStart"></param>
		/// <param name="nEnd"></param>
		public RectSelection(int nStart, int nEnd)
			: base(nStart, nEnd)
		{
		}

		public RectSelection(int nStartLine, int nStart, int nEndLine, int nEnd)
		{
			this.StartLine = nStartLine;
			this.Start = nStart;
			this.EndLine = nEndLine;
			this.End = nEnd;
		}

		public RectSelection(Buffer buffer, int nStartLine, int nStartColumn, int nEndLine, int nEndColumn)
		{
			this.StartLine = nStartLine;
			this.EndLine = nEndLine;
			int nActColumn;

			// A result of -1 means the column lies beyond the line's text. The offset is then
			// clamped to the line end, and the missing width is kept in the extra field.
			this.Start = buffer.FindOffsetByVirtualColumn(nStartLine, nStartColumn, out nActColumn);
			if (Start == -1)
			{
				// Example: a line that is 4 columns wide with column 7 requested keeps an extra of
				// 3.
				_nExtraStartVirt = nStartColumn - nActColumn;
				this.Start = buffer.GetLineEndOffset(nStartLine) - 1;
			}
			else
			{
				// FindOffsetByVirtualColumn returns an offset within the line, so the line start
				// is added to get a buffer offset.
				this.Start += buffer.GetLineStartOffset(nStartLine);
			}

			this.End = buffer.FindOffsetByVirtualColumn(nEndLine, nEndColumn, out nActColumn);
			if (End == -1)
			{
				_nExtraEndVirt = nEndColumn - nActColumn;
				this.End = buffer.GetLineEndOffset(nEndLine) - 1;
			}
			else
			{
				this.End += buffer.GetLineStartOffset(nEndLine);
			}
		}

		public int GetStartColumn(Buffer buffer)
		{
			// The start column is rebuilt from the offset plus the extra virtual width, so a block
			// that reaches past short lines keeps its width.
			int nStart = buffer.GetVirtualWidth(StartLine, Start - buffer.GetLineStartOffset(StartLine)) + _nExtraStartVirt;
			int nEnd = buffer.GetVirtualWidth(EndLine, End - buffer.GetLineStartOffset(EndLine)) + _nExtraEndVirt;
			// The corners may be given in either order, so the left edge is the smaller column and
			// the right edge the larger.
			return Math.Min(nStart, nEnd);
		}

		public int GetEndColumn(Buffer buffer)
		{
			int nStart = buffer.GetVirtualWidth(StartLine, Start - buffer.GetLineStartOffset(StartLine)) + _nExtraStartVirt;
			int nEnd = buffer.GetVirtualWidth(EndLine, End - buffer.GetLineStartOffset(EndLine)) + _nExtraEndVirt;
			return Math.Max(nStart, nEnd);
		}
		public override int GetStart(Buffer buffer, int nLine)
		{
			return GetColumnOnOtherLine(buffer, this.StartLine, nLine, GetStartColumn(buffer));
		}

		public override int GetEnd(Buffer buffer, int nLine)
		{
			// StartLine is passed on purpose. The column is already computed, and
			// GetColumnOnOtherLine only maps it onto nLine.
			return GetColumnOnOtherLine(buffer, this.StartLine, nLine, GetEndColumn(buffer));
		}

		public override void GetText(Buffer buffer, LStringBuilder builder)
		{
			int nSCol = GetStartColumn(buffer);
			int nECol = GetEndColumn(buffer);
			int nActCol;

			for (int i = StartLine; i <= EndLine; ++i)
			{
				int nLSO = buffer.GetLineStartOffset(i);
				int nLL = buffer.GetLineLength(i);
				int nS = buffer.FindOffsetByVirtualColumn(i, nSCol, out nActCol);

				int nE = buffer.FindOffsetByVirtualColumn(i, nECol, out nActCol);

				// On a line shorter than the block, the part past its end counts as empty, so the
				// line gives fewer or no characters.
				if (nS == -1)
				{
					nS = nLL;
				}

				if (nE == -1)
				{
					nE = nLL;
				}

				Debug.Assert(nS <= nE);

				builder.Append(buffer.GetText(nLSO + nS, nE - nS));

				if (i != EndLine)
				{
					builder.Append('\n');
				}
			}

			// The marker after a null character tags the copied text as a block, so pasting can
			// tell it apart from normal text.
			builder.Append("\0BLOCKSELECTION");
		}

		/// <summary>
		/// Replaces every line of the block with the matching input line and pads with spaces to
		/// keep the block rectangular. Returns the offset where the caret should go.
		/// </summary>
		public override int SetText(Buffer buffer, string stText)
		{
			int nActCol0;
			int nActCol1;
			int nSCol = GetStartColumn(buffer);
			int nECol = GetEndColumn(buffer);
			int nMaxWidth = 0;
			int nInputLines = 0;
			int nActColumn;
			int nResultOffset = 0;

			LList<TextAndWidth> texts = new LList<TextAndWidth>();
			if (stText != null) {
				TextAndWidth t = new TextAndWidth();
				int nLSOffset = 0;
				// Widths are measured from the start column, so tab stops line up with where the
				// text will land.
				int nActStrWidth = nSCol;
				int nActTabsize = buffer.Properties.TabSize;

				for (int j = 0; j < stText.Length; ++j) {
					char c = stText[j];
					switch (c) {
						case '\n':
							++nInputLines;
							t.Text = stText.Substring(nLSOffset, j - nLSOffset);
							nLSOffset = j + 1;
							nMaxWidth = Math.Max(nMaxWidth, nActStrWidth);
							t.Width = nActStrWidth;
							nActStrWidth = nSCol;
							texts.Add(t);
							break;
						case '\t':
							// necessary, because a tab can have also several bytes
							nActStrWidth += nActTabsize - (nActStrWidth % nActTabsize);
							break;
						default:
							++nActStrWidth;
							break;
					}
				}
				// Text that does not end in a newline still adds its last piece as an input line.
				// A trailing newline adds no empty line.
				if (nLSOffset != stText.Length) {
					++nInputLines;
					t.Text = stText.Substring(nLSOffset);
					t.Width = nActStrWidth;
					texts.Add(t);
					nMaxWidth = Math.Max(nMaxWidth, nActStrWidth);
				}
			}

			// The loop covers whichever is longer, the block or the input. Block lines with no
			// input line are cleared or padded.
			int nLastLine = Math.Max(StartLine + nInputLines - 1, EndLine);
			for (int nActLine = StartLine; nActLine <= nLastLine; ++nActLine) {	// for all lines with initialization of the needed spaces and tab
				// Lines past the end of the buffer are added one at a time, so pasting below the
				// last line grows the text.
				if (nActLine == buffer.LineCount) {
					buffer.Insert(buffer.Length, "\n");
				}
				int nLineStOffset = buffer.GetLineStartOffset(nActLine);
				int nLineLength = buffer.GetLineLength(nActLine);

				int nActColOffset = buffer.FindOffsetByVirtualColumn(nActLine, nSCol, out nActColumn);
				int nColSubstitute = 0;

				if (nActColOffset == -1) {
					// The line is shorter than the start column. The gap is filled with whitespace
					// before the text is inserted.
					nColSubstitute = nSCol - nActColumn;
					nActColOffset = nLineLength;
				}
				int nEndOffset = buffer.FindOffsetByVirtualColumn(nActLine, nECol, out nActColumn);

				if (nEndOffset == -1) {
					nEndOffset = nLineLength;
				}

				// The old block part of the line is removed before the insert; every later offset
				// on this line depends on that order.
				buffer.Remove(nActColOffset + nLineStOffset, nEndOffset - nActColOffset);

				int nActTextInput = nActLine - StartLine;
				int nSizeSubstitute0 = 0;
				if (nActLine - StartLine < nInputLines) {
					nSizeSubstitute0 = nMaxWidth - texts[nActTextInput].Width;
				} else {
					// A single input line is repeated on every block line; otherwise block lines
					// with no input get only padding.
					if (nInputLines == 1)
						nSizeSubstitute0 = nMaxWidth - texts[0].Width;
					else
						nSizeSubstitute0 = nMaxWidth - nSCol;

				}
				// Padding is added only when text follows the block on this line. A line that ends
				// at the block gets no trailing spaces.
				int nSizeSubstitute1 = (nEndOffset == nLineLength) ? 0 : nSizeSubstitute0;

				string stAddText = string.Empty;

				if (nInputLines == 1)
					stAddText = texts[0].Text;
				else
					stAddText = (nActLine - StartLine < nInputLines)
						? texts[nActTextInput].Text
						: string.Empty;

				nActColumn = 0;

				if (nColSubstitute != 0) {	// is necessary, because the line has to create 
					// space to hold the start-column and block-size
					buffer.Insert(nActColOffset + nLineStOffset, TextUtilities.CreateWhitespace(nColSubstitute, nActColumn));
				}
				buffer.Insert(nActColOffset + nLineStOffset + nColSubstitute, stAddText);
				if (nSizeSubstitute1 > 0)	// is necessary, because the line has to create 
					// space to create a rect-block
					buffer.Insert(nActColOffset + nLineStOffset + nColSubstitute + stAddText.Length, TextUtilities.CreateWhitespace(nSizeSubstitute1, nActColumn));

				nResultOffset = nActColOffset + nLineStOffset + nColSubstitute + nSizeSubstitute1 + stAddText.Length; // last set is right
			}

			// With empty or null text the block was only cleared, so the caret stays at End, held
			// within the buffer length.
			if (stText == null || stText.Length == 0) {

				return Math.Min(End,buffer.Length);
			} else if (nInputLines == 1) {
				return nResultOffset;
			} else if (nLastLine == buffer.LineCount - 1) {
				return nResultOffset;
			} else {
				// For multi-line input the caret goes to the start column of the line below the
				// block. If that line is too short, it is first padded to reach the column.
				nActCol1 = buffer.FindOffsetByVirtualColumn(nLastLine + 1, nSCol, out nActCol0);
				if (nActCol1 == -1) {	// no column
					buffer.InsertAtColumn(nLastLine + 1, nSCol, string.Empty);
					return buffer.GetLineEndOffset(nLastLine + 1) - 1;
				} else
					return buffer.GetLineStartOffset(nLastLine + 1) + nActCol1;
			}
		}

		/// <summary>
		/// Produces a RectSelection whatever the caller's view, keeping the extra virtual widths.
		/// EditStarted is not copied.
		/// </summary>
		public override object Clone()
		{
			return new RectSelection {
				Start = Start,
				End = End,
				StartLine = StartLine,
				EndLine = EndLine,
				ExtraStartVirt = this.ExtraStartVirt,
				ExtraEndVirt = this.ExtraEndVirt
			};
		}

		/// <summary>
		/// get the corresponding column-data on other line to pass column data.
		/// </summary>
		/// <param name="nLine1">
		/// line, which has corresponding column-data as the line which is given by nColumn.
		/// </param>
		/// <param name="nLine2">
		/// The line for which the calculation has to be done.
		/// </param>
		/// <param name="nColumn">
		/// The column on line 1.
		/// </param>
		/// <returns></returns>
		private int GetColumnOnOtherLine(Buffer buffer, int nLine1, int nLine2, int nColumn)
		{
			int nActColumn;
			int nOffset = buffer.FindOffsetByVirtualColumn(nLine2, nColumn, out nActColumn);

			// Past the end of the line, the result is the line end offset minus one, the same
			// clamp used in the constructor.
			if (nOffset == -1) {
				return buffer.GetLineEndOffset(nLine2) - 1;
			} else
				return buffer.GetLineStartOffset(nLine2) + nOffset;
		}

		/// <summary>
		/// Returns the new block after one step left, or null when the block stays as it is.
		/// moveCaret tells the caller whether the caret should move too.
		/// </summary>
		public override RectSelection CreateRectSelectionByMovingLeft(Buffer buffer, int caret, out bool moveCaret)
		{
			moveCaret = true;
			int nSCol = GetStartColumn(buffer);
			int nECol = GetEndColumn(buffer);
			int nCLine = buffer.FindLineByOffset(caret);
			int nCColumn = caret - buffer.GetLineStartOffset(nCLine);
			int nVColumn = buffer.GetVirtualColumn(nCLine, nCColumn);
			int nAlternativeSelection = -1;

			// A difference between the real and the virtual column means a tab lies before the
			// caret, so a tab stop column may apply.
			if (caret > 0 && nCColumn != nVColumn) {
				nAlternativeSelection = GetAlternativeSelection(buffer, caret - 1, nCLine, nCColumn - 1);
			}
			if (nCLine != StartLine) {
				// check upper line first, if it is not the first line
				int nActCol0;
				int nActCol1 = buffer.FindOffsetByVirtualColumn(StartLine, nSCol, out nActCol0);
				int nPotentionalSelection = GetAlternativeSelection(buffer, Start - 1, StartLine, nActCol1 - 1);
				nAlternativeSelection = (nAlternativeSelection > 0)
					? Math.Min(nAlternativeSelection, nPotentionalSelection)
					: nPotentionalSelection;
				if (nAlternativeSelection == -1) {
					nAlternativeSelection = GetAlternativeSelection(buffer, Start, StartLine, nActCol1);
				}
			}

			// The caret is on the left edge, so the block grows to the left, or jumps to a tab
			// stop column when one was found.
			if (nVColumn == nSCol) {	// last element of the line, the first/every selected column
				if ((nSCol > 0 && nAlternativeSelection < 0) || nAlternativeSelection == nSCol) {
					return new RectSelection(buffer, StartLine, nSCol - 1, EndLine, nECol);	// increases the block symmetrical
				} else if (nAlternativeSelection >= 0)
					return new RectSelection(buffer, StartLine, nAlternativeSelection, EndLine, nECol);
				else {
					moveCaret = false;
					return null;	// no changes, the block is already at column 0
				}
			} else {	// the (movable) line is not the first line
				if (nCColumn >= buffer.GetLineLength(nCLine) && nECol > nVColumn) {
					moveCaret = false;
				}

				// caret is inside the block (somewhere)
				if ((nVColumn > nSCol && nVColumn < nECol) && moveCaret) {
					return new RectSelection(buffer, StartLine, nSCol, EndLine, nECol);

				} else if (nVColumn > nECol && nSCol < nECol) {	// symmetrical showing, block is misiert 
					return new RectSelection(buffer, StartLine, nSCol, EndLine, nECol);

				} else if (nAlternativeSelection > 0 && buffer.IsAtIntermediatePosition(nAlternativeSelection, nECol)) {
					// line with tab was selected
					if (nVColumn == nECol && nECol > nSCol) {
						return new RectSelection(buffer, StartLine, nSCol, EndLine, nAlternativeSelection);

					} else {
						moveCaret = true;
						return null;
					}
				} else if (nECol > nSCol) {
					return new RectSelection(buffer, StartLine, nSCol, EndLine, nECol - 1);

				} else {
					return null;
				}
			}
		}

		/// <summary>
		/// Returns the virtual column of a tab at the given offset, or -1 when it is not a tab or a
		/// value is negative.
		/// </summary>
		private int GetAlternativeSelection(Buffer buffer, int caret, int caretLine, int caretColumn)
		{
			if (caret < 0 || caretLine < 0 || caretColumn < 0) {
				return -1;
			}
			if (buffer.GetText(caret, 1) == "\t") {
				return buffer.GetVirtualColumn(caretLine, caretColumn);
			}
			return -1;
		}

		/// <summary>
		/// The mirror of moving left: the right edge grows, and tab stops are taken into account.
		/// null means no change.
		/// </summary>
		public override RectSelection CreateRectSelectionByMovingRight(Buffer buffer, int caret, out bool moveCaret)
		{
			moveCaret = true;
			int nSCol = GetStartColumn(buffer);
			int nECol = GetEndColumn(buffer);
			int nCaretLine = buffer.FindLineByOffset(caret);
			int nCaretColumn = caret - buffer.GetLineStartOffset(nCaretLine);
			int nVActColumn = buffer.GetVirtualColumn(nCaretLine, nCaretColumn);
			int nAlternativeSelection = -1;

			if (caret > 0 && nCaretColumn != nVActColumn) {
				nAlternativeSelection = GetAlternativeSelection(buffer, caret - 1, nCaretLine, nCaretColumn - 1);
			}
			if (nCaretLine != EndLine) {
				// check upper line first, if it is not the first line
				int nActCol0;
				int nActCol1 = buffer.FindOffsetByVirtualColumn(EndLine, nECol, out nActCol0);
				int nPotentionalSelection = GetAlternativeSelection(buffer, End - 1, EndLine, nActCol1 - 1);
				nAlternativeSelection = (nAlternativeSelection > 0)
					? Math.Max(nAlternativeSelection, nPotentionalSelection)
					: nPotentionalSelection;
			}

			// A caret on the left edge of a block with some width shrinks it from the left, unless
			// the caret is at the end of the line.
			if ((nVActColumn == nSCol) && (nSCol != nECol)) {	// last element of the line, the first/every selected column
				if (nCaretColumn < buffer.GetLineLength(nCaretLine)) {
					return new RectSelection(buffer, StartLine, nSCol + 1, EndLine, nECol);
				}
				moveCaret = false;
			} else if (nVActColumn >= nSCol || nSCol >= nECol) {	// the (movable) line is not the first line
				if (nCaretColumn >= buffer.GetLineLength(nCaretLine) || nECol < nVActColumn) {
					moveCaret = false;
				}

				if (nAlternativeSelection > 0 && nAlternativeSelection < nSCol && buffer.IsAtIntermediatePosition(nAlternativeSelection, nSCol)) {
					// line with tab behind the last char was selected and the tab is hidden 
					return new RectSelection(buffer, StartLine, nAlternativeSelection, EndLine, nECol + 1);
				}

				if ((nVActColumn > nSCol && nVActColumn < nECol) && moveCaret) {
					return new RectSelection(buffer, StartLine, nSCol, EndLine, nECol);

				} else {
					return new RectSelection(buffer, StartLine, nSCol, EndLine, nECol + 1);
				}
			} else if (nCaretColumn < buffer.GetLineLength(nCaretLine)) {
				return new RectSelection(buffer, StartLine, nSCol, EndLine, nECol);
			} else
				moveCaret = false;
			return null;
		}

		public override RectSelection CreateRectSelectionByMovingUp(Buffer buffer, int caret, out bool moveCaret)
		{
			moveCaret = true;
			int nSCol = GetStartColumn(buffer);
			int nECol = GetEndColumn(buffer);
			int nCaretLine = buffer.FindLineByOffset(caret);

			if (nCaretLine == StartLine) {	// change the top line
				// The top line cannot move above line 0; in that case nothing changes and null is
				// returned.
				if (StartLine > 0) {	// is not the last line of the text, so update the index
					return new RectSelection(buffer, StartLine - 1, nSCol, EndLine, nECol);
				}
			} else if (EndLine > StartLine) {// change the bottom line
				// The caret is on neither edge line, so it stays put while the bottom edge
				// shrinks.
				if (nCaretLine != EndLine) {
					moveCaret = false;
				}
				return new RectSelection(buffer, StartLine, nSCol, EndLine - 1, nECol);
			}
			return null;	// no changes
		}

		public override RectSelection CreateRectSelectionByMovingDown(Buffer buffer, int caret, out bool moveCaret)
		{
			moveCaret = true;
			int nSCol = GetStartColumn(buffer);
			int nECol = GetEndColumn(buffer);
			int nCaretLine = buffer.FindLineByOffset(caret);
			if (nCaretLine == EndLine) {	// change the bottom
				if (EndLine < buffer.LineCount - 1) {
					// When the new bottom line is the last one and too short for the end column,
					// the caret is not moved.
					if (buffer.GetLineStartOffset(EndLine + 1) + nECol >= buffer.Length && (EndLine + 1) == buffer.LineCount - 1) {
						moveCaret = false;
					}
					return new RectSelection(buffer, StartLine, nSCol, EndLine + 1, nECol);
				}
			} else if (nCaretLine == StartLine && StartLine < EndLine) {	 // change the top	
				return new RectSelection(buffer, StartLine + 1, nSCol, EndLine, nECol);
			}
			return null;	// no changes
		}

		private struct TextAndWidth
		{
			public string Text;
			public int Width;
		}
	}
}
