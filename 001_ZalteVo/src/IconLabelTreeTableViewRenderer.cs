/*
 * Draws tree-table cells whose value is an IconLabelTreeTableViewCellData: a small icon at the
 * left of the label area, then a background fill and the label text to the right of it. DrawCell
 * decides whether the text is read-only by looking at the view and the model node. It draws text
 * with TextRenderer when the foreground brush is a SolidBrush, and with Graphics.DrawString and
 * the base StringFormat otherwise. GetEditableArea and GetPreferredWidth shift and widen the base
 * results by the icon width, so editing and sizing leave room for the icon. Four shared static
 * instances cover the combinations of path ellipsis and read-only handling.
 */
using System;

using System.Drawing;
using System.Windows.Forms;

namespace ZalteVo
{
/// <summary>
/// Cell values of any other type produce an empty string and draw nothing.
/// </summary>
public class IconLabelTreeTableViewRenderer
    : LabelTreeTableViewRenderer
{
    /// <summary>
    /// Forwards only the path-ellipsis flag; the base constructor decides the read-only setting.
    /// </summary>
    public IconLabelTreeTableViewRenderer(bool bPathEllipses)
        : base(bPathEllipses)
    {
    }
    public IconLabelTreeTableViewRenderer(
        bool bPathEllipses, bool bConsiderReadOnly)
        : base(bPathEllipses, bConsiderReadOnly)
    {
    }

    //  ********************
    //  ***  ConvertToString
    //  ********************

    protected override string ConvertToString(object value)
    {
        // Only cell data yields text: the label goes through the base conversion, and any other
        // value, null included, gives an empty string.
        IconLabelTreeTableViewCellData cd
            = value as IconLabelTreeTableViewCellData;

        if (cd == null)
        {
            return String.Empty;
        }

        return base.ConvertToString(cd.Label);
    }

    //  ************
    //  ***  DrawCell
    //  ************

    private static readonly int MAX_STRING_LENGTH = 4 * 1024;
    /// <summary>
    /// Throws for a null node or Graphics, or for a node that has no view; a cell whose value is
    /// not cell data is left unpainted.
    /// </summary>
    public override void DrawCell(
        TreeTableViewNode node, int nModelColumnIndex, Graphics g)
    {
        if (node == null)
        {
            throw new ArgumentNullException("node");
        }
        if (g == null)
        {
            throw new ArgumentNullException("g");
        }

        TreeTableView view = node.View;
        if (view == null)
        {
            throw new ArgumentException("The node is not"
                + " associated with a view.");
        }

        IconLabelTreeTableViewCellData cd
            = node.CellValues[nModelColumnIndex]
                as IconLabelTreeTableViewCellData;
        // The label portion of the cell holds both the icon and the text; the text is moved right
        // of the icon further down.
        Rectangle rect
            = node.GetBounds
                (nModelColumnIndex, CellBoundsPortion.CellLabel);

        if (cd != null)
        {
            // When read-only handling is on, the text counts as read-only if the whole view is
            // read-only or the model node reports this column as not editable.
            bool bReadOnly = false;
            if (_bConsiderReadOnly)
            {
                bReadOnly = node.View.ReadOnly;

                if (    !bReadOnly
                    &&  (node.View != null))
                {
                    ITreeTableNode ttn
                        = node.View.GetModelNode(node);

                    if (ttn != null)
                    {
                        bReadOnly |= !ttn.IsEditable(nModelColumnIndex);
                    }
                }
            }

            // The icon is drawn only when the area is wider than the icon plus 4, and it is
            // centred vertically. Example: with a 16×16 icon, the width must exceed 20; with a
            // height of 20, the icon top is rect.Top + 2.
            if (    (cd.Image != null)
                &&  (rect.Width > (SystemInformation.SmallIconSize.Width + 4)))
            {
                g.DrawImageUnscaled(
                    cd.Image,
                    rect.Left + 2,
                    rect.Top + ((rect.Height
                                    - SystemInformation
                                        .SmallIconSize.Height)
                                / 2),
                    SystemInformation.SmallIconSize.Width,
                    SystemInformation.SmallIconSize.Height);
            }

            String str = ConvertToString(cd);
            // The text area always starts icon width + 6 to the right, whether or not an icon was
            // drawn. Example: X 100, width 80, icon 16 gives X 122, width 58. If the width drops
            // to 0 or below, neither background nor text is painted.
            rect.X += (SystemInformation.SmallIconSize.Width + 6);
            rect.Width -= (SystemInformation.SmallIconSize.Width + 6);
            if (str != null && rect.Width > 0)
            {
                // Each line break becomes two spaces so the label stays on one line. "\r\n" is
                // replaced first, so it yields two spaces, not four.
                str = str.Replace("\r\n", "  ")
                    .Replace("\r", "  ").Replace("\n", "  ");
                StringFormat strformat = GetStringFormat(view,
                    nModelColumnIndex);

                using (Brush backColorBrush
                        = GetBackColorBrush(node, nModelColumnIndex))
                {
                    // Only the text area is filled; the icon area keeps whatever was painted under
                    // it.
                    g.FillRectangle(backColorBrush, rect);
                }
                // The brush depends on the read-only decision above, and the font is the view font
                // with the cell's style. Both are disposed after drawing.
                using (Brush brush
                        = (bReadOnly)
                            ? GetReadOnlyForeColorBrush
                                (node, nModelColumnIndex)
                            : GetForeColorBrush(node, nModelColumnIndex))
                using (Font font
                        = new Font(
                                view.Font,
                                GetFontStyle(node, nModelColumnIndex)))
                {
                    // fast drawing with GDI+ cannot handle very long strings
                    if (str.Length > MAX_STRING_LENGTH)
                    {
                        str = str.Substring(0, MAX_STRING_LENGTH);
                    }
                    // A SolidBrush gives a single colour, which TextRenderer needs; any other
                    // brush falls back to DrawString with the StringFormat.
                    if (brush is SolidBrush)
                    {
                        // if the foreground brush is a simple SolidBrush we
                        // will use the fast TextRenderer with manual ellipsis
                        TextFormatFlags tff
                            = TextFormatFlags.EndEllipsis
                            | TextFormatFlags.NoPrefix
                            | TextFormatFlags.SingleLine
                            | TextFormatFlags.VerticalCenter;
                        // Path ellipsis is carried over from the StringFormat trimming, so
                        // path-string renderers elide the middle of the text instead of its end.
                        if ((strformat.Trimming
                            & StringTrimming.EllipsisPath)
                            == StringTrimming.EllipsisPath)
                        {
                            tff |=
                                TextFormatFlags.PathEllipsis;
                        }
                        switch (strformat.Alignment)
                        {
                            case StringAlignment.Near:
                                // Default adds no bits, so Near alignment leaves the text
                                // left-aligned.
                                tff |=
                                    TextFormatFlags.Default;
                                break;
                            case StringAlignment.Center:
                                tff |=
                                    TextFormatFlags.HorizontalCenter;
                                break;
                            case StringAlignment.Far:
                                tff |=
                                    TextFormatFlags.Right;
                                break;
                        }

                        TextRenderer.DrawText(g,
                            str,
                            font,
                            rect,
                            ((SolidBrush) brush).Color,
                            Color.Transparent,
                            tff);
                    }
                    else
                    {
                        g.DrawString(str, font, brush, rect, strformat);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Moves the base editable area right by icon width + 4 (20 pixels for a 16-pixel icon), so an
    /// editor does not cover the icon.
    /// </summary>
    public override Rectangle GetEditableArea(
        TreeTableViewNode node, int nColumnIndex, Graphics g)
    {
        Rectangle rect = base.GetEditableArea(node, nColumnIndex, g);

        rect.X += (SystemInformation.SmallIconSize.Width + 4);
        rect.Width -= (SystemInformation.SmallIconSize.Width + 4);

        return rect;
    }
    /// <summary>
    /// Adds the same icon width + 4 to the base preferred width.
    /// </summary>
    public override Int32 GetPreferredWidth(TreeTableViewNode node,
        int nColumnIndex, Graphics g)
    {
        return base.GetPreferredWidth(node, nColumnIndex, g)
            + SystemInformation.SmallIconSize.Width + 4;
    }

    //  *********************
    //  ***  Special renderers
    //  *********************

    private static ITreeTableViewRenderer s_normalString
        = new IconLabelTreeTableViewRenderer(false);
    /// <summary>
    /// Shared instance built with the one-argument constructor and no path ellipsis.
    /// </summary>
    public static ITreeTableViewRenderer NormalString
    {
        get
        {
            return s_normalString;
        }
    }
    private static ITreeTableViewRenderer s_normalStringWithReadOnly
        = new IconLabelTreeTableViewRenderer(false, true);
    /// <summary>
    /// Shared instance without path ellipsis that shows non-editable cells with the read-only
    /// brush.
    /// </summary>
    public static ITreeTableViewRenderer NormalStringWithReadOnly {
        get
        {
            return s_normalStringWithReadOnly;
        }
    }
    private static ITreeTableViewRenderer s_pathString
        = new IconLabelTreeTableViewRenderer(true);
    /// <summary>
    /// Shared instance built with the one-argument constructor that elides long text as a path.
    /// </summary>
    public static ITreeTableViewRenderer PathString
    {
        get
        {
            return s_pathString;
        }
    }
    private static ITreeTableViewRenderer s_pathStringWithReadOnly
        = new IconLabelTreeTableViewRenderer(true, true);
    /// <summary>
    /// Shared instance with path ellipsis and read-only handling.
    /// </summary>
    public static ITreeTableViewRenderer PathStringWithReadOnly
    {
        get
        {
            return s_pathStringWithReadOnly;
        }
    }
}
}
