/*
 * Orders text area layers by integer value from Lowest (int.MinValue) up to Highest
 * (int.MaxValue). Most steps are 10 apart, which leaves room for in-between values, because any
 * int can be cast to the enum.
 */
namespace ZalteVo
{
	public enum TextAreaLayer : int
	{
		Lowest = int.MinValue,
		Background = -60,
		LineBackground = -50,
		BelowSelection = -40,
		Selection = -30,
		WrapGuide = -20,
		BelowMostExtensions = -10,
		/// <summary>
		/// Sits between BelowMostExtensions (-10) and Default (0).
		/// </summary>
		Whitespace = -5,
		Default = 0,
		BracketHighlight = 100,
		Highest = int.MaxValue
	}
}
