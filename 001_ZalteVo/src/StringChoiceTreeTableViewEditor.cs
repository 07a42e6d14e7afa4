/*
 * Edits a tree-table cell with a drop-down combo box listing a fixed set of items as strings.
 * BeginEdit fills the box from the items, pre-selects the one matching the cell's current text and
 * maps each string back to its item. AcceptEdit returns either free-typed text, the chosen string
 * wrapped in apostrophes, or the original item object. Because the map is rebuilt on each
 * BeginEdit, AcceptEdit works against the most recent edit.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace ZalteVo
{
    public class StringChoiceTreeTableViewEditor : ITreeTableViewEditor
    {
        #region Constructors

        /// <summary>
        /// Results are wrapped in apostrophes and the list keeps the items' order.
        /// </summary>
        public StringChoiceTreeTableViewEditor(ICollection items)
        {
            _items = new ArrayList();
            _htStringToItem = new Hashtable();
            _bResultWithApostrophe = true;

            _items.AddRange(items);
        }

        public StringChoiceTreeTableViewEditor(
            ICollection items, bool bResultWithApostrophe, bool bSorted)
        {
            _items = new ArrayList();
            _htStringToItem = new Hashtable();
            _bResultWithApostrophe = true;

            _items.AddRange(items);
            _bResultWithApostrophe = bResultWithApostrophe;
            _bSorted = bSorted;
        }

        #endregion
        
        #region ITreeTableViewEditor Members

        public object AcceptEdit(TreeTableViewNode node, Control control)
        {
            if (((ComboBox)control).SelectedIndex < 0)
            {
                // string not within list: return string as it is
                return ((ComboBox)control).Text;
            }
            else
            {
                object item = ((ComboBox)control).SelectedItem;
                object itemObj = _htStringToItem[item];
                // With apostrophes the chosen string is returned, not the mapped item.
                if (_bResultWithApostrophe)
                {
                    return "'" + item + "'";
                }
                else
                {
                    return itemObj;
                }
            }
        }

        public Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            TreeTableView view = node.View;
            if (view == null)
            {
                throw new ArgumentException("The node is not associated with a view.");
            }

            string stValue = (string) node.CellValues[nColumnIndex];
            // In apostrophe mode the first and last characters are dropped before matching against
            // the list; values of two characters or fewer are compared as they are.
            if (stValue.Length > 2 && _bResultWithApostrophe)  
            {                                           
                stValue = stValue.Substring(1, stValue.Length - 2);    // removing apostrophes like 'TON'
            }

            ComboBox comboBox = new ComboBox();
            comboBox.BackColor = view.BackColor;
            comboBox.Bounds = node.GetBounds(nColumnIndex, CellBoundsPortion.Editable);
            comboBox.DropDownStyle = ComboBoxStyle.DropDown;
            comboBox.Font = view.Font;
            comboBox.ForeColor = view.ForeColor;
            comboBox.IntegralHeight = true;
            comboBox.Sorted = _bSorted;
            // Cleared so the map only holds the items of this edit; two items converting to the
            // same string make Add throw.
            _htStringToItem.Clear();

            int nSelectedIndex = 0;
            string stSelectedItem = string.Empty;
            int nIndex = 0;
            foreach (Object item in _items)
            {
                string stText = ConvertToString(item);
                // Exact, case-sensitive comparison; with several matches the last one wins, and
                // with none the first entry (index 0) is chosen in unsorted mode.
                if (stText.Equals(stValue))
                {
                    nSelectedIndex = nIndex;
                    stSelectedItem = stText;
                }

                comboBox.Items.Add(stText);
                _htStringToItem.Add(stText, item);  
                nIndex++;
            }
            // A sorted box reorders its entries, so the item is selected by text rather than by
            // its position in _items.
            if (_bSorted)
            {
                comboBox.SelectedItem = stSelectedItem;
            }
            else
            {
                comboBox.SelectedIndex = nSelectedIndex;
            }

            return comboBox;
        }

        /// <summary>
        /// Uses the item's TypeConverter; returns null for a null item or one that cannot convert
        /// to string.
        /// </summary>
        protected virtual string ConvertToString(object value)
        {
            if (value != null)
            {
                TypeConverter converter = TypeDescriptor.GetConverter(value);
                if (converter != null && converter.CanConvertTo(typeof(string)))
                {
                    return converter.ConvertToString(value);
                }
            }
            return null;
        }

        public bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
        {
            // Editing never starts on a single click.
            return false;
        }

        #endregion

        #region Fields

        private bool _bResultWithApostrophe;     // should the result of AcceptEdit() be enclosed by apostrophes
        private bool _bSorted;
        /// <summary>
        /// Display string to original item, rebuilt by each BeginEdit.
        /// </summary>
        private Hashtable _htStringToItem;  
        private ArrayList _items;           

        #endregion
    }
}
