/*
 * Computes a line's fold level from its leading indentation. A tab moves to the next multiple of
 * the tab size and a space adds one; each region still open above adds tab size + 1. A line with
 * no non-blank character keeps the previous line's level, unless regions are open above or that
 * level is a non-zero multiple of tab size + 1.
 */
using System;
using _3S.CoDeSys.Utilities;


namespace ZalteVo
{
    public class IndentFoldHandler : IFoldHandler
    {

        #region publication: IFoldHandler
        public int GetFoldLevel(Buffer buffer, int nLine)
        {
            string stText = buffer.GetLineText(nLine);
            int nActualIndent = 0;
            int nIndentSize = buffer.Properties.TabSize;
            bool bFound = false;

            int nIndentedRegionsAbove = buffer.GetOpenRegions(nLine - 1);

            for (int n = 0; n < stText.Length; n++)
                {
                    char ch = stText[n];
                    if (ch == '\t')
                    {
                        // Tab example: an indent of 2 with tab size 4 jumps to 4.
                        nActualIndent += nIndentSize - (nActualIndent
                            % nIndentSize);
                    }
                    else if (ch == ' ')
                    {
                        nActualIndent++;
                    }
                    else
                    {
                        bFound = true;
                    }

                    if (bFound)
                    {
                        break;
                    }
                }

            int nFoldedIndent = (nLine == 0) ? 0 
                                                : buffer.GetFoldLevel(nLine - 1);

            if (bFound || nIndentedRegionsAbove > 0
                || (nFoldedIndent != 0 && (nFoldedIndent %
                (nIndentSize + 1)) == 0))
            {
                // Example: tab size 4, the line "\tx" and one open region give 4 + 1 × 5 = 9.
                return nActualIndent + nIndentedRegionsAbove
                    * (nIndentSize + 1);
            }
            else
            {
                return nFoldedIndent;
            }
        }
        #endregion

    }
}
