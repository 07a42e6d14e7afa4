/*
 * Paints a table cell that shows a boolean value as one of two bitmaps. Both bitmaps are loaded
 * once in the constructor from embedded resources. Each image is placed by the alignment chosen at
 * construction and drawn over the background and focus frame that the base renderer supplies.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using _3S.CoDeSys.UtilitiesContrib;

namespace ZalteVo
{
	public class ToggleTableCellRenderer : BaseTableCellRenderer
	{
		private HorizontalAlignment	_alignment;
		private Bitmap				_checkedBitmap;
		private Bitmap				_uncheckedBitmap;
	#region ctor
		public ToggleTableCellRenderer(HorizontalAlignment alignment)
		{
			_alignment = alignment;
			_checkedBitmap = ResourceHelper.LoadBitmap(GetType(), "ZalteVo.Images.Checked.bmp", Point.Empty);
			_uncheckedBitmap = ResourceHelper.LoadBitmap(GetType(), "ZalteVo.Images.Unchecked.bmp", Point.Empty);
		}
	#endregion
	
	#region BaseTableCellRenderer implementation
		public override void Draw(Graphics g, TableView tableView, int nRow, int nColumn)
		{	
			TableCell	cell	= tableView.Cells[nRow, nColumn];
			Rectangle r = tableView.GetCellBounds(nRow, nColumn);

			// A null cell gets nothing drawn, not even a background; a null value gets the
			// background and focus frame but no image.
			if(cell != null)
			{
				object value = cell.Value;
				Brush backBrush = GetBackBrush(tableView, nRow, nColumn);
				Pen focusPen = GetFocusPen(tableView, nRow, nColumn);
				g.FillRectangle(backBrush, r);

				if (focusPen!=null)
				{
					// Width and height shrink by one because DrawRectangle draws one pixel past
					// the given size, which keeps the frame inside the cell.
					g.DrawRectangle(focusPen, r.X, r.Y, r.Width-1, r.Height-1);
				}

				if(value != null)
				{
					try 
					{
						int		x	= 0;
						// A value that is not a bool throws here, and the catch below writes the
						// exception message in red in place of an image.
						Image	img	= (bool)value? _checkedBitmap: _uncheckedBitmap;
						int		w	= img.Width;
						int		h	= img.Height;
						// Centers vertically: with Top 10, Bottom 30 and a 12-pixel image, y is
						// (10 + 30 - 12) / 2 = 14.
						int		y	= (r.Top + r.Bottom - h) / 2;

						switch(_alignment)
						{
							case HorizontalAlignment.Right:
							x = r.Right - w - 2;
						break;
						case HorizontalAlignment.Center:
							x = (r.Left + r.Right - w) / 2;
						break;
						// Left and any other alignment land here, with the same 2-pixel inset that
						// Right uses.
						default:
							x = r.Left + 2;
						break;
						}
						
						g.DrawImageUnscaled(img, x, y);
					} 
					catch (Exception exc) 
					{
						g.DrawString(exc.Message, tableView.Font, Brushes.Red, r);
					}
				}
			}
		}
	#endregion
	}
}
