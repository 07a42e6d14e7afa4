/*
 * Declares the handler signature for tree-table edit events, taking TreeTableViewEditEventArgs.
 */
namespace ZalteVo
{
	public delegate void TreeTableViewEditEventHandler(object sender, TreeTableViewEditEventArgs e);
}
