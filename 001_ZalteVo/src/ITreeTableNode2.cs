/*
 * Extends the node contract with per-column tooltip text.
 */
namespace ZalteVo
{
	public interface ITreeTableNode2 : ITreeTableNode
	{
		string GetToolTipText(int nColumnIndex);
	}
}
