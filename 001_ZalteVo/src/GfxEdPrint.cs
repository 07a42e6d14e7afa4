using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace ZalteVo
{
    /// <summary>
    /// Helper class for printing GfxEdControls
    /// </summary>
    public class GfxEdPrint
    {
        /// <summary>
        /// Holds paging state for one print run; the page grid is computed on the first PrintPage
        /// call and then reused, so a new run needs a new instance.
        /// </summary>
        private GfxEdControl	_control;
        /// <summary>
        /// Rectangle.Empty means "not yet computed"; the first PrintPage fills it.
        /// </summary>
        private Rectangle		_bounds = Rectangle.Empty;
        private int				_nColumnPages = -1;
        /// <summary>
        /// Region of control coordinates printed next; a negative Height marks a new row whose
        /// height must be taken from the next page rectangle.
        /// </summary>
        private Rectangle		_walkingRect = Rectangle.Empty;
		
		public GfxEdPrint(GfxEdControl control)
		{
			if(control == null)
				throw new ArgumentNullException("control");
			_control = control;
		}
		
		/// <summary>
		/// Grows the two points so they enclose every visible cell, recursing into children;
		/// children of a hidden cell are skipped along with it.
		/// </summary>
		private static void CalculateBounds(GfxCellCollection cells, ref Point ptLeftTop, ref Point ptRightBottom)
		{
			Debug.Assert(cells != null);
			foreach(GfxCell cell in cells)
			{
				if(!cell.Visible)
					continue;
				Rectangle	rc = cell.AbsoluteBounds;
				ptLeftTop.X = Math.Min(ptLeftTop.X, rc.Left);
				ptLeftTop.Y = Math.Min(ptLeftTop.Y, rc.Top);
				ptRightBottom.X = Math.Max(ptRightBottom.X, rc.Right);
				ptRightBottom.Y = Math.Max(ptRightBottom.Y, rc.Bottom);
				CalculateBounds(cell.Cells, ref ptLeftTop, ref ptRightBottom);
			}
		}
		/// <summary>
		/// Gets the number of pages needed for printing the content of the graphical editor
		/// </summary>
		/// <param name="firstPageRect">The printable rectangle of the first page</param>
		/// <param name="subsequentPageRect">The printable rectangle of the subsequent pages</param>
		/// <param name="nHorzPages">number of horizontal pages needed</param>
		/// <param name="nVertPages">number of vertical pages needed</param>
		public void GetPageCount(Rectangle firstPageRect, Rectangle subsequentPageRect, out int nHorzPages, out int nVertPages)
		{
			// Starts inverted so the first visible cell sets both corners; with no visible cells
			// the points stay at the int extremes and the subtraction below overflows.
			Point	ptLeftTop = new Point(int.MaxValue, int.MaxValue);
			Point ptRightBottom = new Point(int.MinValue, int.MinValue);
			CalculateBounds(_control.Cells, ref ptLeftTop, ref ptRightBottom);
			// Example: content 2500 wide on 1000-wide pages gives 2500 / 1000 + 1 = 3 columns; an
			// exact multiple still adds one page.
			nHorzPages = (ptRightBottom.X - ptLeftTop.X) / firstPageRect.Width + 1;
			// The first page takes firstPageRect.Height and the rest subsequentPageRect.Height.
			// Example: 2500 high, 1000 first and 800 later gives 1500 / 800 + 2 = 3 rows.
			nVertPages = (ptRightBottom.Y - ptLeftTop.Y < firstPageRect.Height) ? 1 : (ptRightBottom.Y - ptLeftTop.Y - firstPageRect.Height) / subsequentPageRect.Height + 2;
		}

		/// <summary>Initialize the _bounds and _nColumnPages fields</summary>
		private void InitializeMembers(int nPageWidth)
		{
			Point			ptLeftTop = new Point(int.MaxValue, int.MaxValue);
			Point ptRightBottom = new Point(int.MinValue, int.MinValue);
			CalculateBounds(_control.Cells, ref ptLeftTop, ref ptRightBottom);

			_bounds = new Rectangle(ptLeftTop.X, ptLeftTop.Y, ptRightBottom.X - ptLeftTop.X, ptRightBottom.Y - ptLeftTop.Y);
			// Same rounding as GetPageCount: integer division plus one column.
			_nColumnPages = _bounds.Width / nPageWidth + 1;
		}
		
		/// <summary>
		/// Prints the specified page to the specified Graphics instance
		/// </summary>
		/// <param name="g">The Graphics instance to paint to</param>
		/// <param name="pageRect">The Rectangle in which to paint</param>
		/// <param name="consumedHeight">Number of vertical units consumed</param>
		/// <returns>True if there are more pages to paint, false otherwise</returns>
		public bool PrintPage(Graphics g, Rectangle pageRect, out int consumedHeight)
		{
			return PrintPage(g, pageRect, 1.0f, out consumedHeight);
		}
		/// <summary>
		/// Prints the specified page to the specified Graphics instance, using a scale factor
		/// </summary>
		/// <param name="g">The Graphics instance to paint to</param>
		/// <param name="pageRect">The Rectangle in which to paint</param>
		/// <param name="scaleFactor">The scale factor</param>
		/// <param name="nConsumedHeight">Number of vertical units consumed</param>
		/// <returns>True if there are more pages to paint, false otherwise</returns>
		public bool PrintPage(Graphics g, Rectangle pageRect, float scaleFactor, out int nConsumedHeight)
		{
			// The page width of the first call fixes the column count for the whole run.
			if(_bounds == Rectangle.Empty)
				InitializeMembers(pageRect.Width);

			if(_walkingRect == Rectangle.Empty)
				_walkingRect = new Rectangle(0, 0, pageRect.Width, pageRect.Height);
			else if(_walkingRect.Height < 0)
				_walkingRect.Height = pageRect.Height;

			// Shifts the drawing origin so the walking rectangle's top-left, once scaled, lands on
			// the page rectangle's top-left.
			g.TranslateTransform(pageRect.X - _walkingRect.X * scaleFactor, pageRect.Y - _walkingRect.Y * scaleFactor);

			// Clip is set after scaling, so it holds the walking rectangle as it is drawn.
			g.ScaleTransform(scaleFactor, scaleFactor);
			g.SetClip(_walkingRect);
			PaintEventArgs	e = new PaintEventArgs(g, _walkingRect);
			_control.Print(e);
			
			// Steps one page width to the right on the same row.
			_walkingRect = new Rectangle(_walkingRect.Right, _walkingRect.Top, pageRect.Width, _walkingRect.Height);
			if(_bounds.IntersectsWith(_walkingRect))
			{
				nConsumedHeight = pageRect.Height;
				return true;
			}
			else
			{
				// Past the right edge, moves back to the bounds' left edge and down one row; the
				// 200 high probe only tests whether content remains below, and the -1 height makes
				// the next call use the real page height.
				_walkingRect = new Rectangle(_bounds.X, _walkingRect.Bottom, pageRect.Width, 200);
				if(_bounds.IntersectsWith(_walkingRect))
				{
					_walkingRect.Height = -1;
					nConsumedHeight = pageRect.Height;
					return true;
				}
				else
				{
					nConsumedHeight = pageRect.Height;
					return false;
				}
			}
		}
    }
}
