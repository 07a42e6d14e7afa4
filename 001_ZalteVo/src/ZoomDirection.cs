/*
 * Zoom direction values: Down (0), Up (1) and None (2), with None last.
 */
namespace ZalteVo
{
	public enum ZoomDirection : int
	{
		Down,
		Up,
		None
	}
}
