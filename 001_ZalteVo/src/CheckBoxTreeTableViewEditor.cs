using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Drawing;


namespace ZalteVo
{
    public class CheckBoxTreeTableViewEditor : ITreeTableViewEditor
    {

        static private ITreeTableViewEditor s_checkBox = new CheckBoxTreeTableViewEditor();

        /// <summary>
        /// Gets a bit flag editor for the collection.
        /// </summary>
        static public ITreeTableViewEditor CheckBox
        {
            get { return s_checkBox; }
        }

        /// <summary>
        /// Converts the control's value into an editor's cell.
        /// </summary>
        /// <param name="control">The control created with <see cref="BeginEdit">BeginEdit</see>.</param>
        /// <returns>The value of the control to-be-assigned to the node's cell.</returns>
        public object AcceptEdit(TreeTableViewNode node, Control control)
        {
            // The editor hands back the toggled value: a bool is negated, and a mixed state turns
            // checked. Any other tag returns null.
            if (control.Tag is bool)
            {
                return !((bool)control.Tag);
            }
            else if (control.Tag is CheckBoxState)
            {
                switch ((CheckBoxState)control.Tag)
                {
                    case CheckBoxState.UncheckedNormal:
                    case CheckBoxState.UncheckedHot:
                    case CheckBoxState.UncheckedPressed:
                        return CheckBoxState.CheckedNormal;
                    case CheckBoxState.CheckedNormal:
                    case CheckBoxState.CheckedHot:
                    case CheckBoxState.CheckedPressed:
                        return CheckBoxState.UncheckedNormal;
                    case CheckBoxState.MixedNormal:
                    case CheckBoxState.MixedHot:
                    case CheckBoxState.MixedPressed:
                        return CheckBoxState.CheckedNormal;
                    default:
                        break;
                }
            }
            return null;
        }

        /// <summary>
        /// Creates a control that the editor wants to be in place of the cell.
        /// </summary>
        /// <remarks>
        /// This control will be added to the tree table view by the table view.  There is no need to add the control 
        /// to tree table view directly.
        /// </remarks>
        /// <param name="node">The node to be edited.</param>
        /// <param name="nModelColumnIndex">The cell of the node to be edited.</param>
        /// <param name="cImmediate">Either '\0' or the <see cref="char"/> that was responsible for triggering immediate edit.</param>
        /// <param name="bEditComplete">Whether editing is done, i.e. no further action will be needed to show an editor and accept its edits.</param>
        /// <returns>The control that will provide the editing services.  May return <see langword="null"/> to cancel editing.</returns>
        public Control BeginEdit(TreeTableViewNode node, int nModelColumnIndex, char cImmediate, ref bool bEditComplete)
        {
            // The text box is never shown; it has empty bounds and its Tag carries the cell value
            // to AcceptEdit.
            TextBox textBox = new TextBox();
            textBox.Bounds = Rectangle.Empty;
            textBox.Tag = node.CellValues[nModelColumnIndex];
            bEditComplete = true; // editing is complete at once; the hidden control only carries the value to be toggled
            return textBox;
        }

        /// <summary>
        /// Gets whether a single click begins an edit instead of just a mouse selection.
        /// </summary>
        /// <returns><see langword="true">true</see> if a click begins edit, and <see langword="false">false</see> if only selection.</returns>
        public virtual bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
        {
            return true;
        }
    }
}
