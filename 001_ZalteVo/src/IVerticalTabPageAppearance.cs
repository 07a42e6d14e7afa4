/*
 * Declares tab page appearance: settable background and marker colors, plus read-only tooltip
 * text.
 */
namespace ZalteVo
{
	using System.Drawing;

	public interface IVerticalTabPageAppearance
	{
		Color BackgroundColor { get; set; }
		Color MarkerColor { get; set; }
		string ToolTipText { get; }
	}
}
