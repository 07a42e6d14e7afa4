using System.Drawing;


namespace ZalteVo
{
    /// <summary>
    /// Draws the category row label on a band filled with the grid line colour.
    /// </summary>
    public class CategoryLabelTreeTableViewRenderer : LabelTreeTableViewRenderer
    {
        public CategoryLabelTreeTableViewRenderer(bool bPathEllipses)
            : base(bPathEllipses)
        {
        }

        /// <summary>
        /// Instance for a category label renderer without ellipses for long strings.
        /// </summary>
        static private ITreeTableViewRenderer s_categoryString = new CategoryLabelTreeTableViewRenderer(false);
        /// <summary>
        /// Renders the node's label but without an image.  Suitable for attaching to a renderer collection.
        /// </summary>
        static public ITreeTableViewRenderer CategoryString
        {
            get { return s_categoryString; }
        }

        /// <summary>
        /// Draws the cell's text on a background filled with the grid line color.
        /// </summary>
        /// <param name="node">The node whose cell is to be drawn.</param>
        /// <param name="nModelColumnIndex">The index of the node's cell to be drawn.</param>
        /// <param name="g">The graphics to be used in drawing.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="node"/> or <paramref name="g"/> is <see langword="null"/>.</exception>
        /// <exception cref="System.ArgumentException">node is not a member of a view.</exception>
        public override void DrawCell(TreeTableViewNode node, int nModelColumnIndex, Graphics g)
        {
            if (node == null)
            {
                throw new System.ArgumentNullException("node");
            }
            if (g == null)
            {
                throw new System.ArgumentNullException("g");
            }

            TreeTableView view = node.View;

            if (view == null)
            {
                throw new System.ArgumentException("The node is not associated with a view.");
            }

            string sLabel = ConvertToString(node.CellValues[nModelColumnIndex]);
            if (sLabel != null)
            {
                StringFormat format = GetStringFormat(view, nModelColumnIndex);
                Rectangle r = node.GetBounds(nModelColumnIndex, CellBoundsPortion.CellLabel);
                // The label keeps the view's font; boldFont is created and disposed without being
                // used to draw.
                using (Brush blackBrush = new SolidBrush(view.ForeColor))
                {
                    using (Font boldFont = new Font("Tahoma", 12, FontStyle.Bold))
                    {
                        using (Brush solidBlueBrush = new SolidBrush(TreeTableView.GridLineColor))
                        {
                            // The fill uses the full label bounds, so it must come before the text
                            // or it would cover it.
                            g.FillRectangle(solidBlueBrush, r.X, r.Y, r.Width, r.Height);
                        }
                    }
                    g.DrawString(sLabel, view.Font, blackBrush, r, format);
                }
            }
        }

        /// <summary>
        /// Calculates the rectangle within the outer rectangle that is editable.
        /// </summary>
        /// <param name="node">The node whose cell is asking for input area.</param>
        /// <param name="nColumnIndex">Defines the cell bounds from which the editor area is calculated.</param>
        /// <param name="g">The graphics to be used in calculations.</param>
        /// <returns>The area that is editable.</returns>
        public override Rectangle GetEditableArea(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            return base.GetEditableArea(node, nColumnIndex, g);
        }

        /// <summary>
        /// Gets the preferred width for the value within the model node's column specified.
        /// </summary>
        /// <param name="node">The node that will be asked the preferred width.</param>
        /// <param name="nColumnIndex">The index of the cell within the node from the model's perspective.</param>
        /// <param name="g">The device context for use in determining width.</param>
        /// <returns>The pixels needed to comfortably display the node's label without wrapping.</returns>
        public override int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            return base.GetPreferredWidth(node, nColumnIndex, g);
        }
    }
}
