/*
 * Describes one property: its name, category, description, access, type, its bounds as strings, a
 * data object, an object wrapper, editor and renderer factories or their GUIDs, and a tag. The
 * interface extends ICloneable, so each item must support Clone.
 */
using System;

namespace ZalteVo
{
	public interface IPropertyItem : ICloneable
	{
		#region Properties

		PropertyAccess Access { get; set; }

		string Category { get; set; }

		object DataObject { get; set; }

		string Description { get; set; }

		ITreeTableViewEditorFactory EditorFactory { get; set; }

		Guid EditorGuid { get; set; }

		string LowerBound { get; set; }

		string Name { get; set; }

		IPropertyObjectWrapper ObjectWrapper { get; set; }

		ITreeTableViewRendererFactory RendererFactory { get; set; }

		Guid RendererGuid { get; set; }

		object Tag { get; set; }

		PropertyType Type { get; set; }

		string UpperBound { get; set; }

		#endregion
	}
}
