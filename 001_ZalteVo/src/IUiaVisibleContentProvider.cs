/*
 * Declares a provider of visible content as a string-to-string dictionary.
 */
namespace ZalteVo 
{
	using System.Collections.Generic;

	public interface IUiaVisibleContentProvider
	{
		Dictionary<string, string> GetSerializedRepresentation();
	}
}
