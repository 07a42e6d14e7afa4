/*
 * Mouse phase that triggers a selection: button down or button up.
 */
namespace ZalteVo
{
	public enum GfxSelectionEvent
	{
		MouseDown,
		MouseUp
	}
}
