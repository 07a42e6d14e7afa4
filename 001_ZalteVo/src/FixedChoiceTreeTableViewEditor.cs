/*
 * Edits a tree table cell whose value is an int index into a fixed list of items, using a
 * drop-down ComboBox over the cell's editable bounds. Items are shown through their TypeConverter
 * text, and AcceptEdit returns the selected index, so the cell value stays an index into the same
 * list.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using _3S.CoDeSys.Utilities;

namespace ZalteVo
{
    public class FixedChoiceTreeTableViewEditor : ITreeTableViewEditor
    {
        public FixedChoiceTreeTableViewEditor(ICollection items)
        {
            // items must not be null; its elements are copied into the editor's own list.
            _items.Capacity = items.Count;

            foreach (object o in items)
            {
                _items.Add(o);
            }
        }

        public object AcceptEdit(TreeTableViewNode node, Control control)
        {
            return (control as ComboBox).SelectedIndex;
        }

        public Control BeginEdit(TreeTableViewNode node, int nModelColumnIndex, char cImmediate, ref bool bEditComplete)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            TreeTableView tableView = node.View;

            if (tableView == null)
            {
                throw new ArgumentException("The node is not associated with a view.");
            }

            object oValue = node.CellValues[nModelColumnIndex];
            ComboBox cbo = new ComboBox()
            {
                BackColor = tableView.BackColor,
                Bounds = node.GetBounds(nModelColumnIndex, CellBoundsPortion.Editable),
                DropDownStyle = ComboBoxStyle.DropDownList,
                Font = tableView.Font,
                ForeColor = tableView.ForeColor,
                IntegralHeight = true,
                Sorted = false
            };

            foreach (object o in _items)
            {
                string stValue = ConvertToString(o);
                cbo.Items.Add(stValue);
            }

            // The cell value must be a boxed int; -1 clears the selection and other out-of-range
            // values make ComboBox throw.
            cbo.SelectedIndex = (int)oValue;

            return cbo;
        }

        /// <summary>
        /// Returns null for a null value or one whose converter cannot produce a string; subclasses
        /// may override this to change item text.
        /// </summary>
        protected virtual string ConvertToString(object value)
        {
            if (value != null)
            {
                TypeConverter conv = TypeDescriptor.GetConverter(value);

                if (conv != null && conv.CanConvertTo(typeof(string)))
                {
                    return conv.ConvertToString(value);
                }
            }

            return null;
        }

        public bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
        {
            return false;
        }

        LList<object> _items = new LList<object>();
    }
}
