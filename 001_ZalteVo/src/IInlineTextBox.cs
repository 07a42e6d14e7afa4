using System.Drawing;

namespace ZalteVo
{
	/// <summary>
	/// An interface that lets a word override its NaturalWidth and DrawText methods.
	/// </summary>
	public interface IInlineTextBox
	{
		/// <summary>
		/// Calculate the text's width
		/// </summary>
		/// <param name="gfx">The <see cref="Graphics"/> object to use for printing</param>
		/// <returns>The text's width</returns>
		int CalculateWidth(Graphics gfx);

		/// <summary>
		/// Paints the text
		/// </summary>
		/// <param name="gfx">The <see cref="Graphics"/> object to use for printing</param>
		/// <param name="x">Starting x-coordinate, in pixels</param>
		/// <param name="y">Starting y-coordinate, in pixels</param>
		/// <param name="nHeight">The height in pixels of a text row</param>
		/// <param name="backgroundColor">The background color to use for drawing</param>
		void Paint(Graphics gfx, int x, int y, int nHeight, Color backgroundColor);
	}
}
