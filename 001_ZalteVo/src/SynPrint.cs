/*
 * Prints a range of syntax-coloured chunks over successive pages, resuming each page where the
 * previous one stopped. The constructor fixes the chunks, the style properties and the line range.
 * Each PrintPage call moves the shared index _nChunk forward and draws chunks left to right in
 * their style colours. A row wraps when a chunk would cross the right edge, and a line number is
 * written in the left margin whenever a physical line begins. PrintPage returns true while another
 * page is needed, so callers call it repeatedly on one instance until it returns false.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Security.Permissions;
using System.Windows.Forms;

namespace ZalteVo {
	public class SynPrint {
		#region ---------- Statics ----------
		/// <summary>
		/// Right alignment ends each line number at the drawing point, which is the margin's right
		/// edge.
		/// </summary>
		private static StringFormat SF_MARGIN;

		static SynPrint() {
			SF_MARGIN = new StringFormat(StringFormat.GenericTypographic);
			SF_MARGIN.Alignment = StringAlignment.Far;
		}
		#endregion
		#region ---------- Fields ----------
		private SynPrintChunk[] _chunks;
		private Properties _properties;
		private int _nFromLine;
		private int _nToLine;
		/// <summary>
		/// It starts at _nFromLine and is pre-incremented before drawing, so the first printed
		/// number is _nFromLine + 1.
		/// </summary>
		private int _nLineNumber;
		/// <summary>
		/// Index of the next chunk to print; it persists across PrintPage calls.
		/// </summary>
		private int _nChunk;
		/// <summary>
		/// Starts true so the first printed line gets a number; a line break sets it again.
		/// </summary>
		private bool _bPhysicalLineStarted;
		#endregion

		#region ---------- Construction ----------
		public SynPrint(SynPrintChunk[] chunks, Properties properties, int nFromLine, int nToLine) {
			if(chunks == null) {
				throw new ArgumentNullException("chunks");
			}
			if(properties == null) {
				throw new ArgumentNullException("properties");
			}

			_chunks = chunks;
			_properties = properties;
			_nFromLine = nFromLine;
			_nToLine = nToLine;
			_nLineNumber = _nFromLine;
			_nChunk = 0;
			_bPhysicalLineStarted = true;
		}
		#endregion

		#region ---------- Public Methods ----------
		public bool PrintPage(Graphics g, Rectangle pageRect, out int nConsumedHeight) {
			if(g == null) {
				throw new ArgumentNullException("g");
			}

			int nLineHeight = 0;
			int nMarginWidth = 0;
			int nCharWidth = 0;
			int nTabWidth = 0;

			/* Get mono line height and width */
			using(Font fancyFont = new Font(_properties.Font, _properties.ZoomedFontSize)) {
				// Measuring letters, digits and underscore gives the line height (plus 1) and an
				// average character width, which suits a monospaced font. The tab width is that
				// width times TabSize.
				string stMonoCheck = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789_";
				Size psLine = g.MeasureString(stMonoCheck, fancyFont).ToSize();
				nLineHeight = psLine.Height + 1;
				nCharWidth = psLine.Width / stMonoCheck.Length;
				nTabWidth = nCharWidth * _properties.TabSize;
			}

			/* Get line number margin width */
			using(Font fLineNumber = new Font(_properties.MarginFont, _properties.ZoomedMarginFontSize)) {
				// The margin is as wide as five digits in the margin font.
				nMarginWidth = g.MeasureString("99999", fLineNumber).ToSize().Width;
			}

			/* Define margin, page and caret rectangle */
			Rectangle rectPage = new Rectangle(
				pageRect.X + nMarginWidth + 100,
				pageRect.Y,
				pageRect.Width - nMarginWidth - 100,
				pageRect.Height);

			// The text column starts a further 100 units right of the margin's edge.
			Point ptMargin = new Point(
				pageRect.X + nMarginWidth,
				pageRect.Y);

			Point ptChars = rectPage.Location;


			/* Print chunks */
			while(_nChunk < _chunks.Length) {
				SynPrintChunk chunk = _chunks[_nChunk++];

				// Chunks before _nFromLine are skipped. The first chunk after _nToLine ends
				// printing with false, and _nChunk has already moved past it.
				if(chunk.Line < _nFromLine) {
					continue;
				} else if(chunk.Line > _nToLine) {
					/* No more lines to print */
					nConsumedHeight = ptChars.Y - rectPage.Top;
					return false;
				}

				using(Font fChunk = new Font(_properties.Font, _properties.ZoomedFontSize, _properties.SyntaxStyles[chunk.Id].FontStyle)) {
					using(Brush chunkBrushFg = new SolidBrush(_properties.SyntaxStyles[chunk.Id].ForegroundColor)) {
						using(Brush chunkBrushBg = new SolidBrush(_properties.SyntaxStyles[chunk.Id].BackgroundColor)) {
							/* Calculate chunk width */
							int nChunkWidth = 0;
							// A line-break chunk moves down one row, has zero width, and marks a
							// new physical line.
							if(chunk.Text == "\r" || chunk.Text == "\n" || chunk.Text == "\r\n") {
								ptChars.X = rectPage.X;
								ptChars.Y += nLineHeight;
								ptMargin.Y += nLineHeight;
								_bPhysicalLineStarted = true;
							} else if(chunk.Id != Token.WHITESPACE) {
								// A wrapped row gets no line number because the flag stays false.
								nChunkWidth = g.MeasureString(chunk.Text, fChunk).ToSize().Width;
								if(ptChars.X + nChunkWidth > rectPage.Right) {
									ptChars.X = rectPage.X;
									ptChars.Y += nLineHeight;
									ptMargin.Y += nLineHeight;
								}
							} else {
								// Tab stops are measured from the start of the text column, not
								// from the page edge.
								nChunkWidth = GetWhitespaceWidth(chunk.Text, ptChars.X - rectPage.X, nCharWidth, nTabWidth);
								if(ptChars.X + nChunkWidth > rectPage.Right) {
									ptChars.X = rectPage.X;
									ptChars.Y += nLineHeight;
									ptMargin.Y += nLineHeight;
								}
							}

							/* Detect page bottom crossing */
							if(ptChars.Y + nLineHeight > rectPage.Bottom) {
								// When the row does not fit, the page ends and the chunk is
								// stepped back so the next page prints it. A line break is not
								// stepped back, since the move down has already happened, and its
								// flag stays set so the next page starts with a line number.
								nConsumedHeight = ptChars.Y - rectPage.Top;
								if(chunk.Text != "\r" && chunk.Text != "\n" && chunk.Text != "\r\n") {
									_nChunk--;
								}
								return true;
							}

							if(_bPhysicalLineStarted) {
								using(Font fMargin = new Font(_properties.MarginFont, _properties.ZoomedMarginFontSize)) {
									using(Brush marginBrush = new SolidBrush(_properties.MarginForegroundColor)) {
										using(Brush marginBrushBg = new SolidBrush(_properties.MarginBackgroundColor)) {
											g.FillRectangle(marginBrushBg, pageRect.X, ptMargin.Y, nMarginWidth, nLineHeight);
											g.DrawString((++_nLineNumber).ToString(), fMargin, marginBrush, ptMargin, SF_MARGIN);
											_bPhysicalLineStarted = false;
										}
									}
								}
							}

							/* Print the background and the chunk */
							g.FillRectangle(chunkBrushBg, ptChars.X, ptChars.Y, nChunkWidth, nLineHeight);
							g.DrawString(chunk.Text, fChunk, chunkBrushFg, ptChars.X, ptChars.Y);

							/* Advance point */
							ptChars.X += nChunkWidth;
						}
					}
				}
			}

			// All chunks have been printed, so no further page is needed.
			nConsumedHeight = ptChars.Y - rectPage.Top;
			return false;
		}
		#endregion
		#region ---------- Private Methods ----------
		/// <summary>
		/// Advances x for each character: a space adds one character width, and a tab jumps to the
		/// next multiple of nTabWidth. Example: width 7, tab 28, x 10 and a space then a tab give
		/// 17, then 28, so the width is 18.
		/// </summary>
		private static int GetWhitespaceWidth(string stWhitespace, int x, int nCharWidth, int nTabWidth) {
			int nOfsX = x;

			for(int i = 0; i < stWhitespace.Length; i++) {
				x = stWhitespace[i] == '\t'
					? (x / nTabWidth + 1) * nTabWidth
					: (x + nCharWidth);
			}

			return x - nOfsX;
		}
		#endregion
	}
}
