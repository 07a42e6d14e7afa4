using System;
using System.Collections.Generic;
using System.Drawing;
using _3S.CoDeSys.Utilities;
using System.Diagnostics;

namespace ZalteVo
{
    /// <summary>
    /// Caches the chunk booklkeeping information for the visible lines of a <see cref="SynEdControl"/>.
    /// </summary>
    internal class ChunkCache
    {
	    #region Private Members

        private SynEdControl _control;
        private int _nFirstLine;
        private LineInfo[] _lineInfo;
        private DisplayTokenHandler _displayTokenHandler = new DisplayTokenHandler();
        private SoftWrapTokenHandler _softWrapTokenHandler = new SoftWrapTokenHandler();
        private LList<Chunk> _tempList = new LList<Chunk>();
        private int _nLastScreenLine;
        private int _nLastScreenLinePhysical;
        private bool _bNeedFullRepaint;

	    #endregion

	    #region Contruction

        /// <summary>
        /// Inits a new instance of the ChunkCache class for the specified <see cref="SynEdControl"/>.
        /// </summary>
        /// <param name="control">The owning <see cref="SynEdControl"/>.</param>
	    public ChunkCache(SynEdControl control)
	    {
		    _control = control; 
	    }

	    #endregion

	    #region Properties

		/// <summary>
		/// Gets a collection of <see cref="LineInfo"/> objects for the visible screen lines
		/// </summary>
		public LineInfo[] LineInfo
		{
			get
			{ 
				return _lineInfo; 
			}
		}

		/// <summary>
		/// Calculates the maximum horizontal srolling width
		/// </summary>
		public int MaxHorizontalScrollWidth
		{
			get
			{
				int nMaxWidth = 0;

				for (int i = 0; i < _lineInfo.Length; i++)
				{
					LineInfo lineInfo = _lineInfo[i];

					if (lineInfo.ChunksValid && lineInfo.Width > nMaxWidth)
						nMaxWidth = lineInfo.Width;
				}

				return nMaxWidth;
			}
		}

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the screen line for a physical line and a character offset
        /// </summary>
        /// <param name="nLine">Zero-based physical line</param>
        /// <param name="nOffset">Zero-based character offset</param>
        /// <returns>
        /// A screen line or -1 if the specified physical line is
        /// not currently visible.
        /// </returns>
        public int FindScreenLineByOffset(int nLine, int nOffset)
        {
            // if the given physical line lies outside the visible
            // physical lines, return unsuccesfully.
            if ((nLine < _control.FirstPhysicalLine)
                || (nLine > _control.LastPhysicalLine))
                return -1;

            int nLineIndex;
            // Without soft wrap each virtual line is exactly one screen line, so the screen line
            // is just the distance from the first visible virtual line.
            if (_control.Properties.Wrap != Wrap.Soft)
            {
                int nVirtualLine = _control.Buffer.FoldVisibilityManager.PhysicalToVirtual(nLine);
                Debug.Assert(nVirtualLine >= _nFirstLine);
                return nVirtualLine - _nFirstLine;
            }
            else
            {
                // Fast path: a repeated lookup on the same physical line, with the offset still
                // inside the cached screen line, skips the scan.
                if (nLine == _nLastScreenLinePhysical)
                {
                    LineInfo linfo = _lineInfo[_nLastScreenLine];
                    if (nOffset >= linfo.Offset && nOffset < linfo.Offset + linfo.Length)
                    {
                        // Chunks up to this line must be valid before the caller uses them, even
                        // on the fast path.
                        UpdateChunksUpTo(_nLastScreenLine);
                        return _nLastScreenLine;
                    }
                }
                nLineIndex = -1;
                for (int i = 0; i < _lineInfo.Length; i++)
                {
                    // Chunks are built lazily, one screen line at a time, so each row is filled in
                    // just before it is read.
                    UpdateChunksUpTo(i);
                    LineInfo linfo = _lineInfo[i];
                    Debug.Assert(linfo.ChunksValid);
                    // The scan went past the wanted line, for example when the offset lies beyond
                    // every subregion; the previous screen line is returned, or 0 if the first row
                    // already follows it.
                    if (linfo.PhysicalLine > nLine)
                    {
                        nLineIndex = i != 0 ? i - 1 : 0;
                        break;
                    }
                    else if (linfo.PhysicalLine == nLine && nOffset >= linfo.Offset && nOffset < linfo.Offset + linfo.Length)
                    {
                        nLineIndex = i;
                        break;
                    }
                }
            }

            if (nLineIndex == -1)
                return -1;
            _nLastScreenLinePhysical = nLine;
            _nLastScreenLine = nLineIndex;
            return nLineIndex;
        }

        /// <summary>
        /// Resets and reinitializes all members.
        /// </summary>
        public void RecalculateVisibleLines()
		{
			// One extra entry covers a partly visible screen line at the bottom, so the array is
			// one longer than VisibleLineCount.
			_lineInfo = new LineInfo[_control.VisibleLineCount+1];
			for (int i=0; i<_lineInfo.Length; i++)
				_lineInfo[i] = new LineInfo();

			// -1 marks the cached screen line lookup as empty, so FindScreenLineByOffset cannot
			// take its fast path.
			_nLastScreenLine = -1;
			_nLastScreenLinePhysical = -1;
		}



        /// <summary>
        /// Sets the first visible virtual line. Depending if the first virtual line has been moved upwards or downwards
        /// the needed chunk information is calculated or not
        /// </summary>
        /// <param name="nFirstLine">Index of the first virtual line</param>
        /// <param name="nFirstPhysicalLine">Index of the first physical line</param>
        /// <param name="bBufferSwitch">True if the buffer has been switched</param>
        public void SetFirstLine(int nFirstLine, int nFirstPhysicalLine, bool bBufferSwitch)
        {
            if (_lineInfo != null)
            {
                // The old rows cannot be reused when the buffer changed, when the new first line
                // lies beyond the visible physical lines in soft wrap, or when the scroll distance
                // is at least the row count.
                if (bBufferSwitch || (_control.Properties.Wrap == Wrap.Soft && nFirstPhysicalLine > _control.LastPhysicalLine) ||
                    (_control.Properties.Wrap != Wrap.Soft && Math.Abs(nFirstLine - _nFirstLine) >= _lineInfo.Length))
                {
                    // if a buffer switch has been occurred every chunk need to be refreshed
                    foreach (LineInfo lineInfo in _lineInfo)
                        lineInfo.ChunksValid = false;
                }
				else if (nFirstLine > _nFirstLine)
				{
					bool bComplete = false;
					int nFirstIndex = 0;
					for (int i=0; i<_lineInfo.Length; i++)
					{
						// An invalid row before the new first physical line means the cached rows
						// cannot be shifted.
						if (!_lineInfo[i].ChunksValid)
						{
							bComplete = true;
							break;
						}

                        if (_lineInfo[i].PhysicalLine == nFirstPhysicalLine)
                        {
                            nFirstIndex = i;
                            break;
                        }
					}
					if (bComplete)
					{
						// need to recalculate all chunks
						InvalidateAll();
					}
					else
					{
                        // search end of soft wrapped line containing the first visible virtual line
                        int i = _lineInfo.Length - 1;
                        // Rows at the end that belong to a wrapped line cut off by the bottom edge
                        // are invalidated, because after scrolling that line may wrap into more
                        // rows.
                        while(i >= 0 && !_lineInfo[i].LastSubregion)
                        {
                            _lineInfo[i].ChunksValid = false;
                            i--;
                        }

                        // Shifts the rows that stay visible to the top; the freed rows at the end
                        // are replaced by empty, invalid entries.
                        if (nFirstIndex != _lineInfo.Length)
                            Array.Copy(_lineInfo, nFirstIndex, _lineInfo, 0, _lineInfo.Length - nFirstIndex);

						for (int j = _lineInfo.Length - nFirstIndex; j < _lineInfo.Length; j++)
							_lineInfo[j] = new LineInfo();
					}
				}
				else if (_nFirstLine > nFirstLine)
				{
					// Scrolling up: the rows for the newly exposed virtual lines are built now and
					// placed in front of the rows already cached.
					LList<LineInfo> visibleLines = new LList<LineInfo>();
					for (int i=nFirstLine; i<_nFirstLine && i<_control.FoldVisibilityManager.VirtualLineCount; i++)
					{
						// Stops once a screen's worth of rows exists, since a single wrapped line
						// can produce many rows.
						if (visibleLines.Count >= _lineInfo.Length)
							break;

						int nPhysicalLinePrev = _control.FoldVisibilityManager.VirtualToPhysical(i);
						_tempList.Clear();
						LineToChunkList(nPhysicalLinePrev, _tempList);
						// A line without chunks still gets one row, so it takes up one screen
						// line.
						if (_tempList.Count == 0)
							_tempList.Add(null);

						GetLineInfosForPhysicalLine(nPhysicalLinePrev, _tempList, visibleLines);
					}

					// Existing rows are moved down to make room; rows pushed past the end are
					// dropped.
					if (visibleLines.Count < _lineInfo.Length)
						Array.Copy(_lineInfo, 0, _lineInfo, visibleLines.Count, _lineInfo.Length - visibleLines.Count);

					for (int i=0; i<_lineInfo.Length && i<visibleLines.Count; i++)
					{
						// assign with garbage collection overhead
						_lineInfo[i] = visibleLines[i];
					}
				}
			}
			// Every change of the first line clears the cached lookup, because screen line numbers
			// now refer to other rows.
			_nLastScreenLine = -1;
			_nLastScreenLinePhysical = -1;
			_nFirstLine = nFirstLine;
		}

        /// <summary>
        /// Invalidates all visible line infos.
        /// </summary>
        public void InvalidateAll()
		{
            // Rows are filled from the top, so the first invalid row means none after it is valid,
            // and the loop stops there.
            foreach (LineInfo lineInfo in _lineInfo)
            {
                if (lineInfo.ChunksValid)
                    lineInfo.ChunksValid = false;
                else break;
            }

			_nLastScreenLine = -1;
			_nLastScreenLinePhysical = -1;
		}

        /// <summary>
        /// Invalidates all chunks starting at a specified screen line.
        /// </summary>
        /// <param name="nScreenLine">The screen line to start at.</param>
        public void InvalidateChunksFromScreenLine(int nScreenLine)
		{
            for (int i = nScreenLine; i < _lineInfo.Length; i++)
                _lineInfo[i].ChunksValid = false;

			_nLastScreenLine = -1;
			_nLastScreenLinePhysical = -1;
		}

        /// <summary>
        /// Invalidates all chunks starting at a specified physical line.
        /// </summary>
        /// <param name="nPhysicalLine">The physical line to start.</param>
        public void InvalidateChunksFromPhysicalLine(int nPhysicalLine)
		{
            int i = 0;
            // Only the valid leading rows are searched; rows after the first invalid one already
            // need rebuilding.
            while (i < _lineInfo.Length && _lineInfo[i].ChunksValid)
            {
                if (_lineInfo[i].PhysicalLine >= nPhysicalLine)
                {
                    InvalidateChunksFromScreenLine(i);
                    return;
                }
                ++i;
            }
        }

        /// <summary>
        /// Converts a physical line given by its index into the <see cref="Buffer"/> into a list of <see cref="Chunk"/>s.
        /// </summary>
        /// <param name="nPhysicalLine">The index to the physical line.</param>
        /// <param name="listToFill">Depending on whether soft wrap is enabled, receives either all the chunks for the associated
        /// logical line, or the first and only chunk.</param>
		public void LineToChunkList(int nPhysicalLine, IList<Chunk> listToFill)
		{
			if (_control.Properties.Wrap == Wrap.Soft)
			{
				TextArea textArea = _control.TextArea;
				Buffer buffer = _control.Buffer;

				string line = buffer.GetLineText(nPhysicalLine);

				_softWrapTokenHandler.Init(line, _control.Properties.SyntaxStyles, textArea, listToFill, _control.WrapMargin);

				// Tokens are only measured when the text area has a window handle; otherwise the
				// list is left as Init prepared it.
				if (textArea != null && textArea.IsHandleCreated)
				{
					using (Graphics g = textArea.CreateGraphics())
					{
						buffer.MarkTokens(nPhysicalLine, _softWrapTokenHandler, g);
					}
				}
			}
			else
			{
				Chunk startChunk = LineToChunkList(nPhysicalLine);

				if (startChunk != null)
					listToFill.Add(startChunk);
			}
		}

        /// <summary>
        /// Converts a physical line given by its index into the <see cref="Buffer"/> into a linked list of <see cref="Chunk"/>s.
        /// </summary>
        /// <param name="nPhysicalLine">The index to the physical line.</param>
        /// <returns>A linked <see cref="Chunk"/>.</returns>
        public Chunk LineToChunkList(int nPhysicalLine)
		{
			TextArea textArea = _control.TextArea;
			Buffer buffer = _control.Buffer;

			string strLine = buffer.GetLineText(nPhysicalLine);

			_displayTokenHandler.Init(strLine, _control.Properties.SyntaxStyles, textArea);

			if (textArea != null && textArea.IsHandleCreated)
			{
				using (Graphics graphics = textArea.CreateGraphics())
				{
					buffer.MarkTokens(nPhysicalLine, _displayTokenHandler, graphics);
				}
			}

			return _displayTokenHandler.Chunks;
		}
		#endregion

		#region Private Methods

        /// <summary>
        /// Calculates and stores chunk lists up to a specified screen line
        /// </summary>
        /// <param name="nLastScreenLine">The screen line to generate chunks up to</param>
        public void UpdateChunksUpTo(int nLastScreenLine)
		{
			if (_lineInfo == null)
				return;

			nLastScreenLine = Math.Min(nLastScreenLine, _lineInfo.Length - 1);

			Debug.Assert(nLastScreenLine < _lineInfo.Length);

			// Rows are valid as a prefix, so if the target row is valid, every row above it is
			// too.
			if (_lineInfo[nLastScreenLine].ChunksValid)
				return;

			//find the first visible stored chunk
			int nFirstIndex = 0;
            // Finds the end of the valid prefix; rebuilding continues from the row after it.
            for (int i = nLastScreenLine; i >= 0; i--)
            {
                if (_lineInfo[i].ChunksValid)
                {
                    nFirstIndex = i + 1;
                    break;
                }
            }

            int nPhysicalLine;
            if (nFirstIndex == 0)
                nPhysicalLine = _control.FirstPhysicalLine;

            else
            {
                int prevPhysicalLine = _lineInfo[nFirstIndex - 1].PhysicalLine;
                // Starts at the next unfolded line after the last valid row; -1 means the rows
                // above are already past the end of the buffer.
                nPhysicalLine = (prevPhysicalLine != -1) ? _control.FoldVisibilityManager.GetNextVisibleLine(prevPhysicalLine) : -1;
            }

			_tempList.Clear();

			int nOffset = 0;
			int nLengthPortion = 0;
			for (int i=nFirstIndex; i<=nLastScreenLine; i++)
			{
				Chunk startChunk;
				if (_tempList.Count == 0)
				{
					// A new physical line starts only once the chunks of the previous one are used
					// up, and the first row already has its line from above.
					if (nPhysicalLine != -1 && i != nFirstIndex)
						nPhysicalLine = _control.FoldVisibilityManager.GetNextVisibleLine(nPhysicalLine);

					// Rows past the end of the buffer are marked valid with no chunks, so they are
					// not rebuilt on every call.
					if (nPhysicalLine == -1)
					{
						_lineInfo[i].Chunks = null;
						_lineInfo[i].ChunksValid = true;
						_lineInfo[i].PhysicalLine = -1;
						continue;
					}

					LineToChunkList(nPhysicalLine, _tempList);
                    _lineInfo[i].FirstSubregion = true;

                    if (_tempList.Count == 0)
                    {
                        startChunk = null;
                        nOffset = 0;
                        nLengthPortion = 1; // lineInfo with empty chunk contains one char to display EOL
                    }
                    else
                    {
                        startChunk = _tempList[0];
                        _tempList.RemoveAt(0);

                        nOffset = 0;
                        // The last subregion also counts one character for the end of line; for a
                        // 10 character line in one piece, Length is 11.
                        nLengthPortion = (_tempList.Count == 0) ? _control.Buffer.GetLineLength(nPhysicalLine) - nOffset + 1 : _tempList[0].Offset - nOffset;
                    }
				}
				else
				{
					_lineInfo[i].FirstSubregion = false;
					startChunk = _tempList[0]; // list contains at least empty chunk or chunk with EOL inside
					_tempList.RemoveAt(0);

					nOffset = startChunk.Offset;
                    nLengthPortion = (_tempList.Count == 0) ? _control.Buffer.GetLineLength(nPhysicalLine) - nOffset + 1 : _tempList[0].Offset - nOffset;
				}

                bool bLastSubregion = (_tempList.Count == 0);

                // If the row being rebuilt no longer matches its old line or wrap state, the rows
                // below are shifted, so one more row is rebuilt and a full repaint is flagged.
                if (i == nLastScreenLine && nLastScreenLine != _lineInfo.Length - 1)
                {
                    if (_lineInfo[i].PhysicalLine != nPhysicalLine || _lineInfo[i].LastSubregion != bLastSubregion)
                    {
                        ++nLastScreenLine;
                        _bNeedFullRepaint = true;
                    }
                    else if (_tempList.Count != 0)
                        ++nLastScreenLine;
                }

                _lineInfo[i].PhysicalLine = nPhysicalLine;
                _lineInfo[i].LastSubregion = bLastSubregion;
				_lineInfo[i].Offset = nOffset;
				_lineInfo[i].Length = nLengthPortion;
				_lineInfo[i].Chunks = startChunk;
				_lineInfo[i].ChunksValid = true;
			}
		}

        /// <summary>
        /// Builds rows for a single physical line without changing the cached rows, though it does
        /// reuse the shared scratch list.
        /// </summary>
        public LineInfo[] GetLineInfosForPhysicalLine(int nPhysicalLine)
        {
            _tempList.Clear();
            LineToChunkList(nPhysicalLine, _tempList);
            if (_tempList.Count == 0)
                _tempList.Add(null);

            LList<LineInfo> lineInfos = new LList<LineInfo>(_tempList.Count);
            GetLineInfosForPhysicalLine(nPhysicalLine, _tempList, lineInfos);

            LineInfo[] results = new LineInfo[lineInfos.Count];
            lineInfos.CopyTo(results);
            return results;
        }


        /// <summary>
        /// Reading the flag clears it, so each layout change triggers only one full repaint.
        /// </summary>
        public bool GetAndResetNeedFullRepaint()
        {
            bool bRet = _bNeedFullRepaint;
            _bNeedFullRepaint = false;
            return bRet;
        }

        private void GetLineInfosForPhysicalLine(int nPhysicalLine, IList<Chunk> inList, IList<LineInfo> outList)
        {
            for (int i = 0; i < inList.Count; ++i)
            {
                Chunk chunk = inList[i];
                LineInfo lineInfo = new LineInfo();

                lineInfo.PhysicalLine = nPhysicalLine;
                if (i == 0)
                {
                    lineInfo.FirstSubregion = true;
                    lineInfo.Offset = 0;
                }
                else
                    lineInfo.Offset = chunk.Offset;

                if (i == inList.Count - 1)
                {
                    lineInfo.LastSubregion = true;
                    // The end of line counts as one character, so a caret after the last character
                    // still falls inside this row.
                    lineInfo.Length = _control.Buffer.GetLineLength(nPhysicalLine) - lineInfo.Offset + 1; // EOL counts for 1 -> see chunk caching
                }
                else
                    lineInfo.Length = inList[i + 1].Offset - lineInfo.Offset;

                lineInfo.ChunksValid = true;
                lineInfo.Chunks = chunk;

                outList.Add(lineInfo);
            }
        }

	    #endregion
    }

}
