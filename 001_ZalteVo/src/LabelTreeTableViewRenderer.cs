/*
 * Renders tree-table cells as single-line text. Each cell value is converted to a string, line
 * breaks are flattened to spaces, and the text is drawn with ellipsis trimming in the column's
 * alignment. Three StringFormat objects are built once per renderer, and GetStringFormat picks one
 * per column. DrawCell draws with them, and GetPreferredWidth measures the same flattened text
 * plus a fixed pad. Four shared static instances cover the combinations of path-style ellipses and
 * read-only dimming. Subclasses change colors, font style or string conversion through the
 * protected virtual hooks, which DrawCell calls for each cell it paints.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ZalteVo
{
    public class LabelTreeTableViewRenderer : ITreeTableViewRenderer
    {
        /// <summary>
        /// Pixels left blank at the cell's left edge. DrawCell shifts the text in by this amount
        /// and GetPreferredWidth adds it, so an empty cell still measures 2.
        /// </summary>
        private const int HORIZONTAL_PAD = 2;

        /// <summary>
        /// Upper bound on characters drawn per cell; longer text is cut before drawing.
        /// </summary>
        private static readonly int MAX_STRING_LENGTH = 4096;

        /// <summary>
        /// Fields are assigned only in the constructors, so one instance per option pair can be
        /// reused by any number of columns.
        /// </summary>
        private static ITreeTableViewRenderer s_normalString = new LabelTreeTableViewRenderer(false);

        private static ITreeTableViewRenderer s_normalStringWithReadOnly = new LabelTreeTableViewRenderer(false, true);

        private static ITreeTableViewRenderer s_pathString = new LabelTreeTableViewRenderer(true);

        private static ITreeTableViewRenderer s_pathStringWithReadOnly = new LabelTreeTableViewRenderer(true, true);

        /// <summary>
        /// When true, text in a read-only view or in a non-editable cell is drawn with the
        /// read-only brush.
        /// </summary>
        protected bool _bConsiderReadOnly;

        /// <summary>
        /// Selects path-style trimming, which keeps the start and end of the text and elides the
        /// middle. It applies both in the StringFormat objects and in the TextRenderer flags.
        /// </summary>
        private bool _bPathEllipses;

        /// <summary>
        /// The three formats differ only in Alignment. GetStringFormat returns them directly, so
        /// changing one changes drawing for every cell that uses it.
        /// </summary>
        protected StringFormat _centerFormat;

        protected StringFormat _leftFormat;

        protected StringFormat _rightFormat;

        public LabelTreeTableViewRenderer(bool bPathEllipses)
        {
            _bPathEllipses = bPathEllipses;

            // Starts from GenericDefault. NoWrap with vertical centering keeps the text on one
            // line in the middle of the row, and HotkeyPrefix None draws '&' literally instead of
            // as an underline marker.
            _leftFormat = new StringFormat(StringFormat.GenericDefault);
            _leftFormat.Alignment = StringAlignment.Near;
            _leftFormat.FormatFlags = StringFormatFlags.MeasureTrailingSpaces |
                                      StringFormatFlags.NoWrap;
            _leftFormat.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.None;
            _leftFormat.LineAlignment = StringAlignment.Center;
            _leftFormat.Trimming = _bPathEllipses ? StringTrimming.EllipsisPath : StringTrimming.EllipsisCharacter;

            _centerFormat = new StringFormat(StringFormat.GenericDefault);
            _centerFormat.Alignment = StringAlignment.Center;
            _centerFormat.FormatFlags = StringFormatFlags.MeasureTrailingSpaces |
                                        StringFormatFlags.NoWrap;
            _centerFormat.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.None;
            _centerFormat.LineAlignment = StringAlignment.Center;
            _centerFormat.Trimming = _bPathEllipses ? StringTrimming.EllipsisPath : StringTrimming.EllipsisCharacter;

            _rightFormat = new StringFormat(StringFormat.GenericDefault);
            _rightFormat.Alignment = StringAlignment.Far;
            _rightFormat.FormatFlags = StringFormatFlags.MeasureTrailingSpaces |
                                       StringFormatFlags.NoWrap;
            _rightFormat.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.None;
            _rightFormat.LineAlignment = StringAlignment.Center;
            _rightFormat.Trimming = _bPathEllipses ? StringTrimming.EllipsisPath : StringTrimming.EllipsisCharacter;
        }

        /// <summary>
        /// Chains to the single-argument constructor, so the formats are built before the read-only
        /// flag is stored.
        /// </summary>
        public LabelTreeTableViewRenderer(bool bPathEllipses, bool bConsiderReadOnly)
            : this(bPathEllipses)
        {
            _bConsiderReadOnly = bConsiderReadOnly;
        }

        /// <summary>
        /// Strings pass through unchanged, and other values use their TypeDescriptor converter.
        /// Null, or a value whose converter cannot produce a string, yields null, which callers
        /// treat as nothing to show.
        /// </summary>
        protected virtual string ConvertToString(object value)
        {
            if (value is string)
            {
                return (string)value;
            }
            else if (value != null)
            {
                TypeConverter tc = TypeDescriptor.GetConverter(value);
                if (tc != null && tc.CanConvertTo(typeof(string)))
                {
                    return tc.ConvertToString(value);
                }
            }

            return null;
        }

        /// <summary>
        /// Paints one cell's text into its label bounds. Throws for a null node or graphics, and
        /// when the node's View is not a TreeTableView.
        /// </summary>
        public virtual void DrawCell(TreeTableViewNode node, int nModelColumnIndex, Graphics g)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            if (g == null)
            {
                throw new ArgumentNullException("g");
            }

            TreeTableView view = node.View as TreeTableView;
            if (view == null)
            {
                throw new ArgumentException("The node is not associated with a view.");
            }

            string value = this.ConvertToString(node.CellValues[nModelColumnIndex]);
            // A null string means nothing is painted at all, not even the background.
            if (value != null)                
            {
                bool bReadOnly = false;
                // Read-only is decided at view level first. Only when the view is editable is the
                // model node asked whether this column can be edited.
                if (_bConsiderReadOnly)
                {
                    bReadOnly = node.View.ReadOnly;                
                    if (!bReadOnly && node.View != null)
                    {
                        ITreeTableNode itNode = node.View.GetModelNode(node);
                        if (itNode != null)
                        {
                            bReadOnly |= !itNode.IsEditable(nModelColumnIndex);
                        }
                    }
                }

                // Flattens line breaks so multi-line values fit one row. "\r\n" is replaced first
                // so it becomes two spaces rather than four, for example "a\r\nb" becomes "a  b".
                value = value.Replace("\r\n", "  ").Replace("\r", "  ").Replace("\n", "  ");
                StringFormat format = this.GetStringFormat(view, nModelColumnIndex);
                Rectangle bounds = node.GetBounds(nModelColumnIndex, CellBoundsPortion.CellLabel);
                // Moving X right while shrinking Width by the same amount keeps the right edge
                // where it was.
                bounds.X += LabelTreeTableViewRenderer.HORIZONTAL_PAD;
                bounds.Width -= LabelTreeTableViewRenderer.HORIZONTAL_PAD;

                // Brushes come from the virtual hooks and are disposed here after use, so an
                // override must return a new brush on each call rather than a shared one.
                using (Brush backColorBrush = this.GetBackColorBrush(node, nModelColumnIndex))
                {
                    g.FillRectangle(backColorBrush, bounds);
                }

                using (Brush foreColorBrush = bReadOnly ? this.GetReadOnlyForeColorBrush(node, nModelColumnIndex) : this.GetForeColorBrush(node, nModelColumnIndex))
                {
                    using (Font font = new Font(view.Font, this.GetFontStyle(node, nModelColumnIndex)))
                    {
                        // For example, 5000 characters are cut to the first 4096 before drawing.
                        // The cut happens after the line breaks are flattened.
                        if (value.Length > LabelTreeTableViewRenderer.MAX_STRING_LENGTH)
                        {
                            value = value.Substring(0, LabelTreeTableViewRenderer.MAX_STRING_LENGTH);
                        }
                        // Solid brushes are drawn with TextRenderer using the brush's color. Any
                        // other brush type falls back to Graphics.DrawString with the column's
                        // StringFormat, because TextRenderer takes only a color.
                        if (foreColorBrush is SolidBrush)
                        {                            
                            TextFormatFlags flags = TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix |
                                                    TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter;
                            if (_bPathEllipses)
                            {
                                flags |= TextFormatFlags.PathEllipsis;
                            }
                            // Maps the format's alignment onto TextRenderer flags. Near adds
                            // nothing because Default already means left alignment.
                            switch (format.Alignment)
                            {
                                case StringAlignment.Near:
                                    flags |= TextFormatFlags.Default;
                                    break;
                                case StringAlignment.Center:
                                    flags |= TextFormatFlags.HorizontalCenter;
                                    break;
                                case StringAlignment.Far:
                                    flags |= TextFormatFlags.Right;
                                    break;
                            }
                            // A transparent back color keeps the background filled above visible
                            // behind the text.
                            TextRenderer.DrawText(g, value, font, bounds, ((SolidBrush)foreColorBrush).Color,
                                                  Color.Transparent, flags);
                        }
                        else
                        {
                            g.DrawString(value, font, foreColorBrush, bounds, format);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The default background is transparent, so the fill leaves the existing row painting
        /// visible; subclasses override this to color cells.
        /// </summary>
        protected virtual Brush GetBackColorBrush(TreeTableViewNode node, int nColumnIndex)
        {
            return new SolidBrush(Color.Transparent);
        }

        /// <summary>
        /// Editing is placed over the whole label rectangle, without the horizontal pad that
        /// DrawCell applies.
        /// </summary>
        public virtual Rectangle GetEditableArea(TreeTableViewNode node, int nModelColumnIndex, Graphics g)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            return node.GetBounds(nModelColumnIndex, CellBoundsPortion.CellLabel);
        }

        protected virtual FontStyle GetFontStyle(TreeTableViewNode node, int nColumnIndex)
        {
            return FontStyle.Regular;
        }

        /// <summary>
        /// Uses the view's ForeColor. Because it is a SolidBrush, DrawCell draws it through the
        /// TextRenderer path.
        /// </summary>
        protected virtual Brush GetForeColorBrush(TreeTableViewNode node, int nColumnIndex)
        {
            return new SolidBrush(node.View.ForeColor);
        }

        /// <summary>
        /// Width needed to show the whole flattened text: the TextRenderer.MeasureText width in the
        /// cell's font style plus the pad. Null or empty text gives just the pad, 2 pixels.
        /// </summary>
        public virtual int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            if (g == null)
            {
                throw new ArgumentNullException("g");
            }

            TreeTableView view = node.View as TreeTableView;
            if (view == null)
            {
                throw new ArgumentException("The node is not associated with a view.");
            }

            string stValue = this.GetStringForPreferredWidth(node, nColumnIndex);

            int nWidth = 0;
            if (!String.IsNullOrEmpty(stValue))
            {
                StringFormat format = this.GetStringFormat(view, nColumnIndex);
                using (Font font = new Font(view.Font, this.GetFontStyle(node, nColumnIndex)))
                {
                    nWidth = TextRenderer.MeasureText(stValue, font).Width;            
                }
                return nWidth + LabelTreeTableViewRenderer.HORIZONTAL_PAD;
            }
            return LabelTreeTableViewRenderer.HORIZONTAL_PAD;
        }

        /// <summary>
        /// Uses the system gray text color. DrawCell calls this only when the read-only flag
        /// applies.
        /// </summary>
        protected virtual Brush GetReadOnlyForeColorBrush(TreeTableViewNode node, int nColumnIndex)
        {
            return new SolidBrush(SystemColors.GrayText);
        }

        /// <summary>
        /// Picks one of the prebuilt formats from the column's TextAlign, with Left and any other
        /// value mapping to left alignment. The index is used directly into view.Columns2.
        /// </summary>
        protected virtual StringFormat GetStringFormat(TreeTableView view, int nModelColumnIndex)
        {
            if (view == null)
            {
                throw new ArgumentNullException("view");
            }

            switch (view.Columns2[nModelColumnIndex].TextAlign)
            {
                case HorizontalAlignment.Right:
                    return _rightFormat;
                case HorizontalAlignment.Center:
                    return _centerFormat;
                default:
                    return _leftFormat;
            }
        }

        /// <summary>
        /// Applies the same flattening as DrawCell so the measured width matches the drawn text.
        /// Null or empty results are returned as they are.
        /// </summary>
        protected virtual string GetStringForPreferredWidth(TreeTableViewNode node, int nModelColumnIndex)
        {
            string stValue = this.ConvertToString(node.CellValues[nModelColumnIndex]);
            if (String.IsNullOrEmpty(stValue))
            {
                return stValue;
            }
            return stValue.Replace("\r\n", "  ").Replace("\r", "  ").Replace("\n", "  ");
        }

        /// <summary>
        /// Unflattened conversion of the cell value that keeps its line breaks. It may be null.
        /// </summary>
        public virtual string GetStringRepresentation(TreeTableViewNode node, int nModelColumnIndex)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            return this.ConvertToString(node.CellValues[nModelColumnIndex]);
        }

        /// <summary>
        /// A static renderer that converts each value to a string.
        /// </summary>

        public static ITreeTableViewRenderer NormalString
        {
            get
            {
                return s_normalString;
            }
        }

        /// <summary>
        /// A static renderer that converts each value to a string and considers readonly.
        /// </summary>

        public static ITreeTableViewRenderer NormalStringWithReadOnly
        {
            get
            {
                return s_normalStringWithReadOnly;
            }
        }

        /// <summary>
        /// A static renderer that converts each value to a string. Ellipses are in the middle
        /// of the string if it gets trimmed.
        /// </summary>

        public static ITreeTableViewRenderer PathString
        {
            get
            {
                return s_pathString;
            }
        }

        /// <summary>
        /// A static renderer that converts each value to a string. Ellipses are in the middle
        /// of the string if it gets trimmed and considers readonly.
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
