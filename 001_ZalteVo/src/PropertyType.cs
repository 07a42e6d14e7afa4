namespace ZalteVo
{
	/// <summary>
	/// The property types that the PropertyGrid supports.
	/// </summary>
	public enum PropertyType : int
	{
		/// <summary>
		/// Order decides the numeric values. Members from BOOL to DECIMAL follow the built-in .NET
		/// value types.
		/// </summary>
		OBJECT,
		BOOL,
		SBYTE,
		BYTE,
		SHORT,
		USHORT,
		INT,
		UINT,
		LONG,
		ULONG,
		FLOAT,
		DOUBLE,
		DECIMAL,
		STRING,
		ENUM,
		COLOR,
		FONT,
		FILE,
		CATEGORY,
		EXPRESSION,
		TEXTLIST,
		MULTILINESTRING,
	}
}
