/*
 * Callback that delivers a sender and ErrorEventArgs to its handlers.
 */
namespace ZalteVo
{
	public delegate void ErrorEventHandler(object sender, ErrorEventArgs e);
}
