using System;
using System.Windows.Forms;
using System.Drawing;
using System.Linq;

namespace ZalteVo.Common
{
    /// <summary>
    /// This class is to set auto dropdown width to the combobox.
    /// </summary>
    /// <usage>
    /// By default combobox auto adjustment is off, to turn on, use below code need to included.
    /// eg: box.DropDown += new EventHandler(AdjustComboBoxDropDownWidth);
    /// </usage>
    public static class ComboBoxHelper
    {
        /// <summary>
        /// Event handling for all control on DropDown event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void AdjustComboBoxDropDownWidth(object sender, EventArgs e)
        {
            // The sender must be a ComboBox, otherwise the cast throws.
            ComboBox comboBox = (ComboBox)sender;
            if (comboBox.Items.Count == 0)
            {
                comboBox.DropDownWidth = comboBox.Width;
                return;
            }
            using (Graphics g = comboBox.CreateGraphics())
            {
                Font font = comboBox.Font;
                // The widest item text is rounded up; for example, 120.3 becomes 121.
                int maxWidth = (int)Math.Ceiling(comboBox.Items.Cast<object>().Select(item => g.MeasureString(comboBox.GetItemText(item), font).Width).Max());
                // A scroll bar appears when there are more items than MaxDropDownItems, so its
                // width is added.
                if (comboBox.Items.Count > comboBox.MaxDropDownItems)
                {
                    maxWidth += SystemInformation.VerticalScrollBarWidth;
                }
                // The drop-down is never made narrower than the combo box itself.
                comboBox.DropDownWidth = Math.Max(maxWidth, comboBox.Width);
            }
        }


        /// <summary>
        ///  Set the auto adjust to controls of combobox.
        /// </summary>
        /// <param name="box">Combobox, to be dealt.</param>
        /// <param name="autoAdjust"> flag to indicate set or remove</param>
        public static void SetDropdownWithAutoAdjustment(this ComboBox box, bool autoAdjust = true)
        {
            // Removing with a new delegate works because delegates compare equal by method and
            // target. Adding twice attaches the handler twice.
            if (autoAdjust)
                box.DropDown += new EventHandler(AdjustComboBoxDropDownWidth);
            else
                box.DropDown -= new EventHandler(AdjustComboBoxDropDownWidth);
        }
    }
}
