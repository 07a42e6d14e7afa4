/*
 * Defines the two components that make up a TableView: TableCell holds one cell's value, tag,
 * colors, font and optional renderer and editor, and TableColumnHeader holds a column's caption,
 * width, alignment, sorting settings and fallback renderer and editor. Neither type stores its row
 * or column; while attached through SetTableView, each one asks the TableView's Cells or Columns
 * collection for its current position on every call. Which renderer or editor is used is decided
 * in layers: a cell setting wins over its column's setting, and the column falls back to its own
 * default string renderer and editor. Both types report property changes through a PropertyChanged
 * event kept in a WeakMulticastDelegate.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using _3S.CoDeSys.Utilities; 

namespace ZalteVo 
{

	#region TableCell

	/// <summary>
	/// A single table cell whose position, bounds, focus and selection state are all worked out
	/// through its owning TableView. A cell with no view reports row and column -1, an empty
	/// rectangle and false for every state query.
	/// </summary>
	public class TableCell : Component, ICloneable
	{

		#region Data_Members

		/// <summary>
		/// Designer container; it is created by InitializeComponent and nothing else in this class
		/// reads it.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private Color            _backColor;
		private bool             _bNoEdit;
		/// <summary>
		/// Per-cell editor override; null means the column decides, as resolved in EffectiveEditor.
		/// </summary>
		private ITableCellEditor _editor;
		/// <summary>
		/// Subscriber list for PropertyChanged; it stays null until the first handler is added,
		/// which OnPropertyChanged checks for.
		/// </summary>
		private WeakMulticastDelegate _ehPropertyChanged;
		private Font             _font;
		private Color            _foreColor;
		/// <summary>
		/// Per-cell renderer override; null means the column header's effective renderer is used.
		/// </summary>
		private ITableCellRenderer _renderer;
		/// <summary>
		/// Owning view, set only through SetTableView; null while the cell is detached.
		/// </summary>
		private TableView        _tableView;
		private object           _tag;
		private object           _value;

		#endregion

		#region Delegates
		
		public delegate void PropertyChangedHandler(object sender, PropertyChangedEventArgs e);

		#endregion

		#region Event_Definitions

		public event PropertyChangedHandler PropertyChanged
		{
			add    
			{
				// Subscriptions go through WeakMulticastDelegate.CombineUnique rather than plain
				// delegate combination, and each add replaces the stored list with the returned
				// one.
				_ehPropertyChanged = WeakMulticastDelegate.CombineUnique(_ehPropertyChanged, value);
			}
			remove 
			{
				_ehPropertyChanged = WeakMulticastDelegate.Remove(_ehPropertyChanged, value);
			}
		}
		
		#endregion
		
		#region Construction/Destruction


        public TableCell()
		{		
		   _foreColor = SystemColors.WindowText;
		   _backColor = SystemColors.Window; 
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary>
		/// The container argument is dereferenced without a check, so passing null throws a
		/// NullReferenceException after the colors are set.
		/// </summary>
		public TableCell(System.ComponentModel.IContainer container)
		{
			// Required for Windows.Forms Class Composition Designer support
			_foreColor = SystemColors.WindowText;
			_backColor = SystemColors.Window; 
			// Required for WinForms Designer support
			container.Add(this);
			InitializeComponent();
		}
		
		#endregion

		#region Member_Functions

		
		/// <summary>
		/// The edit succeeds only if all three steps succeed in order: the cell is attached, the
		/// view finds it, and the view agrees to start editing at that row and column. If any step
		/// fails the result is false and later steps are skipped.
		/// </summary>
		public bool BeginEdit()
		{
		  int nRow, nCol;
		  return _tableView != null
		     &&  _tableView.Cells.FindCell(this, out nRow, out nCol) 
		     &&  _tableView.BeginEdit(nRow, nCol);
		}
		
		
		/// <summary>
		/// Copies only Value and Tag, cloning each when it implements ICloneable and otherwise
		/// sharing the reference. Colors, font, NoEdit, renderer and editor are left at their
		/// defaults, and the copy is not attached to any TableView.
		/// </summary>
		public object Clone()
		{
		  TableCell cell = new TableCell();
		  cell.Value     = (Value is ICloneable) ? ((ICloneable)Value).Clone() : Value;
		  cell.Tag       = (Tag   is ICloneable) ? ((ICloneable)Tag  ).Clone() : Tag;
		  return cell;
		}
		
		
		public void EnsureVisible()
		{
		  int nRow, nCol;
		  if (_tableView != null && _tableView.Cells.FindCell(this, out nRow, out nCol)) 
		  {
		     _tableView.EnsureVisible(nRow, nCol);
		  }
		}
		
		
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}

		
		/// <summary>
		/// Asks the view to repaint only this cell's area; nothing happens while the cell is
		/// detached or not found in Cells.
		/// </summary>
		public void Invalidate()
		{
		  int nRow, nCol;
		  if (_tableView != null && _tableView.Cells.FindCell(this, out nRow, out nCol)) 
		  {
		     _tableView.Invalidate(nRow, nCol);
		  }		
		}
		
		
		/// <summary>
		/// Handlers receive this cell as sender; the arguments are passed as an object array
		/// because the call goes through WeakMulticastDelegate.Invoke.
		/// </summary>
		protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			if (_ehPropertyChanged != null)
				_ehPropertyChanged.Invoke(new object[] { this, e });
		}
		
		
		/// <summary>
		/// A cell may be attached only while detached, and passing null always detaches it. For
		/// example, calling SetTableView(a) then SetTableView(b) throws, but SetTableView(a),
		/// SetTableView(null), SetTableView(b) succeeds; attaching again to the same view also
		/// throws.
		/// </summary>
		internal void SetTableView(TableView tableView)
		{
			if (_tableView != null && tableView != null)
			   throw new InvalidOperationException("This TableCell is already associated with another TableView.");
			_tableView	= tableView;
		}
		
		#endregion

		#region Properties
		
		
		[Category("Appearance")]
		[Description("The background color of this table cell. The renderer might ignore this setting.")]
		[DefaultValue("SystemColors.Window")]
		public Color BackColor 
		{
		 get
		  { return _backColor; }
		 set
		  { if (value != _backColor)
		    { _backColor = value;
   	          OnPropertyChanged(new PropertyChangedEventArgs("BackColor"));
   	        }
		  }
		}
		
		
		/// <summary>
		/// No position is stored, so every read asks Cells.FindCell again and then passes the row
		/// and column to GetCellBounds.
		/// </summary>
		[Browsable(false)]
		public Rectangle Bounds
		{
		   get 
		   { 
		      int nRow, nCol;
		      if (_tableView != null && _tableView.Cells.FindCell(this, out nRow, out nCol))
		         return _tableView.GetCellBounds(nRow, nCol);
		      else
		         return Rectangle.Empty;
		   }
		}
		
		
		[Browsable(false)]
		public int Column
		{
		  get
		  {
		     int nRow, nCol;
		     if (_tableView != null && _tableView.Cells.FindCell(this, out nRow, out nCol))
		        return nCol;
		     else
		        return -1;
		  }
		}
		
		
		/// <summary>
		/// Indexes Columns with the result of Column, which is -1 when the cell is not found in
		/// Cells.
		/// </summary>
		internal TableColumnHeader ColumnHeader
		{
		  get
		  { return _tableView == null ? null : _tableView.Columns[Column]; }
		}
		

		public ITableCellEditor Editor 
		{
		  get
		   { return _editor; }
		  set
		   { if (!(value == _editor))
		     { _editor = value;
   	           OnPropertyChanged(new PropertyChangedEventArgs("Editor"));
   	         }
           }
		}
		
		
		/// <summary>
		/// Resolution order: a NoEdit cell yields null; a missing column header or a NoEdit column
		/// yields null; otherwise the cell's own editor is used, and if it has none the header's
		/// effective editor is used. A cell without a header therefore cannot be edited even if it
		/// has its own editor.
		/// </summary>
		[Browsable(false)]
		internal ITableCellEditor EffectiveEditor
		{
		  get
		  {
		    if (NoEdit)
		      return null;
		      
		    TableColumnHeader header = ColumnHeader;
		    if (header == null || header.NoEdit)
		      return null;
		   
		    if (_editor == null)
		      return header.EffectiveEditor;
		    else
		      return _editor;
		  }
		}
		
		
		/// <summary>
		/// Unlike EffectiveEditor, the cell's own renderer is returned before the header is
		/// consulted, so a cell with a renderer can still be drawn when it has no column header.
		/// </summary>
		internal ITableCellRenderer EffectiveRenderer
		{
		  get
		  {
		    if (_renderer != null)
		      return _renderer;
		      
		    TableColumnHeader header = ColumnHeader;
		    if (header == null)
		      return null;
		   
		    return header.EffectiveRenderer;
		  }
		}
		
		
		[Browsable(false)]
		public bool Focused
		{
		  get
		  {
		   int nRow, nCol;
		   return _tableView != null
		      &&  _tableView.Cells.FindCell(this, out nRow, out nCol) 
		      &&  _tableView.IsFocused(nRow, nCol);
		  }
		}

		
		[Category("Appearance")]
		[Description("The font of this table cell. The renderer might ignore this setting.")]
		[DefaultValue(null)]
		public Font Font 
		{
		  get
		   { return _font; }
		  set
		   { if (!(value == _font))
		     { _font = value;
   	           OnPropertyChanged(new PropertyChangedEventArgs("Font"));
   	         }
           }
		}
		
		
		[Category("Appearance")]
		[Description("The foreground color of this table cell. The renderer might ignore this setting.")]
		[DefaultValue("SystemColors.WindowText")]
		public Color ForeColor 
		{
		 get
		  { return _foreColor; }
		 set
		  { if (value != _foreColor)
		    { _foreColor = value;
   	          OnPropertyChanged(new PropertyChangedEventArgs("ForeColor"));
   	        }
		  }
		}

		
		/// <summary>
		/// Unlike the other cell setters, this one raises no PropertyChanged event.
		/// </summary>
		public bool NoEdit 
		{
		 get
		  { return _bNoEdit; }
		 set
		  { _bNoEdit = value; }
		}
		
		
		public ITableCellRenderer Renderer 
		{
		  get
		   { return _renderer; }
		  set
		   { if (!(value == _renderer))
		     { _renderer = value;
   	           OnPropertyChanged(new PropertyChangedEventArgs("Renderer"));
   	         }
           }
		}
		
		
		[Browsable(false)]
		public int Row
		{
		  get
		  {
		     int nRow, nCol;
		     if (_tableView != null && _tableView.Cells.FindCell(this, out nRow, out nCol))
		        return nRow;
		     else
		        return -1;
		  }
		}
		
		
		[Browsable(false)]
		public bool Selected
		{
		  get
		  {
		   int nRow, nCol;
		   return _tableView != null
		      &&  _tableView.Cells.FindCell(this, out nRow, out nCol) 
		      &&  _tableView.IsSelected(nRow, nCol);
		  }
		}
		
		
		[Browsable(false)]
		public TableView TableView 
		{
		  get
		   { return _tableView; }
		}

		
		/// <summary>
		/// Tag and Value raise PropertyChanged on every assignment, even when the new value equals
		/// the old one.
		/// </summary>
		[Browsable(false)]
		public object Tag
		{
	  	  get { return _tag; }
		  set
		   { _tag = value; 
		     OnPropertyChanged(new PropertyChangedEventArgs("Tag"));
		   }
		}

		
		[Browsable(false)]
		public object Value
		{
	  	  get { return _value; }
		  set
		   { _value = value; 
		     OnPropertyChanged(new PropertyChangedEventArgs("Value"));
		   }
		}

		
		#endregion
		
	} // class TableCell
	
	#endregion


	#region TableColumnHeader

	/// <summary>
	/// A column's settings and its fallback renderer and editor, used by cells in that column that
	/// have no override of their own.
	/// </summary>
	public class TableColumnHeader : Component, ICloneable
	{
		#region Data_Members

		private System.ComponentModel.Container components = null;
		
		private bool                 _bNoEdit;
		/// <summary>
		/// Fallback editor created in the constructor and used whenever _editor is null and the
		/// column is editable.
		/// </summary>
		private	ITableCellEditor     _defaultEditor;
		/// <summary>
		/// Fallback renderer; it is rebuilt whenever TextAlign changes so that it uses the current
		/// alignment.
		/// </summary>
		private ITableCellRenderer   _defaultRenderer;
		private ITableCellEditor     _editor;
		private WeakMulticastDelegate _ehPropertyChanged;
		private int                  _nWidth;
		private ITableCellRenderer   _renderer;
		private IComparer            _sorter;
		private SortOrder            _sorting;
		private string               _stText;
		private TableView            _tableView;
		private HorizontalAlignment  _textAlign;
		private object               _value;

		#endregion

		#region Delegates
		
		public delegate void PropertyChangedHandler(object sender, PropertyChangedEventArgs e);

		#endregion

		#region Event_Definitions

		public event PropertyChangedHandler PropertyChanged
		{
			add    
			{
				_ehPropertyChanged = WeakMulticastDelegate.CombineUnique(_ehPropertyChanged, value);
			}
			remove 
			{
				_ehPropertyChanged = WeakMulticastDelegate.Remove(_ehPropertyChanged, value);
			}
		}
		
		#endregion
		
		#region Construction/Destruction

		/// <summary>
		/// Starts as text "Column", width 90, with a left-aligned string renderer and a string
		/// editor as fallbacks.
		/// </summary>
		public TableColumnHeader()
		{
			_stText    = "Column";
			_nWidth	   = 90;
			_defaultRenderer = new StringTableCellRenderer(HorizontalAlignment.Left);
			_defaultEditor   = new StringTableCellEditor();
	
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		public TableColumnHeader(System.ComponentModel.IContainer container)
		{
			_stText    = "Column";
			_nWidth	   = 90;
			_defaultRenderer = new StringTableCellRenderer(HorizontalAlignment.Left);
			_defaultEditor   = new StringTableCellEditor();
			// Required for WinForms Designer support
			container.Add(this);
			InitializeComponent();
		}
		
		#endregion

		#region Member_Functions

		
		/// <summary>
		/// The copy gets Text, TextAlign, Width, Value, Sorter, Renderer and Editor; NoEdit and
		/// Sorting are left at their defaults. Sorter, Renderer and Editor are shared rather than
		/// cloned, and Value is cloned only when it implements ICloneable.
		/// </summary>
		public object Clone()
		{
		  TableColumnHeader header = new TableColumnHeader();
		  header.Text = Text;
		  header.TextAlign = TextAlign;
		  header.Width = Width;
		  header.Value = (Value is ICloneable) ? ((ICloneable)Value).Clone() : Value;
		  header.Sorter = Sorter;
		  header.Renderer = Renderer;
		  header.Editor = Editor;
		  return header;
		}
		
		
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}

		
		protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			if (_ehPropertyChanged != null)
				_ehPropertyChanged.Invoke(new object[] { this, e });
		}
		
		
		/// <summary>
		/// Same attach rule as TableCell.SetTableView: null always detaches, and any non-null view
		/// is refused while one is already set.
		/// </summary>
		internal void SetTableView(TableView tableView)
		{
			if (_tableView != null && tableView != null)
			   throw new InvalidOperationException("This TableColumnHeader is already associated with another TableView.");
			_tableView	= tableView;
		}

		
		public void Sort()
		{
		}

		#endregion

		#region Properties


		public ITableCellEditor Editor 
		{
		  get
		   { return _editor; }
		  set
		   { if (!(value == _editor))
		     { _editor = value;
   	           OnPropertyChanged(new PropertyChangedEventArgs("Editor"));
   	         }
           }
		}
		
		
		/// <summary>
		/// Returns null for a NoEdit column, otherwise the explicit editor, otherwise the default
		/// string editor. It is non-null for every editable column because _defaultEditor is set in
		/// both constructors.
		/// </summary>
		internal ITableCellEditor EffectiveEditor
		{
		  get
		  {
		    if (NoEdit)
		      return null;
		    else if (_editor == null)
		      return _defaultEditor;
		    else
		      return _editor;
		  }
		}
		
		
		internal ITableCellRenderer EffectiveRenderer
		{
		  get
		  {
		    if (_renderer == null)
		      return _defaultRenderer;
		    else      
		      return _renderer;
		  }
		}


		/// <summary>
		/// Returns -1 while detached; otherwise it asks the view's Columns collection for this
		/// header's position.
		/// </summary>
		[Browsable(false)]
		public int Index
		{
		  get
		  {
		    if (_tableView == null)
		      return -1;
		    else      
		      return _tableView.Columns.IndexOf(this);
		  }
		}

		
		[Category("Behavior")]
		[Description("If true, the column is not editable")]
		[DefaultValue(false)]
		public bool NoEdit
		{
		 get
		  { return _bNoEdit; }
		 set
		  { if (!(value == _bNoEdit))
		    { _bNoEdit = value;
   	          OnPropertyChanged(new PropertyChangedEventArgs("NoEdit"));
   	        }
		  }
		}
		
		
		public ITableCellRenderer Renderer 
		{
		  get
		   { return _renderer; }
		  set
		   { if (!(value == _renderer))
		     { _renderer = value;
   	           OnPropertyChanged(new PropertyChangedEventArgs("Renderer"));
   	         }
           }
		}
		
		
		[Browsable(false)]
		public IComparer Sorter
		{
		  get
		   { return _sorter; }
		  set
		   { if (!(value == _sorter))
		     { _sorter = value;
   	           OnPropertyChanged(new PropertyChangedEventArgs("Sorter"));
   	         }
           }
		}

		
		[Category("Behavior")]
		[Description("The sort order of this column header")]
		[DefaultValue(SortOrder.None)]
		public SortOrder Sorting
		{
		 get
		  { return _sorting; }
		 set
		  { if (!(value == _sorting))
		    { _sorting = value;
   	          OnPropertyChanged(new PropertyChangedEventArgs("Sorting"));
   	        }
		  }
		}
		
		
		[Browsable(false)]
		public TableView TableView 
		{
		  get
		   { return _tableView; }
		}

		
		[Category("Appearance")]
		[Description("The text displayed in the column header")]
		[DefaultValue("Column")]
		public string Text
		{
		 get
		  { return _stText; }
		 set
		  { if (value != _stText)
		    { _stText = value;
   	          OnPropertyChanged(new PropertyChangedEventArgs("Text"));
   	        }
		  }
		}


		[Category("Appearance")]
		[Description("The horizontal alignment of the text displayed in the column header")]
		[DefaultValue(HorizontalAlignment.Left)]
		public HorizontalAlignment TextAlign
		{
		 get
		  { return _textAlign; }
		 // Setting the same alignment does nothing, so the default renderer is replaced only on a
		 // real change; an explicitly set Renderer is left untouched.
		 set
		  { if (value != _textAlign)
		    { _textAlign = value;
		      _defaultRenderer = new StringTableCellRenderer(value);
   	          OnPropertyChanged(new PropertyChangedEventArgs("TextAlign"));
   	        }
		  }
		}

		
		[Browsable(false)]
		public object Value
		{
	  	  get { return _value; }
		  set
		   { _value = value; 
		     OnPropertyChanged(new PropertyChangedEventArgs("Value"));
		   }
		}

		
		[Category("Appearance")]
		[Description("The width of the column")]
		[DefaultValue(90)]
		public int Width
		{
	  	  get { return _nWidth; }
		  // Any int is stored as given, with no range check; the event fires only when the width
		  // actually changes.
		  set
		   { if (value != _nWidth)
		     { _nWidth = value;
   	           OnPropertyChanged(new PropertyChangedEventArgs("Width"));
   	         }
		   }
		}

		#endregion

	} // class TableColumnHeader


	#endregion

} // namespace ZalteVo
