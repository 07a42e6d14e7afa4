/*
 * Null-object color item: reports Color.Empty and an empty name, holding no state of its own.
 */
using System.Drawing;

namespace ZalteVo
{
    /// <summary>
    /// Summary description for UnknownColorItem.
    /// </summary>
    internal sealed class UnknownColorItem : IColorItem
    {

        internal UnknownColorItem()
        {
        }

        public Color Color => Color.Empty;

        public string Name => string.Empty;
    }
}
