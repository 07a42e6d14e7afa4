/*
 * Rescales the splitter position along with the control, so a fixed panel keeps its size in scaled
 * units after a DPI change; with no fixed panel the base scaling is left as it is.
 */
using System;
using System.Windows.Forms;
namespace ZalteVo
{
    public class SplitContainerDpiAware : SplitContainer
    {
        protected override void ScaleControl(System.Drawing.SizeF factor, BoundsSpecified specified)
        {
            base.ScaleControl(factor, specified);
            if (SplitterDistance == SplitterDistance)
            {
                if (Orientation == Orientation.Vertical)
                {
                    if (FixedPanel == FixedPanel.Panel1)
                    {
                        // For example, a 200-pixel Panel1 at factor 1.5 gets a splitter distance
                        // of 300; for a fixed Panel2 the distance is measured back from the far
                        // edge.
                        SplitterDistance = (int)Math.Round(Panel1.Width * factor.Width);
                    }
                    else if (FixedPanel == FixedPanel.Panel2)
                    {
                        SplitterDistance = Width - (int)Math.Round(Panel2.Width * factor.Width);
                    }
                }
                else
                {
                    if (FixedPanel == FixedPanel.Panel1)
                    {
                        SplitterDistance = (int)Math.Round(Panel1.Height * factor.Height);
                    }
                    else if (FixedPanel == FixedPanel.Panel2)
                    {
                        SplitterDistance = Height - (int)Math.Round(Panel2.Height * factor.Height);
                    }
                }
            }
        }
    }
}
