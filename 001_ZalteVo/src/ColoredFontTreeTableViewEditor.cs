/*
 * Edits a tree table view cell that holds a ColorFont. BeginEdit builds a panel holding a text box
 * with the font as text and a "..." button. AcceptEdit parses the box text back into a font of the
 * original font's type, converts point sizes to pixels, and keeps the color stored in the box's
 * Tag. The button instead ends the cell edit, opens a FontDialog, and on OK writes a new ColorFont
 * straight to the model node. The text box's Tag carries the cell's ColorFont and the button's Tag
 * carries the node and column from BeginEdit to the later calls.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Diagnostics;



namespace ZalteVo
{
    public class ColoredFontTreeTableViewEditor : ITreeTableViewEditor
    {
        /// <summary>
        /// Passed to FontDialog.ShowColor in OnFontButtonClick. It stays true unless the second
        /// constructor sets it.
        /// </summary>
        bool _bShowColor = true;

        public ColoredFontTreeTableViewEditor()
        {

        }

        public ColoredFontTreeTableViewEditor(bool bShowColor)
        {
            _bShowColor = bShowColor;
        }

        /// <summary>
        /// accept the editing session
        /// </summary>
        /// <param name="node">the node to edit</param>
        /// <param name="control">the control</param>
        /// <returns>the new colored font</returns>
        public object AcceptEdit(TreeTableViewNode node, Control control)
        {
            if (0 < control.Controls.Count)
            {
                TextBox edit = control.Controls[0] as TextBox;
                if (edit != null)
                {
                    // BeginEdit put the cell's ColorFont here, so the color survives an edit in
                    // which the text can only change the font.
                    ColorFont colFont = (ColorFont)edit.Tag;
                    // Without an original font there is no type to convert the text to, so the
                    // method falls through and returns null.
                    if (colFont.Font != null)
                    {
                        ColorFont colFontResult = new ColorFont(Color.Black, null);

                        // The converter comes from the original font's runtime type.
                        // ConvertFromString below returns null when no converter accepts strings.
                        Font newFont = (Font)ConvertFromString(edit.Text, colFont.Font.GetType());

                        if (newFont == null)
                            return null;

                        // The parsed text is in points, as BeginEdit displayed it, so it is turned
                        // back into pixels before storing.
                        colFontResult.Font = AssureFontInPixels(newFont);

                        colFontResult.Color = colFont.Color;
                        return colFontResult;
                    }
                }
            }
            return null;
        }

        private Font AssureFontInPixels(Font font)
        {
            Debug.Assert(font != null, "font != null");
            // Only point units are rescaled, at 4/3 pixels per point. For example, 12 pt becomes a
            // 16 px font with the same name and style. Fonts in any other unit are returned
            // unchanged.
            if (font.Unit == GraphicsUnit.Point)
                return new Font(font.Name, font.SizeInPoints * 4 / 3, font.Style, GraphicsUnit.Pixel);
            return font;
        }

        /// <summary>
        /// begin the editing
        /// </summary>
        /// <param name="node">the reference to the node to edit</param>
        /// <param name="nModelColumnIndex">the index of the model colume</param>
        /// <param name="cImmediate">char for starting immediate edit</param>
        /// <param name="bEditComplete">edit complete flag</param>
        /// <returns>the control to render</returns>
        public Control BeginEdit(TreeTableViewNode node,
            int nModelColumnIndex,
            char cImmediate,
            ref bool bEditComplete)
        {
            Panel panel = new Panel();

            if (null != node)
            {
                TreeTableView view = node.View;
                if (view == null)
                    return panel;

                NodeIndexCellData data = new NodeIndexCellData(node, nModelColumnIndex);

                // An empty cell is treated as black with no font, which leaves the text box empty.
                ColorFont colFont = (ColorFont)node.CellValues[nModelColumnIndex];
                if (colFont == null)
                    colFont = new ColorFont(Color.Black, null);

                HorizontalAlignment align = view.Columns2[nModelColumnIndex].TextAlign;
                Rectangle bounds = node.GetBounds(nModelColumnIndex, CellBoundsPortion.Editable);

                TextBox edit = new TextBox();

                Button button = new Button();

                panel.Bounds = bounds;

                // Rebuilds the font in point units so the text box shows a point size. AcceptEdit
                // and the dialog path convert back to pixels, so stored fonts end in pixels.
                if (colFont.Font != null)
                    colFont.Font = new Font(colFont.Font.Name, colFont.Font.SizeInPoints, colFont.Font.Style, GraphicsUnit.Point);

                string strText = "...";
                // The button is three times the view font's point size wide; a 9 pt view font
                // gives 27 px, which is then taken off the text box width.
                int sz = (int)(view.Font.SizeInPoints * 3);

                button.FlatStyle = FlatStyle.Standard;
                button.Text = strText;
                button.Size = new Size(sz, bounds.Height);
                button.Location = new Point(bounds.Width - sz, 0);
                button.Font = view.Font;
                // OnFontButtonClick reads the node and column back from this Tag.
                button.Tag = data;
                button.Click += new EventHandler(OnFontButtonClick);
                bounds.Width -= sz;

                edit.AutoSize = false;
                edit.BackColor = view.BackColor;
                edit.BorderStyle = BorderStyle.FixedSingle;
                edit.Size = new Size(bounds.Width, bounds.Height);
                edit.Location = Point.Empty;
                edit.Font = view.Font;
                edit.ForeColor = view.ForeColor;

                // A zero character means editing started without a keystroke, so the current font
                // is shown and selected. Otherwise the typed character replaces the text and the
                // caret is placed after it.
                if (cImmediate == (char)(0))
                {
                    if (colFont.Font == null)
                        edit.Text = String.Empty;
                    else
                        edit.Text = ConvertToString(colFont.Font);
                }
                else
                    edit.Text = cImmediate.ToString();

                edit.TextAlign = align;
                edit.Tag = colFont;

                if (cImmediate == (char)(0))
                    edit.SelectAll();
                else
                    edit.Select(1, 0);

                panel.Controls.Add(edit);
                panel.Controls.Add(button);
            }

            return panel;
        }

        /// <summary>
        /// Convert from the given string to the type of the given descriptor
        /// </summary>
        /// <param name="stText">the string to convert</param>
        /// <param name="type">the type to convert the string to</param>
        /// <returns>the converted object</returns>
        protected virtual object ConvertFromString(string stText, Type type)
        {
            if (stText != null)
            {
                // Uses the type's registered TypeConverter; text that the converter cannot parse
                // raises its exception to the caller.
                TypeConverter tcon = TypeDescriptor.GetConverter(type);

                if (tcon != null && tcon.CanConvertFrom(typeof(string)))
                    return tcon.ConvertFromString(stText);
            }

            return null;
        }

        /// <summary>
        /// Convert the given object to a string
        /// </summary>
        /// <param name="value">The value to be converted to a string</param>
        /// <returns>The string of the converted object</returns>
        protected virtual string ConvertToString(object value)
        {
            if (null != value)
            {
                // Counterpart of ConvertFromString. It returns null for a null value or a
                // converter that cannot produce strings.
                TypeConverter tcon = TypeDescriptor.GetConverter(value);

                if (tcon != null && tcon.CanConvertTo(typeof(string)))
                    return tcon.ConvertToString(value);
            }

            return null;
        }

        /// <summary>
        /// returns the edit mode: single or double click editing
        /// </summary>
        /// <param name="node">the reference to the edit node</param>
        /// <param name="nColumnIndex">the reference to the model column index</param>
        /// <returns>always false</returns>
        public bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
        {
            return false;
        }

        /// <summary>
        /// event handling for button clicked
        /// </summary>
        /// <param name="sender">the reference to the sender object</param>
        /// <param name="e">the event args</param>
        private void OnFontButtonClick(object sender, EventArgs e)
        {
            FontDialog dlg = new FontDialog();
            dlg.ShowColor = _bShowColor;
            dlg.ShowEffects = true;
            // The Tag was set in BeginEdit; a sender that is not a Button with NodeIndexCellData
            // makes the whole handler do nothing.
            NodeIndexCellData data = (sender as Button).Tag as NodeIndexCellData;

            if (null != data)
            {
                TreeTableView view = data.Node.View;

                if (view != null)
                {
                    ITreeTableNode modelNode = view.GetModelNode(data.Node);
                    if (modelNode != null)
                    {
                        ColorFont colFont = (ColorFont)data.Node.CellValues[data.ColumnIndex];

                        if (null == colFont)
                        {
                            dlg.Color = Color.Black;
                        }
                        else
                        {
                            dlg.Font = colFont.Font;
                            dlg.Color = colFont.Color;
                        }
                        // The cell edit is ended before the dialog opens, so a confirmed choice
                        // reaches the model through SetValue below rather than through AcceptEdit.
                        data.Node.EndEdit(data.ColumnIndex, true);

                        if (DialogResult.OK == dlg.ShowDialog(view))
                        {
                            ColorFont colFontNew = new ColorFont(Color.Black, null);

                            // Converted to pixels as in AcceptEdit, so both editing paths store
                            // fonts in the same unit.
                            colFontNew.Font = AssureFontInPixels(dlg.Font);
                            colFontNew.Color = dlg.Color;

                            modelNode.SetValue(data.ColumnIndex, colFontNew);
                        }
                    }
                }
            }
        }
    }
}
