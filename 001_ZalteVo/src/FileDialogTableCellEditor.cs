/*
 * Table cell editor whose button opens the file dialog given at construction, seeded with the
 * current text; on OK the chosen file name replaces the text, which AcceptEdit then returns.
 */
using System;
using System.Windows.Forms;

namespace ZalteVo
{
    public class FileDialogTableCellEditor : DialogTableCellEditor
    {
        public FileDialogTableCellEditor(FileDialog fileDialog)
        {
            if (fileDialog == null)
            {
                throw new ArgumentNullException("fileDialog");
            }

            _fileDialog = fileDialog;
        }

        protected override void HandleButtonClick(TextBoxWithButton control)
        {
            _fileDialog.FileName = control.TextBox.Text;

            // Cancelling leaves the text unchanged; the same dialog object is reused for every
            // edit.
            if (_fileDialog.ShowDialog(control) == DialogResult.OK)
            {
                control.TextBox.Text = _fileDialog.FileName;
                control.TextBox.SelectAll();
                control.TextBox.Focus();
            }
        }

        FileDialog _fileDialog;
    }
}
