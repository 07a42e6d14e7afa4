/*
 * Edits a tree table cell that holds a Font, either as text in a text box or through a FontDialog
 * opened from a "..." button beside it. The text box shows the value through its TypeConverter and
 * keeps the value's type in its Tag, so AcceptEdit can convert the typed text back to that type.
 * The button path ends the inline edit and on OK writes the dialog's font straight to the model
 * node. One shared instance is exposed through FontEditor.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Design;

namespace ZalteVo
{
    public class FontTreeTableViewEditor : ITreeTableViewEditor
    {
        /// <summary>
        /// Controls[0] is the text box, since BeginEdit adds it to the panel before the button.
        /// </summary>
        public object AcceptEdit(TreeTableViewNode node, Control control)
        {
            // Converts the text back to the type held in the text box's Tag; with no type, returns the raw text.
            Control tb = control.Controls[0];
            Type type = tb.Tag as Type;
            return type != null ? ConvertFromString(tb.Text, type) : tb.Text;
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

            NodeIndexCellData data = new NodeIndexCellData(node, nModelColumnIndex);
            object oValue = node.CellValues[nModelColumnIndex];
            HorizontalAlignment alignment = tableView.Columns2[nModelColumnIndex].TextAlign;
            Rectangle bounds = node.GetBounds(nModelColumnIndex, CellBoundsPortion.Editable);
            TextBox tb = new TextBox();
            Button btn = new Button();
            Panel panel = new Panel() { Bounds = bounds };
            string stBtnCaption = "...";
            // Button width is three times the font's point size: 9 pt gives 27 px, placed at x 173
            // in a 200 px cell, and the text box gets the remaining 173 px.
            int butWidth = (int)(tableView.Font.SizeInPoints * 3);

            btn.FlatStyle = FlatStyle.System;
            btn.Text = stBtnCaption;
            btn.Size = new Size(butWidth, bounds.Height);
            btn.Location = new Point(bounds.Width - butWidth, 0);
            btn.Font = tableView.Font;
            btn.Tag = data;
            btn.Click += OnFontButtonClick;
            bounds.Width -= butWidth;
            tb.AutoSize = false;
            tb.BackColor = tableView.BackColor;
            tb.BorderStyle = BorderStyle.FixedSingle;
            tb.Size = new Size(bounds.Width, bounds.Height);
            tb.Location = Point.Empty;
            tb.Font = tableView.Font;
            tb.ForeColor = tableView.ForeColor;
            // An immediate character replaces the shown value and the caret goes after it;
            // otherwise the converted value is fully selected.
            tb.Text = cImmediate == '\0' ? ConvertToString(oValue) : cImmediate.ToString();
            tb.TextAlign = alignment;
            // Stores the type rather than the value; a null cell value leaves no type, so
            // AcceptEdit returns the raw text.
            tb.Tag = oValue != null ? oValue.GetType() : null;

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

        /// <summary>
        /// Returns null for null text or when the type's converter cannot read strings; subclasses
        /// may override this.
        /// </summary>
        protected virtual object ConvertFromString(string stText, Type type)
        {
            if (stText != null)
            {
                TypeConverter conv = TypeDescriptor.GetConverter(type);

                if (conv != null && conv.CanConvertFrom(typeof(string)))
                {
                    return conv.ConvertFromString(stText);
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null for a null value or one whose converter cannot write strings.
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

        void OnFontButtonClick(object sender, EventArgs e)
        {
            System.Windows.Forms.FontDialog dialog = new System.Windows.Forms.FontDialog() { ShowColor = true, ShowEffects = true };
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

                // The cell value must be a Font or null, or the cast throws; it seeds the dialog
                // before EndEdit is called.
                dialog.Font = (Font)data.Node.CellValues[data.ColumnIndex];
                data.Node.EndEdit(data.ColumnIndex, true);

                if (dialog.ShowDialog(tableView) == DialogResult.OK)
                {
                    modelNode.SetValue(data.ColumnIndex, dialog.Font);
                }
            }
        }

        /// <summary>
        /// The editor keeps no per-instance state, so this single instance can serve every font
        /// cell.
        /// </summary>
        public static ITreeTableViewEditor FontEditor
        {
            get { return s_fontEditor; }
        }

        static FontTreeTableViewEditor s_fontEditor = new FontTreeTableViewEditor();
    }
}
