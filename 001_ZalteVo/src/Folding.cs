/*
 * Folding modes: none, by indentation, or explicit.
 */
namespace ZalteVo
{
	public enum Folding
	{
		None,
		Indent,
		Explicit
	}
}
