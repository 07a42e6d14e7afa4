/*
 * Declares the handler signature for tree view events, taking TreeViewExEventArgs.
 */
namespace ZalteVo
{
	public delegate void TreeViewExEventHandler(object sender, TreeViewExEventArgs e);
}
