/*
 * Click responses: none, select a fold, toggle it, or toggle it fully.
 */
namespace ZalteVo
{
	public enum ClickAction
	{
		None,
		SelectFold,
		ToggleFold,
		ToggleFoldFully
	}
}
