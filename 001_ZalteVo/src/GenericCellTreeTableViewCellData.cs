using System;

namespace ZalteVo
{
    /// <summary>
    /// Abstract class for TreeTableView cell data items with custom comparision method.
    /// </summary>
    public abstract class GenericCellTreeTableViewCellData : IComparable
    {
        /// <summary>
        /// Compares the current cell data item with another cell data item or other object.
        /// </summary>
        /// <param name="obj">A cell data item or other object to compare.</param>
        /// <returns>
        /// A negative integer value if the compared object is greater,
        /// zero or positive if the compared object is smaller or equal.
        /// </returns>
        public abstract int CompareTo(object obj);

        /// <summary>
        /// Type of the cell data item.
        /// </summary>
        public abstract GenericCellDataType Type { get; }
    }
}
