using System.Drawing;
using System.Windows.Forms;

namespace ZalteVo
{
	/// <summary>
	/// COMBOBOX: can display image
	/// </summary>
	public class IconComboBox : ComboBox
	{
		#region Constructors (2)

		/// <summary>
		/// Initializes a new instance of the <see cref="IconComboBox"/> class.
		/// </summary>
		public IconComboBox()
		{
			// Owner-draw is required for OnDrawItem to be called and to draw icons.
			DrawMode = DrawMode.OwnerDrawFixed;
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// Draws an item with its icon, if it has one.
		/// </summary>
		/// <param name="ea">The draw item event data.</param>
		protected override void OnDrawItem(DrawItemEventArgs ea)
		{
			// Windows clips an item's drawing to its bounds, Mono does not: clipped here, the clip
			// restored before the base call.
			Region clip = ea.Graphics.Clip;
			ea.Graphics.IntersectClip(ea.Bounds);
			if (Enabled)
			{
				ea.DrawBackground();
			}
			ea.DrawFocusRectangle();
			Rectangle boundsRect = ea.Bounds;
			var bBrush = new SolidBrush(ea.ForeColor);
			// Index -1 is the edit portion with no selected item; the control's Text is drawn
			// there.
			if (-1 == ea.Index)
			{
				ea.Graphics.DrawString(Text, ea.Font, bBrush, boundsRect.Left, boundsRect.Top);
			}
			else
			{
				// Plain items that are not IconComboBoxItem are drawn with their ToString text.
				var CCBI = Items[ea.Index] as IconComboBoxItem;
                if (CCBI == null)
                {
                    ea.Graphics.DrawString(Items[ea.Index].ToString(), ea.Font, bBrush, boundsRect.Left, boundsRect.Top);
                }
                else if (CCBI.Icon == null)
                {
                    ea.Graphics.DrawString(CCBI.Text, ea.Font, bBrush, boundsRect.Left, boundsRect.Top);
                }
                else
                {
                    var size = CCBI.Icon.Size;
                    ea.Graphics.DrawIcon(CCBI.Icon, boundsRect.Left, boundsRect.Top);
                    // The text starts just right of the icon, using the icon's native width.
                    ea.Graphics.DrawString(CCBI.Text, ea.Font, bBrush, boundsRect.Left + CCBI.Icon.Size.Width,
                                           boundsRect.Top);
                }
			}
			ea.Graphics.Clip = clip;
			base.OnDrawItem(ea);
		}

		#endregion Methods
	}
}
