/*
 * Edits a tree table cell holding a file path through a panel with a text box and a "..." button
 * that opens an OpenFileDialog. BeginEdit builds the panel over the cell's editable bounds and
 * tags the button with the node and column, and AcceptEdit returns the typed text. A button click
 * reads the tag back, ends the inline edit, shows the dialog and on OK writes the chosen file name
 * straight to the model node. When a state key is given, the dialog's state is restored and stored
 * through FileDialogHelper under that key.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZalteVo
{
    using Common;

    public class FileTreeTableViewEditor : ITreeTableViewEditor
    {
        public FileTreeTableViewEditor(string filter, string title)
        {
            _filter = string.Empty;
            _title = string.Empty;
            _gdStateGuid = Guid.Empty;
            _filter = filter;
            _title = title;
        }

        /// <summary>
        /// A non-empty gdState makes the click handler restore the dialog's state under this key
        /// before showing it.
        /// </summary>
        public FileTreeTableViewEditor(string stFilter, string stTitle, Guid gdState)
            : this(stFilter, stTitle)
        {
            _gdStateGuid = gdState;
        }

        /// <summary>
        /// Controls[0] is the text box because BeginEdit adds it to the panel before the button.
        /// </summary>
        public object AcceptEdit(TreeTableViewNode node, Control control)
        {
            return control.Controls[0].Text;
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

            // The node and column travel on the button's Tag so the click handler knows which cell
            // to update.
            NodeIndexCellData data = new NodeIndexCellData(node, nModelColumnIndex);
            object oValue = node.CellValues[nModelColumnIndex];
            System.Windows.Forms.HorizontalAlignment alignment = tableView.Columns2[nModelColumnIndex].TextAlign;
            Rectangle bounds = node.GetBounds(nModelColumnIndex, CellBoundsPortion.Editable);
            System.Windows.Forms.TextBox tb = new System.Windows.Forms.TextBox();
            Button btn = new Button();
            Panel panel = new Panel() { Bounds = bounds };
            string stBtnCaption = "...";
            // The button is three times the font's point size wide: a 9 pt font gives 27 px, so in
            // a 200 px cell the button sits at x 173 and, once bounds shrinks, the text box is 173
            // px wide.
            int butWidth = (int)(tableView.Font.SizeInPoints * 3);

            btn.FlatStyle = FlatStyle.System;
            btn.Text = stBtnCaption;
            btn.Size = new Size(butWidth, bounds.Height);
            btn.Location = new Point(bounds.Width - butWidth, 0);
            btn.Font = tableView.Font;
            btn.Tag = data;
            btn.Click += OnFileButtonClick;
            bounds.Width -= butWidth;
            tb.AutoSize = false;
            tb.BackColor = tableView.BackColor;
            tb.BorderStyle = BorderStyle.FixedSingle;
            tb.Size = new Size(bounds.Width, bounds.Height);
            tb.Location = Point.Empty;
            tb.Font = tableView.Font;
            tb.ForeColor = tableView.ForeColor;
            // With an immediate character the text starts as just that character with the caret
            // after it, so typing 'a' begins with "a"; otherwise the current value is shown fully
            // selected.
            tb.Text = cImmediate == '\0' ? Convert.ToString(oValue) : cImmediate.ToString();
            tb.TextAlign = alignment;
            tb.Tag = oValue;

            if (cImmediate == '\0')
            {
                tb.SelectAll();
            }
            else
            {
                tb.Select(1, 0);
            }

            panel.Controls.Add(tb);
            panel.Controls.Add(btn);

            return panel;
        }

        public bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
        {
            return false;
        }

        void OnFileButtonClick(object sender, EventArgs e)
        {
            NodeIndexCellData data = (sender as Button).Tag as NodeIndexCellData;

            if (data != null)
            {
                OpenFileDialog dialog = new OpenFileDialog() { Filter = _filter, Title = _title };
                TreeTableView tableView = data.Node.View;

                if (tableView == null)
                {
                    throw new ArgumentException("The node is not associated with a view.");
                }

                ITreeTableNode modelNode = tableView.GetModelNode(data.Node);

                if (modelNode == null)
                {
                    throw new ArgumentException("The node is not associated to a model node.");
                }

                // The cell value must be non-null here; it seeds the dialog before EndEdit, and
                // the result is written through the model node rather than returned by AcceptEdit.
                dialog.FileName = data.Node.CellValues[data.ColumnIndex].ToString();
                data.Node.EndEdit(data.ColumnIndex, true);

                if (_gdStateGuid != Guid.Empty)
                {
                    FileDialogHelper.RestoreState(dialog, _gdStateGuid);
                }

                if (dialog.ShowDialog(tableView) == DialogResult.OK)
                {
                    FileDialogHelper.StoreState(dialog, _gdStateGuid);
                    modelNode.SetValue(data.ColumnIndex, dialog.FileName);
                }
            }
        }

        string _filter;
        Guid _gdStateGuid;
        string _title;
    }
}
