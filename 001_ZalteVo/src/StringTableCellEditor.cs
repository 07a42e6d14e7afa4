/*
 * Edits string-valued table cells in a single-line text box styled like the cell, and hands back
 * the typed text as the new value.
 */
using System.Windows.Forms;

namespace ZalteVo
{
    #region StringTableCellEditor class

    public class StringTableCellEditor : ITableCellEditor
    {
        #region ITableCellEditor Members

        public object AcceptEdit(TableView tableView, int nRow, int nColumn, Control control)
        {
            return control.Text;
        }

        public Control BeginEdit(TableView tableView, int nRow, int nColumn, ref bool bEditComplete)
        {
            TableCell cell = tableView.Cells[nRow, nColumn];
            TableColumnHeader col = tableView.Columns[nColumn];

            // Cells that are missing or hold no string get no editor: null is returned.
            if (cell != null && cell.Value != null && cell.Value is string)
            {
                TextBox textBox = new TextBox();

                textBox.BackColor = cell.BackColor;
                textBox.BorderStyle = BorderStyle.Fixed3D;
                textBox.Font = (cell.Font != null) ? cell.Font : tableView.Font;
                textBox.ForeColor = cell.ForeColor;
                textBox.Multiline = false;
                textBox.ScrollBars = ScrollBars.None;
                textBox.Text = (string) cell.Value;
                // Alignment follows the column header; all text is selected so typing replaces it.
                textBox.TextAlign = col.TextAlign;
                textBox.SelectAll();

                return textBox;
            }

            return null;
        }

        public bool OneClickEdit
        {
            // A single click never opens the editor.
            get { return false; }
        }

        #endregion
	}

    #endregion
}
