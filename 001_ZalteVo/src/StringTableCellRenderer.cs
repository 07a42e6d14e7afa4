/*
 * Renders cells whose values are strings, passing the alignment to the base renderer.
 */
using System.Windows.Forms;

namespace ZalteVo
{
    public class StringTableCellRenderer : StringBaseTableCellRenderer
    {
        #region Construction and Destruction

        public StringTableCellRenderer(HorizontalAlignment alignment) 
            : base(alignment)
        {}  

        #endregion
        
        #region Overridden members

        protected override string ConvertValue(object value)
        {
            // A non-string value throws here, and the base Draw shows that message in red.
            return (string) value;
        }

        #endregion
    }
}
