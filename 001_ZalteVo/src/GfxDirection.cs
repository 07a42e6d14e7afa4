/*
 * The four screen directions: left, up, right and down.
 */
namespace ZalteVo
{
	public enum GfxDirection
	{
		Left,
		Up,
		Right,
		Down
	}
}
