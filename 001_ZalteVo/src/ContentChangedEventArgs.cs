/*
 * Carries the extent of a content change: its first line, its number of lines, a character offset
 * and a length, all set once in the constructor and exposed read-only.
 */
using System;

namespace ZalteVo
{
    public class ContentChangedEventArgs : EventArgs
    {
        private int _nLength;
        private int _nLineCount;
        private int _nOffset;
        private int _nStartLine;

        /// <summary>
        /// Values are stored exactly as given, with no range checks.
        /// </summary>
        public ContentChangedEventArgs(int nStartLine, int nLineCount, int nOffset, int nLength)
        {
            _nStartLine = nStartLine;
            _nLineCount = nLineCount;
            _nOffset = nOffset;
            _nLength = nLength;
        }

        public int Length
        {
            get { return _nLength; }
        }

        public int LineCount
        {
            get { return _nLineCount; }
        }

        public int Offset
        {
            get { return _nOffset; }
        }

        public int StartLine
        {
            get { return _nStartLine; }
        }
    }
}
