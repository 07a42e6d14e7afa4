/*
 * Declares the handler signature for node collection events, taking
 * TreeTableViewNodeCollectionEventArgs.
 */
namespace ZalteVo
{
	public delegate void TreeTableViewNodeCollectionEventHandler(object sender, TreeTableViewNodeCollectionEventArgs e);
}
