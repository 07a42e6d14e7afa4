using System;
using _3S.CoDeSys.Utilities;

namespace ZalteVo.SynEd
{
	/// <summary>
	/// Records, per line, how many region markers are open up to and including that line.
	/// </summary>
	public class RegionManager
	{
        public RegionManager(Buffer buffer)
        {
            if (buffer == null)
                throw new ArgumentException("buffer");

            _buffer = buffer;
        }

	    public void Clear()
	    {
            _lineToRegionCache.Clear();
        }

        public int GetOpenRegions(int nLine)
        {
            // Lines missing from the cache report 0.
            int nResult;
		    _lineToRegionCache.TryGetValue(nLine, out nResult);
            return nResult;
        }

	    public void Validate(int nLine)
        {
            Clear();
            int nOpenRegionCount = 0;
            int nLastLine = _buffer.LineCount - 1;
            string stOpenPragmaInDoc = _buffer.GetText(0, _buffer.GetLineStartOffset(nLastLine));
            // This check is case sensitive, while the per-line test lowercases the text first.
            // Lines from the last line onward are never scanned.
            if (!String.IsNullOrEmpty(stOpenPragmaInDoc) && stOpenPragmaInDoc.Contains(_stRegionPragma))
            {
                for (int nCurrentLine = 0; nCurrentLine < nLastLine; nCurrentLine++)
                {
                    string stLineText = _buffer.GetLineText(nCurrentLine);
                    GetOpenRegions(stLineText, ref nOpenRegionCount);
                    _lineToRegionCache[nCurrentLine] = nOpenRegionCount;
                }
            }
        }

	    #region private functions

        private void GetOpenRegions(string stLine, ref int nResult)
		{
            // The open marker is tested first, so a line that contains both markers counts as an
            // opening. Lines "{region", "x", "{endregion" give 1, 1, 0.
            if (stLine.ToLower().Contains(_stRegionPragma))
			    ++nResult;
			else if (stLine.ToLower().Contains(_stEndRegionPragma))
				--nResult;
		}

		#endregion
		
		#region private fields

        private Buffer _buffer;
        private readonly LDictionary<int, int> _lineToRegionCache = new LDictionary<int, int>();
        private readonly string _stRegionPragma = "{region";
        private readonly string _stEndRegionPragma = "{endregion";

		#endregion

	}
}
