/*
 * Declares the handler signature for cancelable tree view events, taking
 * TreeViewExCancelEventArgs.
 */
namespace ZalteVo
{
	public delegate void TreeViewExCancelEventHandler(object sender, TreeViewExCancelEventArgs e);
}
