/*
 * Declares the handler signature for tree view context menus, taking
 * TreeViewExContextMenuEventArgs.
 */
namespace ZalteVo
{
	public delegate void TreeViewExContextMenuEventHandler(object sender, TreeViewExContextMenuEventArgs e);
}
