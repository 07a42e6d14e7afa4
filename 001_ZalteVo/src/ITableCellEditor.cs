/*
 * Edits a table cell: BeginEdit returns a control and can set bEditComplete through its ref
 * argument, and AcceptEdit takes that control back and returns a value.
 */
using System.Windows.Forms;

namespace ZalteVo
{
	public interface ITableCellEditor
	{
		#region Properties

		bool OneClickEdit { get; }

		#endregion

		#region Methods

		object AcceptEdit(TableView tableView, int nRow, int nColumn, Control control);

		Control BeginEdit(TableView tableView, int nRow, int nColumn, ref bool bEditComplete);

		#endregion
	}
}
