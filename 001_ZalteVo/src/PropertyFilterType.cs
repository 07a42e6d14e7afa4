namespace ZalteVo
{
	/// <summary>
	/// Describes the filter mode of the specific property node filter.
	/// </summary>
	public enum PropertyFilterType : int
	{
		/// <summary>
		/// SHOW and HIDE apply to the node itself, while HIDE_ALSO_CHILDS also hides its child
		/// nodes.
		/// </summary>
		SHOW,
		HIDE,
		HIDE_ALSO_CHILDS,
	}
}
