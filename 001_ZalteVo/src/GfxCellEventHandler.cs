/*
 * Callback that receives a sender and GfxCellEventArgs.
 */
namespace ZalteVo
{
	public delegate void GfxCellEventHandler(object sender, GfxCellEventArgs e);
}
