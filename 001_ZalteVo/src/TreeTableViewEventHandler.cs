/*
 * Declares the handler signature for tree-table view events, taking TreeTableViewEventArgs.
 */
namespace ZalteVo
{
	public delegate void TreeTableViewEventHandler(object sender, TreeTableViewEventArgs e);
}
