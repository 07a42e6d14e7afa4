/*
 * Displays an int cell value as the base renderer's text for the item at that index in a copied
 * item list.
 */
using System;
using System.Collections;
using _3S.CoDeSys.Utilities;

namespace ZalteVo
{
    public class FixedChoiceTreeTableViewRenderer : LabelTreeTableViewRenderer
    {
        public FixedChoiceTreeTableViewRenderer(ICollection items)
            :
            base(false)
        {
            _items = new LList<object>();
            _items.Capacity = items.Count;

            foreach (object o in items)
            {
                _items.Add(o);
            }
        }

        protected override string ConvertToString(object value)
        {
            // Non-int or out-of-range values give null: with three items, 1 yields the second
            // item's text and 3 yields null.
            if (value is int && (int)value >= 0 && (int)value < _items.Count)
            {
                return base.ConvertToString(_items[(int)value]);
            }

            return null;
        }

        LList<object> _items;
    }
}
