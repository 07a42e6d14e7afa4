/*
 * Adds an ImmediateUpdate flag on top of the position-offset editor contract.
 */
namespace ZalteVo
{
	public interface ITreeTableViewEditor3 : ITreeTableViewEditor2, ITreeTableViewEditor
	{
		bool ImmediateUpdate { get; }
	}
}
