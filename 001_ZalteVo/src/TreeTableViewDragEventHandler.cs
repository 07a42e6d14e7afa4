/*
 * Declares the handler signature for tree-table drag events, taking TreeTableViewDragEventArgs.
 */
namespace ZalteVo
{
	public delegate void TreeTableViewDragEventHandler(object sender, TreeTableViewDragEventArgs e);
}
