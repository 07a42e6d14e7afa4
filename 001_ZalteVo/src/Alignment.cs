/*
 * Lists three horizontal placements: left, center and right.
 */
namespace ZalteVo
{
	public enum Alignment
	{
		Left,
		Center,
		Right
	}
}
