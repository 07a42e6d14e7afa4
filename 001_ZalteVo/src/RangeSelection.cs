/*
 * A stream selection between the offsets Start and End of a text buffer, spanning StartLine to
 * EndLine. It reports per-line bounds and reads and replaces the selected text. For a single-line
 * selection it builds a rectangular selection one column wider or narrower, or one line taller, as
 * the caret moves. Every CreateRectSelection method sets moveCaret to true and returns null for a
 * selection that spans several lines.
 */
using System;
using _3S.CoDeSys.Utilities;

namespace ZalteVo
{
    public class RangeSelection : Selection
    {
        #region Construction (3) 

        public RangeSelection()
        {
        }

        public RangeSelection(Selection s)
            : base(s)
        {
        }

        public RangeSelection(int nStart, int nEnd)
            : base(nStart, nEnd)
        {
        }
        #endregion Construction 
        #region Operations (10) 

        /// <summary>
        /// Lines after the first start at the line's first offset; only StartLine starts at Start.
        /// </summary>
        public override int GetStart(Buffer buffer, int nLine)
        {
            if (nLine == StartLine)
                return Start;
            else
                return buffer.GetLineStartOffset(nLine);
        }

        /// <summary>
        /// Lines before EndLine end one below GetLineEndOffset; only the last line ends at End.
        /// </summary>
        public override int GetEnd(Buffer buffer, int nLine)
        {
            if (nLine == EndLine)
                return End;
            else
                return buffer.GetLineEndOffset(nLine) - 1;
        }

        public override void GetText(Buffer buffer, LStringBuilder builder)
        {
            // The length End - Start treats End as exclusive, so Start 10 and End 15 read five
            // characters.
            builder.Append(buffer.GetText(Start, End - Start));
        }

        public override int SetText(Buffer buffer, string stText)
        {
            // Removing first means the insert lands where the old text began. The result is the
            // offset just after the new text, using the count Insert reports, or Start when
            // nothing is inserted.
            buffer.Remove(Start, End - Start);
            if (stText != null && stText.Length > 0)
            {
                int nCount = buffer.Insert(Start, stText);
                return Start + nCount;
            }
            return Start;
        }

        public override Object Clone()
        {
            return new RangeSelection()
            {
                Start = Start,
                End = End,
                StartLine = StartLine,
                EndLine = EndLine
            };
        }

        public override RectSelection CreateRectSelectionByMovingLeft(Buffer buffer, int caret, out bool moveCaret)
        {
            moveCaret = true;
            if (StartLine != EndLine)
            {
                return null;
            }
            if (caret == Start)
            {
                // With the caret at Start, the selection grows one character to the left. Offsets
                // are made line-relative first: with the line starting at 100, Start 105 and End
                // 110 become 4 and 10 before conversion to virtual columns. No rectangle is made
                // unless the start column is 0 or more.
                int nStart = (Start - buffer.GetLineStartOffset(StartLine)) - 1;
                int nEnd = End - buffer.GetLineStartOffset(StartLine);
                int nStartColumn = buffer.GetVirtualColumn(StartLine, nStart);
                int nEndColumn = buffer.GetVirtualColumn(StartLine, nEnd);
                if (nStartColumn >= 0)
                {
                    return new RectSelection(buffer, StartLine, nStartColumn, StartLine, nEndColumn);
                }
            }
            else if (caret == End)
            {
                int nStart = Start - buffer.GetLineStartOffset(StartLine);
                // With the caret at End, the selection shrinks one character from the right. If
                // that leaves the end column before the start column, null is returned.
                int nEnd = (End - buffer.GetLineStartOffset(StartLine)) - 1;
                int nStartColumn = buffer.GetVirtualColumn(StartLine, nStart);
                int nEndColumn = buffer.GetVirtualColumn(StartLine, nEnd);
                if (nStartColumn <= nEndColumn)
                {
                    return new RectSelection(buffer, StartLine, nStartColumn, StartLine, nEndColumn);
                }
            }
            return null;
        }

        public override RectSelection CreateRectSelectionByMovingRight(Buffer buffer, int caret, out bool moveCaret)
        {
            moveCaret = true;
            if (StartLine != EndLine)
            {
                return null;
            }
            if (caret == Start)
            {
                // With the caret at Start, the selection shrinks from the left, again only while
                // the start column does not pass the end column.
                int nStart = (Start - buffer.GetLineStartOffset(StartLine)) + 1;
                int nEnd = End - buffer.GetLineStartOffset(StartLine);
                int nStartColumn = buffer.GetVirtualColumn(StartLine, nStart);
                int nEndColumn = buffer.GetVirtualColumn(StartLine, nEnd);
                if (nStartColumn <= nEndColumn)
                {
                    return new RectSelection(buffer, StartLine, nStartColumn, StartLine, nEndColumn);
                }
            }
            else if (caret == End)
            {
                int nStart = Start - buffer.GetLineStartOffset(StartLine);
                // With the caret at End, the selection extends one character to the right and
                // always yields a rectangle.
                int nEnd = (End - buffer.GetLineStartOffset(StartLine)) + 1;
                int nStartColumn = buffer.GetVirtualColumn(StartLine, nStart);
                int nEndColumn = buffer.GetVirtualColumn(StartLine, nEnd);
                return new RectSelection(buffer, StartLine, nStartColumn, StartLine, nEndColumn);
            }
            return null;
        }

        public override RectSelection CreateRectSelectionByMovingUp(Buffer buffer, int caret, out bool moveCaret)
        {
            moveCaret = true;
            if (StartLine != EndLine)
            {
                return null;
            }
            else if (StartLine > 0)
            {
                int nStart = Start - buffer.GetLineStartOffset(StartLine);
                int nEnd = End - buffer.GetLineStartOffset(StartLine);
                int nStartColumn = buffer.GetVirtualColumn(StartLine, nStart);
                int nEndColumn = buffer.GetVirtualColumn(StartLine, nEnd);
                return new RectSelection(buffer, StartLine - 1, nStartColumn, StartLine, nEndColumn);
            }
            return null;
        }

        public override RectSelection CreateRectSelectionByMovingDown(Buffer buffer, int caret, out bool moveCaret)
        {
            moveCaret = true;
            if (StartLine != EndLine)
            {
                return null;
            }
            else if (StartLine < buffer.LineCount - 1)
            {
                // Keeps the columns and adds the line below; a selection on the last line,
                // LineCount - 1, yields null.
                int nStart = Start - buffer.GetLineStartOffset(StartLine);
                int nEnd = End - buffer.GetLineStartOffset(StartLine);
                int nStartColumn = buffer.GetVirtualColumn(StartLine, nStart);
                int nEndColumn = buffer.GetVirtualColumn(StartLine, nEnd);
                return new RectSelection(buffer, StartLine, nStartColumn, StartLine + 1, nEndColumn);
            }
            return null;
        }
        #endregion Operations 
    }
}
