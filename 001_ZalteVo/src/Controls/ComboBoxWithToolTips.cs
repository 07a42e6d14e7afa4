/*
 * Owner-drawn combo box that shows a tooltip with the full text of the highlighted drop-down item
 * when that text is wider than the item, and hides it when the list closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZalteVo.Controls
{
	public class ComboBoxWithToolTips : ComboBox
	{
		private ToolTip _toolTip = new ToolTip();

		public ComboBoxWithToolTips()
		{
			DrawMode = DrawMode.OwnerDrawFixed;
		}

		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			// Nothing to draw for index -1, such as an empty edit area; the base handler is
			// skipped too.
			if(e.Index < 0) return;

			if (this.Enabled) e.DrawBackground();
			e.DrawFocusRectangle();

			string stText = GetItemText(Items[e.Index]);
			Rectangle bounds = e.Bounds;
			using(SolidBrush brush = new SolidBrush(e.ForeColor))
				e.Graphics.DrawString(stText, e.Font, brush, bounds);

			if ((e.State & DrawItemState.Selected) == DrawItemState.Selected
				&& DroppedDown)
			{
				SizeF textSize = e.Graphics.MeasureString(stText, e.Font);
				// Compares the measured text width with the item rectangle; the tooltip appears at
				// the item's bottom-right corner.
				if(textSize.Width > bounds.Width)
					_toolTip.Show(stText, this, bounds.Right, bounds.Bottom);
				else
					_toolTip.Hide(this);
			}

			base.OnDrawItem (e);
		}

		protected override void OnDropDownClosed(EventArgs e)
		{
			_toolTip.Hide(this);
			base.OnDropDownClosed (e);
		}
	}
}
