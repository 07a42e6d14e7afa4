/*
 * Color list item that shows a named color by its known name and falls back to the base item's
 * name for unnamed colors.
 */
using System.Drawing;

namespace ZalteVo
{
    internal class KnownColorItem : SimpleColorItem
    {
        /// <summary>
        /// Constructs a new KnownColorItem from the color.
        /// </summary>

        public KnownColorItem(Color c) : base(c)
        {

        }

        public override string Name
        {
            get
            {
                if (_color.IsNamedColor)
                {
                    return _color.Name;
                }
                return base.Name;
            }
        }
    }
}
