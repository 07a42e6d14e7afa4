/*
 * Fallback token marker with no language knowledge: its hooks return neutral answers such as
 * false, null, zero or -1, except ReplaceIntelliSenseToken, which returns true. MarkTokens splits
 * a line into one-character tokens and ends it with an END token. No word separators or break
 * characters are defined.
 */
using System;
using System.Drawing;

using System.Windows.Forms;

namespace ZalteVo
{
    //
    // Just as a fallback token marker.
    //
    class DefaultTokenMarker : ITokenMarker
    {
        #region public methods
        public bool AfterKeyDown(SynEdControl syned, KeyEventArgs e)
	    {
		    return false;
	    }

	    public bool AfterUserInput(SynEdControl control, char ch)
	    {
		    return false;
	    }

	    public string AutoIndent(SynEdControl control, int nLine)
	    {
		    return null;
	    }

	    public bool BeforeUserInput(SynEdControl control, char ch)
	    {
		    return false;
	    }

	    public void FindMatchingBracket(SynEdControl control, int nLine, int nLineOffset,
		    bool bCancelIfTooSlow, out int nBracketOffset, out int nBracketLength)
	    {
            // -1 in both outputs means no matching bracket was found.
            nBracketOffset = -1;
            nBracketLength = -1;
	    }

        public Token FindPreSelectionToken(SynEdControl syned, int nPosition, out int nLineToken)
        {
            nLineToken = 0;
            return null;
        }

        public int GetIndentForLine(SynEdControl control, int nLine)
	    {
		    return 0;
	    }

        public bool OpenIntellisenseOnUserInput(SynEdControl syned)
	    {
		    return false;
	    }

	    public bool QueryContinueQuickTip(SynEdControl syned, int position, ref QuickTipData quickTipData, ref int quickTipPosition)
	    {
		    return false;
	    }

	    public void QueryStartQuickTip(SynEdControl syned, int position)
	    {
	    }

	    public bool ReplaceIntelliSenseToken(SynEdControl control, Token token)
	    {
		    return true;
	    }

	    public Object MarkTokens(Object prevContext, Object currentContext, ITokenHandler tokenHandler,
                                int nLine, String stLine, Graphics graphics, out bool bNextLineRequested)
	    {
		    // Each character becomes its own token: a tab as TAB, other whitespace as WHITESPACE,
		    // and anything else with the fixed id 10; "a\tb" gives 10, TAB and 10 at offsets 0, 1
		    // and 2.
		    for(int i = 0; i < stLine.Length; ++i)
		    {
			    if(stLine[i] == '\t')
				    tokenHandler.HandleToken(Token.TAB, i , 1, graphics, null);
			    else if(Char.IsWhiteSpace(stLine, i))
				    tokenHandler.HandleToken(Token.WHITESPACE, i, 1, graphics, null);
			    else
				    tokenHandler.HandleToken(10, i, 1, graphics, null);
		    }
            // A zero-length END token at the line's length closes the line's token list.
            tokenHandler.HandleToken(Token.END, stLine.Length, 0, graphics, null);
		    // No state carries over between lines, so no further line is requested and the
		    // returned context is null.
		    bNextLineRequested = false;
		    return null;
	    }

	    public string NoWordSep
	    {
		    get { return String.Empty; }
	    }

	    public string WordBreakChars
	    {
		    get { return String.Empty; }
	    }
        #endregion
    }
}
