/*
 * Receives each token's id, offset and length, with graphics and an inline box.
 */
using System.Drawing;

namespace ZalteVo
{
	public interface ITokenHandler
	{
		void HandleToken(byte nId, int nOffset, int nLength, Graphics g, IInlineTextBox inlineTextBox);
	}
}
