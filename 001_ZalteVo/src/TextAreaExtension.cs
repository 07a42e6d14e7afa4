using System.Drawing;

namespace ZalteVo
{
	/// <summary>
	/// Base of the extensions that a <see cref="TextArea"/> or <see cref="Margin"/> paints line by
	/// line in the order of their layers. Each hook does nothing unless overridden.
	/// </summary>
	public abstract class TextAreaExtension
	{
		/// <summary>
		/// Text of the tooltip at x, y, or null when this extension has none there.
		/// </summary>
		public virtual string GetToolTipText(int x, int y)
		{
			return null;
		}

		/// <summary>
		/// Paints a screen line that shows no text line, such as the rows below the text.
		/// </summary>
		public virtual void PaintInvalidLine(Graphics g, int nScreenLine, int y)
		{
		}

		/// <summary>
		/// Paints a screen line of nPhysicalLine; nStart and nEnd are the buffer offsets it shows.
		/// </summary>
		public virtual void PaintValidLine(Graphics g, int nScreenLine, int nPhysicalLine, int nStart, int nEnd, int y)
		{
		}

		/// <summary>
		/// Called when the editor's properties changed, so cached brushes and pens are rebuilt.
		/// </summary>
		public virtual void PropertiesChanged()
		{
		}
	}
}
