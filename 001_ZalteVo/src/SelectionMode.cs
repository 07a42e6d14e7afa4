namespace ZalteVo
{
	/// <summary>
	/// Internal two-state selection mode: None (0) or All (1), visible only inside this assembly.
	/// </summary>
	internal enum SelectionMode : int
	{
		None,
		All
	}
}
