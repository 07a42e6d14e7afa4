/*
 * Assigns a PropertyFilterType to each node and holds a category used for sorting.
 */
namespace ZalteVo
{
	public interface IPropertyFilter
	{
		PropertyFilterType Filter(IPropertyNode node);

		string SortByCategory { get; set; }
	}
}
