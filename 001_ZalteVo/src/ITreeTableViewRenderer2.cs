/*
 * Extends the renderer contract with a per-cell check for whether a tooltip is needed.
 */
namespace ZalteVo
{
	public interface ITreeTableViewRenderer2 : ITreeTableViewRenderer
	{
		bool NeedsTooltip(TreeTableViewNode node, int nColumnIndex);
	}
}
