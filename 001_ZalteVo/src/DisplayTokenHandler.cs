/*
 * Turns tokens into display chunks laid out left to right; Init must run before each line so the x
 * offset restarts at zero with the new text, styles and tab expander.
 */
using System.Drawing;

namespace ZalteVo
{
	public class DisplayTokenHandler : DefaultTokenHandler
	{
		protected ITabExpander _expander;
		protected string _stText;
		protected SyntaxStyle[] _styles;
		protected int _x;

		protected override Chunk CreateToken( byte nId , int nOffset, int nLength, Graphics g, IInlineTextBox inlineTextBox )
		{
			// The END token yields no chunk and leaves the offset unchanged.
			if ( nId == Token.END )
			{
				return null;
			}
			else
			{
				Chunk chunk = new Chunk( nId , nOffset , nLength );
				chunk.Init( _stText , _expander , _x , _styles, g, inlineTextBox );
				// Each chunk starts at the current offset, which then grows by its width: chunks
				// 30 and 12 wide start at 0 and 30.
				_x += chunk.Width;
				return chunk;
			}
		}

		public void Init( string stText , SyntaxStyle[] styles, ITabExpander expander )
		{
			Init();
			_x = 0;
			_styles = styles;
			_stText = stText;
			_expander = expander;
		}

		public Chunk Chunks
		{
			get
			{
				return _firstToken;
			}
		}
	}
}
