/*
 * An immutable piece of print text, with the Id that indexes Properties.SyntaxStyles and its
 * source line.
 */
using System;

namespace ZalteVo {
	public class SynPrintChunk {
		public readonly string Text;
		public readonly byte Id;
		public readonly int Line;

		public SynPrintChunk(string stText, byte id, int nLine) {
			if(stText == null) {
				throw new ArgumentNullException("stText");
			}

			Text = stText;
			Id = id;
			Line = nLine;
		}
	}
}
