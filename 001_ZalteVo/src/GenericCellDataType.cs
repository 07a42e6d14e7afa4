/*
 * Cell data kinds: undefined, a 32-bit range, or a fixed choice.
 */
namespace ZalteVo
{
	public enum GenericCellDataType
	{
		Undefined,
		Range32,
		FixedChoice
	}
}
