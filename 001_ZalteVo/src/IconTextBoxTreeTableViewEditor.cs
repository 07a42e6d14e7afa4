/*
 * Edits icon-and-label cells in a text box. BeginEdit stores the cell data in the control's Tag,
 * and AcceptEdit reads it back to build new cell data with the same image and the edited text
 * converted to the type of the old label.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using _3S.CoDeSys.Utilities;

namespace ZalteVo
{
public class IconTextBoxTreeTableViewEditor
    : TextBoxTreeTableViewEditor
{
    //  *************
    //  ***  AcceptEdit
    //  *************

    public override Object AcceptEdit(
        TreeTableViewNode node, Control control)
    {
        // Returns null unless the Tag holds cell data with a non-null label. The new label is
        // converted to the runtime type of the old label.
        if (control.Tag is IconLabelTreeTableViewCellData)
        {
            IconLabelTreeTableViewCellData cd =
                (IconLabelTreeTableViewCellData) control.Tag;

            if (cd.Label != null)
            {
                return new IconLabelTreeTableViewCellData(
                    cd.Image,
                    ConvertFromString(control.Text, cd.Label.GetType()));
            }
        }
        return null;
    }

    //  **************
    //  ***  BeginEdit
    //  **************

    public override Control BeginEdit(
        TreeTableViewNode node, int nModelColumnIndex, Char cImmediate,
        ref Boolean bEditComplete)
    {
        IconLabelTreeTableViewCellData cd =
            node.CellValues[nModelColumnIndex]
            as IconLabelTreeTableViewCellData;

        // Cells that do not hold cell data get no editor (null).
        if (cd != null)
        {
            Control con =
                base.BeginEdit(
                    node, nModelColumnIndex, cImmediate, ref bEditComplete);
            // AcceptEdit needs the original data in the Tag to keep the image and the label type.
            con.Tag = cd;
            return con;
        }
        return null;
    }


    //  *******************
    //  ***  ConvertToString
    //  *******************

    protected override string ConvertToString(object value)
    {
        IconLabelTreeTableViewCellData cd =
            value as IconLabelTreeTableViewCellData;

        if (cd == null)
        {
            return String.Empty;
        }
       // As in the renderer, a cell with a null label yields an empty string.
       return cd.Label != null ? cd.Label.ToString() : String.Empty;
    }


    //  *********************
    //  ***  Special editors
    //  *********************

    private static readonly ITreeTableViewEditor s_textBox
        = new IconTextBoxTreeTableViewEditor();
    /// <summary>
    /// Shared editor instance.
    /// </summary>
    public static ITreeTableViewEditor TextBox {
        get
        {
            return s_textBox;
        }
    }
}
}
