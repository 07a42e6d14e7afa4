/*
 * Byte-valued layers, ordered from Lowest through BelowBox, Box, AboveBox to Highest.
 */
namespace ZalteVo
{
	public enum DefaultLayer : byte
	{
		AboveBox	= 0xC0, // 192
		BelowBox	= 0x40, // 64
		Box			= 0x80, // 128
		Highest		= 0xFF, // 255
		Lowest		= 0x00  // 0
	}
}
