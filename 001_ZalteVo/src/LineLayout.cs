/*
 * Declares the handler signature for committed line changes, taking the sender and
 * LineChangeCommittedEventArgs.
 */
namespace ZalteVo
{
	public delegate void LineChangeCommittedEventHandler(object sender, LineChangeCommittedEventArgs e);
}
