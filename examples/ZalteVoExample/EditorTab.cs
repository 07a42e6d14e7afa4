// The example's code editor tab: a SynEdControl with a few lines of code, a syntax style and a
// small token marker (the editor's caller hands in the language), and a print preview.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ZalteVo;

namespace ZalteVoExample
{
    /// <summary>
    /// Builds the editor tab; Create sets up the editor and its button, and ShowPrintPreview reads
    /// the editor's buffer only when the button is clicked, so it prints whatever the user has
    /// typed by then.
    /// </summary>
    internal static class EditorTab
    {
        /// <summary>
        /// These ids are what the marker hands to the token handler, and each one also indexes the
        /// editor's SyntaxStyles array: KEYWORD, NUMBER and COMMENT are given styles in Create,
        /// while TEXT gets none here.
        /// </summary>
        private const byte KEYWORD = 1, NUMBER = 2, COMMENT = 3, TEXT = 4;

        public static TabPage Create()
        {
            SynEdControl editor = new SynEdControl { Dock = DockStyle.Fill, Name = "synEdControl" };
            SyntaxStyle[] styles = editor.Properties.SyntaxStyles;
            styles[KEYWORD] = new SyntaxStyle(editor.Properties, Color.Blue, Color.White, FontStyle.Bold);
            styles[NUMBER] = new SyntaxStyle(editor.Properties, Color.DarkMagenta, Color.White, FontStyle.Regular);
            styles[COMMENT] = new SyntaxStyle(editor.Properties, Color.Green, Color.White, FontStyle.Italic);
            // This marker decides tokenizing, bracket matching, completion and indentation for the
            // buffer.
            editor.Buffer.TokenMarker = new ExampleTokenMarker();
            // The sample text has comments, keywords, numbers, words, punctuation and brackets, so
            // every token kind and the bracket matching can be tried.
            editor.Text = "// Pump control\nPROGRAM Pump\nVAR\n    speed : INT := 1450;\nEND_VAR\nIF (speed > 1000) THEN\n    speed := speed - (speed / 10);\nEND_IF\nEND_PROGRAM\n";
            // Clearing the undo history after loading the text means that first Undo cannot take
            // the editor back to an empty buffer.
            editor.Buffer.ClearUndoHistory();
            editor.CaretPosition = 0;

            Button preview = new Button { Text = "Print preview", AutoSize = true, Dock = DockStyle.Bottom };
            // The lambda captures the editor itself, not its text.
            preview.Click += (sender, e) => ShowPrintPreview(editor);
            TabPage page = new TabPage("Code editor");
            page.Controls.Add(editor);
            page.Controls.Add(preview);
            return page;
        }

        /// <summary>Prints the editor's tokens page by page through SynPrint.</summary>
        private static void ShowPrintPreview(SynEdControl editor)
        {
            // Collects every line's tokens as print chunks, with one newline chunk between each
            // pair of lines and none after the last.
            List<SynPrintChunk> chunks = new List<SynPrintChunk>();
            DefaultTokenHandler handler = new DefaultTokenHandler();
            for (int nLine = 0; nLine < editor.Buffer.LineCount; nLine++)
            {
                string stLine = editor.Buffer.GetLineText(nLine);
                // The same handler is reused for each line and is re-initialised before MarkTokens
                // fills it again.
                handler.Init();
                editor.Buffer.MarkTokens(nLine, handler, null);
                // The tokens form a linked list that is followed through Next.
                for (Token token = handler.Tokens; token != null; token = token.Next)
                {
                    // END has no text, since the marker emits it with length 0 at the line's end,
                    // so it is skipped; tabs are printed with the whitespace id. For example, "
                    // speed : INT := 1450;" gives "    " whitespace, "speed" text, " " whitespace,
                    // ":" text and so on.
                    if (token.Id != Token.END)
                        chunks.Add(new SynPrintChunk(stLine.Substring(token.Offset, token.Length), token.Id == Token.TAB ? Token.WHITESPACE : token.Id, nLine));
                }
                if (nLine < editor.Buffer.LineCount - 1)
                    chunks.Add(new SynPrintChunk("\n", Token.WHITESPACE, nLine));
            }
            // The pages are drawn into images: a PrintPreviewDialog needs an installed printer.
            SynPrint print = new SynPrint(chunks.ToArray(), editor.Properties, 0, editor.Buffer.LineCount - 1);
            // Stacks the page images one under another.
            FlowLayoutPanel pages = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.TopDown };
            // The loop draws at least one page, even for an empty buffer, and stops once PrintPage
            // returns false.
            for (bool bMorePages = true; bMorePages; )
            {
                // With a margin of 50 on each side, the print area is 50 + 495 + 50 = 595 wide and
                // 50 + 742 + 50 = 842 high, which fills the bitmap.
                Bitmap page = new Bitmap(595, 842);
                using (Graphics g = Graphics.FromImage(page))
                {
                    int nHeight;
                    // A new Bitmap starts out transparent, so each page is filled white before it
                    // is drawn.
                    g.Clear(Color.White);
                    bMorePages = print.PrintPage(g, new Rectangle(50, 50, 495, 742), out nHeight);
                }
                pages.Controls.Add(new PictureBox { Image = page, Size = page.Size, BorderStyle = BorderStyle.FixedSingle });
            }
            // The using block disposes the preview form after the modal call returns.
            using (Form preview = new Form { Text = "Print preview", Size = new Size(660, 600), AutoScroll = true })
            {
                preview.Controls.Add(pages);
                preview.ShowDialog(editor);
            }
        }

        /// <summary>
        /// A tiny language: keywords, numbers, // comments; brackets match over the whole text;
        /// Ctrl+Space offers the keywords and the words of the text.
        /// </summary>
        private class ExampleTokenMarker : ITokenMarker
        {
            /// <summary>
            /// Keywords are looked up case-sensitively with Array.IndexOf, so "if" is marked as
            /// plain text.
            /// </summary>
            private static readonly string[] s_keywords = { "PROGRAM", "END_PROGRAM", "VAR", "END_VAR", "IF", "THEN", "ELSE", "END_IF", "INT", "BOOL", "WHILE", "DO", "END_WHILE" };

            public string NoWordSep { get { return "_"; } }
            public string WordBreakChars { get { return string.Empty; } }

            /// <summary>
            /// Scans the line from left to right, and each step emits exactly one token. It returns
            /// no context and never asks for the next line, so each line is tokenized on its own,
            /// and a comment can only reach the end of its line.
            /// </summary>
            public object MarkTokens(object prevContext, object currentContext, ITokenHandler tokenHandler, int nLine, string stLine, Graphics graphics, out bool bNextLineRequested)
            {
                bNextLineRequested = false;
                int i = 0;
                while (i < stLine.Length)
                {
                    char ch = stLine[i];
                    int nStart = i++;
                    byte nId = TEXT;
                    // A tab is always its own one-character token.
                    if (ch == '\t')
                        nId = Token.TAB;
                    else if (ch == '/' && i < stLine.Length && stLine[i] == '/')
                    {
                        // "//" takes the rest of the line as a single comment token.
                        i = stLine.Length;
                        nId = COMMENT;
                    }
                    else if (char.IsWhiteSpace(ch))
                    {
                        while (i < stLine.Length && stLine[i] == ' ') i++;
                        // The run may start with any whitespace character, but only spaces extend
                        // it, so for "  \t" the result is a two-character whitespace token
                        // followed by a tab token.
                        nId = Token.WHITESPACE;
                    }
                    else if (char.IsLetterOrDigit(ch) || ch == '_')
                    {
                        while (i < stLine.Length && (char.IsLetterOrDigit(stLine[i]) || stLine[i] == '_')) i++;
                        string stWord = stLine.Substring(nStart, i - nStart);
                        // A word that starts with a digit is NUMBER even if letters follow it, so
                        // both "1450" and "2x" are numbers; other words are KEYWORD only when they
                        // appear in s_keywords.
                        nId = char.IsDigit(ch) ? NUMBER : Array.IndexOf(s_keywords, stWord) >= 0 ? KEYWORD : TEXT;
                    }
                    // Any other character, such as ':', ';' or '(', falls through as a
                    // one-character TEXT token.
                    tokenHandler.HandleToken(nId, nStart, i - nStart, graphics, null);
                }
                // Closes the line with a zero-length END token placed at its length.
                tokenHandler.HandleToken(Token.END, stLine.Length, 0, graphics, null);
                return null;
            }

            public void FindMatchingBracket(SynEdControl control, int nLine, int nLineOffset, bool bCancelIfTooSlow, out int nBracketOffset, out int nBracketLength)
            {
                // -1 in both outputs means that no partner was found.
                nBracketOffset = nBracketLength = -1;
                string stText = control.Text;
                // Turns the line and column into an index into the whole text, because the scan
                // below runs across lines.
                int nPos = control.Buffer.GetLineStartOffset(nLine) + nLineOffset;
                // Indexes 0 to 2 of "([{)]}" are opening brackets and 3 to 5 are closing ones; a
                // character that is not a bracket gives -1, and nothing is done.
                int nKind = nPos < stText.Length ? "([{)]}".IndexOf(stText[nPos]) : -1;
                if (nKind < 0)
                    return;
                // Opening brackets are scanned forward and closing ones backward, and the starting
                // bracket itself brings the depth to 1.
                int nStep = nKind < 3 ? 1 : -1, nDepth = 0;
                for (int i = nPos; i >= 0 && i < stText.Length; i += nStep)
                {
                    // The partner lies at (nKind + 3) % 6. For "(speed > 1000)" with the caret on
                    // '(', nKind is 0, the depth goes to 1, and ')' at index 3 brings it back to
                    // 0, which is the match. Brackets inside comments are counted like any others.
                    if (stText[i] == "([{)]}"[nKind])
                        nDepth++;
                    else if (stText[i] == "([{)]}"[(nKind + 3) % 6] && --nDepth == 0)
                    {
                        nBracketOffset = i;
                        nBracketLength = 1;
                        return;
                    }
                }
            }

            /// <summary>
            /// Builds the candidate list again on each call from the keywords plus every word of
            /// the text. The SortedSet removes duplicates and sorts them with the default string
            /// comparer. The list opens at the start of the word left of the caret, or at the caret
            /// when there is no such word.
            /// </summary>
            public bool OpenIntellisenseOnUserInput(SynEdControl syned)
            {
                int nStart;
                Token token = FindPreSelectionToken(syned, syned.CaretPosition, out nStart);
                SortedSet<string> words = new SortedSet<string>(s_keywords);
                // '_' is not a separator, so END_IF stays one word; words inside comments are
                // offered too.
                foreach (string stWord in syned.Text.Split(" \t\n;:=()+-*/<>.,".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
                {
                    // RemoveEmptyEntries makes sure stWord[0] exists; words that start with a
                    // digit, such as "1450", are left out.
                    if (!char.IsDigit(stWord[0]))
                        words.Add(stWord);
                }
                List<IntelliSenseItem> items = new List<IntelliSenseItem>();
                foreach (string stWord in words)
                    items.Add(new IntelliSenseItem(null, stWord, Array.IndexOf(s_keywords, stWord) >= 0 ? "keyword" : "name"));
                int nLineStart = syned.Buffer.GetLineStartOffset(syned.CaretLine);
                // token.Offset counts from the start of its line, so the caret line's start offset
                // is added to it.
                return syned.OpenIntelliSense(token != null ? nLineStart + token.Offset : syned.CaretPosition, items.ToArray());
            }

            /// <summary>The word just left of the position, which a chosen item replaces.</summary>
            public Token FindPreSelectionToken(SynEdControl syned, int nPosition, out int nLineToken)
            {
                // Walks back from the position over letters, digits and '_'. With "    spe" and
                // the caret after "spe", nEnd is 7 and nStart is 4, which gives a TEXT token at 4
                // with length 3; when no word character is left of the caret, the result is null.
                nLineToken = syned.Buffer.FindLineByOffset(nPosition);
                string stLine = syned.Buffer.GetLineText(nLineToken);
                int nEnd = nPosition - syned.Buffer.GetLineStartOffset(nLineToken), nStart = nEnd;
                while (nStart > 0 && (char.IsLetterOrDigit(stLine[nStart - 1]) || stLine[nStart - 1] == '_'))
                    nStart--;
                return nStart < nEnd ? new Token(TEXT, nStart, nEnd - nStart) : null;
            }

            public string AutoIndent(SynEdControl control, int nLine) { return string.Empty; }

            public int GetIndentForLine(SynEdControl control, int nLine)
            {
                return nLine == 0 ? 0 : _3S.CoDeSys.Utilities.TextUtilities.GetLeadingWhitespaceWidth(control.Buffer.GetLineText(nLine - 1), control.Properties.TabSize);
            }

            /// <summary>
            /// The remaining hooks return fixed values and keep no state.
            /// </summary>
            public bool ReplaceIntelliSenseToken(SynEdControl control, Token token) { return true; }
            public bool AfterKeyDown(SynEdControl syned, KeyEventArgs e) { return false; }
            public bool AfterUserInput(SynEdControl control, char ch) { return false; }
            public bool BeforeUserInput(SynEdControl control, char ch) { return false; }
            public bool QueryContinueQuickTip(SynEdControl syned, int position, ref QuickTipData quickTipData, ref int quickTipPosition) { return false; }
            public void QueryStartQuickTip(SynEdControl syned, int position) { }
        }
    }
}
