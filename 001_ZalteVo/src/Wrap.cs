/*
 * Lists the wrapping modes: None (0), Soft (1) and Hard (2).
 */
namespace ZalteVo
{
	public enum Wrap : int
	{
		None,
		Soft,
		Hard
	}
}
