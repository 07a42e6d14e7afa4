/*
 * Carries the first and last line of a range whose fold levels changed, as a read-only pair for
 * event handlers.
 */
using System;

namespace ZalteVo
{
    public class FoldLevelChangedEventArgs : EventArgs
    {
        int _nEndLine;
        int _nStartLine;

        public FoldLevelChangedEventArgs(int nStartLine, int nEndLine)
        {
            _nStartLine = nStartLine;
            _nEndLine = nEndLine;
        }

        public int EndLine
        {
            get { return _nEndLine; }
        }

        public int StartLine
        {
            get { return _nStartLine; }
        }
    }
}
