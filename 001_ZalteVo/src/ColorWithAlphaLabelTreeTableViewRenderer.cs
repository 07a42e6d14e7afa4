/*
 * Draws a color cell as a swatch with a black outline, followed by the value's text; the swatch
 * drops any alpha, so translucent colors appear fully opaque. DrawCell gets a helper from the base
 * class for the cell value, paints its Color as the swatch and its ConvertToString result as the
 * label, and restores the graphics clip afterwards. A shared instance with path ellipses off is
 * available through ColorLabel.
 */
using System;
using System.Drawing;

namespace ZalteVo
{
	/// <summary>
	/// Renders a rectangle colored by specified color.
	/// The supported cell renderer for this renderer is Color.
	/// </summary>
	public class ColorWithAlphaLabelTreeTableViewRenderer : ColorLabelTreeTableViewRenderer
    {

        #region private members

        /// <summary>
        /// Shared instance returned by ColorLabel, created with bPathEllipses set to false.
        /// </summary>
        private static readonly ITreeTableViewRenderer s_colorLabel = new ColorWithAlphaLabelTreeTableViewRenderer(false);

        /// <summary>
        /// One static brush shared by all drawing calls, used for the swatch outline.
        /// </summary>
        private static Brush blackBrush = new SolidBrush(Color.Black);

        #endregion

        #region public methods

        public ColorWithAlphaLabelTreeTableViewRenderer(bool bPathEllipses) : base (bPathEllipses)
        {

        }
        public override void DrawCell(TreeTableViewNode node, int nModelColumnIndex, System.Drawing.Graphics g)
        {
            if (node == null)
                throw new ArgumentNullException("node");
            if (g == null)
                throw new ArgumentNullException("g");
            TreeTableView treeTableView = node.View;
            if (treeTableView == null)
                throw new ArgumentException("The node is not associated with a view.");

            ColorLabelTreeTableViewRenderer.ICellObjectHelper helper = GetHelperFromObject(node.CellValues[nModelColumnIndex]);

            StringFormat format = _leftFormat;
            Rectangle clipRectangle = node.GetBounds(nModelColumnIndex, CellBoundsPortion.CellLabel);
            // Saved so the finally block can restore the caller's clip, because IntersectClip
            // narrows the clip of the whole Graphics object.
            Region oldClip = g.Clip;

            try
            {
                g.IntersectClip(clipRectangle);

                using (Brush foreBrush = new SolidBrush(treeTableView.ForeColor))
                {
                    Color colorWithoutAlpha = new Color();

                    // Alpha is dropped so a translucent color is painted at full strength; for
                    // example (128, 255, 0, 0) is painted as opaque red.
                    if (helper.Color.A < 255)
                    {
                        colorWithoutAlpha = Color.FromArgb(helper.Color.R, helper.Color.G, helper.Color.B);
                    }
                    else
                    {
                        colorWithoutAlpha = helper.Color;
                    }

                    using (Font myFont = new Font("Tahoma", 12, FontStyle.Bold))
                    {


                        using (Brush bakBrush = new SolidBrush(colorWithoutAlpha))
                        {
                            // The swatch is twice as wide as the cell is high; for a label 20
                            // pixels high, the black rectangle is 33x13 at (X+4, Y+4) and the
                            // color rectangle is 31x11 at (X+5, Y+5), leaving a one-pixel black
                            // border.
                            g.FillRectangle(blackBrush, clipRectangle.X + 4, clipRectangle.Y + 4, clipRectangle.Height * 2 - 7, clipRectangle.Height - 7);
         
                            g.FillRectangle(bakBrush, clipRectangle.X + 5, clipRectangle.Y + 5, clipRectangle.Height * 2 - 9, clipRectangle.Height - 9);
                        }
                    }

                    // The text starts just right of the swatch: X moves right by 2*Height+5 and
                    // Width shrinks by the same amount, which is 45 pixels when Height is 20.
                    clipRectangle.X = clipRectangle.X + clipRectangle.Height * 2 + 5;
                    clipRectangle.Width = clipRectangle.Width - clipRectangle.Height * 2 - 5;
                    string stText = helper.ConvertToString(this);
                    using (Font font = new Font(treeTableView.Font, GetFontStyle(node, nModelColumnIndex)))
                    {
                        g.DrawString(stText, font, foreBrush, clipRectangle, format);
                    }
                }
            }
            finally
            {
                g.Clip = oldClip;
            }
        }

        public override int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, System.Drawing.Graphics g)
        {
    
            // Fixed width, whatever the node, column or text.
            return 220;
        }

        public static ITreeTableViewRenderer ColorLabel
        {
            get { return s_colorLabel; }
        }

        #endregion
    }

}
