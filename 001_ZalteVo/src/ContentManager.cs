/*
 * Stores text in a gap buffer, a single char array with a free gap between _nGapStart and
 * _nGapEnd. Insert and Remove first move the gap to the edit position, so that the edit itself
 * only shifts a gap boundary. GetText maps logical positions to array indexes by skipping over the
 * gap.
 */
using System;
using System.Collections.Generic;

namespace ZalteVo
{
    internal class ContentManager
    {
        /// <summary>
        /// The array starts with room for 1024 characters, but the gap starts empty because both of
        /// its ends are 0, so the first Insert grows the buffer.
        /// </summary>
        private char[] _text = new char[1024];

        private int _nGapStart = 0;
        private int _nGapEnd = 0;
        private int _nLength = 0;

        private void EnsureCapacity(int nCapacity)
        {
            if (nCapacity >= _text.Length)
            {
                char[] temp = new char[2 * nCapacity];
                Array.Copy(_text, 0, temp, 0, _nLength + _nGapEnd - _nGapStart);
                _text = temp;
            }
        }

        public string GetText(int nStart, int nLength)
        {
            // A position at or after the gap start lies beyond the gap in the array and is shifted
            // by the gap width; for a gap of 5..15, nStart 7 reads from index 17.
            if (nStart >= _nGapStart)
            {
                return new string(_text, nStart + _nGapEnd - _nGapStart, nLength);
            }
            else if (nStart + nLength <= _nGapStart)
            {
                return new string(_text, nStart, nLength);
            }
            // A range that straddles the gap is joined from the part before the gap and the part
            // starting at _nGapEnd.
            return new string(_text, nStart, _nGapStart - nStart)
                + new string(_text, _nGapEnd, nStart + nLength - _nGapStart);
        }

        public void Insert(int nStart, string stText)
        {
            int nLength = stText.Length;
            MoveGapStart(nStart);

            // If the gap is too small for the new text, the array grows and the gap end is pushed
            // out, making the gap nLength+1024 wide.
            if (_nGapEnd - _nGapStart                < nLength)            
            {
                EnsureCapacity(_nLength + nLength + 1024);
                MoveGapEnd(nStart + nLength + 1024);
            }

            stText.CopyTo(0, _text, nStart, nLength);
            _nGapStart += nLength;
            _nLength += nLength;
        }

        private void MoveGapEnd(int nNewEnd)
        {
            Array.Copy(_text, _nGapEnd, _text, nNewEnd, _nLength - _nGapStart);
            _nGapEnd = nNewEnd;
        }

        private void MoveGapStart(int nNewStart)
        {
            int nNewGapEnd = nNewStart + _nGapEnd - _nGapStart;
            if (nNewStart > _nGapStart)
            {
                Array.Copy(_text, _nGapEnd, _text, _nGapStart, nNewStart - _nGapStart);
            }
            else if (nNewStart < _nGapStart)
            {
                Array.Copy(_text, nNewStart, _text, nNewGapEnd, _nGapStart - nNewStart);
            }
            _nGapStart = nNewStart;
            _nGapEnd = nNewGapEnd;
        }

        public void Remove(int nStart, int nLength)
        {
            MoveGapStart(nStart);
            // Removal only widens the gap over the removed characters once its start has been
            // moved there.
            _nGapEnd += nLength;
            _nLength -= nLength;
        }

        public int Length
        {
            get { return _nLength; }
        }
    }
}
