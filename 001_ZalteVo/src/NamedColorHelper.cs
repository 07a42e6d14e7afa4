/*
 * Treats a named colour as a plain three-element object array: index 0 holds the Color, 1 the
 * canonical name and 2 the localized name. CreateNamedColor builds such an array, and IsNamedColor
 * checks its length and element types. Every getter and setter runs that check first and throws
 * ArgumentException on failure. Setters change the array in place, so everything holding the same
 * array sees the change. A null localized name falls back to the canonical name, while a null
 * canonical name is rejected.
 */
using System;
using System.ComponentModel.Design;
using System.Drawing;

namespace ZalteVo
{
    /// <summary>
    /// Helper class for creating named colours.
    /// </summary>
    public static class NamedColorHelper
    {
        #region Static Methods

        public static Object[] CreateNamedColor(Color c, String stCanonicalName, String stLocalizedName)
        {
            if (stCanonicalName == null)
            {
                throw new ArgumentNullException("stCanonicalName");
            }
            if (stLocalizedName == null)
            {
                stLocalizedName = stCanonicalName;
            }
            // This element order defines the indices that every other method reads and writes.
            Object[] result = { c, stCanonicalName, stLocalizedName };
            return result;
        }

        public static string GetCanonicalName(Object[] namedColor)
        {
            if (!IsNamedColor(namedColor))
            {
                throw new ArgumentException("Does not represent a valid named color", "namedColor");
            }
            // The cast cannot yield null here because IsNamedColor has already confirmed that
            // index 1 is a string.
            return namedColor[1] as String;
        }

        public static Color GetColor(Object[] namedColor)
        {
            if (!IsNamedColor(namedColor))
            {
                throw new ArgumentException("Does not represent a valid named color", "namedColor");
            }
            return (Color)namedColor[0];
        }

        public static string GetLocalizedName(Object[] namedColor)
        {
            if (!IsNamedColor(namedColor))
            {
                throw new ArgumentException("Does not represent a valid named color", "namedColor");
            }
            return namedColor[2] as String;
        }

        /// <summary>
        /// Overload for untyped values: anything that is not an object array is rejected before the
        /// array check runs.
        /// </summary>
        public static bool IsNamedColor(Object candidate)
        {
            if (candidate == null)
            {
                return false;
            }
            Object[] candidateArray = candidate as Object[];
            if (candidateArray == null)
            {
                return false;
            }
            return IsNamedColor(candidateArray);
        }

        /// <summary>
        /// Requires exactly three elements; a null name fails the is-check, so arrays with null
        /// entries are not named colours.
        /// </summary>
        public static bool IsNamedColor(Object[] candidate)
        {
            if (candidate == null)
            {
                return false;
            }
            if (candidate.Length != 3)
            {
                return false;
            }
            if (!(candidate[0] is Color))
            {
                return false;
            }
            if (!(candidate[1] is String))
            {
                return false;
            }
            return (candidate[2] is String);
        }

        /// <summary>
        /// Replaces only the canonical name; the localized name is kept even if it was originally
        /// copied from the old canonical name.
        /// </summary>
        public static void SetCanonicalName(Object[] namedColor, string stName)
        {
            if (!IsNamedColor(namedColor))
            {
                throw new ArgumentException("Does not represent a valid named color", "namedColor");
            }
            if (stName == null)
            {
                throw new ArgumentNullException("stName");
            }
            namedColor[1] = stName;
        }

        public static void SetColor(Object[] namedColor, Color color)
        {
            if (!IsNamedColor(namedColor))
            {
                throw new ArgumentException("Does not represent a valid named color", "namedColor");
            }
            namedColor[0] = color;
        }

        public static void SetLocalizedName(Object[] namedColor, string stName)
        {
            if (!IsNamedColor(namedColor))
            {
                throw new ArgumentException("Does not represent a valid named color", "namedColor");
            }
            if (stName == null)
            {
                // Passing null resets the localized name to the current canonical name.
                stName = GetCanonicalName(namedColor);
            }
            namedColor[2] = stName;
        }

        #endregion
    }
}
