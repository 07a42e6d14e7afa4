namespace ZalteVo
{
	/// <summary>
	/// Describes the appearance of the nodes appon a change in the property model.
	/// </summary>
	public enum PropertyNodeExpansionType : int
	{
		/// <summary>
		/// Expansion state applied to the nodes after the model changes.
		/// </summary>
		EXPAND_ALL,
		COLLAPSE_ALL,
		EXPAND_AS_BEFORE,
	}
}
