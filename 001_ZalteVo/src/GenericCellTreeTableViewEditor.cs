/*
 * Edits tree table cells holding GenericCellTreeTableViewCellData, choosing the control by the
 * data's Type: a drop-down ComboBox for fixed-choice data and a TextBox for Range32 data.
 * BeginEdit keeps the original data in the control's Tag, and AcceptEdit reads it back to build a
 * new cell data object from the edited control rather than changing the old one. Range32 text that
 * fails validation either throws or is trimmed, depending on the silent flag; Prompt and Silent
 * expose one shared instance of each.
 */
using System;
using System.Windows.Forms;

namespace ZalteVo
{
    /// <summary>
    /// Editor for cells that contain GenericCellTreeTableViewCellData.
    /// Editor constructs the editor UI depending on the type of the GenericCellTreeTableViewCellData.
    /// </summary>
    public class GenericCellTreeTableViewEditor : ITreeTableViewEditor
    {
        /// <summary>
        /// Constructs GenericCellTreeTableViewEditor instance.
        /// </summary>
        /// <param name="bSilent">
        /// Decides how to handle if the editor gets invalid value in Range32 type: silent version cuts the string.
        /// </param>
        public GenericCellTreeTableViewEditor(bool bSilent)
        {
            // The flag is fixed per instance and only matters for invalid Range32 text in
            // AcceptEdit.
            _bSilent = bSilent;
        }

        public object AcceptEdit(TreeTableViewNode node, Control control)
        {
            // The Tag set by BeginEdit is required; a control without generic cell data in its Tag
            // fails here.
            GenericCellTreeTableViewCellData cellData = (GenericCellTreeTableViewCellData)control.Tag;

            if (cellData.Type == GenericCellDataType.FixedChoice)
            {
                FixedChoiceCellTreeTableViewCellData fixedChoiceData = cellData as FixedChoiceCellTreeTableViewCellData;

                if (fixedChoiceData != null)
                {
                    // The new data gets the combo's selected index and a fresh copy of the same
                    // items, so item order must match the combo's entries.
                    return new FixedChoiceCellTreeTableViewCellData((control as ComboBox).SelectedIndex, fixedChoiceData.Items);
                }
            }
            else if (cellData.Type == GenericCellDataType.Range32)
            {
                Range32CellTreeTableViewCellData range32Data = cellData as Range32CellTreeTableViewCellData;

                if (range32Data != null)
                {
                    string stValue = (control as TextBox).Text;

                    // With prompting, invalid text throws Range32CellOutOfRangeException carrying
                    // the text and both bounds; in silent mode the text is passed through Trim
                    // before use.
                    if (!range32Data.Validate(stValue))
                    {
                        if (!_bSilent)
                        {
                            throw new Range32CellOutOfRangeException(stValue, range32Data.Min, range32Data.Max);
                        }
                        else
                        {
                            stValue = range32Data.Trim(stValue);
                        }
                    }

                    // Min, Max, Signed and Converter are carried over from the original data, so
                    // only the text changes.
                    return new Range32CellTreeTableViewCellData(stValue,
                        range32Data.Min,
                        range32Data.Max,
                        range32Data.Signed,
                        range32Data.Converter);
                }
            }

            // Reached when Type and the actual class disagree, or for any other Type.
            return null;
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

            // Only generic cell data can be edited here; anything else, including null, throws.
            GenericCellTreeTableViewCellData cellData = node.CellValues[nModelColumnIndex] as GenericCellTreeTableViewCellData;

            if (cellData == null)
            {
                throw new ArgumentException("The node does not contain GenericCellTreeTableViewCellData.");
            }

            if (cellData.Type == GenericCellDataType.FixedChoice)
            {
                FixedChoiceCellTreeTableViewCellData fixedChoiceData = cellData as FixedChoiceCellTreeTableViewCellData;

                if (fixedChoiceData != null)
                {
                    HorizontalAlignment alignment = tableView.Columns2[nModelColumnIndex].TextAlign;
                    // Unsorted so combo positions equal item indexes, since AcceptEdit stores
                    // SelectedIndex back.
                    ComboBox combo = new ComboBox() { BackColor = tableView.BackColor, Bounds = node.GetBounds(nModelColumnIndex, CellBoundsPortion.Editable), DropDownStyle = ComboBoxStyle.DropDownList, Font = tableView.Font, ForeColor = tableView.ForeColor, IntegralHeight = true, Sorted = false };

                    foreach (object o in fixedChoiceData.Items)
                    {
                        combo.Items.Add(o.ToString());
                    }

                    // A Selection of -1 opens with nothing selected.
                    combo.SelectedIndex = fixedChoiceData.Selection;
                    combo.Tag = fixedChoiceData;

                    return combo;
                }
            }
            else if (cellData.Type == GenericCellDataType.Range32)
            {
                Range32CellTreeTableViewCellData range32Data = cellData as Range32CellTreeTableViewCellData;

                if (range32Data != null)
                {
                    HorizontalAlignment alignment = tableView.Columns2[nModelColumnIndex].TextAlign;
                    // The text starts as the data's ToString, or only the immediate character when
                    // one started the edit.
                    TextBox tb = new TextBox() { BackColor = tableView.BackColor, BorderStyle = BorderStyle.FixedSingle, Bounds = node.GetBounds(nModelColumnIndex, CellBoundsPortion.Editable), Font = tableView.Font, ForeColor = tableView.ForeColor, Text = cImmediate == '\0' ? ConvertToString(range32Data) : cImmediate.ToString(), TextAlign = alignment, Tag = range32Data };

                    if (cImmediate == '\0')
                    {
                        tb.SelectAll();
                    }
                    else
                    {
                        // The caret goes after the immediate character so typing continues from
                        // it.
                        tb.Select(1, 0);
                    }

                    return tb;
                }
            }

            // Unhandled types get no editor control.
            return null;
        }

        /// <summary>
        /// Non-generic values, including null, give an empty string.
        /// </summary>
        protected string ConvertToString(object value)
        {
            GenericCellTreeTableViewCellData cellData = value as GenericCellTreeTableViewCellData;

            if (cellData == null)
            {
                return string.Empty;
            }

            return cellData.ToString();
        }

        public bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
        {
            return false;
        }

        /// <summary>
        /// Provides GenericCellTreeTableViewEditor instance, that throws an exception for invalid values in Range32 type.
        /// </summary>
        public static ITreeTableViewEditor Prompt
        {
            get { return s_prompt; }
        }

        /// <summary>
        /// Provides GenericCellTreeTableViewEditor instance, that cuts the value in Range32 type.
        /// </summary>
        public static ITreeTableViewEditor Silent
        {
            get { return s_silent; }
        }

        /// <summary>
        /// Both shared instances hold only their flag, so one of each serves all cells.
        /// </summary>
        static ITreeTableViewEditor s_prompt = new GenericCellTreeTableViewEditor(false);
        static ITreeTableViewEditor s_silent = new GenericCellTreeTableViewEditor(true);

        bool _bSilent;
    }
}
