/*
 * Stores and returns the topmost node's identifier for a persistence GUID.
 */
using System;

namespace ZalteVo
{
	public interface IPropertyModelProvider4 : IPropertyModelProvider3
	{
		string GetTopmostNode(Guid persistenceGuid);

		void SetTopmostNode(Guid persistenceGuid, string stUniqueIdentifier);
	}
}
