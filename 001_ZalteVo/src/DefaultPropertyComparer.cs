/*
 * Orders property nodes for sorting. When SortByType is on, nodes are compared by SortFlag and
 * then by name, ignoring case; otherwise they are compared by name alone. Setting SortAscending to
 * false negates the result.
 */
using System;
using System.Diagnostics;

namespace ZalteVo
{
    /// <summary>
    /// A concrete implementation of the IPropertyComparer, also used
    /// by the PropertiesView by default.
    /// </summary>
    public class DefaultPropertyComparer : IPropertyComparer
    {
        #region private fields

        private bool _bSortAscending = true;
        private bool _bSortByType = true;

        #endregion

        #region public methods

        public int Compare(IPropertyNode node0, IPropertyNode node1)
        {
            Debug.Assert(node0 != null);
            Debug.Assert(node1 != null);

            int nResult = 0;
            if (_bSortByType)
            {
                // If either node does not implement IPropertyNode3, -1 is returned at once, which
                // skips the SortAscending check below.
                if (!(node0 is IPropertyNode3) || !(node1 is IPropertyNode3))
                    return -1;

                int nSortFlag0 = ((IPropertyNode3)node0).SortFlag;
                int nSortFlag1 = ((IPropertyNode3)node1).SortFlag;
                // The lower SortFlag sorts first; flags 2 and 1 give 1, so node1 comes first, and
                // equal flags fall back to a case-insensitive name comparison.
                if (nSortFlag0 > nSortFlag1)
                    nResult = 1;
                else if (nSortFlag0 == nSortFlag1)
                    nResult = String.Compare(node0.PropertyItem.Name, node1.PropertyItem.Name, true);
                else
                    nResult = -1;
            }
            else
            {
                IPropertyItem Item1 = node1.PropertyItem;
                IPropertyItem Item0 = node0.PropertyItem;
                Debug.Assert(Item0 != null);
                Debug.Assert(Item1 != null);
                nResult = String.Compare(Item0.Name, Item1.Name, true);
            }

            // String.Compare can return any negative or positive value, and negating it reverses
            // the order for descending sorts.
            if (!_bSortAscending)
                return -nResult;
            return nResult;
        }

        #endregion

        #region public properties

        /// <summary>
        /// Whether comparison should be in ascending order or not
        /// </summary>
        public bool SortAscending
        {
            get { return _bSortAscending; }
            set { _bSortAscending = value; }
        }

        /// <summary>
        /// Whether comparison should sort by group first, or only by name
        /// </summary>
        public bool SortByType
        {
            get { return _bSortByType; }
            set { _bSortByType = value; }
        }

        #endregion
    }
}
