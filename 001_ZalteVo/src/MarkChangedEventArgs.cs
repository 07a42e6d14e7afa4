using System;

namespace ZalteVo
{
	/// <summary>
	/// Event arguments describing the changed range of a mark.
	/// </summary>
	public class MarkChangedEventArgs : EventArgs
	{
		public MarkChangedEventArgs(int nOffset, int nLength)
		{
			_nOffset = nOffset;
			_nLength = nLength;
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

		private int _nOffset;
		private int _nLength;
	}
}
