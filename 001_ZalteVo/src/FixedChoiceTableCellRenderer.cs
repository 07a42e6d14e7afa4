/*
 * Renders an int cell value as the string at that index in a copied list of choices; with items
 * Off and On, a value of 1 shows On.
 */
using System.Collections;
using System.Collections.Specialized;

namespace ZalteVo
{
    public class FixedChoiceTableCellRenderer : StringBaseTableCellRenderer
    {
        public FixedChoiceTableCellRenderer(ICollection itemList, System.Windows.Forms.HorizontalAlignment alignment)
            :
            base(alignment)
        {
            _itemList = new StringCollection();

            foreach (string stItem in itemList)
            {
                _itemList.Add(stItem);
            }
        }

        protected override string ConvertValue(object value)
        {
            // value must be a boxed int within the list.
            return _itemList[(int)value];
        }

        StringCollection _itemList;
    }
}
