/*
 * Edits a tree table cell holding a folder path through a panel with a text box and a "..." button
 * that opens a FolderBrowserDialog. AcceptEdit returns the typed text, while the button path ends
 * the inline edit and on OK writes the selected path directly to the model node. The description
 * and new-folder option given at construction configure every dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZalteVo
{
    public class FolderTreeTableViewEditor : ITreeTableViewEditor
    {
        /// <summary>
        /// stDescription must not be null; it becomes the dialog's description text.
        /// </summary>
        public FolderTreeTableViewEditor(string stDescription, bool bAllowNewFolder)
        {
            if (stDescription == null)
            {
                throw new ArgumentNullException("stDescription");
            }

            _stDescription = stDescription;
            _bAllowNewFolder = bAllowNewFolder;
        }

        public object AcceptEdit(TreeTableViewNode node, Control control)
        {
            // Controls[0] is the text box, which BeginEdit adds before the button.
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

            Panel panel = new Panel() { Bounds = node.GetBounds(nModelColumnIndex, CellBoundsPortion.Editable) };
            // The button is three times the truncated font point size wide, so 8.25 pt gives 24
            // px, and it carries the node and column for the click handler.
            Button btn = new Button()
            {
                FlatStyle = FlatStyle.System,
                Text = "...",
                Size = new Size((int)tableView.Font.SizeInPoints * 3, panel.Height),
                Font = tableView.Font,
                Tag = new NodeIndexCellData(node, nModelColumnIndex)
            };
            // The text box fills the width left of the button; its text is the cell value, or only
            // the immediate character when one started the edit.
            TextBox tb = new TextBox()
            {
                AutoSize = false,
                BackColor = tableView.BackColor,
                BorderStyle = BorderStyle.FixedSingle,
                Size = new Size(panel.Width - btn.Width, panel.Height),
                Location = Point.Empty,
                Font = tableView.Font,
                ForeColor = tableView.ForeColor,
                Text = cImmediate == '\0' ? Convert.ToString(node.CellValues[nModelColumnIndex]) : cImmediate.ToString(),
                TextAlign = tableView.Columns2[nModelColumnIndex].TextAlign,
                Tag = node.CellValues[nModelColumnIndex]
            };

            // Placed after construction because its x depends on the button's own width: a 200 px
            // panel puts a 24 px button at x 176.
            btn.Location = new Point(panel.Width - btn.Width, 0);
            btn.Click += OnButtonClick;

            if (cImmediate == '\0')
            {
                tb.SelectAll();
            }
            else
            {
                // Puts the caret after the single immediate character instead of selecting it, so
                // further typing appends.
                tb.Select(1, 0);
            }

            panel.Controls.Add(tb);
            panel.Controls.Add(btn);

            return panel;
        }

        void OnButtonClick(object sender, EventArgs e)
        {
            NodeIndexCellData data = (sender as Button).Tag as NodeIndexCellData;

            if (data != null)
            {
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

                // The starting path is read from the cell before EndEdit; the cell value must be
                // non-null.
                FolderBrowserDialog dialog = new FolderBrowserDialog()
                {
                    SelectedPath = data.Node.CellValues[data.ColumnIndex].ToString(),
                    Description = _stDescription,
                    ShowNewFolderButton = _bAllowNewFolder
                };

                data.Node.EndEdit(data.ColumnIndex, true);

                if (dialog.ShowDialog(tableView) == DialogResult.OK)
                {
                    modelNode.SetValue(data.ColumnIndex, dialog.SelectedPath);
                }
            }
        }

        public bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
        {
            return false;
        }

        bool _bAllowNewFolder;
        string _stDescription;
    }
}
