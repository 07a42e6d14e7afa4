/*
 * A movable, resizable, selectable graphics cell drawn as a filled box, with an optional border
 * and a fading shadow along its bottom and right edges. The shadow is painted in the layer below
 * the cell. The fill, the border and the focus rectangle are then painted on top. Selected cells
 * use one fixed fill colour instead of BackColor. SuppressFrame hides both the border and the
 * shadow.
 */
using System.Windows.Forms;
using System.Drawing;

namespace ZalteVo
{
	public class GfxBoxCell : GfxCell
	{
		private bool _bSuppressFrame = false;
		private static readonly int SHADOW_WIDTH = 4;

		public override Size GetPreferredSize(Graphics measurementGraphics)
		{
			return Size;
		}

		protected override void OnPaintBelowCellLayer(PaintEventArgs e)
		{
			base.OnPaintBelowCellLayer(e);

			if (!_bSuppressFrame)
			{
				Color c = ControlPaint.Dark(Selected ? Color.FromArgb(247, 226, 234) : BackColor);

				// Each of the 4 shadow lines moves one pixel further down and right, with alpha
				// 255 - 255*i/4 fading through 255, 192, 128 and 64.
				for (int i = 0; i < SHADOW_WIDTH; i++)
				{
					using (Pen p = new Pen(Color.FromArgb(255 - 255 * i / SHADOW_WIDTH, c)))
					{
						e.Graphics.DrawLine(p, AbsoluteBounds.Left + i, AbsoluteBounds.Bottom + i, AbsoluteBounds.Right + i, AbsoluteBounds.Bottom + i);
						e.Graphics.DrawLine(p, AbsoluteBounds.Right + i, AbsoluteBounds.Top + i, AbsoluteBounds.Right + i, AbsoluteBounds.Bottom + i);
					}
				}
			}
		}

		protected override void OnPaintCellLayer(PaintEventArgs e)
		{
			base.OnPaintCellLayer(e);

			Color b = Selected ? Color.FromArgb(247, 226, 234) : BackColor;
			Color t = ControlPaint.Dark(b);

			using (Brush back = new SolidBrush(b))
			{
				using (Pen border = new Pen(t))
				{
					e.Graphics.FillRectangle(back, AbsoluteBounds);

					if (!_bSuppressFrame)
					{
						e.Graphics.DrawRectangle(border, AbsoluteBounds);
					}
				}
			}

			if (Focused)
			{
				Rectangle r = AbsoluteBounds;
				// Inset by 2 on each side so the focus rectangle sits inside the border.
				r.Inflate(-2, -2);
				ControlPaint.DrawFocusRectangle(e.Graphics, r, t, b);
			}
		}

		public override System.Drawing.Rectangle DisplayRectangle
		{
			get
			{
				// Widened by SHADOW_WIDTH on both axes so the area includes the shadow lines drawn
				// past Right and Bottom.
				return new Rectangle(0, 0, Width + SHADOW_WIDTH, Height + SHADOW_WIDTH);
			}
		}

		public override System.Drawing.Size PreferredSize
		{
			get
			{
				return Size;
			}
		}

		public bool SuppressFrame
		{
			get { return _bSuppressFrame; }
			set
			{
				_bSuppressFrame = value;
			}
		}

		public override bool UserCanMove
		{
			get { return true; }
		}

		public override bool UserCanResize
		{
			get { return true; }
		}

		public override bool UserCanSelect
		{
			get { return true; }
		}
	}
}
