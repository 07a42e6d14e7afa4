/*
 * Orders two property nodes, with switches for ascending order and sorting by type.
 */
namespace ZalteVo
{
	public interface IPropertyComparer
	{
		int Compare(IPropertyNode node1, IPropertyNode node2);

		bool SortAscending { get; set; }

		bool SortByType { get; set; }
	}
}
