/*
 * Declares a listener that is told when editing begins and ends, and decides about tooltips.
 */
namespace ZalteVo
{
	public interface ITreeTableViewEventListener
	{
		void OnBeginEdit(object sender);
		void OnEndEdit(object sender);
		bool ShallOpenToolTip();
	}
}
