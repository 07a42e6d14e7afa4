/*
 * Callback that receives both cells, the modifier keys and the mouse phase.
 */
namespace ZalteVo
{
	public delegate bool CellSelectionHandler(GfxCell lastFocusedCell, GfxCell clickedCell, bool bShift, bool bCtrl, GfxSelectionEvent selectionEvent);
}
