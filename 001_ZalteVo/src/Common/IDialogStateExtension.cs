/*
 * Declares a contract for reading and writing extra settings as string-to-string dictionaries.
 */
namespace ZalteVo.Common
{
	using System.Collections.Generic;

	public interface IDialogStateExtension
	{
		Dictionary<string, string> GetAdditionalSettings();
		void SetAdditionalSettings(Dictionary<string, string> settings);
	}
}
