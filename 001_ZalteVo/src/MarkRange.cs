/*
 * Holds a buffer range with a brush and shifts it as text is inserted or removed before or inside
 * it.
 */
using System;
using System.Drawing;

namespace ZalteVo
{
	/// <summary>
	/// A marked character range of a buffer.
	/// </summary>
	public class MarkRange
	{
		internal MarkRange(Buffer buffer, int nOffset, int nLength)
		{
			if (buffer == null)
			{
				throw new ArgumentNullException("buffer");
			}
			if (nOffset < 0)
			{
				throw new ArgumentNullException("nOffset");
			}
			if (nLength < 0)
			{
				throw new ArgumentNullException("nLength");
			}
			_buffer = buffer;
			_nOffset = nOffset;
			_nLength = nLength;
		}

		public Buffer Buffer
		{
			get
			{
				return _buffer;
			}
		}

		public int Offset
		{
			get
			{
				return _nOffset;
			}
		}

		public int Length
		{
			get
			{
				return _nLength;
			}
		}

		public Brush Brush
		{
			get
			{
				return _brush;
			}
			set
			{
				_brush = value;
			}
		}

		internal void ContentInserted(int nOffset, int nLength)
		{
			// Example: for a mark at 10 with length 5, an insert at 3 of length 2 moves it to 12.
			// An insert at 12 grows it to length 7. An insert at 15 leaves it unchanged.
			if (nOffset < _nOffset)
			{
				_nOffset += nLength;
			}
			else if (nOffset < _nOffset + _nLength)
			{
				_nLength += nLength;
			}
		}

		internal void ContentRemoved(int nOffset, int nLength)
		{
			int nNewOffset = _nOffset;
			int nNewLength = _nLength;
			// Example: for a mark at 10 with length 5, removing 4 characters at 8 gives 8 and 3.
			// The length never drops below 0.
			if (_nOffset >= nOffset)
			{
				nNewOffset -= Math.Min(nLength, _nOffset - nOffset);
				nNewLength += Math.Min(0, _nOffset - nOffset - nLength);
			}
			else
			{
				nNewOffset = _nOffset;
				nNewLength -= Math.Min(nLength, Math.Max(0, _nOffset - nOffset + _nLength));
			}
			nNewLength = Math.Max(0, nNewLength);
			_nOffset = nNewOffset;
			_nLength = nNewLength;
		}

		private Buffer _buffer;
		private int _nOffset;
		private int _nLength;
		private Brush _brush = Brushes.LightCoral;
	}
}
