/*
 * Declares the handler signature for mark insertion, taking the sender and MarkChangedEventArgs.
 */
namespace ZalteVo
{
	public delegate void MarkInsertedEventHandler(object sender, MarkChangedEventArgs e);
}
