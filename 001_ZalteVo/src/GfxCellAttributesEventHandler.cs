/*
 * Callback that receives a sender and GfxCellAttributesEventArgs.
 */
namespace ZalteVo
{
	public delegate void GfxCellAttributesEventHandler(object sender, GfxCellAttributesEventArgs e);
}
