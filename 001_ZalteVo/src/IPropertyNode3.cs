/*
 * Adds a settable integer SortFlag to the property node.
 */
namespace ZalteVo
{
	public interface IPropertyNode3 : IPropertyNode2
	{
		int SortFlag { get; set; }
	}
}
