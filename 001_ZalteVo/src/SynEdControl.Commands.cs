using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

//BTCode.Util
using System_TextUtilities = _3S.CoDeSys.Utilities.TextUtilities;

namespace ZalteVo
{
	/// <summary>
	/// A user control to provide text editing functions.
	/// The "logic" behind the editing is a Buffer instance, which is exposed to the outside.
	/// </summary>
	public partial class SynEdControl : UserControl
	{
		#region user commands

		/// <summary>
		/// Adds a character to the editor at the current cursor position.
		/// </summary>
		/// <param name="ch">A character</param>
		public void UserInput(char ch)
		{
			// Return if buffer is locked or BeforeUserInput returns true
			if (!_buffer.Modifiable || _buffer.TokenMarker.BeforeUserInput(this, ch))
			{
				return;
			}

			if (ch == '\t')
			{
				if (_selection.Count == 1)
				{
					// If the selection is over multiple lines, do ShiftIndentRight()
					Selection selection = _selection[0];
					// A Tab on a single-line selection that covers the whole line counts as a line
					// selection and indents. Only a partial selection within one line inserts a
					// tab, replacing the selected text.
					if (selection.StartLine == selection.EndLine && 
						(selection.Start != _buffer.GetLineStartOffset(selection.StartLine) ||
						 selection.End != _buffer.GetLineEndOffset(selection.StartLine) - 1))
					{
						InsertTab();
					} 
					else
					{
						// This does the right thing even when there's a rect selection
						ShiftIndentRight();
					}
				}
				else if (_selection.Count != 0)
				{
					ShiftIndentRight();
				}
				else
				{
					InsertTab();
				}
				return;
			}

			// Used when doing line splitting and we need to recover
			// leading whitespace from the current line
			String leadingWhitespace = null;

			// Whether we are inserting at the end of the line
			bool atLineEnd = _nCaret == _buffer.GetLineEndOffset(_nCaretLine) - 1;

			// Handle common line termination charachters as a single line
			// termination, like the <Return> key
			if(ch == '\r' || ch == '\n')
			{
				if (_bSingleLine)
				{
					// Don't want to do anything...
					return;
				}

				if (atLineEnd) 
				{
					leadingWhitespace = AutoIndent(_nCaretLine);
				} 
			}

			if (_selection.Count != 0)
			{
				if (!(_selection[0] is RectSelection))
				{
					SelectedText = ch.ToString();
					// Call MarkerToken to let it perform appropriate actions
					_buffer.TokenMarker.AfterUserInput(this, ch);
					return;
				}

				RectSelection r = (RectSelection)_selection[0];
				if (!r.EditStarted)
				{
					try 
					{
						_buffer.BeginCompoundAction();

						// Move the caret to the start of the selection, so that we just have to
						// insert the text (char 'ch')
						MoveCaretPosition(r.Start);

						// Convert the buffer position of Start to virtual width
						// (i.e. width after translating tabs to spaces)
						int colv = _buffer.GetVirtualWidth(r.StartLine, 
							r.Start - _buffer.GetLineStartOffset(r.StartLine));
						// Don't forget the extra virtual position - just in case it's non-zero
						colv += r.ExtraStartVirt;

						// For all lines in the rect selection, delete the text between Start and End
						// Then insert the new char at the Start.
						for (int i = r.StartLine; i <= r.EndLine; i++)
						{
							int start = r.GetStart(_buffer, i);
							int end = r.GetEnd(_buffer, i);
							
							// Each line's own start and end are used, because with tabs the same
							// virtual column can lie at a different buffer offset on each line.
							_buffer.Remove(start, end - start);
							// Inserting by virtual column rather than by offset keeps the typed
							// character aligned across lines that mix tabs and spaces, and pads
							// short lines up to the column.
							_buffer.InsertAtColumn(i, colv, ch.ToString());
						}
						
						// Readjust the caret and the selection
						MoveCaretPosition(r.Start + r.ExtraStartVirt + 1);
						// This is read after the edits, so it is the start on the last line after
						// the removals. The +1 makes the new rectangle span zero columns just
						// after the inserted character on that line.
						int lastEnd = r.GetStart(_buffer, r.EndLine);
						RectSelection newSel = new RectSelection(r.Start + r.ExtraStartVirt, lastEnd + 1);
						// EditStarted marks the rectangle as a multi-line insertion point. Later
						// keystrokes then insert on every line instead of replacing the block
						// again.
						newSel.EditStarted = true;
						SetSelection(newSel);
					}
					finally
					{
						_buffer.EndCompoundAction();
					}

					// Call MarkerToken to let it perform appropriate actions
					_buffer.TokenMarker.AfterUserInput(this, ch);
					return;
				}
			}

			if (ch == ' ')
			{
				if (DoWordWrap(true))
				{
					// Call MarkerToken to let it perform appropriate actions
					_buffer.TokenMarker.AfterUserInput(this, ch);
					return;
				}
			}
			else
			{
				DoWordWrap(false);
			}

			// Do an CompoundAction for all three of insert char, overwrite, and autoindent
			// If its just for the char, don't.
			bool doCompoundAction = _bOverwrite || leadingWhitespace != null;

			// If we get here, no selection or EditStarted == true
			// in Overwrite mode, delete the char that's going to be overwritten

			// Handle rect selection
			if (_selection.Count == 1 && _selection[0] is RectSelection)
			{
				try 
				{
					_buffer.BeginCompoundAction();

					RectSelection rs = (RectSelection)_selection[0];
					int startLine = rs.StartLine;
					int start = rs.Start;

					int colv = _buffer.GetVirtualWidth(CaretLine, CaretPosition -
						_buffer.GetLineStartOffset(CaretLine));
					// Only this second width is used. It measures the caret's in-line distance
					// against the first line of the rectangle, so the column is taken from the
					// start line.
					colv = _buffer.GetVirtualWidth(startLine, CaretPosition -
						_buffer.GetLineStartOffset(startLine));
					for (int i = rs.StartLine; i <= rs.EndLine; i++)
					{
						// With EditStarted set, each typed character is inserted on every line at
						// the same virtual column and nothing is removed, even in overwrite mode.
						_buffer.InsertAtColumn(i, colv, ch.ToString());
					}
				}
				finally
				{
					_buffer.EndCompoundAction();
				}

				// Call MarkerToken to let it perform appropriate actions
				_buffer.TokenMarker.AfterUserInput(this, ch);
			} 
			else
			{
				// Handle normal-style selection

				// Delete/Insert one transaction
				try 
				{
					if(doCompoundAction)
					{
						_buffer.BeginCompoundAction();
					}

					if (_bOverwrite)
					{
						// User just pressed a key in overwrite mode; if we aren't
						// at the end of the line, delete the character at the
						// cursor position.
						if (_nCaret < _buffer.GetLineEndOffset(_nCaretLine) - 1)
						{
							// GetLineEndOffset points one past the line's break character, so "-
							// 1" is the break itself. Overwrite never removes the line break, and
							// at line end it simply inserts.
							_buffer.Remove(_nCaret, 1);
						}
					}
					// Actually insert the char
					_buffer.Insert(_nCaret, ch.ToString());

					// This is non-null only for a line break typed at the end of a line in
					// multi-line mode.
					if (leadingWhitespace != null)
					{
						// We need to do autoindent - in this order because indenting might change
						// the caret position
						_buffer.IndentLine(_nCaretLine, true, true);
						// The caret is read after IndentLine, because indenting the line may
						// already have moved it.
						int newCaret = _nCaret;
						if (leadingWhitespace.Length > 0)
						{
							// The second line break plus the recovered whitespace opens an
							// indented empty line below. The caret is then put back to where it
							// was before that insert, which leaves it above the new line.
							_buffer.Insert(_nCaret, Environment.NewLine + leadingWhitespace);
							MoveCaretPosition(newCaret);
						}
					}
				}
				finally
				{
					if (doCompoundAction)
					{
						_buffer.EndCompoundAction();
					}
				}

				// Call MarkerToken to let it perform appropriate actions
				_buffer.TokenMarker.AfterUserInput(this, ch);
			}
		}

		/// <summary>
		/// Toggles Insert/Overwrite mode.
		/// </summary>
		public void ToggleOverwrite()
		{
			Overwrite = !Overwrite;
		}

		/// <summary>
		/// "Presses" the Backspace key, deleting one char back.
		/// <para>If there's a selection at the moment, it deletes that selection.</para>
		/// </summary>
		public void Backspace()
		{
			if (!_buffer.Modifiable)
			{
				return;
			}
			
			if (_selection.Count != 0)
			{
				if (_selection[0] is RectSelection)
				{
					RectSelection r = (RectSelection)_selection[0];
					if (r.EditStarted)
					{
						// We have a RectSelection, from which we have to delete everything between
						// start and end on every line. If start == end, a Backspace
						// deletes the char just to the left of the selection
						if (_nCaret != 0)
						{
							try 
							{
								_buffer.BeginCompoundAction();

								// When the caret is already at the rectangle's start column on its
								// line, nothing is removed, so Backspace cannot cross the left
								// edge of the rectangle.
								if (CaretPosition != r.GetStart(_buffer, CaretLine))
								{
									// Getting start == caretpos here is easy
									int colv = _buffer.GetVirtualWidth(CaretLine, CaretPosition -
										_buffer.GetLineStartOffset(CaretLine));
									for (int i = r.StartLine; i <= r.EndLine; i++)
									{
										int innerOffset;
										// Find position on line
										int pos = _buffer.FindOffsetByVirtualColumn(i, colv - 1, out innerOffset);
										if (pos != -1)
										{
											_buffer.Remove(_buffer.GetLineStartOffset(i) + pos, 1);
										}
									}
								}
							}
							finally
							{
								_buffer.EndCompoundAction();
							}
						}
					}
					else
					{
						// We have a RectSelection, from which we have to delete everything between
						// start and end on every line.

						// Delete/setSelectedText in one transaction
						try 
						{
							_buffer.BeginCompoundAction();
							r.SetText(_buffer, null);
						}
						finally
						{
							_buffer.EndCompoundAction();
						}

						// Update selection - for that virtual end position is not necessary because
						// the EditStart is still true. No motion -> delta = 0
						ResizeSelection(r.Start + r.ExtraStartVirt, r.GetEnd(_buffer, r.EndLine), 0, true);
						// Move caret to beginning of selection in first line
						MoveCaretPosition(r.Start);
					}
				}
				else
				{
					SelectedText = null;
				}
				return;
			}
			
			if (_nCaret != 0)
			{
				_buffer.Remove(_nCaret - 1, 1);
			}
		}

		/// <summary>
		/// "Presses" the Backspace key + Ctrl, deleting one word back.
		/// <para>If there's a selection at the moment, it deletes that selection.</para>
		/// </summary>
		public void BackspaceWord()
		{
			if (!_buffer.Modifiable)
			{
				return;
			}
			
			if (_selection.Count != 0)
			{
				SelectedText = null;
				return;
			}

			int lineStart = _buffer.GetLineStartOffset(_nCaretLine);
			int pos = _nCaret - lineStart;

			string lineText = _buffer.GetLineText(_nCaretLine);

			if (pos == 0)
			{
				if (lineStart == 0)
				{
					// We're at the start of the buffer, return
					return;
				}

				// There is still sth left in the buffer -
				// step back over the line break of the previous line
				pos--;
			}
			else
			{
				// Find the beginning of the word on the current line
				pos = System_TextUtilities.FindWordStart(lineText, pos - 1, _buffer.TokenMarker.NoWordSep);
			}

			// pos is now an offset with respect to the beginning of the line, or -1 in the case
			// we want to delete a line break
			// Delete to pos and recalculate the caret position
			_buffer.Remove(pos + lineStart, _nCaret - pos - lineStart);
		}

		/// <summary>
		/// "Presses" the Delete key, deleting one char forward.
		/// <para>If there's a selection at the moment, it deletes that selection.</para>
		/// </summary>
		public void Delete()
		{
			if (!_buffer.Modifiable)
			{
				return;
			}
			if (_selection.Count != 0)
			{
				if (_selection[0] is RectSelection)
				{
					RectSelection r = (RectSelection)_selection[0];
					if (r.EditStarted)
					{
						// We have a RectSelection, from which we have to delete everything between
						// start and end on every line. If end == start, a Delete
						// deletes the char just to the right of the selection
						if (_nCaret != _buffer.Length)
						{
							try 
							{
								_buffer.BeginCompoundAction();
								if (CaretPosition != r.GetEnd(_buffer, CaretLine))
								{
									// Getting colv == end here is easy
									int colv = _buffer.GetVirtualWidth(CaretLine, CaretPosition - 
										_buffer.GetLineStartOffset(CaretLine));
									for (int i = r.StartLine; i <= r.EndLine; i++)
									{
										int innerOffset;
										// Find position on line
										int pos = _buffer.FindOffsetByVirtualColumn(i, colv, out innerOffset);
										if (pos != -1)
										{
											_buffer.Remove(_buffer.GetLineStartOffset(i) + pos, 1);
										}
									}
								}
							}
							finally
							{
								_buffer.EndCompoundAction();
							}
						}
					}
					else
					{
						// We have a RectSelection, from which we have to delete everything between
						// start and end on every line.

						// Delete/setSelectedText in one transaction
						try 
						{
							_buffer.BeginCompoundAction();
							r.SetText(_buffer, null);
						}
						finally
						{
							_buffer.EndCompoundAction();
						}

						// Update selection - for that virtual end position is not necessary because
						// the EditStart is still true. No motion -> delta = 0
						ResizeSelection(r.Start + r.ExtraStartVirt, r.GetEnd(_buffer, r.EndLine), 0, true);
						// Move caret to beginning of selection in first line
						MoveCaretPosition(r.Start);
					}
				}
				else
				{
					SelectedText = null;
				}
				return;
			}

			if (_nCaret != _buffer.Length)
			{
				_buffer.Remove(_nCaret, 1);
			}
		}

		/// <summary>
		/// "Presses" the End key, deleting the text from the cursor position to the end of the line.
		/// </summary>
		public void DeleteToEndOfLine()
		{
			if (_buffer.Modifiable)
			{
				_buffer.Remove(_nCaret, _buffer.GetLineEndOffset(_nCaretLine) - _nCaret - 1);
			}
		}

		/// <summary>
		/// Deletes the line the cursor is currently on.
		/// </summary>
		public void DeleteLine() 
		{
			if (!_buffer.Modifiable)
			{
				return;
			}

			int lineStart = _buffer.GetLineStartOffset(_nCaretLine);
			int lineEnd = _buffer.GetLineEndOffset(_nCaretLine);
			// On the last line the end offset exceeds the buffer length because there is no break
			// to remove. The preceding line break is taken instead, so no empty line is left
			// behind.
			if (lineEnd > _buffer.Length)
			{
				if (lineStart > 0)
				{
					--lineStart;
				}
				--lineEnd;
			}
			// The caret's pixel x is saved before the removal, so the caret can land at the same
			// horizontal position on the line that moves up.
			Point xy = (Point)OffsetToXY(_nCaretLine, _nCaret - lineStart);

			// Delete line in one transaction
			try 
			{
				_buffer.BeginCompoundAction();
				_buffer.Remove(lineStart, lineEnd - lineStart);
			}
			finally
			{
				_buffer.EndCompoundAction();
			}
			int last = _buffer.LineCount - 1;
			// If the deleted line was the last one, the caret moves to the new last line;
			// otherwise to the line that slid into lineStart.
			if (_nCaretLine == last)
			{
				CaretPosition = _buffer.GetLineStartOffset(last) + XToOffset(_nCaretLine, xy.X);
			} 
			else
			{
				CaretPosition = lineStart + XToOffset(_nCaretLine, xy.X);
			}
		}

		/// <summary>
		/// Deletes the paragraph the cursor is currently on.
		/// </summary>
		public void DeleteParagraph()
		{
			if (!_buffer.Modifiable)
			{
				return;
			}

			int start = 0;
			int end = _buffer.Length;

			for (int i = _nCaretLine - 1; i >= 0; i--)
			{
				string strLine = _buffer.GetLineText(i);

				bool bIsEmpty = false;
				foreach (char c in strLine)
				{
					if (c != '\t' && c != ' ')
					{
						// Despite its name, bIsEmpty is true when the line has any character other
						// than space or tab.
						bIsEmpty = true;
					}
				}

				// The scan stops at the first line above the caret for which bIsEmpty stays false.
				// start is set there; if no such line is found, start remains 0.
				if (!bIsEmpty)
				{
					start = _buffer.GetLineStartOffset(i);
					break;
				}
			}

			for (int i = _nCaretLine + 1; i < _buffer.LineCount; i++)
			{
				string strLine = _buffer.GetLineText(i);
				bool bIsEmpty = false;
				foreach (char c in strLine)
				{
					if (c != '\t' && c != ' ')
					{
						bIsEmpty = true;
					}
				}

				// The downward scan likewise stops at the first line below for which bIsEmpty
				// stays false. end is that line's last offset before its break; if no such line is
				// found, end remains the buffer end.
				if (!bIsEmpty)
				{
					end = _buffer.GetLineEndOffset(i) - 1;
					break;
				}
			}
			_buffer.Remove(start, end - start);
		}

		/// <summary>
		/// "Presses" the Home key, deleting the text from the cursor position to the line start.
		/// </summary>
		public void DeleteToStartOfLine()
		{
			if (_buffer.Modifiable)
			{
				int lineStart = _buffer.GetLineStartOffset(_nCaretLine);
				_buffer.Remove(lineStart, _nCaret - lineStart);
			}
		}

		/// <summary>
		/// "Presses" the Delete key and Ctrl, deleting one word forward.
		/// <para>If there's a selection at the moment, it deletes that selection.</para>
		/// </summary>
		public void DeleteWord()
		{
			if (!_buffer.Modifiable)
			{
				return;
			}

			if (_selection.Count != 0)
			{
				SelectedText = null;
				return;
			}

			// Get the line start offset
			int lineStart = _buffer.GetLineStartOffset(_nCaretLine);
			int pos = _nCaret - lineStart;

			// Get the text of the line
			string lineText = _buffer.GetLineText(_nCaretLine);

			// If we are at the end of the line
			if (pos == lineText.Length)
			{
				// At the end of the buffer?
				if (lineStart + pos == _buffer.Length)
				{
					// Return
					return;
				}

				// There is still sth to go ahead...
				pos += 1;
			}
			else
			{
				// Find the word end
				pos = System_TextUtilities.FindWordEnd(lineText, pos + 1, _buffer.TokenMarker.NoWordSep);
			}

			// We found/have position. Do the deletion
			_buffer.Remove(_nCaret, pos + lineStart - _nCaret);
		}

		/// <summary>
		/// Toggles multiple/single selection modes.
		/// </summary>
		public void ToggleMultiSelect()
		{
			MultiSelect = !MultiSelect;
		}

		/// <summary>
		/// "Presses" the Up key and Ctrl. Jumps to the next higher fold level.
		/// </summary>
		public void GotoParentFold()
		{
			int foldLevel = _buffer.GetFoldLevel(_nCaretLine);
			int caretLine = -1;

			for (int line = _nCaretLine - 1; line >= 0; line--)
			{
				// A parent is the nearest line above with a strictly lower fold level. Lines at
				// level 0 have no parent and the caret stays put.
				if (_buffer.GetFoldLevel(line) < foldLevel)
				{
					caretLine = line;
					break;
				}
			}
			
			if (caretLine != -1)
			{
				int saveMagicCaret = _nMagicCaret;
				// The remembered horizontal column is restored after the move, since
				// MoveCaretPosition would otherwise reset it to the new line's x. The +1 is passed
				// as the x to look up.
				int caretPos = _buffer.GetLineStartOffset(caretLine) + XToOffset(caretLine, saveMagicCaret + 1);
				if (!_bMultiSelect)
				{
					SelectNone();
				}
				MoveCaretPosition(caretPos);
				_nMagicCaret = saveMagicCaret;
			}
		}

		/// <summary>
		/// "Presses" the Down key and Ctrl. Jumps to the next fold start.
		/// </summary>
		/// <param name="bSelect">true to extend the current selection to the new position</param>
		public void GotoNextFold(bool bSelect)
		{
			if (HandleSelectionModeSwitchForward(bSelect))
			{
				return;
			}

			int caretLine = -1;
			for (int line = _nCaretLine + 1; line < _buffer.LineCount; line++)
			{
				// Lines hidden inside collapsed folds are skipped, so the caret never lands on an
				// invisible line.
				if (_buffer.IsFoldStart(line) && _fvm.IsLineVisible(line))
				{
					caretLine = line;
					break;
				}
			}
			
			if (caretLine != -1)
			{
				int saveMagicCaret = _nMagicCaret;
				int caretPos = _buffer.GetLineStartOffset(caretLine) + XToOffset(caretLine, saveMagicCaret + 1);
				if (bSelect)
				{
					ExtendSelection(_nCaret, caretPos);
				}
				else if (!_bMultiSelect)
				{
					SelectNone();
				}
				MoveCaretPosition(caretPos);
				_nMagicCaret = saveMagicCaret;
			}
		}

		/// <summary>
		/// "Presses" the Up key and Ctrl. Jumps to the previous fold start.
		/// </summary>
		/// <param name="bSelect">true to extend the current selection to the new position</param>
		public void GotoPrevFold(bool bSelect)
		{
			if (HandleSelectionModeSwitchBackward(bSelect))
			{
				return;
			}

			int caretLine = -1;
			for (int line = _nCaretLine - 1; line >= 0; line--)
			{
				if (_buffer.IsFoldStart(line) && _fvm.IsLineVisible(line))
				{
					caretLine = line;
					break;
				}
			}
			
			if (caretLine != -1)
			{
				int saveMagicCaret = _nMagicCaret;
				int caretPos = _buffer.GetLineStartOffset(caretLine) + XToOffset(caretLine, saveMagicCaret + 1);
				if (bSelect)
				{
					ExtendSelection(_nCaret, caretPos);
				}
				else if (!_bMultiSelect)
				{
					SelectNone();
				}
				MoveCaretPosition(caretPos);
				_nMagicCaret = saveMagicCaret;
			}
		}

		/// <summary>
		/// "Presses" the (Numpad) Minus key. Collapses the fold at the current caret position.
		/// </summary>
		public void CollapseFold()
		{
			int x = ((Point)OffsetToXY(_nCaretLine, _nCaret - _buffer.GetLineStartOffset(_nCaretLine))).X;

			_fvm.CollapseFold(_nCaretLine);

			// Caret must be moved
			if (!_fvm.IsLineVisible(_nCaretLine))
			{
				int caretLine = _fvm.GetPrevVisibleLine(_nCaretLine);
				if (!_bMultiSelect)
				{
					SelectNone();
				}
				MoveCaretPosition(_buffer.GetLineStartOffset(caretLine) + XToOffset(caretLine, x));
			}
		}

		/// <summary>
		/// "Presses" the (Numpad) Plus key. Expands the fold at the current caret position.
		/// </summary>
		/// <param name="bFully">completly expand the fold from the caret to its end</param>
		public void ExpandFold(bool bFully)
		{
			int x = ((Point)OffsetToXY(_nCaretLine, _nCaret - _buffer.GetLineStartOffset(_nCaretLine))).X;
			int line = _fvm.ExpandFold(_nCaretLine, bFully);
			
			// Check whether caret must be moved. 
			if (!bFully && line != -1)
			{
				if (!_bMultiSelect)
				{
					SelectNone();
				}
				MoveCaretPosition( _buffer.GetLineStartOffset(line) + XToOffset(line, x));
			}
		}

		/// <summary>
		/// Selects the fold at the current caret line.
		/// </summary>
		public void SelectFold()
		{
			SelectFold(_nCaretLine);
		}

		/// <summary>
		/// Selects the fold containing the specified line of the buffer.
		/// </summary>
		/// <param name="nLine">line number inside the fold to select</param>
		public void SelectFold(int nLine)
		{
			int foldStartLine;
			int foldEndLine;

			_buffer.GetFoldAtLine(nLine, out foldStartLine, out foldEndLine);

			// The selection stops before the fold's last line break, so the break after the fold
			// is not included.
			int end = _buffer.GetLineEndOffset(foldEndLine) - 1;
			Selection newSel = new RangeSelection(_buffer.GetLineStartOffset(foldStartLine), end);
			if (_bMultiSelect)
			{
				AddToSelection(newSel);
			}
			else
			{
				SetSelection(newSel);
			}
			MoveCaretPosition(end);
		}

		/// <summary>
		/// Display only the current fold or, if this is already done, the whole buffer
		/// </summary>
		public void NarrowToFold()
		{
			int foldStartLine;
			int foldEndLine;

			_buffer.GetFoldAtLine(_nCaretLine, out foldStartLine, out foldEndLine);
			// A fold that already spans the whole buffer is not narrowed again.
			if (foldStartLine != 0 || foldEndLine != _buffer.LineCount - 1)
			{
				_fvm.Narrow(foldStartLine, foldEndLine);
			}
		}

		/// <summary>
		/// Display only the current multiline selection or, if this is already done, the whole buffer.
		/// </summary>
		public void NarrowToSelection()
		{
			// Works for conventional selections only - not for arbitrary ones.
			if (_selection.Count == 1) 
			{
				Selection sel = _selection[0];
				_fvm.Narrow(sel.StartLine, sel.EndLine);
				// Get rid of the selection, because it includes fold markers
				SelectNone();
			}
		}

		/// <summary>
		/// Replaces all spaces by tabs.
		/// </summary>
		public void SpacesToTabs()
		{
			if (_buffer.Modifiable)
			{
				try 
				{
					_buffer.BeginCompoundAction();
					int size = _properties.TabSize;
					if (_selection.Count == 0)
					{
						Text = System_TextUtilities.SpacesToTabs(Text, size);
					}
					else
					{
						// The selections are copied to an array first, because SetSelectedText
						// changes the live selection list while it is being walked.
						Selection[] selections = _selection.ToArray();
						foreach (Selection s in selections)
						{
							// Replacing each selection in turn inside one compound action makes
							// the conversion a single undo step.
							SetSelectedText(s, System_TextUtilities.SpacesToTabs(GetSelectedText(s), size));
						}
					}
				}
				finally
				{
					_buffer.EndCompoundAction();
				}
			}
		}

		/// <summary>
		/// Replaces all tabs by spaces.
		/// </summary>
		public void TabsToSpaces()
		{
			if (_buffer.Modifiable)
			{
				try 
				{
					_buffer.BeginCompoundAction();
					int size = _properties.TabSize;
					if (_selection.Count == 0)
					{
						Text = System_TextUtilities.TabsToSpaces(Text, size);
					}
					else
					{
						Selection[] selections = _selection.ToArray();
						foreach (Selection s in selections)
						{
							SetSelectedText(s, System_TextUtilities.TabsToSpaces(GetSelectedText(s), size));
						}
					}
				}
				finally
				{
					_buffer.EndCompoundAction();
				}
			}
		}

		/// <summary>
		/// Converts all selected characters to upper case
		/// </summary>
		public void ToUpperCase()
		{
			if (_buffer.Modifiable)
			{
				try 
				{
					_buffer.BeginCompoundAction();
					Selection[] sel;
					int nCaret;
					// Replacing the text clears or moves the selections. Clones are kept so the
					// same ranges and the caret can be selected again afterwards; the case change
					// does not alter the text length.
					RememberSelection(out sel, out nCaret);
					for (int i = 0; i < sel.Length; i++)
					{
						SetSelectedText(sel[i], GetSelectedText(sel[i]).ToUpper());
					}
					RestoreSelection(sel, nCaret);
				}
				finally
				{
					_buffer.EndCompoundAction();
				}
			}
		}

		/// <summary>
		/// Converts all selected characters to lower case
		/// </summary>
		public void ToLowerCase()
		{
			if (_buffer.Modifiable)
			{
				try 
				{
					_buffer.BeginCompoundAction();
					Selection[] sel;
					int nCaret;
					RememberSelection(out sel, out nCaret);
					for (int i = 0; i < sel.Length; i++)
					{
						SetSelectedText(sel[i], GetSelectedText(sel[i]).ToLower());
					}
					RestoreSelection(sel, nCaret);
				}
				finally
				{
					_buffer.EndCompoundAction();
				}
			}
		}

		/// <summary>
		/// Store the current selection and caret position, for later restoring.
		/// </summary>
		/// <param name="s">selection array</param>
		/// <param name="nCaretPosition">caret position</param>
		private void RememberSelection(out Selection[] s, out int nCaretPosition)
		{
			s = new Selection[_selection.Count];
			nCaretPosition = CaretPosition;
			for (int i = 0; i < _selection.Count; i++)
			{
				s[i] = (Selection)_selection[i].Clone();
			}
		}

		/// <summary>
		/// Restores a selection and caret position.
		/// </summary>
		/// <param name="s">selection array</param>
		/// <param name="nCaretPosition">caret position</param>
		private void RestoreSelection(Selection[] s, int nCaretPosition)
		{
			AddToSelection(s);
			MoveCaretPosition(nCaretPosition);
		}

		/// <summary>
		/// Deletes all trailing whitespace (for either the selected lines, or all lines
		/// if no line is selected).
		/// </summary>
		public void RemoveTrailingWhitespace()
		{
			if (_buffer.Modifiable)
			{
				_buffer.RemoveTrailingWhitespace(SelectedLines);
			}
		}

		/// <summary>
		/// Inserts a carriage return and indents.
		/// <para>If there's a selection, it deletes it first.</para>
		/// </summary>
		public void InsertEnterAndIndent()
		{
			if (!_buffer.Modifiable)
			{
				return;
			}
			try 
			{
				_buffer.BeginCompoundAction();
				SelectedText = "\n";
				_buffer.IndentLine(_nCaretLine, true, false);
			}
			finally
			{
				_buffer.EndCompoundAction();
			}
		}

		/// <summary>
		/// Inserts a tab character. If there's a selection, it deletes it first.
		/// </summary>
		public void InsertTabAndIndent()
		{
			if (!_buffer.Modifiable)							// ReadOnly mode
			{
				return;
			}

			if (_selection.Count == 0)
			{
				string lineStr = _buffer.GetLineText(_nCaretLine);
				int lineStart = _buffer.GetLineStartOffset(_nCaretLine);
				int whiteSpace = System_TextUtilities.GetLeadingWhitespace(lineStr);
				// A Tab with the caret inside the leading whitespace first tries a smart indent of
				// the line. Only if IndentLine reports no change is a plain tab typed.
				if (_nCaret - lineStart <= whiteSpace)
				{
					if(_buffer.IndentLine(_nCaretLine, true, false))
					{
						return;
					}
				}
			}
			UserInput('\t');
		}

		/// <summary>
		/// Indents the lines containing one or more selection ranges.
		/// <para>Always indents all lines for consistency!</para>
		/// </summary>
		public void IndentSelectedLines()
		{
			if (_buffer.Modifiable)
			{
				_buffer.IndentLines(SelectedLines);
				SelectNone();
			}
		}

		/// <summary>
		/// If there's a selection, shifts text to the left; if there's no selection,
		/// removes one char from the start of the current line.
		/// </summary>
		public void ShiftIndentLeft()
		{
			if (!_buffer.Modifiable)
			{
				return;
			}

			if (_selection.Count == 1 && _selection[0] is RectSelection)
			{
				RectSelection newSel = null;
				try
				{
					_buffer.BeginCompoundAction();

					int startLine = ((RectSelection)_selection[0]).StartLine;
					int start = ((RectSelection)_selection[0]).Start;
					int endLine = ((RectSelection)_selection[0]).EndLine;
					int end = ((RectSelection)_selection[0]).End;

					int colv = _buffer.GetVirtualWidth(startLine, start - _buffer.GetLineStartOffset(startLine));
					// Get shift amount
					string toDelete = System_TextUtilities.CreateWhitespace(_properties.TabSize, _properties.NoTabs ? 0 :_properties.TabSize);
					// Check whether we can delete the pixel distance. If not, abort.
					bool bCanDelete = true;
					for (int i = startLine; i <= endLine; i++)
					{
						int innerOffset;
						// pos is a line-relative offset here, used as a substring length. A
						// negative result means the line does not reach the column.
						int pos = _buffer.FindOffsetByVirtualColumn(i, colv, out innerOffset);
						if (pos < 0)
						{
							bCanDelete = false;
							break;
						}
						// Check whether we can move the block to the left - if at least one column has not enough space, and we want to delete a tabulator anyway -> abort
						if(!_buffer.GetLineText(i).Substring(0, pos).EndsWith(toDelete))
						{
							bCanDelete = false;
							break;
						}
					}
					// Cut the pixels of the whitespaces
					if (bCanDelete)
					{
						for (int i = startLine; i <= endLine; i++)
						{
							int innerOffset;
							int pos = _buffer.GetLineStartOffset(i) + _buffer.FindOffsetByVirtualColumn(i, colv, out innerOffset);
							_buffer.Remove(pos - toDelete.Length, toDelete.Length);
						}
					}
					// The new rectangle is built only when the whitespace was removed. For example, with
					// 3 lines and a 4-character unit, start moves by 4 and end by 12.
					if (bCanDelete)
					{
						newSel = new RectSelection(startLine, start - toDelete.Length, endLine,
							end - toDelete.Length * (endLine - startLine + 1));
					}
				}
				finally
				{
					_buffer.EndCompoundAction();
				}
				// If selection is still present, update it
				if (Selection != null && newSel != null)
				{
					SetSelection(newSel);						// Update selection
				}
			}
			else
			{
				_buffer.ShiftIndentLeft(SelectedLines);
			}
		}

		/// <summary>
		/// If there's a selection, shifts text to the right; if there's no selection,
		/// adds one char at the start of the current line.
		/// </summary>
		public void ShiftIndentRight()
		{
			if (!_buffer.Modifiable)
			{
				return;
			}

			if (_selection.Count == 1 && _selection[0] is RectSelection)
			{
				// Shift rect selection
				RectSelection newSel = null;
				try 
				{
					_buffer.BeginCompoundAction();

					int startLine = ((RectSelection)_selection[0]).StartLine;
					int start = ((RectSelection)_selection[0]).Start;
					int endLine = ((RectSelection)_selection[0]).EndLine;
					int end = ((RectSelection)_selection[0]).End;

					int colv = _buffer.GetVirtualWidth(startLine, start - _buffer.GetLineStartOffset(startLine));
					// Get shift amount
					string toInsert = System_TextUtilities.CreateWhitespace(_properties.TabSize, _properties.NoTabs ? 0 :_properties.TabSize);
					// Insert shift amount in all lines
					for (int i = startLine; i <= endLine; i++)
					{
						_buffer.InsertAtColumn(i, colv, toInsert);
					}
					// End moves by the unit once per line, because every line above the last one
					// gained toInsert before the end offset. For example, 3 lines with a
					// 4-character unit move end by 12.
					newSel = new RectSelection(startLine, start + toInsert.Length, endLine,
						end + toInsert.Length * (endLine - startLine + 1));
				}
				finally
				{
					_buffer.EndCompoundAction();
				}
				// If selection is still present, update it
				if (Selection != null)
				{
					SetSelection(newSel);						// Update selection
				}
			}
			else
			{
				_buffer.ShiftIndentRight(SelectedLines);
			}
		}

		/// <summary>
		/// Joins the current line with the next one.
		/// </summary>
		public void JoinLines()
		{
			if (!_buffer.Modifiable)
			{
				return;
			}
			int lineEnd = _buffer.GetLineEndOffset(_nCaretLine);
			// lineEnd is past the buffer length only on the last line, which has no following line
			// to join.
			if (lineEnd <= _buffer.Length)			// if we are on the last line, we cannot
			{										// put characters at the end of it
				// Take care of leading whitespace in next line
				_buffer.Remove(
					lineEnd - 1, 
					System_TextUtilities.GetLeadingWhitespace(_buffer.GetLineText(_nCaretLine + 1)) + 1);
				CaretPosition = lineEnd - 1;
			}
		}
		#endregion

		#region public methods
		/// <summary>
		/// Returns the Token instance containing the specified offset.
		/// </summary>
		/// <param name="nPosition">The offset with the current buffer</param>
		/// <returns></returns>
		public Token GetToken(int nPosition)
		{
			// FindLineByOffset failures on out-of-range positions are caught and reported as null.
			try
			{
				int nLine = Buffer.FindLineByOffset(nPosition);

				return GetToken(nLine, nPosition - Buffer.GetLineStartOffset(nLine));
			}
			catch
			{
				// If something is wrong, return null
				return null;
			}
		}

		/// <summary>
		/// Searches the Token instance for the given line and offset combination
		/// </summary>
		/// <param name="nPhysicalLine">The line number (physical)</param>
		/// <param name="nOffset">The offset with respect to the line's beginning</param>
		/// <returns></returns>
		public Token GetToken(int nPhysicalLine, int nOffset)
		{
			for (Token chunk = _chunkCache.LineToChunkList(nPhysicalLine); chunk != null; chunk = chunk.Next)
			{
				// Chunks are half-open ranges. An offset at or past the end of the last chunk
				// matches nothing and returns null.
				if (chunk.Offset <= nOffset && nOffset < chunk.Offset + chunk.Length)
				{
					return chunk;
				}
			}

			return null;
		}

		/// <summary>
		/// Marks all Token instances as invalid.
		/// Needed after a change in the MarkerToken.Default keyword lists.
		/// </summary>
		public void InvalidateTokens()
		{
			_chunkCache.InvalidateAll();
		}
		#endregion

		#region event handling
		/// <summary>
		/// Raises the VisiblePartChanged event.
		/// </summary>
		/// <param name="e">EventArgs</param>
		protected virtual void OnVisiblePartChanged(EventArgs e)
		{
			if (_ehVisiblePartChanged != null)
			{
				// The handler is invoked with an object array holding the sender and the event
				// arguments.
				_ehVisiblePartChanged.Invoke(new object[] { this, e });
			}
		}
		#endregion event handling

		#region private members
		/// <summary>
		/// Calculate the automatic indent level
		/// </summary>
		/// <param name="nLine">line number</param>
		/// <returns>indent string (space / tab combination)</returns>
		private string AutoIndent(int nLine)
		{
			return _buffer.TokenMarker.AutoIndent(this, nLine);
		}
		#endregion
	}
}
