/*
 * Returns an array of TagListViewItem objects to be listed.
 */
namespace ZalteVo
{
	public interface ITagListViewItemProvider
	{
		TagListViewItem[] GetTagListViewItems();
	}
}
