/*
 * Base for renderers that show a cell value as one small image. DrawCell reads the value from the
 * node's cell values and asks the subclass IsValidValue; if it passes, DrawCell draws
 * GetImageByValue unscaled and centered in the label bounds, and otherwise it draws nothing.
 */
using System;
using System.Drawing;

namespace ZalteVo
{
	/// <summary>
	/// Base renderer that draws a small image, chosen by the cell value, centered in the cell.
	/// </summary>
	public abstract class SmallImageBasedTreeTableViewRenderer : ITreeTableViewRenderer
	{
		protected SmallImageBasedTreeTableViewRenderer()
		{
		}

		public virtual void DrawCell(TreeTableViewNode node, int nModelColumnIndex, Graphics g)
		{
			if (node == null)
				throw new ArgumentNullException("node");

			object value = node.CellValues[nModelColumnIndex];

			Rectangle r = node.GetBounds(nModelColumnIndex, CellBoundsPortion.CellLabel);

			if (IsValidValue(value)) {
				Image img = GetImageByValue(value);
				// Centering example: with a 40-pixel-wide label and a 16-pixel image, the image
				// starts at Left + 12; when the image is wider than the cell, the offset is
				// negative and the image spills over both sides.
				g.DrawImageUnscaled(img,
				  r.Left + (r.Width - img.Width) / 2,
				  r.Top + (r.Height - img.Height) / 2,
				  img.Width, img.Height);
			}
		}

		protected abstract Image GetImageByValue(object value);

		public virtual Rectangle GetEditableArea(TreeTableViewNode node, int nModelColumnIndex, Graphics g)
		{
			if (node == null)
				throw new ArgumentNullException("node");

			return node.GetBounds(nModelColumnIndex, CellBoundsPortion.CellLabel);
		}

		public abstract int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g);

		public virtual string GetStringRepresentation(TreeTableViewNode node, int nColumnIndex)
		{
			return string.Empty;
		}

		protected abstract bool IsValidValue(object value);

	}
}
