/*
 * Bracket-matching helpers for a SynEdControl that hand the work to the control's buffer token
 * marker and return results through out parameters. The fuzzy variant tries the given offset first
 * and then the next character on the same line.
 */
using System;
using _3S.CoDeSys.Utilities;

namespace ZalteVo
{
    public abstract class MyTextUtilities
    {
        #region Package Methods

        protected MyTextUtilities()
        {
        }

        public static void FindMatchingBracket(SynEdControl control, int nLine, int nLineOffset, bool bCancelIfTooSlow, out int nBracketOffset, out int nBracketLength)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }
            control.Buffer.TokenMarker.FindMatchingBracket(control, nLine, nLineOffset, bCancelIfTooSlow, out nBracketOffset, out nBracketLength);
        }

        public static void FindMatchingBracketFuzzy(SynEdControl control, int nLine, int nOffset, bool bCancelIfTooSlow, out int nBracketOffset, out int nBracketLength)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }

            // Preset to -1 so that a negative nOffset, which skips the first search, still leads
            // to the second one.
            nBracketOffset = -1;
            nBracketLength = -1;

            if (nOffset >= 0)
            {
                FindMatchingBracket(control, nLine, nOffset, bCancelIfTooSlow, out nBracketOffset, out nBracketLength);
            }

            // Example: with nOffset 4 on a line of length 10, offset 5 is tried when offset 4 gave
            // no bracket.
            if (nBracketOffset < 0 && nOffset + 1 < control.Buffer.GetLineLength(nLine))
            {
                FindMatchingBracket(control, nLine, nOffset + 1, bCancelIfTooSlow, out nBracketOffset, out nBracketLength);
            }
        }

        #endregion
    }
}
