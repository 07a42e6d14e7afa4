/*
 * Declares a column renderer that draws a cell and reports its editable area, its preferred width
 * and its text form.
 */
namespace ZalteVo
{
	using System.Drawing;

	public interface ITreeTableViewRenderer
	{
		void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g);
		/// <summary>
		/// Receives the Graphics object, so areas and widths can be measured with the current
		/// drawing surface.
		/// </summary>
		Rectangle GetEditableArea(TreeTableViewNode node, int nColumnIndex, Graphics g);
		int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g);
		string GetStringRepresentation(TreeTableViewNode node, int nColumnIndex);
	}
}
