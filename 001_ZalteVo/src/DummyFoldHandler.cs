/*
 * Fold handler that reports level zero for every line of every buffer.
 */
using System;

namespace ZalteVo
{
	public class DummyFoldHandler : IFoldHandler
	{
		#region IFoldHandler Members

		public int GetFoldLevel(Buffer buffer, int nLine)
		{
			return 0;
		}

		#endregion
	}
}
