/*
 * Tree node that holds a property item, knows its parent, index and child count, and can append
 * children, find a child by name or remove all children.
 */
using System;

namespace ZalteVo
{
	public interface IPropertyNode
	{
		#region Properties
		
		int ChildCount { get; }

		int Index { get; }

		IPropertyNode ParentNode { get; set; }
		
		IPropertyItem PropertyItem { get; set; }
		
		#endregion

		#region Methods
		
		void AppendChild(IPropertyNode node);

		IPropertyNode GetChild(string stName);

		void RemoveAllChilds();

		#endregion
	}
}
