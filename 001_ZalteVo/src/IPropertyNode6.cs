/*
 * Adds a settable UniqueId string to the property node.
 */
namespace ZalteVo
{
	public interface IPropertyNode6 : IPropertyNode5
	{
		string UniqueId { get; set; }
	}
}
