using System.Drawing;

namespace ZalteVo
{
	/// <summary>
	/// Interface used by the ColorItems to get some color-name combinations
	/// </summary>
	public interface IColorItem
	{
		/// <summary>
		/// The color of this item
		/// </summary>
		Color Color
		{
			get;
		}

		/// <summary>
		/// Name of the item
		/// </summary>
		string Name
		{
			get;
		}
	}

	/// <summary>
	/// Color item whose name is built from the RGB values of its color
	/// </summary>
	internal class SimpleColorItem : IColorItem
	{
		/// <summary>
		/// Kept protected so a derived item can build its name from the same colour; the name
		/// ignores the alpha channel.
		/// </summary>
		protected Color _color;

		public SimpleColorItem(Color c)
		{
			_color = c;
		}

		public Color Color
		{
			get { return _color; }
		}

		public virtual string Name
		{
			// Example: a colour with R=255, G=128, B=0 gives the name "(255,128,0)", whatever its
			// alpha is.
			get { return string.Format("({0},{1},{2})", _color.R, _color.G, _color.B); }
		}
	}
}
