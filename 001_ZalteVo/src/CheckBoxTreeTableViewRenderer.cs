using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Drawing;
using _3S.CoDeSys.UtilitiesContrib;

namespace ZalteVo
{
    /// <summary>
    /// Draws a CheckBox.
    /// </summary>
    public class CheckBoxTreeTableViewRenderer : SmallImageBasedTreeTableViewRenderer
    {
        static private ITreeTableViewRenderer s_checkBox = new CheckBoxTreeTableViewRenderer();
        /// <summary>
        /// Gets a bit flag renderer that does not consider the view's read only property.
        /// </summary>
        static public ITreeTableViewRenderer CheckBox
        {
            get { return s_checkBox; }
        }

        static private ITreeTableViewRenderer s_checkBoxWithReadOnly = new CheckBoxTreeTableViewRenderer(true);
        /// <summary>
        /// Gets a bit flag renderer that considers the view's read only property.
        /// </summary>
        static public ITreeTableViewRenderer CheckBoxWithReadOnly
        {
            get { return s_checkBoxWithReadOnly; }
        }

        static private Image s_checkedImage = ResourceHelper.LoadBitmap(typeof(TreeTableView), "ZalteVo.Images.Checked.bmp", Point.Empty);
        static private Image s_uncheckedImage = ResourceHelper.LoadBitmap(typeof(TreeTableView), "ZalteVo.Images.Unchecked.bmp", Point.Empty);


        /// <summary>
        /// Stores whether view will be considered for drawing the control.
        /// </summary>
        private bool _bConsiderReadOnly;

        /// <summary>
        /// Initializes the object to not consider the view's read only property.
        /// </summary>
        public CheckBoxTreeTableViewRenderer()
        {
        }

        /// <summary>
        /// Initializes the object.
        /// </summary>
        /// <param name="bConsiderReadOnly">Whether the view's read only property should be considered.</param>
        public CheckBoxTreeTableViewRenderer(bool bConsiderReadOnly)
            : this()
        {
            _bConsiderReadOnly = bConsiderReadOnly;
        }

        #region ITreeTableViewRenderer Members

        /// <summary>
        /// Paints a check box in the cell.
        /// </summary>
        /// <param name="node">The node to be painted.</param>
        /// <param name="nColumnIndex">The cell of the node to be painted,</param>
        /// <param name="g">The graphics context for painting.</param>
        public override void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            if (node == null)
            {
                throw new System.ArgumentNullException("node");
            }

            object obj = node.CellValues[nColumnIndex];
            Rectangle rectangle = node.GetBounds(nColumnIndex, CellBoundsPortion.CellLabel);

            if (obj is bool || obj is CheckBoxState)
            {
                bool bViewReadOnly = false;

                // The read only state of the tree table view is not propagated to its model,
                // so both the view and the model node are checked; read only checkboxes are drawn disabled.
                if (_bConsiderReadOnly)
                {
                    bViewReadOnly = node.View.ReadOnly;
                    if (!bViewReadOnly && node.View != null)
                    {
                        ITreeTableNode modelNode = node.View.GetModelNode(node);
                        if (modelNode != null)
                            bViewReadOnly |= !modelNode.IsEditable(nColumnIndex);
                    }
                }
                CheckBoxState glyph = CheckBoxState.UncheckedDisabled;
                if (obj is bool)
                {
                    if ((bool)obj)
                    {
                        glyph = (bViewReadOnly) ? CheckBoxState.CheckedDisabled : CheckBoxState.CheckedNormal;
                    }
                    else
                    {
                        glyph = (bViewReadOnly) ? CheckBoxState.UncheckedDisabled : CheckBoxState.UncheckedNormal;
                    }
                }
                else if (obj is CheckBoxState)
                {
                    glyph = (CheckBoxState)obj;
                }

                // The glyph is centred in the label bounds with integer division, so an odd
                // leftover pixel goes right or below.
                Size s = CheckBoxRenderer.GetGlyphSize(g, glyph);
                Point p = new Point(rectangle.Left + (rectangle.Width - s.Width) / 2,
                    rectangle.Top + (rectangle.Height - s.Height) / 2);
                CheckBoxRenderer.DrawCheckBox(g, p, glyph);
            }
            else
            {
                base.DrawCell(node, nColumnIndex, g);
            }
        }

        /// <summary>
        /// Returns the image to be drawn depending on the node's value of the cell (on-demand image for subclasses).
        /// </summary>
        /// <param name="value">The value to calculate the image from.</param>
        /// <returns><see cref="Image"/> for the value provided.</returns>
        protected override Image GetImageByValue(object value)
        {
            // Only bool values are handled here; a CheckBoxState value would make the cast throw.
            if (!((bool)value))
            {
                return s_uncheckedImage;
            }
            return s_checkedImage;
        }

        /// <summary>
        /// Gets the preferred width for the value within the model node's column specified.
        /// </summary>
        /// <param name="node">The node that will be asked the preferred width.</param>
        /// <param name="nColumnIndex">The index of the cell within the node from the model's perspective.</param>
        /// <param name="g">The device context for use in determining width.</param>
        /// <returns>The width of the checkbox image.</returns>
        public override int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            // All rows report the checked bitmap width, so both images are taken to be the same
            // size.
            return s_checkedImage.Width;
        }

        /// <summary>Determines whether the type of value is handled by this renderer type.</summary>
        /// <param name="value">The value to test for renderer compatibility type-wise.</param>
        /// <returns>Returns true if the input is <see cref="System.Windows.Forms.VisualStyles.CheckBoxState"/> or <see langword="bool"/>.</returns>
        protected override bool IsValidValue(object value)
        {
            return  (value is bool) || (value is CheckBoxState);
        }
        #endregion
    }
}
