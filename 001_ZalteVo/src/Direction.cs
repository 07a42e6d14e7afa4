/*
 * Internal two-way direction: forward or reverse.
 */
namespace ZalteVo
{
	internal enum Direction
	{
		Forward,
		Reverse
	}
}
