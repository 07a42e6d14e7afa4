/*
 * Lists the mouse tools: Pointer (0), Panning (1) and Magnifier (2).
 */
namespace ZalteVo
{
	public enum MouseTool : int
	{
		Pointer,
		Panning,
		Magnifier
	}
}
