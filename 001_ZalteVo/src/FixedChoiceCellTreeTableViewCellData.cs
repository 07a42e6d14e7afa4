/*
 * Cell data for a fixed-choice cell: a copied list of choices plus the index of the selected one,
 * reported as GenericCellDataType.FixedChoice. Its text is the selected item's ToString, and
 * sorting compares those texts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using _3S.CoDeSys.Utilities;

namespace ZalteVo
{
    public class FixedChoiceCellTreeTableViewCellData : GenericCellTreeTableViewCellData
    {
        public FixedChoiceCellTreeTableViewCellData(int selection, ICollection items)
        {
            _selection = selection;
            // items must not be null; its elements are copied, so later changes to the passed
            // collection do not reach this instance.
            _items.Capacity = items.Count;

            foreach (object o in items)
            {
                _items.Add(o);
            }
        }

        public override int CompareTo(object obj)
        {
            // Orders by display text, not by index; obj must be non-null.
            return ToString().CompareTo(obj.ToString());
        }

        public override string ToString()
        {
            string stToString;

            // A negative selection, or any exception from the lookup, yields an empty string.
            if (_selection >= 0)
            {
                try
                {
                    stToString = _items[_selection].ToString();
                }
                catch
                {
                    stToString = string.Empty;
                }
            }
            else
            {
                stToString = string.Empty;
            }

            return stToString;
        }

        public IList Items
        {
            get
            {
                return _items;
            }
        }

        public int Selection
        {
            get
            {
                return _selection;
            }
        }

        public override GenericCellDataType Type
        {
            get
            {
                return GenericCellDataType.FixedChoice;
            }
        }

        LList<object> _items = new LList<object>();
        int _selection;
    }
}
