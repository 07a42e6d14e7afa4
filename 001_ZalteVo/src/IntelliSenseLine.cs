/*
 * Declares the handler signature for IntelliSense events, taking the sender and
 * IntelliSenseEventArgs.
 */
namespace ZalteVo
{
	public delegate void IntelliSenseEventHandler(object sender, IntelliSenseEventArgs e);
}
