/*
 * Adds a default category string to the provider.
 */
namespace ZalteVo
{
	public interface IPropertyModelProvider3 : IPropertyModelProvider2
	{
		string DefaultCategory { get; }
	}
}
