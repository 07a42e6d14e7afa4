/*
 * Holds an editable text document and keeps its line index, undo history, marks, fold levels and
 * syntax contexts consistent with the content. Every edit goes through Insert or Remove. Each one
 * normalises the text, records it for undo unless an undo or redo is replaying, changes the
 * content, updates the offset manager and the fold visibility manager, and then notifies the
 * attached control. A single ReaderWriterLock guards the shared state. Fold levels and per-line
 * token contexts are cached in the offset manager and recomputed lazily. Recomputation starts from
 * the nearest earlier line whose cached value is still valid.
 */
using System;
using System.Collections.Generic;

using System.Drawing;

using System.Threading;

using ZalteVo.SynEd;
using _3S.CoDeSys.Utilities;

namespace ZalteVo
{
    public class Buffer
    {
        /// <summary>
        /// Bit values so that several states can be held at once in _flags.
        /// </summary>
        [System.Flags]
        enum Flags
        {
            Dirty=1,
            ReadOnly=2,
            UndoInProgress=4,
            InsideInsert=8,
        }

        /// <summary>
        /// Shared handler given to the token marker for lines that are re-marked only to rebuild
        /// their context, so no tokens reach the caller for them.
        /// </summary>
        static DummyTokenHandler s_dummyTokenHandler = new DummyTokenHandler();
        /// <summary>
        /// Guards content and line data; public ReadLock/WriteLock let callers group several reads
        /// or edits under one lock.
        /// </summary>
        ReaderWriterLock _lock = new ReaderWriterLock();
        SynEdControl _synEdControl;
        Properties _properties;
        ContentManager _contentMgr = new ContentManager();
        OffsetManager _offsetMgr;
        RegionManager _regionManager;
        UndoManager _undoMgr;
        FoldVisibilityManager _fvm;
        ITokenMarker _tokenMarker = new DefaultTokenMarker();
        IFoldHandler _foldHandler = new DummyFoldHandler();
        Flags _flags;
        /// <summary>
        /// Reused scratch list that collects the positions of newlines in text being inserted.
        /// </summary>
        LList<int> _tempList = new LList<int>();
		/// <summary>
		/// Set by the last MarkTokens call when the marker asked for the next line to be re-marked;
		/// consumed by GetAndResetNextLineRequested.
		/// </summary>
		bool _bNextLineRequested;
        bool _bSingleLine;

		internal SynEdControl SynEdControl
		{
			get { return _synEdControl; }
			set { _synEdControl = value; }
		}

		internal Properties Properties
		{
			get { return _properties; }
		}

		public bool Dirty
		{
            get { return GetFlag(Flags.Dirty); }
			// Acts only on a real change. Clearing the flag tells the undo manager the current
			// state is the saved one, and the control is notified either way.
			set 
			{
                if (value != GetFlag(Flags.Dirty))
				{
                    SetFlag(Flags.Dirty, value);
                    if (!value)
                        _undoMgr.BufferSaved();
					if (SynEdControl != null)
						SynEdControl.NotifyDirtyChanged();
				}
			}
		}

        public bool ReadOnly
		{
            get { return GetFlag(Flags.ReadOnly); }
			set
			{
                SetFlag(Flags.ReadOnly, value);
			}
		}

        /// <summary>
        /// The control may veto the edit through NotifyContentModifying; with no control attached,
        /// only the ReadOnly flag decides.
        /// </summary>
        public bool Modifiable
        {
            get
            {
                if (ReadOnly)
                    return false;
                if (SynEdControl != null)
                    return SynEdControl.NotifyContentModifying();
                return true;
            }
        }

        public int Length
        {
            get { return _contentMgr.Length; }
        }

        public int LineCount
        {
            get { return _offsetMgr.LineCount; }
        }

        public bool CanUndo
        {
            get
            {
                if (ReadOnly)
                    return false;
                return _undoMgr.CanUndo;
            }
        }

        public bool CanRedo
        {
            get
            {
                if (ReadOnly)
                    return false;
                return _undoMgr.CanRedo;
            }
        }

        public bool TransactionInProgress
        {
            get
            {
                return GetFlag(Flags.UndoInProgress) || InsideCompoundAction;
            }
        }

        public bool InsideCompoundAction
        {
            get { return _undoMgr.InsideCompoundAction; }
        }

        public ITokenMarker TokenMarker
        {
            get { return _tokenMarker; }
            set
            {
                if (value != _tokenMarker)
                {
                    if (value == null)
					{
                        _tokenMarker = new DefaultTokenMarker();
					}
					else
					{
                        _tokenMarker = value;
					}
					_offsetMgr.LineInfoChangedFrom(0);
					if (SynEdControl != null)
						SynEdControl.PropertiesChanged();
                }
            }
        }

        public IFoldHandler FoldHandler
        {
            get { return _foldHandler; }
            set
            {
                // Same pattern as TokenMarker: null falls back to a dummy handler, and every
                // cached line info is invalidated.
                if (value != _foldHandler)
                {
                    if (value == null)
					{
                        _foldHandler = new DummyFoldHandler();
					}
					else
					{
                        _foldHandler = value;
					}
					_offsetMgr.LineInfoChangedFrom(0);
					if (SynEdControl != null)
						SynEdControl.PropertiesChanged();
                }
            }
        }

        public MarkRange[] Marks
        {
            get { return _offsetMgr.Marks; }
        }

        public bool SingleLine
        {
            get { return _bSingleLine; }
            // Enabling single-line mode replaces the whole text with itself through Insert, which
            // keeps only the part before the first newline.
            set 
            {
                _bSingleLine = value;
                if (_bSingleLine)
                {
                    string stText = GetText(0, Length);
                    Remove(0, Length);
                    Insert(0, stText);
                }
            }
        }

        internal FoldVisibilityManager FoldVisibilityManager
        {
            get { return _fvm; }
            set { _fvm = value; }
        }

        internal OffsetManager OffsetManager
        {
            get { return _offsetMgr; }
        }

        public RegionManager RegionManager
        {
            get { return _regionManager; }
        }

        /// <summary>
        /// The content manager is created at field initialisation, so it exists before the offset,
        /// undo and region managers, which take this buffer.
        /// </summary>
        internal Buffer(Properties properties)
        {
            _properties = properties;
            _offsetMgr = new OffsetManager(this);
            _undoMgr = new UndoManager(this);
            _regionManager = new RegionManager(this);
        }

        public void ReadLock()
        {
            _lock.AcquireReaderLock(Timeout.Infinite);
        }

        public void ReadUnlock()
        {
            _lock.ReleaseReaderLock();
        }

        public void WriteLock()
        {
            _lock.AcquireWriterLock(Timeout.Infinite);
        }

        public void WriteUnlock()
        {
            _lock.ReleaseWriterLock();
        }

        /// <summary>
        /// Out-of-range offsets are clamped to 0..Length instead of throwing.
        /// </summary>
        public int FindLineByOffset(int nOffset)
        {
            try
            {
                ReadLock();
                if (nOffset < 0)
                    nOffset = 0;
                if (nOffset > Length)
                    nOffset = Length;
                return _offsetMgr.FindLineByOffset(nOffset);
            }
            finally
            {
                ReadUnlock();
            }
        }

        public int GetLineStartOffset(int nLine)
        {
            try
            {
                ReadLock();
                if (nLine < 0 || nLine >= _offsetMgr.LineCount)
                    throw new ArgumentOutOfRangeException("nLine");

                if (nLine == 0) return 0;
                return _offsetMgr.GetLineEndOffset(nLine - 1);
            }
            finally
            {
                ReadUnlock();
            }
        }

        public int GetLineEndOffset(int nLine)
        {
            try
            {
                ReadLock();
                if (nLine < 0 || nLine >= _offsetMgr.LineCount)
                    throw new ArgumentOutOfRangeException("nLine");

                return _offsetMgr.GetLineEndOffset(nLine);
            }
            finally
            {
                ReadUnlock();
            }
        }

        public int GetLineLength(int nLine)
        {
            try
            {
                ReadLock();
                return GetLineEndOffset(nLine) - GetLineStartOffset(nLine) - 1;
            }
            finally
            {
                ReadUnlock();
            }
        }

        public string GetLineText(int nLine)
        {
            try
            {
                ReadLock();
                return GetText(GetLineStartOffset(nLine), GetLineLength(nLine));
            }
            finally
            {
                ReadUnlock();
            }
        }

        public string GetText(int nStart, int nLength)
        {
            try
            {
                ReadLock();
                if (nStart < 0 || nLength < 0 || nStart + nLength > _contentMgr.Length)
                    throw new ArgumentOutOfRangeException("nStart, nLength");

                return _contentMgr.GetText(nStart, nLength);
            }
            finally
            {
                ReadUnlock();
            }
        }

        /// <summary>
        /// Returns the number of characters inserted, which can be 0 for null or empty input. Null
        /// and empty input return before the modifiability check.
        /// </summary>
        public int Insert(int nOffset, string stText)
        {
            if (stText == null)
                return 0;
            // Converts CRLF first and then lone CR, so content only ever contains '\n' and "\r\n"
            // becomes a single newline rather than two.
            stText = stText.Replace("\r\n", "\n");
			stText = stText.Replace("\r", "\n");
            if (_bSingleLine)
                stText = stText.Split('\n')[0];
            int nLength = stText.Length;
            if (nLength == 0)
                return nLength;

            if (!Modifiable)
                throw new InvalidOperationException(Strings.TextCannotBeModified);

            try
            {
                WriteLock();
                // Checked after taking the write lock, so the length cannot change between the
                // check and the insert.
                if (nOffset < 0 || nOffset > _contentMgr.Length)
                    throw new ArgumentOutOfRangeException("nOffset");

                _contentMgr.Insert(nOffset, stText);
                _tempList.Clear();
                // Positions are relative to the inserted text. For "a\nb\n" the list is [1, 3],
                // which makes two new lines.
                for (int i = 0; i < nLength; i++)
                    if (stText[i] == '\n')
						_tempList.Add(i);
                // While undo or redo replays, edits come from the undo manager itself and must not
                // be recorded again. The last argument tells it whether the buffer was clean
                // before this edit.
                if (!GetFlag(Flags.UndoInProgress))
					_undoMgr.ContentInserted(nOffset, nLength, stText, !GetFlag(Flags.Dirty));
                ContentInserted(nOffset, nLength, _tempList);
                return nLength;
            }
            finally
            {
                WriteUnlock();
            }
        }

        /// <summary>
        /// A zero length returns before the read-only check, so it never throws.
        /// </summary>
        public void Remove(int nOffset, int nLength)
        {
            if (nLength == 0)
                return;

            if (!Modifiable)
                throw new InvalidOperationException(Strings.TextCannotBeModified);

            try
            {
                WriteLock();
                if (nOffset < 0 || nLength < 0 || nOffset + nLength > _contentMgr.Length)
                    throw new ArgumentOutOfRangeException("nOffset, nLength");

                // The start line and the removed text are captured before the content changes. The
                // newline count tells the offset manager how many lines disappear, and the undo
                // manager needs the text to restore it.
                int nStart = _offsetMgr.FindLineByOffset(nOffset);
                string stText = _contentMgr.GetText(nOffset, nLength);
                int nCount = 0;
                for (int i = 0; i < stText.Length; i++)
                {
                    if (stText[i] == '\n')
                        nCount++;
                }
                if (!GetFlag(Flags.UndoInProgress))
					_undoMgr.ContentRemoved(nOffset, nLength, stText, !GetFlag(Flags.Dirty));
                _contentMgr.Remove(nOffset, nLength);
                _offsetMgr.ContentRemoved(nStart, nOffset, nCount, nLength);
                // Line visibility only has to be recomputed when whole lines were removed.
                if (nCount > 0 && _fvm != null)
					_fvm.Invalidate(nStart);
				if (SynEdControl != null)
					SynEdControl.NotifyContentRemoved(nStart, nOffset, nCount, nLength);
                Dirty = true;
                _regionManager.Validate(nStart);
            }
            finally
            {
                WriteUnlock();
            }
        }

        /// <summary>
        /// Returns -1 when the buffer cannot be modified; otherwise it returns the offset reported
        /// by the undo manager. The flag stops the Insert/Remove calls made during replay from
        /// recording new undo entries, and finally clears it even if replay throws.
        /// </summary>
        public int Undo()
        {
            if (!Modifiable)
                return -1;

            try
            {
                WriteLock();
                SetFlag(Flags.UndoInProgress, true);
                int nOffset = _undoMgr.Undo();
				if (SynEdControl != null)
					SynEdControl.TransactionComplete();
                return nOffset;
            }
            finally
            {
                SetFlag(Flags.UndoInProgress, false);
                WriteUnlock();
            }
        }

        /// <summary>
        /// Mirror of Undo, with the same -1 result and the same suppression of recording during
        /// replay.
        /// </summary>
        public int Redo()
        {
            if (!Modifiable)
                return -1;

            try
            {
                WriteLock();
                SetFlag(Flags.UndoInProgress, true);
                int nOffset = _undoMgr.Redo();
				if (SynEdControl != null)
					SynEdControl.TransactionComplete();
                return nOffset;
            }
            finally
            {
                SetFlag(Flags.UndoInProgress, false);
                WriteUnlock();
            }
        }

        public void BeginCompoundAction()
        {
            try
            {
                WriteLock();
                _undoMgr.BeginCompoundAction();
            }
            finally
            {
                WriteUnlock();
            }
        }

        /// <summary>
        /// Compound actions can nest, so the control is told of a completed transaction only when
        /// the outermost one ends.
        /// </summary>
        public void EndCompoundAction()
        {
            try
            {
                WriteLock();
                _undoMgr.EndCompoundAction();
				if (!InsideCompoundAction && SynEdControl != null)
					SynEdControl.TransactionComplete();
            }
            finally
            {
                WriteUnlock();
            }
        }

        public void ClearUndoHistory()
        {
            _undoMgr.Clear();
        }

        public void MarkTokens(int nLine, ITokenHandler tokenHandler, Graphics graphics)
        {
            try
            {
                WriteLock();

                if (nLine < 0 || nLine >= _offsetMgr.LineCount)
                    throw new ArgumentOutOfRangeException("nLine");

                // Find the endmost line context that is valid
                int nStartLine = 0;
                for (int i = nLine - 1; i >= 0; i--)
                {
                    if(_offsetMgr.IsLineContextValid(i))
                    {
                        nStartLine = i;
                        break;
                    }
                }

                // Mark all the tokens in the lines we need to
                for (int i = nStartLine; i <= nLine; i++)
                {
                    string stText = GetLineText(i);
                    object prevLineContext = null;
                    object lineContext = _offsetMgr.GetLineContext(i);
                    if (i != 0 && _offsetMgr.IsLineContextValid(i - 1))
                        prevLineContext = _offsetMgr.GetLineContext(i - 1);
                    object obj = _tokenMarker.MarkTokens(prevLineContext, lineContext, i == nLine ? tokenHandler : s_dummyTokenHandler, i, stText, graphics, out _bNextLineRequested);
                    _offsetMgr.SetLineContext(i, obj);
					// When the marker asks for the next line, that line's context is invalidated
					// and the text area is repainted so it gets re-marked.
					if (_bNextLineRequested)
					{
						_offsetMgr.InvalidateLineContext(i + 1);
						if (_synEdControl != null)
							_synEdControl.TextArea.Invalidate();
					}
                }
            }
            finally
            {
                WriteUnlock();
            }
        }

		public bool GetAndResetNextLineRequested()
		{
			bool bRequested = _bNextLineRequested;
			_bNextLineRequested = false;
			return bRequested;
		}

        /// <summary>
        /// All removals form one compound action, so a single undo restores every line.
        /// </summary>
        public void RemoveTrailingWhitespace(int[] lines)
        {
            try
            {
                BeginCompoundAction();
                for (int i = 0; i < lines.Length; i++)
                {
                    string stText = GetLineText(lines[i]);
                    if (stText.Length > 0)
                    {
                        int nEnd = stText.Length - 1;
                        while (nEnd >= 0)
                        {
                            if (!Char.IsWhiteSpace(stText[nEnd]))
                                break;
                            nEnd--;
                        }

                        // nEnd is the last non-whitespace index, or -1 for an all-whitespace line.
                        // The run is removed just before the newline: for "ab  " starting at 0,
                        // the end offset is 5 and the removal is at 5 - 2 - 1 = 2, two characters
                        // long.
                        int nWhitespaceLength = stText.Length - nEnd - 1;
                        if (nWhitespaceLength > 0)
                            Remove(GetLineEndOffset(lines[i]) - nWhitespaceLength - 1, nWhitespaceLength);
                    }
                }
            }
            finally
            {
                EndCompoundAction();
            }
        }

        /// <summary>
        /// The new indent is inserted after the old one before the old one is removed. This keeps
        /// nStartOffset and nIndent pointing at the original indent, so no offset adjustment is
        /// needed.
        /// </summary>
        public void ShiftIndentLeft(int[] lines)
        {
            try
            {
                BeginCompoundAction();
                for (int i = 0; i < lines.Length; i++)
                {
                    int nStartOffset = GetLineStartOffset(lines[i]);
                    string stText = GetLineText(lines[i]);
                    int nIndent = TextUtilities.GetLeadingWhitespace(stText);
                    if (nIndent > 0)
                    {
                        int nTabSize = _properties.TabSize;
                        int nIndentSize = _properties.IndentSize;
                        bool bSpaces = _properties.NoTabs;
                        // The width is measured in columns with tabs expanded and floored at 0.
                        // For example, "\t\tx" with tab size 4 and indent size 4 goes from width 8
                        // to 4. The tab size is passed to CreateWhitespace unless NoTabs is set,
                        // in which case 0 is passed.
                        int nMax = Math.Max(0, TextUtilities.GetLeadingWhitespaceWidth(stText, nTabSize) - nIndentSize);
                        Insert(nStartOffset + nIndent, TextUtilities.CreateWhitespace(nMax, !bSpaces ? nTabSize : 0));
                        Remove(nStartOffset, nIndent);
                    }
                }
            }
            finally
            {
                EndCompoundAction();
            }
        }

        public void ShiftIndentRight(int[] lines)
        {
            try
            {
                BeginCompoundAction();
                for (int i = 0; i < lines.Length; i++)
                {
                    int nStartOffset = GetLineStartOffset(lines[i]);
                    string stText = GetLineText(lines[i]);
                    int nIndent = TextUtilities.GetLeadingWhitespace(stText);
                    
                    int nTabSize = _properties.TabSize;
                    int nIndentSize = _properties.IndentSize;
                    bool bSpaces = _properties.NoTabs;

                    // Same insert-then-remove order as ShiftIndentLeft, with the width grown by
                    // the indent size.
                    int nNew = TextUtilities.GetLeadingWhitespaceWidth(stText, nTabSize) + nIndentSize;
                    Insert(nStartOffset + nIndent, TextUtilities.CreateWhitespace(nNew, !bSpaces ? nTabSize : 0));
                    Remove(nStartOffset, nIndent);
                }
            }
            finally
            {
                EndCompoundAction();
            }
        }

        public bool IndentLine(int nLine, bool bCanIncreaseIndent, bool bCanDecreaseIndent)
        {
			string stText = GetLineText(nLine);
			int nActualIndent = 0;
			int nWidth = 0;
			int nTabSize = _properties.TabSize;
			bool bSpaces = _properties.NoTabs;
			// nActualIndent counts indent characters, while nWidth is their visual width with tabs
			// advancing to the next tab stop. With tab size 4, " \t" gives 2 characters and width
			// 1 + (4 - 1) = 4.
			for (int i = 0; i < stText.Length; i++)
			{
				if (stText[i] == ' ')
				{
					nActualIndent++;
					nWidth++;
				}
				else if (stText[i] == '\t')
				{
					nActualIndent++;
					nWidth += nTabSize - nWidth % nTabSize;
				}
				else
					break;
			}
            int nNewIndent = GetIndentForLine(nLine);
            // Returns false when no indent is available (-1, for example with no control
            // attached), or when the change goes in a direction the caller forbids. An unchanged
            // width also counts as forbidden when either direction is disallowed.
            if (nNewIndent == -1 || ((!bCanDecreaseIndent && nNewIndent <= nWidth) || (!bCanIncreaseIndent && nNewIndent >= nWidth)))
                return false;
            try
            {
                BeginCompoundAction();
                int nStartOffset = GetLineStartOffset(nLine);
                // Removing and inserting at the same start offset replaces the old indent, and the
                // compound action makes it a single undo step.
                Remove(nStartOffset, nActualIndent);
                Insert(nStartOffset, TextUtilities.CreateWhitespace(nNewIndent, !bSpaces ? nTabSize : 0));
                return true;
            }
            finally
            {
                EndCompoundAction();
            }
        }

        public void IndentLines(int nStart, int nEnd)
        {
            try
            {
                BeginCompoundAction();
                for (int i = nStart; i <= nEnd; i++)
                    IndentLine(i, true, true);
            }
            finally
            {
                EndCompoundAction();
            }
        }

        public void IndentLines(int[] lines)
        {
            try
            {
                BeginCompoundAction();
                for (int i = 0; i < lines.Length; i++)
                    IndentLine(lines[i], true, true);
            }
            finally
            {
                EndCompoundAction();
            }
        }

        /// <summary>
        /// The token marker decides the indent with the control as context; without a control, -1
        /// means "no suggestion".
        /// </summary>
        public int GetIndentForLine(int nLine)
        {
			if (_synEdControl != null)
				return _tokenMarker.GetIndentForLine(_synEdControl, nLine);
            return -1;
        }

        public int GetVirtualWidth(int nLine, int nColumn)
        {
            try
            {
                ReadLock();
                return TextUtilities.GetVirtualWidth(GetText(GetLineStartOffset(nLine), nColumn), _properties.TabSize);
            }
            finally
            {
                ReadUnlock();
            }
        }

        public int FindOffsetByVirtualColumn(int nLine, int nColumn, out int nTotalVirtualWidth)
        {
            try
            {
                ReadLock();
                return TextUtilities.FindOffsetByVirtualColumn(GetLineText(nLine), _properties.TabSize, nColumn, out nTotalVirtualWidth);
            }
            finally
            {
                ReadUnlock();
            }
        }

        /// <summary>
        /// Converts a character index to a visual column, expanding tabs to tab stops. With "\tab",
        /// tab size 4 and column 2, the tab gives 4 and 'a' gives 5, so the result is 5. A column
        /// past the end gives the width of the whole line.
        /// </summary>
        public static int GetVirtualColumn(string stText, int nTabSize, int nColumn)
        {
            int nCurrColumn = 0;
            int nVirtualColumn = 0;

            for (int i = 0; i < stText.Length; i++)
            {
                if (nCurrColumn >= nColumn)
                    return nVirtualColumn;
                
                if (stText[i] == '\t')
                {
                    nVirtualColumn += nTabSize - nVirtualColumn % nTabSize;
                }
                else
                {
                    nVirtualColumn ++;
                }
                
                nCurrColumn++;
            }
            
            return nVirtualColumn;
        }

        public int GetVirtualColumn(int nLine, int nColumn)
        {
            try
            {
                ReadLock();
                return GetVirtualColumn(GetLineText(nLine), _properties.TabSize, nColumn);
            }
            finally
            {
                ReadUnlock();
            }
        }

        /// <summary>
        /// True when the two columns differ by less than one tab width.
        /// </summary>
        public bool IsAtIntermediatePosition(int alternativeColumn, int referenceColumn)
        {
            try
            {
                ReadLock();
                return Math.Abs(alternativeColumn - referenceColumn) < _properties.TabSize;
            }
            finally
            {
                ReadUnlock();
            }
        }

        public void InsertAtColumn(int nLine, int nColumn, string stText)
        {
            try
            {
                WriteLock();
                int virtualWidth;
                int nOffset = FindOffsetByVirtualColumn(nLine, nColumn, out virtualWidth);
                if (nOffset == -1)
                {
                    // no text on the given line
                    // insert spaces adding to the virtual column
                    // insert at end of deline.
                    nOffset = GetLineEndOffset(nLine) - 1;
                    stText = TextUtilities.CreateWhitespace(nColumn - virtualWidth, 0) + stText;
                }
                else
                {
                    nOffset += GetLineStartOffset(nLine);
                }
                this.Insert(nOffset, stText);
            }
            finally
            {
                WriteUnlock();
            }
        }

        /// <summary>
        /// The last line cannot open a fold; a line opens one when the next line has a deeper fold
        /// level.
        /// </summary>
        public bool IsFoldStart(int nLine)
        {
            if (nLine == LineCount - 1)
                return false;
            return GetFoldLevel(nLine) < GetFoldLevel(nLine + 1);
        }

        /// <summary>
        /// Searches upward from the line above nLine for the nearest fold start, and returns 0 when
        /// none is found.
        /// </summary>
        public int GetFoldStart(int nLine)
        {
            for (int i = nLine - 1; i >= 0; i--)
            {
                if (GetFoldLevel(i) < GetFoldLevel(i + 1))
                    return i;
            }
            return 0;
        }

        public void InvalidateCachedFoldLevels()
        {
            _offsetMgr.LineInfoChangedFrom(0);
            if (_fvm != null)
                _fvm.Invalidate(0);
			if (SynEdControl != null)
				SynEdControl.NotifyFoldLevelChanged(0, LineCount);
        }

        /// <summary>
        /// Takes the write lock because it fills the fold-level cache. An invalid entry is
        /// recomputed from the line after the nearest valid one, and each line in between is
        /// stored. The control is told which range changed, except during an insert, where
        /// ContentInserted's own notification follows.
        /// </summary>
        public int GetFoldLevel(int nLine)
        {
            try
            {
                WriteLock();
                if (nLine < 0 || nLine >= _offsetMgr.LineCount)
                    throw new ArgumentOutOfRangeException("nLine");

                if (_offsetMgr.IsFoldLevelValid(nLine))
                    return _offsetMgr.GetFoldLevel(nLine);
                
                int nStartLine = 0;
                for (int i = nLine - 1; i >= 0; i--)
                {
                    if (_offsetMgr.IsFoldLevelValid(i))
                    {
                        nStartLine = i + 1;
                        break;
                    }
                }

                int nLevel = 0;
                bool bChanged = false;

                for (int i = nStartLine; i <= nLine; i++)
                {
                    nLevel = _foldHandler.GetFoldLevel(this, i);
                    if (nLevel != _offsetMgr.GetFoldLevel(i))
                        bChanged = true;
                    _offsetMgr.SetFoldLevel(i, nLevel);
                }

				if (bChanged && !GetFlag(Flags.InsideInsert) && SynEdControl != null)
					SynEdControl.NotifyFoldLevelChanged(nStartLine, nLine);

                return nLevel;
            }
            finally
            {
                WriteUnlock();
            }
        }

        public void GetFoldAtLine(int nLine, out int nStartLine, out int nEndLine)
        {
			if (IsFoldStart(nLine))
			{
				nStartLine = nLine;

				int nThreshold = GetFoldLevel(nLine);
				nLine++;
				while (GetFoldLevel(nLine) > nThreshold)
				{
					nLine++;
					if (nLine == LineCount)
						break;
				}
				nEndLine = nLine - 1;
			}
			else
			{
				nStartLine = nLine;
				nEndLine = nLine;

				int nThreshold = GetFoldLevel(nLine);
				while (GetFoldLevel(nStartLine) >= nThreshold && nStartLine != 0)
					nStartLine--;
				while (GetFoldLevel(nEndLine) >= nThreshold)
				{
					nEndLine++;
					if (nEndLine == LineCount) 
						break;
				}
				nEndLine--;
			}

            // Trailing empty lines are trimmed from the end of the range, but never past its
            // start.
            while (GetLineLength(nEndLine)==0 && nEndLine>nStartLine)
                nEndLine--;
        }

        public MarkRange AddMark(int nOffset, int nLength)
        {
            MarkRange mark = _offsetMgr.AddMark(nOffset, nLength);
			if (SynEdControl != null)
				SynEdControl.NotifyMarkInserted(nOffset, nLength);
            return mark;
        }

        public void RemoveMark(int nOffset, int nLength)
        {
            _offsetMgr.RemoveMark(nOffset, nLength);
			if (SynEdControl != null)
				SynEdControl.NotifyMarkRemoved(nOffset, nLength);
        }

        /// <summary>
        /// The marks are copied before clearing so that a removal notification can still be sent
        /// for each former range.
        /// </summary>
        public void ClearMarks()
        {
            MarkRange[] marks = _offsetMgr.Marks;
            _offsetMgr.ClearMarks();
			if (SynEdControl != null)
            {
				foreach (MarkRange mark in marks)
					SynEdControl.NotifyMarkRemoved(mark.Offset, mark.Length);
            }
        }

        bool GetFlag(Flags flag)
        {
            return (_flags & flag) != 0;
        }

        void SetFlag(Flags flag, bool bValue)
        {
            if (bValue)
                _flags |= flag;
            else
                _flags &= ~flag;
        }

        /// <summary>
        /// Sets InsideInsert so fold-level recomputation triggered during the update does not
        /// notify the control before the insertion notification itself. A hidden line after the
        /// insertion point has its fold expanded so the new text is visible. The count of newline
        /// positions is the number of lines added.
        /// </summary>
        void ContentInserted(int nOffset, int nLength, IList<int> endOffsetList)
        {
            bool bValid = true;
            if (SynEdControl != null)
                bValid = SynEdControl.NotifyContentModifying();

            if (bValid)
            {
                try
                {
                    SetFlag(Flags.InsideInsert, true);
                    int nStart = _offsetMgr.FindLineByOffset(nOffset);
                    if (_fvm != null && !_fvm.IsLineVisible(nStart + 1))
                        _fvm.ExpandFold(nStart, false);
                    int nCount = endOffsetList.Count;
                    _offsetMgr.ContentInserted(nStart, nOffset, nCount, nLength, endOffsetList);
                    if (nCount > 0 && _fvm != null)
                        _fvm.Invalidate(nStart);
                    Dirty = true;
                    if (SynEdControl != null && !SynEdControl.IsDisposed)
						SynEdControl.NotifyContentInserted(nStart, nOffset, nCount, nLength);
                }
                finally
                {
                    SetFlag(Flags.InsideInsert, false);
                }
            }
        }

        public int GetOpenRegions(int nLine)
        {
            return _regionManager.GetOpenRegions(nLine);
        }
    }
}
