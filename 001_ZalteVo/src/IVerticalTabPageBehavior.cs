/*
 * Declares tab page error events using System.IO.ErrorEventHandler, plus the current error text.
 */
namespace ZalteVo
{
	using System.IO;

	public interface IVerticalTabPageBehavior
	{
		event ErrorEventHandler ErrorDetected;
		event ErrorEventHandler ErrorResolved;
		string ErrorText { get; }
	}
}
