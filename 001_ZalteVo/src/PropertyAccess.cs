namespace ZalteVo
{
	/// <summary>
	/// Describes access capabilities.
	/// </summary>
	public enum PropertyAccess : int
	{
		/// <summary>
		/// The values follow a bit pattern, so read and write together would be 3, a value that has
		/// no named member.
		/// </summary>
		NO_ACCESS = 0,
		READ_ACCESS = 1,
		WRITE_ACCESS = 2,
	}
}
