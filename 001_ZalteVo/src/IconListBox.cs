/*
 * provides an control that displays a list of text and icons in an fixed height
 * representation
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace ZalteVo
{
    /// <summary>
    /// Pairs any object with an optional icon for display in an IconListBox.
    /// </summary>
    public class IconListboxItem
    {
        private Icon _icon;
        private object _tag;

        public IconListboxItem(object tag, Icon icon)
        {
            _tag = tag;
            _icon = icon;
        }

        public Icon Icon
        {
            get
            {
                return _icon;
            }
        }

        public object Tag
        {
            get
            {
                return _tag;
            }
        }

        /// <summary>
        /// Virtual, so subclasses can change the shown text; a null tag shows "(null)", otherwise
        /// the tag's ToString.
        /// </summary>
        public virtual string TextToDisplay
        {
            get
            {
                if (_tag == null)
                {
                    return "(null)";
                }
                return _tag.ToString();
            }
        }
    }

    /// <summary>
    /// An owner-drawn list box in which every item gets the same height (FixedItemHeight, 16 by
    /// default) and is drawn as an optional icon followed by text.
    /// </summary>
    public class IconListBox : ListBox
    {
        private int _iItemHeight = 16;

        #region Construction
        /// <summary>
        /// The control handles its own DrawItem and MeasureItem events; OwnerDrawVariable is what
        /// makes MeasureItem fire per item.
        /// </summary>
        public IconListBox()
        {
            // set draw mode related attributes
            DrawMode = DrawMode.OwnerDrawVariable;

            DrawItem += new DrawItemEventHandler(this.OnDrawItem);
            MeasureItem += new MeasureItemEventHandler(this.OnMeasureItem);
        }
        #endregion

        #region user action event implementations
        private void OnDrawItem(object sender, DrawItemEventArgs e)
        {
            // The index can be -1, for example with no item to draw; nothing is painted then.
            if (0 < Items.Count && 0 <= e.Index)
            {
                // Mono hands a selected item the normal background colour, Windows the highlight.
                e.Graphics.FillRectangle(new SolidBrush((e.State & DrawItemState.Selected) != 0 ? SystemColors.Highlight : e.BackColor), e.Bounds);
                // Windows clips an item's drawing to its bounds, Mono does not: clipped here, the
                // clip restored after the text.
                Region clip = e.Graphics.Clip;
                // The clip saved just above is restored after the text, so clipping to this item
                // does not affect later drawing.
                e.Graphics.IntersectClip(e.Bounds);
                
                // draw the item focus rect
                e.DrawFocusRectangle();

                // Items that are not IconListboxItem are shown by their ToString, without an icon.
                object o = Items[e.Index];
                string sDisplay = null;
                IconListboxItem iconItem = o as IconListboxItem;
                Icon icon = null;
                if (iconItem == null)
                {
                    sDisplay = o.ToString();
                }
                else 
                {
                    sDisplay = iconItem.TextToDisplay;
                    icon = iconItem.Icon;
                }

                // get area for text
                Rectangle rectText = e.Bounds;
                if (icon != null)
                {
                    Rectangle rectIcon = e.Bounds;
                    // The icon is drawn at its own size at the item's top-left; it is not scaled
                    // to the item height.
                    rectIcon.Width = icon.Width;
                    rectIcon.Height = icon.Height;
                    if (Enabled)
                    {
                        e.Graphics.DrawIcon(icon, rectIcon);
                    }
                    else
                    {
                        // When disabled, the icon is converted to a bitmap, drawn greyed out, and
                        // the bitmap is disposed at once.
                        Bitmap bitmap = icon.ToBitmap();
                        ControlPaint.DrawImageDisabled(
                            e.Graphics, bitmap, rectIcon.X, rectIcon.Y,
                            e.BackColor);
                        bitmap.Dispose();
                    }
                    // The text starts 2 pixels after the icon. Example: a 16-wide icon at X 0 puts
                    // the text at X 18 and makes it 18 narrower.
                    rectText.X += (icon.Width + 2);
                    rectText.Width -= (icon.Width + 2);
                }

                Brush brush = null;
                if (this.Enabled)
                {
                    brush = new SolidBrush(e.ForeColor);
                }
                else
                {
                    // Disabled text uses the system grey-text brush instead of the item's fore
                    // colour.
                    brush = SystemBrushes.GrayText;
                }

                e.Graphics.DrawString(
                    sDisplay, Font, brush, rectText);
                e.Graphics.Clip = clip;
            }

        }

        private void OnMeasureItem(object sender, MeasureItemEventArgs e)
        {
            // Every item is measured with the current FixedItemHeight.
            e.ItemHeight = _iItemHeight;
        }
        #endregion

        #region public properties

        /// <summary>
        /// Gets or sets the height of an item in the list box.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int FixedItemHeight
        {
            get
            {
                return _iItemHeight;
            }
            // Only stores the value; it takes effect when items are next measured.
            set
            {
                _iItemHeight = value;
            }
        }
        #endregion

    }
}
