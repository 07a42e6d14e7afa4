/*
 * Draws a text cell with a solid background and a one-pixel frame in a darker shade of the back
 * color, with the text drawn over both.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ZalteVo
{
    public class GfxFramedTextCell : GfxTextCell
    {

        protected override void OnPaintCellLayer(PaintEventArgs e)
        {
            // The base paint runs first; the fill below covers the background and text it drew
            // inside the bounds, and the text is then drawn again over the frame.
            base.OnPaintCellLayer(e);
            Color darkBackColor = ControlPaint.Dark(BackColor);
            if (_format == null)
            {
                _format = new StringFormat(StringFormat.GenericDefault);
                _format.Alignment = _alignment;
                _format.LineAlignment = StringAlignment.Center;
            }
            using (Brush fontBrush = new SolidBrush(Selected ? Color.Blue : ForeColor))
            {
                using (Brush b = new SolidBrush(BackColor))
                {
                    e.Graphics.FillRectangle(b, AbsoluteBounds);
                }
                using (Pen framePen = new Pen(darkBackColor))
                {
                    e.Graphics.DrawRectangle(framePen, AbsoluteBounds);
                }

                Rectangle rect = AbsoluteBounds;
                rect.Width += 5;

                e.Graphics.DrawString(Text, Font, fontBrush, rect, _format);
            }
        }
    }
}
