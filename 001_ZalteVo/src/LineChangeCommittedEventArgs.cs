using System;

namespace ZalteVo
{
    /// <summary>
    /// Carries the committed line number exactly as given. The negative values -1 and -2 described
    /// on Line pass through without checks.
    /// </summary>
    public class LineChangeCommittedEventArgs : EventArgs
    {
        private int _nLine;

        public LineChangeCommittedEventArgs(int nLine)
        {
            _nLine = nLine;
        }

        /// <summary>
        /// Returns a 0-based line number that has just been committed. Returns
        /// the previous caret line if all changes were undone. Returns -1 if there
        /// was no previous caret line. Returns -2 if all changes were undone from
        /// the word wrap toggled state.
        /// </summary>

        public int Line
        {
            get
            {
                return _nLine;
            }
        }
    }
}
