/*
 * Adds an expansion type and lets the provider store and return the names of expanded nodes, keyed
 * by a persistence GUID.
 */
using System;

namespace ZalteVo
{
	public interface IPropertyModelProvider2 : IPropertyModelProvider	
	{
		#region Methods
		
		string[] GetExpandedNodes(Guid persistenceGuid);
		
		void SetExpandedNodes(Guid persistenceGuid, string[] expandedNodes);

		#endregion
		
		#region Properties
		
		PropertyNodeExpansionType ExpansionType { get; }
		
		Guid PersistenceGuid { get; }

		#endregion
	}
}
