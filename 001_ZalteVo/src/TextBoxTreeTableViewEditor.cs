/*
 * Edits a tree-table cell with a single-line TextBox that BeginEdit places over the cell's
 * editable bounds. The box starts with either the cell value turned to text or the one character
 * that started the edit. The value's runtime type travels in the box's Tag, and AcceptEdit uses
 * that type's TypeConverter to turn the text back into a value. GetPositionOffset and
 * SetPositionOffset save and restore the selection as one long through ControlPositionHelper. The
 * class has no instance fields, so all edit data lives on the TextBox itself.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace ZalteVo
{
    /// <summary>
    /// Implementation of the <see cref="ITreeTableViewEditor"/> using a single-line
    /// <see cref="System.Windows.Forms.TextBox"/> as editing control.
    /// </summary>
    public class TextBoxTreeTableViewEditor : ITreeTableViewEditor2
    {
        #region static

        /// <summary>
        /// The singleton instance of the text box table editor.
        /// </summary>
        public static ITreeTableViewEditor TextBox
        {
            get { return s_textBox; }
        }

        /// <summary>
        /// Created when the type is first used; since the editor holds no state, this one object
        /// can serve every column.
        /// </summary>
        static ITreeTableViewEditor s_textBox = new TextBoxTreeTableViewEditor();

        #endregion

        #region ITableEditor Members

        public virtual object AcceptEdit(TreeTableViewNode node, System.Windows.Forms.Control control)
        {
            // A null cell value left Tag null, so such a cell yields null whatever text was typed.
            if (control.Tag is Type)
            {
                return ConvertFromString(control.Text, (Type)control.Tag);
            }

            return null;
        }

        public virtual Control BeginEdit(TreeTableViewNode node, int nModelColumnIndex, char cImmediate, ref bool bEditComplete)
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

            // The same index selects both the model value and the column's alignment, so it must
            // be valid in CellValues and in Columns2.
            object value = node.CellValues[nModelColumnIndex];
            HorizontalAlignment align = view.Columns2[nModelColumnIndex].TextAlign;
            Rectangle bounds = node.GetBounds(nModelColumnIndex, CellBoundsPortion.Editable);

            System.Windows.Forms.TextBox textBox = new System.Windows.Forms.TextBox()
            {
                BackColor = view.BackColor,
                BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle,
                Bounds = bounds,
                Font = view.Font,
                ForeColor = view.ForeColor,
                Text = (cImmediate == '\0' ? ConvertToString(value) : cImmediate.ToString()),
                TextAlign = align,
                Tag = (value != null ? value.GetType() : null)
            };

            // A cImmediate of '\0' means no key started the edit, so the whole text is selected
            // and typing replaces it. Otherwise the caret goes after the typed character: a typed
            // "7" leaves the caret at 1.
            if (cImmediate == '\0')
            {
                textBox.SelectAll();
            }
            else
            {
                textBox.Select(1, 0);
            }

            return textBox;
        }

        /// <summary>
        /// Returns null for null text or when the type's converter cannot read strings. Exceptions
        /// the converter raises while parsing are not caught here and reach the caller of
        /// AcceptEdit.
        /// </summary>
        protected virtual object ConvertFromString(string stText, Type type)
        {
            if (stText != null)
            {
                TypeConverter converter = TypeDescriptor.GetConverter(type);

                if (converter != null && converter.CanConvertFrom(typeof(string)))
                {
                    return converter.ConvertFromString(stText);
                }
            }

            return null;
        }

        protected virtual string ConvertToString(object value)
        {
            if (value != null)
            {
                // This overload looks up the converter for the instance, while ConvertFromString
                // looks it up for the type stored in Tag.
                TypeConverter converter = TypeDescriptor.GetConverter(value);

                if (converter != null && converter.CanConvertTo(typeof(string)))
                {
                    return converter.ConvertToString(value);
                }
            }

            return null;
        }

        public long GetPositionOffset(Control control)
        {
            System.Windows.Forms.TextBox textBox = (System.Windows.Forms.TextBox)control;
            // The cast requires the TextBox that BeginEdit returned; any other control throws
            // InvalidCastException.
            return ControlPositionHelper.CombinePosition(textBox.SelectionStart, textBox.SelectionLength);
        }

        /// <summary>
        /// Returning false means a single click never starts an edit; subclasses can override this
        /// per node and column.
        /// </summary>
        public virtual bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
        {
            return false;
        }

        public void SetPositionOffset(long lPositionOffset, Control control)
        {
            int nStart = 0;
            int nLength = 0;
            ControlPositionHelper.SplitPosition(lPositionOffset, out nStart, out nLength);
            ((System.Windows.Forms.TextBox)control).Select(nStart, nLength);
        }

        #endregion
    }
}
