using System;
using System.Collections;
using System.Drawing;

namespace ZalteVo
{
    /// <summary>
    /// Comparer for colors.
    /// First the hue is compared, then the saturation and at least the brightness.
    /// </summary>
	public class ColorComparer : IComparer
	{
        /// <summary>
        /// Compares two colors regarding first hue, second saturation and third brightness
        /// </summary>
        /// <param name="x">First color</param>
        /// <param name="y">Second color</param>
        /// <returns>
        /// <item> >0: <paramref name="x"/> > <paramref name="y"/> </item>
        /// <item> =0: <paramref name="x"/> == <paramref name="y"/> </item>
        /// <item> &lt;0: <paramref name="x"/> &lt; <paramref name="y"/> </item>
        /// </returns>
		public int Compare(object x, object y)
		{
            Color colX;
            Color colY;

            if (x is Color && y is Color)
            {
                colX = (Color)x;
                colY = (Color)y;
            }
            else
            {
                // Anything other than two Colors is cast to KnownColor; a mixed pair or another
                // type throws InvalidCastException.
                KnownColor kcolY = (KnownColor)y;
                colX = Color.FromKnownColor((KnownColor)x);
                colY = Color.FromKnownColor(kcolY);
            }

            float H1 = colX.GetHue();
            float H2 = colY.GetHue();

            // Hue is 0 to 360; gray shades all have hue 0, so they sort among the reds and are
            // then ordered by saturation and brightness.
            if (H1 != H2)
            {
                return H1.CompareTo(H2);
            }

            float S1 = colX.GetSaturation();
            float S2 = colY.GetSaturation();

            if (S1 == S2)
            {
                float B1 = colX.GetBrightness();
                float B2 = colY.GetBrightness();

                return B1.CompareTo(B2);
            }

            return S1.CompareTo(S2);
		}
	}    
}
