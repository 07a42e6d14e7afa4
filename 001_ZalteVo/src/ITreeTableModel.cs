/*
 * Declares the model behind a tree-table view. Columns are addressed by integer index, and for
 * each one the model reports its name, alignment, editor, renderer and whether it is editable. A
 * sentinel node sits above the visible nodes. There are five change events, and each has a
 * matching Raise method so that callers can fire them through the model.
 */
namespace ZalteVo
{
	using System.Collections;
	using System.Windows.Forms;

	public interface ITreeTableModel
	{
		event TreeTableModelEventHandler Changed;
		event System.EventHandler ColumnsChanged;
		event TreeTableModelEventHandler Inserted;
		event TreeTableModelEventHandler Removed;
		event TreeTableModelEventHandler StructureChanged;
		HorizontalAlignment GetColumnAlignment(int nColumnIndex);
		ITreeTableViewEditor GetColumnEditor(int nColumnIndex);
		string GetColumnName(int nColumnIndex);
		ITreeTableViewRenderer GetColumnRenderer(int nColumnIndex);
		bool IsColumnEditable(int nColumnIndex);
		void RaiseChanged(TreeTableModelEventArgs e);
		void RaiseColumnsChanged();
		void RaiseInserted(TreeTableModelEventArgs e);
		void RaiseRemoved(TreeTableModelEventArgs e);
		void RaiseStructureChanged(TreeTableModelEventArgs e);
		/// <summary>
		/// Takes a starting node, a flag for descending into child nodes, and a non-generic
		/// IComparer that orders nodes.
		/// </summary>
		void Sort(ITreeTableNode rootNode, bool bRecursive, IComparer comparer);
		int ColumnCount { get; }
		ITreeTableNode Sentinel { get; }
	}
}
