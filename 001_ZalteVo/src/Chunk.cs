using System.Drawing;
using TextRenderer = ZalteVo.SynEd.TextRenderer;

namespace ZalteVo
{
    /// <summary>
	/// Chunk represents a formatted token
	/// </summary>
	public class Chunk : Token
	{
	#region Fields
		/// <summary>
		/// Cached backing field for <see cref="Visible">Visible</see> property.
		/// </summary>
		private bool _bVisible;

		/// <summary>
		/// Cached backing field for <see cref="Accessible">Accessible</see> property.
		/// </summary>
		private bool _bAccessible;

		/// <summary>
		/// Cached backing field for <see cref="Style">Style</see> property.
		/// </summary>
		private SyntaxStyle _style;

		/// <summary>
		/// Cached backing field for <see cref="Width">Width</see> property.
		/// </summary>
		private int _nWidth;

		/// <summary>
		/// Width of the inline text box of this chunk.
		/// </summary>
		private int _nInlineTextBoxWidth;

		/// <summary>
		/// The x position of each character.
		/// This array will be
		/// <see langword="null"/> when <see cref="Visible"/> is <see langword="false"/>.
		/// </summary>
		/// <remarks><para>
		/// <see cref="Chunk">Chunk</see> is lazy in this regard and only initializes
		/// and fills this array when necessary.  Initialization and filling of the
		/// contents are both achieved through calls to <see cref="Init">Init</see>.
		/// </para></remarks>
		private int[] _positions;

		/// <summary>
		/// Backing field for <see cref="InlineTextBox">InlineTextBox</see> property.
		/// </summary>
		private IInlineTextBox _inlineTextBox;

		/// <summary>
		/// The left offset of painted chunks.
		/// </summary>
		internal const int LEFT_OFFSET = 5;
	#endregion

	#region Constructors
		/// <summary>
		/// Constructs a new hole-chunk.
		/// </summary>
		/// <param name="nWidth">The width of the hole.</param>
		/// <param name="nOffset">The text offset associated with the hole.</param>
		public Chunk(int nWidth, int nOffset)
			: base(NULL, nOffset, 0)
		{
			// A hole has no text (id NULL, length 0) and stays invisible and not accessible; it
			// only takes up nWidth pixels.
			_nWidth = nWidth;
		}

		/// <summary>
		/// Constructs a new chunk.
		/// </summary>
		/// <param name="nId">The token Id denoting the style for this chunk.</param>
		/// <param name="nOffset">The text offset of the token associated with this chunk.</param>
		/// <param name="nLength">The length of the token associated with this chunk.</param>
		public Chunk(byte nId, int nOffset, int nLength)
			: base(nId, nOffset, nLength)
		{
			_bAccessible = true;
		}
	#endregion

	#region Properties
		/// <summary>
		/// Determines whether this chunk is visible, i.e. whether its actual text
		/// (and not a width "hole") is displayed or not.
		/// </summary>
		public bool Visible
		{
			get { return _bVisible; }
		}

		/// <summary>
		/// Determines whether this chunk is accessible.  The chunk is not accessible
		/// if such a token does not exist at this character offset and, hence, this chunk
		/// needs to be skipped by hit-testing functions and searchesreplaced.
		/// </summary>
		public bool Accessible
		{
			get { return _bAccessible; }
		}

		/// <summary>
		/// The individual style properties.
		/// </summary>
		public SyntaxStyle Style
		{
			get { return _style; }
		}

		/// <summary>
		/// The display width of this chunk in pixels.
		/// </summary>
		public int Width
		{
			get { return _nWidth; }
		}

		/// <summary>
		/// The inline text box of this chunk or <see langword="null"/> if the underlying token
		/// isn't marked with an inline text box.
		/// </summary>
		public IInlineTextBox InlineTextBox
		{
			get { return _inlineTextBox; }
		}
	#endregion

	#region Chunk Methods
		#region OffsetToX
		/// <summary>
		/// Returns the x position of the character at text offset <paramref name="nOffset">nOffset</paramref>.
		/// </summary>
		public int OffsetToX(int nOffset)
		{
			if (!_bVisible)
				return 0;
			// nOffset is relative to the chunk start and must be below its length.
			return _positions[nOffset];
		}
		#endregion

		#region XToOffset
		///<summary>Returns the text offset of the character at pixel position x.</summary>
		///<param name="x">The pixel position for which the offset shall be returned.</param>
		/// <param name="bRound">Determines whether the reported offset shall consider
		/// the half of the character width or not.</param>
		/// <param name="hitInlineTextBox">Returns an inline text box if hit tested
		/// successfully.  If none was hit tested <see langword="null"/> is returned.</param>
		/// <param name="hitInlineTextBoxLeft">Returns the left position of the inline text box
		/// provided it was hit tested successfully.</param>
		/// <param name="hitInlineTextBoxWidth">Returns the width of the inline text box
		/// provided it was hit tested successfully.</param>
		/// <returns>The text offset; -1 if the offset is invalid, i.e. not within the chunk's range.</returns>
		public int XToOffset(int x, bool bRound, out IInlineTextBox hitInlineTextBox, out int hitInlineTextBoxLeft, out int hitInlineTextBoxWidth)
		{
			return XToOffset(x, -1, bRound, out hitInlineTextBox, out hitInlineTextBoxLeft, out hitInlineTextBoxWidth);
		}

		///<summary>Returns the text offset of the character at pixel position x.</summary>
		///<param name="x">The pixel position for which the offset shall be returned.</param>
		/// <param name="nChunkStartX">The actual x position of this chunk (may be multiple left of <paramref name="x"/>).</param>
		/// <param name="bRound">Determines whether the reported offset shall consider
		/// the half of the character width or not.</param>
		/// <param name="hitInlineTextBox">Returns an inline text box if hit tested.  Note that a text
		/// box can only be hit tested if this method was called from within Paint.</param>
		/// <param name="hitInlineTextBoxLeft">Returns the left position of the inline text box
		/// provided one was hit tested.</param>
		/// <param name="hitInlineTextBoxWidth">Returns the width of the inline text box
		/// provided it was hit tested successfully.</param>
		/// <returns>The text offset; -1 if the offset is invalid, i.e. not within the chunk's range.</returns>
		public int XToOffset(int x, int nChunkStartX, bool bRound, out IInlineTextBox hitInlineTextBox, out int hitInlineTextBoxLeft, out int hitInlineTextBoxWidth)
		{
			hitInlineTextBox = null;
			hitInlineTextBoxLeft = 0;
			hitInlineTextBoxWidth = 0;

			if (!_bVisible) 
			{
				// An invisible chunk has no per-character positions, so x snaps to its start, or
				// to its end when rounding and x lies past the middle.
				if (bRound && _nWidth - x < x)
					return _nOffset + _nLength;
				return _nOffset;
			}

			for (int i = 0; i < _nLength; i++)
			{
				int nStartX = _positions[i];
				// The last character ends at the chunk width, which includes any inline text box.
				int nEndX = (i != _nLength - 1) ? _positions[i + 1] : _nWidth;
				if (nEndX <= x)
					continue;

				// Only x values inside the box at the right end of the chunk report a hit; without
				// a known chunk start, the left edge is taken from LEFT_OFFSET.
				if (_inlineTextBox != null && x > _nWidth - _nInlineTextBoxWidth)
				{
					hitInlineTextBox = _inlineTextBox;
					if (nChunkStartX > -1)
					{
						hitInlineTextBoxLeft = nChunkStartX + _nWidth - _nInlineTextBoxWidth;
					}
					else
					{
						hitInlineTextBoxLeft = LEFT_OFFSET + _nWidth - _nInlineTextBoxWidth;
					}
					hitInlineTextBoxWidth = _nInlineTextBoxWidth;
				}

				int nMaxX = nEndX;
				// On the last character the box width is removed from its right edge, so rounding
				// uses the text half only.
				if (i == _positions.Length - 1 && _inlineTextBox != null)
				{
					nMaxX -= _nInlineTextBoxWidth;
				}

				// Rounding picks the next offset once x is past the character's middle. Example:
				// 20..30 with x 26 gives i + 1.
				if (!bRound || nMaxX - x > x - nStartX)
					return _nOffset + i;

				return _nOffset + i + 1;
			}

			return -1;
		}
		#endregion

		#region Init
		/// <summary>
		/// Initializes this chunk.
		/// </summary>
		/// <param name="stText">The text in the synedit control.</param>
		/// <param name="expander">The tab expander callback.</param>
		/// <param name="x">The horizontal pixel position where chunk starts to paint (in absolute terms, i.e. concerned with
		/// possible offsets).</param>
		/// <param name="styles">The syntax colors mapping token ids to styles.</param>
		/// <param name="g">The graphics context used to paint that chunk.</param>
		/// <param name="inlineTextBox">The inline text box or <see langword="null"/> if none
		/// exists.</param>
		public void Init(string stText, ITabExpander expander, int x, SyntaxStyle[] styles, Graphics g, IInlineTextBox inlineTextBox)
		{
			_style = styles[Id];
			_inlineTextBox = inlineTextBox;

			// Draw a tab
			if (_nLength == 1 && stText[_nOffset] == '\t')
			{
				_bVisible = false; // don't draw this token since it's only representing a tab in the text

				// implicitly refreshes the width (Chunk.Width) to display the white space in the chunk
				// (and the simple fact that this tabulator is there; perhaps 4 spaces or 8 or whatever)
				_nWidth = expander.GetNextTabStop(x, _nOffset + _nLength) - x;
			}

			else
			{
				// The regular case: a visible token is represented by this chunk

				_bVisible = true; // we have to draw this token in the text
				_nWidth = TextRenderer.GetWidth(
					g,
					_style.FontHandle,
					stText.Substring(_nOffset, _nLength),
					out _positions);
			}

			if (_inlineTextBox != null)
			{
				_nInlineTextBoxWidth = _inlineTextBox.CalculateWidth(g);
				// The box is appended after the text, so every width-based hit test includes it.
				_nWidth += _nInlineTextBoxWidth;
			}
		}
		#endregion
	#endregion


	#region static Methods
		/// <summary>
		/// Paints all non-hole chunks.
		/// </summary>
		/// <returns>The width of the painted chunks plus the left offset.</returns>
		public static int PaintChunkList(string stText, Chunk chunks, Graphics gfx, int x, int y, int nHeight, Color backgroundColor)
		{
			int nChunkX = LEFT_OFFSET;
			while (chunks != null)
			{
				Chunk chunk = chunks;
				int nByWidth = 0;
				int nByOffset = 0;

				// Coalesce all the chunks which have the same style and horizontal chunk properties
				// and paint them together.  (Performance optimization.)
				while (	chunks != null
					&& chunk.Style == chunks.Style
					&& chunk.Visible == chunks.Visible
					&& chunk.Accessible == chunks.Accessible	)
				{
					nByOffset += chunks.Length;
					nByWidth  += chunks.Width;

					// break the chunk if it has an inline text box and if there are more chunks after that; 
					// the chunk which holds the inline text box shouldn't contain other string parts.
					if (chunks.InlineTextBox != null)
					{
						// A chunk with an inline box ends a run and is never merged with the chunk
						// before it, so the box sits right after its own text.
						chunks = (Chunk)chunks.Next;
						break;
					}

					chunks = (Chunk)chunks.Next;
					if (chunks == null || chunks.InlineTextBox != null)
						break;
				}
				if (chunk.Accessible)
				{
					Color chunkBackground = chunk.Style.BackgroundColor;
					// The background is filled only when its RGB differs from the line's; alpha is
					// ignored.
					if (chunkBackground.R != backgroundColor.R
						|| chunkBackground.G != backgroundColor.G
						|| chunkBackground.B != backgroundColor.B)
					{
						Brush backgroundBrush = chunk.Style.BackgroundBrush;
						gfx.FillRectangle(backgroundBrush, x + nChunkX, y, nByWidth, nHeight);
					}

					if (chunk.Visible)
					{
						string sChunk = stText.Substring(chunk.Offset, nByOffset);

						TextRenderer.Draw(
							gfx, x + nChunkX, y, Alignment.Left,
							chunk.Style.FontHandle,
							chunk.Style.ForegroundColor, sChunk);

						if (chunk.InlineTextBox != null)
						{
							// The width is measured again because nByWidth already includes the
							// box.
							int nChunkWidth = TextRenderer.GetWidth(
								gfx,
								chunk.Style.FontHandle,
								sChunk);

							chunk.InlineTextBox.Paint(gfx, x + nChunkX + nChunkWidth, y, nHeight, backgroundColor);
						}
					}
				}
				// Inaccessible chunks draw nothing but still move x forward by their width.
				nChunkX += nByWidth;
			}

			return nChunkX;
		}

		/// <summary>
		/// Converts a text offset into a pixel x-coordinate.  The string may begin with an offset
		/// toward the left border.
		/// </summary>
		/// <param name="chunks">The first chunk in the chunk list.</param>
		/// <param name="nOffset">The offset for which to retrive the x position.
		/// May be larger than the maximum text offset, but not smaller than <paramref name="chunks">chunks</paramref>
		/// first offset (generally the first character on the line, where <paramref name="chunks">chunks</paramref>
		/// is the first chunk of that line).</param>
		/// <returns>The x coordinate of the character at the text position.</returns>
		public static int OffsetToX(Chunk chunks, int nOffset)
		{ 
			// Offsets past every accessible chunk return the x after the last chunk.
			if (chunks != null && nOffset < chunks.Offset)
				throw new System.ArgumentOutOfRangeException("nOffset");

			int x = LEFT_OFFSET;
			for (; chunks != null; chunks = (Chunk)chunks.Next)
			{
				if (	(chunks.Accessible)
					&&	(nOffset < (chunks.Offset + chunks.Length) ) ) 
				{
					return x + chunks.OffsetToX(nOffset - chunks.Offset);
				}
				x += chunks.Width;
			}

			return x;
		}

		///<summary>Returns the offset of the character at pixel position x.</summary>
		///<param name="chunks">The chunk to retrieve from.</param>
		///<param name="x">The pixel position for which the offset shall be returned.</param>
		///<param name="bRound">Determines whether the reported offset shall consider
		/// the half of the character width or not.</param>
		///<returns>The offset; -1 if the offset is invalid.</returns>
		///<remarks>A click on the last pixel right of the last character
		/// will be mapped to a click on the first pixel left of the
		/// first non-visible character behind our imaginary string.</remarks>
		public static int XToOffset(Chunk chunks, int x, bool bRound)
		{
			IInlineTextBox dummy;
			int dummy2, dummy3;
			return XToOffset(chunks, x, bRound, out dummy, out dummy2, out dummy3);
		}

		///<summary>Returns the offset of the character at pixel position x and, if hit tested,
		/// an inline text box.</summary>
		///<param name="chunks">The chunk to retrieve from.</param>
		///<param name="x">The pixel position for which the offset shall be returned.</param>
		/// <param name="bRound">Determines whether the reported offset shall consider
		/// the half of the character width or not.</param>
		/// <param name="hitInlineTextBox">Returns an inline text box if hit tested
		/// successfully.  If none was hit tested <see langword="null"/> is returned.
		/// Note that a text box can only be hit tested if this method was called
		/// from within Paint.</param>
		/// <param name="hitInlineTextBoxLeft">Returns the left position of the inline text box
		/// provided it was hit tested successfully.</param>
		/// <param name="hitInlineTextBoxWidth">Returns the width of the inline text box
		/// provided it was hit tested successfully.</param>
		///<returns>The offset; -1 if the offset is invalid.</returns>
		///<remarks>A click on the last pixel right of the last character
		/// will be mapped to a click on the first pixel left of the
		/// first non-visible character behind our imaginary string.</remarks>
		public static int XToOffset(Chunk chunks, int x, bool bRound, out IInlineTextBox hitInlineTextBox, out int hitInlineTextBoxLeft, out int hitInlineTextBoxWidth)
		{
			int nChunkX = LEFT_OFFSET;
			for (; chunks != null; chunks = (Chunk)chunks.Next)
			{
				if (chunks.Accessible)
				{
					// Inaccessible chunks are stepped over, so x inside them falls through to the
					// next chunk or returns -1.
					if (x < nChunkX + chunks.Width)
					{
						return chunks.XToOffset(x - nChunkX, nChunkX, bRound, out hitInlineTextBox, out hitInlineTextBoxLeft, out hitInlineTextBoxWidth);
					}
				}
				nChunkX += chunks.Width;
			}

			hitInlineTextBox = null;
			hitInlineTextBoxLeft = 0;
			hitInlineTextBoxWidth = 0;

			return -1;	//no match found
		}
	#endregion
	}
}
