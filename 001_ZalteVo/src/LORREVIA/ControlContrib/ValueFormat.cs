using System;

namespace LORREVIA.ControlContrib
{
	/// <summary>
	/// Number base for values: decimal or hexadecimal.
	/// </summary>
	public enum ValueFormat
	{
		Decimal,
		Hexadecimal
	}
}
