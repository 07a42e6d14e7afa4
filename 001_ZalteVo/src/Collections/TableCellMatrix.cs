/*
 * Stores a grid of TableCell references as a list of rows, each row an ArrayList as wide as the
 * shared column count. Adding, inserting or removing a row and replacing a cell through the
 * indexer each raise a before event and an after event through WeakMulticastDelegate fields.
 * Column changes are internal and raise no events. Enumeration copies the non-null cells row by
 * row into a new list. Clear removes rows from the last to the first, so every row removal fires
 * its own pair of events.
 */
using System.Collections;

using Utilities = _3S.CoDeSys.Utilities;

namespace ZalteVo.Collections
{
	public class TableCellMatrix : System.Collections.IEnumerable
	{
		#region Delegates

		public delegate void ChangeHandler(int nRow, int nColumn, TableCell oldCell, TableCell newCell);

		public delegate void InsertHandler(int nRow);

		public delegate void RemoveHandler(int nRow, TableCell[] cells);

		#endregion

		#region Events

		/// <summary>
		/// Raised after the indexer stores a new cell, with row, column, old and new cell.
		/// </summary>
		public event ChangeHandler Changed
		{
			add
			{
				_ehChanged = Utilities.WeakMulticastDelegate.CombineUnique(_ehChanged, value);
			}

			remove
			{
				_ehChanged = Utilities.WeakMulticastDelegate.Remove(_ehChanged, value);
			}
		}

		/// <summary>
		/// Raised before the indexer overwrites a slot, while the old cell is still stored.
		/// </summary>
		public event ChangeHandler Changing
		{
			add
			{
				_ehChanging = Utilities.WeakMulticastDelegate.CombineUnique(_ehChanging, value);
			}

			remove
			{
				_ehChanging = Utilities.WeakMulticastDelegate.Remove(_ehChanging, value);
			}
		}

		/// <summary>
		/// Raised after AddRow or InsertRow with the index the new row now occupies.
		/// </summary>
		public event InsertHandler Inserted
		{
			add
			{
				_ehInserted = Utilities.WeakMulticastDelegate.CombineUnique(_ehInserted, value);
			}

			remove
			{
				_ehInserted = Utilities.WeakMulticastDelegate.Remove(_ehInserted, value);
			}
		}

		/// <summary>
		/// Raised before a row is added, with the index it is about to take.
		/// </summary>
		public event InsertHandler Inserting
		{
			add
			{
				_ehInserting = Utilities.WeakMulticastDelegate.CombineUnique(_ehInserting, value);
			}

			remove
			{
				_ehInserting = Utilities.WeakMulticastDelegate.Remove(_ehInserting, value);
			}
		}

		/// <summary>
		/// Raised after a row is removed, with its former index and a snapshot of its cells.
		/// </summary>
		public event RemoveHandler Removed
		{
			add
			{
				_ehRemoved = Utilities.WeakMulticastDelegate.CombineUnique(_ehRemoved, value);
			}

			remove
			{
				_ehRemoved = Utilities.WeakMulticastDelegate.Remove(_ehRemoved, value);
			}
		}

		/// <summary>
		/// Raised before a row is removed, while the row is still in place.
		/// </summary>
		public event RemoveHandler Removing
		{
			add
			{
				_ehRemoving = Utilities.WeakMulticastDelegate.CombineUnique(_ehRemoving, value);
			}

			remove
			{
				_ehRemoving = Utilities.WeakMulticastDelegate.Remove(_ehRemoving, value);
			}
		}

		#endregion

		#region Fields

		private Utilities.WeakMulticastDelegate _ehChanged;

		private Utilities.WeakMulticastDelegate _ehChanging;

		private Utilities.WeakMulticastDelegate _ehInserted;

		private Utilities.WeakMulticastDelegate _ehInserting;

		private Utilities.WeakMulticastDelegate _ehRemoved;

		private Utilities.WeakMulticastDelegate _ehRemoving;

		/// <summary>
		/// Each element is an ArrayList holding exactly _nColumnCount slots, and empty slots hold
		/// null.
		/// </summary>
		private ArrayList _rows = new ArrayList();

		/// <summary>
		/// Shared width of all rows: new rows start with this many nulls, and column operations
		/// change it together with each row.
		/// </summary>
		private int _nColumnCount;

		#endregion

		#region Properties

		public int RowCount
		{
			get
			{
				return _rows.Count;
			}
		}

		/// <summary>
		/// Row first, then column; an index out of range throws from ArrayList.
		/// </summary>
		public TableCell this[int nRow, int nColumn]
		{
			get
			{
				return (TableCell)((ArrayList)_rows[nRow])[nColumn];
			}

			set
			{
				TableCell oldCell = this[nRow, nColumn];

				// If value matches the stored cell by the != operator, nothing is written and no
				// event fires.
				if (value != oldCell)
				{
					// Changing fires before the write, so its handlers still read oldCell through
					// the indexer.
					OnChanging(nRow, nColumn, oldCell, value);
					((ArrayList)_rows[nRow])[nColumn] = value;
					OnChanged(nRow, nColumn, oldCell, value);
				}
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Appends a null slot to each row and returns the new column count, not the new column's
		/// index: with 3 columns it returns 4, and the new column has index 3.
		/// </summary>
		internal int AddColumn()
		{
			foreach (ArrayList row in _rows)
			{
				row.Add(null);
			}

			_nColumnCount++;
			return _nColumnCount;
		}

		public int AddRow()
		{
			// Built from a TableCell array of _nColumnCount nulls so that the new row matches the
			// current width; with zero columns the row is empty.
			ArrayList row = new ArrayList(new TableCell[_nColumnCount]);
			// Read before the add, so it equals the position the row will take: with 5 rows it is
			// 5.
			int nRow = _rows.Count;
			OnInserting(nRow);
			_rows.Add(row);
			OnInserted(nRow);

			return nRow;
		}

		/// <summary>
		/// Removing from the end keeps the indices of the remaining rows stable; an empty matrix
		/// raises no events.
		/// </summary>
		public void Clear()
		{
			while (_rows.Count > 0)
			{
				RemoveRow(_rows.Count - 1);
			}
		}

		/// <summary>
		/// Scans row by row and returns the first slot whose cell == the argument; on a miss both
		/// outs are -1. Passing null finds the first empty slot.
		/// </summary>
		public bool FindCell(TableCell cell, out int nRow, out int nColumn)
		{
			for (int nRowIndex = 0; nRowIndex < _rows.Count; nRowIndex++)
			{
				for (int nColumnIndex = 0; nColumnIndex < _nColumnCount; nColumnIndex++)
				{
					if (this[nRowIndex, nColumnIndex] == cell)
					{
						nRow = nRowIndex;
						nColumn = nColumnIndex;
						return true;
					}
				}
			}

			nRow = -1;
			nColumn = -1;
			return false;
		}

		/// <summary>
		/// Returns an enumerator over a fresh list of the non-null cells, so later changes to the
		/// matrix do not affect that enumeration.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			ArrayList allCells = new ArrayList();

			IEnumerator rows = _rows.GetEnumerator();
			while (rows.MoveNext())
			{
				foreach (TableCell cell in (ArrayList)rows.Current)
				{
					if (cell != null)
					{
						allCells.Add(cell);
					}
				}
			}

			return allCells.GetEnumerator();
		}

		/// <summary>
		/// Inserts a null at nColumn in each row and shifts later columns right; with no rows only
		/// the count grows.
		/// </summary>
		internal void InsertColumn(int nColumn)
		{
			IEnumerator rows = _rows.GetEnumerator();
			while (rows.MoveNext())
			{
				((ArrayList)rows.Current).Insert(nColumn, null);
			}

			_nColumnCount++;
		}

		/// <summary>
		/// nRow may equal RowCount, which appends the row; both events receive the requested index.
		/// </summary>
		public void InsertRow(int nRow)
		{
			ArrayList row = new ArrayList(new TableCell[_nColumnCount]);
			OnInserting(nRow);
			_rows.Insert(nRow, row);
			OnInserted(nRow);
		}

		/// <summary>
		/// Packs the arguments in the ChangeHandler parameter order and passes them to the
		/// delegate's Invoke; the other On methods follow the same pattern for their handler types.
		/// </summary>
		protected virtual void OnChanged(int nRow, int nColumn, TableCell oldCell, TableCell newCell)
		{
			if (_ehChanged != null)
			{
				object[] args = new object[] { nRow, nColumn, oldCell, newCell };
				_ehChanged.Invoke(args);
			}
		}

		protected virtual void OnChanging(int nRow, int nColumn, TableCell oldCell, TableCell newCell)
		{
			if (_ehChanging != null)
			{
				object[] args = new object[] { nRow, nColumn, oldCell, newCell };
				_ehChanging.Invoke(args);
			}
		}

		protected virtual void OnInserted(int nRow)
		{
			if (_ehInserted != null)
			{
				object[] args = new object[] { nRow };
				_ehInserted.Invoke(args);
			}
		}

		protected virtual void OnInserting(int nRow)
		{
			if (_ehInserting != null)
			{
				object[] args = new object[] { nRow };
				_ehInserting.Invoke(args);
			}
		}

		protected virtual void OnRemoved(int nRow, TableCell[] cells)
		{
			if (_ehRemoved != null)
			{
				object[] args = new object[] { nRow, cells };
				_ehRemoved.Invoke(args);
			}
		}

		protected virtual void OnRemoving(int nRow, TableCell[] cells)
		{
			if (_ehRemoving != null)
			{
				object[] args = new object[] { nRow, cells };
				_ehRemoving.Invoke(args);
			}
		}

		/// <summary>
		/// Drops column nColumn from each row and shifts later columns left; no events fire.
		/// </summary>
		internal void RemoveColumn(int nColumn)
		{
			IEnumerator rows = _rows.GetEnumerator();
			while (rows.MoveNext())
			{
				((ArrayList)rows.Current).RemoveAt(nColumn);
			}

			_nColumnCount--;
		}

		public void RemoveRow(int nRow)
		{
			// Copies the row's cells before removal so that Removing and Removed both receive the
			// same cells.
			TableCell[] cells = new TableCell[_nColumnCount];
			for (int nColumnIndex = 0; nColumnIndex < _nColumnCount; nColumnIndex++)
			{
				cells[nColumnIndex] = this[nRow, nColumnIndex];
			}

			OnRemoving(nRow, cells);
			_rows.RemoveAt(nRow);
			OnRemoved(nRow, cells);
		}

		#endregion
	}
}
