using System.Drawing;

namespace ZalteVo
{
	/// <summary>
	/// Colours of a theme for the IntelliSense list. Until every colour is set, the list keeps its
	/// system colours.
	/// </summary>
	public class ThemeProperties
	{
		public Color SelectionColor { get; set; }

		public Color TextForeColor { get; set; }

		public Color TextDecorationForeColor { get; set; }

		public Color TextBackColor { get; set; }

		public Color HighlightColor { get; set; }

		public bool IsInitialized()
		{
			return !SelectionColor.IsEmpty && !TextForeColor.IsEmpty && !TextDecorationForeColor.IsEmpty
				&& !TextBackColor.IsEmpty && !HighlightColor.IsEmpty;
		}
	}
}
