/*
 * Panel that paints itself double buffered, doing all painting in the paint message and redrawing
 * fully on every resize.
 */
using System.Windows.Forms;

namespace ZalteVo
{
    internal class DoubleBufferedPanel : Panel
    {
        public DoubleBufferedPanel()
        {
            this.SetStyle(ControlStyles.UserPaint |
                ControlStyles.ResizeRedraw |
                ControlStyles.AllPaintingInWmPaint |
                ControlStyles.OptimizedDoubleBuffer, true);
            this.DoubleBuffered = true;
        }
    }
}
