using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Automation.Provider;
using System.Windows.Forms;
using _3S.CoDeSys.Utilities;
using _3S.CoDeSys.ControlsContrib.CommandBar;

namespace ZalteVo
{
	/// <summary>
	/// The fields, properties and events that the other parts of the editor share.
	/// </summary>
	public partial class SynEdControl : UserControl
	{
		#region Designer fields
		private System.Windows.Forms.Timer _caretTimer;
		private Button _zoomButton;
		private UnselectableButton _zoomValue;
		private MyVScrollBar _vertScrollBar;
		private MyHScrollBar _horzScrollBar;
		private TextArea _textArea;
		private Margin _margin;
		private Icon _zoomIcon;
		#endregion

		#region State
		internal Buffer _buffer;
		private FoldVisibilityManager _fvm;
		private ChunkCache _chunkCache;
		private IntelliSenseView _intellisense;
		private QuickTipData _quickTipData;
		/// <summary>
		/// Keeps the view on the same text while lines above it are inserted or removed.
		/// </summary>
		private MarkRange _holdPosition;
		private SynEdControlUiaProvider _uiaProvider;

		private int _nCaret;
		private int _nCaretLine;
		private int _nCaretScreenLine;
		/// <summary>
		/// The x the caret keeps while it moves up and down; -1 when it follows the caret.
		/// </summary>
		private int _nMagicCaret = -1;
		private int _nFirstLine;
		private int _nFirstPhysicalLine;
		private int _nLastPhysicalLine;
		private int _nLastScreenLine;
		private int _nVisibleLineCount;
		private int _nCharWidth;
		private int _nTabWidth;
		private int _nWrapMargin;
		private int _nMaxHorizontalScrollWidth;
		private int _nDelayedRepaintStart;
		private int _nDelayedRepaintEnd;
		private int _nDragStart = -1;
		private int _nDragStartLine;
		private int _nDragStartOffset;
		private int _nClickCount;
		private int _nSubsequentHome;
		private int _nSubsequentEnd;

		private bool _bIsHandleExisting;
		private bool _bDisposing;
		private bool _bInPropertiesChanged;
		private bool _bBufferChanging;
		private bool _bContainsFocus;
		private bool _bLastLinePartial;
		private bool _bMultiSelect;
		private bool _bOverwrite;
		private bool _bSingleLine;
		private bool _bWrapToWidth;
		private bool _bControlReturnForNewline;
		private bool _bSuppressNextKeyEvent;
		private bool _bDuringUserInput;
		private bool _bDuringUpdateScrollbars;
		private bool _bScrollBarsInitialized;
		private bool _bDragged;
		private bool _bDelayedUpdate;
		private bool _bDelayedMultilineUpdate;
		private bool _bDelayedRecalculateLastPhysicalLine;
		private bool _bDelayedNotifyLineChangedCommitted;
		private bool _bQueuedScrollTo;
		private bool _bQueuedScrollToElectric;
		private bool _bQueuedFireCaretEvent;

		private const int WM_CUT = 0x0300;
		private const int WM_COPY = 0x0301;
		private const int WM_PASTE = 0x0302;
		private const int WM_CLEAR = 0x0303;
		private const int WM_UNDO = 0x0304;

		/// <summary>
		/// The cursor over the margin's line numbers, where a click selects lines.
		/// </summary>
		internal static readonly Cursor ALT_CURSOR = Cursors.Hand;
		#endregion

		#region Event fields
		private WeakMulticastDelegate _ehCaretUpdate;
		private WeakMulticastDelegate _ehScrollVertically;
		private WeakMulticastDelegate _ehScrollHorizontally;
		private WeakMulticastDelegate _ehFoldLevelChanged;
		private WeakMulticastDelegate _ehContentInserted;
		private WeakMulticastDelegate _ehContentRemoved;
		private WeakMulticastDelegate _ehContentModifying;
		private WeakMulticastDelegate _ehDirtyChanged;
		private WeakMulticastDelegate _ehLineChangeCommitted;
		private WeakMulticastDelegate _ehMarkInserted;
		private WeakMulticastDelegate _ehMarkRemoved;
		private WeakMulticastDelegate _ehMarginContextMenu;
		private WeakMulticastDelegate _ehTextAreaContextMenu;
		private WeakMulticastDelegate _ehTextAreaBeginDragDrop;
		private WeakMulticastDelegate _ehTextAreaQueryTextToDrop;
		private WeakMulticastDelegate _ehZoomFactorChanged;
		private WeakMulticastDelegate _ehVisiblePartChanged;
		private WeakMulticastDelegate _ehIntellisenseRecentComponentRegistry;
		#endregion

		#region Events
		public event CaretUpdateEventHandler CaretUpdate
		{
			add { _ehCaretUpdate = WeakMulticastDelegate.CombineUnique(_ehCaretUpdate, value); }
			remove { _ehCaretUpdate = WeakMulticastDelegate.Remove(_ehCaretUpdate, value); }
		}

		public event ScrollVerticallyEventHandler ScrollVertically
		{
			add { _ehScrollVertically = WeakMulticastDelegate.CombineUnique(_ehScrollVertically, value); }
			remove { _ehScrollVertically = WeakMulticastDelegate.Remove(_ehScrollVertically, value); }
		}

		public event ScrollHorizontallyEventHandler ScrollHorizontally
		{
			add { _ehScrollHorizontally = WeakMulticastDelegate.CombineUnique(_ehScrollHorizontally, value); }
			remove { _ehScrollHorizontally = WeakMulticastDelegate.Remove(_ehScrollHorizontally, value); }
		}

		public event FoldLevelChangedEventHandler FoldLevelChanged
		{
			add { _ehFoldLevelChanged = WeakMulticastDelegate.CombineUnique(_ehFoldLevelChanged, value); }
			remove { _ehFoldLevelChanged = WeakMulticastDelegate.Remove(_ehFoldLevelChanged, value); }
		}

		public event ContentInsertedEventHandler ContentInserted
		{
			add { _ehContentInserted = WeakMulticastDelegate.CombineUnique(_ehContentInserted, value); }
			remove { _ehContentInserted = WeakMulticastDelegate.Remove(_ehContentInserted, value); }
		}

		public event ContentRemovedEventHandler ContentRemoved
		{
			add { _ehContentRemoved = WeakMulticastDelegate.CombineUnique(_ehContentRemoved, value); }
			remove { _ehContentRemoved = WeakMulticastDelegate.Remove(_ehContentRemoved, value); }
		}

		public event ContentModifyingEventHandler ContentModifying
		{
			add { _ehContentModifying = WeakMulticastDelegate.CombineUnique(_ehContentModifying, value); }
			remove { _ehContentModifying = WeakMulticastDelegate.Remove(_ehContentModifying, value); }
		}

		public event DirtyChangedEventHandler DirtyChanged
		{
			add { _ehDirtyChanged = WeakMulticastDelegate.CombineUnique(_ehDirtyChanged, value); }
			remove { _ehDirtyChanged = WeakMulticastDelegate.Remove(_ehDirtyChanged, value); }
		}

		/// <summary>
		/// Raised when the caret leaves a changed line; the arguments are a ContentInsertedEventArgs
		/// when several lines came in.
		/// </summary>
		public event EventHandler<LineChangeCommittedEventArgs> LineChangeCommitted
		{
			add { _ehLineChangeCommitted = WeakMulticastDelegate.CombineUnique(_ehLineChangeCommitted, value); }
			remove { _ehLineChangeCommitted = WeakMulticastDelegate.Remove(_ehLineChangeCommitted, value); }
		}

		public event MarkInsertedEventHandler MarkInserted
		{
			add { _ehMarkInserted = WeakMulticastDelegate.CombineUnique(_ehMarkInserted, value); }
			remove { _ehMarkInserted = WeakMulticastDelegate.Remove(_ehMarkInserted, value); }
		}

		public event MarkRemovedEventHandler MarkRemoved
		{
			add { _ehMarkRemoved = WeakMulticastDelegate.CombineUnique(_ehMarkRemoved, value); }
			remove { _ehMarkRemoved = WeakMulticastDelegate.Remove(_ehMarkRemoved, value); }
		}

		/// <summary>
		/// The arguments are a ContextMenuEventArgs when the menu key opened it.
		/// </summary>
		public event EventHandler MarginContextMenu
		{
			add { _ehMarginContextMenu = WeakMulticastDelegate.CombineUnique(_ehMarginContextMenu, value); }
			remove { _ehMarginContextMenu = WeakMulticastDelegate.Remove(_ehMarginContextMenu, value); }
		}

		/// <summary>
		/// The arguments are a ContextMenuEventArgs.
		/// </summary>
		public event EventHandler TextAreaContextMenu
		{
			add { _ehTextAreaContextMenu = WeakMulticastDelegate.CombineUnique(_ehTextAreaContextMenu, value); }
			remove { _ehTextAreaContextMenu = WeakMulticastDelegate.Remove(_ehTextAreaContextMenu, value); }
		}

		public event EventHandler<BeginDragDropEventArgs> TextAreaBeginDragDrop
		{
			add { _ehTextAreaBeginDragDrop = WeakMulticastDelegate.CombineUnique(_ehTextAreaBeginDragDrop, value); }
			remove { _ehTextAreaBeginDragDrop = WeakMulticastDelegate.Remove(_ehTextAreaBeginDragDrop, value); }
		}

		public event EventHandler<QueryTextToDropEventArgs> TextAreaQueryTextToDrop
		{
			add { _ehTextAreaQueryTextToDrop = WeakMulticastDelegate.CombineUnique(_ehTextAreaQueryTextToDrop, value); }
			remove { _ehTextAreaQueryTextToDrop = WeakMulticastDelegate.Remove(_ehTextAreaQueryTextToDrop, value); }
		}

		public event EventHandler ZoomFactorChanged
		{
			add { _ehZoomFactorChanged = WeakMulticastDelegate.CombineUnique(_ehZoomFactorChanged, value); }
			remove { _ehZoomFactorChanged = WeakMulticastDelegate.Remove(_ehZoomFactorChanged, value); }
		}

		public event EventHandler VisiblePartChanged
		{
			add { _ehVisiblePartChanged = WeakMulticastDelegate.CombineUnique(_ehVisiblePartChanged, value); }
			remove { _ehVisiblePartChanged = WeakMulticastDelegate.Remove(_ehVisiblePartChanged, value); }
		}

		public event EventHandler<RegisterRecentIntellisenseComponentEventArgs> IntellisenseRecentComponentRegistry
		{
			add { _ehIntellisenseRecentComponentRegistry = WeakMulticastDelegate.CombineUnique(_ehIntellisenseRecentComponentRegistry, value); }
			remove { _ehIntellisenseRecentComponentRegistry = WeakMulticastDelegate.Remove(_ehIntellisenseRecentComponentRegistry, value); }
		}
		#endregion

		#region Properties
		public Properties Properties
		{
			get { return _properties; }
		}

		public Buffer Buffer
		{
			get { return _buffer; }
		}

		public TextArea TextArea
		{
			get { return _textArea; }
		}

		internal ChunkCache ChunkCache
		{
			get { return _chunkCache; }
		}

		internal FoldVisibilityManager FoldVisibilityManager
		{
			get { return _fvm; }
		}

		/// <summary>
		/// The whole text; setting it replaces the buffer's content in one undo step.
		/// </summary>
		public override string Text
		{
			get { return _buffer.GetText(0, _buffer.Length); }
			set
			{
				try
				{
					_buffer.BeginCompoundAction();
					_buffer.Remove(0, _buffer.Length);
					_buffer.Insert(0, value);
				}
				finally
				{
					_buffer.EndCompoundAction();
				}
			}
		}

		/// <summary>
		/// The selections, ordered by offset; setting replaces them all (null selects nothing).
		/// </summary>
		public Selection[] Selection
		{
			get { return _selection.ToArray(); }
			set
			{
				InvalidateSelectedLines();
				_selection.Clear();
				AddToSelection(value);
			}
		}

		/// <summary>
		/// The selected texts joined by line breaks, or null without a selection. Setting replaces
		/// every selection by the text, or inserts it at the caret when nothing is selected.
		/// </summary>
		public string SelectedText
		{
			get { return GetSelectedText("\n"); }
			set
			{
				try
				{
					_buffer.BeginCompoundAction();
					Selection[] selections = _selection.ToArray();
					if (selections.Length == 0)
					{
						_buffer.Insert(_nCaret, value);
					}
					SetSelection(null);
					// From the last to the first, so the offsets of the earlier ones stay valid.
					for (int i = selections.Length - 1; i >= 0; i--)
					{
						SetSelectedText(selections[i], value);
					}
				}
				finally
				{
					_buffer.EndCompoundAction();
				}
			}
		}

		/// <summary>
		/// The lines that the selections touch, or the caret line without a selection. A selection
		/// that ends at the start of a line leaves that line out.
		/// </summary>
		public int[] SelectedLines
		{
			get
			{
				List<int> lines = new List<int>();
				foreach (Selection sel in _selection)
				{
					int nEndLine = sel.EndLine > sel.StartLine && sel.End == _buffer.GetLineStartOffset(sel.EndLine) ? sel.EndLine - 1 : sel.EndLine;
					for (int i = sel.StartLine; i <= nEndLine; i++)
					{
						if (!lines.Contains(i))
							lines.Add(i);
					}
				}
				if (lines.Count == 0)
					lines.Add(_nCaretLine);
				return lines.ToArray();
			}
		}

		public int CaretPosition
		{
			get { return _nCaret; }
			set { SetCaretPosition(value, true); }
		}

		public int CaretLine
		{
			get { return _nCaretLine; }
		}

		/// <summary>
		/// The other end of the selection at the caret (the anchor), or the caret without one.
		/// </summary>
		public int MarkPosition
		{
			get
			{
				Selection sel = GetSelectionAtOffset(_nCaret);
				if (sel == null)
					return _nCaret;
				return sel.Start == _nCaret ? sel.End : sel.Start;
			}
		}

		public int MarkLine
		{
			get { return _buffer.FindLineByOffset(MarkPosition); }
		}

		/// <summary>
		/// The first virtual line shown at the top of the text area.
		/// </summary>
		public int FirstLine
		{
			get { return _nFirstLine; }
			set
			{
				_nFirstLine = Math.Max(0, Math.Min(value, _fvm.VirtualLineCount - 1));
				_nFirstPhysicalLine = _fvm.VirtualToPhysical(_nFirstLine);
				_chunkCache.SetFirstLine(_nFirstLine, _nFirstPhysicalLine, false);
				RecalculateLastPhysicalLine();
				UpdateScrollBars();
				UpdateQuickTip(false);
				_textArea.Repaint();
				_margin.Repaint();
				FireScrollEvent(true);
			}
		}

		public int FirstPhysicalLine
		{
			get { return _nFirstPhysicalLine; }
		}

		public int LastPhysicalLine
		{
			get { return _nLastPhysicalLine; }
		}

		public int VisibleLineCount
		{
			get { return _nVisibleLineCount; }
		}

		/// <summary>
		/// The x shift of the text in pixels: 0 or negative when scrolled to the right.
		/// </summary>
		public int HorizontalOffset
		{
			get { return _nHorizontalOffset; }
			set
			{
				_nHorizontalOffset = value;
				UpdateScrollBars();
				UpdateQuickTip(false);
				FireScrollEvent(false);
			}
		}

		public int CharWidth
		{
			get { return _nCharWidth; }
		}

		internal int TabWidth
		{
			get { return _nTabWidth; }
		}

		public int WrapMargin
		{
			get { return _nWrapMargin; }
		}

		public bool WrapToWidth
		{
			get { return _bWrapToWidth; }
		}

		public bool Overwrite
		{
			get { return _bOverwrite; }
			set
			{
				_bOverwrite = value;
				InvalidateLine(_nCaretLine);
			}
		}

		public bool MultiSelect
		{
			get { return _bMultiSelect; }
			set { _bMultiSelect = value; }
		}

		public bool AcceptsTab
		{
			get { return _bAcceptsTab; }
			set { _bAcceptsTab = value; }
		}

		public bool AcceptsEnter
		{
			get { return _bAcceptsEnter; }
			set { _bAcceptsEnter = value; }
		}

		public bool AcceptsEscape
		{
			get { return _bAcceptsEscape; }
			set { _bAcceptsEscape = value; }
		}

		public bool CanUndo
		{
			get { return _buffer.CanUndo; }
		}

		public bool CanRedo
		{
			get { return _buffer.CanRedo; }
		}

		/// <summary>
		/// Cut and copy take the caret line when nothing is selected, so they need only some text.
		/// </summary>
		public bool CanCut
		{
			get { return !_buffer.ReadOnly && _buffer.Length > 0; }
		}

		public bool CanCopy
		{
			get { return _buffer.Length > 0; }
		}

		public bool CanPaste
		{
			get { return !_buffer.ReadOnly && Clipboard.ContainsText(); }
		}

		public bool CanDelete
		{
			get { return !_buffer.ReadOnly && (_selection.Count != 0 || _nCaret < _buffer.Length); }
		}

		/// <summary>
		/// The line of the bracket that matches the one at the caret, or -1.
		/// </summary>
		public int BracketLine
		{
			get { return _nBracketLine; }
		}

		/// <summary>
		/// The offset of the matching bracket within its line.
		/// </summary>
		public int BracketPosition
		{
			get { return _nBracketPosition; }
		}

		internal int BracketLength
		{
			get { return _nBracketLength; }
		}

		/// <summary>
		/// The matching bracket is shown only while the editor has the focus.
		/// </summary>
		public bool BracketHighlightVisible
		{
			get { return _nBracketLine != -1 && ContainsFocus; }
		}

		internal bool CaretBlinkOn
		{
			get { return _bBlink; }
		}

		/// <summary>
		/// Where dragged text would drop, or -1.
		/// </summary>
		internal int DndCaret
		{
			get { return _nDndCaret; }
		}

		public int IntelliSensePosition
		{
			get { return _intellisensePosition; }
		}

		internal bool DuringUpdateScrollBars
		{
			get { return _bDuringUpdateScrollbars; }
		}

		private IRawElementProviderSimple Provider
		{
			get
			{
				if (_uiaProvider == null)
				{
					_uiaProvider = new SynEdControlUiaProvider(this);
				}
				return _uiaProvider;
			}
		}

		public bool ShowZoomButtons
		{
			get { return _bShowZoomButtons; }
			set
			{
				_bShowZoomButtons = value;
				_zoomButton.Visible = _zoomValue.Visible = value;
			}
		}

		/// <summary>
		/// Scales the fonts of text and margin; 1 is 100 %.
		/// </summary>
		public float ZoomFactor
		{
			get { return _fZoomFactor; }
			set
			{
				if (value <= 0f)
				{
					throw new ArgumentOutOfRangeException("value");
				}
				bool bChanged = value != _fZoomFactor;
				_fZoomFactor = value;
				_zoomValue.Text = string.Format("{0:d} %", (int)Math.Round(value * 100f));
				InitZoomContextMenu();
				if (bChanged)
				{
					_properties.HandleZoomFactorChanged();
					_margin.ZoomFactorChanged();
					RecalculateVisibleLines();
					DoLayout();
					OnZoomFactorChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// The zoom button sits in the lower right corner of the text area, inside the scroll bars.
		/// Under Mono a button less than 8 pixels higher than its text may show no text, so there
		/// the button and the zoom value beside it are made that high.
		/// </summary>
		private Rectangle ZoomButtonBounds
		{
			get
			{
				int nHeight = Type.GetType("Mono.Runtime") != null ? Math.Max(20, System.Windows.Forms.TextRenderer.MeasureText("1000 %", _zoomValue.Font).Height + 8) : 20;
				Rectangle rect = new Rectangle(Width - 20, Height - nHeight, 20, nHeight);
				rect.Offset(_vertScrollBar.Visible ? -_vertScrollBar.Width : 0, _horzScrollBar.Visible ? -_horzScrollBar.Height : 0);
				return rect;
			}
		}

		/// <summary>
		/// The zoom value shows left of the zoom button, wide enough for "1000 %".
		/// </summary>
		private Rectangle ZoomValueBounds
		{
			get
			{
				if (_zoomValueWidth < 0)
				{
					_zoomValueWidth = System.Windows.Forms.TextRenderer.MeasureText("1000 %", _zoomValue.Font).Width;
				}
				Rectangle rectButton = ZoomButtonBounds;
				return new Rectangle(rectButton.Left - _zoomValueWidth, rectButton.Top, _zoomValueWidth, rectButton.Height);
			}
		}
		#endregion

		/// <summary>
		/// Lists the preset zooms, with the current factor checked; a factor that is no preset
		/// gets its own checked entry before the first smaller preset.
		/// </summary>
		private void InitZoomContextMenu()
		{
			float fZoom = (float)Math.Round(_fZoomFactor, 2);
			string stCustom = string.Format("{0:d}%", (int)Math.Round(_fZoomFactor * 100f));
			bool bCheckedInserted = false;
			_zoomContextMenu.Items.Clear();
			foreach (KeyValuePair<string, float> zoomItem in DefaultZoomValues)
			{
				if (fZoom > zoomItem.Value && !bCheckedInserted)
				{
					CommandBarCheckBox customZoom = _zoomContextMenu.Items.AddCheckBox(stCustom);
					customZoom.IsChecked = true;
					customZoom.Click += OnCustomZoomClick;
					bCheckedInserted = true;
				}
				CommandBarCheckBox checkBox = _zoomContextMenu.Items.AddCheckBox(zoomItem.Key);
				checkBox.Click += OnDefaultZoomClick;
				if (fZoom == zoomItem.Value && !bCheckedInserted)
				{
					checkBox.IsChecked = true;
					bCheckedInserted = true;
				}
			}
			if (!bCheckedInserted)
			{
				_zoomContextMenu.Items.AddCheckBox(stCustom).IsChecked = true;
			}
			_zoomContextMenu.Items.AddSeparator();
			_zoomContextMenu.Items.AddButton("...", OnZoomArbitrary);
		}
	}
}
