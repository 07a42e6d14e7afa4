/*
 * Internal selection state: everything or nothing.
 */
namespace LORREVIA.ControlContrib
{
	internal enum Selection
	{
		All,
		None
	}
}
