/*
 * Routes tree-table cell editing for property nodes to an editor chosen per node. Each call maps
 * the view node to its model PropertyNode's IPropertyItem. It then uses that item's editor factory
 * if one is set, or else maps the property type to a fixed editor. The text box editor is used
 * when neither yields one. BeginEdit and AcceptEdit each pick the editor again and store it in a
 * static field that all instances share. A single instance is exposed through Control.
 */
using System;
using System.Windows.Forms;

namespace ZalteVo
{
	public class GenericTreeTableViewEditor : ITreeTableViewEditor
	{
		private static GenericTreeTableViewEditor _control = new GenericTreeTableViewEditor();
		private static ITreeTableViewEditor _editor = TextBoxTreeTableViewEditor.TextBox;

		public object AcceptEdit(TreeTableViewNode node, Control control)
		{
			// The editor is chosen again here rather than reused from BeginEdit, so both calls
			// must resolve to the same kind of editor for the same node.
			IPropertyItem propertyItem = GetPropertyItemFromNode(node);
			_editor = GetEditorFromPropertyItem(propertyItem);

			if (_editor == null)
			{	// default editor
				_editor = TextBoxTreeTableViewEditor.TextBox;
			}

			return _editor.AcceptEdit(node, control);
		}

		public Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete)
		{
			IPropertyItem propertyItem = GetPropertyItemFromNode(node);
			_editor = GetEditorFromPropertyItem(propertyItem);

			if (_editor == null)
			{	// default editor
				_editor = TextBoxTreeTableViewEditor.TextBox;
			}

			return _editor.BeginEdit(node, nColumnIndex, cImmediate, ref bEditComplete);
		}

		/// <summary>
		/// A factory result may be null, and callers replace null with the text box editor. ENUM
		/// builds a new editor on each call from the item's wrapped list, while the other types
		/// return shared static editors. Types with no case, and EXPRESSION's neighbours, fall to
		/// the text box editor.
		/// </summary>
		private ITreeTableViewEditor GetEditorFromPropertyItem(IPropertyItem propertyItem)
		{
			if (propertyItem.EditorFactory != null)
			{	// if there is an alternative editor render, use it to create editor instead
				return propertyItem.EditorFactory.CreateTreeTableViewEditor(propertyItem.EditorGuid);
			}
			else
			{	// otherwise judge according to the type
				switch (propertyItem.Type)
				{
					case PropertyType.ENUM:
						return new FixedChoiceTreeTableViewEditor(propertyItem.ObjectWrapper.ArrayListObject);
					case PropertyType.COLOR:
						return ColorTreeTableViewEditor.ColorEditor;
					case PropertyType.FONT:
						return ColorFontTreeTableViewEditor.ColorFontEditor;
					case PropertyType.EXPRESSION:
						return ExpressionTextBoxTreeTableViewEditor.TextBox;
					case PropertyType.BOOL:
						return CheckBoxTreeTableViewEditor.CheckBox;
					default:
						return TextBoxTreeTableViewEditor.TextBox;
				}
			}
		}

		/// <summary>
		/// Throws ArgumentNullException for a null node, and ArgumentException when the node has no
		/// view, no model node, or a model node that is not a PropertyNode. The three editing
		/// methods therefore fail the same way on such input.
		/// </summary>
		private IPropertyItem GetPropertyItemFromNode(TreeTableViewNode node)
		{
			if (node == null)
			{ throw new ArgumentNullException("node"); }

			TreeTableView view = node.View;

			if (view == null)
			{ throw new ArgumentException("The node is not associated with a view."); }

			ITreeTableNode modelNode = view.GetModelNode(node);
			
			if (modelNode == null)
			{ throw new ArgumentException("The node is not associated with a model node."); }
			
			PropertyNode propertyGridNode = modelNode as PropertyNode;
			
			if (propertyGridNode == null)
			{ throw new ArgumentException("The model node is no property node."); }

			return propertyGridNode.PropertyItem;
		}

		/// <summary>
		/// Without a factory, only BOOL items start editing on a single click. With a factory, its
		/// editor decides, or the text box editor does if the factory returns null.
		/// </summary>
		public virtual bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
		{
			IPropertyItem propertyItem = GetPropertyItemFromNode(node);

			if (propertyItem.EditorFactory != null)
			{	// if there is a alternative editor, use it
				ITreeTableViewEditor editor = propertyItem.EditorFactory.CreateTreeTableViewEditor(propertyItem.EditorGuid);
				if (editor == null)
				{	// default editor
					editor = TextBoxTreeTableViewEditor.TextBox;
				}
				return editor.OneClickEdit(node, nColumnIndex);
			}
			else
			{	// otherwise, use default setting
				return propertyItem.Type == PropertyType.BOOL;
			}
		}

		public static GenericTreeTableViewEditor Control
		{
			get { return _control; }
		}
	}
}
