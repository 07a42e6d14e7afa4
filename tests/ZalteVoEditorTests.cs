/*
 * xUnit makes a new instance, and so a new form and editor, for each test and disposes it
 * afterwards, so text, folding mode and token marker never carry over. Edits go either through the
 * editor (caret, typed input, selection, fold commands) or straight to its Buffer, and are checked
 * on both sides. MarkLine and the nested CommentMarker give the token and bracket tests a small
 * language to mark.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;
using ZalteVo;
using Buffer = ZalteVo.Buffer;

namespace Tests
{
    /// <summary>
    /// The code editor (SynEdControl) and the rules it rests on: the buffer's lines, undo and redo,
    /// folding, token marking and bracket matching. Each test shows the editor in a form, so that
    /// it works as in a program.
    /// </summary>
    public class ZalteVoEditorTests : IDisposable
    {
        private readonly Form _form = new Form();
        private readonly SynEdControl _editor = new SynEdControl { Dock = DockStyle.Fill };

        /// <summary>
        /// Showing the form and pumping its messages gives the editor a handle and a size before a
        /// test uses it.
        /// </summary>
        public ZalteVoEditorTests()
        {
            _form.Controls.Add(_editor);
            _form.Show();
            Application.DoEvents();
        }

        public void Dispose()
        {
            _form.Dispose();
        }

        [Fact]
        public void TypingSelectingAndUndoGoThroughTheBuffer()
        {
            // Offset 1 lies between a and b; typing x there moves the caret past it to 2.
            _editor.Text = "ab\ncd";
            _editor.CaretPosition = 1;
            _editor.UserInput('x');
            Assert.Equal("axb\ncd", _editor.Buffer.GetText(0, _editor.Buffer.Length));
            Assert.Equal(2, _editor.CaretPosition);

            _editor.SetSelection(new RangeSelection(4, 6));
            Assert.Equal("cd", _editor.SelectedText);
            _editor.UserInput('z');
            Assert.Equal("axb\nz", _editor.Text);
            Assert.Equal(1, _editor.CaretLine);
            Assert.Empty(_editor.Selection);

            _editor.Undo();
            Assert.Equal("axb\ncd", _editor.Text);
        }

        [Fact]
        public void ParagraphMovesStopAtBlankLines()
        {
            _editor.Text = "a\nb\n \nc\n\nd";
            _editor.CaretPosition = 0;
            _editor.GotoNextParagraph(false);
            Assert.Equal(2, _editor.CaretLine);
            _editor.GotoNextParagraph(false);
            Assert.Equal(4, _editor.CaretLine);
            _editor.GotoPrevParagraph(false);
            Assert.Equal(2, _editor.CaretLine);
        }

        [Fact]
        public void BufferKeepsItsLinesThroughInsertAndRemove()
        {
            Buffer buffer = _editor.Buffer;
            buffer.Insert(0, "one\r\ntwo\rthree");
            Assert.Equal("one\ntwo\nthree", buffer.GetText(0, buffer.Length));
            Assert.Equal(3, buffer.LineCount);
            Assert.Equal(4, buffer.GetLineStartOffset(1));
            Assert.Equal(8, buffer.GetLineEndOffset(1));
            Assert.Equal(3, buffer.GetLineLength(1));
            Assert.Equal(2, buffer.FindLineByOffset(9));
            Assert.Equal(2, buffer.FindLineByOffset(100));

            buffer.Remove(3, 4);
            Assert.Equal(2, buffer.LineCount);
            Assert.Equal("one", buffer.GetLineText(0));
            Assert.Equal(4, buffer.GetLineStartOffset(1));
            Assert.Equal("three", buffer.GetLineText(1));

            Assert.Throws<ArgumentOutOfRangeException>(() => buffer.Remove(5, 10));
            Assert.Throws<ArgumentOutOfRangeException>(() => buffer.GetLineText(2));
            buffer.ReadOnly = true;
            Assert.Throws<InvalidOperationException>(() => buffer.Insert(0, "x"));
        }

        [Fact]
        public void AdjacentEditsAndCompoundActionsUndoAsOneStep()
        {
            Buffer buffer = _editor.Buffer;
            // Each insert touches the existing text at its start or end, so all four merge into
            // one step that a single Undo takes back.
            buffer.Insert(0, "a");
            buffer.Insert(1, "b");
            buffer.Insert(0, "c");
            buffer.Insert(3, " ");
            Assert.Equal("cab ", _editor.Text);
            buffer.Undo();
            Assert.Equal(string.Empty, _editor.Text);
            Assert.False(buffer.CanUndo);
            buffer.Redo();
            Assert.Equal("cab ", _editor.Text);

            // Backspacing twice removes one run.
            buffer.Remove(3, 1);
            buffer.Remove(2, 1);
            Assert.Equal("ca", _editor.Text);
            buffer.Undo();
            Assert.Equal("cab ", _editor.Text);

            // The append at 4 and the delete at 0 are not adjacent, yet the compound action makes
            // them one step.
            buffer.BeginCompoundAction();
            buffer.Insert(4, "x");
            buffer.Remove(0, 1);
            buffer.EndCompoundAction();
            Assert.Equal("ab x", _editor.Text);
            buffer.Undo();
            Assert.Equal("cab ", _editor.Text);
            Assert.True(buffer.CanRedo);

            // A new edit that does not continue the last one drops what could be redone.
            buffer.Insert(2, "z");
            Assert.False(buffer.CanRedo);
            // So does one that continues the edit before the undone one.
            buffer.Remove(0, 1);
            // z sat at 2, then c was removed and restored. y at 3 follows z, so it continues that
            // insert and clears the redo of the removal.
            buffer.Undo();
            buffer.Insert(3, "y");
            Assert.Equal("cazyb ", _editor.Text);
            Assert.False(buffer.CanRedo);
            Assert.Throws<InvalidOperationException>(() => buffer.EndCompoundAction());
        }

        [Fact]
        public void IndentFoldsCollapseAndExpandAroundTheCaret()
        {
            _editor.Text = "a\n  b\n\n\tc\nd";
            Buffer buffer = _editor.Buffer;
            Assert.Equal(new[] { 0, 2, 2, 4, 0 }, new[] { buffer.GetFoldLevel(0), buffer.GetFoldLevel(1), buffer.GetFoldLevel(2), buffer.GetFoldLevel(3), buffer.GetFoldLevel(4) });
            Assert.True(buffer.IsFoldStart(0));
            Assert.False(buffer.IsFoldStart(1));
            int nStart, nEnd;
            buffer.GetFoldAtLine(0, out nStart, out nEnd);
            Assert.Equal(new[] { 0, 3 }, new[] { nStart, nEnd });

            _editor.CaretPosition = buffer.GetLineStartOffset(1);
            _editor.CollapseFold();
            Assert.Equal(0, _editor.CaretLine);
            _editor.GotoNextLine(false, false);
            Assert.Equal(4, _editor.CaretLine);

            _editor.CaretPosition = 0;
            _editor.ExpandFold(true);
            _editor.GotoNextLine(false, false);
            Assert.Equal(1, _editor.CaretLine);
        }

        [Fact]
        public void ExplicitFoldsFollowRunsOfThreeBraces()
        {
            _editor.Properties.Folding = Folding.Explicit;
            _editor.Text = "x{{{\ny\n{{}}}z\nw";
            Buffer buffer = _editor.Buffer;
            Assert.IsType<ExplicitFoldHandler>(buffer.FoldHandler);
            Assert.Equal(new[] { 0, 4, 4, 0 }, new[] { buffer.GetFoldLevel(0), buffer.GetFoldLevel(1), buffer.GetFoldLevel(2), buffer.GetFoldLevel(3) });
        }

        [Fact]
        public void MarkingALineCarriesTheContextOfTheLinesAbove()
        {
            CommentMarker marker = new CommentMarker();
            _editor.Buffer.TokenMarker = marker;
            _editor.Text = "a\n(* b\nc\nd *)\ne";
            Assert.Equal(CommentMarker.COMMENT, MarkLine(2));
            Assert.Equal(CommentMarker.CODE, MarkLine(4));

            // The lines whose context is known are not marked again.
            marker.MarkedLines.Clear();
            MarkLine(3);
            Assert.Equal(new[] { 2, 3 }, marker.MarkedLines.ToArray());

            _editor.Buffer.Remove(2, 2);
            Assert.Equal(CommentMarker.CODE, MarkLine(2));
        }

        [Fact]
        public void BracketAtOrBeforeTheCaretFindsItsMatch()
        {
            _editor.Buffer.TokenMarker = new CommentMarker();
            _editor.Text = "y\nx := (a + (b));";
            int nLineStart = _editor.Buffer.GetLineStartOffset(1);

            // The caret follows the last ')': the bracket before the caret matches.
            _editor.CaretPosition = nLineStart + 14;
            Assert.Equal(1, _editor.BracketLine);
            Assert.Equal(5, _editor.BracketPosition);

            // The caret stands before '(' after a blank: the bracket after the caret matches.
            _editor.CaretPosition = nLineStart + 5;
            Assert.Equal(13, _editor.BracketPosition);

            // Column 9 is the blank after '+'; neither neighbour is a bracket, so there is no
            // match.
            _editor.CaretPosition = nLineStart + 9;
            Assert.Equal(-1, _editor.BracketLine);

            _editor.CaretPosition = nLineStart + 14;
            // The selection runs from the '(' at 5 through the ')' at 13, and the caret goes to 5.
            // From there the match is the ')' at 13, and the selection is dropped.
            _editor.SelectToMatchingBracket();
            Assert.Equal("(a + (b))", _editor.SelectedText);
            Assert.Equal(nLineStart + 5, _editor.CaretPosition);
            _editor.GotoMatchingBracket();
            Assert.Equal(nLineStart + 13, _editor.CaretPosition);
            Assert.Empty(_editor.Selection);
        }

        /// <summary>
        /// The buffer hands the marker the context of the line above. CommentMarker makes one token
        /// per line, so the Id of handler.Tokens is the line's kind.
        /// </summary>
        private byte MarkLine(int nLine)
        {
            DefaultTokenHandler handler = new DefaultTokenHandler();
            _editor.Buffer.MarkTokens(nLine, handler, null);
            return handler.Tokens.Id;
        }

        /// <summary>
        /// A line is one token, a comment while a "(*" above it is still open; round brackets
        /// match within a line.
        /// </summary>
        private class CommentMarker : ITokenMarker
        {
            public const byte CODE = 1, COMMENT = 2;
            public readonly System.Collections.Generic.List<int> MarkedLines = new System.Collections.Generic.List<int>();

            /// <summary>
            /// The result, passed on as the next line's context, is true while a "(*" stays open at
            /// the line's end. A line holding "*)" always closes it, even with "(*" after it, and a
            /// non-bool context counts as code.
            /// </summary>
            public object MarkTokens(object prevContext, object currentContext, ITokenHandler tokenHandler, int nLine, string stLine, Graphics graphics, out bool bNextLineRequested)
            {
                MarkedLines.Add(nLine);
                bool bInComment = prevContext is bool && (bool)prevContext;
                tokenHandler.HandleToken(bInComment ? COMMENT : CODE, 0, stLine.Length, graphics, null);
                bNextLineRequested = false;
                return (bInComment || stLine.Contains("(*")) && !stLine.Contains("*)");
            }

            public void FindMatchingBracket(SynEdControl control, int nLine, int nLineOffset, bool bCancelIfTooSlow, out int nBracketOffset, out int nBracketLength)
            {
                string stLine = control.Buffer.GetLineText(nLine);
                // nStep scans right from '(' and left from ')'. Any other char gives 0, so the
                // loop never runs and both outputs stay -1.
                int nStep = stLine[nLineOffset] == '(' ? 1 : stLine[nLineOffset] == ')' ? -1 : 0;
                nBracketOffset = nBracketLength = -1;
                for (int i = nLineOffset, nDepth = 0; nStep != 0 && i >= 0 && i < stLine.Length; i += nStep)
                {
                    // Depth counts the start bracket too and returns to 0 at its partner. From the
                    // ')' at 13 in "x := (a + (b));" it is 1 at 13, 2 at 12, 1 at 10 and 0 at 5.
                    nDepth += stLine[i] == '(' ? nStep : stLine[i] == ')' ? -nStep : 0;
                    if (nDepth == 0)
                    {
                        // Returned as a buffer offset. The loop stops at the line's edge without a
                        // partner, so brackets match only within one line.
                        nBracketOffset = control.Buffer.GetLineStartOffset(nLine) + i;
                        nBracketLength = 1;
                        return;
                    }
                }
            }

            public string NoWordSep { get { return string.Empty; } }
            public string WordBreakChars { get { return string.Empty; } }
            public bool AfterKeyDown(SynEdControl syned, KeyEventArgs e) { return false; }
            public bool AfterUserInput(SynEdControl control, char ch) { return false; }
            public string AutoIndent(SynEdControl control, int nLine) { return null; }
            public bool BeforeUserInput(SynEdControl control, char ch) { return false; }
            public Token FindPreSelectionToken(SynEdControl syned, int nPosition, out int nLineToken) { nLineToken = 0; return null; }
            public int GetIndentForLine(SynEdControl control, int nLine) { return -1; }
            public bool OpenIntellisenseOnUserInput(SynEdControl syned) { return false; }
            public bool QueryContinueQuickTip(SynEdControl syned, int position, ref QuickTipData quickTipData, ref int quickTipPosition) { return false; }
            public void QueryStartQuickTip(SynEdControl syned, int position) { }
            public bool ReplaceIntelliSenseToken(SynEdControl control, Token token) { return true; }
        }
    }
}
