/*
 * Chooses whether a tag list allows a single tag or multiple tags to be selected.
 */
namespace ZalteVo
{
	public enum TagListViewSelectionMode
	{
		SingleTagSelection,
		MultipleTagSelection,
	}
}
