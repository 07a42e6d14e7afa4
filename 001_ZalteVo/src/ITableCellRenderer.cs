/*
 * Draws the cell at a given row and column of a TableView.
 */
using System.Drawing;

namespace ZalteVo
{
	public interface ITableCellRenderer
	{
		#region Methods

		void Draw(Graphics g, TableView tableView, int nRow, int nColumn);

		#endregion
	}
}
