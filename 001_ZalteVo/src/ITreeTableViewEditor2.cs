/*
 * Extends the editor contract with reading and setting a position offset on its control.
 */
namespace ZalteVo
{
	using System.Windows.Forms;

	public interface ITreeTableViewEditor2 : ITreeTableViewEditor
	{
		long GetPositionOffset(Control control);
		void SetPositionOffset(long lPositionOffset, Control control);
	}
}
