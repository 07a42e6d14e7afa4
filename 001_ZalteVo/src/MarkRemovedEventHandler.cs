/*
 * Declares the handler signature for mark removal, taking the sender and MarkChangedEventArgs.
 */
namespace ZalteVo
{
	public delegate void MarkRemovedEventHandler(object sender, MarkChangedEventArgs e);
}
