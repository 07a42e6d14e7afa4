/*
 * Returns the next tab stop for x, given a tab offset.
 */
namespace ZalteVo
{
	public interface ITabExpander
	{
		int GetNextTabStop(int x, int nTabOffset);
	}
}
