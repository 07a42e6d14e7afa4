/*
 * Declares the handler signature for tree-table model events, taking TreeTableModelEventArgs.
 */
namespace ZalteVo
{
	public delegate void TreeTableModelEventHandler(object sender, TreeTableModelEventArgs e);
}
