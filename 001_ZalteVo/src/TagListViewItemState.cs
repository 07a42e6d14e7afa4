namespace ZalteVo
{
	/// <summary>
	/// Gives a tag item's state explicit values: Disabled is 0 and Enabled is 1.
	/// </summary>
	public enum TagListViewItemState
	{
		Disabled = 0,
		Enabled = 1,
	}
}
