/*
 * Supplies a property model together with its root nodes, its comparer and filter, a provider
 * name, and a ChangedProperties event.
 */
namespace ZalteVo
{
	public interface IPropertyModelProvider
	{
		event PropertyModelEventHandler ChangedProperties;

		IPropertyComparer PropertyComparer { get; }

		IPropertyFilter PropertyFilter { get; }

		IPropertyModel PropertyModel { get; }
		
		IPropertyNode[] PropertyRootNodes { get; }

		string ProviderName { get; }
	}
}
