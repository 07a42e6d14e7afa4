/*
 * Edits a cell with a combo box that offers a fixed list of texts, given at construction, both as
 * drop-down items and as autocomplete suggestions. Each text maps to a tag. AcceptEdit returns the
 * tag when the entered text matches one of the texts, or the raw text otherwise. When the edit is
 * started by a typed character, the combo box starts with that character, and a one-shot key
 * handler moves the caret to the end on the next key.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using _3S.CoDeSys.Utilities;


namespace ZalteVo
{
    public class InputHelpComboBoxTreeTableViewEditor : ITreeTableViewEditor
    {
        public InputHelpComboBoxTreeTableViewEditor( 
            IEnumerable<InputHelpComboBoxTreeTableViewEditorData> inputHelpData)
        {
            // Throws for a null sequence. A repeated text is added to the autocomplete list again,
            // and the map keeps the tag of the last occurrence.
            if (inputHelpData == null)
            {
                throw new ArgumentNullException("inputHelpData");
            }
            foreach (InputHelpComboBoxTreeTableViewEditorData data 
                in inputHelpData)
            {
                _autoComplete.Add(data.Text);
                _dictText2DataMap[data.Text] = data.Tag;
            }
        }

        #region ITreeTableViewEditor
        public virtual object AcceptEdit(TreeTableViewNode node, Control control)
        {
            //  first try the simple variant: the user edited (at least) the
            //  text in the combo box and did accept the edit with RETURN or 
            //  ENTER. Thus we can directly hand back the associated data.
            object dataFromDictionary;
            // An exact match returns the mapped tag, even when that tag is null; any other text is
            // returned as the string itself.
            if (_dictText2DataMap.TryGetValue(control.Text, out dataFromDictionary))
            {
                return dataFromDictionary;
            }
            return control.Text;
        }
        public virtual Control BeginEdit(
            TreeTableViewNode node, int nModelColumnIndex, Char cImmediate,
            ref Boolean bEditComplete)
        {
            // Throws for a null node or a node without a view; otherwise passes the editable
            // bounds and the view's colours and font to the overload below.
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            TreeTableView view = node.View;
            if (view == null)
            {
                throw new ArgumentException(
                    "The node is not associated with a view.");
            }
            return BeginEdit(
                node.CellValues[nModelColumnIndex],
                node.GetBounds(
                    nModelColumnIndex, CellBoundsPortion.Editable),
                view.BackColor,
                view.ForeColor,
                view.Font,
                nModelColumnIndex,
                cImmediate,
                ref bEditComplete);
        }
        public virtual Control BeginEdit(object value, Rectangle bounds,
            Color backColor, Color foreColor, Font font,
            int nColumnIndex, char cImmediate, ref bool bEditComplete)
        {
            // The same texts serve as the autocomplete source and, in the loop below, as the
            // drop-down items.
            ComboBox cbEdit =
                new ComboBox()
                {
                    BackColor = backColor,
                    Bounds = bounds,
                    Font = font,
                    ForeColor = foreColor,
                    IntegralHeight = true,
                    AutoCompleteMode = AutoCompleteMode.SuggestAppend,
                    AutoCompleteCustomSource = this._autoComplete,
                    AutoCompleteSource = AutoCompleteSource.CustomSource
                };
            foreach(String text in _autoComplete)
            {
                cbEdit.Items.Add(text);
            }

            // A non-zero character means typing started the edit: it becomes the text, and the
            // cell value is not shown.
            if (cImmediate != 0)
            {
                cbEdit.SelectedText = cImmediate.ToString();
                //  Set the tag for a workaround used below:
                cbEdit.Tag = s_workaroundMarkerObject;
                //  register with the combo box, so that we can
                //  restore the caret position, once the user
                //  navigates within the combo box word-wise via a
                //  keystroke, annoying users who want to continue
                //  typing the search phrase...
                cbEdit.PreviewKeyDown += cb_PreviewKeyDown;
                // The marker in Tag and both handlers are what the two handlers below use to run,
                // or clean up, exactly once.
                cbEdit.HandleDestroyed += cb_HandleDestroyed;
                return cbEdit;
            }
            // Without a typed character, the cell value is cast to string; a value of any other
            // type throws here.
            cbEdit.SelectedText = (string)value;
            return cbEdit;
        }

        private void cb_HandleDestroyed(object sender, EventArgs e)
        {
            ComboBox cb = (ComboBox) sender;
            // Removes the handlers only if the marker is still set, that is, if no key has been
            // pressed since the edit began.
            if (cb.Tag == s_workaroundMarkerObject)
            {
                cb.HandleDestroyed -= cb_HandleDestroyed;
                cb.PreviewKeyDown -= cb_PreviewKeyDown;
            }
        }

        private void cb_PreviewKeyDown(object sender
                , PreviewKeyDownEventArgs e)
        {
            ComboBox cb = (ComboBox) sender;
            // On the first key, the caret moves to the end with no selection. The marker is then
            // cleared and both handlers are removed, so this happens only once.
            cb.SelectionStart = cb.Text.Length;
            cb.SelectionLength = 0;
            cb.Tag = null;
            cb.PreviewKeyDown -= cb_PreviewKeyDown;
            cb.HandleDestroyed -= cb_HandleDestroyed;
        }

        /// <summary>
        /// A single click never starts editing with this editor.
        /// </summary>
        public bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
        {
            return false;
        }
        #endregion

        #region fields
        /// <summary>
        /// Maps each offered text to its tag; AcceptEdit uses it to turn an exact text back into
        /// its tag.
        /// </summary>
        private LDictionary<String, Object> _dictText2DataMap
            = new LDictionary<string,object>();

        /// <summary>
        /// Shared by every combo box this editor creates, as both the autocomplete source and the
        /// item list.
        /// </summary>
        private AutoCompleteStringCollection _autoComplete
            = new AutoCompleteStringCollection();

        //  we need assignment-identity rather than value identity
        private static Object s_workaroundMarkerObject = new Object();
        #endregion
    }
}
