/*
 * Draws property-grid cells by passing each one to a renderer chosen per node and column. DrawCell
 * maps the node to its PropertyNode's item and picks a renderer. It stores that renderer in a
 * static field and falls back to the plain label renderer on null before forwarding the draw.
 * Column 0 shows the property name, and other columns show the value. Preferred width is fixed and
 * the string representation is always empty.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace ZalteVo
{
	public class GenericTreeTableViewRenderer : ITreeTableViewRenderer
	{
		private static GenericTreeTableViewRenderer _control = new GenericTreeTableViewRenderer();
		private static ITreeTableViewRenderer _renderer = LabelTreeTableViewRenderer.NormalString;

		public void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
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
			{ throw new ArgumentException("The model node is no property grid node."); }

			IPropertyItem propertyItem = propertyGridNode.PropertyItem;

			_renderer = GetRendererFromPropertyItem(propertyItem, nColumnIndex);

			if (_renderer == null)
			{	// default: normal string
				_renderer = LabelTreeTableViewRenderer.NormalString;
			}

			_renderer.DrawCell(node, nColumnIndex, g);
		}

		public Rectangle GetEditableArea(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			if (node == null)
			{ throw new ArgumentNullException("node"); }

			// The editable area is the cell's label portion for every property type.
			return node.GetBounds(nColumnIndex, CellBoundsPortion.CellLabel);
		}

		public int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			// Returns 100 for every node and column without measuring anything.
			return 100;
		}

		private ITreeTableViewRenderer GetRendererFromPropertyItem(IPropertyItem propertyItem, int nColumnIndex)
		{
			// Column 0 is the attribute-name column: CATEGORY items get the category renderer, and
			// every other item gets the plain label.
			if (nColumnIndex == 0)
			{	// attributes
				if (propertyItem.Type == PropertyType.CATEGORY)
				{	// category title?
					return CategoryLabelTreeTableViewRenderer.CategoryString;
				}
				else
				{
					return LabelTreeTableViewRenderer.NormalString;
				}
			}
			else
			{	// values
				
				// The factory's output may be null, in which case DrawCell substitutes the plain
				// label.
				if (propertyItem.RendererFactory != null)
				{	// if there is an alternative cell renderer, create it and use it
					return propertyItem.RendererFactory.CreateTreeTableViewRenderer(propertyItem.RendererGuid);
				}
				else
				{	// otherwise judge according to the type
					switch (propertyItem.Type)
					{
						case PropertyType.ENUM:
							// ENUM builds a new renderer on every draw from the item's wrapped
							// list.
							return new FixedChoiceTreeTableViewRenderer(propertyItem.ObjectWrapper.ArrayListObject);
						case PropertyType.COLOR:
							return ColorLabelTreeTableViewRenderer.ColorLabel;
						case PropertyType.FONT:
							return ColorFontTreeTableViewRenderer.ColorLabel;
						case PropertyType.CATEGORY:
							return CategoryLabelTreeTableViewRenderer.CategoryString;
						case PropertyType.BOOL:
							return CheckBoxTreeTableViewRenderer.CheckBox;
						default:
							return LabelTreeTableViewRenderer.NormalString;
					}
				}
			}
		}

		public string GetStringRepresentation(TreeTableViewNode node, int nColumnIndex)
		{
			return "";
		}

		public static GenericTreeTableViewRenderer Control
		{
			get { return _control; }
		}
	}
}
