/*
 * Adds a callback that is invoked when a dialog closes.
 */
namespace ZalteVo
{
	public interface IPropertyNode5 : IPropertyNode4
	{
		void OnDialogClosed();
	}
}
