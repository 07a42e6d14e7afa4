/*
 * Draws a table cell's list of float or double fractions as stacked horizontal bars in
 * progressively lighter blue, each with a one-pixel black outline. String cell values are passed
 * on to a shared label renderer instead. Every field is static, and ValueBar hands out one shared
 * instance. The preferred width is a fixed 150 pixels, and the text representation is always
 * empty.
 */
using _3S.CoDeSys.Utilities;
using System;
using System.Drawing;

namespace ZalteVo
{
    /// <summary>
    /// A ValueBarTreeTableViewRenderer renders a value as a green bar.
    /// </summary>
    public class ValueBarTreeTableViewRenderer : ITreeTableViewRenderer
    {
        #region Private_Fields

        private static int _preferredWidth = 150;
        private static int _startIntensity = 200;
        private static Brush blackBrush = new SolidBrush(Color.Black);
        /// <summary>
        /// Shared instance returned by ValueBar. The class keeps no per-instance state, so this one
        /// object can serve every column.
        /// </summary>
        private static ITreeTableViewRenderer s_bar = new ValueBarTreeTableViewRenderer();
        /// <summary>
        /// Strings found in a bar column are drawn through this label renderer rather than as bars.
        /// </summary>
        private static LabelTreeTableViewRenderer s_label = new LabelTreeTableViewRenderer(false);

        #endregion Private_Fields

        #region Public_Methods

        public virtual void DrawCell(TreeTableViewNode node, int nModelColumnIndex, Graphics g)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            object value = node.CellValues[nModelColumnIndex];
            if ((value as string) != null)
            {
                s_label.DrawCell(node, nModelColumnIndex, g);
                return;
            }

            // Any other value, including null or an empty list, leaves the cell blank.
            var values = (value as LList<object>);

            if ((values != null) && (values.Count > 0))
            {
                Rectangle bounds = node.GetBounds(nModelColumnIndex, CellBoundsPortion.CellLabel);
                int width = 0;
                int intensity = _startIntensity;
                // Red and green start at 200 and rise by an equal step per drawn bar, so later
                // bars are lighter. With 5 values the step is 55 / 5 = 11, giving 200, 211, 222,
                // 233 and 244. Because of integer division the step becomes 0 once there are more
                // than 55 values.
                int stepping = (255 - _startIntensity) / values.Count;

                for (int j = 0; j < values.Count; j++)
                {
                    double val = 0;
                    // Entries of any other type keep val at 0, which passes the range check below
                    // and is drawn as a minimum-width bar.
                    if (values[j] is float)
                    {
                        val = (float)values[j];
                    }
                    else if (values[j] is double)
                    {
                        val = (double)values[j];
                    }

                    // Values outside 0..1 are skipped and do not advance the intensity, so the
                    // next drawn bar reuses the same shade.
                    if ((val >= 0f) && (val <= 1f))
                    {
                        // Bar length is that fraction of the label width, minus 8 pixels of
                        // padding. For example, 0.5 of a 100-pixel cell gives 50 - 8 = 42, while
                        // 0.05 gives -3, which is raised to 1.
                        width = (int)(val * bounds.Width) - 8;
                        if (width < 1)
                        { // width zero must be avoided.
                            width = 1;
                        }

                        using (Brush colorBrush = new SolidBrush(Color.FromArgb(intensity, intensity, 255)))
                        {
                            // The black rectangle is one pixel larger on every side than the
                            // colored one, which leaves a one-pixel outline. All bars start at the
                            // same X, so each later bar is painted over the earlier ones.
                            g.FillRectangle(blackBrush, bounds.X + 4, bounds.Y + 4, width + 2, bounds.Height - 7);
                            g.FillRectangle(colorBrush, bounds.X + 5, bounds.Y + 5, width, bounds.Height - 9);
                        }

                        intensity += stepping;
                    }
                }
            }
        }

        public virtual Rectangle GetEditableArea(TreeTableViewNode node, int nModelColumnIndex, Graphics g)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            return node.GetBounds(nModelColumnIndex, CellBoundsPortion.CellLabel);
        }

        public virtual int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            return _preferredWidth;
        }

        public virtual string GetStringRepresentation(TreeTableViewNode node, int nColumnIndex)
        {
            return string.Empty;
        }

        #endregion Public_Methods

        #region Public_Properties

        public static ITreeTableViewRenderer ValueBar
        {
            get { return s_bar; }
        }

        #endregion Public_Properties
    }
}
