// Stand-in for the outside utilities library's TextUtilities: whitespace, word, tab and
// virtual-column helpers of a text editor. A tab reaches the next multiple of the tab size.
using System.Text;

namespace _3S.CoDeSys.Utilities
{
    public static class TextUtilities
    {
        /// <summary>Whitespace of the given width: tabs where they fit when nTabSize is above 0, else spaces.</summary>
        public static string CreateWhitespace(int nWidth, int nTabSize)
        {
            if (nWidth <= 0)
                return string.Empty;
            if (nTabSize <= 0)
                return new string(' ', nWidth);
            return new string('\t', nWidth / nTabSize) + new string(' ', nWidth % nTabSize);
        }

        /// <summary>The number of whitespace characters at the start of the line.</summary>
        public static int GetLeadingWhitespace(string stLine)
        {
            int n = 0;
            while (n < stLine.Length && (stLine[n] == ' ' || stLine[n] == '\t'))
                n++;
            return n;
        }

        /// <summary>The width of the whitespace at the start of the line.</summary>
        public static int GetLeadingWhitespaceWidth(string stLine, int nTabSize)
        {
            return GetVirtualWidth(stLine.Substring(0, GetLeadingWhitespace(stLine)), nTabSize);
        }

        /// <summary>The number of whitespace characters at the end of the line.</summary>
        public static int GetTrailingWhitespace(string stLine)
        {
            int n = 0;
            while (n < stLine.Length && char.IsWhiteSpace(stLine[stLine.Length - 1 - n]))
                n++;
            return n;
        }

        /// <summary>The width of the text, up to its first line break.</summary>
        public static int GetVirtualWidth(string stText, int nTabSize)
        {
            int nWidth = 0;
            foreach (char c in stText)
            {
                if (c == '\n' || c == '\r')
                    break;
                nWidth += CharWidth(c, nWidth, nTabSize);
            }
            return nWidth;
        }

        /// <summary>
        /// The offset of the character at the virtual column (a column inside a tab gives the tab),
        /// the end of the text for the column just after it, or -1 for a column past the text.
        /// nTotalVirtualWidth is the width of the whole line.
        /// </summary>
        public static int FindOffsetByVirtualColumn(string stLine, int nTabSize, int nColumn, out int nTotalVirtualWidth)
        {
            int nWidth = 0, nOffset = -1, i = 0;
            for (; i < stLine.Length && stLine[i] != '\n' && stLine[i] != '\r'; i++)
            {
                int nCharWidth = CharWidth(stLine[i], nWidth, nTabSize);
                if (nOffset < 0 && nColumn < nWidth + nCharWidth)
                    nOffset = i;
                nWidth += nCharWidth;
            }
            nTotalVirtualWidth = nWidth;
            return nOffset >= 0 ? nOffset : nColumn == nWidth ? i : -1;
        }

        /// <summary>
        /// The start of the word (or run of separators) that holds the character at nOffset. A
        /// word is letters, digits and the characters of stNoWordSep.
        /// </summary>
        public static int FindWordStart(string stLine, int nOffset, string stNoWordSep)
        {
            if (stLine.Length == 0)
                return 0;
            nOffset = System.Math.Max(0, System.Math.Min(nOffset, stLine.Length - 1));
            bool bWord = IsWordChar(stLine[nOffset], stNoWordSep);
            int i = nOffset;
            while (i > 0 && IsWordChar(stLine[i - 1], stNoWordSep) == bWord)
                i--;
            return i;
        }

        /// <summary>
        /// The end of the word (or run of separators) that holds the character before nOffset, as
        /// FindWordStart sees words.
        /// </summary>
        public static int FindWordEnd(string stLine, int nOffset, string stNoWordSep)
        {
            if (stLine.Length == 0)
                return 0;
            nOffset = System.Math.Max(0, System.Math.Min(nOffset - 1, stLine.Length - 1));
            bool bWord = IsWordChar(stLine[nOffset], stNoWordSep);
            int i = nOffset + 1;
            while (i < stLine.Length && IsWordChar(stLine[i], stNoWordSep) == bWord)
                i++;
            return i;
        }

        /// <summary>Each tab becomes the spaces that reach the same column.</summary>
        public static string TabsToSpaces(string stText, int nTabSize)
        {
            StringBuilder sb = new StringBuilder();
            int nColumn = 0;
            foreach (char c in stText)
            {
                if (c == '\t')
                {
                    int nWidth = CharWidth(c, nColumn, nTabSize);
                    sb.Append(' ', nWidth);
                    nColumn += nWidth;
                }
                else
                {
                    sb.Append(c);
                    nColumn = c == '\n' ? 0 : nColumn + 1;
                }
            }
            return sb.ToString();
        }

        /// <summary>Each run of spaces that reaches a tab stop becomes a tab; the text looks the same.</summary>
        public static string SpacesToTabs(string stText, int nTabSize)
        {
            StringBuilder sb = new StringBuilder();
            int nColumn = 0, nSpaces = 0;
            foreach (char c in stText)
            {
                if (c == ' ')
                {
                    nSpaces++;
                    nColumn++;
                    if (nTabSize > 0 && nColumn % nTabSize == 0)
                    {
                        sb.Append(nSpaces > 1 ? "\t" : " ");
                        nSpaces = 0;
                    }
                    continue;
                }
                sb.Append(' ', nSpaces);
                nSpaces = 0;
                sb.Append(c);
                nColumn = c == '\n' ? 0 : c == '\t' ? nColumn + CharWidth(c, nColumn, nTabSize) : nColumn + 1;
            }
            sb.Append(' ', nSpaces);
            return sb.ToString();
        }

        private static int CharWidth(char c, int nColumn, int nTabSize)
        {
            return c == '\t' && nTabSize > 0 ? nTabSize - nColumn % nTabSize : 1;
        }

        private static bool IsWordChar(char c, string stNoWordSep)
        {
            return char.IsLetterOrDigit(c) || (stNoWordSep != null && stNoWordSep.IndexOf(c) >= 0);
        }
    }
}
