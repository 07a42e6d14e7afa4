/*
 * Declares a callback that returns the GfxCell next to a start cell in a direction.
 */
namespace ZalteVo
{
	public delegate GfxCell NeighborCellHandler(GfxCell startCell, GfxDirection direction, bool bAlternative);
}
