/*
 * Contract that returns a fold level for a given line of a buffer.
 */
using System;

namespace ZalteVo
{
	public interface IFoldHandler
	{
		int GetFoldLevel(Buffer buffer, int nLine);
	}
}
