using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.ComponentModel.Design;
using _3S.CoDeSys.Utilities;
using _3S.CoDeSys.ControlsContrib.Collections;
using ZalteVo.Collections;

namespace ZalteVo
{
	/// <summary>
	/// Grid control that keeps a TableCellMatrix and a TableColumnHeaderCollection in step with an
	/// inner ListViewEx. It filters application key messages so Enter and Escape end an in-place
	/// edit.
	/// </summary>
	public class TableView : UserControl, IMessageFilter
	{
		#region Delegate Types

		public delegate void AfterCellEditHandler(object sender, CellEditEventArgs e);
		public delegate void BeforeCellEditHandler(object sender, CellEditEventArgs e);
		public delegate void CellValueChangedHandler(object sender, CellValueChangedEventArgs e);
		public delegate void ContextMenuHandler(object sender, TableViewExContextMenuEventArgs e);
		public delegate void PropertyChangedHandler(object sender, PropertyChangedEventArgs e);		

		#endregion

		#region Events
		
		public event AfterCellEditHandler AfterCellEdit
		{
			// Handlers go through WeakMulticastDelegate. CombineUnique adds a given handler only
			// once, even if it is subscribed twice.
			add {_ehAfterCellEdit = WeakMulticastDelegate.CombineUnique(_ehAfterCellEdit, value);}
			remove {_ehAfterCellEdit = WeakMulticastDelegate.Remove(_ehAfterCellEdit, value);}
		}

		public event BeforeCellEditHandler BeforeCellEdit
		{
			add {_ehBeforeCellEdit = WeakMulticastDelegate.CombineUnique(_ehBeforeCellEdit, value);}
			remove {_ehBeforeCellEdit = WeakMulticastDelegate.Remove(_ehBeforeCellEdit, value);}
		}

		public event CellValueChangedHandler CellValueChanged
		{
			add {_ehCellValueChanged = WeakMulticastDelegate.CombineUnique(_ehCellValueChanged, value);}
			remove {_ehCellValueChanged = WeakMulticastDelegate.Remove(_ehCellValueChanged, value);}
		}

		public event ContextMenuHandler ContextMenuTrigger
		{
			add {_ehContextMenuTrigger = WeakMulticastDelegate.CombineUnique(_ehContextMenuTrigger, value);}
			remove {_ehContextMenuTrigger = WeakMulticastDelegate.Remove(_ehContextMenuTrigger, value);}
		}

		public event PropertyChangedHandler PropertyChanged
		{
			add {_ehPropertyChanged = WeakMulticastDelegate.CombineUnique(_ehPropertyChanged, value);}
			remove {_ehPropertyChanged = WeakMulticastDelegate.Remove(_ehPropertyChanged, value);}
		}
		
		public event EventHandler SelectedIndexChanged
		{
			add {_ehSelectedIndexChanged = WeakMulticastDelegate.CombineUnique(_ehSelectedIndexChanged, value);}
			remove {_ehSelectedIndexChanged = WeakMulticastDelegate.Remove(_ehSelectedIndexChanged, value);}
		}

		private WeakMulticastDelegate _ehAfterCellEdit;
		private WeakMulticastDelegate _ehBeforeCellEdit;
		private WeakMulticastDelegate _ehCellValueChanged;
		private WeakMulticastDelegate _ehContextMenuTrigger;
		private WeakMulticastDelegate _ehPropertyChanged;
		private WeakMulticastDelegate _ehSelectedIndexChanged;
		
		#endregion

		#region Member Variables

		private ListViewEx _listViewEx;
		private TableCellMatrix _cells = new TableCellMatrix();
		private TableColumnHeaderCollection _columns = new TableColumnHeaderCollection();
		private Control _editControl;
		private int _nEditingColumn = -1;
		private int _nEditingRow = -1;

		#endregion

		#region Constructor

		public TableView()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// The inner list view needs a back reference to this control before any columns or
			// cells are attached.
			_listViewEx.SetTableView(this);
			
			// The outer control takes its initial colours from the inner list view. That way the
			// first BackColor or BackgroundImage set from outside is compared against what is
			// actually shown.
			BackColor = _listViewEx.BackColor;
            BackgroundImage = _listViewEx.BackgroundImage;

			// Column and cell collection events drive the inner list view. Changes made to Columns
			// or Cells are mirrored in the list view and the matrix only through these handlers.
			_columns.Clearing += new CollectionClear(OnColumnsClearing);
			_columns.Inserted += new CollectionChange(OnColumnsInserted);
			_columns.Removed += new CollectionChange(OnColumnsRemoved);

			_cells.Changed += new TableCellMatrix.ChangeHandler(OnCellsChanged);
			_cells.Inserted += new TableCellMatrix.InsertHandler(OnCellsInserted);
			_cells.Removed += new TableCellMatrix.RemoveHandler(OnCellsRemoved);

			_listViewEx.SelectedIndexChanged += new EventHandler(_listViewEx_SelectedIndexChanged);
			
		}

		/// <summary>
		/// The list view's selection event is forwarded with the list view as sender, not this
		/// control.
		/// </summary>
		private void _listViewEx_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (_ehSelectedIndexChanged != null)
			{
				object[] Params = new object[] {sender, e};
				_ehSelectedIndexChanged.Invoke(Params);			
			}
		}
			

		#endregion

		#region Component Designer generated code

		private void InitializeComponent()
		{
			_listViewEx = new ListViewEx();
			this.SuspendLayout();
			// 
			// _listViewEx
			// 
			_listViewEx.Dock = DockStyle.Fill;
			_listViewEx.FullRowSelect = true;
			_listViewEx.Name = "_listViewEx";
			_listViewEx.Size = new Size(320, 240);
			_listViewEx.TabIndex = 0;
			_listViewEx.View = View.Details;
			_listViewEx.MouseUp += new MouseEventHandler(OnListViewEx_MouseUp);
			_listViewEx.KeyUp += new KeyEventHandler(OnListViewEx_KeyUp);
			// 
			// TableView
			// 
			this.Controls.AddRange(new Control[] {_listViewEx});
			this.Name = "TableView";
			this.Size = new Size(320, 240);
			this.ResumeLayout(false);
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Returns false for an empty cell or a cell with no effective editor. Otherwise the
		/// editor's OneClickEdit flag decides.
		/// </summary>
		public bool AllowOneClickEdit(int nRow, int nColumn)
		{
			TableCell cell = Cells[nRow, nColumn];
			
			if (cell == null) return false;
			
			ITableCellEditor cellEditor = cell.EffectiveEditor;
			
			if (cellEditor == null) return false;
			
			return cellEditor.OneClickEdit;
		}

		/// <summary>
		///		Attaches the cell to the view.
		/// </summary>
		/// <param name="nRow">Index of the row.</param>
		/// <param name="nColumn">Index of the column.</param>
		/// <param name="cell">The cell.</param>
		/// <remarks>
		///		As a result of calls to this method, cell and view are registered in the other's list of 
		///		dependent or circular referenced objects.
		///	</remarks>
		private void AttachCell(int nRow, int nColumn, TableCell cell)
		{
			// The back reference plus the PropertyChanged subscription is what lets a Value change
			// surface as CellValueChanged.
			cell.SetTableView(this);
			cell.PropertyChanged += new TableCell.PropertyChangedHandler(OnCellPropertyChanged);
		}

		/// <summary>
		///		Attaches the column header to the view.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <param name="column">The column header.</param>
		/// <remarks>
		///		As a result of calls to this method, cell and view are registered in the other's list of 
		///		dependent or circular referenced objects.
		///	</remarks>
		private void AttachColumnHeader(int nIndex, TableColumnHeader column)
		{
			column.SetTableView(this);
			column.PropertyChanged += new TableColumnHeader.PropertyChangedHandler(OnColumnHeaderPropertyChanged);

			// The list view column is inserted before the matrix gains its column, so both share
			// the same index.
			_listViewEx.Columns.Insert(nIndex, column.Text, column.Width, column.TextAlign);
			_cells.InsertColumn(nIndex);
		}

		/// <summary>
		/// Returns true only when an edit control is shown and stays open. Any edit already in
		/// progress is committed first.
		/// </summary>
		public bool BeginEdit(int nRow, int nColumn)
		{
			// Bring any control that is edited down in edit mode first, and save the result; if
			// that edit was rejected and reopened, it stays the one edit.
			EndEdit(false);
			if (_editControl != null)
				return false;
				
			// A position that holds no cell is not edited.
			if (Cells[nRow, nColumn] == null || Cells[nRow, nColumn].NoEdit)
				return false;
				
			
			// Get cell and cell editor.
			TableCell cell = _cells[nRow, nColumn];
			ITableCellEditor cellEditor = cell.EffectiveEditor;

			if (cellEditor == null) return false;

			// Run any event handlers; also give them a chance to change the editor.
			CellEditEventArgs cellEditEventArgs = new CellEditEventArgs(cell, cell.Value);
			// A handler may set CancelEdit to stop the edit before any edit control is created.
			OnBeforeCellEdit(cellEditEventArgs);
			
			// If an event handler wants us to not start editing, abort.
			if (cellEditEventArgs.CancelEdit) return false;
			
			// BeginEdit
			bool bDoNotEdit = false;
			// The editor can return a control but still signal through bDoNotEdit that no edit
			// should stay open.
			Control editControl = cellEditor.BeginEdit(this, nRow, nColumn, ref bDoNotEdit);

			if (editControl == null)
				return false;

			// Store editing row and column
			_editControl = editControl;
			_nEditingRow = nRow;
			_nEditingColumn = nColumn;

			// Show control and give it the focus
			_editControl.Visible = true;
			
			// The edit control becomes a child of the list view, so its bounds from GetCellBounds
			// are in list view client coordinates.
			_listViewEx.Controls.Add(_editControl);

			_editControl.Bounds = GetCellBounds(nRow, nColumn);
                        
			_editControl.Focus();
			// If edit control does not want to edit then end edit
			if (bDoNotEdit)
			{
				EndEdit(false);
				return false;
			}
			
			return true;
		}


		public void BeginUpdate()
		{
			_listViewEx.BeginUpdate();
		}

		/// <summary>
		///		Detaches the cell from the view.
		/// </summary>
		/// <param name="nRow">Index of the row.</param>
		/// <param name="nColumn">Index of the column.</param>
		/// <param name="cell">The cell.</param>
		/// <remarks>
		///		All references that just have been established through <see cref="AttachCell"/> are dismantled again.
		///	</remarks>
		private void DetachCell(int nRow, int nColumn, TableCell cell)
		{
			cell.SetTableView(null);
			cell.PropertyChanged -= new TableCell.PropertyChangedHandler(OnCellPropertyChanged);
		}

		/// <summary>
		///		Detaches the column header from the view.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <param name="column">The column header.</param>
		/// <remarks>
		///		All references that just have been established through <see cref="AttachColumnHeader"/> are dismantled 
		///		again.
		///	</remarks>
		private void DetachColumnHeader(int nIndex, TableColumnHeader column)
		{
			column.PropertyChanged -= new TableColumnHeader.PropertyChangedHandler(OnColumnHeaderPropertyChanged);
			column.SetTableView(null);

			_listViewEx.Columns.RemoveAt(nIndex);			
			_cells.RemoveColumn(nIndex);
		}

		/// <summary>
		/// With bCancel false the editor's value is accepted and written to the cell. With bCancel
		/// true the cell keeps its value. Does nothing when no edit is open.
		/// </summary>
		public void EndEdit(bool bCancel)
		{
			if (_editControl == null) return;

			CellEditEventArgs cellEditEventArgs = null;
			TableCell cell =  _cells[_nEditingRow, _nEditingColumn];
			ITableCellEditor cellEditor = cell.EffectiveEditor;

			if (cellEditor != null)
			{
				// Run any handlers; also give them a chance to change the value.
				if (!bCancel) 
				{
					// If AcceptEdit throws, the edit is cancelled, the message is shown, and the
					// same cell is reopened. The user can correct the input without losing
					// position.
					try
					{
						object oValue = cellEditor.AcceptEdit(this, _nEditingRow, _nEditingColumn, _editControl);
						cellEditEventArgs = new CellEditEventArgs(cell, oValue);
					}
					catch (Exception ex)
					{
						// If something went wrong re-enter edit mode again, e.g. a validation control may have thrown an exception
						int nRow = _nEditingRow;
						int nColumn = _nEditingColumn;
						EndEdit(true);
						MessageBox.Show(this, ex.Message);
						BeginEdit(nRow, nColumn);
						return;
					}
				}
				else
					cellEditEventArgs = new CellEditEventArgs(cell, null);

			}
			else
			{
				cellEditEventArgs = new CellEditEventArgs(cell, null);
			}
			// Editing state is cleared before AfterCellEdit is raised, so a handler that calls
			// BeginEdit starts from a clean state.
			_listViewEx.Focus();
			_listViewEx.Controls.Remove(_editControl);
			_editControl = null;
			_nEditingRow = -1;
			_nEditingColumn = -1;
			OnAfterCellEdit(cellEditEventArgs);
			// A handler can veto the write through CancelEdit. A null value from the editor also
			// leaves the cell unchanged, so null can never be stored through an edit.
			if (!bCancel && !cellEditEventArgs.CancelEdit && cellEditEventArgs.Value != null)
			{
				cell.Value = cellEditEventArgs.Value;
			}

		}

		public void EndUpdate()
		{
			_listViewEx.EndUpdate();
		}

		public void EnsureVisible(int nRow, int nColumn)
		{
			_listViewEx.ScrollToCell(nRow, nColumn);
		}

		/// <summary>
		/// Only the row under the point is hit-tested. The column is found by scanning computed
		/// cell bounds. Gives -1, -1 and false when no cell is hit.
		/// </summary>
		public bool GetCellAt(int x, int y, out int nRow, out int nColumn)
		{
			// sets row and column of cell at location x, y

			ListViewItem itemAt = _listViewEx.GetItemAt(x, y);
			if (itemAt != null)
			{
				nRow = itemAt.Index; 
				for (int i = 0; i < _columns.Count; i++)
				{
					if (GetCellBounds(nRow, i).Contains(x, y))
					{
						nColumn = i;
						return true;
					}
				}
			}
			nRow = -1;
			nColumn = -1;
			return false;
		}

		/// <summary>
		/// The X offset is the sum of the widths of all earlier columns. For example, widths 80 and
		/// 120 put column 2 at item X plus 200. Horizontal scrolling is not taken into account.
		/// </summary>
		public Rectangle GetCellBounds(int nRow, int nColumn)
		{
			Rectangle rectCell = _listViewEx.GetItemRect(nRow);

			rectCell.Width = _columns[nColumn].Width;

			for (int i = 0; i < nColumn; i++)
			{
				rectCell.X +=  _columns[i].Width; 
			}

			return rectCell;
		}

		public void Invalidate(int nRow, int nColumn)
		{
			Rectangle rect = GetCellBounds(nRow, nColumn);
			
			_listViewEx.Invalidate(rect);
		}

		/// <summary>
		/// Returns true if the cell specified by the logical row and column is the focused cell
		/// </summary>
		/// <param name="nRow">Logical row</param>
		/// <param name="nColumn">Logical column</param>
		/// <returns>true if the cell specified by the logical row and column is the focused cell, otherwise false</returns>
		public bool IsFocused(int nRow, int nColumn)
		{
			return _listViewEx.IsFocused(nRow, nColumn);
		}

		/// <summary>
		/// Returns true if the cell specified by the logical row and column is a selected cell
		/// </summary>
		/// <param name="nRow">Logical row</param>
		/// <param name="nColumn">Logical column</param>
		/// <returns>true if the cell specified by the logical row and column is a selected cell, otherwise false</returns>
		public bool IsSelected(int nRow, int nColumn)
		{
			return _listViewEx.IsSelected(nRow, nColumn);
		}

		#endregion

		#region Event Methods

		protected virtual void OnAfterCellEdit(CellEditEventArgs e)
		{
			if (_ehAfterCellEdit != null)
			{
				object[] Params = new object[] {this, e};
				_ehAfterCellEdit.Invoke(Params);
			}
		}

		protected virtual void OnBeforeCellEdit(CellEditEventArgs e)
		{
			if (_ehBeforeCellEdit != null)
			{
				object[] Params = new object[] {this, e};
				_ehBeforeCellEdit.Invoke(Params);
			}
		}
		
		protected virtual void OnCellPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			TableCell cell = sender as TableCell;
			// Only changes to the "Value" property are forwarded as CellValueChanged. Other cell
			// property changes are dropped here.
			if (e.PropertyName.Equals("Value") &&  cell != null && _ehCellValueChanged != null)
			{
				object[] Params = new object[] {this, new CellValueChangedEventArgs(cell)};
				_ehCellValueChanged.Invoke(Params);
			}
		}

		/// <summary>
		/// Replacing a cell detaches the old one before attaching the new one, so the old cell no
		/// longer raises events into this view.
		/// </summary>
		private void OnCellsChanged(int nRow, int nColumn, TableCell oldCell, TableCell newCell)
		{
			if (oldCell != null)
			{
				DetachCell(nRow, nColumn, oldCell);
			}
			if (newCell != null)
			{
				AttachCell(nRow, nColumn, newCell);
			}
		}

		private void OnCellsInserted(int nRow)
		{
			// Each new row gets an empty subitem slot for every current column.
			ListViewItem item = new ListViewItem(new string[_columns.Count]);

			_listViewEx.Items.Insert(nRow, item);
		}

		/// <summary>
		/// The cells array is indexed by column and is assumed to be at least as long as the
		/// current column count.
		/// </summary>
		private void OnCellsRemoved(int nRow, TableCell[] cells)
		{
			for (int i = _columns.Count - 1; i >= 0; i--)
			{
				if (cells[i] != null)
				{
					DetachCell(nRow, i, cells[i]);
				}
			}
			_listViewEx.Items.RemoveAt(nRow);
		}

		private void OnColumnHeaderPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// The header's own Index selects the matching list view column, so both collections
			// must keep the same order.
			TableColumnHeader columnHeader = (TableColumnHeader)sender;
			ColumnHeader listColumnHeader = _listViewEx.Columns[columnHeader.Index];

			listColumnHeader.Text = columnHeader.Text;
			listColumnHeader.TextAlign = columnHeader.TextAlign;
			listColumnHeader.Width = columnHeader.Width;
		}

		private void OnColumnsClearing()
		{
			// All cells are detached before any header is removed. DetachColumnHeader also removes
			// matrix columns, and cells in removed columns would otherwise stay subscribed.
			for (int nRowIndex = _cells.RowCount - 1; nRowIndex >= 0; nRowIndex--)
			{
				for (int nColumnIndex = _columns.Count - 1; nColumnIndex >= 0; nColumnIndex--)
				{
					TableCell cell = _cells[nRowIndex, nColumnIndex];
					if (cell != null)
					{
						DetachCell(nRowIndex, nColumnIndex, cell);
					}
				}
			}

			// Removal runs from the last column down so the remaining indices stay valid during
			// the loop.
			for (int i = _columns.Count - 1; i >= 0; i--)
			{
				DetachColumnHeader(i, _columns[i]);
			}
		}

		private void OnColumnsInserted(int nIndex, object value)
		{
			AttachColumnHeader(nIndex, (TableColumnHeader)value);
		}

		private void OnColumnsRemoved(int nIndex, object value)
		{
			// The column's cells are detached while the matrix column still exists.
			// DetachColumnHeader removes that column afterwards.
			for (int i = _cells.RowCount - 1; i >= 0; i--)
			{
				TableCell cell = _cells[i, nIndex];
				if (cell != null)
				{
					DetachCell(i, nIndex, cell);
				}
			}

			DetachColumnHeader(nIndex, (TableColumnHeader)value);
		}

		protected virtual void OnContextMenuTrigger(TableViewExContextMenuEventArgs e)
		{
			if (_ehContextMenuTrigger != null)
			{
				object[] Params = new object[] {this, e};
				_ehContextMenuTrigger.Invoke(Params);
			}
		}

		/// <summary>
		///		Called when <see cref="_listViewEx"/> is key up. Fires ContextMenuTrigger if needed.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnListViewEx_KeyUp(object sender, KeyEventArgs e)
		{
			// The context menu key places the menu at the centre of the focused cell. Nothing is
			// raised when no cell has focus.
			if (e.KeyData == Keys.Apps) 
			{
				TableCell cell = _listViewEx.FocusedCell;
				if (cell != null) 
				{
					Point pt = cell.Bounds.Location;
					pt.Offset(cell.Bounds.Width / 2, cell.Bounds.Height / 2);
					OnContextMenuTrigger(new TableViewExContextMenuEventArgs(pt, cell));
				}
			}
		}
		
		/// <summary>
		///		Called when <see cref="_listViewEx"/> mouse up. Fires ContextMenuTrigger if needed.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnListViewEx_MouseUp(object sender, MouseEventArgs e) 
		{
			// A right click with no modifier keys always raises the event. The cell is null when
			// the click misses every cell.
			if (e.Button == MouseButtons.Right && ModifierKeys == Keys.None) 
			{
				int nRow, nColumn;
				TableCell cell = null;
				if (GetCellAt(e.X, e.Y, out nRow, out nColumn)) 
				{
					cell = Cells[nRow, nColumn];
				}
				Point pt = new Point(e.X, e.Y);
				OnContextMenuTrigger(new TableViewExContextMenuEventArgs(pt, cell));
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);
			// The filter is registered on load so Enter and Escape are seen before the edit
			// control handles them.
			Application.AddMessageFilter(this);
		}
		
		protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			if (_ehPropertyChanged != null)
			{
				object[] Params = new object[] {this, e};
				_ehPropertyChanged.Invoke(Params);
			}
		}

		public bool PreFilterMessage(ref Message m)
		{
			// The test is for WM_KEYDOWN aimed at this control or a window inside it, such as the
			// edit control, and only while an edit is open. Returning true consumes the key.
			if (m.Msg == 0x100 && // Keydown message
				!IsDisposed && (m.HWnd == Handle || Contains(Control.FromHandle(m.HWnd))) &&
				_editControl != null)
			{
				// The key code is taken from WParam and modifier bits are masked off, so
				// Shift+Enter also commits the edit.
				switch ((Keys)((int)m.WParam.ToInt64()) & Keys.KeyCode)
				{
				case Keys.Return :
					EndEdit(false);
					return true;

				case Keys.Escape :
					EndEdit(true);
					return true;
				}
			}

			return false;

		}


		#endregion

		#region Private Methods

		/// <summary>
		/// Select a full row of cells
		/// </summary>
		/// <param name="nRow">Row n be selected</param>
		public void SelectRow(int nRow) 
		{
			SelectedRows = new int[]{nRow};
		}

		/// <summary>
		/// Copies widths the user dragged in the list view back into the column headers. Each
		/// header's PropertyChanged then writes the same width back to the list view.
		/// </summary>
		internal void UpdateColumnHeaderWidths()
		{
			for (int i = 0; i < _columns.Count; i++)
			{
				ColumnHeader columnHeader = _listViewEx.Columns[i];
				_columns[i].Width = columnHeader.Width;
			}
		}

		#endregion

		#region Properties

		public override Color BackColor
		{
			get { return base.BackColor; }
			set 
			{ 
				// The value is pushed to the inner list view and PropertyChanged is raised only on
				// a real change.
				if (value != this.BackColor)
				{
					base.BackColor = value;
					_listViewEx.BackColor = value;
					OnPropertyChanged(new PropertyChangedEventArgs("BackColor"));
				}
			}
		}

		public override Image BackgroundImage
		{
	        get { return base.BackgroundImage; }
            set
            {
                if (value != this.BackgroundImage)
                {
                    base.BackgroundImage = value;
                    _listViewEx.BackgroundImage = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("BackgroundImage"));
                }
            }
		}

		[Category("Appearance")]
		[Description("Border style of the control")]
		[DefaultValue(BorderStyle.Fixed3D)]
		public System.Windows.Forms.BorderStyle BorderStyle
		{
			get
			{
				return _listViewEx.BorderStyle;
			}
			set
			{
				if (value != _listViewEx.BorderStyle)
				{
					_listViewEx.BorderStyle = value;
					OnPropertyChanged(new PropertyChangedEventArgs("BorderStyle"));
				}
			}
		}

		[Browsable(false)]
		public TableCellMatrix Cells
		{
			get {return _cells;}
		}

		[Category("Behavior")]
		[Description("The collection of all column headers that appear in the control")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Editor(typeof(CollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public TableColumnHeaderCollection Columns
		{
			get { return _columns; }
		}

		public TableCell FocusedCell 
		{
			get {return _listViewEx.FocusedCell;}
		}

		[Category("Appearance")]
		[Description("Whether grid lines appear between the rows and columns containing the cells in the control")]
		[DefaultValue(false)]
		public bool GridLines
		{
			get { return _listViewEx.GridLines; }
			set
			{
				if (value != _listViewEx.GridLines)
				{
					_listViewEx.GridLines = value;
					OnPropertyChanged(new PropertyChangedEventArgs("GridLines"));
				}
			}
		}

		[Category("Behavior")]
		[Description("The column header style")]
		[DefaultValue(ColumnHeaderStyle.Clickable)]
		public ColumnHeaderStyle HeaderStyle
		{
			get { return _listViewEx.HeaderStyle; }
			set
			{
				if (value != _listViewEx.HeaderStyle)
				{
					_listViewEx.HeaderStyle = value;
					OnPropertyChanged(new PropertyChangedEventArgs("HeaderStyle"));
				}
			}
		}
		
		[Category("Behavior")]
		[Description("Whether the selected item in the control remains highlighted when the control loses focus")]
		[DefaultValue(true)]
		public bool HideSelection
		{
			get { return _listViewEx.HideSelection; }
			set
			{
				if (value != _listViewEx.HideSelection)
				{
					_listViewEx.HideSelection = value;
					OnPropertyChanged(new PropertyChangedEventArgs("HideSelection"));
				}
			}
		}
		
		[Category("Behavior")]
		[Description("Whether multiple rows can be selected")]
		[DefaultValue(true)]
		public bool MultiSelect
		{
			get { return _listViewEx.MultiSelect; }
			set
			{
				if (value != _listViewEx.MultiSelect)
				{
					_listViewEx.MultiSelect = value;
					OnPropertyChanged(new PropertyChangedEventArgs("MultiSelect"));
				}
			}
		}

		public int[] SelectedRows
		{
			get { return _listViewEx.SelectedRows; }
			set { _listViewEx.SelectedRows = value; }
		}

		#endregion
	}
}
