/*
 * Extends a detail-view ListView so that it draws the cells of an attached TableView over its rows
 * and tracks a focused column next to the list's focused row, which gives it cell-level focus.
 * SetTableView attaches the table; without one, painting and key handling add nothing, and a mouse
 * click only clears the focus column. Left and Right move the focus column, and F2 or Space start
 * editing the focused cell. Mouse down picks a cell and may record it as pending, and mouse up
 * starts editing only for a pending cell. Painting works out the rows and columns touched by the
 * clip rectangle, hands each cell to a renderer, and then draws grid lines if they are on.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Reflection;
using _3S.CoDeSys.PInvoke;

namespace ZalteVo
{
	public class ListViewEx : ListView
	{
		/// <summary>
		/// Supplies cells, columns, bounds and editing. It is null until SetTableView is called,
		/// and most members check it before use.
		/// </summary>
		private TableView _tableView;
		private System.ComponentModel.Container components;
        /// <summary>
        /// Column index of the focused cell, or -1 for none. It is combined with FocusedItem's row
        /// to form the focused cell.
        /// </summary>
        private int _nFocusColumn = -1;
		/// <summary>
		/// Cell recorded by OnMouseDown for OnMouseUp to edit. Both indices are -1 when no edit is
		/// pending.
		/// </summary>
		private int _nPendingColumn = -1;
		private int _nPendingRow = -1;
		/// <summary>
		/// Holds the inner control once it is found, so the paint forwarding is attached only once
		/// even if the handle is created again.
		/// </summary>
		private Control _itemControl;

		public ListViewEx()
		{
			InitializeComponent();
			View = View.Details;
			// These styles make the control paint itself, double buffered, so OnPaint's cell
			// drawing is not overdrawn by native painting.
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.UserPaint, true);
		}

		protected override void Dispose( bool disposing )
		{
			if(disposing && (components != null)) 
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			// Under Mono the rows are painted by the list view's item control: the cells are painted over them.
			FieldInfo itemControl = typeof(ListView).GetField("item_control", BindingFlags.NonPublic | BindingFlags.Instance);
			// GetField returns null when ListView has no such field, and then nothing is hooked.
			if (itemControl != null && _itemControl == null)
			{
				_itemControl = (Control)itemControl.GetValue(this);
				// Routes the inner control's paint into this OnPaint, so the cells are drawn on
				// the surface that shows the rows.
				_itemControl.Paint += (sender, pe) => OnPaint(pe);
			}
		}

		private void DrawCell(PaintEventArgs e, int nRow, int nColumn)
		{
			TableCell cell = _tableView.Cells[nRow, nColumn];
			// A cell's own renderer takes priority. A null cell falls back to its column's
			// renderer, and with neither renderer nothing is drawn.
			ITableCellRenderer renderer = cell != null ? cell.EffectiveRenderer : _tableView.Columns[nColumn].EffectiveRenderer;
			if (renderer != null)
			{
				renderer.Draw(e.Graphics, _tableView, nRow, nColumn);
			}
		}

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}

		public bool IsFocused(int nRow, int nColumn)
		{
			if (FocusedItem == null)
				return false;
			// A cell is focused only when its row is the list's focused row and its column equals
			// _nFocusColumn.
			return FocusedItem.Index == nRow && nColumn == _nFocusColumn;
		}

		public bool IsSelected(int nRow, int nColumn)
		{
			// Selection is per row: every column of a selected row reports as selected.
			return SelectedIndices.IndexOf(nRow) >= 0;
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);

			if (_tableView != null)
			{
				bool bRepaint = false;
				switch(e.KeyCode)
				{
					case Keys.F2:
					case Keys.Space:
						if (FocusedItem != null)
						{
							int nRow = FocusedItem.Index;
							// Editing starts only when both a row and a column are focused. With a
							// focus column of -1 the key does nothing here.
							if (nRow >= 0 && _nFocusColumn >= 0)
							{
								_tableView.BeginEdit(nRow, _nFocusColumn);
							}
						}
						break;
					case Keys.Left:
						// Keeps the focus column within 0 to Columns.Count - 1. At an edge the key
						// is not marked handled.
						if (_nFocusColumn > 0)
						{
							--_nFocusColumn;
							bRepaint = true;
							e.Handled = true;
						}
						break;
					case Keys.Right:
						if (_nFocusColumn < _tableView.Columns.Count - 1)
						{
							// From -1, Right moves the focus to column 0 if the table has any
							// columns.
							++_nFocusColumn;
							bRepaint = true;
							e.Handled = true;
						}
						break;
				}
				if (bRepaint)
				{
					// After a move, the cell is scrolled into view and only the focused row is
					// repainted. Without a focused item the whole control is repainted.
					if (FocusedItem != null)
					{
						int nRow = FocusedItem.Index;
						if (_nFocusColumn >= 0)
						{
						ScrollToCell(nRow, _nFocusColumn);
						}
						Rectangle bounds = GetItemRect(nRow, ItemBoundsPortion.Entire);
						Invalidate(bounds);
					}
					else
					{
						Invalidate();
					}
				}
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			// Clears any pending cell first, so an older press can never start an edit on a later
			// mouse up.
			_nPendingRow = -1;
			_nPendingColumn = -1;
			if (_tableView != null)
			{
				int nRow;
				int nColumn;
				if (!_tableView.GetCellAt(e.X, e.Y, out nRow, out nColumn))
				{
					// A click outside every cell drops column focus and ends any edit without
					// committing.
					_nFocusColumn = -1;
					_tableView.EndEdit(false);
				}
				else
				{
					int nOldFocusColumn = _nFocusColumn;
					_nFocusColumn = nColumn;
					ScrollToCell(nRow, nColumn);
					// IsFocused is given the old column because _nFocusColumn already holds the
					// new one. A left click on the cell that was already focused therefore becomes
					// a pending edit.
					if (IsFocused(nRow, nOldFocusColumn) && e.Button == MouseButtons.Left)
					{
						// Do not EndEdit here!
						// This would intercept a subsequent double click event
						_nPendingRow = nRow;
						_nPendingColumn = nColumn;
					}
					else
					{
						// Clicking a different cell ends the current edit. The new cell becomes
						// pending only if the table allows one-click editing there.
						_tableView.EndEdit(false);

						if (nRow < _tableView.Cells.RowCount && nColumn < _tableView.Columns.Count)     // prevent exception if table has no cells
						{
							if (_tableView.AllowOneClickEdit(nRow, nColumn))
							{
								_nPendingRow = nRow;
								_nPendingColumn = nColumn;
							}
						}
					}
					// Repaints everything only when the focus column changed.
					if (_nFocusColumn != nOldFocusColumn)
					{
						Invalidate();
					}
				}
			}
			else
			{
				_nFocusColumn = -1;
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			// Starts the edit recorded by OnMouseDown, then clears it, so one press-release gives
			// at most one edit.
			if (_tableView != null && _nPendingRow != -1 && _nPendingColumn != -1)
			{
				_tableView.BeginEdit(_nPendingRow, _nPendingColumn);
				_nPendingRow = -1;
				_nPendingColumn = -1;
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			if (_tableView != null)
			{
                // Header widths are brought up to date before any cell bounds are read below.
                _tableView.UpdateColumnHeaderWidths();
				int nCellRow;
				int nCellColumn;
				int nRowHeight = 0;
				// The row height comes from cell [0,0]. It stays 0 when the table is empty or that
				// cell is null.
				if (_tableView.Columns.Count > 0 && _tableView.Cells.RowCount > 0)
				{
					TableCell tableCell = _tableView.Cells[0, 0];
					if (tableCell != null)
					{
						nRowHeight = tableCell.Bounds.Height;
					}
				}
				int nStartRow = (TopItem != null) ? TopItem.Index : 0;
				int nStartColumn = 0;
				int nEndRow;
				if (nRowHeight != 0)
				{
					// Sets the default row range from the top item. Example: top item 10, Height
					// 200, row height 20 gives rows 10 to 21.
					nEndRow = nStartRow + (Height / nRowHeight) + 1;
				}
				else
				{
					nEndRow = nStartRow;
				}
				int nEndColumn = _tableView.Columns.Count - 1;

				// Cells found under the clip's corners replace the defaults. Right - 1 and Bottom
				// - 1 are used because those edges are exclusive.
				if (_tableView.GetCellAt(e.ClipRectangle.Left, e.ClipRectangle.Top, out nCellRow, out nCellColumn))
				{
					nStartRow = nCellRow;
					nStartColumn = nCellColumn;
				}
				if (_tableView.GetCellAt(e.ClipRectangle.Right - 1, e.ClipRectangle.Bottom - 1, out nCellRow, out nCellColumn))
				{
					nEndRow = nCellRow;
					nEndColumn = nCellColumn;
				}

				nStartRow = Math.Max(nStartRow, 0);
				nStartColumn = Math.Max(nStartColumn, 0);
				// Clamps the range to existing rows and columns. An empty table gives nEndRow =
				// -1, so both loops are skipped.
				nEndRow = Math.Min(nEndRow, _tableView.Cells.RowCount - 1);
				nEndColumn = Math.Min(nEndColumn, _tableView.Columns.Count - 1);

				for (int nRow = nStartRow; nRow <= nEndRow; ++nRow)
				{
					for (int nColumn = nStartColumn; nColumn <= nEndColumn; ++nColumn)
					{
						DrawCell(e, nRow, nColumn);
					}
				}

				// Draws a horizontal line at the top of each row plus the bottom of the last row.
				// Vertical lines come from row 0's column bounds, so they need at least one row.
				if (GridLines)
				{
					for (int nRow = nStartRow; nRow <= nEndRow; ++nRow)
					{
						Rectangle bounds = _tableView.GetCellBounds(nRow, 0);
						e.Graphics.DrawLine(SystemPens.Control, 0, bounds.Top, Width, bounds.Top);
						if (nRow == nEndRow)
						{
							e.Graphics.DrawLine(SystemPens.Control, 0, bounds.Bottom, Width, bounds.Bottom);
						}
					}

					if (_tableView.Cells.RowCount > 0)
					{
						for (int nColumn = nStartColumn; nColumn <= nEndColumn; ++nColumn)
						{
							Rectangle bounds = _tableView.GetCellBounds(0, nColumn);
							e.Graphics.DrawLine(SystemPens.Control, bounds.Left, 0, bounds.Left, Height);
							if (nColumn == nEndColumn)
							{
								e.Graphics.DrawLine(SystemPens.Control, bounds.Right, 0, bounds.Right, Height);
							}
						}
					}
				}
			}
		}

		protected override void OnSelectedIndexChanged(EventArgs e)
		{
			base.OnSelectedIndexChanged(e);
			// Repaints the whole control on every selection change so the painted cells are
			// redrawn.
			Invalidate();
		}

		public void ScrollToCell(int nRow, int nColumn)
		{
			if (_tableView == null)
				return;

			// Returns without scrolling when there is no table or it is empty.
			if (_tableView.Columns.Count == 0 || _tableView.Cells.RowCount == 0)
				return;

			EnsureVisible(nRow);

			// checking the bounds is not necessary
			Rectangle bounds = _tableView.GetCellBounds(nRow, nColumn);
			int nLeft = bounds.Left;
			int nRight = bounds.Right;

			// A negative left edge is sent as a leftward scroll of that many pixels, cast to uint.
			if (nLeft < 0)
			{
				User32.SendMessage(Handle, (int)LVM.SCROLL, (uint)nLeft, 0);
			}
			// Example: Width 300, scroll bar width 17 and cell right edge 320 give a scroll of 320
			// - 300 + 17 + 1 = 38 pixels.
			if (nRight > this.Width - SystemInformation.VerticalScrollBarWidth - 1)
			{
				User32.SendMessage(Handle, (int)LVM.SCROLL, (uint)(nRight - this.Width + SystemInformation.VerticalScrollBarWidth + 1), 0);
			}
		}

		public void SetTableView(TableView tableView)
		{
			_tableView = tableView;
		}

		public TableCell FocusedCell
		{
			set
			{
				// Clears the old focus first, so assigning null leaves no focused cell.
				if (FocusedItem != null)
				{
					FocusedItem.Focused = false;
                    _nFocusColumn = -1;
				}
				if (value != null)
				{
					Items[value.Row].Focused = true;
					_nFocusColumn = value.Column;
				}
			}
			get
			{
                // Returns null unless a row, a table and a focus column are all present.
                if (FocusedItem != null && _tableView != null && FocusedItem.Index >= 0 && _nFocusColumn >= 0)
                {
                    return _tableView.Cells[FocusedItem.Index, _nFocusColumn];
                }
                else
                    return null;
			}
		}

		public int[] SelectedRows
		{
			set
			{
				try
				{
					// BeginUpdate and EndUpdate bundle the clear-and-select into one redraw. The
					// finally block runs EndUpdate even if an index throws.
					BeginUpdate();
					foreach (ListViewItem item in SelectedItems)
					{
						item.Selected = false;
					}
					// A null value only clears the selection.
					if (value != null)
					{
						foreach (int nSelectedRow in value)
						{
							Items[nSelectedRow].Selected = true;
						}
					}
				}
				finally
				{
					EndUpdate();
				}
			}
			get
			{
				if (SelectedIndices != null)
				{
					// Copies the indices into a new array the caller owns.
					int[] result = new int[SelectedIndices.Count];
					SelectedIndices.CopyTo(result, 0);
					return result;
				}
				else
					return new int[0];
			}
		}
	}
}
