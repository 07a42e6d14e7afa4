/*
 * Declares a column editor that starts an edit, accepts it and decides single-click editing.
 */
namespace ZalteVo
{
	using System.Windows.Forms;

	public interface ITreeTableViewEditor
	{
		object AcceptEdit(TreeTableViewNode node, Control control);
		/// <summary>
		/// Returns the control to show, and can report through the ref flag that the edit already
		/// finished.
		/// </summary>
		Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete);
		bool OneClickEdit(TreeTableViewNode node, int nColumnIndex);
	}
}
