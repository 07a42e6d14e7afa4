/*
 * Internal button visual state: None, Hover or Pressed, numbered 0 to 2.
 */
namespace ZalteVo
{
	internal enum ToolBarButtonState : int
	{
		None,
		Hover,
		Pressed
	}
}
