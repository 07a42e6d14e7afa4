using System.Drawing;
using System.Windows.Forms;

namespace ZalteVo
{
	/// <summary>
	/// Base of the table cell renderers: the background of a cell, highlighted while its row is
	/// selected, and the frame of the focused cell.
	/// </summary>
	public abstract class BaseTableCellRenderer : ITableCellRenderer
	{
		public abstract void Draw(Graphics g, TableView tableView, int nRow, int nColumn);

		protected virtual Brush GetBackBrush(TableView tableView, int nRow, int nColumn)
		{
			if (tableView.IsSelected(nRow, nColumn))
			{
				return new SolidBrush(ControlPaint.LightLight(SystemColors.Highlight));
			}
			return new SolidBrush(tableView.Cells[nRow, nColumn].BackColor);
		}

		/// <summary>
		/// Null unless the cell has the focus.
		/// </summary>
		protected virtual Pen GetFocusPen(TableView tableView, int nRow, int nColumn)
		{
			return tableView.IsFocused(nRow, nColumn) ? SystemPens.WindowText : null;
		}
	}
}
