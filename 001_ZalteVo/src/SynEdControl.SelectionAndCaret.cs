/*
 * Provides the editor control's selection and caret movement: it keeps a list of Selection entries
 * in _selection and a caret tracked as a buffer offset (_nCaret), a physical line (_nCaretLine)
 * and a screen line (_nCaretScreenLine). Navigation commands follow the same path. A
 * HandleSelectionModeSwitch helper may first collapse an existing selection and end the command.
 * Otherwise a target offset is computed from the buffer, the fold model _fvm and the wrapped-line
 * cache _chunkCache. The selection is then either grown through ExtendSelection or cleared, and
 * the caret goes through MoveCaretPosition, which clamps the offset, unfolds hidden lines,
 * repaints and updates the caret fields. Vertical moves copy _nMagicCaret before moving and write
 * it back afterwards, because moving the caret resets it to -1.
 */
using System;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Security.Permissions;
using System.Collections.Generic;
using System.Linq;
using _3S.CoDeSys.Utilities;

namespace ZalteVo
{
    public partial class SynEdControl : System.Windows.Forms.UserControl
    {
        #region METHODS

        #region Public

        #region Selection

        /// <summary>
        /// Selects from the caret to the bracket that matches the character just left of the caret
        /// (offset - 1), as found by FindMatchingBracketFuzzy. Min and Max put the two ends in
        /// order whichever way the match lies: with the caret at 50 and the match at 12, the range
        /// is 12..50. In multi-select mode the range is added to the existing ones; otherwise it
        /// replaces them.
        /// </summary>
        public void SelectToMatchingBracket() {
            int offset = _nCaret - _buffer.GetLineStartOffset(_nCaretLine);
            int match, end;
            MyTextUtilities.FindMatchingBracketFuzzy(this,
                _nCaretLine, offset - 1, false, out match, out end);

            // A negative match means no partner bracket was found, and the selection and caret
            // stay as they are.
            if (match < 0) {
                return;
            }
            int start = Math.Min(match, _nCaret);
            int endAdj = Math.Max(match, _nCaret);

            Selection newSelection = new RangeSelection(start, endAdj);
            if (_bMultiSelect) {
                AddToSelection(newSelection);
            } else {
                SetSelection(newSelection);
            }

            // This runs after the selection is stored. MoveCaretPosition does not touch
            // _selection, so the new range survives and the caret ends on the bracket end of it.
            MoveCaretPosition(match);
        }

        /// <summary>
        /// Replaces the selections with the gaps between them, walking _selection in list order and
        /// starting each gap where the previous entry ends. For entries 3..5 and 8..10 in a
        /// 12-character buffer the result is 0..3, 5..8 and 10..12. A gap can be empty when an
        /// entry starts at 0 or touches the next one.
        /// </summary>
        public void InvertSelection() {
            Selection[] newSelection = new Selection[_selection.Count + 1];
            int i = 0;
            int newStart = 0;
            for (; i < _selection.Count; i++) {
                Selection sel = _selection[i];
                newSelection[i] = new RangeSelection(newStart, sel.Start);
                newStart = sel.End;
            }
            // The last gap runs from the end of the final entry to the buffer end. With no
            // selections at all, this single range covers the whole text.
            newSelection[_selection.Count] = new RangeSelection(newStart, _buffer.Length);
            Selection = newSelection;
        }

        /// <summary>
        /// Replaces every selection with the given one, or with none when it is null, and then
        /// raises the caret event.
        /// </summary>
        public void SetSelection(Selection selection) {
            // Called before Clear, while the outgoing selections are still in _selection.
            InvalidateSelectedLines();
            _selection.Clear();
            if (selection != null)
                _AddToSelection(selection);
            FireCaretEvent();
        }

        /// <summary>
        /// Clears every selection by assigning null to the Selection property.
        /// </summary>
        public void SelectNone() {
            Selection = null;
        }

        /// <summary>
        /// Adds each entry of the array in order. A null array adds nothing, but the caret line is
        /// still repainted and the caret event still fires.
        /// </summary>
        public void AddToSelection(Selection[] selection) {
            if (selection != null) {
                foreach (Selection sel in selection) {
                    _AddToSelection(sel);
                }
            }
            InvalidateLine(_nCaretLine);
            FireCaretEvent();
        }

        /// <summary>
        /// Adds one selection without clearing the others, repaints the caret line and raises the
        /// caret event. The argument is passed on to _AddToSelection unchecked.
        /// </summary>
        public void AddToSelection(Selection selection) {
            _AddToSelection(selection);
            InvalidateLine(_nCaretLine);
            FireCaretEvent();
        }

        /// <summary>
        /// Returns the first selection in list order whose range contains the offset, or null. Both
        /// ends count, so with a selection 5..10 the offsets 5 and 10 both find it. This is why a
        /// caret sitting right after a selection still counts as being on it.
        /// </summary>
        public Selection GetSelectionAtOffset(int nOffset) {
            foreach (Selection s in _selection) {
                if ((nOffset >= s.Start) && (nOffset <= s.End)) {
                    return s;
                }
            }
            return null;
        }

        /// <summary>
        /// Removes the given entry, repaints the lines it covered and the caret line, and raises
        /// the caret event.
        /// </summary>
        public void RemoveFromSelection(Selection selection) {
            _selection.Remove(selection);
            InvalidateLineRange(selection.StartLine, selection.EndLine);
            InvalidateLine(_nCaretLine);
            FireCaretEvent();
        }

        /// <summary>
        /// Removes whichever selection contains the offset (both ends inclusive). When none does,
        /// nothing is repainted and no event fires.
        /// </summary>
        public void RemoveFromSelection(int nOffset) {
            Selection selItem = GetSelectionAtOffset(nOffset);
            if (selItem != null) {
                _selection.Remove(selItem);
                InvalidateLineRange(selItem.StartLine, selItem.EndLine);
                InvalidateLine(_nCaretLine);
                FireCaretEvent();
            }
        }

        /// <summary>
        /// Replaces the selection containing nOffset (if any) with a new one from nOffset to nEnd,
        /// either a RectSelection or a plain RangeSelection. nExtraEndVirt belongs to the nEnd side
        /// and follows it through the swap below.
        /// </summary>
        public void ResizeSelection(int nOffset, int nEnd, int nExtraEndVirt, bool bRect) {
            Selection oldSelItem = GetSelectionAtOffset(nOffset);
            if (oldSelItem != null) {
                _selection.Remove(oldSelItem);
                InvalidateLineRange(oldSelItem.StartLine, oldSelItem.EndLine);
            }
            bool bSwap = false;
            // The ends are put in ascending order. For nOffset 20 and nEnd 12 the range becomes
            // 12..20, and because the old end is now the start, the extra virtual columns go to
            // ExtraStartVirt instead of ExtraEndVirt.
            if (nEnd < nOffset) {
                int nTemp = nOffset;
                nOffset = nEnd;
                nEnd = nTemp;
                bSwap = true;
            }
            Selection selItem;
            if (bRect) {
                RectSelection rectSel = new RectSelection(nOffset, nEnd);
                if (bSwap)
                    rectSel.ExtraStartVirt = nExtraEndVirt;
                else
                    rectSel.ExtraEndVirt = nExtraEndVirt;
                selItem = rectSel;
            } else {
                selItem = new RangeSelection(nOffset, nEnd);
            }
            _AddToSelection(selItem);
            FireCaretEvent();
        }

        /// <summary>
        /// Grows or shrinks a selection as the caret moves from nOffset to nEnd, keeping the far
        /// end of any selection under the caret as the anchor. With a selection 10..20 and the
        /// caret at 20 moving to 25, the result is 10..25. With the caret at 10 moving to 5, the
        /// result is 5..20. With the caret at 10 moving to 25, the range becomes 25..20 and is
        /// swapped to 20..25. A found entry that the caret touches at neither end is simply
        /// dropped, and the new range runs from nOffset to nEnd. The result is always a
        /// RangeSelection, even when a RectSelection was found.
        /// </summary>
        public void ExtendSelection(int nOffset, int nEnd) {
            // Try to find an existing selection
            Selection sel = GetSelectionAtOffset(nOffset);
            if (sel != null) {
                // Yes, it's there -> remove it
                _selection.Remove(sel);
                InvalidateLineRange(sel.StartLine, sel.EndLine);
                // Now find out how to resize the existing selection
                if (nOffset == sel.Start) {
                    // selection was max-extended to the left
                    // => Resize to new offsets
                    nOffset = nEnd;
                    nEnd = sel.End;
                } else if (nOffset == sel.End) {
                    // selection was max-extended to the right
                    // => Resize to new offsets
                    nOffset = sel.Start;
                }
            }
            if (nEnd < nOffset) {
                // Swap offsets if caret start > end
                int n = nEnd;
                nEnd = nOffset;
                nOffset = n;
            }
            _AddToSelection(new RangeSelection(nOffset, nEnd));
            FireCaretEvent();
        }

        /// <summary>
        /// Collects the text of one selection by letting it write into a builder over the current
        /// buffer.
        /// </summary>
        public string GetSelectedText(Selection selection) {
            LStringBuilder sb = new LStringBuilder();
            selection.GetText(_buffer, sb);
            return sb.ToString();

        }

        /// <summary>
        /// Returns null when nothing is selected and a single selection's text unchanged. Several
        /// selections are joined in list order with stSeparator between them, so three entries give
        /// "a" + sep + "b" + sep + "c".
        /// </summary>
        public string GetSelectedText(string stSeparator) {
            if (_selection.Count == 0) {
                return null;
            } else if (_selection.Count == 1) {
                LStringBuilder sb = new LStringBuilder();
                _selection[0].GetText(_buffer, sb);
                return sb.ToString();
            } else {
                LStringBuilder sb = new LStringBuilder();
                for (int i = 0; i < _selection.Count; i++) {
                    if (i != 0)
                        sb.Append(stSeparator);
                    _selection[i].GetText(_buffer, sb);
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Lets the selection replace its own text and then puts the caret at the offset SetText
        /// returns. It throws InvalidOperationException before any change when the buffer is not
        /// modifiable.
        /// </summary>
        public void SetSelectedText(Selection selection, string stText) {
            if (!_buffer.Modifiable) {
                throw new System.InvalidOperationException(Strings.TextCannotBeModified);
            }
            // The text change and the caret move are bracketed by BeginCompoundAction and
            // EndCompoundAction. The finally block keeps the two calls paired even when SetText
            // throws.
            try {
                _buffer.BeginCompoundAction();
                int nNewCaret = selection.SetText(_buffer, stText);
                MoveCaretPosition(nNewCaret);
            } finally {
                _buffer.EndCompoundAction();
            }
        }
        #endregion

        /// <summary>
        /// Toggles the blink flag and repaints the caret line on each call while blinking is
        /// enabled. With blinking disabled, the flag is pinned to true and nothing is repainted.
        /// </summary>
        public void BlinkCaret() {
            if (_properties.CaretBlink) {
                _bBlink = !_bBlink;
                this.InvalidateLine(_nCaretLine);
            } else {
                _bBlink = true;
            }
        }

        /// <summary>
        /// Puts the caret at the start of the screen line halfway down the view, for example row 10
        /// of 20 visible rows. A -1 result means that row has no text, and the caret is left where
        /// it is.
        /// </summary>
        public void CenterCaret() {
            int caret = GetScreenLineStartOffset(_nVisibleLineCount / 2);
            if (caret != -1)
                CaretPosition = caret;
        }

        /// <summary>
        /// Drops all selections and then moves the caret. bDoElectricScroll is passed on unchanged.
        /// </summary>
        public void SetCaretPosition(int nNewCaret, bool bDoElectricScroll) {
            _selection.Clear();
            InvalidateSelectedLines();
            MoveCaretPosition(nNewCaret, bDoElectricScroll);
        }

        /// <summary>
        /// Shorthand that always asks for electric scrolling.
        /// </summary>
        public void MoveCaretPosition(int nNewCaret) {
            MoveCaretPosition(nNewCaret, true);
        }

        /// <summary>
        /// Moves the caret and, when the helper reports that the caret has left a recently changed
        /// line, calls NotifyLineChangeCommitted.
        /// </summary>
        public void MoveCaretPosition(int nNewCaret, bool bDoElectricScroll) {
          if(MoveCaretPositionDelayNotifyLineChangeCommitted(nNewCaret, bDoElectricScroll)) {
              NotifyLineChangeCommitted(1);
          }
        }
        /// <summary>
        /// Does the caret move itself and reports, without acting on it, whether a line-change
        /// notification is due. The report is computed after every call, including when the caret
        /// did not move.
        /// </summary>
        private Boolean MoveCaretPositionDelayNotifyLineChangeCommitted(int nNewCaret, bool bDoElectricScroll) {
            // The target is clamped into 0..Length: -5 becomes 0, and Length + 3 becomes Length,
            // the position after the last character.
            if (nNewCaret < 0) {
                nNewCaret = 0;
            }
            if (nNewCaret > _buffer.Length) {
                nNewCaret = _buffer.Length;
            }
            // An unchanged position skips all line and repaint work but still runs
            // FinishCaretUpdate, with false as its second argument instead of true.
            if (_nCaret == nNewCaret) {
                FinishCaretUpdate(bDoElectricScroll, false);
            } else {
                int newCaretLine = _buffer.FindLineByOffset(nNewCaret);
                // Any horizontal move clears the remembered column. Vertical moves save their own
                // copy before calling here and restore it afterwards.
                _nMagicCaret = -1;
                // A caret may not rest inside a collapsed fold. In narrowed mode every fold is
                // expanded; otherwise only the fold hiding the target line is.
                if (!_fvm.IsLineVisible(newCaretLine)) {
                    if (_fvm.IsNarrowed) {
                        _fvm.ExpandAllFolds();
                    }
                    else {
                        _fvm.ExpandFold(newCaretLine, false);
                    }
                }
                // Within the same physical line only the caret's current screen line is repainted.
                // On a line change, the span from the old screen line to the new one is repainted
                // (just the new one when the old is -1), and the new screen line is cached.
                if (_nCaretLine == newCaretLine) {
                    if (_nCaretScreenLine != -1)
                        InvalidateScreenLineRange(_nCaretScreenLine, _nCaretScreenLine);
                } else {
                    int newCaretScreenLine = _chunkCache.FindScreenLineByOffset(newCaretLine, nNewCaret - _buffer.GetLineStartOffset(newCaretLine));
                    if (_nCaretScreenLine == -1)
                        InvalidateScreenLineRange(newCaretScreenLine, newCaretScreenLine);
                    else
                        InvalidateScreenLineRange(_nCaretScreenLine, newCaretScreenLine);
                    _nCaretScreenLine = newCaretScreenLine;
                }
                _nCaret = nNewCaret;
                _nCaretLine = newCaretLine;
                FinishCaretUpdate(bDoElectricScroll, true);
            }
            // True only when _nRecentlyChangedLine is a valid line index and differs from the new
            // caret line, meaning the caret has left the line that was last edited.
            return (_nRecentlyChangedLine >= 0 && _nRecentlyChangedLine < this.Buffer.LineCount) && (_nRecentlyChangedLine!=_nCaretLine);
        }

        #endregion

        #region Caret

        #region Down

        /// <summary>
        /// Moves the caret one position right. At the last position of a line it wraps to the start
        /// of the next visible line, so folded lines are skipped. With bSelect the selection is
        /// grown (as a rectangle when bRect); otherwise a single-select editor drops its
        /// selections.
        /// </summary>
        public void GotoNextCharacter(bool bSelect, bool bRect) {
            // check if there is a rect-selection at all
            // if not, GetSelectionAtOffset will return null
            // if there is one, move the caret inside it only
            Selection selItem = GetSelectionAtOffset(_nCaret);
            if ((selItem != null)
                && (selItem is RectSelection)
                && !bSelect) {
                // Inside a rectangle the caret may go right only up to the rectangle's right edge
                // on the current line: the left edge column plus the width measured on the
                // rectangle's first line. With the left edge at column 4 and a width of 3, a caret
                // at column 6 can move to 7, but a caret at 7 stays put. The method returns in
                // both cases.
                int lineStart = _buffer.GetLineStartOffset(selItem.StartLine);
                int selStart = selItem.Start - lineStart;
                int selLen = selItem.GetEnd(_buffer, selItem.StartLine) - selItem.GetStart(_buffer, selItem.StartLine);
                if (CaretPosition + 1 <= _buffer.GetLineStartOffset(CaretLine) + selStart + selLen) {
                    MoveCaretPosition(CaretPosition + 1);
                }
                return;
            }

            // if there is a selection and we don't extend it
            // -> just set caret to its end and we're done.
            if (HandleSelectionModeSwitchForward(bSelect))
                return;

            // At end of text?
            if (_nCaret == _buffer.Length) {
                return;
            }
            int nCaretNew;
            // GetLineEndOffset - 1 is the last caret position on the line, the offset of the line
            // terminator, so one step past it lands on the next visible line.
            if (_nCaret == _buffer.GetLineEndOffset(_nCaretLine) - 1) {
                int nNewHardLine = _fvm.GetNextVisibleLine(_nCaretLine);
                if (nNewHardLine == -1) {
                    // We should never get here since there must be
                    // a line visible below the line the caret is in
                    return;
                }
                nCaretNew = _buffer.GetLineStartOffset(nNewHardLine);
            } else {
                nCaretNew = _nCaret + 1;
            }
            bool bMoveCaret = true;
            if (bSelect) {

                // Rectangular growth needs at most one existing selection, since SingleOrDefault
                // throws when there are several. The selection computes the moved rectangle and,
                // through bMoveCaret, whether the caret follows. A null rectangle ends the command
                // unchanged.
                if (bRect) {
                    Selection sel = _selection.SingleOrDefault();
                    if (sel != null) {
                        RectSelection selectionNew = sel.CreateRectSelectionByMovingRight(_buffer, _nCaret, out bMoveCaret);

                        if (selectionNew == null)
                            return;

                        SetSelection(selectionNew);
                    } else {
                        ExtendSelection(_nCaret, nCaretNew);
                    }

                } else {
                    ExtendSelection(_nCaret, nCaretNew);
                }

            } else {
                // In multi-select mode the existing selections are kept while the caret moves
                // freely.
                if (!_bMultiSelect) {
                    SelectNone();
                }
            }

            if (bMoveCaret) {
                MoveCaretPosition(nCaretNew);
            }
        }

        /// <summary>
        /// Moves the caret down one screen row, keeping the remembered column _nMagicCaret. That
        /// row is either the next wrapped part of the same physical line or the first part of the
        /// next visible line.
        /// </summary>
        public void GotoNextLine(bool bSelect, bool bRect = false) {
            if (HandleSelectionModeSwitchForward(bSelect))
                return;

            // Each LineInfo describes one screen row (subregion) of the wrapped physical line.
            // iSubRegion is the row that holds the caret.
            LineInfo[] li = _chunkCache.GetLineInfosForPhysicalLine(_nCaretLine);
            int nXOffset = _nCaret - _buffer.GetLineStartOffset(_nCaretLine);

            int iSubRegion = FindSubregionByOffset(nXOffset, li);
            // With no remembered column, the caret's current x in its row becomes the goal column
            // for this and later vertical moves.
            int nMagicCaret = _nMagicCaret;
            if (nMagicCaret == -1) {
                nMagicCaret = SubregionOffsetToX(li[iSubRegion], nXOffset);
            }
            int nCaretNew;

            if (iSubRegion != li.Length - 1) {
                nCaretNew = _buffer.GetLineStartOffset(_nCaretLine) + XToSubregionOffset(li[iSubRegion + 1], nMagicCaret, true);
            } else {
                int nNewHardLine = _fvm.GetNextVisibleLine(_nCaretLine);
                // On the last visible line the caret goes to the end of that line. If it is
                // already there, nothing happens.
                if (nNewHardLine == -1) {
                    int nLastCaretPosition = _buffer.GetLineEndOffset(_nCaretLine) - 1;
                    if (_nCaret == nLastCaretPosition)                    
                        return;                    
                    nCaretNew = nLastCaretPosition;
                } else {
                    li = _chunkCache.GetLineInfosForPhysicalLine(nNewHardLine);
                    // The goal column passed to XToSubregionOffset is nMagicCaret + 1 here, but
                    // nMagicCaret when staying inside the same physical line.
                    nCaretNew = _buffer.GetLineStartOffset(nNewHardLine) + XToSubregionOffset(li[0], nMagicCaret + 1, true);
                }
            }
            bool bMoveCaret = true;
            if (bSelect) {

                if (bRect) {
                    Selection sel = _selection.SingleOrDefault();
                    // Without any selection, a zero-width rectangle is started at the caret's
                    // virtual column, which may lie beyond the line's real text, before it is
                    // stretched down.
                    if (sel == null) {
                        int nCaretLine = _buffer.FindLineByOffset(_nCaret);
                        int nOffsetInLine = _nCaret - _buffer.GetLineStartOffset(nCaretLine);

                        int hardStart = this.Buffer.GetVirtualColumn(nCaretLine, nOffsetInLine);

                        sel = new RectSelection(_buffer, nCaretLine, hardStart, nCaretLine, hardStart);
                    }
                    RectSelection selectionNew = sel.CreateRectSelectionByMovingDown(_buffer, _nCaret, out bMoveCaret);

                    if (selectionNew == null)
                        return;

                    SetSelection(selectionNew);

                } else {
                    ExtendSelection(_nCaret, nCaretNew);
                }
            } else {
                if (!_bMultiSelect) {
                    SelectNone();
                }
            }
            if (bMoveCaret) {
                MoveCaretPosition(nCaretNew);
            }

            // Written back after MoveCaretPosition has reset it, so a run of Down presses keeps
            // the column. Passing a short line lands the caret at that line's end, and the next
            // long line brings it back to the old column.
            _nMagicCaret = nMagicCaret;
        }

        /// <summary>
        /// Scrolls the view one page down and moves the caret the same number of virtual (unfolded)
        /// lines, keeping its remembered column.
        /// </summary>
        public void GotoNextPage(bool bSelect) {
            if (HandleSelectionModeSwitchForward(bSelect))
                return;

            int nVirtLineCount = _fvm.VirtualLineCount;
            int nMagicCaret = _nMagicCaret;
            // Near the end, the top line is clamped so the last page fills the view. With 100
            // virtual lines, 20 visible and the top at 65, 65 + 40 >= 99, so FirstLine becomes 80.
            // With the top at 30, FirstLine becomes 50.
            if (_nFirstLine + (2 * _nVisibleLineCount) >= nVirtLineCount - 1) {
                FirstLine = nVirtLineCount - _nVisibleLineCount;
            } else {
                FirstLine = _nFirstLine + _nVisibleLineCount;
            }
            int nHardLine;
            // The caret's line is converted to a virtual index, moved down a page, capped at the
            // last virtual line, and converted back to a physical line. XToOffset receives
            // nMagicCaret + 1, which is 0 when no column is remembered (-1).
            nHardLine = _fvm.VirtualToPhysical(
                            Math.Min(nVirtLineCount - 1,
                                _fvm.PhysicalToVirtual(_nCaretLine)
                                + _nVisibleLineCount)
                        );
            int nCaretNew = _buffer.GetLineStartOffset(nHardLine)
                                     + XToOffset(nHardLine, nMagicCaret + 1);
            if (bSelect) {
                ExtendSelection(_nCaret, nCaretNew);
            } else {
                if (!_bMultiSelect) {
                    SelectNone();
                }
            }
            MoveCaretPosition(nCaretNew);
            _nMagicCaret = nMagicCaret;
        }

        /// <summary>
        /// Moves to the start of the next visible line that is empty or holds only spaces and tabs.
        /// If no such line follows, the caret goes to the buffer end.
        /// </summary>
        public void GotoNextParagraph(bool bSelect) {
            if (HandleSelectionModeSwitchForward(bSelect))
                return;

            int nCaretNew = _buffer.Length;
            for (int i = _nCaretLine + 1; i < _buffer.LineCount; i++) {
                if (!_fvm.IsLineVisible(i)) {
                    continue;
                }
                string stHardLine = _buffer.GetLineText(i);
                bool bOnlyTabs = true;
                // The scan stops at the first character that is neither tab nor space, so
                // bOnlyTabs stays true only for blank or whitespace-only lines.
                foreach (char ch in stHardLine) {
                    if (ch != '\t' && ch != ' ') {
                        bOnlyTabs = false;
                    }
                    if (!bOnlyTabs) {
                        break;
                    }
                }
                if (bOnlyTabs) {
                    nCaretNew = _buffer.GetLineStartOffset(i);
                    break;
                }
            }
            if (bSelect) {
                ExtendSelection(_nCaret, nCaretNew);
            } else {
                if (!_bMultiSelect) {
                    SelectNone();
                }
            }
            MoveCaretPosition(nCaretNew);
        }

        /// <summary>
        /// Word move with the default mode, in which a single FindWordEnd step may stop on
        /// whitespace.
        /// </summary>
        public void GotoNextWord(bool bSelect) {
            GotoNextWord(bSelect, false);
        }
        /// <summary>
        /// Moves right by one word within the line. nCaretLine starts as the caret's column in its
        /// line and is turned into a buffer offset before use. At the end of a line the caret goes
        /// to the start of the next visible line, and on the last one nothing happens.
        /// </summary>
        public void GotoNextWord(bool bSelect, bool bStdNextPrevWord) {
            if (HandleSelectionModeSwitchForward(bSelect))
                return;

            int nLineStartOffset = _buffer.GetLineStartOffset(_nCaretLine);
            int nCaretLine = _nCaret - nLineStartOffset;
            string stHardLine = _buffer.GetLineText(_nCaretLine);
            string stSep = _buffer.TokenMarker.NoWordSep;
            if (nCaretLine == stHardLine.Length) {
                int nNewHardLine = _fvm.GetNextVisibleLine(_nCaretLine);
                if (nNewHardLine == -1) {
                    return;
                }
                nCaretLine = _buffer.GetLineStartOffset(nNewHardLine);
            } else {
                nCaretLine = TextUtilities.FindWordEnd(stHardLine, nCaretLine + 1, stSep);
                // In standard mode FindWordEnd is repeated while the result sits on whitespace, so
                // the caret skips over blanks and stops at the end of the next word or at the line
                // end.
                if (bStdNextPrevWord) {
                    while (nCaretLine < stHardLine.Length && Char.IsWhiteSpace(stHardLine[nCaretLine]))
                        nCaretLine = TextUtilities.FindWordEnd(stHardLine, nCaretLine + 1, stSep);
                }
                nCaretLine += nLineStartOffset;
            }
            if (bSelect) {
                ExtendSelection(_nCaret, nCaretLine);
            } else {
                if (!_bMultiSelect) {
                    SelectNone();
                }
            }
            MoveCaretPosition(nCaretLine);
        }

        #endregion

        #region Up

        /// <summary>
        /// Moves the caret one position left, wrapping at a line start to the last position of the
        /// previous visible line. Selection growth and clearing follow the same rules as
        /// GotoNextCharacter.
        /// </summary>
        public void GotoPrevCharacter(bool bSelect, bool bRect) {
            Selection selItem = GetSelectionAtOffset(_nCaret);
            if ((selItem != null) 
                && (selItem is RectSelection)
                && !bSelect) {
                int lineStart = _buffer.GetLineStartOffset(selItem.StartLine);
                int selStart = selItem.Start - lineStart;
                int selEnd = selItem.GetEnd(_buffer, selItem.StartLine);
                int selStartVirt = selItem.GetStart(_buffer, selItem.StartLine);
                int selLen = selEnd - selStartVirt;
                // Inside a rectangle the caret may go left only down to the rectangle's left edge
                // column on the current line. At that edge it stays and the command ends.
                if ((CaretPosition - 1) >= _buffer.GetLineStartOffset(CaretLine) + selStart) {
                    MoveCaretPosition(CaretPosition - 1);
                }
                return;
            }
            if (HandleSelectionModeSwitchBackward(bSelect))
                return;

            int nCaretNew;
            // Going left from a line start lands on GetLineEndOffset - 1 of the previous visible
            // line, its last caret position, so folded lines in between are skipped.
            if (_nCaret == _buffer.GetLineStartOffset(_nCaretLine)) {
                int nNewHardLine = _fvm.GetPrevVisibleLine(_nCaretLine);
                if (nNewHardLine == -1) {
                    // we never get here since there must be a line above
                    // the caret's line
                    return;
                }
                nCaretNew = _buffer.GetLineEndOffset(nNewHardLine) - 1;
            } else {
                nCaretNew = _nCaret - 1;
            }

            bool bMoveCaret = true;
            if (bSelect) {
                if (bRect) {
                    Selection sel = _selection.SingleOrDefault();
                    if (sel != null) {
                        RectSelection selectionNew = sel.CreateRectSelectionByMovingLeft(_buffer, _nCaret, out bMoveCaret);

                        // Unlike the rightward case, a null rectangle can still move the caret
                        // left when bMoveCaret says so.
                        if (selectionNew == null) {
                            if (bMoveCaret)
                                MoveCaretPosition(nCaretNew);
                            return;
                        }

                        SetSelection(selectionNew);
                    } else {
                        ExtendSelection(_nCaret, nCaretNew);
                    }
                } else {
                    ExtendSelection(_nCaret, nCaretNew);
                }

            } else {
                if (!_bMultiSelect) {
                    SelectNone();
                }

            }
            if (bMoveCaret) {
                MoveCaretPosition(nCaretNew);
            }
        }

        /// <summary>
        /// Moves the caret up one screen row, keeping the remembered column: to the previous
        /// wrapped part of the same line or to the last part of the previous visible line. The
        /// rectangle and selection handling mirror GotoNextLine.
        /// </summary>
        public void GotoPrevLine(bool bSelect, bool bRect) {
            if (HandleSelectionModeSwitchBackward(bSelect))
                return;

            LineInfo[] li = _chunkCache.GetLineInfosForPhysicalLine(_nCaretLine);
            int nXOffset = _nCaret - _buffer.GetLineStartOffset(_nCaretLine);
            int iSubRegion = FindSubregionByOffset(nXOffset, li);
            int nMagicCaret = _nMagicCaret;
            if (nMagicCaret == -1) {
                nMagicCaret = SubregionOffsetToX(li[iSubRegion], nXOffset);
            }
            int nCaretNew = -1;
            if (iSubRegion != 0) {
                nCaretNew = _buffer.GetLineStartOffset(_nCaretLine) + XToSubregionOffset(li[iSubRegion - 1], nMagicCaret, true);
            } else {
                int nNewHardLine = _fvm.GetPrevVisibleLine(_nCaretLine);
                // On the first visible line the caret goes to that line's start. If it is already
                // there, nothing happens.
                if (nNewHardLine == -1) {
                    int nLastCaretPosition = _buffer.GetLineStartOffset(_nCaretLine);
                    if (_nCaret == nLastCaretPosition)
                        return;
                    nCaretNew = nLastCaretPosition;
                } else {
                    li = _chunkCache.GetLineInfosForPhysicalLine(nNewHardLine);
                    // The last LineInfo is the bottom screen row of the previous physical line,
                    // the row directly above the caret.
                    nCaretNew = _buffer.GetLineStartOffset(nNewHardLine) + XToSubregionOffset(li[li.Length - 1], nMagicCaret + 1, true);
                }
            }

            bool bMoveCaret = true;
            if (bSelect) {
                if (bRect) {
                    Selection sel = _selection.SingleOrDefault();
                    if (sel == null) {
                        int nCaretLine = _buffer.FindLineByOffset(_nCaret);
                        int nOffsetInLine = _nCaret - _buffer.GetLineStartOffset(nCaretLine);

                        int hardStart = this.Buffer.GetVirtualColumn(nCaretLine, nOffsetInLine);

                        sel = new RectSelection(_buffer, nCaretLine, hardStart, nCaretLine, hardStart);
                    }
                    RectSelection selectionNew = sel.CreateRectSelectionByMovingUp(_buffer, _nCaret, out bMoveCaret);

                    if (selectionNew == null)
                        return;

                    SetSelection(selectionNew);

                } else {
                    ExtendSelection(_nCaret, nCaretNew);
                }
            } else {
                
                if (!_bMultiSelect) {
                    SelectNone();
                }
            }
            if (bMoveCaret) {
                MoveCaretPosition(nCaretNew);
            }
            // Restored after MoveCaretPosition cleared it, so repeated Up presses keep the
            // original column.
            _nMagicCaret = nMagicCaret;
        }

        /// <summary>
        /// Scrolls one page up, with the top line floored at 0, and moves the caret the same number
        /// of virtual lines up, floored at the first virtual line. With 20 visible lines and the
        /// top at 15, FirstLine becomes 0.
        /// </summary>
        public void GotoPrevPage(bool bSelect) {
            if (HandleSelectionModeSwitchBackward(bSelect))
                return;

            if (_nFirstLine < _nVisibleLineCount) {
                FirstLine = 0;
            } else {
                FirstLine = _nFirstLine - _nVisibleLineCount;
            }
            int nMagicCaret = _nMagicCaret;
            int nHardLine;
            nHardLine = _fvm.VirtualToPhysical(
                            Math.Max(0,
                                _fvm.PhysicalToVirtual(_nCaretLine)
                                - _nVisibleLineCount));
            int nCaretNew = _buffer.GetLineStartOffset(nHardLine)
                                     + XToOffset(nHardLine, nMagicCaret + 1);
            if (bSelect) {
                ExtendSelection(_nCaret, nCaretNew);
            } else {
                if (!_bMultiSelect) {
                    SelectNone();
                }
            }
            MoveCaretPosition(nCaretNew);
            _nMagicCaret = nMagicCaret;
        }

        /// <summary>
        /// Moves to the end of the nearest visible line above that is empty or whitespace-only. If
        /// none exists, the caret goes to offset 0.
        /// </summary>
        public void GotoPrevParagraph(bool bSelect) {
            if (HandleSelectionModeSwitchBackward(bSelect))
                return;

            int nCaretNew = 0;
            for (int i = _nCaretLine - 1; i >= 0; i--) {
                if (!_fvm.IsLineVisible(i)) {
                    continue;
                }
                string stHardLine = _buffer.GetLineText(i);
                bool bOnlyTabs = true;
                foreach (char ch in stHardLine) {
                    if (ch != '\t' && ch != ' ') {
                        bOnlyTabs = false;
                    }
                    if (!bOnlyTabs) {
                        break;
                    }
                }
                if (bOnlyTabs) {
                    // The caret ends on the blank line's last caret position (its terminator
                    // offset), not its start.
                    nCaretNew = _buffer.GetLineEndOffset(i) - 1;
                    break;
                }
            }
            if (bSelect) {
                ExtendSelection(_nCaret, nCaretNew);
            } else {
                if (!_bMultiSelect) {
                    SelectNone();
                }
            }
            MoveCaretPosition(nCaretNew);
        }

        /// <summary>
        /// Word move with the default mode, in which a single FindWordStart step may stop on
        /// whitespace.
        /// </summary>
        public void GotoPrevWord(bool bSelect) {
            GotoPrevWord(bSelect, false);
        }

        /// <summary>
        /// Moves left by one word within the line, or at column 0 to the last position of the
        /// previous visible line. Nothing happens at buffer offset 0 or when no visible line lies
        /// above.
        /// </summary>
        public void GotoPrevWord(bool bSelect, bool bStdNextPrevWord) {
            if (HandleSelectionModeSwitchBackward(bSelect))
                return;

            int nLineStartOffset = _buffer.GetLineStartOffset(_nCaretLine);
            int nCaretLine = _nCaret - nLineStartOffset;
            string stHardLine = _buffer.GetLineText(_nCaretLine);
            string stSep = _buffer.TokenMarker.NoWordSep;
            if (nCaretLine == 0) {
                if (nLineStartOffset == 0) {
                    return;
                }
                int nNewHardLine = _fvm.GetPrevVisibleLine(_nCaretLine);
                if (nNewHardLine == -1) {
                    return;
                }
                nCaretLine = _buffer.GetLineEndOffset(nNewHardLine) - 1;
            } else {
                nCaretLine = TextUtilities.FindWordStart(stHardLine, nCaretLine - 1, stSep);
                if (bStdNextPrevWord) {
                    // In standard mode FindWordStart is repeated while the result sits on
                    // whitespace and is not yet column 0, so blanks before the caret are skipped.
                    while (nCaretLine > 0 && Char.IsWhiteSpace(stHardLine[nCaretLine]))
                        nCaretLine = TextUtilities.FindWordStart(stHardLine, nCaretLine - 1, stSep);
                }
                nCaretLine += nLineStartOffset;
            }
            if (bSelect) {
                ExtendSelection(_nCaret, nCaretLine);
            } else {
                if (!_bMultiSelect) {
                    SelectNone();
                }
            }
            MoveCaretPosition(nCaretLine);
        }

        #endregion

        #region Other Positions

        /// <summary>
        /// Home key with several targets. On a rectangular selection it jumps to the rectangle's
        /// start and resets _nSubsequentHome to 0. Otherwise the counter picks the target: 1 for
        /// the end of leading whitespace, 2 for the line start, and any other value for the first
        /// line on screen.
        /// </summary>
        public void SmartHome(bool bSelect) {
            Selection selItem = GetSelectionAtOffset(_nCaret);
            if (selItem != null && selItem is RectSelection) {
                MoveCaretPosition(selItem.Start);
                _nSubsequentHome = 0;
                return;
            }

            switch (_nSubsequentHome) {
            case 1:
                GotoStartOfWhitespace(bSelect);
                break;
            case 2:
                GotoStartOfLine(bSelect);
                break;
            default:
                GotoFirstVisibleLine(bSelect);
                break;
            }
        }

        /// <summary>
        /// End key counterpart of SmartHome. On a rectangle the caret goes to the offset GetEnd
        /// reports for the rectangle's first line. Otherwise _nSubsequentEnd picks the target: 1
        /// for the start of trailing whitespace, 2 for the line end, and any other value for the
        /// last line on screen.
        /// </summary>
        public void SmartEnd(bool bSelect) {
            Selection selItem = GetSelectionAtOffset(_nCaret);
            if (selItem != null && selItem is RectSelection) {
                MoveCaretPosition(selItem.GetEnd(_buffer, selItem.StartLine));
                _nSubsequentEnd = 0;
                return;
            }
            switch (_nSubsequentEnd) {
            case 1:
                GotoEndOfWhitespace(bSelect);
                break;
            case 2:
                GotoEndOfLine(bSelect);
                break;
            default:
                GotoLastVisibleLine(bSelect);
                break;
            }
        }

        /// <summary>
        /// Without bSelect, a caret on a selection goes to the start of that selection's first line
        /// rather than its own line. This matters in multi-select mode when the helper above did
        /// not already end the command.
        /// </summary>
        public void GotoStartOfLine(bool bSelect) {
            if (HandleSelectionModeSwitchBackward(bSelect))
                return;

            Selection selItem = GetSelectionAtOffset(_nCaret);
            int line = (bSelect == false && selItem != null) ? selItem.StartLine : _nCaretLine;
            int nCaretNew = _buffer.GetLineStartOffset(line);
            if (bSelect) {
                ExtendSelection(_nCaret, nCaretNew);
            } else {
                if (!_bMultiSelect) {
                    SelectNone();
                }
            }
            MoveCaretPosition(nCaretNew);
        }

        /// <summary>
        /// Mirrors GotoStartOfLine, using the selection's last line and that line's last caret
        /// position (end offset - 1).
        /// </summary>
        public void GotoEndOfLine(bool bSelect) {
            if (HandleSelectionModeSwitchForward(bSelect))
                return;

            Selection selItem = GetSelectionAtOffset(_nCaret);
            int line = (bSelect == false && selItem != null) ? selItem.EndLine : _nCaretLine;
            int nCaretNew = _buffer.GetLineEndOffset(line) - 1;
            if (bSelect) {
                ExtendSelection(_nCaret, nCaretNew);
            } else {
                if (!_bMultiSelect) {
                    SelectNone();
                }
            }
            MoveCaretPosition(nCaretNew);
        }

        /// <summary>
        /// Moves to the first non-blank character of the line, or of the selection's first line
        /// when the caret is on a selection and bSelect is off. On a wrapped continuation row the
        /// caret goes to that row's start instead.
        /// </summary>
        public void GotoStartOfWhitespace(bool bSelect) {
            if (HandleSelectionModeSwitchBackward(bSelect))
                return;

            Selection selItem = GetSelectionAtOffset(_nCaret);
            int line;
            int nXOffset;
            if (bSelect || selItem == null) {
                line = _nCaretLine;
                nXOffset = _nCaret - _buffer.GetLineStartOffset(line);
            } else {
                line = selItem.StartLine;
                nXOffset = selItem.Start - _buffer.GetLineStartOffset(line);
            }
            LineInfo[] li = _chunkCache.GetLineInfosForPhysicalLine(line);
            int iSubRegion = FindSubregionByOffset(nXOffset, li);
            int nCaretNew;
            // On the first screen row the leading whitespace count is the target column: "    x"
            // gives 4. A line made only of blanks, for example "    ", gives its full length,
            // which is mapped back to column 0.
            if (iSubRegion == 0) {
                string stLine = _buffer.GetLineText(line);
                nCaretNew = TextUtilities.GetLeadingWhitespace(stLine);
                if (nCaretNew == stLine.Length)
                    nCaretNew = 0;
                nCaretNew += _buffer.GetLineStartOffset(line);
            } else {
                nCaretNew = _buffer.GetLineStartOffset(line) + li[iSubRegion].Offset;
            }
            if (bSelect)
                ExtendSelection(_nCaret, nCaretNew);
            else if (!_bMultiSelect)
                SelectNone();
            MoveCaretPosition(nCaretNew);
        }

        /// <summary>
        /// Moves to just after the last non-blank character of the line, or of the selection's last
        /// line when the caret is on a selection and bSelect is off. On a row that is not the last,
        /// the caret goes to that row's final character.
        /// </summary>
        public void GotoEndOfWhitespace(bool bSelect) {
            if (HandleSelectionModeSwitchForward(bSelect))
                return;

            Selection selItem = GetSelectionAtOffset(_nCaret);
            int line;
            int nXOffset;
            if (bSelect || selItem == null) {
                line = _nCaretLine;
                nXOffset = _nCaret - _buffer.GetLineStartOffset(line);
            } else {
                line = selItem.EndLine;
                nXOffset = selItem.End - _buffer.GetLineStartOffset(line);
            }
            LineInfo[] li = _chunkCache.GetLineInfosForPhysicalLine(line);
            int iSubRegion = FindSubregionByOffset(nXOffset, li);
            int nCaretNew;
            // On the last screen row the target is the length minus the trailing whitespace: "ab
            // " gives 2. A result of 0 (an empty or all-blank line such as "   ") becomes the line
            // length, 3 in that case.
            if (iSubRegion == li.Length - 1) {
                string stLine = _buffer.GetLineText(line);
                nCaretNew = stLine.Length - TextUtilities.GetTrailingWhitespace(stLine);
                if (nCaretNew == 0) {
                    nCaretNew = stLine.Length;
                }
                nCaretNew += _buffer.GetLineStartOffset(line);
            } else {
                // Offset + Length - 1 is the last character inside the wrapped row, so the caret
                // stays on that row rather than at the next row's start.
                nCaretNew = _buffer.GetLineStartOffset(line) + li[iSubRegion].Offset + li[iSubRegion].Length - 1;
            }
            if (bSelect)
                ExtendSelection(_nCaret, nCaretNew);
            else if (!_bMultiSelect)
                SelectNone();
            MoveCaretPosition(nCaretNew);
        }

        public void GotoFirstVisibleLine(bool bSelect) {
            if (HandleSelectionModeSwitchBackward(bSelect))
                return;

            int nElectricBorders = ((_nFirstLine) != 0 ? _properties.ElectricBorders : 0);
            int nCaretNew = GetScreenLineStartOffset(nElectricBorders);
            if (nCaretNew == -1) {
                nCaretNew = _buffer.GetLineStartOffset(_fvm.FirstVisibleLine);
            }
            if (bSelect) {
                ExtendSelection(_nCaret, nCaretNew);
            } else {
                if (!_bMultiSelect) {
                    SelectNone();
                }
            }
            MoveCaretPosition(nCaretNew);
        }

        /// <summary>
        /// Moves to the end of the bottom screen row, ElectricBorders rows above the view's bottom
        /// edge. When the view already reaches the last virtual line, the caret goes to the end of
        /// the last visible line.
        /// </summary>
        public void GotoLastVisibleLine(bool bSelect) {
            if (HandleSelectionModeSwitchForward(bSelect))
                return;

            int nCaretNew;
            if (_nFirstLine + _nVisibleLineCount >= _fvm.VirtualLineCount) {
                nCaretNew = _buffer.GetLineEndOffset(_fvm.LastVisibleLine) - 1;
            } else {
                // With no fully visible row and a partial last row, -1 is used directly so the end
                // of the last visible line is taken instead.
                nCaretNew = ((_nVisibleLineCount == 0) && _bLastLinePartial)
                                ? -1
                                : GetScreenLineEndOffset(_nVisibleLineCount - _properties.ElectricBorders - 1) - 1;
                if (nCaretNew == -1) {
                    nCaretNew = _buffer.GetLineEndOffset(_fvm.LastVisibleLine) - 1;
                }
            }
            if (bSelect) {
                ExtendSelection(_nCaret, nCaretNew);
            } else {
                if (!_bMultiSelect) {
                    SelectNone();
                }
            }
            MoveCaretPosition(nCaretNew);
        }

        /// <summary>
        /// The target is the first visible line rather than offset 0, so a collapsed fold at the
        /// top is not entered.
        /// </summary>
        public void GotoBufferStart(bool bSelect) {
            if (HandleSelectionModeSwitchBackward(bSelect))
                return;

            int nCaretNew = _buffer.GetLineStartOffset(_fvm.FirstVisibleLine);
            if (bSelect) {
                ExtendSelection(_nCaret, nCaretNew);
            } else {
                if (!_bMultiSelect) {
                    SelectNone();
                }
            }
            MoveCaretPosition(nCaretNew);
        }

        /// <summary>
        /// The target is the last caret position of the last visible line, so a collapsed fold at
        /// the bottom is not entered.
        /// </summary>
        public void GotoBufferEnd(bool bSelect) {
            if (HandleSelectionModeSwitchForward(bSelect))
                return;

            int nCaretNew = _buffer.GetLineEndOffset(_fvm.LastVisibleLine) - 1;
            if (bSelect) {
                ExtendSelection(_nCaret, nCaretNew);
            } else {
                if (!_bMultiSelect) {
                    SelectNone();
                }
            }
            MoveCaretPosition(nCaretNew);
        }

        /// <summary>
        /// Jumps to the bracket that matches the character left of the caret. Every selection is
        /// dropped first, so a failed search still clears the selection while the caret stays put.
        /// </summary>
        public void GotoMatchingBracket() {
            int offset = this._nCaret - this._buffer.GetLineStartOffset(this._nCaretLine);
            int bracketPos;
            int extPair;
            MyTextUtilities.FindMatchingBracketFuzzy(this
                , this._nCaretLine, offset - 1, false, out bracketPos, out extPair);
            this.SelectNone();
            if (bracketPos >= 0) {
                MoveCaretPosition(bracketPos);
            }
        }

        #endregion

        #endregion

        #region Private

        /// <summary>
        /// Collapses the selection under the caret when a backward move is made without bSelect,
        /// and returns true when that move is thereby used up. Single-select clears all selections
        /// and puts the caret at the selection's start. Multi-select only moves the caret to that
        /// start, and returns false when it is already there so the normal move proceeds. With a
        /// selection 10..20 and the caret at 20, Left gives caret 10 and no further step.
        /// </summary>
        bool HandleSelectionModeSwitchBackward(bool bSelect) {
            if (!bSelect && _selection.Count != 0) {
                Selection selItem = GetSelectionAtOffset(_nCaret);
                if (selItem != null) {
                    if (!_bMultiSelect) {
                        SelectNone();
                        CaretPosition = selItem.Start;
                        return true;
                    } else if (_nCaret != selItem.Start) {
                        MoveCaretPosition(selItem.Start);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Forward twin of the backward helper, using the selection's End. With a selection 10..20
        /// and the caret at 10, Right in single-select mode clears the selection and places the
        /// caret at 20.
        /// </summary>
        bool HandleSelectionModeSwitchForward(bool bSelect) {
            if (!bSelect && _selection.Count != 0) {
                Selection selItem = GetSelectionAtOffset(_nCaret);
                if (selItem != null) {
                    if (!_bMultiSelect) {
                        SelectNone();
                        CaretPosition = selItem.End;
                        return true;
                    } else if (_nCaret != selItem.End) {
                        MoveCaretPosition(selItem.End);
                        return true;
                    }
                }
            }
            return false;
        }

        #endregion

        #endregion
    }
}
