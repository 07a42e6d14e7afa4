/*
 * Language hooks for a SynEdControl that cover word separators, key and character input,
 * indentation, bracket matching, IntelliSense and quick tips. MarkTokens is called per line with
 * the previous and current context objects, passes tokens to an ITokenHandler and returns an
 * object.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ZalteVo
{
	public interface ITokenMarker
	{
		#region Properties

		string NoWordSep { get; }

		string WordBreakChars { get; }

		#endregion

		#region Methods

		bool AfterKeyDown(SynEdControl syned, KeyEventArgs e);

		bool AfterUserInput(SynEdControl control, char ch);

		string AutoIndent(SynEdControl control, int nLine);

		bool BeforeUserInput(SynEdControl control, char ch);

		/// <summary>
		/// Returns the matching bracket's offset and length through the out parameters;
		/// bCancelIfTooSlow allows the search to stop early.
		/// </summary>
		void FindMatchingBracket(SynEdControl control, int nLine, int nLineOffset, bool bCancelIfTooSlow, out int nBracketOffset, out int nBracketLength);

		Token FindPreSelectionToken(SynEdControl syned, int nPosition, out int nLineToken);

		int GetIndentForLine(SynEdControl control, int nLine);

		/// <summary>
		/// The bNextLineRequested out flag tells the caller whether the next line must also be
		/// marked.
		/// </summary>
		object MarkTokens(object prevContext, object currentContext, ITokenHandler tokenHandler, int nLine, string stLine, Graphics graphics, out bool bNextLineRequested);

		bool OpenIntellisenseOnUserInput(SynEdControl syned);

		/// <summary>
		/// Can update the quick tip data and position through its ref arguments, and returns
		/// whether to keep showing the tip.
		/// </summary>
		bool QueryContinueQuickTip(SynEdControl syned, int position, ref QuickTipData quickTipData, ref int quickTipPosition);
		void QueryStartQuickTip(SynEdControl syned, int position);

		bool ReplaceIntelliSenseToken(SynEdControl control, Token token);

		#endregion
	}
}
