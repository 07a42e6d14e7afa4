namespace ZalteVo
{

	#region delegates
	/// <summary>
	/// Represents the method that handles a PropertyModel event.
	/// </summary>
	public delegate void PropertyModelEventHandler(object sender, PropertyModelEventArgs e);
	#endregion
}
