/*
 * Handles the editor's mouse, wheel, drag-and-drop, scroll bar, layout, focus, handle-lifecycle
 * and IntelliSense-popup behaviour. A mouse press records the anchor in _nDragStart,
 * _nDragStartLine, _nDragStartOffset and _nClickCount, then runs the single- or double-click
 * action. Later moves use _nClickCount to continue as a single (character) or double (word) drag
 * until the release resets it to zero. A drag of selected text stores its source range in
 * _nDndSourceOffset and _nDndSourceLength. A drop into this same control removes that source
 * itself and clears the range, so FinishDragDrop, which runs after DoDragDrop returns, removes the
 * source only when the text went elsewhere as a move. Buffer mark notifications feed
 * RepaintAndScroll, which widens a pending repaint range and can pin the view so that edits above
 * it do not shift the visible text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Automation.Provider;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Reflection.Emit;
using _3S.CoDeSys.Utilities;
using _3S.CoDeSys.PInvoke;
using TextRenderer = ZalteVo.SynEd.TextRenderer;

namespace ZalteVo
{
	public partial class SynEdControl : UserControl
	{
        /// <summary>
        /// Widens the pending repaint range and, for changes above the view, keeps the same text on
        /// screen. nLineCount is a signed line delta: positive for insertions, negative for
        /// removals. Only start lines widen the range; the end is the largest start line seen, not
        /// start plus count. The actual repaint and scroll are left to whatever later reads the
        /// _bDelayed flags.
        /// </summary>
        private void RepaintAndScroll(int nStartLine, int nLineCount)
        {
            // Any change that adds or removes lines marks the pending update as multi-line.
            if (nLineCount != 0)
            {
                _bDelayedMultilineUpdate = true;
            }

            // The first call since the last flush starts the range at this line; later calls only
            // widen it.
            if (!_bDelayedUpdate)
            {
                _nDelayedRepaintStart = nStartLine;
                _nDelayedRepaintEnd = nStartLine;
                _bDelayedUpdate = true;
            }
            else
            {
                _nDelayedRepaintStart = Math.Min(_nDelayedRepaintStart, nStartLine);
                _nDelayedRepaintEnd = Math.Max(_nDelayedRepaintEnd, nStartLine);
            }

            // A hold position is anchored only once per pending update, and only for changes
            // starting above the first displayed physical line.
            if (_holdPosition == null && nStartLine < this.FirstPhysicalLine)
            {
                // For a change even above the first line the fold view counts as visible, the last
                // physical line is reset from the first virtual line and its recalculation is
                // deferred instead of pinning a mark.
                if (nStartLine < _fvm.FirstVisibleLine)
                {
                    _nLastPhysicalLine = _fvm.VirtualToPhysical(_nFirstLine);
                    _bDelayedRecalculateLastPhysicalLine = true;
                }
                else
                {
                    int nVirtualStartLine = _fvm.PhysicalToVirtual(nStartLine);
                    int nVirtualTargetLine = this.FirstLine + _fvm.PhysicalToVirtual(Math.Max(0, nStartLine + nLineCount)) - nVirtualStartLine;
                    _holdPosition = new MarkRange(
                        _buffer,
                        nVirtualTargetLine >= 0 ?
                        (nVirtualTargetLine < _fvm.VirtualLineCount ?
                        _buffer.GetLineStartOffset(_fvm.VirtualToPhysical(nVirtualTargetLine)) : _buffer.Length) : 0,
                        0);
                }
            }
        }

        /// <summary>
        /// A stupid test to see if the mouse is inside any selection. Does not take
        /// rectangular selections into account properly.
        /// </summary>
        private bool IsMouseInSelection(MouseEventArgs e)
        {
            // The third argument is passed as true here; the offset is compared against each
            // selection's half-open range [Start, End).
            int offset = this.XYToOffset(e.X, e.Y, true);
            foreach (Selection selection in _selection)
            {
                if (selection.Start <= offset && offset < selection.End)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Action to do on a single mouse click
        /// </summary>
        private void DoSingleClick(MouseEventArgs e)
        {
            // DragDetect needs a Win32 point; it returns true only when the user moves out of the
            // system drag rectangle with the button still held.
            POINT pt = new POINT();
            pt.x = e.X;
            pt.y = e.Y;
            // A drag starts only when the press is inside a selection and the first selection is a
            // range selection; a rectangular first selection falls through to the click handling
            // below.
            if (IsMouseInSelection(e) && _selection.Count > 0
                && _selection[0] is RangeSelection
                && User32.DragDetect(_textArea.Handle, pt))
            {
                // initiate DnD operation
                try
                {
                    string text = GetSelectedText(_selection[0]);
                    // Recorded so a drop back into this control (OnTextAreaDragDrop) or a move
                    // elsewhere (FinishDragDrop) can remove the original text.
                    _nDndSourceOffset = _selection[0].Start;
                    _nDndSourceLength = text.Length;

                    DataObject data = new DataObject(text);

                    OnBeginDragDrop(new BeginDragDropEventArgs(data));

                    // Blocks until the drop finishes or is cancelled; any drop on this control is
                    // handled inside this call, before FinishDragDrop runs.
                    DragDropEffects result = _textArea.DoDragDrop(
                        data, DragDropEffects.Copy | DragDropEffects.Move);

                    FinishDragDrop(result);
                }
                catch
                {
                }
            }
            else if ((ModifierKeys & Keys.Shift) != 0)
            {
                // Shift-click extends the selection from the mark to the clicked position.
                // Clicking past the end of the clicked line adds virtual columns measured in space
                // widths.
                int nLineEndX = ((Point)OffsetToXY(_nDragStartLine, _buffer.GetLineLength(_nDragStartLine))).X;
                int nVirtualColumns = 0;

                if (e.X > nLineEndX)
                {
                    // Example: line end at x 200 and 10-pixel characters. A click at x 235 gives
                    // 35 / 10 = 3 columns, and 235 % 10 = 5 is not above 5, so it stays 3. A click
                    // at x 237 gives 3, then 7 > 5 adds one, so it becomes 4.
                    nVirtualColumns = (e.X - nLineEndX) / _nCharWidth;
                    if (e.X % _nCharWidth > _nCharWidth / 2)
                    {
                        nVirtualColumns++;
                    }
                }

                // Holding Control with Shift makes the extended selection rectangular.
                this.ResizeSelection(this.MarkPosition, _nDragStart, nVirtualColumns, (ModifierKeys & Keys.Control) != 0);
                this.MoveCaretPosition(_nDragStart, false);

                // The anchor becomes the mark, so a drag that follows keeps extending from the
                // mark rather than from the clicked point.
                _nDragStartLine = this.MarkLine;
                _nDragStart = this.MarkPosition;
                _nDragStartOffset = _nDragStart - _buffer.GetLineStartOffset(_nDragStartLine);
            }
            else
            {
                // Without multi-select a plain click drops all selections; with it, existing
                // selections stay and the caret only moves.
                if (!_bMultiSelect)
                {
                    this.SelectNone();
                }

                this.MoveCaretPosition(_nDragStart, false);

                if ((ModifierKeys & Keys.Control) != 0)
                {
                    this.SelectWord();
                }
            }
        }

        /// <summary>
        /// Action to do on a double mouse click
        /// </summary>
        private void DoDoubleClick(MouseEventArgs e)
        {
            // An empty line has no word to select.
            if (_buffer.GetLineLength(_nDragStartLine) == 0)
            {
                return;
            }
            string text = _buffer.GetLineText(_nDragStartLine);
            // A click at the very end of the line is moved back one character so the word ending
            // there is found. This also changes the anchor used by a following word drag.
            if (_nDragStartOffset == _buffer.GetLineLength(_nDragStartLine))
            {
                _nDragStartOffset--;
            }
            string noWordSep = _buffer.TokenMarker.NoWordSep;
            // The word end is searched from one past the anchor, so the character under the anchor
            // belongs to the word.
            int nWordStart = TextUtilities.FindWordStart(text, _nDragStartOffset, noWordSep);
            int nWordEnd = TextUtilities.FindWordEnd(text, _nDragStartOffset + 1, noWordSep);
            int nLineStart = _buffer.GetLineStartOffset(_nDragStartLine);
            // The word is added to the existing selections rather than replacing them; _bDragged
            // marks that the press already produced a selection.
            this.AddToSelection(new RangeSelection(nLineStart + nWordStart, nLineStart + nWordEnd));
            this.MoveCaretPosition(nLineStart + nWordStart, false);
            _bDragged = true;
        }

        /// <summary>
        /// Action to do on a single mouse drag
        /// </summary>
        private void DoSingleDrag(MouseEventArgs e, bool bRect)
        {
            // Set first, so the release handler knows a drag happened even if the pointer is over
            // no text.
            _bDragged = true;

            // adjust virtual column to be a real column if not in 
            // block mode.
            int offset = this.XYToOffset(e.X, Math.Max(0, Math.Min(_textArea.Height, e.Y)),
                !_properties.BlockCaret && !Overwrite);

            // A negative offset means the pointer maps to no text position; the selection is left
            // unchanged.
            if (offset < 0)
            {
                return;
            }

            int line = _buffer.FindLineByOffset(offset);

            int nVirtualColumns = 0;
            // Virtual columns past the line end are counted except when the pointer line is the
            // last physical line on screen and the last screen row is not marked as that line's
            // last subregion.
            if (line != _nLastPhysicalLine || _chunkCache.LineInfo[_nLastScreenLine].LastSubregion)
            {
                int nLineEndX = ((Point)OffsetToXY(line,
                    _buffer.GetLineLength(line))).X;

                if (e.X > nLineEndX)
                {
                    nVirtualColumns = (e.X - nLineEndX) / _nCharWidth;

                    if (e.X % _nCharWidth > _nCharWidth / 2)
                    {
                        nVirtualColumns++;
                    }
                }
            }

            // A press that mapped to no offset leaves _nDragStart at -1, and then no selection is
            // grown.
            if (_nDragStart > -1)
            {
                // don't call this.SetSelectionEnd because it does not handle
                // virtual columns correctly.
                this.ResizeSelection(_nDragStart, offset, nVirtualColumns, bRect);
            }

            if (offset != _nCaret)
            {
                this.MoveCaretPosition(offset, false);
            }

            // In rectangular mode past the line end, the view is scrolled to show the virtual
            // column too, not just the real end of the line.
            if (bRect && nVirtualColumns != 0)
            {
                this.ScrollTo(line, offset - _buffer.GetLineStartOffset(line) + nVirtualColumns, false);
            }
        }

        /// <summary>
        /// Action to do on a double mouse drag
        /// </summary>
        private void DoDoubleDrag(MouseEventArgs e)
        {
            try
            {
                // Extends the selection word by word from the double-clicked word to the word
                // under the pointer. The anchor and the pointer are snapped to opposite word
                // boundaries depending on which comes first in the buffer.
                int nDragStartLineStart = _buffer.GetLineStartOffset(_nDragStartLine);
                int nDragStartLineLength = _buffer.GetLineLength(_nDragStartLine);

                int nCurOffsetInDragStartLine = _nDragStartOffset;

                int nCurOffsetInCurrentLine = 
                    XYToOffset(e.X, Math.Max(0, Math.Min(_textArea.Height, e.Y)),
                    !_properties.BlockCaret && !Overwrite);

                int theOtherLine = _buffer.FindLineByOffset(nCurOffsetInCurrentLine);
                int theOtherLineStart = _buffer.GetLineStartOffset(theOtherLine);
                int otherLineLength = _buffer.GetLineLength(theOtherLine);

                int newCaretOffsetInOtherLine = nCurOffsetInCurrentLine - theOtherLineStart;

                string theOtherLineString = _buffer.GetLineText(theOtherLine);
                string dragStartLineString = _buffer.GetLineText(_nDragStartLine);

                string noWordSep = _buffer.TokenMarker.NoWordSep;

                // Pointer before the anchor: the pointer snaps back to its word start and the
                // anchor forward to its word end, so both whole words are covered. Offsets at a
                // line's start or end are left as they are.
                if (nDragStartLineStart + _nDragStartOffset > theOtherLineStart + newCaretOffsetInOtherLine)
                {
                    // we're about to scan backwards
                    if (newCaretOffsetInOtherLine != 0 && newCaretOffsetInOtherLine != otherLineLength)
                        newCaretOffsetInOtherLine = TextUtilities.FindWordStart(theOtherLineString,
                            newCaretOffsetInOtherLine, noWordSep);

                    if (nDragStartLineLength != 0)
                        nCurOffsetInDragStartLine = TextUtilities.FindWordEnd(dragStartLineString,
                            nCurOffsetInDragStartLine, noWordSep);
                }
                else
                {
                    // scan forward
                    if (newCaretOffsetInOtherLine != 0 && otherLineLength != 0)
                        newCaretOffsetInOtherLine = TextUtilities.FindWordEnd(theOtherLineString,
                            newCaretOffsetInOtherLine, noWordSep);

                    if (nCurOffsetInDragStartLine != 0 && nCurOffsetInDragStartLine != nDragStartLineLength)
                        nCurOffsetInDragStartLine = TextUtilities.FindWordStart(dragStartLineString,
                            nCurOffsetInDragStartLine, noWordSep);
                }

                // The selection is resized only when the snapped caret position actually changes,
                // which avoids redundant work on moves within one word.
                if (theOtherLineStart + newCaretOffsetInOtherLine != _nCaret)
                {
                    this.ResizeSelection(nDragStartLineStart + nCurOffsetInDragStartLine,
                        theOtherLineStart + newCaretOffsetInOtherLine, 0, false);
                    this.MoveCaretPosition(theOtherLineStart + newCaretOffsetInOtherLine, false);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Pushes new range values into the horizontal scroll bar. The flag keeps OnSizeChanged
        /// from laying out again while changing visibility resizes things.
        /// </summary>
        private void SetHorzScrollBarValues(int nValue, int nExtent, int nMin, int nMax)
        {
            _bDuringUpdateScrollbars = true;

            _horzScrollBar.Minimum = nMin;
            _horzScrollBar.Maximum = nMax;
            // Small steps are a quarter of the visible extent; for example, an extent of 400
            // pixels gives steps of 100.
            _horzScrollBar.SmallChange = nExtent / 4;
            _horzScrollBar.LargeChange = nExtent;

            _horzScrollBar.Value = nValue;

            // A single-line editor never changes the bar's visibility here.
            if (!_bSingleLine)
            {
                bool bHorzScrollBarVisible = _horzScrollBar.Visible;

                // The bar is shown once the maximum reaches the visible extent; layout is redone
                // only when visibility actually flips, because the text area must give up or
                // regain the bar's height.
                _horzScrollBar.Visible = nMax >= nExtent;

                if (bHorzScrollBarVisible != _horzScrollBar.Visible)
                {
                    this.DoLayout();
                }
            }

            _bDuringUpdateScrollbars = false;
        }

        /// <summary>
        /// The vertical counterpart of SetHorzScrollBarValues; here the values are in lines, so the
        /// small step is one line.
        /// </summary>
        private void SetVertScrollBarValues(int nValue, int nExtent, int nMin, int nMax)
        {
            _bDuringUpdateScrollbars = true;

            _vertScrollBar.Minimum = nMin;
            _vertScrollBar.Maximum = nMax;
            _vertScrollBar.SmallChange = 1;
            _vertScrollBar.LargeChange = nExtent;

            _vertScrollBar.Value = nValue;

            if (!_bSingleLine)
            {
                bool bVertScrollBarVisible = _vertScrollBar.Visible;

                _vertScrollBar.Visible = nMax >= nExtent;

                if (bVertScrollBarVisible != _vertScrollBar.Visible)
                {
                    this.DoLayout();
                }
            }

            _bDuringUpdateScrollbars = false;
        }

        /// <summary>
        /// Releases child controls and resources once and nulls each field so that idle and layout
        /// callbacks, which check for null or for _bDisposing, do nothing afterwards.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Autoproxy can cause the Dispose(false) call again after Dispose(true) has been called.
            // So we have to prevent recall of this method.
            if (disposing && !_bDisposing)
            {
                _bDisposing = true;

                DetachFromEvents();

                // The button's image is detached before the icon it may show is disposed.
                if (_zoomButton != null)
                {
                    _zoomButton.Image = null;
                }

                if (_zoomIcon != null)
                {
                    _zoomIcon.Dispose();
                    _zoomIcon = null;
                }

                if (components != null)
                {
                    components.Dispose();
                }

                if (_quickTip != null)
                {
                    _quickTip.Dispose();
                    _quickTip = null;
                }

                if (_textArea != null)
                {
                    _textArea.Dispose();
                    _textArea = null;
                }

                if (_margin != null)
                {
                    _margin.Dispose();
                    _margin = null;
                }

                if (_horzScrollBar != null)
                {
                    _horzScrollBar.Dispose();
                    _horzScrollBar = null;
                }

                if (_vertScrollBar != null)
                {
                    _vertScrollBar.Dispose();
                    _vertScrollBar = null;
                }

                if (_properties != null)
                {
                    _properties.Dispose();
                    _properties = null;
                }

                if (_caretTimer != null)
                {
                    _caretTimer.Dispose();
                    _caretTimer = null;
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Repaints the caret line, or the whole span between the caret and a highlighted bracket,
        /// so focus-dependent caret and bracket drawing updates. This is skipped while the buffer
        /// is being changed.
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);

            if (_bBufferChanging)
            {
                return;
            }

            if (_nBracketLine != -1)
            {
                this.InvalidateLineRange(_nBracketLine, _nCaretLine);
            }
            else
            {
                this.InvalidateLine(_nCaretLine);
            }
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);

            if (_nBracketLine != -1)
            {
                this.InvalidateLineRange(_nBracketLine, _nCaretLine);
            }
            else
            {
                this.InvalidateLine(_nCaretLine);
            }
        }

        protected override void OnLeave(EventArgs e)
        {
            base.OnLeave(e);

            // Leaving the control closes the IntelliSense list (as if by escape) and any quick
            // tip.
            this.CloseIntelliSense(true);
            this.CloseQuickTip();
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);

            // Resizes caused by a scroll bar update are already handled by SetHorzScrollBarValues
            // and SetVertScrollBarValues.
            if (!_bDuringUpdateScrollbars)
            {
                this.DoLayout();
            }
        }

        /// <summary>
        /// Places the margin on the left, the text area beside it, and the scroll bars along the
        /// right and bottom. Example: width 500, visible vertical bar 17, margin 40 gives a text
        /// area 443 pixels wide starting at x 40. The method does nothing until a window handle
        /// exists or once disposal has started.
        /// </summary>
        private void DoLayout()
        {
            if (_bDisposing || !_bIsHandleExisting)
            {
                return;
            }

            int nWidth = _vertScrollBar.Visible ? _vertScrollBar.Width : 0;
            int nHeight = _horzScrollBar.Visible ? _horzScrollBar.Height : 0;

            // The margin is at full width when line numbers are shown, collapsed width otherwise,
            // and zero when hidden.
            int nLeft = _margin.Visible ? this.Properties.MarginLineNumbers ? _margin.ExpandedWidth : _margin.CollapsedWidth : 0;

            _textArea.Left = nLeft;
            _textArea.Top = 0;
            _textArea.Width = this.Width - nWidth - nLeft;
            _textArea.Height = this.Height - nHeight;

            _margin.Left = 0;
            _margin.Top = 0;
            _margin.Width = nLeft;
            _margin.Height = this.Height - nHeight;

            _horzScrollBar.Left = 0;
            _horzScrollBar.Top = this.Height - nHeight;
            _horzScrollBar.Width = this.Width - nWidth;

            _vertScrollBar.Left = this.Width - nWidth;
            _vertScrollBar.Top = 0;
            _vertScrollBar.Height = this.Height - nHeight;
        }

        /// <summary>
        /// Reapplies all display properties: fold handler, character and tab widths, wrap margin,
        /// scroll bars, and a full repaint. The flag stops reentry if any of these steps calls back
        /// here; it is cleared in finally, so a failure does not block later updates.
        /// </summary>
        internal void PropertiesChanged()
        {
            if (_bInPropertiesChanged || !_bIsHandleExisting || _bDisposing)
            {
                return;
            }

            try
            {
                _bInPropertiesChanged = true;

                _textArea.PropertiesChanged();
                _margin.PropertiesChanged();

                switch (_properties.Folding)
                {
                    case Folding.Indent:
                        _buffer.FoldHandler = new IndentFoldHandler();
                        break;
                    case Folding.Explicit:
                        _buffer.FoldHandler = new ExplicitFoldHandler();
                        break;
                    default:
                        _buffer.FoldHandler = null;
                        break;
                }

                using (Graphics g = _textArea.CreateGraphics())
                {
                    // The character width is the rendered width of one space in the default token
                    // style's font, and tabs are that many columns wide.
                    _nCharWidth = TextRenderer.GetWidth(g, _properties.SyntaxStyles[(int)Token.NULL].FontHandle, " ");
                    _nTabWidth = _properties.TabSize * _nCharWidth;

                    int nLineLengthLimitNew = _properties.MaxLineLength; 

                    if (nLineLengthLimitNew <= 0)
                    {
                        // Soft wrap with no line length limit wraps at the text area width less
                        // three character widths.
                        if (_properties.Wrap == Wrap.Soft)
                        {   // Wrap to width when Wrap==Soft and MaxLineLength==0
                            _bWrapToWidth = true;
                            _nWrapMargin = _textArea.Width - 3 * _nCharWidth;
                        }
                        else
                        {
                            _bWrapToWidth = false;
                            _nWrapMargin = 0;
                        }
                    }
                    else
                    {
                        // A positive MaxLineLength sets the wrap margin to the rendered width of
                        // that many spaces, for example 80 spaces of 8 pixels each in a
                        // fixed-pitch font gives 640.
                        string text = new string(' ', nLineLengthLimitNew);
                        _bWrapToWidth = false;
                        _nWrapMargin = TextRenderer.GetWidth(g, _properties.SyntaxStyles[(int)Token.NULL].FontHandle, text);                        
                    }

                    // Reset so the widest line is measured again under the new font and wrap
                    // settings.
                    _nMaxHorizontalScrollWidth = 0;

                    this.UpdateScrollBars();
                    this.UpdateQuickTip(false);

                    // Cached line layouts depend on the old widths, so they are discarded before
                    // the repaint.
                    _chunkCache.InvalidateAll();
                    _textArea.Repaint();
                    _margin.Repaint();
                }
            }
            finally
            {
                _bInPropertiesChanged = false;
            }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);

            // Set before PropertiesChanged and DoLayout, which both return early without a handle.
            _bIsHandleExisting = true;

            this.PropertiesChanged();
            this.DoLayout();

            _caretTimer.Start();
            this.UpdateZoomBottonsBounds();
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            if (_caretTimer != null)
            {
                _caretTimer.Stop();
            }

            // A recreated handle keeps the idle subscription; only a real teardown removes it.
            if (!RecreatingHandle)
            {
                Application.Idle -= new EventHandler(OnIdle);
            }

            _bIsHandleExisting = false;

            base.OnHandleDestroyed(e);
        }

        private void OnVertScrollBarValueChanged(object sender, EventArgs e)
        {
            // Value changes raised while the scroll bars are still being set up are ignored.
            if (_bScrollBarsInitialized)
            {
                this.FirstLine = _vertScrollBar.Value;
            }
        }

        private void OnHorzScrollBarValueChanged(object sender, EventArgs e)
        {
            if (_bScrollBarsInitialized)
            {
                // The horizontal offset is the negated scroll value, so scrolling right moves the
                // text left.
                this.HorizontalOffset = -_horzScrollBar.Value;
            }
        }

        private void OnTextAreaMouseDown(object sender, MouseEventArgs e)
        {
            // Any click breaks a run of repeated Home or End presses.
            _nSubsequentHome = 0;
            _nSubsequentEnd = 0;

            this.Focus();
            this.CloseQuickTip();
            // The caret is forced into its visible blink phase and its line repainted, so it shows
            // at once at the new place.
            _bBlink = true;
            this.InvalidateLine(_nCaretLine);

            _nDragStart = this.XYToOffset(e.X, e.Y, !_properties.BlockCaret && !Overwrite);
            // A press that maps to no text position stops here without changing the click count or
            // the drag flag.
            if (_nDragStart < 0)
            {
                return;
            }
            _nDragStartLine = _buffer.FindLineByOffset(_nDragStart);
            _nDragStartOffset = _nDragStart - _buffer.GetLineStartOffset(_nDragStartLine);

            _bDragged = false;
            _nClickCount = e.Clicks;

            #region Context menu action

            if (e.Button == MouseButtons.Right)
            {
                // A right click moves the caret only when it lands outside every selection, so
                // right-clicking a selection keeps it for the context menu.
                if (_nClickCount == 1 && !IsMouseInSelection(e))
                {
                    DoSingleClick(e);
                }

                OnTextAreaContextMenu(new ContextMenuEventArgs(false));
            }

            #endregion

            #region Single click action

            else if (_nClickCount == 1)
            {
                DoSingleClick(e);
            }

            #endregion

            #region Double click action

            else
            {
                // Any count of two or more clicks, including triple clicks, takes the
                // word-selection path.
                this.DoDoubleClick(e);
            }

            #endregion
        }

        private void OnTextAreaMouseMove(object sender, MouseEventArgs e)
        {
            // The arrow cursor over selected text signals that it can be dragged.
            _textArea.Cursor = IsMouseInSelection(e) ? Cursors.Arrow : Cursors.IBeam;

            if (e.Button != MouseButtons.Left)
            {
                return;
            }

            // Dragging above or below the text area scrolls one line per move event, so holding
            // the pointer outside keeps scrolling as long as it moves.
            if (e.Y < 0)
            {
                this.FirstLine--;
            }
            else if (e.Y >= _textArea.Height)
            {
                this.FirstLine++;
            }

            // A count of zero means no press is active, after a release for example, so nothing is
            // selected.
            if (_nClickCount == 0)
            {
                return;
            }

            if (_nClickCount == 1)
            {
                // Holding Alt during a single-click drag makes a rectangular selection.
                DoSingleDrag(e, (ModifierKeys & Keys.Alt) != 0);
            }
            else
            {
                DoDoubleDrag(e);
            }
        }

        private void OnTextAreaMouseUp(object sender, MouseEventArgs e)
        {
            _nClickCount = 0;

            if ((ModifierKeys & Keys.Control) == 0 || _bDragged
                || this.XYToOffset(e.X, e.Y, false) == _buffer.Length)
            {
                _bDragged = false;
            }
        }

        private void OnTextAreaMouseWheel(object sender, MouseEventArgs e)
        {
            // Control with the wheel is not handled here, and an open IntelliSense list takes
            // wheel input itself.
            if ((ModifierKeys & Keys.Control) != 0)
            {
                return;
            }
            else if (_intellisense != null)
            {
                return;
            }

            // Example: Delta 120 with 3 wheel lines gives 3, so ScrollUpLine runs three times;
            // Delta -240 gives -6, so ScrollDownLine runs six times. Integer division drops
            // partial steps, so a Delta of 20 with 3 lines scrolls nothing.
            int nLines = e.Delta * SystemInformation.MouseWheelScrollLines / 120;

            if (nLines < 0)
            {
                for (int i = 0; i < -nLines; i++)
                {
                    this.ScrollDownLine();
                }
            }
            else
            {
                for (int i = 0; i < nLines; i++)
                {
                    this.ScrollUpLine();
                }
            }

            // Marks the wheel event handled so the framework does not pass it on further.
            if (e is HandledMouseEventArgs)
            {
                ((HandledMouseEventArgs)e).Handled = true;
            }
        }

        private void OnTextAreaDragOver(object sender, DragEventArgs e)
        {
            IDataObject data = e.Data;
            bool bDndCopy = false;
            // Only string data dropped on a writable buffer is accepted; anything else shows the
            // no-drop effect.
            if (!_buffer.ReadOnly && data != null && data.GetDataPresent(typeof(string)))
            {
                // With key-state bit 8 set the drop copies; otherwise it moves.
                bDndCopy = (e.KeyState & 8) == 8;

                bool bDragFromWithindAM = false;

                // Data in the "AP_ST_DragDropData" format carries an integer as its first
                // ';'-separated field. When it parses and differs from this control's hash code,
                // the copy/move choice is inverted: bit 8 gives a move, otherwise a copy.
                if (e.Data != null && e.Data.GetDataPresent("AP_ST_DragDropData"))
                {
                    string dataString = (string)e.Data.GetData("AP_ST_DragDropData");
                    string[] strings = dataString.Split(';');
                    int n;
                    if (strings.Length > 0 && int.TryParse(strings[0], out n) && GetHashCode() != n)
                        bDragFromWithindAM = true;
                }

                if (bDragFromWithindAM)
                    bDndCopy = ((e.KeyState & 8) == 8) ? false : true;

                e.Effect = bDndCopy ? DragDropEffects.Copy : DragDropEffects.Move;

                // The old drop-caret line is repainted before the caret moves, so the previous
                // drop marker is erased.
                if (_nDndCaretLine >= 0)
                {
                    this.InvalidateLine(_nDndCaretLine);

                }

                // Drag coordinates arrive in screen space and must be converted before
                // hit-testing.
                Point mp = new Point(e.X, e.Y);
                mp = _textArea.PointToClient(mp);
                // Hovering within one line height of the top or bottom edge scrolls the view one
                // line per drag-over event.
                if (mp.Y < _textArea.LineHeight)
                {
                    this.FirstLine--;
                }
                else if (mp.Y >= _textArea.Height - _textArea.LineHeight)
                {
                    this.FirstLine++;
                }

                // An unmapped position sets the drop-caret line to -1, which suppresses both
                // repaints and the later insertion.
                _nDndCaret = XYToOffset(mp.X, mp.Y, !_properties.BlockCaret && !Overwrite);
                if (_nDndCaret >= 0)
                {
                    _nDndCaretLine = _buffer.FindLineByOffset(_nDndCaret);
                }
                else
                {
                    _nDndCaretLine = -1;
                }

                if (_nDndCaretLine >= 0)
                {
                    this.InvalidateLine(_nDndCaretLine);
                }
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        private void OnTextAreaGiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
        }

        private void OnTextAreaDragDrop(object sender, DragEventArgs e)
        {
            // A move (bit 8 clear) whose source is in this control removes the source before
            // inserting. Example: source at 10, length 5, drop at 30: the text is removed, and the
            // drop point becomes 25 so it still points at the same character.
            if ((e.KeyState & 8) != 8)
            {
                if (_nDndSourceOffset >= 0
                 && _nDndSourceLength >= 0
                 && _nDndCaret >= 0
                 && !IsDndCaretInSelection())
                {
                    _buffer.Remove(_nDndSourceOffset, _nDndSourceLength);

                    if (_nDndCaret >= _nDndSourceOffset)
                    {
                        _nDndCaret -= _nDndSourceLength;
                    }
                }

                // Clearing the source here stops FinishDragDrop from removing it a second time
                // after DoDragDrop returns.
                _nDndSourceOffset = -1;
                _nDndSourceLength = -1;
            }

            IDataObject data = e.Data;
            if (data == null || !data.GetDataPresent(typeof(string)) || _nDndCaret < 0)
            {
                return;
            }

            // Dropping onto selected text inserts nothing, but the drop caret is still cleared
            // below.
            if (!IsDndCaretInSelection())
            {
                string sText = (string)data.GetData(typeof(string));
                Debug.Assert(sText != null);
                // Handlers may supply replacement text; a null TextToDrop keeps the dragged
                // string.
                QueryTextToDropEventArgs2 qdea = new QueryTextToDropEventArgs2(sText, _nDndCaret, data);
                OnTextAreaQueryTextToDrop(qdea);
                if (qdea.TextToDrop != null)
                {
                    sText = qdea.TextToDrop;
                }

                _buffer.Insert(_nDndCaret, sText);
                // The inserted text becomes the selection, with the caret at its end.
                Selection selection = new RangeSelection(_nDndCaret, _nDndCaret + sText.Length);
                this.SetSelection(selection);
                this.MoveCaretPosition(_nDndCaret + sText.Length);
                this.InvalidateLine(_nDndCaretLine);
            }

            _nDndCaret = -1;
            _nDndCaretLine = -1;
        }

        private void OnTextAreaDragEnter(object sender, DragEventArgs e)
        {
        }

        private void OnTextAreaDragLeave(object sender, EventArgs e)
        {
            // Erases the drop marker once the pointer leaves without dropping.
            if (_nDndCaretLine >= 0)
            {
                this.InvalidateLine(_nDndCaretLine);
            }

            _nDndCaret = -1;
            _nDndCaretLine = -1;
        }

        private void FinishDragDrop(DragDropEffects effect)
        {
            // Runs after DoDragDrop returns. The source is still set only when the drop did not
            // happen in this control, so a move to another target removes the text here. All drag
            // fields then return to -1.
            if (effect == DragDropEffects.Move
             && _nDndSourceOffset >= 0
             && _nDndSourceLength >= 0
             && !IsDndCaretInSelection())
            {
                _buffer.Remove(_nDndSourceOffset, _nDndSourceLength);

                if (_nDndCaret >= _nDndSourceOffset)
                {
                    _nDndCaret -= _nDndSourceLength;
                }
            }

            _nDndSourceOffset = -1;
            _nDndSourceLength = -1;
            _nDndCaret = -1;
            _nDndCaretLine = -1;
        }

        private void OnCaretTimerTick(object sender, EventArgs e)
        {
            this.BlinkCaret();
        }

        /// <summary>
        /// Runs on every application idle but repaints only when the focus-within state flips, so
        /// focus changes among child controls redraw the margin and text once.
        /// </summary>
        private void OnIdle(object sender, EventArgs e)
        {
            if (ContainsFocus == _bContainsFocus)
            {
                return;
            }

            _bContainsFocus = ContainsFocus;

            if (_margin != null)
            {
                _margin.Repaint();
            }
            if (_textArea != null)
            {
                _textArea.Repaint();
            }
        }

        private void OnMarginMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                OnMarginContextMenu(EventArgs.Empty);
                return;
            }

            // The screen row comes from the y position, for example LineHeight 16 and Y 40 give
            // row 2. The chunk cache is filled up to that row so its line info exists, and a row
            // past the last one maps to -1 and is ignored.
            int idx = e.Y / _textArea.LineHeight;

            _chunkCache.UpdateChunksUpTo(idx);

            LineInfo[] lineInfo = _chunkCache.LineInfo;
            int line = (lineInfo.Length > idx) ? _chunkCache.LineInfo[idx].PhysicalLine : -1;

            if (line == -1)
            {
                return;
            }

            // A click in the band between the fold markers and the line-number area's right edge
            // selects the whole line with the caret at its end, and records the line for a margin
            // drag.
            if (e.X > _margin.FoldMarkerSize && e.X < _margin.FoldMarkerSize + _margin.ExpandedWidth - _margin.CollapsedWidth - 1)
            {
                _marginDragStartLine = line;

                int start = _buffer.GetLineStartOffset(line);
                int end = _buffer.GetLineEndOffset(line);
                RangeSelection rs = new RangeSelection(start, end);
                this.SelectNone();
                this.SetSelection(rs);
                this.MoveCaretPosition(end);
                return;
            }

            if (_buffer.IsFoldStart(line))
            {
                ClickAction action = ClickAction.None;

                // The modifier checks use equality, so a combination such as Shift+Control matches
                // none of these and leaves the action at None.
                if (ModifierKeys == Keys.Shift)
                {
                    action = _properties.MarginShiftClickAction;
                }
                else if (ModifierKeys == Keys.Control)
                {
                    action = _properties.MarginControlClickAction;
                }
                else if (ModifierKeys == Keys.Alt)
                {
                    action = _properties.MarginAltClickAction;
                }
                else if (ModifierKeys == Keys.None)
                {
                    action = _properties.MarginClickAction;
                }

                switch (action)
                {
                    case ClickAction.SelectFold:
                        _fvm.ExpandFold(line, true);
                        this.SelectFold(line);
                        break;
                    case ClickAction.ToggleFoldFully:
                        // A fold counts as expanded when the line after its start is visible.
                        // ToggleFoldFully expands with true and ToggleFold with false.
                        if (_fvm.IsLineVisible(line + 1))
                        {
                            _fvm.CollapseFold(line);
                        }
                        else
                        {
                            _fvm.ExpandFold(line, true);
                        }
                        break;
                    case ClickAction.ToggleFold:
                        if (_fvm.IsLineVisible(line + 1))
                        {
                            _fvm.CollapseFold(line);
                        }
                        else
                        {
                            _fvm.ExpandFold(line, false);
                        }
                        break;
                }
            }
            else
            {
                // Clicks on non-fold lines act only inside the highlighted bracket span and only
                // when margin bracket highlighting is on and visible.
                if (!_properties.MarginBracketHighlight)
                {
                    return;
                }

                if (!this.BracketHighlightVisible)
                {
                    return;
                }

                int nBracketLine = this.BracketLine;
                int nCaretLine = this.CaretLine;
                if (nCaretLine == nBracketLine)
                {
                    return;
                }

                // The two lines are swapped so the span test works whichever of caret and bracket
                // comes first.
                if (nCaretLine > nBracketLine)
                {
                    int tmp = nCaretLine;
                    nCaretLine = nBracketLine;
                    nBracketLine = tmp;
                }

                if (line < nCaretLine || line > nBracketLine)
                {
                    return;
                }

                // Control selects through to the matching bracket; a plain click only moves the
                // caret there.
                if ((ModifierKeys & Keys.Control) != 0)
                {
                    this.SelectToMatchingBracket();
                }
                else
                {
                    this.GotoMatchingBracket();
                }
            }
        }

        private void OnMarginMouseWheel(object sender, MouseEventArgs e)
        {
            if (_intellisense != null)
            {
                return;
            }

            // Same line arithmetic as OnTextAreaMouseWheel, but Control is not excluded and the
            // event is not marked handled.
            int nLines = e.Delta * SystemInformation.MouseWheelScrollLines / 120;
            if (nLines < 0)
            {
                for (int i = 0; i < -nLines; i++)
                {
                    this.ScrollDownLine();
                }
            }
            else
            {
                for (int i = 0; i < nLines; i++)
                {
                    this.ScrollUpLine();
                }
            }
        }

        internal void NotifyMarkInserted(int nOffset, int nLength)
        {
            int nStartLine = _buffer.FindLineByOffset(nOffset);
            int nEndLine = _buffer.FindLineByOffset(nOffset + nLength);
            // A mark within one line gives 0, so only that line is repainted and the view stays.
            this.RepaintAndScroll(nStartLine, nEndLine - nStartLine);

            // Outside a transaction the completion runs now; inside one it is left to the
            // transaction's end.
            if (!_buffer.TransactionInProgress)
            {
                TransactionComplete();
            }

            if (_ehMarkInserted != null)
            {
                MarkChangedEventArgs mce = new MarkChangedEventArgs(nOffset, nLength);
                _ehMarkInserted.Invoke(this, mce);
            }
        }

        internal void NotifyMarkRemoved(int nOffset, int nLength)
        {
            int nStartLine = _buffer.FindLineByOffset(nOffset);
            int nEndLine = _buffer.FindLineByOffset(nOffset + nLength);
            this.RepaintAndScroll(nStartLine, nStartLine - nEndLine);

            if (!_buffer.TransactionInProgress)
            {
                TransactionComplete();
            }

            if (_ehMarkRemoved != null)
            {
                MarkChangedEventArgs mce = new MarkChangedEventArgs(nOffset, nLength);
                _ehMarkRemoved.Invoke(this, mce);
            }
        }

        /// <summary>
        /// A stupid check to test if the DnD caret is in one of the selections.
        /// Doesn't take rectangular selections into account properly.
        /// </summary>
        private bool IsDndCaretInSelection()
        {
            // A drop caret of -1 lies in no selection as long as selection starts are
            // non-negative.
            foreach (Selection selection in _selection)
            {
                if (selection.Start <= _nDndCaret && _nDndCaret < selection.End)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Always returns false, whether or not a list was open.
        /// </summary>
        public bool CloseIntelliSense(bool bEscape)
        {
            if (_intellisense != null)
            {
                _intellisense.Close(bEscape);
            }

            return false;
        }

        public bool OpenIntelliSense(int nPosition, IntelliSenseItem[] isits, ThemeProperties themeProperties = null)
        {
            // Refuses while OnIntelliSenseDone is typing characters back through UserInput, so
            // that typing cannot open a new list.
            if (_bDuringUserInput)
            {
                return false;
            }

            try
            {
                // Only one list exists at a time; the previous one is closed as if by escape.
                if (_intellisense != null)
                {
                    _intellisense.Close(true);
                }

                _intellisense = new IntelliSenseView();
                _intellisensePosition = nPosition;
                _intellisense.Initialize(this, isits, themeProperties);

                // The list is offered two anchors: one below the caret line, pushed further down
                // past a quick tip, and one at the caret moved up by the quick tip height plus 4
                // when the tip lies above the caret.
                Point pt = this.PointToClient(_textArea.PointToScreen((Point)OffsetToXY(nPosition)));
                Point pt2 = pt;

                pt2.Y += _textArea.LineHeight;
                if (_quickTipSize.Height > 0)
                {
                    pt2.Y += _quickTipSize.Height;
                }

                Point pt3 = pt;
                if (_quickTipPoint.Y < pt.Y)
                {
                    pt3.Y -= _quickTipSize.Height + 4;
                }

                _intellisense.Show(pt2, pt3, 600);
                _intellisense.Done += new IntelliSenseEventHandler(OnIntelliSenseDone);
            }
            catch
            {
                // If creating or showing the list throws, the view is treated as closed.
                _intellisense = null;
                _intellisensePosition = -1;
            }

            return false;
        }

        private void OnIntelliSenseDone(object sender, IntelliSenseEventArgs e)
        {
            // Unsubscribes first, since a new list may be opened later with its own handler.
            Debug.Assert(_intellisense != null);
            if (_intellisense == null)
            {
                return;
            }
            _intellisense.Done -= new IntelliSenseEventHandler(OnIntelliSenseDone);

            if (e.SelectedItem != null)
            {
                int nRelPos = this.CaretPosition;
                int nStartOffset;
                // The token before the caret decides where the insertion starts: at that token's
                // start if one is found, otherwise at the position where the list was opened.
                Token token = _buffer.TokenMarker.FindPreSelectionToken(this, this.CaretPosition, out nStartOffset);
                int nPhysicalCaretLine = FindPhysicalLineByScreenLine(FindScreenLineByOffset(IntelliSensePosition));
                int nAbsPos = _intellisensePosition;
                if (token != null)
                {
                    nAbsPos = Buffer.GetLineStartOffset(nPhysicalCaretLine) + token.Offset;
                }

                string sSelectedText = e.SelectedItem.InsertionText ?? string.Empty;

                // With a rectangular selection, the part of the chosen text not yet typed is fed
                // through UserInput one character at a time, so every row receives it. Example:
                // token "Sys" at 100, caret at 103, item "System" types "tem". The list fields are
                // cleared first and _bDuringUserInput blocks reopening meanwhile.
                if (_selection != null && _selection.Count > 0 && _selection[0] is RectSelection)
                {
                    _intellisense = null;
                    _intellisensePosition = -1;
                    _bDuringUserInput = true;
                    string s = sSelectedText.Substring(nRelPos - nAbsPos);
                    foreach (char c in s)
                        this.UserInput(c);
                    _bDuringUserInput = false;
                    this.MoveCaretPosition(nAbsPos + sSelectedText.Length);
                }
                else
                {
                    Selection selection;
                    if (token != null && _buffer.TokenMarker.ReplaceIntelliSenseToken(this, token))
                    {   // replace it inside of the tokenmarker, because otherwise there are lots of exceptions and threading issues
                        selection = new RangeSelection(nAbsPos, nAbsPos + token.Length);
                    }
                    else
                    {
                        // Without a replaceable token the text is inserted at the position, and
                        // the choice is reported as recently used.
                        selection = new RangeSelection(nAbsPos, nAbsPos);
                        OnRegisterRecentIntellisenseComponent(new RegisterRecentIntellisenseComponentEventArgs(sSelectedText));
                    }

                    // The caret ends right after the inserted text.
                    this.SetSelectedText(selection, sSelectedText);
                    this.SetCaretPosition(nAbsPos + sSelectedText.Length, false);
                }
            }

            _intellisense = null;
            _intellisensePosition = -1;
        }

        protected virtual void OnMarginContextMenu(EventArgs e)
        {
            if (_ehMarginContextMenu != null)
            {
                _ehMarginContextMenu.Invoke(this, e);
            }
        }

        protected virtual void OnTextAreaContextMenu(EventArgs e)
        {
            if (_ehTextAreaContextMenu != null)
            {
                _ehTextAreaContextMenu.Invoke(this, e);
            }
        }

        protected override void WndProc(ref Message m)
        {
            // For message 0x214 both scroll bar handles are recreated, and the message is not
            // passed to the base handler.
            if (m.Msg == 0x214)
            {
                _vertScrollBar.ForceRecreateHandle();
                _horzScrollBar.ForceRecreateHandle();
            }
            else if (m.Msg == 0x003D /* WM_GETOBJECT */ && m.LParam == new IntPtr(AutomationInteropProvider.RootObjectId))
            {
                // Answers the accessibility root request with this control's UI Automation
                // provider instead of default handling.
                m.Result = AutomationInteropProvider.ReturnRawElementProvider(Handle, m.WParam, m.LParam, this.Provider);
            }
            else
            {
                base.WndProc(ref m);
            }
        }

        private void OnTextAreaKeyUp(object sender, KeyEventArgs e)
        {
            // The Apps key opens the text-area context menu; true marks it as keyboard-invoked,
            // where mouse clicks pass false.
            if (e.KeyCode == Keys.Apps)
            {
                OnTextAreaContextMenu(new ContextMenuEventArgs(true));
            }
        }
    }
}
