/*
 * Token handler that ignores every token it is given, drawing and storing nothing.
 */
using System.Drawing;

namespace ZalteVo
{
	public class DummyTokenHandler : ITokenHandler
	{
		#region ITokenHandler Members

		public void HandleToken( byte nId , int nOffset, int nLength, Graphics g, IInlineTextBox inlineTextBox)
		{
		}

		#endregion
	}
}
