/*
 * Keeps per-line data for a text buffer in parallel arrays (end offset, fold level, flags and an
 * opaque line context), with _nLineCount slots in use. Edits are applied lazily through a gap: the
 * stored end offsets of lines at or after _nGapLine lack _nGapWidth, which GetLineEndOffset adds
 * back, and those lines report their fold level and context as invalid. MoveGap shifts that
 * boundary, writing real offsets for the lines it passes and clearing their cached fold and
 * context flags. ContentInserted and ContentRemoved keep the arrays, the visible-line count and
 * the registered MarkRange objects in step with buffer edits.
 */
using System;
using System.Collections.Generic;
using _3S.CoDeSys.Utilities;
using System.Diagnostics;

namespace ZalteVo
{
	class OffsetManager
	{
		#region DeclaresF
		/// <summary>
		/// Bit flags per line; several can be set at once.
		/// </summary>
		[Flags]
			private enum Flags : byte
		{
			Visible=1,
			FoldLevelValid=2,
			ContextValid=4,
			ExplicitlyCollapsed=8
		};


		#endregion
		#region Data Members
		/// <summary>
		/// Starts with one line whose end offset is 1, visible, and with no valid fold level or
		/// context.
		/// </summary>
		private int[] _endOffsets = new int[1] { 1 };
		private short[] _foldLevels = new short[1];
		private Flags[] _flags = new Flags[1] { Flags.Visible };
		private Object[] _lineContext = new object[1];

		private int _nLineCount = 1;
		private int _nVirtualLineCount = 1;
		private int _nGapLine = -1;
		private int _nGapWidth;
		private  LList<MarkRange> _marks = new LList<MarkRange>();
		private Buffer _buffer;


		#endregion

		#region Construction and destruction

		public OffsetManager(Buffer buffer)
		{
			_buffer = buffer;
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Binary search for the first line whose end offset is greater than nOffset; offsets at or
		/// past the last end give _nLineCount. Example: with ends 5, 10 and 15, offset 3 gives 0,
		/// offset 10 gives 2 and offset 15 gives 3.
		/// </summary>
		public int FindLineByOffset(int nOffset)
		{
			int a = 0;
			int b = _nLineCount - 1;
			while (true)
			{
				switch (b - a)
				{
					case 0:
						if (this.GetLineEndOffset(a) <= nOffset)
						{
							// Arrived at position after end of file
							return a + 1;
						}
						else
						{
							return a;
						}
					case 1:
						// The result is always either a or b.
						if (this.GetLineEndOffset(a) <= nOffset)
						{
							// nOffset after end of a
							if (this.GetLineEndOffset(b) <= nOffset)
							{
								// offset after end of b -> is after the end of file
								return b + 1;
							}
							else
							{
								// offset inside b
								return b;
							}

						}
						else
						{
							// offset before a
							return a;
						}
					default:
						int c = (a + b) / 2;
						int m = this.GetLineEndOffset(c);
						// An offset equal to a line's end belongs to the next line.
						if (m == nOffset)
						{
							// found line exactly
							return c + 1;
						}
						else if (m < nOffset)
						{
							a = c + 1;
						}
						else
						{
							b = c - 1;
						}
						break;
				}
			}

		}
		public int LineCount
		{
			get
			{
				return _nLineCount;
			}
		}

		public int VirtualLineCount
		{
			get
			{
				return _nVirtualLineCount;
			}
			set
			{
				_nVirtualLineCount = value;
			}
		}

		public int GetLineEndOffset(int nLine)
		{
			int n = _endOffsets[nLine];
			// Lines at or after the gap still hold offsets from before the pending shift; adding
			// the gap width brings them up to date.
			if (_nGapLine != -1 && nLine >= _nGapLine)
			{
				return n + _nGapWidth;
			}
			else
			{
				return n;
			}
		}

		public bool IsFoldLevelValid(int nLine)
		{
			// Cached data past the gap is treated as stale.
			if (_nGapLine != -1 && nLine >= _nGapLine)
			{
				return false;
			}
			else
			{
				return (_flags[nLine] & Flags.FoldLevelValid) != 0;
			}
		}

		public void InvalidateFoldLevel(int nLine)
		{
			// Clears the flag up to the array capacity, not just _nLineCount, so every following
			// slot is marked.
			for (int ii = nLine; ii < _flags.Length; ii++)
			{
				_flags[ii] &= ~Flags.FoldLevelValid;
			}
		}

		public int GetFoldLevel(int nLine)
		{
			// Returns the stored value without checking IsFoldLevelValid.
			return _foldLevels[nLine];
		}

		public void SetFoldLevel(int nLine, int nLevel)
		{
			// Moving the gap past this line first stores its end offset as absolute; this must
			// come before setting the flag, because writing the offset clears that flag.
			if (_nGapLine != -1 && nLine >= _nGapLine)
			{
				MoveGap(nLine + 1, 0);
			}
			_foldLevels[nLine] = (short)nLevel;
			_flags[nLine] |= Flags.FoldLevelValid;
		}

		public bool IsLineVisible(int nLine)
		{
			return (_flags[nLine] & Flags.Visible) != 0;
		}

		public void SetLineVisible(int nLine, bool bVisible)
		{
			if (bVisible)
			{
				_flags[nLine] |= Flags.Visible;
			}
			else
			{
				_flags[nLine] &= ~Flags.Visible;
			}
		}

		public bool IsExplicitlyCollapsed(int line)
		{
			return (_flags[line] & Flags.ExplicitlyCollapsed) != 0;
		}

		public void SetExplicitlyCollapsed(int line, bool explicitlyCollapsed)
		{
			if (explicitlyCollapsed)
			{
				_flags[line] |= Flags.ExplicitlyCollapsed;
			}
			else
			{
				_flags[line] &= ~Flags.ExplicitlyCollapsed;
			}
		}

		public bool IsLineContextValid(int nLine)
		{
			if (_nGapLine != -1 && nLine >= _nGapLine)
			{
				return false;
			}
			else
			{
				return (_flags[nLine] & Flags.ContextValid) != 0;
			}
		}

		public void InvalidateLineContext(int nLine)
		{
			for (int ii = nLine; ii < _flags.Length; ii++)
			{
				_flags[ii] &= ~Flags.ContextValid;
			}
		}

		public Object GetLineContext(int nLine)
		{
			return _lineContext[nLine];
		}

		public void SetLineContext(int nLine, Object context)
		{
			// As in SetFoldLevel, the gap moves past the line before the flag is set, so the flag
			// is not cleared again.
			if (_nGapLine != -1 && nLine >= _nGapLine)
			{
				MoveGap(nLine + 1, 0);
			}
			_lineContext[nLine] = context;
			_flags[nLine] |= Flags.ContextValid;
		}

		/// <param name="nStartLine">For the first inserted line.</param>
		/// <param name="nOffset">The offset where inset begins.</param>
		/// <param name="endOffsetList">List of relative endoffsets in respect of inserted text.</param>
		public void ContentInserted(int nStartLine, int nOffset, int nNumLines, int nLength, System.Collections.Generic.IList<int> endOffsetList)
		{
			// tmp is the first line after the inserted ones; it and all later lines shift by
			// nLength.
			int tmp = nStartLine + nNumLines;
			Debug.Assert(_foldLevels.Length == _endOffsets.Length);
			Debug.Assert(_flags.Length == _endOffsets.Length);
			Debug.Assert(_lineContext.Length == _endOffsets.Length);

			if (nNumLines > 0)
			{

				// The gap is flushed so every stored offset is absolute before rows move.
				MoveGap(-1, 0);
				_nLineCount += nNumLines;

				// Capacity grows to twice the new line count plus one; for example, inserting 2
				// lines into 3 with capacity 4 gives 5 lines and capacity 11.
				if (_endOffsets.Length <= _nLineCount)
				{
					int[] endOffsets = _endOffsets;
					_endOffsets = new int[_nLineCount * 2 + 1];
					Array.Copy(endOffsets, 0, _endOffsets, 0, endOffsets.Length);

					short[] foldLevels = _foldLevels;
					_foldLevels = new short[_nLineCount * 2 + 1];
					Array.Copy(foldLevels, 0, _foldLevels, 0, foldLevels.Length);

					Flags[] flags = _flags;
					_flags = new Flags[_nLineCount * 2 + 1];
					Array.Copy(flags, 0, _flags, 0, flags.Length);

					object[] lineContext = _lineContext;
					_lineContext = new Object[_nLineCount * 2 + 1];
					Array.Copy(lineContext, 0, _lineContext, 0, lineContext.Length);
				}

				// Moves the rows from nStartLine down by nNumLines to make room for the new lines;
				// Array.Copy handles the overlapping ranges.
				Array.Copy(_endOffsets, nStartLine, _endOffsets, tmp, _nLineCount - tmp);
				Array.Copy(_foldLevels, nStartLine, _foldLevels, tmp, _nLineCount - tmp);
				Array.Copy(_flags, nStartLine, _flags, tmp, _nLineCount - tmp);
				Array.Copy(_lineContext, nStartLine, _lineContext, tmp, _nLineCount - tmp);

				// New lines take the visibility of the nearest line above nStartLine whose buffer
				// fold level is lower; with no such line, they are visible.
				int folding = _buffer.GetFoldLevel(nStartLine);
				bool visible = true;
				for (int ii = nStartLine; ii > 0; ii--)
				{
					if (_buffer.GetFoldLevel(ii) < folding)
					{
						visible = (_flags[ii] & Flags.Visible) != 0;
						break;
					}
				}
				for (int ii = 0; ii < nNumLines; ii++)
				{
					// Relative end offsets from the list are made absolute by adding nOffset, plus
					// one.
					_endOffsets[nStartLine + ii] = nOffset + endOffsetList[ii] + 1;
					if (visible)
					{
						_flags[nStartLine + ii] |= Flags.Visible;
					}
				}

				if (visible)
				{
					_nVirtualLineCount += nNumLines;
				}
			}

			// Lines from tmp on are shifted by nLength lazily through the gap instead of being
			// rewritten now.
			MoveGap(tmp, nLength);
			UpdateMarksForInsert(nOffset, nLength);

		}

		public void ContentRemoved(int nStartLine, int nOffset, int nNumLines, int nLength)
		{

			// Visible lines are counted before the rows shift, because the shift overwrites the
			// removed lines' flags.
			for (int ii = 0; ii < nNumLines; ii++)
			{
				if ((_flags[nStartLine + ii] & Flags.Visible) != 0)
				{
					_nVirtualLineCount--;
				}
			}

			if (nNumLines > 0)
			{
				MoveGap(-1, 0);
				_nLineCount -= nNumLines;

				Array.Copy(_endOffsets, nStartLine + nNumLines, _endOffsets, nStartLine, _nLineCount - nStartLine);
				Array.Copy(_foldLevels, nStartLine + nNumLines, _foldLevels, nStartLine, _nLineCount - nStartLine);
				Array.Copy(_flags, nStartLine + nNumLines, _flags, nStartLine, _nLineCount - nStartLine);
				Array.Copy(_lineContext, nStartLine + nNumLines, _lineContext, nStartLine, _nLineCount - nStartLine);

			}

			// Lines from nStartLine on are shifted back by nLength lazily through a negative gap
			// width.
			MoveGap(nStartLine, -nLength);

			UpdateMarksForRemove(nOffset, nLength);
		}

		/// <summary>
		/// From nStartLine on, fold level and context report invalid until they are set again.
		/// </summary>
		public void LineInfoChangedFrom(int nStartLine)
		{
			MoveGap(nStartLine, 0);
		}

		public MarkRange AddMark(int nOffset, int nLength)
		{
			MarkRange m = new MarkRange(_buffer, nOffset, nLength);
			_marks.Add(m);
			return m;
		}

		public void RemoveMark(int nOffset, int nLength)
		{
			// Iterates backwards so RemoveAt skips no entries; every mark with exactly this offset
			// and length is removed.
			for (int i = _marks.Count - 1; i >= 0; --i)
			{
				MarkRange m = _marks[i];
				if (m.Offset == nOffset && m.Length == nLength)
				{
					_marks.RemoveAt(i);
				}
			}
		}

		public MarkRange[] Marks
		{
			get
			{
				return _marks.ToArray();
			}
		}

		public void ClearMarks()
		{
			_marks.Clear();
		}
		#endregion

		#region Private methods
		private void UpdateMarksForInsert(int nOffset, int nLength)
		{
			foreach (MarkRange m in _marks)
			{
				m.ContentInserted(nOffset, nLength);
			}
		}

		private void UpdateMarksForRemove(int nOffset, int nLength)
		{
			// Marks that shrink to zero length are dropped; iterating backwards keeps the indices
			// valid while removing.
			for (int i = _marks.Count - 1; i >= 0; --i)
			{
				MarkRange m = _marks[i];
				m.ContentRemoved(nOffset, nLength);

				if (m.Length == 0)
				{
					_marks.RemoveAt(i);
					continue;
				}
			}

		}

		private void SetLineEndOffset(int nLine, int nEnd)
		{
			_endOffsets[nLine] = nEnd;
			// A rewritten end offset makes the line's cached fold level and context stale.
			_flags[nLine] &= ~(Flags.FoldLevelValid | Flags.ContextValid);
		}

		private void MoveGap(int nNewGapLine, int nNewGapWidth)
		{
			if (_nGapLine == -1)
			{
				_nGapWidth = nNewGapWidth;
			}
			else if (nNewGapLine == -1)
			{
				// Flush: every line from the gap on gets its real offset stored.
				for (int nLine = _nGapLine; nLine < _nLineCount; nLine++)
				{
					SetLineEndOffset(nLine, GetLineEndOffset(nLine));
				}
				_nGapWidth = nNewGapWidth;
			}
			else if (nNewGapLine < _nGapLine)
			{
				for (int nLine = nNewGapLine; nLine < _nGapLine; nLine++)
				{
					SetLineEndOffset(nLine, GetLineEndOffset(nLine) - _nGapWidth);
				}
				_nGapWidth += nNewGapWidth;
			}
			else
			{
				for (int nLine = _nGapLine; nLine < nNewGapLine; nLine++)
				{
					SetLineEndOffset(nLine, GetLineEndOffset(nLine));
				}
				_nGapWidth += nNewGapWidth;
			}
			// A gap at the line count covers no lines, so it is switched off; the width is reset
			// on the next move.
			if (nNewGapLine == _nLineCount)
			{
				_nGapLine = -1;
			}
			else
			{
				_nGapLine = nNewGapLine;
			}
		}

		#endregion

	}
}
