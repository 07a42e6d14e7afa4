using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;

namespace ZalteVo.SynEd
{
	/// <summary>
	/// Measures and draws the editor's text in a font given by its handle (from Font.ToHfont),
	/// through System.Drawing, so that it also works where there is no gdi32. Widths and character
	/// positions come from the same layout that draws, so caret and selection meet the painted text.
	/// </summary>
	internal static class TextRenderer
	{
		private static readonly bool s_bMono = Type.GetType("Mono.Runtime") != null;
		private static readonly Dictionary<string, Font> s_fonts = new Dictionary<string, Font>();
		private static readonly StringFormat s_format;

		static TextRenderer()
		{
			s_format = (StringFormat)StringFormat.GenericTypographic.Clone();
			s_format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap;
		}

		public static int GetWidth(Graphics g, IntPtr hFont, string s)
		{
			return (int)Math.Round(g.MeasureString(s, GetFont(hFont), PointF.Empty, s_format).Width);
		}

		/// <summary>
		/// Also gives the x of each character relative to the start of the string.
		/// </summary>
		public static int GetWidth(Graphics g, IntPtr hFont, string s, out int[] positions)
		{
			Font font = GetFont(hFont);
			positions = new int[s.Length];
			// One character always starts at 0; longer strings are measured 32 ranges at a time,
			// the most MeasureCharacterRanges takes.
			for (int i = 1; i < s.Length; i += 32)
			{
				CharacterRange[] ranges = new CharacterRange[Math.Min(32, s.Length - i)];
				for (int j = 0; j < ranges.Length; j++)
				{
					ranges[j] = new CharacterRange(i + j, 1);
				}
				using (StringFormat format = (StringFormat)s_format.Clone())
				{
					format.SetMeasurableCharacterRanges(ranges);
					Region[] regions = g.MeasureCharacterRanges(s, font, new RectangleF(0, 0, 100000, 1000), format);
					for (int j = 0; j < regions.Length; j++)
					{
						positions[i + j] = (int)Math.Round(regions[j].GetBounds(g).X);
						regions[j].Dispose();
					}
				}
			}
			return GetWidth(g, hFont, s);
		}

		/// <summary>
		/// x is the left end of the text, its middle or its right end, as the alignment says.
		/// </summary>
		public static void Draw(Graphics g, int x, int y, Alignment alignment, IntPtr hFont, Color color, string s)
		{
			if (alignment != Alignment.Left)
			{
				int nWidth = GetWidth(g, hFont, s);
				x -= alignment == Alignment.Right ? nWidth : nWidth / 2;
			}
			using (Brush brush = new SolidBrush(color))
			{
				g.DrawString(s, GetFont(hFont), brush, x, y, s_format);
			}
		}

		/// <summary>
		/// The font that the handle describes, one Font kept per description. Under Mono the
		/// handle is the GDI+ font itself, which Font.FromHfont cannot read back, so its
		/// description is read from GDI+.
		/// </summary>
		private static Font GetFont(IntPtr hFont)
		{
			string stName;
			float fSize;
			FontStyle style;
			GraphicsUnit unit;
			if (s_bMono)
			{
				IntPtr family;
				int nStyle, nUnit;
				StringBuilder sbName = new StringBuilder(32);
				GdipGetFamily(hFont, out family);
				GdipGetFamilyName(family, sbName, 0);
				GdipDeleteFontFamily(family);
				GdipGetFontSize(hFont, out fSize);
				GdipGetFontStyle(hFont, out nStyle);
				GdipGetFontUnit(hFont, out nUnit);
				stName = sbName.ToString();
				style = (FontStyle)nStyle;
				unit = (GraphicsUnit)nUnit;
			}
			else
			{
				using (Font font = Font.FromHfont(hFont))
				{
					stName = font.Name;
					fSize = font.Size;
					style = font.Style;
					unit = font.Unit;
				}
			}
			string stKey = stName + "|" + fSize + "|" + style + "|" + unit;
			Font result;
			if (!s_fonts.TryGetValue(stKey, out result))
			{
				result = new Font(stName, fSize, style, unit);
				s_fonts.Add(stKey, result);
			}
			return result;
		}

		[DllImport("gdiplus")]
		private static extern int GdipGetFamily(IntPtr font, out IntPtr family);

		[DllImport("gdiplus", CharSet = CharSet.Unicode)]
		private static extern int GdipGetFamilyName(IntPtr family, StringBuilder name, int language);

		[DllImport("gdiplus")]
		private static extern int GdipDeleteFontFamily(IntPtr family);

		[DllImport("gdiplus")]
		private static extern int GdipGetFontSize(IntPtr font, out float size);

		[DllImport("gdiplus")]
		private static extern int GdipGetFontStyle(IntPtr font, out int style);

		[DllImport("gdiplus")]
		private static extern int GdipGetFontUnit(IntPtr font, out int unit);
	}
}
