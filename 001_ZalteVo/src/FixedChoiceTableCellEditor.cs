/*
 * Table cell editor that shows a drop-down list of fixed strings for a cell whose value is an int
 * index into that list, and returns the chosen index, so the cell keeps an int.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Forms;

namespace ZalteVo
{
    public class FixedChoiceTableCellEditor : ITableCellEditor
    {
        public FixedChoiceTableCellEditor(ICollection itemList)
        {
            // Each element must be a string, or the foreach cast throws.
            foreach (string stItem in itemList)
            {
                _itemList.Add(stItem);
            }
        }

        public object AcceptEdit(TableView tableView, int nRow, int nColumn, Control control)
        {
            return (control as ComboBox).SelectedIndex;
        }

        public Control BeginEdit(TableView tableView, int nRow, int nColumn, ref bool bEditComplete)
        {
            TableCell cell = tableView.Cells[nRow, nColumn];

            // Cells without an int value get no editor.
            if (cell == null || cell.Value == null || !(cell.Value is int))
            {
                return null;
            }

            ComboBox cbo = new ComboBox();

            foreach (string stItem in _itemList)
            {
                cbo.Items.Add(stItem);
            }

            cbo.BackColor = cell.BackColor;
            cbo.DropDownStyle = ComboBoxStyle.DropDownList;
            cbo.Font = cell.Font != null ? cell.Font : tableView.Font;
            cbo.ForeColor = cell.ForeColor;
            cbo.IntegralHeight = true;
            // The stored index must lie within the list, or ComboBox throws
            // ArgumentOutOfRangeException.
            cbo.SelectedIndex = (int)cell.Value;
            // Unsorted keeps item positions equal to the indexes stored in cells.
            cbo.Sorted = false;

            return cbo;
        }

        public string[] Items
        {
            get
            {
                // Returns a copy, so callers cannot change the editor's list.
                string[] items = new string[_itemList.Count];
                _itemList.CopyTo(items, 0);
                return items;
            }
        }

        public bool OneClickEdit
        {
            get { return false; }
        }

        StringCollection _itemList = new StringCollection();
    }
}
