/*
 * Adds a settable string Id to the property node.
 */
namespace ZalteVo
{
	public interface IPropertyNode2 : IPropertyNode
	{
		string Id { get; set; }
	}
}
