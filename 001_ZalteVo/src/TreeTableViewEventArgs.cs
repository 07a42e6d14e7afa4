/*
 * Declares the handler signature for cancelable tree-table events, taking
 * TreeTableViewCancelEventArgs.
 */
namespace ZalteVo
{
	public delegate void TreeTableViewCancelEventHandler(object sender, TreeTableViewCancelEventArgs e);
}
