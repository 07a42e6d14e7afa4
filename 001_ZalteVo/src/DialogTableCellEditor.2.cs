/*
 * Abstract table cell editor that edits a cell as text in a TextBoxWithButton and leaves the
 * button's action to subclasses through HandleButtonClick. AcceptEdit returns the text box's text,
 * so the edited value comes back as a string whatever type the cell held.
 */
using System.Windows.Forms;

namespace ZalteVo
{
    public abstract class DialogTableCellEditor : ITableCellEditor
    {
        object ITableCellEditor.AcceptEdit(TableView tableView, int nRow, int nColumn, Control control)
        {
            return (control as TextBoxWithButton).TextBox.Text;
        }

        Control ITableCellEditor.BeginEdit(TableView tableView, int nRow, int nColumn, ref bool bEditComplete)
        {
            TextBoxWithButton control = new TextBoxWithButton();
            control.BackColor = tableView.Cells[nRow, nColumn].BackColor;
            control.Font = tableView.Cells[nRow, nColumn].Font != null ? tableView.Cells[nRow, nColumn].Font : tableView.Font;
            control.ForeColor = tableView.Cells[nRow, nColumn].ForeColor;
            // The cell value must be non-null for ToString; the original object is kept in the
            // text box's Tag.
            control.TextBox.Text = tableView.Cells[nRow, nColumn].Value.ToString();
            control.TextBox.Tag = tableView.Cells[nRow, nColumn].Value;
            control.TextBox.SelectAll();
            // The lambda captures this control, so each edit's button passes its own text box to
            // HandleButtonClick.
            control.Button.Click += (sender, e) => HandleButtonClick(control);
            return control;
        }

        bool ITableCellEditor.OneClickEdit
        {
            get { return false; }
        }

        protected abstract void HandleButtonClick(TextBoxWithButton control);
    }
}
