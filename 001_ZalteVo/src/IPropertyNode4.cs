/*
 * Adds a settable integer AdditionalFlag to the property node.
 */
namespace ZalteVo
{
	public interface IPropertyNode4 : IPropertyNode3
	{
		int AdditionalFlag { get; set; }
	}
}
