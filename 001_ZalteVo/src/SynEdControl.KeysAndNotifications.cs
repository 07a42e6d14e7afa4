/*
 * Turns keyboard input and standard Win32 edit messages into editor commands, and keeps the view,
 * selections and caret in step when the buffer reports inserted or removed text or changed folds.
 * Text, chunk and scroll changes made during a buffer transaction (compound action) are not
 * applied at once: flags, a delayed repaint range and a queue of jobs record them, and
 * TransactionComplete replays them when the transaction ends, or straight away outside one. Caret
 * scrolling, bracket highlighting and the caret event go through one queued job, so a transaction
 * triggers them at most once. Line-change-committed notifications are deferred the same way, and
 * each one ends by validating the buffer's regions.
 */
#region Using Directives

using System;
using System.Collections.Generic;




using System.Drawing.Imaging;


using System.Windows.Forms;



using _3S.CoDeSys.Utilities;
using System.ComponentModel;


using System.ComponentModel.Design;




#endregion

namespace ZalteVo
{
    public partial class SynEdControl : UserControl
    {
        #region Event Handlers (7) 

        /// <summary>
        /// Dispatches a key chord to an editor command. Many cases are written as OR-ed Keys flags
        /// whose value equals another key code. For example, Space|MButton|RButton equals Keys.Up,
        /// Space|LButton equals Prior, Space|Back equals Down, Space|RButton equals Next,
        /// Space|MButton equals Home, Space|LButton|RButton equals End, Space|MButton|LButton
        /// equals Left, Space|MButton|LButton|RButton equals Right, Back|Space|MButton|RButton
        /// equals Delete, and Back|Space|MButton|LButton equals Insert. The modifier flags keep
        /// their normal meaning.
        /// </summary>
        internal void HandleKeyDown(KeyEventArgs e)
        {

            // These flags stay true unless the key is Home or End (with or without Shift), so any
            // other key resets the matching consecutive-press counter at the end.
            bool bKeepHome = true;
            bool bKeepEnd = true;
            // Marked handled up front; only the default branch clears it, so every matched chord
            // is consumed.
            e.Handled = true;

            switch (e.KeyData)
            {
                // Ctrl+Space opens intellisense and sets a flag so the space character from the
                // following KeyPress is not typed into the text.
                case Keys.Control | Keys.Space:
                    Buffer.TokenMarker.OpenIntellisenseOnUserInput(this);
                    _bSuppressNextKeyEvent = true;
                    break;
                // Ctrl+Shift+Space asks the token marker for a quick tip at the caret.
                case Keys.Control | Keys.Shift | Keys.Space:
                    Buffer.TokenMarker.QueryStartQuickTip(this, CaretPosition);
                    break;
            

                //scrolling ---------------------------

                case Keys.Space | Keys.Control | Keys.MButton | Keys.RButton:
                    // Ctrl+Up.
                    ScrollUpLine();
                    break;
                case Keys.Space | Keys.Control | Keys.LButton:
                    // Ctrl+PageUp.
                    ScrollUpPage();
                    break;
                case Keys.Control | Keys.Space | Keys.Back:
                    // Ctrl+Down.
                    ScrollDownLine();
                    break;
                case Keys.Space | Keys.Control | Keys.RButton:
                    // Ctrl+PageDown.
                    ScrollDownPage();
                    break;


                //navigagion -----------------------
                case Keys.Right:
                    GotoNextCharacter(false,false);
                    break;
                case Keys.Shift | Keys.Space | Keys.MButton | Keys.LButton | Keys.RButton:
                    // Shift+Right extends the selection; the Alt variant below passes true as the
                    // second argument too.
                    GotoNextCharacter(true, false);
                    break;
                case Keys.Alt | Keys.Shift | Keys.Space | Keys.MButton | Keys.LButton | Keys.RButton:
                    GotoNextCharacter(true, true);
                    break;
                case Keys.Down:
                    GotoNextLine(false, false);
                    break;
                case Keys.Shift | Keys.Space | Keys.Back:
                    // Shift+Down; Alt+Shift+Down follows.
                    GotoNextLine(true, false);
                    break;
                case Keys.Alt | Keys.Shift | Keys.Space | Keys.Back:
                    GotoNextLine(true, true);
                    break;
                case Keys.Next:
                    GotoNextPage(false);
                    break;
                case Keys.Shift | Keys.Space | Keys.RButton:
                    // Shift+PageDown.
                    GotoNextPage(true);
                    break;
                case Keys.Control | Keys.MButton | Keys.LButton | Keys.RButton | Keys.Space:
                    // Ctrl+Right, then Ctrl+Shift+Right with selection.
                    GotoNextWord(false);
                    break;
                case Keys.Shift | Keys.Control | Keys.MButton | Keys.LButton | Keys.RButton | Keys.Space:
                    GotoNextWord(true);
                    break;
                case Keys.Left:
                    GotoPrevCharacter(false,false);
                    break;
                case Keys.Shift | Keys.Space | Keys.MButton | Keys.LButton:
                    // Shift+Left; Alt+Shift+Left follows.
                    GotoPrevCharacter(true, false);
                    break;
                case Keys.Alt | Keys.Shift | Keys.Space | Keys.MButton | Keys.LButton:
                    GotoPrevCharacter(true, true);
                    break;
                case Keys.Up:
                    GotoPrevLine(false, false);
                    break;
                case Keys.Shift | Keys.Space | Keys.MButton | Keys.RButton:
                    // Shift+Up; Alt+Shift+Up follows.
                    GotoPrevLine(true, false);
                    break;
                case Keys.Alt | Keys.Shift | Keys.Space | Keys.MButton | Keys.RButton:
                    GotoPrevLine(true, true);
                    break;
                case Keys.Prior:
                    GotoPrevPage(false);
                    break;
                case Keys.Shift | Keys.Space | Keys.LButton:
                    // Shift+PageUp.
                    GotoPrevPage(true);
                    break;
                case Keys.Control | Keys.Space | Keys.MButton | Keys.LButton:
                    // Ctrl+Left, then Ctrl+Shift+Left with selection.
                    GotoPrevWord(false);
                    break;
                case Keys.Control | Keys.Shift | Keys.Space | Keys.MButton | Keys.LButton:
                    GotoPrevWord(true);
                    break;
                case Keys.Home:
                    // The counter is raised before SmartHome runs, so it already includes this
                    // press. For example, the second Home in a row sees 2.
                    ++_nSubsequentHome;
                    bKeepHome = false;
                    SmartHome(false);
                    break;
                case Keys.Shift | Keys.Space | Keys.MButton:
                    // Shift+Home, counted the same way as plain Home.
                    ++_nSubsequentHome;
                    bKeepHome = false;
                    SmartHome(true);
                    break;
                case Keys.End:
                    // End presses are counted like Home; the counter is reset by any other key.
                    ++_nSubsequentEnd;
                    bKeepEnd = false;
                    SmartEnd(false);
                    break;
                case Keys.Shift | Keys.Space | Keys.LButton | Keys.RButton:
                    // Shift+End.
                    ++_nSubsequentEnd;
                    bKeepEnd = false;
                    SmartEnd(true);
                    break;
                case Keys.Control | Keys.Space | Keys.MButton:
                    // Ctrl+Home, and Ctrl+Shift+Home below.
                    GotoBufferStart(false);
                    break;
                case Keys.Control | Keys.Shift | Keys.Space | Keys.MButton:
                    GotoBufferStart(true);
                    break;
                case Keys.Control | Keys.Space | Keys.LButton | Keys.RButton:
                    // Ctrl+End, and Ctrl+Shift+End below.
                    GotoBufferEnd(false);
                    break;
                case Keys.Control | Keys.Shift | Keys.Space | Keys.LButton | Keys.RButton:
                    GotoBufferEnd(true);
                    break;

                //editing --------------------------
                case Keys.Insert:
                    ToggleOverwrite();
                    break;
                case Keys.Back:
                // Shift+Backspace behaves like plain Backspace.
                case Keys.Back | Keys.Shift:
                    Backspace();
                    break;
                case Keys.Control | Keys.Back:
                    BackspaceWord();

                    break;
                case Keys.Shift | Keys.Back | Keys.Control:
                    // Ctrl+Shift+Backspace.
                    DeleteToStartOfLine();
                    break;
                case Keys.Delete:
                    Delete();
                    break;
                case Keys.Back | Keys.Space | Keys.MButton | Keys.RButton | Keys.Control:
                    // Ctrl+Delete.
                    DeleteWord();
                    break;
                case Keys.Back | Keys.Space | Keys.MButton | Keys.RButton | Keys.Shift | Keys.Control:
                    // Ctrl+Shift+Delete.
                    DeleteToEndOfLine();
                    break;
                case Keys.Space | Keys.MButton | Keys.LButton | Keys.Alt:
                    // Alt+Left outdents and Alt+Right (next case) indents.
                    ShiftIndentLeft();
                    break;
                case Keys.Space | Keys.MButton | Keys.LButton | Keys.RButton | Keys.Alt:
                    ShiftIndentRight();
                    break;
                case Keys.Tab:
                    // Tab is routed through UserInput like a typed character; Shift+Tab, in the
                    // next case, outdents.
                    UserInput('\t');
                    break;
                case Keys.Back | Keys.Shift | Keys.LButton: // Ich brauche Shift + BackTab für die Bedienung unter Netbook
                    ShiftIndentLeft();
                    break;
                case Keys.Escape:
                    // Escape is passed to the token marker as character 27 before the local
                    // handling runs.
                    Buffer.TokenMarker.BeforeUserInput(this, (char)27);

                    // Only a rectangular selection that covers the caret is dropped; range
                    // selections are kept.
                    Selection sel = GetSelectionAtOffset(CaretPosition);
                    if (sel != null && sel is RectSelection) // deselect any rectangular selection at cursor
                        SelectNone();

                    CloseQuickTip();
                    break;
                case Keys.Z | Keys.Control:
                // Alt+Backspace is an alternative Undo chord.
                case Keys.Back | Keys.Alt:
                    Undo();
                    break;
                case Keys.C | Keys.Control:
                // Ctrl+Insert copies, Shift+Insert pastes and Shift+Delete cuts, alongside the
                // Ctrl+C/V/X chords.
                case Keys.Back | Keys.Space | Keys.MButton | Keys.LButton | Keys.Control:
                    Copy();
                    break;
                case Keys.V | Keys.Control:
                case Keys.Back | Keys.Space | Keys.MButton | Keys.LButton | Keys.Shift:
                    Paste();
                    break;
                case Keys.X | Keys.Control:
                case Keys.Back | Keys.Space | Keys.MButton | Keys.RButton | Keys.Shift:
                    Cut();
                    break;
                case Keys.Y | Keys.Control:
                    Redo();
                    break;
                default:
                    // Unmatched keys are left for normal processing, including KeyPress character
                    // input.
                    e.Handled = false;
                    break;
            }

            // A counter survives only while the same key is pressed repeatedly; any other key
            // restarts it at zero.
            if (bKeepHome)
                _nSubsequentHome = 0;

            if (bKeepEnd)
                _nSubsequentEnd = 0;

            // The token marker sees every key-down, handled or not, after the command has run.
            Buffer.TokenMarker.AfterKeyDown(this, e);
        }

        /// <summary>
        /// Handles character input after HandleKeyDown. Printable characters become UserInput
        /// calls, except for the one character that follows a Ctrl+Space shortcut.
        /// </summary>
        internal void HandleKeyPress(KeyPressEventArgs e)
        {
            e.Handled = true;

            // A '\n' character is typed as a newline only when _bControlReturnForNewline is set;
            // otherwise it falls into the switch, where control characters are ignored.
            if (e.KeyChar == '\n' && _bControlReturnForNewline)
            {
                UserInput('\n');
            }
            else
            {
                switch (e.KeyChar)
                {
                    case '\r':
                        // Enter is ignored for text while a rectangular selection covers the
                        // caret; it only clears that selection.
                        Selection sel = GetSelectionAtOffset(CaretPosition);
                        if (sel != null && sel is RectSelection) // line break would influence rect sel
                            SelectNone();
                        else
                            UserInput('\n');
                        break;
                    default:
                        if (!char.IsControl(e.KeyChar))
                        {
                            // The suppress flag swallows the space produced by the Ctrl+Space
                            // shortcut; that event is left unhandled instead of typed.
                            if (!_bSuppressNextKeyEvent)
                                UserInput(e.KeyChar);
                            else
                                e.Handled = false; // We should get the WM_CHAR (but we should not use this to input unicode-directly!)
                        }
                        // Any non-Enter key press clears the flag, so suppression applies to a
                        // single character at most. A control character also clears it.
                        _bSuppressNextKeyEvent = false;
                        break;

                }
            }
        }

        /// <summary>
        /// Answers the standard edit-control messages (undo, cut, copy, paste, clear). Each action
        /// runs only when its Can* property allows it, and the result is always zero. Other
        /// messages are left untouched.
        /// </summary>
        internal void HandleWndProc(ref Message m)
        {

            switch (m.Msg)
            {
                case WM_UNDO:
                    if (CanUndo)
                        Undo();
                    m.Result = IntPtr.Zero;
                    break;
                case WM_CUT:
                    if (CanCut)
                        Cut();
                    m.Result = IntPtr.Zero;
                    break;
                case WM_COPY:
                    if (CanCopy)
                        Copy();
                    m.Result = IntPtr.Zero;
                    break;
                case WM_PASTE:
                    if (CanPaste)
                        Paste();
                    m.Result = IntPtr.Zero;
                    break;
                case WM_CLEAR:
                    if (CanDelete)
                        Delete();
                    m.Result = IntPtr.Zero;
                    break;
            }
        }

        #endregion Event Handlers 

        #region Internal Methods (48) 

        /// <summary>
        /// Rebuilds the view after folds open or close. All cached chunks are dropped, because
        /// virtual line numbers shift.
        /// </summary>
        internal void FoldStructureChanged()
        {

            _chunkCache.InvalidateAll();
            _nFirstPhysicalLine = _fvm.VirtualToPhysical(Math.Min(
                _fvm.VirtualLineCount - 1,
                _nFirstLine));
            FirstLine = _fvm.PhysicalToVirtual(_nFirstPhysicalLine);
            // Scroll bars, quick tip and last visible line are refreshed before the margin and
            // text area repaint, so painting uses the new layout.
            UpdateScrollBars();
            UpdateQuickTip(false);
            RecalculateLastPhysicalLine();
            _margin.Repaint();
            _textArea.Repaint();
        }

        /// <summary>
        /// Resizes the horizontal scroll bar only when the widest cached line width changed.
        /// </summary>
        internal void UpdateMaxHorizontalScrollWidth()
        {
            int maxWidth = _chunkCache.MaxHorizontalScrollWidth;
            if (maxWidth != _nMaxHorizontalScrollWidth)
            {
                _nMaxHorizontalScrollWidth = maxWidth;
                // _nHorizontalOffset is negated to get the scroll value, clamped to 0..(max + one
                // char width - visible width). For example, max 500, char width 8, area width 300
                // and offset -250 give 208.
                SetHorzScrollBarValues(
                    Math.Max(0, Math.Min(_nMaxHorizontalScrollWidth + _nCharWidth - _textArea.Width,
                                            -_nHorizontalOffset)),
                    _textArea.Width,
                    0,
                    _nMaxHorizontalScrollWidth + _nCharWidth);
            }

            // Zoom button bounds are updated on every call, even when the width did not change.
            UpdateZoomBottonsBounds();
        }

        /// <summary>
        /// Derives how many whole lines fit in the text area and whether a partial line is left
        /// over. For example, height 205 with line height 20 gives 10 lines and a partial line.
        /// </summary>
        internal void RecalculateVisibleLines()
        {
            int height = _textArea.Height;
            int lineHeight = _textArea.LineHeight;
            _nVisibleLineCount = height / lineHeight;
            _bLastLinePartial = ((height % lineHeight) != 0);
            _chunkCache.RecalculateVisibleLines();

            // Listeners are told only once the window handle exists.
            if (_bIsHandleExisting)
                PropertiesChanged();
        }

        #endregion

        #region Private Methods (33) 

        /// <summary>
        /// Linear search for the subregion (wrapped piece of a line) whose half-open range [Offset,
        /// Offset+Length) holds nOffset; returns -1 if none does.
        /// </summary>
        private int FindSubregionByOffset(int nOffset, LineInfo[] lineInfo)
        {
            for (int i = 0; i < lineInfo.Length; i++)
            {
                if (nOffset >= lineInfo[i].Offset &&
                    nOffset < lineInfo[i].Offset + lineInfo[i].Length)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Converts a pixel x to an offset within a subregion, after removing the horizontal
        /// scroll. A miss (-1), or the offset just past the end, is pulled back to the subregion's
        /// last character. For example, Offset 10 and Length 5 give 14.
        /// </summary>
        private int XToSubregionOffset(LineInfo lineInfo, int x, bool bRound)
        {
            int nOffset = Chunk.XToOffset(lineInfo.Chunks,
                                          x - _nHorizontalOffset, bRound);
            if (nOffset == -1 || nOffset == lineInfo.Offset + lineInfo.Length)
                nOffset = (lineInfo.Offset + lineInfo.Length) - 1;
            return nOffset;
        }

        /// <summary>
        /// Inverse of XToSubregionOffset: chunk x position for the offset plus the horizontal
        /// scroll offset.
        /// </summary>
        private int SubregionOffsetToX(LineInfo lineInfo, int nOffset)
        {
            return _nHorizontalOffset + Chunk.OffsetToX(lineInfo.Chunks, nOffset);
        }

        /// <summary>
        /// Absolute buffer offset of a subregion: the start of its physical line plus the
        /// subregion's offset within that line.
        /// </summary>
        private int GetSubregionStartOffset(int nLine, int nSubregion)
        {
            LineInfo[] lineInfo = _chunkCache.GetLineInfosForPhysicalLine(nLine);
            return _buffer.GetLineStartOffset(lineInfo[nSubregion].PhysicalLine)
                    + lineInfo[nSubregion].Offset;
        }

        /// <summary>
        /// Adds a selection and keeps _selection sorted by Start and free of overlaps. Overlapping
        /// entries are merged into addMe (the union of their bounds) and removed.
        /// </summary>
        private void _AddToSelection(Selection addMe)
        {
            // Reversed bounds are rejected; callers must pass Start <= End.
            if (addMe.Start > addMe.End)
                throw new ArgumentOutOfRangeException("addMe.Start, addMe.End");

            // do not add if selection has no real size
            // -> but add if it is a RectSelection because we need to save the visual column position
            if (addMe.Start == addMe.End &&
                (addMe is RangeSelection ||
                   (addMe is RectSelection && ((RectSelection)addMe).ExtraEndVirt == 0)))
                return;


            // we don't check _bColumnSelection or this is used to create RectSelection;
            // nevertheless _pColumnSelStart stuff has to be initialized in MousePressed etc.

            // This should allow us to have wrd selection which extends to _buffer.Length
            if (addMe.End > _buffer.Length)
                addMe.End = _buffer.Length;

            // remove any overlapped selections
            for (int i = 0; i < _selection.Count; i++)
            {
                Selection sel = (Selection)_selection[i];
                // The merged selection keeps the type of addMe, whatever the removed entry was; i
                // is stepped back because RemoveAt shifts later items down.
                if (sel.Overlaps(addMe))
                {
                    addMe.Start = Math.Min(sel.Start, addMe.Start);
                    addMe.End = Math.Max(sel.End, addMe.End);
                    _selection.RemoveAt(i);
                    i--;
                }
            }


            // Line numbers are computed after merging, so they match the final bounds.
            addMe.StartLine = _buffer.FindLineByOffset(addMe.Start);
            addMe.EndLine = _buffer.FindLineByOffset(addMe.End);

            // insert before the next selection
            bool bFlag = false;
            // Inserted before the first selection with a larger Start, or appended if none is
            // larger.
            for (int i = 0; i < _selection.Count; i++)
            {
                Selection atHand = (Selection)_selection[i];
                if (addMe.Start < atHand.Start)
                {
                    _selection.Insert(i, addMe);
                    bFlag = true;
                    break;
                }
            }
            if (!bFlag)
            {
                _selection.Add(addMe);
            }
            // Only the lines of the added (possibly merged) selection are invalidated for repaint.
            InvalidateLineRange(addMe.StartLine, addMe.EndLine);
        }

        /// <summary>
        /// Requests caret follow-up work (scroll to caret, bracket highlight, optional caret
        /// event). Inside a buffer transaction the job is queued once and run by
        /// TransactionComplete; otherwise it runs immediately.
        /// </summary>
        private void FinishCaretUpdate(bool bDoElectricScroll, bool bFireCaretEvent)
        {
            // While a job is already queued, later calls change nothing, including the
            // electric-scroll and caret-event flags.
            if (!_bQueuedScrollTo)
            {
                _bQueuedScrollToElectric |= bDoElectricScroll;
                _bQueuedFireCaretEvent |= bFireCaretEvent;

                SynEdControl.QueuedJob qj = new SynEdControl.QueuedJob(QueuedJobMethod);

                if (_buffer.TransactionInProgress)
                {
                    _bQueuedScrollTo = true;
                    _queuedJobs.Add(qj);
                }
                else
                {
                    qj();
                }
            }
        }

        /// <summary>
        /// Runs the caret follow-up. Blink state and timer restart keep the caret visible right
        /// after it moves. Scrolling and bracket work need a window handle.
        /// </summary>
        private void QueuedJobMethod()
        {
            _bBlink = true;
            if (this._bIsHandleExisting)
            {
                _caretTimer.Stop();
                _caretTimer.Start();
                ScrollToCaret(_bQueuedScrollToElectric);
                UpdateBracketHighlight();
            }
            if (_bQueuedFireCaretEvent)
                FireCaretEvent();
            // Queue flags are cleared here, so the next FinishCaretUpdate can queue again.
            _bQueuedScrollTo = false;
            _bQueuedScrollToElectric = false;
            _bQueuedFireCaretEvent = false;

            UpdateQuickTip(true);
        }

        private void FireCaretEvent()
        {
            if (_ehCaretUpdate != null)
                _ehCaretUpdate.Invoke(this, EventArgs.Empty);
        }

        private void FireScrollEvent(bool bVertical)
        {
            if (bVertical)
            {
                if (_ehScrollVertically != null)
                    _ehScrollVertically.Invoke(this, EventArgs.Empty);
            }
            else
            {
                if (_ehScrollHorizontally != null)
                    _ehScrollHorizontally.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Inserts a tab at the caret, replacing the selection. With NoTabs, spaces pad to the next
        /// tab stop; the column count restarts after each real tab character.
        /// </summary>
        private void InsertTab()
        {
            if (this._properties.NoTabs)
            {
                int start = this._buffer.GetLineStartOffset(this._nCaretLine);
                int tabsize = this._properties.TabSize;
                string indent = this._buffer.GetText(start, this._nCaret - start);

                int len = 0;
                // Column within the current tab stop. For example, tab size 4 and text "ab" before
                // the caret give len 2, so 2 spaces are inserted; with "abcd" len wraps to 0 and 4
                // spaces follow.
                for (int i = 0; i < indent.Length; i++)
                {
                    if (indent[i] == '\t')
                        len = 0;
                    else
                    {
                        len++;
                        if (len >= tabsize)
                            len = 0;
                    }
                }
                this.SelectedText = TextUtilities.CreateWhitespace(tabsize - len, 0);
            }
            else
                this.SelectedText = "\t";
        }

        /**
         * Makes the carets line word-wrap, if neccessary.
         * @param bSpaceInserted  If true, checks if the character just entered breaks the line so that it is too long
         * @return True if line wrap occurred and bSpaceInserted was true, false otherwise.
         */
        private bool DoWordWrap(bool bSpaceInserted)
        {
            // Only hard wrap with a positive MaxLineLength can insert a line break.
            if (this._properties.Wrap == Wrap.Hard)
            {
                if (this._properties.MaxLineLength > 0)
                {
                    string line = this._buffer.GetLineText(this._nCaretLine);
                    int start = this._buffer.GetLineStartOffset(this._nCaretLine);
                    // Line length without its one-character line terminator.
                    int len = this._buffer.GetLineEndOffset(this._nCaretLine) - start - 1;
                    int position = this._nCaret - start;

                    // We don't want to wrap if there's only whitespace after the caret
                    for (int pos = position; pos < len; ++pos)
                        if (line[pos] != ' ' && line[pos] != '\t')
                            return false;

                    bool bInsertedNewLine = false;
                    int tabsize = this._properties.TabSize;
                    int maxLen = this._properties.MaxLineLength;
                    string breakChars = this._buffer.TokenMarker.WordBreakChars;
                    int currentLineWidth = 0;
                    int lastPossibleNewLinePos = -1; // currently no line word break possible
                    bool bLastPosWasWordBreak = true;   // don't make first line a space -> start with true

                    // Walks the characters before the caret, tracking display width (tabs expanded
                    // to the next stop) and the last space, tab or break character that directly
                    // follows a non-break character and still fits in maxLen.
                    for (int pos = 0; pos < position; ++pos)
                    {
                        char ch = line[pos];

                        switch (ch)
                        {
                            case '\t':
                                // Tab advances to the next multiple of tabsize. For example, width
                                // 5 with tab size 4 becomes 8.
                                currentLineWidth += tabsize - (currentLineWidth % tabsize);
                                if (!bLastPosWasWordBreak && currentLineWidth <= maxLen)
                                {
                                    lastPossibleNewLinePos = pos;
                                    bLastPosWasWordBreak = true;
                                }
                                break;
                            case ' ':
                                ++currentLineWidth;
                                if (!bLastPosWasWordBreak && currentLineWidth <= maxLen)
                                {
                                    lastPossibleNewLinePos = pos;
                                    bLastPosWasWordBreak = true;
                                }
                                break;
                            default:
                                if (breakChars != null && breakChars.IndexOf(ch) >= 0)
                                {
                                    // if currentLineWidth<maxLen there could still be
                                    // a possible word break after the next char, so this is not set here
                                    ++currentLineWidth;
                                    if (!bLastPosWasWordBreak && currentLineWidth <= maxLen)
                                    {
                                        lastPossibleNewLinePos = pos;
                                        bLastPosWasWordBreak = true;
                                    }
                                }
                                else
                                {
                                    ++currentLineWidth;
                                    // An ordinary character makes the next break character
                                    // eligible as a wrap point.
                                    bLastPosWasWordBreak = false;
                                }
                                break;
                        }

                        int insertNewLinePos;
                        // we have to insert a newline if we are above max linelength OR if
                        // the line is above maxlinelength-1 and the new char is added at
                        // the end of the line. The latter is important because we really
                        // want to break the line there, and not below
                        if (bSpaceInserted
                            && currentLineWidth == maxLen
                            && pos == position - 1)
                        {
                            insertNewLinePos = position;
                            bInsertedNewLine = true;
                        }
                        else if (currentLineWidth >= maxLen && lastPossibleNewLinePos != -1)
                        {
                            insertNewLinePos = lastPossibleNewLinePos;
                        }
                        else
                        {
                            continue;
                        }

                        try
                        {
                            // The newline insertion and re-indent form one compound action, so a
                            // single undo reverts the wrap; only the first break found is applied.
                            this._buffer.BeginCompoundAction();
                            this._buffer.Insert(start + insertNewLinePos, "\n");
                            this._buffer.IndentLine(this._nCaretLine, true, true);
                            return bInsertedNewLine;
                        }
                        finally
                        {
                            // WordWrap is one AtomicUndo
                            this._buffer.EndCompoundAction();
                        }
                    }
                }
            }

            return false;
        }

        /** 
         * Updates bracket highlight position_ info 
         */
        private void UpdateBracketHighlight()
        {
            // Nothing is tracked when neither text nor margin bracket highlighting is enabled.
            if (!(this._properties.BracketHighlight || this._properties.MarginBracketHighlight))
                return;

            // The old bracket line range is invalidated first, so the previous highlight is
            // erased.
            if (this._nBracketLine != -1)
            {
                // Clean up previous highlight
                this.InvalidateLineRange(this._nBracketLine, this._nCaretLine);
            }

            int position = this._nCaret - this._buffer.GetLineStartOffset(this._nCaretLine);

            if (position >= 0)
            {
                int startOffset;
                int length;
                // Searches from the character just before the caret (column - 1).
                MyTextUtilities.FindMatchingBracketFuzzy(this, this._nCaretLine, position - 1,
                            true, out startOffset, out length);
                if (startOffset != -1)
                {
                    this._nBracketLine = this._buffer.FindLineByOffset(startOffset);
                    this._nBracketPosition = startOffset - this._buffer.GetLineStartOffset(this._nBracketLine);
                    this._nBracketLength = length;
                    this.InvalidateLineRange(this._nBracketLine, this._nCaretLine);
                    return;
                }
            }

            // -1 in all three fields marks that no bracket is highlighted.
            this._nBracketLine = this._nBracketPosition = this._nBracketLength = -1;
        }

        /** 
         * Recalculates the _nLastPhysicalLine field 
         */
        internal void RecalculateLastPhysicalLine()
        {
            // Needs a window handle; otherwise nothing changes.
            if (!_bIsHandleExisting)
                return;

            int nLastPhysicalLineOld = _nLastPhysicalLine;

            if (_properties.Wrap == Wrap.Soft)
            {
                // With soft wrap, screen lines are scanned backwards from index _nVisibleLineCount
                // (the partial line included) to the last one that maps to a physical line;
                // PhysicalLine -1 marks a screen line past the text.
                _chunkCache.UpdateChunksUpTo(_nVisibleLineCount);
                if (_chunkCache.LineInfo == null)
                    return;

                for (int i = _nVisibleLineCount; i >= 0; i--)
                {
                    LineInfo info = _chunkCache.LineInfo[i];
                    if (info.PhysicalLine != -1)
                    {
                        _nLastPhysicalLine = info.PhysicalLine;
                        _nLastScreenLine = i;
                        break;
                    }
                }
            }
            else
            {
                // no need to cache chunks
                int line = Math.Min(_fvm.VirtualLineCount - 1, _nFirstLine + _nVisibleLineCount);
                _nLastPhysicalLine = _fvm.VirtualToPhysical(line);
                _nLastScreenLine = line - _nFirstLine;
            }

            if (nLastPhysicalLineOld != _nLastPhysicalLine)
            {
                // The visible-part event fires only when the last physical line actually changed.
                OnVisiblePartChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Repaints lines after a fold level change, unless the buffer is mid-change or nEnd is 0.
        /// The repainted range is one line lower than the reported numbers. The event is raised in
        /// every case.
        /// </summary>
        internal void NotifyFoldLevelChanged(int nStart, int nEnd)
        {
            if (!_bBufferChanging && nEnd != 0)
            {
                InvalidateLineRange(nStart - 1, nEnd - 1);
            }
            if (_ehFoldLevelChanged != null)
            {
                FoldLevelChangedEventArgs e = new FoldLevelChangedEventArgs(nStart, nEnd);
                _ehFoldLevelChanged.Invoke(this, e);
            }
        }

        internal void NotifyContentInserted(int nStartLine, int nStart, int nLineCount,
                                        int nLength)
        {
            // The held scroll anchor is shifted first, so TransactionComplete can restore the
            // first line from it.
            if (_holdPosition != null)
            {
                _holdPosition.ContentInserted(nStart, nLength);
            }


            _chunkCache.InvalidateChunksFromPhysicalLine(nStartLine);
            // Marks the last visible line for recalculation; it is recomputed in
            // TransactionComplete.
            _RecalculateLastPhysicalLine(nLineCount);
            RepaintAndScroll(nStartLine, nLineCount);

            // update selection offsets
            foreach (Selection sel in _selection)
            {
                bool bFound = false;

                // A RectSelection that starts exactly at the insertion point stays put; a
                // RangeSelection there moves. For example, range 10..20 with 3 chars inserted at
                // 10 becomes 13..23, and the same insert at 20 gives 10..23, so a selection ending
                // at the insertion point grows.
                if ((sel is RectSelection && sel.Start > nStart) ||
                    ((sel is RangeSelection) && sel.Start >= nStart))
                {                    
                    bFound = true;
                    sel.Start += nLength;
                    // Line numbers are recomputed only when the insert added lines.
                    if (nLineCount != 0)
                        sel.StartLine = _buffer.FindLineByOffset(sel.Start);
                }

                if (sel.End >= nStart)
                {
                    bFound = true;
                    sel.End += nLength;
                    if (nLineCount != 0)
                        sel.EndLine = _buffer.FindLineByOffset(sel.End);
                }

                // Shifted selections widen the delayed repaint range that TransactionComplete
                // uses.
                if (bFound)
                {
                    _nDelayedRepaintStart = Math.Min(_nDelayedRepaintStart, sel.StartLine);
                    _nDelayedRepaintEnd = Math.Max(_nDelayedRepaintEnd, sel.EndLine);
                }
            }


            // Outside a transaction the delayed work is flushed now; inside one it waits for the
            // transaction end.
            if (!this._buffer.TransactionInProgress)
                TransactionComplete();

            // Keeps the first changed line until a commit notification consumes it.
            if (_nRecentlyChangedLine < 0)
                _nRecentlyChangedLine = nStartLine;

            bool bFireLineChangedCommittedEvent;
            // update caret position
            if (_nCaret >= nStart)
                bFireLineChangedCommittedEvent = MoveCaretPositionDelayNotifyLineChangeCommitted(_nCaret + nLength, true);
            else
                bFireLineChangedCommittedEvent = MoveCaretPositionDelayNotifyLineChangeCommitted(_nCaret, true);

            if (_ehContentInserted != null)
            {
                ContentChangedEventArgs e = new ContentChangedEventArgs(
                    nStartLine, nLineCount, nStart, nLength);

                _ehContentInserted.Invoke(this, e);
            }

            // The committed notification comes after the inserted event and receives the inserted
            // line count.
            if (bFireLineChangedCommittedEvent)
                NotifyLineChangeCommitted(nLineCount);
        }

        // called from Buffer and from buffer indent events
        // Order is important. We need to do these steps in the following order:
        // 1) Update our cached values (_buffer.GetLines)
        // 2) Perform Paint and/or Scrolling
        // 3) Fire the Modified Event
        internal void NotifyContentRemoved(int nStartLine, int nStart, int nLineCount,
                                       int nLength)
        {
            if (_holdPosition != null)
            {
                // Removal keeps the order given above: cached values, then paint and scroll, then
                // events. Note the repaint here comes before the last-line flag.
                _holdPosition.ContentRemoved(nStart, nLength);
            }


            _chunkCache.InvalidateChunksFromPhysicalLine(nStartLine);
            RepaintAndScroll(nStartLine, -nLineCount);
            _RecalculateLastPhysicalLine(-nLineCount);

            // update selection offsets
            int nRemoveEnd = nStart + nLength;
            for (int i = 0; i < _selection.Count; i++)
            {
                Selection selection = (Selection)_selection[i];
                bool bChanged = false;

                // first start offset...
                if ((selection.Start > nStart) && (selection.Start <= nRemoveEnd))
                {
                    selection.Start = nStart;
                    bChanged = true;
                }
                else if (selection.Start > nRemoveEnd)
                {
                    selection.Start -= nLength;
                    bChanged = true;
                }

                // then end offset
                if ((selection.End > nStart) && (selection.End <= nRemoveEnd))
                {
                    selection.End = nStart;
                    bChanged = true;
                }
                else if (selection.End > nRemoveEnd)
                {
                    selection.End -= nLength;
                    bChanged = true;
                }

                // now remove empty selection, ...
                if (selection.Start == selection.End)
                {
                    _selection.Remove(selection);
                    i--;

                    _nDelayedRepaintStart = Math.Min(_nDelayedRepaintStart,
                                                      selection.StartLine);
                    _nDelayedRepaintEnd = Math.Max(_nDelayedRepaintEnd,
                                                    selection.EndLine);
                }
                else if (bChanged)
                {
                    // ... if not, update line pointers
                    if (nLineCount != 0)
                    {
                        selection.StartLine = _buffer.FindLineByOffset(selection.Start);
                        selection.EndLine = _buffer.FindLineByOffset(selection.End);
                    }

                    _nDelayedRepaintStart = Math.Min(_nDelayedRepaintStart,
                                                      selection.StartLine);
                    _nDelayedRepaintEnd = Math.Max(_nDelayedRepaintEnd,
                                                    selection.EndLine);
                }
            }

            if (_nRecentlyChangedLine < 0)
                _nRecentlyChangedLine = nStartLine;

            // update caret position
            //remember first physical line of first screen line
            int nFirstLine = FirstLine;
            bool bFireLineChangedCommittedEvent;

            // A caret inside the removed span goes to nStart, one at or before nStart stays, and
            // one after shifts left by nLength.
            if (_nCaret > nStart && _nCaret <= nRemoveEnd)
                bFireLineChangedCommittedEvent = MoveCaretPositionDelayNotifyLineChangeCommitted(nStart, false);
            else if (_nCaret <= nRemoveEnd) // caret was before nStart
                bFireLineChangedCommittedEvent = MoveCaretPositionDelayNotifyLineChangeCommitted(_nCaret, true);
            else
                bFireLineChangedCommittedEvent = MoveCaretPositionDelayNotifyLineChangeCommitted(_nCaret - nLength, false);

            // If moving the caret scrolled the view, the held anchor is discarded so
            // TransactionComplete does not reposition.
            if (FirstLine != nFirstLine)
                _holdPosition = null;

            if (!this._buffer.TransactionInProgress)
                TransactionComplete();

            if (_ehContentRemoved != null)
            {
                ContentChangedEventArgs e = new ContentChangedEventArgs(
                    nStartLine, nLineCount, nStart, nLength);

                _ehContentRemoved.Invoke(this, e);
            }

            // Removal always commits with a line count of 1, so listeners get
            // LineChangeCommittedEventArgs.
            if (bFireLineChangedCommittedEvent)
                NotifyLineChangeCommitted(1);
        }

        /// <summary>
        /// Asks listeners whether an edit may proceed; true when there is no listener or none set
        /// Cancel.
        /// </summary>
        internal bool NotifyContentModifying()
        {
             // we only will make something protected r/o or allow editing protected sections if
             // the buffer has a nullable listener -> if not we won't even notify the content modifying
             if (_ehContentModifying != null)
            {
                CancelEventArgs e = new CancelEventArgs();
                _ehContentModifying.Invoke(this, e);

                return !e.Cancel;
            }

            return true;
        }

        internal void NotifyDirtyChanged()
        {
            if (_ehDirtyChanged != null)
            {
                _ehDirtyChanged.Invoke(this, EventArgs.Empty);
            }
        }
        
        /// <summary>
        /// Reports the recently changed line as committed and validates the buffer's regions from
        /// it. Inside a transaction it only sets a flag; TransactionComplete reports it later.
        /// </summary>
        internal void NotifyLineChangeCommitted(int nLineCount = 1)
        {
            if (_buffer.TransactionInProgress)
            {
                // Do not commit translation if we are still in "compound action" (transaction) because
                // we might change content and this would leed to changed linestarts -> wrong Translation
                _bDelayedNotifyLineChangedCommitted = true;
            }
            else
            {
                int nStartLine = _nRecentlyChangedLine;
                _nRecentlyChangedLine = -1;
                if (_ehLineChangeCommitted != null)
                {
                    // Multi-line changes use ContentInsertedEventArgs with the line count; single
                    // lines use LineChangeCommittedEventArgs.
                    if (nLineCount > 1)
                    { // nDeletedLines > 0 because of calculations in NotifyContentInserted
                        ContentInsertedEventArgs eUpdate = new ContentInsertedEventArgs(nStartLine, nLineCount);
                        _ehLineChangeCommitted.Invoke(this, eUpdate);
                    }
                    else
                    {
                        LineChangeCommittedEventArgs eUpdate = new LineChangeCommittedEventArgs(nStartLine);
                        _ehLineChangeCommitted.Invoke(this, eUpdate);
                    }
                }

                // Validate Content
                _buffer.RegionManager.Validate(nStartLine);

            }
        }

        /// <summary>
        /// Flushes work delayed during a transaction: restores the first line from the held offset,
        /// repaints or rescrolls, recomputes the last visible line, runs queued caret jobs, then
        /// sends any deferred commit.
        /// </summary>
        internal void TransactionComplete()
        {
            if (this._bDelayedUpdate)
            {
                if (this._holdPosition != null)
                {
                    FirstLine = _fvm.PhysicalToVirtual(_buffer.FindLineByOffset(_holdPosition.Offset));

                    _holdPosition = null;
                }

                if (this._bDelayedMultilineUpdate)
                {
                    UpdateScrollBars();
                    UpdateQuickTip(false);
                    // Multi-line changes repaint from the first changed screen line down to the
                    // last screen line, because lines below shifted.
                    InvalidateScreenLineRange(_chunkCache.FindScreenLineByOffset(_nDelayedRepaintStart, 0), _nLastScreenLine);
                    _bDelayedMultilineUpdate = false;
                }
                else
                    InvalidateLineRange(_nDelayedRepaintStart, _nDelayedRepaintEnd);

                this._bDelayedUpdate = false;
            }

            if (this._bDelayedRecalculateLastPhysicalLine)
            {
                int nOldLastScreenLine = this._nLastScreenLine;
                this.RecalculateLastPhysicalLine();
                // Repaints the screen rows between the old and new last line, so rows that
                // appeared or vanished are drawn.
                this.InvalidateScreenLineRange(nOldLastScreenLine, _nLastScreenLine);
                this._bDelayedRecalculateLastPhysicalLine = false;
            }

            // Queued jobs run in the order they were added, then the queue is emptied.
            foreach (SynEdControl.QueuedJob qj in _queuedJobs)
                qj();

            _queuedJobs.Clear();

            if (_bDelayedNotifyLineChangedCommitted)
            {
                int nStartLine = _nRecentlyChangedLine;
                _nRecentlyChangedLine = -1;
                if (_ehLineChangeCommitted != null)
                {
                    // A deferred commit always uses single-line arguments, and the changed lines
                    // are unknown, so regions are validated up to the buffer's last line.
                    LineChangeCommittedEventArgs eUpdate =
                        new LineChangeCommittedEventArgs(nStartLine);
                    _ehLineChangeCommitted.Invoke(this, eUpdate);
                }

                // Validate all lines, because we dont know what really is changed.
                _buffer.RegionManager.Validate(_buffer.LineCount - 1);
                _bDelayedNotifyLineChangedCommitted = false;
            }
        }

        /// <summary>
        /// Flags a last-line recomputation for TransactionComplete whenever lines were added or
        /// removed. With soft wrap, a same-line-count edit still flags it when the fold manager's
        /// LastVisibleLine is at or before LastPhysicalLine, since rewrapping can change which line
        /// ends the screen.
        /// </summary>
        private void _RecalculateLastPhysicalLine(int nLineCount)
        {
            if (nLineCount != 0 ||
                (_properties != null && _properties.Wrap == Wrap.Soft &&
                 _fvm.LastVisibleLine - nLineCount <= LastPhysicalLine))
            {
                _bDelayedRecalculateLastPhysicalLine = true;
            }
        }
            
        #endregion Private Methods (33) 
    }

}
