/*
 * Callback raised before a change, whose CancelEventArgs lets handlers cancel it.
 */
namespace ZalteVo
{
	public delegate void ContentModifyingEventHandler(object sender, System.ComponentModel.CancelEventArgs e);
}
