/*
 * Extends the line-committed event data with the number of lines inserted at the base class's
 * line.
 */
namespace ZalteVo
{
    public class ContentInsertedEventArgs : LineChangeCommittedEventArgs
    {
        private int _nLineCount;

        public ContentInsertedEventArgs(int nLine, int nLineCount)
            : base(nLine)
        {
            _nLineCount = nLineCount;
        }

        public int LineCount
        {
            get { return _nLineCount; }
        }
    }
}
