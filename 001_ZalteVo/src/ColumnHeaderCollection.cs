/*
 * Gives read-only access to a TreeTableView's column headers, indexed by model column. Each lookup
 * converts the model index to a view index and reads the view's list of columns sorted by view
 * index. Count and enumeration read that list live, so they follow the view's current columns.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Collections;

namespace ZalteVo
{
	/// <summary>
	/// A group of ColumnHeaders.
	/// </summary>
	public class ColumnHeaderCollection : IEnumerable<System.Windows.Forms.ColumnHeader>
	{
		#region public methods

	    internal ColumnHeaderCollection(TreeTableView treeTableView)
		{
			if (treeTableView == null)
				throw new ArgumentNullException("treeTableView");

			_treeTableView = treeTableView;
		}

        // Enables enumeration..
        public IEnumerator<ColumnHeader> GetEnumerator() 
        {
            // Enumerates by model index from 0 to Count-1, so headers come out in model order
            // rather than display order.
            for (int i = 0; i < Count; i++)
            {
                yield return this[i];
            }
        }

        // Typeless version
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
            {
                yield return this[i];
            }
        }
		#endregion

		#region public properties
		public int Count
		{
			get
			{
				return _treeTableView.ColumnsSortedByViewIndex.Count;
			}
		}

		/// <summary>
		/// Get the column header that is associated to the model column given by the index.
		/// </summary>
		public ColumnHeader this[int modelIndex]
		{
			get
			{
				// The model index is converted to a view position first, because
				// ColumnsSortedByViewIndex is ordered by view index.
				int ViewIndex = _treeTableView.GetViewColumnIndex(modelIndex);
				return _treeTableView.ColumnsSortedByViewIndex[ViewIndex];
			}
		}
		#endregion

		#region private fields
		private TreeTableView _treeTableView = null;
        #endregion
   
    }
}
