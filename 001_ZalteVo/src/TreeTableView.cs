using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Automation.Provider;
using System.Windows.Forms;
using ZalteVo.Collections;
using ZalteVo.MessageBoxes;
using _3S.CoDeSys;
using _3S.CoDeSys.ControlsContrib.Common;
using _3S.CoDeSys.PInvoke;
using _3S.CoDeSys.Utilities;
using _3S.CoDeSys.UtilitiesContrib;

namespace ZalteVo
{
	/// <summary>
	/// A tree-table view based on the ListView programming model.
	/// </summary>
	public class TreeTableView : UserControl {
		
		#region Static

		private class DelayedEndEditErrorHandler {

			private ITreeTableViewEditor _editor;
			private Exception _ex;
			private TreeTableView _view;

			public DelayedEndEditErrorHandler(TreeTableView view, ITreeTableViewEditor editor, Exception ex) {
				_view = view;
				_editor = editor;
				_ex = ex;
			}

			public void Handle() {
				// The view's re-entrancy flag is cleared before anything else. The reopening
				// BeginEdit below first calls EndEdit, and would otherwise be refused as
				// re-entrant.
				_view._bInEndEdit = false;
				// This cancels the failed edit and passes "will reopen immediately", which
				// suppresses AfterEditCancelled. That event is raised further down only when no
				// editor is reopened.
				_view.EndEdit(true, true);
				DisplayMessage.Error(_ex.Message);
				// Editing is reopened on the same cell, so the user can correct the value that
				// threw. The exception is one-click editors, which would reopen on their own and
				// are treated as cancelled instead.
				if (_view._focusedNode != null && _view._nFocusedModelColumnIndex >= 0 && !_editor.OneClickEdit(_view._focusedNode, _view._nFocusedModelColumnIndex)) {
					_view.BeginEdit(_view._focusedNode, _view._nFocusedModelColumnIndex);
				}
				else {
					TreeTableViewEditEventArgs aRGs = new TreeTableViewEditEventArgs(_view._focusedNode, _view._nFocusedModelColumnIndex, null);
					_view.OnAfterEditCancelled(aRGs);
				}
			}
			
		}

		private class DelayedMoveColumnHandler {

			private TreeTableView _view;
			private int _viewColumnIndex;
			private int _viewColumnIndexTarget;

			public DelayedMoveColumnHandler(TreeTableView view, int viewColumnIndex, int viewColumnIndexTarget) {
				_view = view;
				_viewColumnIndex = viewColumnIndex;
				_viewColumnIndexTarget = viewColumnIndexTarget;
			}

			public void Handle() {
				try {
					_view.BeginUpdate();
					// Removing a column and inserting it again moves it, because RemoveAt only
					// shifts the columns that follow. When the target lies to the right of the
					// source, the removal shifts the target one slot left. For example, moving
					// view column 1 to target 3 inserts it at index 2.
					ColumnHeader columns = _view._listView.Columns[_viewColumnIndex];
					_view._listView.Columns.RemoveAt(_viewColumnIndex);
					if (_viewColumnIndexTarget > _viewColumnIndex) {
						_viewColumnIndexTarget--;
					}
					_view._listView.Columns.Insert(_viewColumnIndexTarget, columns);
					// Each header's Tag holds its model column index. After the move, the mapper
					// is rebuilt from the new physical order, so view-to-model lookups match the
					// header again.
					for (int i = 0; i < _view._listView.Columns.Count; i++) {
						columns = _view._listView.Columns[i];
						int modelColumnIndex = (int)columns.Tag;
						_view._columnIndexMapper.SetViewIndex(modelColumnIndex, i);
					}
					// The cached X offsets assume the old column order, so every cell rectangle is
					// invalid until the cache is recomputed.
					_view.InvalidateCachedColumnInfo();
				}
				finally {
					_view.EndUpdate();
				}
			}

		}

		/// <summary>
		/// Hooks into WM_KEYDOWN messages of the list view in order to enable key selection handling by sub controls.
		/// </summary>
		private class InternalListView : ListView {

			#region Static

			#region Header notification codes

			static readonly int HDN_FIRST;
			static readonly int HDN_DIVIDERDBLCLICKA;
			static readonly int HDN_DIVIDERDBLCLICKW;
			static readonly int HDN_ENDDRAG;
			static readonly int HDN_ITEMCLICK;

			#endregion

			#region System consts

			// Hit test table parts
			static readonly int HTHSCROLL;
			static readonly int HTVSCROLL;
			
			// Mouse event flags
			static readonly uint MOUSEEVENTF_LEFTDOWN;
			
			#endregion

			// Private members
			private static InternalListViewMessageFilter s_messageFilter;

			#endregion
			
			private struct NMHEADER {
				public NMHDR hdr;
				public int iItem;
				public int iButton;
				public IntPtr pitem;
			}

			static InternalListView() {
				// The HDN_* header notification codes are negative offsets from HDN_FIRST (-300).
				// The divider double-click has separate ANSI (-305) and Unicode (-325) codes, and
				// both are handled.
				HDN_FIRST = -300;
				HDN_DIVIDERDBLCLICKA = HDN_FIRST - 5;
				HDN_DIVIDERDBLCLICKW = HDN_FIRST - 25;
				HDN_ENDDRAG = HDN_FIRST - 11;
				// This value is compared against header notifications in WndProc and raises
				// ColumnRButtonClick.
				HDN_ITEMCLICK = -5;
				
				HTHSCROLL = 6;
				HTVSCROLL = 7;

				MOUSEEVENTF_LEFTDOWN = 0x00000002;
				
				// One filter serves the whole application. It is registered the first time this
				// type is used and never removed. Individual list views join and leave it through
				// Add and Remove as their handles come and go.
				s_messageFilter = new InternalListViewMessageFilter();
				Application.AddMessageFilter(s_messageFilter);
			}

			/// <summary>
			/// A special wrapper around the ListView header control's window procedure in order to prevent the last column item from being resizable.
			/// </summary>
			private class HeaderWrapperToPreventLastColumnResizable : NativeWindow {
			
				private InternalListView _listview;

				/// <summary>
				/// Creates a new instance.
				/// </summary>
				/// <param name="headerControl">Handle of the header control.</param>
				/// <param name="listView">The owning list view.</param>
				public HeaderWrapperToPreventLastColumnResizable(IntPtr headerControl, InternalListView listView) {
					// The wrapper is only meant to exist while LastColumnResizable is false.
					// OnHandleCreated enforces this before constructing it.
					Debug.Assert(listView != null, "listView != null");
					Debug.Assert(!listView._treeTableView.LastColumnResizable, "!listView._treeTableView.LastColumnResizable");
					this.AssignHandle(headerControl);
					_listview = listView;
				}

				/// <summary>
				/// Overridden to handle special behaviour.
				/// </summary>
				/// <param name="m">Window message.</param>
				protected override void WndProc(ref Message m) {
					// A header that is not resizable must not report the divider after the last
					// column as a hit. Zero is returned for points within 10 px either side of the
					// summed column width. For example, with columns of 100 and 150 px, hits
					// between x = 240 and x = 260 are ignored, so no sizing cursor or drag can
					// start there.
					if (m.Msg == (int)Win32Messages.WM_NCHITTEST && !_listview._treeTableView.LastColumnResizable) {

						// If the move (resize) between the last column and the control's border/background is hit, the message is ignored.
						int x = Cursor.Position.X;
						int y = Cursor.Position.Y;
						Point point = _listview.PointToClient(Cursor.Position);
						int width = 0;
						for (int i = 0; i < _listview.Columns.Count; i++) {
							width += _listview.Columns[i].Width;
						}
						if (point.X > width - 10 && point.X < width + 10) {
							m.Result = (IntPtr)0;
							return;
						}

					}
					else if (m.Msg == (int)Win32Messages.WM_SETCURSOR && !_listview._treeTableView.LastColumnResizable) {
						
						// If the hit test code is zero, the message is ignored as well.
						if (BitHelper.LoWord((UInt32)(m.LParam.ToInt64() & 0xFFFFFFFF)) == 0) {
							return;
						}

					}

					base.WndProc(ref m);
				}

			}

			// State
			private bool _scrolling = false;
			private bool _disposed = false;

			private TreeTableView _treeTableView;
			
			// Internal controls
			private Control _editControl;
			private IntPtr _hwndHeaderControl;

			// Item management
			private IListViewItemList _itemList;
			private ISelectedListViewItemList _selectedItemList;

			// Private members
			private HeaderWrapperToPreventLastColumnResizable _specialHeaderWrapper;
			// Mono's list view paints its rows in a child window of its own, which also gets their clicks.
			private Control _itemControl;

			/// <summary>
			/// Initializes a new instance.
			/// </summary>
			/// <param name="treeTableView">The owner class that uses the InternalListView.</param>
			public InternalListView(TreeTableView treeTableView) {
				_treeTableView = treeTableView;
				
				_itemList = new ListViewItemCollectionWrapper(this);
				_selectedItemList = new SelectedListViewItemCollectionWrapper(this);
				View = View.Details;
				LabelEdit = false;
				FullRowSelect = true;
				AllowDrop = true;
				SmallImageList = new ImageList();
				
				// With UserPaint the list view skips its native item drawing and relies on
				// OnPaint. This lets the owning view paint tree lines, plus/minus signs and
				// renderer cells. Double buffering hides the flicker of that full repaint.
				SetStyle(ControlStyles.AllPaintingInWmPaint, true);
				SetStyle(ControlStyles.DoubleBuffer, true);
				SetStyle(ControlStyles.UserPaint, true);
			}
			
			public IListViewItemList ItemList {
				get {
					return _itemList;
				}
			}

			public ISelectedListViewItemList SelectedItemList {
				get {
					return _selectedItemList;
				}
			}

			[Obsolete("Use ItemList instead.", true)]
			new public ListView.ListViewItemCollection Items {
				get {
					return base.Items;
				}
			}
		
			[Obsolete("Use SelectedItemList instead.", true)]
			new public ListView.SelectedListViewItemCollection SelectedItems {
				get {
					return base.SelectedItems;
				}
			}

			public Control EditControl {
				get {
					return this._editControl;
				}
			}

			public event MouseEventHandler ColumnRButtonClick;

			/// <summary>
			/// Shows the given edit control within the list view, if no edit control is open yet.
			/// </summary>
			/// <param name="editControl">The edit control.</param>
			public void OpenEditControl(Control editControl) {
				if (this._editControl == null && editControl != null) {
					this._editControl = editControl;
					this._editControl.Visible = true;
					this.Controls.Add(this._editControl);
					this._editControl.Focus();
					// Composite edit controls get focus on their first combo box or text box.
					// Keystrokes then go straight to an input field, not to the container.
					foreach (Control child in _editControl.Controls) {
						if (child is ComboBox || child is TextBoxBase) {
							child.Focus();
							break;
						}
					}

					this._editControl.Leave += new EventHandler(OnEditControlLeave);
					this._editControl.KeyDown += new KeyEventHandler(OnEditControlKeyDown);
					// Leave and KeyDown are hooked on every nested child. Focus moving between
					// parts of a composite editor must be noticed, and Return and Escape must work
					// from any of them.
					this.RegisterChildControlsToEvents(this._editControl.Controls, true);
				}
			}

			/// <summary>
			/// Switches the item management between normal and virtual mode.
			/// </summary>
			/// <param name="bVirtualMode">'True' for virtual mode, otherwise 'False'.</param>
			public void SetVirtualMode(bool bVirtualMode) {
				if (bVirtualMode) {
					// In virtual mode the items live in a managed list that supplies them through
					// RetrieveVirtualItem. Selection is read from SelectedIndices, because the
					// native item collection is not available.
					_itemList = new VirtualListViewItemList(this);
					_selectedItemList = new VirtualSelectedListViewItemList(this);
					VirtualMode = true;
				}
				else {
					_itemList = new ListViewItemCollectionWrapper(this);
					_selectedItemList = new SelectedListViewItemCollectionWrapper(this);
					VirtualMode = false;
				}
			}

			protected override void WndProc(ref Message m) {
				if (_disposed == false) {
					// If the mouse is clicked the ListView will steal the focus.
					if ((m.Msg == (int)Win32Messages.WM_LBUTTONDOWN || m.Msg == (int)Win32Messages.WM_MBUTTONDOWN || m.Msg == (int)Win32Messages.WM_RBUTTONDOWN)
						&& this._treeTableView.ForceFocusOnClick && !Focused) {
						Focus();
					}

					// This second disposed check repeats the one above. The Focus call can run
					// handlers that dispose the control.
					if (_disposed == false) {
						switch (m.Msg) {
							case (int)Win32Messages.WM_NCLBUTTONDOWN:
							{
								int x = Cursor.Position.X;
								int y = Cursor.Position.Y;

								// WM_NCHITTEST expects screen coordinates packed as y in the high
								// word and x in the low word. The result tells whether the press
								// landed on a scroll bar.
								int result = (int)User32.SendMessage(this.Handle, (uint)Win32Messages.WM_NCHITTEST, 0, (uint)((y << 16) | x));
								if (m.LParam != IntPtr.Zero && (result == HTHSCROLL || result == HTVSCROLL)) {
									_scrolling = true;
								}
								break;
							}
							case (int)Win32Messages.WM_KEYDOWN: {
								// Scroll positions are sampled around the default key handling.
								// Keys such as arrows or PageDown that scroll the list then still
								// queue a Scroll event, just like the mouse wheel.
								int hpos1 = NativeMethods.GetScrollPosition(this, true);
								int vpos1 = NativeMethods.GetScrollPosition(this, false);
								// HookKeyDown returning true means the key was consumed, for
								// example Left and Right moving between cells. The native list
								// then never sees it.
								if (!_treeTableView.HookKeyDown((Keys)(int)m.WParam)) {
									base.WndProc(ref m);
									// Default handling of a key can close the hosting window.
									// Reading scroll positions from a disposed control would
									// throw.
									if (this.IsDisposed == true) {
										return;
									}
									int hpos2 = NativeMethods.GetScrollPosition(this, true);
									int vpos2 = NativeMethods.GetScrollPosition(this, false);
									if (hpos1 != hpos2 || vpos1 != vpos2) {
										_treeTableView.HookMouseWheel();
									}
								}
								return;
							}
							case (int)Win32Messages.WM_CHAR: {
								if (_treeTableView.HookChar((char)(int)m.WParam)) {
									return;
								}
								break;
							}
							case (int)Win32Messages.WM_PAINT:
							case (int)Win32Messages.WM_PRINT:
							case (int)Win32Messages.WM_PRINTCLIENT:
							{
								// Painting is skipped during BeginUpdate. DefWndProc still
								// validates the region, so Windows does not resend WM_PAINT in a
								// loop.
								if (_treeTableView.InUpdate) {
									DefWndProc(ref m);
									return;
								}
								break;
							}
							case (int)Win32Messages.WM_NOTIFY: {
								
								NMHDR nmhdr = (NMHDR)Marshal.PtrToStructure(m.LParam, typeof(NMHDR));
								// Only notifications from this list's own header are interpreted.
								// Other children, such as the edit control, send WM_NOTIFY too.
								if (nmhdr.hwndFrom != this._hwndHeaderControl) {
									break;
								}
								
								if (nmhdr.code == HDN_DIVIDERDBLCLICKA || nmhdr.code == HDN_DIVIDERDBLCLICKW) {

									NMHEADER header = (NMHEADER)Marshal.PtrToStructure(m.LParam, typeof(NMHEADER));
									// The header reports a view index, which is translated into
									// the model index the rest of the API uses.
									this._treeTableView.HookColumnHeaderDoubleClick(this._treeTableView.GetModelColumnIndex(header.iItem));
									return;

								}
								else if (nmhdr.code == HDN_ITEMCLICK) {

									if (ColumnRButtonClick != null) {
										MouseEventArgs e = new MouseEventArgs(MouseButtons.Right, 1, Control.MousePosition.X, Control.MousePosition.Y, 0);
										ColumnRButtonClick(this, e);
										return;
									}

								}
								else if (nmhdr.code == HDN_ENDDRAG) {
									NMHEADER nmheader = (NMHEADER)Marshal.PtrToStructure(m.LParam, typeof(NMHEADER));
									this._treeTableView.HookColumnHeaderEndDrag(nmheader.iItem);
									// Returning 1 from HDN_ENDDRAG tells the header to cancel its
									// own reordering. The move is instead performed later by
									// DelayedMoveColumnHandler, keeping the mapper and headers in
									// step.
									m.Result = (IntPtr)1;
									return;
								}

								break;
							}
							case (int)Win32Messages.WM_LBUTTONDOWN: {
								if (this._treeTableView.HookLButtonDown(this.PointToClient(Control.MousePosition))) {
									return;
								}
								break;
							}
							case (int)Win32Messages.WM_LBUTTONDBLCLK: {
								if (this._treeTableView.HookLButtonDblClk(this.PointToClient(Control.MousePosition))) {
									return;
								}
								break;
							}
							case (int)Win32Messages.WM_RBUTTONDOWN: {
								if (this._treeTableView.HookRButtonDown(this.PointToClient(Control.MousePosition))) {
									return;
								}
								break;
							}
							case (int)Win32Messages.WM_HSCROLL:
							case (int)Win32Messages.WM_VSCROLL: {
								if (this._treeTableView.HookScroll()) {
									return;
								}
								break;
							}
							// Capture changes when a scroll-bar drag ends. If the left button is
							// still down over a scroll bar, a new button press is synthesised so
							// scrolling carries on, for example during a held arrow click.
							case (int)Win32Messages.WM_CAPTURECHANGED: {
								int x = Cursor.Position.X;
								int y = Cursor.Position.Y;

								int result = (int)User32.SendMessage(this.Handle, (uint)Win32Messages.WM_NCHITTEST, 0, (uint)((y << 16) | x));
								// The _scrolling flag tracks whether the current capture started
								// on a scroll bar. Only the end of such a capture triggers the
								// replayed press.
								if (m.LParam != IntPtr.Zero && (result == HTHSCROLL || result == HTVSCROLL)) {
									_scrolling = true;
								}
								else {
									if (_scrolling) {
										_scrolling = false;
										// A scroll operation has ended. If the left button is still pressed over a scroll bar, the button press is sent again.
										if (Control.MouseButtons == MouseButtons.Left && (result == HTHSCROLL || result == HTVSCROLL)) {
											mouse_event(MOUSEEVENTF_LEFTDOWN, (uint)x, (uint)y, 0, (UIntPtr)0);
										}
									}
								}

								break;
							}
						}
						base.WndProc(ref m);
					}
				}
				else {
					base.WndProc(ref m);
				}
			}

			protected override void OnLeave(EventArgs e) {
				base.OnLeave(e);
				if (this.EditControl != null) {
					this._treeTableView.HandleEditControlLostFocus();
				}
			}

			protected override void OnSelectedIndexChanged(EventArgs e) {
				this._selectedItemList.Invalidate();
				base.OnSelectedIndexChanged(e);
			}

			protected override void OnVirtualItemsSelectionRangeChanged(ListViewVirtualItemsSelectionRangeChangedEventArgs e) {
				this._selectedItemList.Invalidate();
				base.OnVirtualItemsSelectionRangeChanged(e);
			}

			[DllImport("user32.dll", EntryPoint = "mouse_event")]
			static extern void mouse_event(uint dwFlags, uint dx, uint dy, uint dwData, UIntPtr dwExtraInfo);

			#region Message filtering

			/// <summary>
			/// This is called by the shared application filter for every queued message. It acts
			/// only on messages whose window has this view as an ancestor, and it may swallow
			/// Return, Escape and wheel messages before the focused child handles them.
			/// </summary>
			public bool PreFilterMessage(ref Message m) {

				if (_treeTableView.IsDisposed) {
					return false;
				}

				bool found = false;
				try {
					// The ancestor walk uses native parents, so messages for edit controls nested
					// inside the list also count as belonging to this view.
					for (IntPtr p = m.HWnd; p != IntPtr.Zero; p = User32.GetParent(p)) {
						if (p == _treeTableView.Handle) {
							found = true;
							break;
						}
					}
				}
				catch (Exception) {

					// This can happen if the filter isn't removed. In this case the tooltip would idle in the background and probably stays visible if the application is closed.
					// Therefore, this is a critical section that might produce several exceptions for each message filter instance created. Nevertheless the order should be not significant.
					// Because some messages are always produced in the background (e.g. WM_TIMER).
					return false;

				}

				if (found) {
					if (_itemControl != null && m.HWnd == _itemControl.Handle && (m.Msg == (int)Win32Messages.WM_LBUTTONDOWN || m.Msg == (int)Win32Messages.WM_LBUTTONDBLCLK || m.Msg == (int)Win32Messages.WM_RBUTTONDOWN)) {
						// The clicks on Mono's rows take the same hooks as the list view's own in WndProc.
						if (this._treeTableView.ForceFocusOnClick && !Focused) {
							Focus();
						}
						Point point = this.PointToClient(Control.MousePosition);
						return m.Msg == (int)Win32Messages.WM_LBUTTONDOWN ? this._treeTableView.HookLButtonDown(point)
							: m.Msg == (int)Win32Messages.WM_LBUTTONDBLCLK ? this._treeTableView.HookLButtonDblClk(point) : this._treeTableView.HookRButtonDown(point);
					}
					if (m.Msg == (int)Win32Messages.WM_KEYDOWN) {
						Keys keyCode = (Keys)(int)m.WParam.ToInt64();
						ushort ctrl = User32.GetKeyState((int)Keys.ControlKey);
						switch (keyCode) {
							case Keys.Return: {
								// GetKeyState sets bit 0x8000 while Ctrl is held. Ctrl+Return is
								// left to the editor, for example to insert a line break in
								// multi-line text.
								return (ctrl & 0x8000) == 0 && this._treeTableView.HookReturn();
							}
							case Keys.Escape: {
								return this._treeTableView.HookEscape();
							}
						}
					}
					else if (m.Msg == (int)Win32Messages.WM_MOUSEWHEEL) {
						// The wheel is never consumed here, because HookMouseWheel returns false.
						// It only queues a Scroll event.
						return this._treeTableView.HookMouseWheel();
					}
				}

				return false;
			}

			#endregion

			private void OnEditControlKeyDown(object sender, KeyEventArgs e) {
				if (this.EditControl != null) {
					ushort ctrl = User32.GetKeyState((int)Keys.ControlKey);
					switch (e.KeyCode) {
						case Keys.Return: {
							if ((ctrl & 0x8000) == 0 && this._treeTableView.HookReturn()) {
								e.Handled = true;
							}
							break;
						}
						case Keys.Escape: {
							if (this._treeTableView.HookEscape()) {
								e.Handled = true;
							}
							break;
						}
					}
				}
			}

			private void OnEditControlLeave(object sender, EventArgs e) {
			
				// The edit control may be a composite, so we want to determine
				// whether the new active window or control is within the edit
				// control.

				Form activeForm = null;
				if (this.EditControl != null) {
					for (Control active = this.EditControl.Parent; active != null; active = active.Parent) {
						if (active is Form) {
							activeForm = (Form)active;
							break;
						}
					}
				}

				// Losing focus ends the edit only when focus left the whole editor and its form is
				// still the active one. Switching to another application, or opening a dropdown
				// owned by the editor, does not commit the edit.
				if (this.EditControl != null && !this.EditControl.Focused && !this.EditControl.ContainsFocus && Form.ActiveForm == activeForm) {
					this._treeTableView.HandleEditControlLostFocus();
				}
			
			}
		
			/// <summary>
			/// Registers to all possible focus recepient controls within the edit control.
			/// </summary>
			/// <param name="controls">The controls.</param>
			/// <param name="bRegister">Specifies whether to register or deregister.</param>
			private void RegisterChildControlsToEvents(Control.ControlCollection controls, bool bRegister) {
				foreach (Control control in controls) {
					if (bRegister) {
						control.Leave += new EventHandler(OnEditControlLeave);
						control.KeyDown += new KeyEventHandler(OnEditControlKeyDown);
					}
					else {
						control.Leave -= new EventHandler(OnEditControlLeave);
						control.KeyDown -= new KeyEventHandler(OnEditControlKeyDown);
					}
					RegisterChildControlsToEvents(control.Controls, bRegister);
				}
			}
		
			protected override void OnSearchForVirtualItem(SearchForVirtualItemEventArgs e) {
				base.OnSearchForVirtualItem(e);
				// The search is case-insensitive and wraps around. It checks from the start index
				// to the end first, then from the top back to the start index.
				string value = e.Text.ToLower();
				for (int i = e.StartIndex; i < this.ItemList.Count; i++) {
					if (this.ItemList[i].SubItems[0].Text.ToLower().StartsWith(value)) {
						e.Index = i;
						return;
					}
				}
				for (int i = 0; i < e.StartIndex; i++) {
					if (this.ItemList[i].SubItems[0].Text.ToLower().StartsWith(value)) {
						e.Index = i;
						break;
					}
				}
			}

			/// <summary>
			/// Closes the native edit control returned by the the list view item.
			/// </summary>
			public void CloseEditControl() {
			
				if (this.EditControl != null) {
					Control control = this.EditControl;
					// Focus returns to the list before the editor is removed. Otherwise disposing
					// a focused control could send focus elsewhere and fire its Leave handler
					// again.
					this.Focus();
					this.Controls.Remove(this.EditControl);
					control.Leave -= new EventHandler(OnEditControlLeave);
					control.KeyDown -= new KeyEventHandler(OnEditControlKeyDown);
					// Handlers are detached from children before disposal. Leave events raised
					// while the control is torn down would otherwise call back into EndEdit.
					this.RegisterChildControlsToEvents(this.EditControl.Controls, false);
					control.Dispose();
					// Clearing the reference is what the rest of the view treats as "not editing".
					this._editControl = null;
				}

			}

			protected override void OnColumnReordered(ColumnReorderedEventArgs e) {
				base.OnColumnReordered(e);
				_treeTableView.HandleColumnReordered();
			}
			
			/// <summary>
			/// Retrieves the bounding rectangle for a cell in a row.
			/// </summary>
			/// <param name="item">The list view item.</param>
			/// <returns>The bounding rectangle for a cell in a row or <see cref="Rectangle.Empty"/> if the list view item or node could not be found.</returns>
			/// <remarks>This method will determine whether either the list has been set into normal mode (<see cref="System.Windows.Forms.ListView.VirtualMode"/> == false) or 
			/// virtual mode (<see cref="VirtualMode"/> == true)).</remarks>
			internal Rectangle GetBounds(ListViewItem item) {

				try {
					if (this.VirtualMode) {
						// The list contains all the items in virtual mode, hence just check if the item is present and retrieve the bounds by using the
						// current scrolling position.
						int i = this.ItemList.IndexOf(item);
						int topIndex = this.ItemList.IndexOf(this.TopItem);
						if (i >= 0 && topIndex >= 0) {
							int topOffset = this.GetItemRect(topIndex).Top;
							int height = GetItemRect(i).Height;
							return new Rectangle(0, (i - topIndex) * height + topOffset, this.Width, height);
						}
						else {
							return Rectangle.Empty;
						}
					}
					else {
						return item.Bounds;
					}
				}
				catch (ArgumentException) {
					return Rectangle.Empty;
				}

			}

			/// <summary>
			/// Overridden to handle native column header events.
			/// </summary>
			/// <param name="e">Event argument.</param>
			protected override void OnHandleCreated(EventArgs e) {
				base.OnHandleCreated(e);

				// The list view joins the shared message filter only while its handle exists, and
				// leaves it in OnHandleDestroyed and Dispose.
				s_messageFilter.Add(this);

				// The header handle is stored so that WM_NOTIFY can recognise header notifications
				// and the non-resizable wrapper can subclass the header.
				this._hwndHeaderControl = new IntPtr(User32.SendMessage(this.Handle, (uint)Win32Messages.LVM_GETHEADER, 0, 0));
				
				// If the ListView has LastColumnResizable set to false, we need to set a special control wrapper for the header window in order to activate
				// the custom behaviour.
				if (this._hwndHeaderControl != IntPtr.Zero && !this._treeTableView.LastColumnResizable) {
					this._specialHeaderWrapper = new HeaderWrapperToPreventLastColumnResizable(this._hwndHeaderControl, this);
				}

				// Under Mono the rows are painted by the list view's item control: the tree table view paints over them.
				FieldInfo itemControl = typeof(ListView).GetField("item_control", BindingFlags.NonPublic | BindingFlags.Instance);
				if (itemControl != null && this._itemControl == null) {
					this._itemControl = (Control)itemControl.GetValue(this);
					this._itemControl.Paint += (sender, pe) => OnPaint(pe);
				}
			}

			/// <summary>
			/// Overridden to handle the removing of the special header control wrapper.
			/// </summary>
			/// <param name="e">Event argument.</param>
			protected override void OnHandleDestroyed(EventArgs e) {
			
				if (this._specialHeaderWrapper != null) {
					// ReleaseHandle un-subclasses the header before its window is destroyed.
					this._specialHeaderWrapper.ReleaseHandle();
					this._specialHeaderWrapper = null;
				}

				s_messageFilter.Remove(this);

				base.OnHandleDestroyed(e);
			}

			/// <summary>
			/// Overridden to let the tree table view paint the nodes.
			/// </summary>
			/// <param name="e">Event argument.</param>
			protected override void OnPaint(PaintEventArgs e) {
				// During BeginUpdate both the custom drawing and the base painting are skipped.
				// The single repaint comes from EndUpdate.
				if (this._treeTableView.InUpdate == false) {
					this._treeTableView.HandlePaint(e);
					base.OnPaint(e);
				}
			}

			protected override void Dispose(bool disposing) {
				// The view is removed from the shared filter first. Messages still being
				// dispatched must not reach a half-disposed instance.
				s_messageFilter.Remove(this);
				if (IsHandleCreated) {
					// An explicit WM_DESTROY is sent while a handle exists, before the base
					// disposal runs. _disposed is set only afterwards, so messages produced by
					// that destruction still take the normal path in WndProc.
					User32.SendMessage(Handle, (int)Win32Messages.WM_DESTROY, 0, 0);
				}
				_disposed = true;
				base.Dispose(disposing);
			}

		}

		/// <summary>
		/// Forwards application messages to all list views whose handle has been created.
		/// </summary>
		private class InternalListViewMessageFilter : IMessageFilter {

			private LList<InternalListView> _views = new LList<InternalListView>();

			internal void Add(InternalListView view) {
				_views.Add(view);
			}

			internal void Remove(InternalListView view) {
				_views.Remove(view);
			}

			public bool PreFilterMessage(ref Message m) {
				bool bHandled = false;
				// Views are asked newest first, and the first one that handles the message stops
				// the loop. Each view itself ignores messages outside its own window tree.
				for (int i = _views.Count - 1; !bHandled && i >= 0; i--) {
					bHandled = _views[i].PreFilterMessage(ref m);
				}
				return bHandled;
			}

		}

		#region Item access emulation collection classes

		private interface IListViewItemList {
			void Clear();
			int Count {
				get;
			}
			int IndexOf(ListViewItem item);
			void Insert(int nIndex, ListViewItem item);
			void InsertRange(int nIndex, IList<ListViewItem> items);
			ListViewItem this[int nIndex] {
				get;
			}
			void Remove(ListViewItem item);
			void RemoveAt(int nIndex);
			void RemoveRange(int nIndex, int nLength);
		}

		private class ListViewItemCollectionWrapper : IListViewItemList {

			private ListView _listView;

			internal ListViewItemCollectionWrapper(ListView listView) {
				if (listView == null) {
					throw new ArgumentNullException("listView");
				}
				_listView = listView;
			}

			public void Clear() {
				_listView.Items.Clear();
			}

			public int Count {
				get {
					return _listView.Items.Count;
				}
			}

			public int IndexOf(ListViewItem item) {
				if (item == null) {
					return -1;
				}
				else if (item.Index >= 0 && item.Index < _listView.Items.Count && _listView.Items[item.Index] == item) {
					return item.Index;
				}
				else {
					// Mono renumbers Index only at layout, which BeginUpdate defers, so it can be stale.
					return _listView.Items.IndexOf(item);
				}
			}

			public void Insert(int nIndex, ListViewItem item) {
				_listView.Items.Insert(nIndex, item);
			}

			public void InsertRange(int nIndex, IList<ListViewItem> items) {
				foreach (ListViewItem item in items) {
					_listView.Items.Insert(nIndex++, item);
				}
			}

			public ListViewItem this[int nIndex] {
				get {
					return _listView.Items[nIndex];
				}
			}

			public void Remove(ListViewItem item) {
				_listView.Items.Remove(item);
			}

			public void RemoveAt(int nIndex) {
				_listView.Items.RemoveAt(nIndex);
			}

			public void RemoveRange(int nIndex, int nLength) {
				// Removing repeatedly at one index removes the following nLength items, because
				// each removal shifts the rest up.
				for (int i = 0; i < nLength; i++) {
					_listView.Items.RemoveAt(nIndex);
				}
			}

		}

		private class VirtualListViewItemList : IListViewItemList {

			private ListView _listView;
			private LList<ListViewItem> _items = new LList<ListViewItem>();

			internal VirtualListViewItemList(ListView listView) {
				if (listView == null) {
					throw new ArgumentNullException("listView");
				}
				_listView = listView;
				_listView.RetrieveVirtualItem += new RetrieveVirtualItemEventHandler(OnRetrieveVirtualItem);
			}

			public void Clear() {
				_items.Clear();
				_listView.VirtualListSize = 0;
				// Native virtual lists must be told the new size after every change, and Update
				// repaints right away so no stale rows remain.
				_listView.Update();
			}

			public int Count {
				get {
					return _items.Count;
				}
			}

			public int IndexOf(ListViewItem item) {
				if (item == null) {
					return -1;
				}
				else if (item.Index >= 0 && item.Index < _items.Count && _items[item.Index] == item) {
					return item.Index;
				}
				else {
					return _items.IndexOf(item);
				}
			}

			public void Insert(int nIndex, ListViewItem item) {
				_items.Insert(nIndex, item);
				_listView.VirtualListSize = _items.Count;
				_listView.Update();
			}

			public void InsertRange(int nIndex, IList<ListViewItem> items) {
				_items.InsertRange(nIndex, items);
				_listView.VirtualListSize = _items.Count;
				_listView.Update();
			}

			public ListViewItem this[int nIndex] {
				get {
					return _items[nIndex];
				}
			}

			public void Remove(ListViewItem item) {
				_items.Remove(item);
				_listView.VirtualListSize = _items.Count;
				_listView.Update();
			}

			public void RemoveAt(int nIndex) {
				_items.RemoveAt(nIndex);
				_listView.VirtualListSize = _items.Count;
				_listView.Update();
			}

			public void RemoveRange(int nIndex, int nLength) {
				// Items are deselected before they are removed. A virtual list keeps selection by
				// index, so a removed selected index would otherwise select whatever row slides
				// into it.
				for (int i = 0; i < nLength; i++) {
					if (_items[nIndex + i].Selected) {
						_items[nIndex + i].Selected = false;
					}
				}
				for (int i = 0; i < nLength; i++) {
					_items.RemoveAt(nIndex);
				}
				_listView.VirtualListSize = _items.Count;
				_listView.Update();
			}

			private void OnRetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e) {
				if (e.ItemIndex >= 0 && e.ItemIndex < _items.Count) {
					e.Item = _items[e.ItemIndex];
					// Items may carry fewer subitems than there are columns. Padding with empty
					// strings avoids native lookups of a missing subitem.
					for (int i = _listView.Columns.Count - e.Item.SubItems.Count; i > 0; i--) {
						e.Item.SubItems.Add(String.Empty);
					}
				}
			}

		}

		private interface ISelectedListViewItemList {
			bool Contains(ListViewItem item);
			void CopyTo(ListViewItem[] items, int nIndex);
			int Count {
				get;
			}
			void Invalidate();
			ListViewItem this[int nIndex] {
				get;
			}
		}

		private class SelectedListViewItemCollectionWrapper : ISelectedListViewItemList {

			private ListView _listView;

			internal SelectedListViewItemCollectionWrapper(ListView listView) {
				if (listView == null) {
					throw new ArgumentNullException("listView");
				}
				_listView = listView;
			}

			public bool Contains(ListViewItem item) {
				return item != null && item.Selected;
			}

			public void CopyTo(ListViewItem[] items, int nIndex) {
				_listView.SelectedItems.CopyTo(items, nIndex);
			}

			public int Count {
				get {
					return _listView.SelectedItems.Count;
				}
			}

			public ListViewItem this[int nIndex] {
				get {
					return _listView.SelectedItems[nIndex];
				}
			}

			/// <summary>
			/// The non-virtual wrapper reads selection live from the control, so there is nothing
			/// cached to drop.
			/// </summary>
			public void Invalidate() {
			}

		}

		private class VirtualSelectedListViewItemList : ISelectedListViewItemList {

			private InternalListView _listView;
			private LList<ListViewItem> _selectedItemList;
			private LDictionary<ListViewItem, object> _selectedItemSet;

			internal VirtualSelectedListViewItemList(InternalListView listView) {
				if (listView == null) {
					throw new ArgumentNullException("listView");
				}
				_listView = listView;
			}

			public bool Contains(ListViewItem item) {
				this.Refresh();
				return _selectedItemSet.ContainsKey(item);
			}

			public void CopyTo(ListViewItem[] items, int nIndex) {
				this.Refresh();
				_selectedItemList.CopyTo(items, nIndex);
			}

			public int Count {
				get {
					this.Refresh();
					return _selectedItemList.Count;
				}
			}

			public ListViewItem this[int nIndex] {
				get {
					this.Refresh();
					return _selectedItemList[nIndex];
				}
			}

			public void Invalidate() {
				_selectedItemList = null;
				_selectedItemSet = null;
			}

			/// <summary>
			/// The selection snapshot is rebuilt lazily after Invalidate. Indices beyond the
			/// current item count are skipped, because SelectedIndices can briefly lag behind a
			/// shrinking list.
			/// </summary>
			private void Refresh() {
				if (this._selectedItemList == null || this._selectedItemSet == null) {
					this._selectedItemList = new LList<ListViewItem>();
					this._selectedItemSet = new LDictionary<ListViewItem, object>();
					foreach (int index in this._listView.SelectedIndices) {
						if (index >= 0 && index < this._listView.ItemList.Count) {
							ListViewItem item = this._listView.ItemList[index];
							this._selectedItemList.Add(item);
							this._selectedItemSet[item] = null;
						}
					}
				}
			}

		}

		#endregion

		#region System wide messages

		/// <summary>
		/// Header item descriptor used to set the sort icon of a column header.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct HDITEM {
			public int mask;
			public int cxy;
			[MarshalAs(UnmanagedType.LPTStr)]
			public string pszText;
			public IntPtr hbm;
			public int cchTextMax;
			public int fmt;
			public int lParam;
			public int iImage;
			public int iOrder;
		}

		// Header item format flags.
		static readonly int HDF_SORTDOWN = 0x0200;
		static readonly int HDF_SORTUP = 0x0400;
		static readonly int HDF_LEFT = 0;
		static readonly int HDF_RIGHT = 0x0001;
		static readonly int HDF_CENTER = 0x0002;
		static readonly int HDF_STRING = 0x4000;
		static readonly int HDF_BITMAP_ON_RIGHT = 0x1000;
		
		static readonly int HDM_FIRST = 0x1200;
		static readonly int HDM_SETITEM = HDM_FIRST + 0x000C;

		static readonly int HDI_FORMAT = 0x0004;

		static readonly int LVM_FIRST = 0x1000;
		static readonly int LVM_GETHEADER = LVM_FIRST + 31;

		private const int WM_GETOBJECT = 0x003D;
		
		/// <summary>
		/// Retrieves the window at the given screen point.
		/// </summary>
		/// <param name="point">The screen point.</param>
		/// <returns>The window handle.</returns>
		[DllImport("user32.dll", EntryPoint = "WindowFromPoint")]
		private static extern IntPtr WindowFromPoint(POINT point);

		[DllImport("user32.dll", EntryPoint = "SendMessage")]
		private static extern IntPtr SendMessage(IntPtr Handle, int msg, int wParam, ref HDITEM lParam);

		[DllImport("user32.dll", EntryPoint = "SendMessage")]
		private static extern IntPtr SendMessage(IntPtr Handle, int msg, IntPtr wParam, IntPtr lParam);

		#endregion

		#region Private bookkeeping for columns

		/// <summary>
		/// Maintains the relation between view column indices and model column indices.
		/// </summary>
		private class ColumnIndexMapper {

			private ITreeTableModel _model;
			private int[] _modelIndices;
			private int[] _viewIndices;

			public ColumnIndexMapper(ITreeTableModel model) {

				_model = model;

				// Without a model, the mapper is empty and both lookups return their argument
				// unchanged, mapping every index to itself.
				int count = _model != null ? _model.ColumnCount : 0;
				_viewIndices = new int[count];
				_modelIndices = new int[count];
				for (int i = 0; i < count; i++) {
					_viewIndices[i] = i;
					_modelIndices[i] = i;
				}

			}

			public int GetModelIndex(int viewColumnIndex) {
				if (_model == null) {
					return viewColumnIndex;
				}
				else if (viewColumnIndex >= _modelIndices.Length) {
					return -1;
				}
				return _modelIndices[viewColumnIndex];
			}

			public int GetViewIndex(int modelColumnIndex) {
				if (_model == null) {
					return modelColumnIndex;
				}
				return _viewIndices[modelColumnIndex];
			}

			/// <summary>
			/// Both directions must be updated together, or model→view and view→model lookups will
			/// disagree. Callers pass a full permutation; a partial one leaves stale entries.
			/// </summary>
			public void SetViewIndex(int modelColumnIndex, int viewColumnIndex) {
				_viewIndices[modelColumnIndex] = viewColumnIndex;
				_modelIndices[viewColumnIndex] = modelColumnIndex;
			}

		}

		private class ColumnAttributes {

			#region Private

			private bool _bEditable = true;
			private ITreeTableViewEditor _editor;
			/// <summary>
			/// -1 means "not cached". GetColumnBounds fills these values on demand and
			/// InvalidateCachedColumnInfo resets them.
			/// </summary>
			private int _nCachedWidth = -1;
			private int _nCachedX = -1;
			private ITreeTableViewRenderer _renderer;

			#endregion
			
			public int CachedWidth {
				get {
					return this._nCachedWidth;
				}
				set {
					this._nCachedWidth = value;
				}
			}

			public int CachedX {
				get {
					return this._nCachedX;
				}
				set {
					this._nCachedX = value;
				}
			}

			public bool Editable {
				get {
					return this._bEditable;
				}
				set {
					this._bEditable = value;
				}
			}

			public ITreeTableViewEditor Editor {
				get {
					return this._editor;
				}
				set {
					this._editor = value;
				}
			}

			public ITreeTableViewRenderer Renderer {
				get {
					return this._renderer;
				}
				set {
					this._renderer = value;
				}
			}

		}

		#endregion

		/// <summary>
		/// Update handle that ends a begin update/end update group when disposed.
		/// </summary>
		public struct UpdateHandleImpl : IDisposable {
			
			private readonly TreeTableView _view;

			/// <summary>
			/// Creates a new instance.
			/// </summary>
			/// <param name="view">The view.</param>
			internal UpdateHandleImpl(TreeTableView view) {
				this._view = view;
			}

			/// <summary>
			/// Like <see cref="TreeTableView.EndUpdate()"/>
			/// </summary>
			public void Dispose() {
				// Disposing the handle does only EndUpdate. The matching BeginUpdate is the
				// caller's job before the handle is used in a using block.
				this._view.EndUpdate();
			}
		}

		private static bool s_discovered = false;
		/// <summary>
		/// Listeners are compared by identity. The same listener picked up from several loaded
		/// copies of this type is then stored only once.
		/// </summary>
		private static HashSet<object> s_treeViewEventListeners = new HashSet<object>(IdentityComparer<object>.Instance);

		/// <summary>
		/// Collects the event listeners registered in other loaded copies of this type.
		/// </summary>
		private void CollectEventListeners() {
			try {
				Type myType = typeof(TreeTableView);
				String name = myType.FullName.ToString();

				foreach (Assembly assemblyABi in AppDomain.CurrentDomain.GetAssemblies()) {
					if (!myType.Assembly.Equals(assemblyABi)) {

						Type taType = assemblyABi.GetType(name);
						if (taType != null) {

							// Get the event listeners.
							FieldInfo taFrames = taType.GetField("s_treeViewEventListeners", BindingFlags.Static | BindingFlags.NonPublic);
							if (taFrames != null) {
								IEnumerable<object> listeners = taFrames.GetValue(taType) as IEnumerable<object>;
								if (listeners != null) {
									foreach (object listener in listeners) {
										s_treeViewEventListeners.Add(listener);
									}
								}
							}

						}

					}
				}

				// The flag is set only when discovery finished without an exception. A failed
				// attempt is retried by the next constructor.
				s_discovered = true;
			}
			catch {
			}
		}

		/// <summary>
		/// Registers a new event listener.
		/// </summary>
		/// <param name="frame">The new event listener.</param>
		public static void RegisterEventListener(object frame) {
			if (s_treeViewEventListeners != null) {
				s_treeViewEventListeners.Add(frame);
			}
		}

		// GDI objects
		private static Brush s_activeSelectionBrush;
		private static Color s_gridLineColor;
		private static Brush s_inactiveSelectionBrush;
		private static Image s_minusImage;
		private static Image s_plusImage;
		private static Pen s_focusPen;
		private static Pen s_gridLinePen;
		private static Pen s_plusMinusLinePen;
		private static Timer s_timer;

		/// <summary>
		/// Returns the grid line color.
		/// </summary>
		public static Color GridLineColor {
			get {
				return s_gridLineColor;
			}
		}

		static TreeTableView() {
			
			s_minusImage = ResourceHelper.LoadBitmap(typeof(TreeTableView), "ZalteVo.Images.Minus.bmp", Point.Empty);
			s_plusImage = ResourceHelper.LoadBitmap(typeof(TreeTableView), "ZalteVo.Images.Plus.bmp", Point.Empty);
			
			s_timer = new Timer();
			// The 50 ms tick drives coalesced events, delayed editing, tooltips and queued column
			// moves for every view.
			s_timer.Interval = 50;
			s_timer.Enabled = true;

		}

		#endregion

		#region Values stored for members

		// Misc
		private Brush _backgroundBrush;
		private bool _bAutoRestoreSelection;
		private bool _bDoNotShrinkAutomatically = false;
		private bool _bFocusedColumnChanged;
		private bool _bForceFocusOnClick = false;
		private bool _bGridLines = false;
		private bool _bHandleDestroyed;
		private bool _bHovered;
		private bool _bImmediateEdit;
		private bool _bInAdjustColumnWidths;
		private bool _bInBeginEdit;
		private bool _bInEndEdit;
		private bool _bKeepColumnWidthsAdjusted;
		private bool _bNoSearchStrings;
		private bool _bOnlyWhenFocused;
		private bool _bOpenEditOnDblClk;
		private bool _bQueueFocusedColumnChanged;
		private bool _bQueueScroll;
		private bool _bQueueSelectionChanged;
		private bool _bReadOnly;
		private bool _bSelectionChanged;
		private bool _bShowLines = true;
		private bool _bShowPlusMinus = true;
		private bool _bShowRootLines = true;
		private bool _bWindowInFront;
		private bool _toggleOnDblClk;
		private bool _lastColumnResizable = true;

		// Proxies for delayed operations
		private DelayedEndEditErrorHandler _delayedEndEditorErrorHandler;
		private DelayedMoveColumnHandler _delayedMoveColumnHandler;

		// Mouse events
		private Point _currentHoverPosition = Point.Empty;
		private Point _currentMousePosition = Point.Empty;
		private long _hoverStartTicks;

		// Tooltip
		private ToolTip _toolTip;
		private Rectangle _toolTipRectangle = Rectangle.Empty;

		// Editing
		private TreeTableViewNode _focusedNode;
		private int _nFocusedModelColumnIndex = -1;
		private long _nDelayAutoScroll = -1;
		private long _nDelayBeginEdit = -1;
		private Rectangle _rectDelayBeginEdit = Rectangle.Empty;
		private int _iBeginSelect;
		private TreeTableViewNode _topNodeToPreserve;

		// Update handling
		private int _nUpdateCount;

		// Private members
		private InternalListView _listView;
		private TreeTableViewUiaProvider _uiaProvider;
		private IContainer components;
		
		// Model related
		private ITreeTableModel _model;
		private ColumnIndexMapper _columnIndexMapper = new ColumnIndexMapper(null);
		private int _iStoredTopNodeIndex;
		private LHashSet<ITreeTableNode> _hsStoredExpandedNodes = new LHashSet<ITreeTableNode>();
		private LHashSet<ITreeTableNode> _hsStoredSelectedNodes = new LHashSet<ITreeTableNode>();
		private LDictionary<TreeTableViewNode, ITreeTableNode> _nodeToModel = new LDictionary<TreeTableViewNode, ITreeTableNode>();
		private LDictionary<ITreeTableNode, TreeTableViewNode> _modelToNode = new LDictionary<ITreeTableNode, TreeTableViewNode>();
		private TreeTableViewNodeCollection _nodes;
		private SelectedTreeTableViewNodeCollection _selNodes;

		// Columns/Renderers/Editors
		private int _nIndent = 20;
		private ColumnAttributes[] _columnAttributes = new ColumnAttributes[0];

		// Cache
		private LDictionary<Point, bool> _hasLevelAfterNodeCache = new LDictionary<Point, bool>();
		private LDictionary<Point, bool> _hasLevelBeforeNodeCache = new LDictionary<Point, bool>();

		#endregion

		#region Public events

		public event TreeTableViewEventHandler AfterCollapse;
		public event TreeTableViewEditEventHandler AfterEdit;
		public event TreeTableViewEditEventHandler AfterEditAccepted;
		public event TreeTableViewEditEventHandler AfterEditCancelled;
		public event TreeTableViewEventHandler AfterExpand;
		public event TreeTableViewCancelEventHandler BeforeCollapse;
		public event TreeTableViewEditEventHandler BeforeEdit;
		public event TreeTableViewCancelEventHandler BeforeExpand;
		public event ColumnClickEventHandler ColumnClick;
		public event ColumnClickEventHandler ColumnDblClick;
		public event MouseEventHandler ColumnRClick;
		public event EventHandler ColumnWidthChanged;
		public event ColumnWidthChangingEventHandler ColumnWidthChanging;
		public event EventHandler FocusedColumnChanged;
		public event EventHandler NodeActivate;
		public event TreeTableViewDragEventHandler NodeDrag;
		public event EventHandler Scroll;
		/// <summary>
		/// Raised whenever the set of selected nodes changes. Multiple selection changes in a row are coalesced until the control is idle, at which point the event
		/// is raised once.
		/// </summary>
		public event EventHandler SelectionChanged;

		#endregion

		#region Private properties

		/// <summary>
		/// The server specific protocol for UIA.
		/// </summary>
		private IRawElementProviderSimple Provider {
			get {
				if (this._uiaProvider == null) {
					this._uiaProvider = new TreeTableViewUiaProvider(this);
				}
				return _uiaProvider;
			}
		}

		/// <summary>
		/// The first item in the view (on screen).
		/// </summary>
		private ListViewItem FirstItemInView {
			get {
				return this._listView.TopItem;
			}
		}

		/// <summary>
		/// The last item in the view (on screen).
		/// </summary>
		private ListViewItem LastItemInView {
			get {
				
				if (this._listView.TopItem == null) {
					return null;
				}
				
				int nIndex = this._listView.ItemList.Count - 1;
				for (int i = this._listView.ItemList.IndexOf(this._listView.TopItem); i < this._listView.ItemList.Count; i++) {
					if (this._listView.GetBounds(this._listView.ItemList[i]).Bottom > this.Height) {
						nIndex = Math.Max(i - 1, 0);
						break;
					}
				}
				return this._listView.ItemList[nIndex];

			}
		}
		
		/// <summary>
		/// Returns whether a selection update is in progress.
		/// </summary>
		internal bool InSelect {
			get {
				return this._iBeginSelect > 0;
			}
		}

		/// <summary>
		/// Returns whether an update is in progress.
		/// </summary>
		private bool InUpdate {
			get {
				return this._nUpdateCount > 0;
			}
		}

		#endregion

		#region Constructor

		public TreeTableView() {
			
			if (s_discovered == false) {
				CollectEventListeners();
			}

			InitializeComponent();

			this._nodes = new TreeTableViewNodeCollection(this);
			this._nodes.Inserted += new TreeTableViewNodeCollectionEventHandler(OnNodesInserted);
			this._nodes.Removed += new TreeTableViewNodeCollectionEventHandler(OnNodesRemoved);
			this._nodes.Replaced += new TreeTableViewNodeCollectionEventHandler(OnNodesReplaced);
			this._nodes.Cleared += new TreeTableViewNodeCollectionEventHandler(OnCleared);

			UpdateGdiObjects();
			this._backgroundBrush = new SolidBrush(this.BackColor);

			this._listView = new InternalListView(this);
			this._listView.Dock = DockStyle.Fill;
			this.Controls.Add(this._listView);

			this.BackColor = SystemColors.Window;

		}

		#endregion

		#region Public functions - Column accessors

		/// <summary>
		/// Returns whether the column with the specified model index is editable.
		/// </summary>
		/// <param name="nModelColumnIndex">Model index of the column.</param>
		/// <returns>bool</returns>
		public bool IsColumnEditable(int nModelColumnIndex) {
			return GetColumnAttributes(nModelColumnIndex).Editable;
		}

		/// <summary>
		/// Returns the renderer of the column with the specified index.
		/// </summary>
		/// <param name="nModelColumnIndex">Model index of the column.</param>
		/// <returns>ITreeTableViewRenderer</returns>
		public ITreeTableViewRenderer GetColumnRenderer(int nModelColumnIndex) {
			return GetColumnAttributes(nModelColumnIndex).Renderer;
		}

		/// <summary>
		/// Returns the editor of the column with the specified index.
		/// </summary>
		/// <param name="nModelColumnIndex">Model index of the column.</param>
		/// <returns>ITreeTableViewEditor</returns>
		public ITreeTableViewEditor GetColumnEditor(int nModelColumnIndex) {
			return GetColumnAttributes(nModelColumnIndex).Editor;
		}

		/// <summary>
		/// Specifies whether the column with the specified index is editable.
		/// </summary>
		/// <param name="nModelColumnIndex">Model index of the column.</param>
		/// <param name="bEditable">Whether the column is editable.</param>
		public void SetColumnEditable(int nModelColumnIndex, bool bEditable) {
			GetColumnAttributes(nModelColumnIndex).Editable = bEditable;
		}

		/// <summary>
		/// Sets the renderer of the column with the specified index.
		/// </summary>
		/// <param name="nModelColumnIndex">Model index of the column.</param>
		/// <param name="renderer">Renderer.</param>
		public void SetColumnRenderer(int nModelColumnIndex, ITreeTableViewRenderer renderer) {
			GetColumnAttributes(nModelColumnIndex).Renderer = renderer;
		}

		/// <summary>
		/// Sets the editor of the column with the specified index.
		/// </summary>
		/// <param name="nModelColumnIndex">Model index of the column.</param>
		/// <param name="Editor">Editor.</param>
		public void SetColumnEditor(int nModelColumnIndex, ITreeTableViewEditor Editor) {
			GetColumnAttributes(nModelColumnIndex).Editor = Editor;
		}

		/// <summary>
		/// Sets a column sort order icon in the header of the column with the specified index.
		/// </summary>
		/// <param name="nModelColumnIndex">Model index of the column.</param>
		/// <param name="sortOrder">The sort order.</param>
		public void SetColumnHeaderSortOrderIcon(int nModelColumnIndex, SortOrder sortOrder) {
			
			if (nModelColumnIndex < 0 || nModelColumnIndex >= _listView.Columns.Count) {
				throw new ArgumentOutOfRangeException("nColumnIndex");
			}

			HDITEM hdItem = new HDITEM() { mask = TreeTableView.HDI_FORMAT };
			switch (this._listView.Columns[this.GetViewColumnIndex(nModelColumnIndex)].TextAlign) {
				case HorizontalAlignment.Right: {
					hdItem.fmt = HDF_RIGHT | HDF_STRING;
					break;
				}
				case HorizontalAlignment.Center: {
					hdItem.fmt = HDF_CENTER | HDF_STRING | HDF_BITMAP_ON_RIGHT;
					break;
				}
				default: {
					hdItem.fmt = HDF_LEFT | HDF_STRING | HDF_BITMAP_ON_RIGHT;
					break;
				}
			}
			if (sortOrder == SortOrder.Ascending) {
				hdItem.fmt |= TreeTableView.HDF_SORTUP;
			}
			else if (sortOrder == SortOrder.Descending) {
				hdItem.fmt |= TreeTableView.HDF_SORTDOWN;
			}
			SendMessage(TreeTableView.SendMessage(_listView.Handle, TreeTableView.LVM_GETHEADER, IntPtr.Zero, IntPtr.Zero), TreeTableView.HDM_SETITEM, GetViewColumnIndex(nModelColumnIndex), ref hdItem);
		}

		#endregion

		#region Public functions - Node accessors

		private TreeTableViewNode DerivePreviousNode(IEnumerable<TreeTableViewNode> nodes) {
			foreach (var node in nodes) {
				return node.PrevNode;
			}
			return null;
		}

		/// <summary>
		/// Retrieves the model node for the given view node.
		/// </summary>
		/// <param name="viewNode">The view node.</param>
		/// <returns>Model node.</returns>
		public ITreeTableNode GetModelNode(TreeTableViewNode viewNode) {
			if (viewNode == null) {
				return null;
			}
			ITreeTableNode node;
			this._nodeToModel.TryGetValue(viewNode, out node);
			return node;
		}

		/// <summary>
		/// Retrieves the view node for the given model node.
		/// </summary>
		/// <param name="modelNode">The model node.</param>
		/// <returns>View node.</returns>
		public TreeTableViewNode GetViewNode(ITreeTableNode modelNode) {
			return GetViewNode(modelNode, null);
		}

		/// <summary>
		/// Retrieves the view node for the given model node. The event argument is currently only relevant for virtual tables.
		/// </summary>
		/// <param name="modelNode">The model node.</param>
		/// <param name="e">An event argument.</param>
		/// <returns>View node.</returns>
		public TreeTableViewNode GetViewNode(ITreeTableNode modelNode, TreeTableModelEventArgs e) {
			TreeTableViewNode node = null;
			if (modelNode != null) {
				_modelToNode.TryGetValue(modelNode, out node);
			}
			// A model node whose parent is known but whose view node was never created lies inside
			// an unexpanded placeholder subtree. Expanding the parent without events creates the
			// children, and the lookup is then retried. DontCreateViewNode prevents this for
			// change notifications about nodes that are not shown.
			if (node == null && modelNode != null && modelNode.Parent != null && (e == null || !e.DontCreateViewNode)) {
				// Ensure the parent node is populated.
				TreeTableViewNode viewParentNode = GetViewNode(modelNode.Parent);
				if (viewParentNode != null) {
					BeginExpand(viewParentNode, false);
				}
				node = null;
				if (modelNode != null) {
					_modelToNode.TryGetValue(modelNode, out node);
				}
			}
			return node;
		}

		/// <summary>
		/// Retrieves the bounding rectangle of the given node
		/// </summary>
		/// <param name="node"></param>
		/// <param name="nModelColumnIndex"></param>
		/// <param name="portion"></param>
		/// <returns></returns>
		internal Rectangle GetBounds(TreeTableViewNode node, int nModelColumnIndex, CellBoundsPortion portion) {

			ListViewItem item = this.Node2Item(node);
			if (item == null) {
				return Rectangle.Empty;
			}

			// Calculate base bounding rectangle.
			Rectangle rectItem = this._listView.GetBounds(item);
			
			
			// Return immediately for row portion
			if (portion is CellBoundsPortion.Node) {
				return rectItem;
			}

			// Calculate cell bounds
			else if (portion is CellBoundsPortion.Cell || portion is CellBoundsPortion.CellLabel) {
				
				// Calculate cell bounds
				int x;
				int nWidth;
				this.GetColumnBounds(nModelColumnIndex, out x, out nWidth);

				// Determine rectangle
				Rectangle rectCell = new Rectangle(rectItem.Left + x, rectItem.Y, nWidth, rectItem.Height);

				// First column may have indent, to avoid that the label is not centered in all rows.
				if (portion != CellBoundsPortion.Cell && this.GetViewColumnIndex(nModelColumnIndex) == 0) {
					int nLevelCorrection = this.ShowRootLines ? node.Level + 1 : node.Level;
					return new Rectangle(rectCell.X + nLevelCorrection * this.Indent, rectCell.Y, rectCell.Width - nLevelCorrection * this.Indent, rectCell.Height);
				}
				else {
					return rectCell;
				}

			}

			// Calculate plus minus bounds
			if (portion is CellBoundsPortion.PlusMinus) {
				int viewColumnIndex = GetViewColumnIndex(nModelColumnIndex);
				if (viewColumnIndex != 0) {
					return Rectangle.Empty;
				}
				else {
					// The plus/minus box sits in the indent slot just before the label. That is
					// one level less than the label offset, centred with the small-icon size.
					int nLevelCorrection = this.ShowRootLines ? node.Level : node.Level - 1;
					Rectangle rectIndent = new Rectangle(rectItem.X + nLevelCorrection * this.Indent, rectItem.Y, this.Indent, rectItem.Height);
					return new Rectangle(rectIndent.X + (rectIndent.Width - SystemInformation.SmallIconSize.Width) / 2, rectIndent.Y + (rectIndent.Height - SystemInformation.SmallIconSize.Height) / 2, SystemInformation.SmallIconSize.Width,SystemInformation.SmallIconSize.Height);
				}
			}

			// Calculate the editable area to support editing in renderers.
			if (portion is CellBoundsPortion.Editable) {
				var columnRenderer = GetColumnRenderer(nModelColumnIndex);
				Debug.Assert(columnRenderer != null);
				using (Graphics g = _listView.CreateGraphics()) {
					return columnRenderer.GetEditableArea(node, nModelColumnIndex, g);
				}
			}

			// Reached only for a CellBoundsPortion value that none of the branches above handles.
			throw new InvalidEnumArgumentException();
		}

		/// <summary>
		/// Returns the underlying column attributes for the column with the specified index (non-NLS).
		/// </summary>
		/// <param name="nModelColumnIndex">Model index of the column.</param>
		/// <returns>TreeTableView.ColumnAttributes</returns>
		/// <exception cref="ArgumentOutOfRangeException">If the column index is invalid.</exception>
		private ColumnAttributes GetColumnAttributes(int nModelColumnIndex) {
			
			if (nModelColumnIndex < 0 || nModelColumnIndex >= Columns2.Count) {
				throw new ArgumentOutOfRangeException("nModelColumnIndex");
			}
	
			// The attribute array grows lazily up to the requested index. Columns added after
			// construction get default attributes (editable, no renderer or editor) the first time
			// they are touched.
			if (nModelColumnIndex >= _columnAttributes.Length) {
				ColumnAttributes[] columnAttributes = new ColumnAttributes[nModelColumnIndex + 1];
				Array.Copy(_columnAttributes, columnAttributes, _columnAttributes.Length);
				for (int i = _columnAttributes.Length; i < columnAttributes.Length; i++) {
					columnAttributes[i] = new ColumnAttributes();
				}
				_columnAttributes = columnAttributes;
			}
			
			return _columnAttributes[nModelColumnIndex];
		}

		/// <summary>
		/// Retrieves the bounds and x position of the given column index.
		/// </summary>
		/// <param name="nModelColumnIndex"></param>
		/// <param name="x"></param>
		/// <param name="nWidth"></param>
		private void GetColumnBounds(int nModelColumnIndex, out int x, out int nWidth) {
			
			// Retrieve x.
			if (this._columnAttributes[nModelColumnIndex].CachedX < 0) {
				if (this.GetViewColumnIndex(nModelColumnIndex) == 0) {
					this._columnAttributes[nModelColumnIndex].CachedX = 0;
				}
				else {
					int xPrev;
					int nWidthPrev;
					this.GetColumnBounds(this.GetModelColumnIndex(this.GetViewColumnIndex(nModelColumnIndex) - 1), out xPrev, out nWidthPrev);
					this._columnAttributes[nModelColumnIndex].CachedX = xPrev + nWidthPrev;
				}
			}

			// Retrieve width.
			if (this._columnAttributes[nModelColumnIndex].CachedWidth < 0) {
				this._columnAttributes[nModelColumnIndex].CachedWidth = Columns2[nModelColumnIndex].Width;
			}

			x = this._columnAttributes[nModelColumnIndex].CachedX;
			nWidth = this._columnAttributes[nModelColumnIndex].CachedWidth;
		}

		public TreeTableViewNode GetFocusedNode(out int nModelColumnIndex) {
			nModelColumnIndex = this._nFocusedModelColumnIndex;
			return this._focusedNode;
		}

		internal TreeTableViewNode GetNextVisibleNode(TreeTableViewNode node) {
			ListViewItem item = Node2Item(node);
			if (item != null) {
				int i = this._listView.ItemList.IndexOf(item);
				if (i + 1 < this._listView.ItemList.Count) {
					ListViewItem next = this._listView.ItemList[i + 1];
					return Item2Node(next);
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the node at the given location (in NLS pixel).
		/// </summary>
		/// <param name="x">X position.</param>
		/// <param name="y">Y position.</param>
		/// <returns></returns>
		public TreeTableViewNode GetNodeAt(int x, int y) {
			int nModelColumnIndex;
			return this.GetNodeAt(x, y, out nModelColumnIndex);
		}
		
		/// <summary>
		/// Returns the node and model column index at the given location (in NLS pixel).
		/// </summary>
		/// <param name="x">X position.</param>
		/// <param name="y">Y position.</param>
		/// <param name="nModelColumnIndex">The model column index.</param>
		/// <returns></returns>
		public TreeTableViewNode GetNodeAt(int x, int y, out int nModelColumnIndex) {

			LVHITTESTINFO lvHitTestInfo = new LVHITTESTINFO();
			lvHitTestInfo.pt = new POINT();
			lvHitTestInfo.pt.x = x;
			lvHitTestInfo.pt.y = y;
			// LVM_SUBITEMHITTEST gives item and subitem as view indices. The subitem is translated
			// to a model column before it is returned.
			User32.SendMessage(this._listView.Handle, (int)Win32Messages.LVM_SUBITEMHITTEST, 0, ref lvHitTestInfo);
			if (lvHitTestInfo.iItem >= 0 && lvHitTestInfo.iSubItem >= 0) {
				nModelColumnIndex = GetModelColumnIndex(lvHitTestInfo.iSubItem);
				return this.Item2Node(this._listView.ItemList[lvHitTestInfo.iItem]);
			}
			else {
				nModelColumnIndex = -1;
				return null;
			}

		}

		/// <summary>
		/// Returns the node at the specified row.
		/// </summary>
		/// <param name="nRow">The row.</param>
		/// <returns>The node.</returns>
		public TreeTableViewNode GetNodeAtRow(int nRow) {
			return this.Item2Node(this._listView.ItemList[nRow]);
		}

		/// <summary>
		/// Returns the number of nodes.
		/// </summary>
		/// <param name="bIncludeSubTrees">Specifies whether to include or exclude sub trees.</param>
		/// <returns></returns>
		public int GetNodeCount(bool bIncludeSubTrees) {
			int n = this.Nodes.Count;
			if (bIncludeSubTrees) {
				foreach (TreeTableViewNode node in this.Nodes) {
					n += node.GetNodeCount(true);
				}
			}
			return n;
		}

		internal TreeTableViewNode GetPrevVisibleNode(TreeTableViewNode node) {
			ListViewItem item = Node2Item(node);
			if (item != null) {
				int i = this._listView.ItemList.IndexOf(item);
				if (i - 1 >= 0) {
					ListViewItem prev = this._listView.ItemList[i - 1];
					return Item2Node(prev);
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the row index of the given node.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <returns>The row index.</returns>
		public int GetRowOfNode(TreeTableViewNode node) {
			ListViewItem item = this.Node2Item(node);
			if (item == null) {
				return -1;
			}
			else {
				return _listView.ItemList.IndexOf(item);
			}
		}

		#endregion

		#region Public methods - Update logic

		/// <summary>
		/// Begins updating the TreeTableView.
		/// </summary>
		public void BeginUpdate() {
			if (this._nUpdateCount == 0) {
				// Only the outermost BeginUpdate suspends native drawing and opens a selection
				// batch. Nested calls just count, so every BeginUpdate needs exactly one
				// EndUpdate.
				this._listView.BeginUpdate();
				this.BeginSelect();
			}
			this._nUpdateCount++;
		}

		internal void BeginSelect() {
			this._iBeginSelect++;
		}

		/// <summary>
		/// Ends updating the TreeTableView.
		/// </summary>
		public void EndUpdate() {
			EndUpdate(true);
		}

		private void EndUpdate(bool adjustColumnWidths) {
			
			// Clamped at zero, so a surplus EndUpdate cannot make the counter negative and block
			// repainting for good.
			this._nUpdateCount = Math.Max(0, this._nUpdateCount - 1);
			if (this._nUpdateCount == 0) {

				// The selection batch closes before the list view resumes drawing. Coalesced
				// SelectionChanged and FocusedColumnChanged events therefore fire once per
				// outermost update.
				this.EndSelect();
				
				// Automatic width fitting is deferred to the end of the outermost update, instead
				// of running after every single insert inside it.
				if (this._bKeepColumnWidthsAdjusted && adjustColumnWidths) {
					this.AdjustColumnWidths();
				}

				this.Repaint();
				this._listView.EndUpdate();
			}

		}

		internal void EndSelect() {

			// End the selection update
			this._iBeginSelect = Math.Max(0, this._iBeginSelect - 1);
			// Events collected while the count was above zero are raised once, synchronously, when
			// the last EndSelect runs.
			if (this._iBeginSelect == 0) {

				// Fire delayed notifications.
				if (this._bSelectionChanged) {
					this._bSelectionChanged = false;
					if (this.SelectionChanged != null) {
						this.SelectionChanged(this, EventArgs.Empty);
					}
				}
				if (this._bFocusedColumnChanged) {
					this._bFocusedColumnChanged = false;
					if (this.FocusedColumnChanged != null) {
						this.FocusedColumnChanged(this, EventArgs.Empty);
					}
				}
			}

		}

		#endregion

		#region Public methods

		public void AdjustColumnWidth(int nModelColumnIndex, bool bConsiderHeaderText) {

			try {
				this.BeginUpdate();
				ITreeTableViewRenderer renderer = this.GetColumnRenderer(nModelColumnIndex);
				Debug.Assert(renderer != null);
				int nMax = 0;
				long nStart = System.DateTime.Now.Ticks;
				if (bConsiderHeaderText) {
					// The header text is measured with a 10% margin. For example, text 80 px wide
					// reserves 88 px.
					nMax = 110 * TextRenderer.MeasureText(this.Columns2[nModelColumnIndex].Text, this.Font).Width / 100;
				}
				if (this.VisibleRowCount > 0) {
					using (Graphics g = this._listView.CreateGraphics()) {
						for (int i = 0; i < this.VisibleRowCount; i++) {
							// 30,000,000 ticks is 3 s. Measuring stops after that, so very large
							// lists cannot freeze the UI; rows not yet measured are ignored.
							if (System.DateTime.Now.Ticks - nStart > 30000000) {
								break;
							}
							TreeTableViewNode node = this.GetNodeAtRow(i);
							Debug.Assert(node != null);
							if (nModelColumnIndex >= 0 && nModelColumnIndex < node.CellValues.Count) {
								int w = renderer.GetPreferredWidth(node, nModelColumnIndex, g);
								if (this.GetViewColumnIndex(nModelColumnIndex) == 0) {
									// Width in the first view column includes the tree indent,
									// mirroring the label offset used by GetBounds.
									int nLevelCorrection = this.ShowRootLines ? node.Level + 1 : node.Level;
									nMax = Math.Max(nMax, w + nLevelCorrection * this.Indent);
								}
								else {
									nMax = Math.Max(nMax, w);
								}
							}
						}
					}
				}
				// A fixed 16 px of padding is added to the widest content.
				nMax += 16;

				// With DoNotShrinkColumnsAutomatically set, columns only ever widen. Otherwise
				// they always snap to the measured width.
				if (this._bDoNotShrinkAutomatically) {
					if (this.Columns2[nModelColumnIndex].Width < nMax) {
						this.Columns2[nModelColumnIndex].Width = nMax;
					}
				}
				else {
					if (this.Columns2[nModelColumnIndex].Width != nMax) {
						this.Columns2[nModelColumnIndex].Width = nMax;
					}
				}

			}
			finally {
				this.EndUpdate();
			}

		}
 
		private void AdjustColumnWidths() {

			// Skipped while an update is open, because EndUpdate calls this at the end. The flag
			// also guards against re-entry through the nested AdjustColumnWidth updates.
			if (this._nUpdateCount > 0 || this._bInAdjustColumnWidths) {
				return;
			}

			try {
				this._bInAdjustColumnWidths = true;
				
				this.BeginUpdate();
				for (int i = 0; i < this.Columns2.Count; i++) {
					// The header text is taken into account only when a header is shown.
					this.AdjustColumnWidth(i, this.HeaderStyle > ColumnHeaderStyle.None);
				}
			}
			finally {
				this.EndUpdate();
				this._bInAdjustColumnWidths = false;
			}
		}

		/// <summary>
		/// Causes the TreeTableView to begin collapsing the specified node.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <returns>Whether to proceed.</returns>
		internal bool BeginCollapse(TreeTableViewNode node) {
			// The top row is remembered so that EndCollapse can restore the scroll position after
			// the flat list shrinks.
			this._topNodeToPreserve = this.TopNode;
			TreeTableViewCancelEventArgs e = new TreeTableViewCancelEventArgs(node, TreeTableViewAction.Collapse);
			this.OnBeforeCollapse(e);
			return !e.Cancel;
		}

		/// <summary>
		/// Causes the TreeTableView to begin editing the item in given column
		/// </summary>
		/// <param name="node">The node to edit</param>
		/// <param name="nModelColumnIndex">The column to edit</param>
		/// <returns>true if editing is enabled, false otherwise</returns>
		internal bool BeginEdit(TreeTableViewNode node, int nModelColumnIndex) {
			return this.BeginEdit(node, nModelColumnIndex, '\x0', 0, false);
		}

		/// <summary>
		/// Causes the TreeTableView to begin editing the item in given column.
		/// </summary>
		/// <param name="node">The node to edit</param>
		/// <param name="nModelColumnIndex">The column to edit</param>
		/// <param name="cImmediate">A character, which will be send to the editor, if edit was started per key press.</param>
		/// <returns></returns>
		internal bool BeginEdit(TreeTableViewNode node, int nModelColumnIndex, char cImmediate, long lPositionOffset) {
			return this.BeginEdit(node, nModelColumnIndex, cImmediate, lPositionOffset, false);
		}

		internal bool BeginEdit(TreeTableViewNode node, int nModelColumnIndex, char cImmediate, long lPositionOffset, bool onlyForSelection) {
			// Guards against re-entry. Opening the edit control moves focus, which can run
			// handlers that try to start another edit.
			if (this._bInBeginEdit) {
				return false;
			}
			try {
				this._bInBeginEdit = true;
				// Any open editor must be committed first. If it refuses, for example because its
				// value is invalid, no new edit starts.
				if (this.EndEdit(false) == false) {
					return false;
				}
				// onlyForSelection bypasses the ReadOnly and editable checks. An editor can then
				// be opened just to restore a caret position.
				if (onlyForSelection || this._bReadOnly == false && this.IsColumnEditable(nModelColumnIndex) && this.IsCellEditable(node, nModelColumnIndex)) {

					// Fire event
					this.InvokeListeningMethod("OnBeginEdit");

					// Get renderer & editor
					ITreeTableViewRenderer renderer = this.GetColumnRenderer(nModelColumnIndex);
					ITreeTableViewEditor editor = this.GetColumnEditor(nModelColumnIndex);

					// Fire event
					TreeTableViewEditEventArgs e = new TreeTableViewEditEventArgs(node, nModelColumnIndex, node.CellValues[nModelColumnIndex]);
					this.OnBeforeEdit(e);
					if (e.Cancel) {
						return false;
					}
				
					// Perform editing
					bool endImmediately = false;
					// The editor may ask to finish at once, for example a toggle that applies its
					// value on open. The control is still shown and then accepted right away.
					Control editControl = editor.BeginEdit(node, nModelColumnIndex, cImmediate, ref endImmediately); 
					if (editControl != null) {
						this._listView.OpenEditControl(editControl);
						if (lPositionOffset != 0 && editor is ITreeTableViewEditor2) {
							((ITreeTableViewEditor2)editor).SetPositionOffset(lPositionOffset, editControl);
						}
					
						// End immediately, if requested.
						if (endImmediately) {
							this.EndEdit(false);
						}

						return true;
					}

				}
			}
			finally {
				this._bInBeginEdit = false;
			}

			return false;
		}

		/// <summary>
		/// Causes the TreeTableView to begin expanding the specified node.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <returns>Whether to proceed.</returns>
		internal bool BeginExpand(TreeTableViewNode node, bool bTriggerEvent) {
			
			this._topNodeToPreserve = this.TopNode;

			// Fire event
			if (bTriggerEvent) {
				TreeTableViewCancelEventArgs e = new TreeTableViewCancelEventArgs(node, TreeTableViewAction.Expand);
				this.OnBeforeExpand(e);
				if (e.Cancel) {
					return false;
				}
			}

			// On-demand logic.
			ITreeTableNode modelNode = this.GetModelNode(node);
			// A child list made of a single placeholder means this level was never loaded. The
			// real children are fetched from the model now, one level only.
			if (modelNode != null && node.Nodes.Count == 1 && node.Nodes[0].CellValues.Placeholder) {
				try {
					this.BeginUpdate();
					int childCount = modelNode.ChildCount;
					node.Nodes.Clear();
					for (int i = 0; i < childCount; i++) {
						ITreeTableNode modelChildNode = modelNode.GetChild(i);
						this.InsertModelNode(modelNode, i, modelChildNode);
					}
				}
				finally {
					this.EndUpdate();
				}
			}

			return true;
		}

		/// <summary>
		/// Called when the cell values of a node changed.
		/// </summary>
		/// <param name="node">The node.</param>
		internal void CellValuesChanged(TreeTableViewNode node) {
			this.Repaint(node);
			this.UpdateIncrementalSearchStrings(node);
			if (this._bKeepColumnWidthsAdjusted) {
				this.AdjustColumnWidths();
			}
		}

		/// <summary>
		/// Causes the TreeTableView to clear its content.
		/// </summary>
		public void Clear() {
			try {
				this.BeginUpdate();
				this._listView.Columns.Clear();
				this._listView.ItemList.Clear();
				this._listView.SelectedItemList.Invalidate();
				this.Nodes.Clear();
			}
			finally {
				this.EndUpdate();
			}
		}

		/// <summary>
		/// Collapses all nodes.
		/// </summary>
		public void CollapseAll() {
			try {
				this.BeginUpdate();
				foreach (TreeTableViewNode node in Nodes) {
					node.CollapseAll();
				}
			}
			finally {
				this.EndUpdate();
			}
		}

		/// <summary>
		/// Deselects all nodes.
		/// </summary>
		public void DeselectAll() {

			try {
				this.BeginUpdate();
				
				// Determine items	
				ListViewItem[] items = new ListViewItem[this._listView.SelectedItemList.Count];
				this._listView.SelectedItemList.CopyTo(items, 0);

				// Update item infos.
				foreach (ListViewItem item in items) {
					TreeTableViewNode node = this.Item2Node(item);
					if (node != null) {
						node.Selected = false;
					}
				}
			}
			finally {
				// Deselection skips automatic column fitting, since only selection has changed.
				this.EndUpdate(false);
			}
		
		}

		private void DetectColumnWidthChanged() {
			for (int i = 0; i < this._listView.Columns.Count; i++) {
				// Cached widths are compared against the actual header widths on every paint. This
				// is how user resizing is noticed, because no width-changed event from the list
				// view is used here.
				if (this._listView.Columns[i].Width != (i < this._columnAttributes.Length ? this._columnAttributes[GetModelColumnIndex(i)].CachedWidth : -1)) {
					this.InvalidateCachedColumnInfo();
					this.OnColumnWidthChanged(EventArgs.Empty);
					break;
				}
			}
		}

		/// <summary>
		/// Distributes the columns so that they fill the full width of the tree table view.
		/// </summary>
		public void DistributeColumnWidths() {

			try {
				this.BeginUpdate();
				if (ColumnsSortedByViewIndex.Count > 0) {
					// The width is split evenly after subtracting the vertical scroll bar and both
					// 3D borders. Any remainder of the division stays unused.
					int width = (this.Width - SystemInformation.VerticalScrollBarWidth - 2 * SystemInformation.Border3DSize.Width) / ColumnsSortedByViewIndex.Count;
					for (int i = 0; i < this.ColumnsSortedByViewIndex.Count; i++) {
						this.ColumnsSortedByViewIndex[i].Width = width;
					}
				}
			}
			finally {
				this.EndUpdate();
			}
		}

		/// <summary>
		/// Distributes the columns so that they fill the full width of the tree table view based on a specified distribution.
		/// </summary>
		/// <param name="modelColumnWeights">A parameter list specifying how to distribute. E.g. [1, 3, 4] would mean that column 1 is allocated
		/// 1 part of the width, column 2 allocated 3 parts of the width and column 3 allocated 4 parts of the width.</param>
		public void DistributeColumnWidths(params int[] modelColumnWeights) {

			if (this.Columns2.Count == modelColumnWeights.Length) {

				try {
					BeginUpdate();
					int totalWeight = 0;
					for (int i = 0; i < modelColumnWeights.Length; i++) {
						totalWeight += modelColumnWeights[i];
					}
					if (totalWeight > 0) {
						int totalWidth = this.Width - SystemInformation.VerticalScrollBarWidth - 2 * SystemInformation.Border3DSize.Width;
						// The integer division truncates before the value becomes a float. The
						// leftover pixels are handed out one at a time, round-robin, in the loop
						// below. For example, 503 px over weights [1, 3, 4] gives 62 px per part:
						// widths 62, 186, 248 total 496, and 7 more pixels go to the columns in
						// turn.
						float tilePartWidth = totalWidth / totalWeight;
						int previousTileTotalSize = 0;
						int viewColumnIndex = 0;
						for (; viewColumnIndex < this.Columns2.Count; viewColumnIndex++) {
							int tileSize = (int)(tilePartWidth * modelColumnWeights[viewColumnIndex]);
							this.Columns2[viewColumnIndex].Width = tileSize;
							previousTileTotalSize += tileSize;
						}
						int additionalWidth = 0;
						while (previousTileTotalSize < totalWidth) {
							additionalWidth %= this.Columns2.Count;
							ColumnHeader columnHeader = this.Columns2[additionalWidth];
							columnHeader.Width += 1;
							previousTileTotalSize++;
							additionalWidth++;
						}
					}
				}
				finally {
					EndUpdate();
				}
			}

		}

		public DragDropEffects DoDragDrop(object data, DragDropEffects allowedEffects) {
			return this._listView.DoDragDrop(data, allowedEffects);
		}

		private void DrawNode(Graphics g, TreeTableViewNode node, int nFlatIndex) {

			if (node != null) {
				this.DrawNodePlusMinusLines(g, node, nFlatIndex);
				this.DrawNodePlusMinus(g, node);
				this.DrawNodeCells(g, node);
			}

		}

		private void DrawNodeCells(Graphics g, TreeTableViewNode node) {

			Brush brush = this._listView.Focused ? s_activeSelectionBrush : s_inactiveSelectionBrush;
			for (int i = 0; i < this.Columns2.Count; i++) {
				ITreeTableViewRenderer renderer = this.GetColumnRenderer(i);
				Debug.Assert(renderer != null);
				if (node.Selected) {
					Rectangle rect = node.GetBounds(i, CellBoundsPortion.CellLabel);
					g.FillRectangle(brush, rect);
				}
				// Renderers are called even for columns beyond the node's value count. They must
				// cope with missing values.
				if (i <= node.CellValues.Count) {
					renderer.DrawCell(node, i, g);
				}
			}

		}

		private void DrawNodeFocus(Graphics g) {
			if (this._focusedNode != null && this._nFocusedModelColumnIndex >= 0) {
				Rectangle bounds = this._focusedNode.GetBounds(this._nFocusedModelColumnIndex, CellBoundsPortion.Editable);
				// DrawRectangle paints one pixel past Width and Height, so both are reduced to
				// keep the frame inside the cell.
				bounds.Width--;
				bounds.Height--;
				g.DrawRectangle(s_focusPen, bounds);
			}
		}

		private void DrawNodeGrid(Graphics g, TreeTableViewNode node, int nFlatIndex) {

			if (this.GridLines && this.Columns2.Count > 0) {
				for (int i = 0; i < this.Columns2.Count; i++) {
					Rectangle rectCell = node.GetBounds(i, CellBoundsPortion.Cell);
					g.DrawLine(s_gridLinePen, rectCell.Right, rectCell.Top, rectCell.Right, rectCell.Bottom);
					g.DrawLine(s_gridLinePen, rectCell.Left, rectCell.Bottom, rectCell.Right, rectCell.Bottom);
				}
			}

		}

		private void DrawNodePlusMinus(Graphics g, TreeTableViewNode node) {

			if (this.ShowPlusMinus && node.Nodes.Count > 0 && this.Columns2.Count > 0) {
				Image image = node.Expanded ? s_minusImage : s_plusImage;
				Rectangle nodeFirstColumnPlusMinus = node.GetBounds(this.GetModelColumnIndex(0), CellBoundsPortion.PlusMinus);
				Rectangle rect = new Rectangle(nodeFirstColumnPlusMinus.Left + (nodeFirstColumnPlusMinus.Width - image.Width) / 2, nodeFirstColumnPlusMinus.Top + (nodeFirstColumnPlusMinus.Height - image.Height) / 2, image.Width, image.Height);
				g.DrawImageUnscaled(image, rect);
			}

		}

		private void DrawNodePlusMinusLines(Graphics g, TreeTableViewNode node, int nFlatIndex) {

			if (this.ShowLines && this.ShowPlusMinus && Columns2.Count > 0) {
				
				int nLevel = node.Level;
				Rectangle rectPlusMinus = node.GetBounds(this.GetModelColumnIndex(0), CellBoundsPortion.PlusMinus);
				Rectangle rectItem = node.GetBounds(this.GetModelColumnIndex(0), CellBoundsPortion.Node);
				Point begin = new Point((rectPlusMinus.Left + rectPlusMinus.Right) / 2, rectItem.Top);
				Point end = new Point(begin.X, rectItem.Bottom);

				// The vertical connector starts at mid-row when nothing at this level precedes the
				// node. It ends at mid-row when no sibling follows, forming the corner of the last
				// child.
				if (this.HasLevelBeforeNode(nFlatIndex, nLevel) == false) {
					begin.Y += rectItem.Height / 2 + 1;
				}
				if (this.HasLevelAfterNode(nFlatIndex, nLevel) == false) {
					end.Y -= rectItem.Height / 2 + 1;
				}
				g.DrawLine(s_plusMinusLinePen, begin, end);
				
				begin = new Point((rectPlusMinus.Left + rectPlusMinus.Right) / 2, rectItem.Top + rectItem.Height / 2);
				end = new Point(rectPlusMinus.Right + 1, begin.Y);
				g.DrawLine(s_plusMinusLinePen, begin, end);

				begin = new Point((rectPlusMinus.Left + rectPlusMinus.Right) / 2, rectItem.Top);
				end = new Point(begin.X, rectItem.Bottom);
				// Continuation lines are drawn for each ancestor level that still has a later
				// sibling below. They are placed one indent further left per level.
				for (int i = nLevel - 1; i >= 0; i--) {
					begin.X -= this.Indent;
					end.X -= this.Indent;
					if (this.HasLevelAfterNode(nFlatIndex, i)) {
						g.DrawLine(s_plusMinusLinePen, begin, end);
					}
				}

			}

		}

		/// <summary>
		/// Causes the TreeTableView to end collapsing the specified node.
		/// </summary>
		/// <param name="node">The node.</param>
		internal void EndCollapse(TreeTableViewNode node) {

			if (node.Visible) {

				try {
					this.BeginUpdate();

					ListViewItem item = this.Node2Item(node);
					int nFlatParentIndex = node.Level;
					int nFlatIndex = this._listView.ItemList.IndexOf(item);

					bool bSubNodeSelected = false;
					int i = nFlatIndex + 1;
					int nItemsBeforeInsertion = 0;
					// Items below the node belong to its subtree until a row at the node's level
					// or shallower appears. All of them are removed from the flat list in one
					// range.
					while (i < this._listView.ItemList.Count) {
						ListViewItem curItem = this._listView.ItemList[i];
						TreeTableViewNode curNode = this.Item2Node(curItem);
						if (curNode.Level <= nFlatParentIndex) {
							break;
						}
						if (curNode.Selected) {
							bSubNodeSelected = true;
						}
						nItemsBeforeInsertion++;
						i++;
					}
					this.RemoveFlat(nFlatIndex + 1, nItemsBeforeInsertion);

					// If the selection sat inside the collapsed subtree, it moves to the collapsed
					// node so it does not vanish.
					if (bSubNodeSelected) {
						node.Selected = true;
						node.Focus(this.GetModelColumnIndex(0));
					}

					// Line caches are keyed by flat index, so any change to the flat list makes
					// them invalid.
					this._hasLevelBeforeNodeCache.Clear();
					this._hasLevelAfterNodeCache.Clear();
					this.Repaint(node);
				}
				finally {
					this.EndUpdate();
				}
			}

			// Restores the top row remembered in BeginCollapse, if the list scrolled while items
			// were removed.
			if (this._topNodeToPreserve != null && this._topNodeToPreserve != this.TopNode) {
				this.TopNode = this._topNodeToPreserve;
			}
			this._topNodeToPreserve = null;

			TreeTableViewEventArgs e = new TreeTableViewEventArgs(node, TreeTableViewAction.Collapse);
			this.OnAfterCollapse(e);

		}

		/// <summary>
		/// Causes the TreeTableView to end editing.
		/// </summary>
		/// <param name="bCancel">Whether to cancel the current editing.</param>
		/// <returns>'True' if editing ended, otherwise 'False'</returns>
		internal bool EndEdit(bool bCancel) {
			return this.EndEdit(bCancel, false);
		}

		/// <summary>
		/// Ends any editing in process.
		/// </summary>
		/// <param name="bCancel">'True' if editing process should be canceled, otherwise 'False'</param>
		/// <param name="bWillReopenImmediately">Indicates that after calling this a new edit will be opened immediately.</param>
		/// <returns>'True' if editing ended, otherwise 'False'</returns>
		private bool EndEdit(bool bCancel, bool bWillReopenImmediately) {
			
			// Prevents re-entry from focus changes raised while the editor is being closed.
			if (this._bInEndEdit) {
				return false;
			}

			try {
			
				this._bInEndEdit = true;
			
				if (this._listView.EditControl != null && this._focusedNode != null && this._nFocusedModelColumnIndex >= 0) {

					ITreeTableViewEditor editor = this.GetColumnEditor(this._nFocusedModelColumnIndex);

					if (!bCancel) {
					
						// Get the new value.
						try {
												
							// Perform editing.
							object value = editor.AcceptEdit(this._focusedNode, this._listView.EditControl);
							
							// Fire event
							TreeTableViewEditEventArgs e = new TreeTableViewEditEventArgs(this._focusedNode, this._nFocusedModelColumnIndex, value);
							this.OnAfterEdit(e);
							if (e.Cancel) {
								// A handler that cancels AfterEdit keeps the editor open with the
								// unsaved value.
								return false;
							}

							// Set value.
							ITreeTableNode modelNode = this.GetModelNode(this._focusedNode);
							// Model-backed nodes are updated through the model, whose Changed
							// event refreshes the cell. Nodes without a model are written
							// directly.
							if (modelNode != null) {
								modelNode.SetValue(this._nFocusedModelColumnIndex, value);
							}
							else {
								this._focusedNode.CellValues[this._nFocusedModelColumnIndex] = value;
							}

							// Fire event
							e = new TreeTableViewEditEventArgs(this._focusedNode, this._nFocusedModelColumnIndex, value);
							this.OnAfterEditAccepted(e);
						
						}
						catch (Exception ex) {
							// Errors are not shown here, because this may run inside focus or
							// message handling. The next timer tick shows the message and reopens
							// the editor. Returning false leaves the editor open in the meantime.
							this._delayedEndEditorErrorHandler = new DelayedEndEditErrorHandler(this, editor, ex);
							return false;
						}

					}
					else if (!bWillReopenImmediately) {

						// Fire event
						TreeTableViewEditEventArgs e = new TreeTableViewEditEventArgs(this._focusedNode, this._nFocusedModelColumnIndex, null);
						this.OnAfterEditCancelled(e);
						if (e.Cancel) {
							return false;
						}

					}

				}

				// End edit.
				this._listView.CloseEditControl();

				return true;
			
			}
			finally {
				this._bInEndEdit = false;
				// Listeners hear OnEndEdit on every exit, including refused and failed attempts.
				this.InvokeListeningMethod("OnEndEdit");
			}

		}

		/// <summary>
		/// Causes the TreeTableView to end expanding the specified node.
		/// </summary>
		/// <param name="node">The node.</param>
		internal void EndExpand(TreeTableViewNode node) {
			
			if (node.Visible) {

				try {
					this.BeginUpdate();
					ListViewItem item = this.Node2Item(node);
					int nItemIndex = this._listView.ItemList.IndexOf(item);
					// Direct children are inserted first, right after the node. Children that are
					// expanded themselves then splice in their own rows after their parent's row.
					foreach (TreeTableViewNode subNode in node.Nodes) {
						this.InsertFlat(++nItemIndex, subNode);
					}
					foreach (TreeTableViewNode subNode in node.Nodes) {
						if (subNode.Expanded) {
							this.EndExpand(subNode);
						}
					}

					this._hasLevelBeforeNodeCache.Clear();
					this._hasLevelAfterNodeCache.Clear();
					this.Repaint(node);
				}
				finally {
					this.EndUpdate();
				}

			}

			if (this._topNodeToPreserve != null && this._topNodeToPreserve != this.TopNode) {
				this.TopNode = this._topNodeToPreserve;
			}

			this._topNodeToPreserve = null;

			TreeTableViewEventArgs e = new TreeTableViewEventArgs(node, TreeTableViewAction.Expand);
			this.OnAfterExpand(e);

		}

		/// <summary>
		/// Expands all nodes.
		/// </summary>
		public void ExpandAll() {
			try {
				this.BeginUpdate();
				foreach (TreeTableViewNode node in Nodes) {
					node.ExpandAll();
				}
			}
			finally {
				this.EndUpdate();
			}
		}

		/// <summary>
		/// Sets the column widths to occupy the entire width of the tree table view control.
		/// </summary>
		/// <param name="bWithHeader">'True', to consider the header text, otherwise 'False'.</param>
		/// <param name="bLastColumnOnly">'True', to adjust the last column only, otherwise 'False'.</param>
		public void FitToControl(bool bWithHeader, bool bLastColumnOnly) {
			this.FitToControl(bWithHeader, bLastColumnOnly, false);
		}

		/// <summary>
		/// Sets the column widths to occupy the entire width of the tree table view control.
		/// </summary>
		/// <param name="bWithHeader">'True', to consider the header text, otherwise 'False'.</param>
		/// <param name="bLastColumnOnly">'True', to adjust the last column only, otherwise 'False'.</param>
		/// <param name="bAll">'True', to equally adjust all columns, otherwise 'False'.</param>
		public void FitToControl(bool bWithHeader, bool bLastColumnOnly, bool bAll) {
			if (this.Columns2.Count > 0) {
				try {
					this.BeginUpdate();
					if (!bLastColumnOnly) {
						for (int i = 0; i < this.Columns2.Count; i++) {
							this.AdjustColumnWidth(i, bWithHeader);
						}
					}
					int height = this.Height - 2 * SystemInformation.Border3DSize.Height;
					int width = this.Width - 2 * SystemInformation.Border3DSize.Width;
					// The scroll bar width is reserved only when the last top-level node's bottom
					// edge lies below the client height.
					if (this._nodes.Count > 0 && (this._nodes[this._nodes.Count - 1].Bounds.Y + this._nodes[this._nodes.Count - 1].Bounds.Height) > height) {
						width -= SystemInformation.VerticalScrollBarWidth;
					}
					int total = 0;
					for (int i = 0; i < this.ColumnsSortedByViewIndex.Count - 1; i++) {
						total += this.ColumnsSortedByViewIndex[i].Width;
					}
					// If the columns are narrower than the control, the last column takes up the
					// rest. If they overflow and bAll is false, every column is set to an equal
					// share.
					if (total + this.ColumnsSortedByViewIndex[this.ColumnsSortedByViewIndex.Count - 1].Width < width) {
						this.ColumnsSortedByViewIndex[this.ColumnsSortedByViewIndex.Count - 1].Width = width - total;
					}
					else if (!bAll && this.ColumnsSortedByViewIndex.Count > 0) {
						total = width / this.ColumnsSortedByViewIndex.Count;
						foreach (ColumnHeader columnHeader in ColumnsSortedByViewIndex) {
							columnHeader.Width = total;
						}
					}
				}
				finally {
					this.EndUpdate();
				}
			}
		}

		/// <summary>
		/// Sets focus to the given node/column.
		/// </summary>
		/// <param name="node">The node</param>
		/// <param name="nModelColumnIndex">The column</param>
		internal void Focus(TreeTableViewNode node, int nModelColumnIndex) {
			this.Focus(node, nModelColumnIndex, false);
		}

		/// <summary>
		/// Sets focus to the given node/column and optionally scrolls to the node/column.
		/// </summary>
		/// <param name="node">The node</param>
		/// <param name="nModelColumnIndex">The column</param>
		/// <param name="bScroll">'True' to scroll to node/column, otherwise 'False'</param>
		internal void Focus(TreeTableViewNode node, int nModelColumnIndex, bool bScroll) {

			// Cancel current editing session.
			if (this.EndEdit(false) == false) {
				return;
			}

			// Return if nothing changed.
			if (node != this._focusedNode || nModelColumnIndex != this._nFocusedModelColumnIndex) {

				if (this._focusedNode != null) {
					this.Repaint(_focusedNode);
				}

				this._focusedNode = node;
				this._nFocusedModelColumnIndex = nModelColumnIndex;
				if (this._focusedNode != null && bScroll) {
					this.ScrollIntoView(_focusedNode, _nFocusedModelColumnIndex);
					this.Repaint(_focusedNode);
				}
					
				// Fire event.
				this.OnFocusedColumnChanged(EventArgs.Empty);

			}

		}
		
		public long GetEditPositionOffset(TreeTableViewNode viewNode, int nIndex) {
			if (viewNode != null && _listView.EditControl != null && _focusedNode != null && _nFocusedModelColumnIndex >= 0) {
				ITreeTableViewEditor2 editor = GetColumnEditor(_nFocusedModelColumnIndex) as ITreeTableViewEditor2;
				if (editor != null) {
					return editor.GetPositionOffset(_listView.EditControl);
				}
			}
			return 0;
		}

        /// <summary>
        /// Retrieves the model index of the column with the given view column index.
        /// </summary>
        /// <param name="viewColumnIndex">The view column index.</param>
        /// <returns>The model column index.</returns>
		public int GetModelColumnIndex(int viewColumnIndex) {
			return this._columnIndexMapper.GetModelIndex(viewColumnIndex);
		}

		/// <summary>
		/// Conveniently retrieves the last flat child index.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <returns>Flat child index.</returns>
		private int GetLastFlatChildIndex(TreeTableViewNode node) {
			
			// Determine level.
			Debug.Assert(node != null);
			int nLevel = node.Level;

			// Loop to the bottom of the visible nodes.
			for (int i = this._listView.ItemList.IndexOf(this.Node2Item(node)) + 1; i < this._listView.ItemList.Count; i++) {
				TreeTableViewNode curNode = this.Item2Node(this._listView.ItemList[i]);
				Debug.Assert(curNode != null);
				if (curNode.Level <= nLevel) {
					return i - 1;
				}
			}

			// Return in case there are no following nodes.
			return this._listView.ItemList.Count - 1;
		}

        /// <summary>
        /// Retrieves the view column index of the column with the given model column index.
        /// </summary>
        /// <param name="modelColumnIndex">The model column index.</param>
        /// <returns>The view column index.</returns>
		public int GetViewColumnIndex(int modelColumnIndex) {
			return this._columnIndexMapper.GetViewIndex(modelColumnIndex);
		}

        /// <summary>
        /// Retrieves the view column indices of all columns.
        /// </summary>
        /// <returns></returns>
		public int[] GetViewColumnIndices() {
			// Reordering is only supported when AllowColumnReorder is set. The result maps each
			// model index to its current view index.
			if (!this.AllowColumnReorder) {
				throw new InvalidOperationException("This method must not be called if AllowColumnReorder is set to false.");
			}
			int[] viewColumnIndices = new int[this.Columns2.Count];
			for (int i = 0; i < viewColumnIndices.Length; i++) {
				viewColumnIndices[i] = this._columnIndexMapper.GetViewIndex(i);    
			}
			return viewColumnIndices;
		}

		/// <summary>
		/// Sets the edit position offset of the focused node to the passed value. The offset needs to be determined with GetEditPositionOffset first.
		/// </summary>
		/// <param name="viewNode">The view node.</param>
		/// <param name="nModelColumnIndex">The model column index.</param>
		/// <param name="lPositionOffset">The position offset.</param>
		/// <param name="bCancelEdit">Whether to cancel the current editing.</param>
		public void SetEditPositionOffset(TreeTableViewNode viewNode, int nModelColumnIndex, long lPositionOffset, bool bCancelEdit) {
			if (viewNode != null) {
				// If the same cell is already being edited, only the caret offset is moved.
				// Otherwise the edit is restarted there, ignoring the editable checks.
				if (_listView.EditControl != null && _focusedNode == viewNode && _nFocusedModelColumnIndex == nModelColumnIndex) {
					ITreeTableViewEditor editor = GetColumnEditor(nModelColumnIndex);
					if (lPositionOffset != 0 && editor is ITreeTableViewEditor2) {
						((ITreeTableViewEditor2)editor).SetPositionOffset(lPositionOffset, _listView.EditControl);
					}
				}
				else {
					if (this.EndEdit(bCancelEdit)) {
						viewNode.Selected = true;
						viewNode.Focus(nModelColumnIndex);
						viewNode.EnsureVisible(nModelColumnIndex);
						if (viewNode.View != null) {
							this.BeginEdit(viewNode, nModelColumnIndex, '\x0', lPositionOffset, true);
						}
					}
				}
			}
			else if (bCancelEdit) {
				this.EndEdit(true);
			}
		}

        /// <summary>
        /// Causes the list view to be invalidated.
        /// </summary>
        internal void Repaint() {
			this._listView.Invalidate();
		}

        /// <summary>
        /// Causes the node to be invalidated.
        /// </summary>
        /// <param name="node">The node to repaint.</param>
		internal void Repaint(TreeTableViewNode node) {

			// Inside an update the whole list is invalidated, because node bounds may be changing.
			if (this._nUpdateCount > 0) {
				this._listView.Invalidate();
			}
			else {
				Rectangle bounds = node.Bounds;
				_listView.Invalidate(bounds);
			}

		}

        /// <summary>
        /// Restores expanded nodes after a list view reload.
        /// </summary>
		public void RestoreExpandedNodes()
		{
			
			try
			{
				BeginUpdate();

				for (int i = 0; i < _listView.ItemList.Count; i++) 
				{
					TreeTableViewNode node = GetNodeAtRow(i);
					if (node != null) 
					{
						ITreeTableNode modelNode = GetModelNode(node);
						if (modelNode != null) 
						{
							bool hash = _hsStoredExpandedNodes.Contains(modelNode);
							if (node.Expanded && !hash) 
							{
								// A node expanded now but not stored as expanded is collapsed
								// together with its subtree. The loop reads ItemList.Count afresh
								// on every pass, because expanding or collapsing changes the
								// number of rows.
								node.CollapseAll();
							}
							else if (!node.Expanded & hash) 
							{
								node.Expand();
							}
						}
					}
				}
							
				// The stored top row is a flat index, so it is only approximate if rows above it
				// changed.
				if (_iStoredTopNodeIndex < _listView.ItemList.Count) 
				{
					TreeTableViewNode node = Item2Node(_listView.ItemList[_iStoredTopNodeIndex]);
					if (node != null) 
					{
						TopNode = node;
					}
				}
			}
			catch
			{
			}
			finally
			{
				EndUpdate();
			}
			
		}

		/// <summary>
		/// Restores selected nodes after a list view reload.
		/// </summary>
		public void RestoreSelectedNodes() {
			
			try {
				
				BeginUpdate();

				LList<TreeTableViewNode> unselect = new LList<TreeTableViewNode>();

				// Unselect.
				foreach (TreeTableViewNode node in SelectedNodes) {
					ITreeTableNode modelNode = GetModelNode(node);
					if (modelNode != null && !_hsStoredSelectedNodes.Contains(modelNode)) {
						unselect.Add(node);
					}
				}
				// Nodes are unselected after the loop. Changing the selection invalidates the
				// SelectedNodes collection that is being enumerated.
				foreach (TreeTableViewNode node in unselect) {
					node.Selected = false;
				}
				
				// Select.
				foreach (ITreeTableNode modelNode in _hsStoredSelectedNodes) {
					TreeTableViewNode viewNode = GetViewNode(modelNode);
					if (viewNode != null) {
						if (!viewNode.Selected) {
							viewNode.Selected = true;
						}
					}
				}
		
			}
			finally {
				
				EndUpdate();

			}

		}

		/// <summary>
		/// Causes the given node to be scrolled into view.
		/// </summary>
		/// <param name="node">The node.</param>
		internal void ScrollIntoView(TreeTableViewNode node, int nModelColumnIndex) {
			
			ListViewItem item = this.Node2Item(node);
			if (item != null) {

				// Determine the current top item
				int nIndex = this._listView.ItemList.IndexOf(item);
				ListViewItem curTopItem = this._listView.TopItem;
				
				// Scroll the node into view.
				if (nIndex >= 0) {
					this._listView.EnsureVisible(nIndex);
				}

				// Queue for scroll event if the node becomes visible.
				if (this._listView.TopItem != curTopItem) {
					this._bQueueScroll = true;
				}

				// If the node isn't horizontally within the view, scroll it horizontally.
				Rectangle bounds = node.GetBounds(nModelColumnIndex, CellBoundsPortion.CellLabel);
				if (!this.Bounds.IntersectsWith(bounds)) {

					int l = bounds.Left;
					int r = bounds.Right;
					int width = this.Width - SystemInformation.VerticalScrollBarWidth - 2 * SystemInformation.Border3DSize.Width;
					if (l < 0) {
						// LVM_SCROLL takes a relative pixel offset. A negative left edge scrolls
						// back by that amount.
						User32.SendMessage(this._listView.Handle, (uint)Win32Messages.LVM_SCROLL, (uint)l, 0);
					}
					else if (r > width && r - l < width) {
						User32.SendMessage(
							this._listView.Handle, 
							(uint)Win32Messages.LVM_SCROLL, 
							(uint)(r - this.Width + SystemInformation.VerticalScrollBarWidth + 1),
							0
						);
					}
				}

			}

		}

		/// <summary>
		/// Selects or deselects the given node, making it visible if needed.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <param name="bSelected">Whether the node should be selected.</param>
		internal void SetSelected(TreeTableViewNode node, bool bSelected) {
			try {
				this.BeginUpdate();
				ListViewItem item = this.Node2Item(node);
				if (item == null) {
					// A node inside a collapsed branch has no list item. Making it visible expands
					// its ancestors, so an item exists afterwards.
					node.EnsureVisible(this.GetModelColumnIndex(0));
					item = this.Node2Item(node);
				}
				if (item != null) {
					item.Selected = bSelected;
				}
			}
			finally {
				this.EndUpdate(false);
			}
		}

		/// <summary>
		/// Sets the view column indices of all columns.
		/// </summary>
		/// <param name="viewColumnIndices">The view column index for each model column index.</param>
		public void SetViewColumnIndices(int[] viewColumnIndices) {
			if (!this.AllowColumnReorder) {
				throw new InvalidOperationException("This method must not be called if AllowColumnReorder is set to false.");
			}
			if (viewColumnIndices == null) {
				throw new ArgumentNullException("viewColumnIndices");
			}
			if (viewColumnIndices.Length != this.Columns2.Count) {
				throw new ArgumentException("The length of the array must be equal to the number of columns.");
			}
			for (int vci = 0; vci < viewColumnIndices.Length; vci++) {
				// Checks that every view index from 0 to n−1 appears somewhere. Together with the
				// equal length, this makes the array a permutation.
				if (Array.IndexOf(viewColumnIndices, vci) < 0) {
					throw new ArgumentException("Every view index from 0 to Columns2.Count - 1 must appear exactly once in the array.");
				}
			}
			for (int vci = 0; vci < viewColumnIndices.Length; vci++) {
				this._columnIndexMapper.SetViewIndex(vci, viewColumnIndices[vci]);
			}
			try {
				this.BeginUpdate();
				List<ColumnHeader> temp = new List<ColumnHeader>();
				foreach (ColumnHeader ch in this._listView.Columns) {
					temp.Add(ch);
				}
				// IMPORTANT: The columns must be regenerated by clearing and adding, otherwise the logic to detect 
				// column width changes works differently.
				this._listView.Columns.Clear();
				for (int vci = 0; vci < viewColumnIndices.Length; vci++) {
					// Here, vci is a view column index.
					int modelColumnIndex = this._columnIndexMapper.GetModelIndex(vci);
					ColumnHeader columnHeader = temp.Find(delegate(ColumnHeader h) { return (int)h.Tag == modelColumnIndex; });
					this._listView.Columns.Add(columnHeader);
				}
				this.InvalidateCachedColumnInfo();
			}
			finally {
				this.EndUpdate();
			}
		}

		/// <summary>
		/// Stores off all expanded nodes in order to restore them later.
		/// </summary>
		public void StoreExpandedNodes() {

			this._hsStoredExpandedNodes.Clear();
			this._iStoredTopNodeIndex = 0;

			// Store scroll position  
			ListViewItem topItem = this._listView.TopItem;
			if (topItem != null) {
				this._iStoredTopNodeIndex = this._listView.ItemList.IndexOf(topItem);
			}

			// Store expansion status.
			int l = this._listView.ItemList.Count;
			for (int i = 0; i < l; i++) {
				TreeTableViewNode node = GetNodeAtRow(i);
				if (node != null && node.Expanded) {
					ITreeTableNode modelNode = GetModelNode(node);
					if (modelNode != null) {
						_hsStoredExpandedNodes.Add(modelNode);
					}
				}
			}

		}

		/// <summary>
		/// Stores off all selected nodes in order to restore them later.
		/// </summary>
		public void StoreSelectedNodes() {

			this._hsStoredSelectedNodes.Clear();
			for (int i = 0; i < this.SelectedNodes.Count; i++) {
				ITreeTableNode node = GetModelNode(SelectedNodes[i]);
				if (node != null) {
					this._hsStoredSelectedNodes.Add(node);
				}
			}

		}

		private static void UpdateGdiObjects() {
			s_plusMinusLinePen = new Pen(new HatchBrush(HatchStyle.Percent50, Color.DarkGray, ColorHelper.GetVSNetBackgroundColor()));
			s_gridLineColor = ColorHelper.CalculateColor(SystemColors.WindowText, ColorHelper.GetVSNetBackgroundColor(), 30);
			s_gridLinePen = new Pen(s_gridLineColor);
			s_focusPen = new Pen(SystemColors.Highlight);
			s_activeSelectionBrush = new SolidBrush(ColorHelper.GetVSNetSelectionColor());
			s_inactiveSelectionBrush = new SolidBrush(Color.FromArgb(217, 217, 217));
		}

		private void UpdateIncrementalSearchStrings(TreeTableViewNode viewNode) {

			if (!this._bNoSearchStrings) {
				ListViewItem item = Node2Item(viewNode);
				if (item != null && viewNode.CellValues.Count > 0) {
					ITreeTableViewRenderer renderer = this.GetColumnRenderer(GetModelColumnIndex(0));
					Debug.Assert(renderer != null);
					// The sort key is padded with trailing spaces, so the list's native type-ahead
					// search finds prefix matches across the visible text.
					string text = renderer.GetStringRepresentation(viewNode, 0) + "                                                                          ";
					if (text != item.SubItems[0].Text) {
						item.SubItems[0].Text = text;
					}
				}
			}
		}

		/// <summary>
		/// Copies the values of the given model node into its view node.
		/// </summary>
		/// <param name="modelNode">The model node.</param>
		/// <param name="e">An event argument or 'null'.</param>
		private void UpdateModelNode(ITreeTableNode modelNode, TreeTableModelEventArgs e) {
			TreeTableViewNode viewNode = this.GetViewNode(modelNode, e);
			int nColumnCount = this.Model.ColumnCount;
			if (viewNode != null) {
				try {
					this.BeginUpdate();
					viewNode.CellValues.Clear();
					for (int i = 0; i < nColumnCount; i++) {
						object value = modelNode.GetValue(i);
						viewNode.CellValues.Add(value);
					}
				}
				finally {
					this.EndUpdate();
				}
			}
		}

		#endregion

		#region Hookers for message handling

		private bool HookChar(char c) {
			if (this._bImmediateEdit && this._focusedNode != null && this._nFocusedModelColumnIndex >= 0 && this._listView.EditControl == null) {
				bool editable = char.IsLetterOrDigit(c) || char.IsPunctuation(c) || char.IsSeparator(c) || char.IsSymbol(c);
				// Space is excluded, because HookKeyDown uses it to open the editor without
				// passing a character.
				if (c == ' ') {
					editable = false;
				}
				if (editable && this.BeginEdit(this._focusedNode, this._nFocusedModelColumnIndex, c, 0)) {
					return true;
				}
			}
			return false;
		}

		private void HookColumnHeaderDoubleClick(int nModelColumnIndex) {
			this.AdjustColumnWidth(nModelColumnIndex, true);
			ColumnClickEventArgs e = new ColumnClickEventArgs(nModelColumnIndex);
			this.OnColumnDblClick(e);
		}

		private void HookColumnHeaderEndDrag(int viewColumnIndex) {
			int left = 0;
			int viewColumnIndexTarget = -1;
			for (int i = 0; i < this._listView.Columns.Count; i++) {
				int right = left + this._listView.Columns[i].Width;
				int vscroll = this.PointToClient(Control.MousePosition).X;
				// The drop target is computed from the pointer position. The left half of column i
				// drops before it (target i), the right half after it (i + 1).
				if (left <= vscroll && vscroll <= (left + right) / 2) {
					viewColumnIndexTarget = i;
					break;
				}
				else if ((left + right) / 2 <= vscroll && vscroll <= right) {
					viewColumnIndexTarget = i + 1;
					break;
				}
				left = right;
			}
			if (viewColumnIndexTarget >= 0 && viewColumnIndex != viewColumnIndexTarget) {
				this._delayedMoveColumnHandler = new DelayedMoveColumnHandler(this, viewColumnIndex, viewColumnIndexTarget);
			}
		}

		private bool HookEscape() {
			// Escape is consumed only while the focused cell is being edited, so dialogs can still
			// use it to close otherwise.
			if (this._focusedNode != null && this._nFocusedModelColumnIndex >= 0 && this._focusedNode.IsEditing(this._nFocusedModelColumnIndex) && !this._bInEndEdit) {
				this.EndEdit(true);
				return true;
			}
			return false;
		}

		private bool HookKeyDown(Keys keys) {
			// Mono's list view has already moved its focused row on these keys when they get here
			// (Windows moves it only after), so the focus follows that row once, keeping the column.
			if (Type.GetType("Mono.Runtime") != null && this._listView.FocusedItem != null && this.Columns2.Count > 0 && (keys == Keys.Up || keys == Keys.Down || keys == Keys.Home || keys == Keys.End || keys == Keys.PageUp || keys == Keys.PageDown)) {
				this.Focus(this.Item2Node(this._listView.FocusedItem), this._nFocusedModelColumnIndex >= 0 ? this._nFocusedModelColumnIndex : this.GetModelColumnIndex(0));
				return false;
			}
			switch (keys) {

				case Keys.Space: {
					if (this._focusedNode != null && this._nFocusedModelColumnIndex >= 0) {
						if (BeginEdit(this._focusedNode, this._nFocusedModelColumnIndex)) {
							return true;
						}
					}
					break;
				}
				case Keys.PageUp: {
					if (this._focusedNode != null) {
						TreeTableViewNode node = this.Item2Node(this.FirstItemInView);
						if (node == this._focusedNode) {
							ListViewItem first = FirstItemInView;
							ListViewItem last = LastItemInView;
							if (first != null && last != null) {
								// A page is the number of visible rows times the row height. For
								// example, 20 rows of 18 px scroll by 360 px.
								int offset = (last.Index - first.Index + 1) * first.Bounds.Height;
								User32.SendMessage(this._listView.Handle, (uint)Win32Messages.LVM_SCROLL, 0, (uint)(-offset));
								this._bQueueScroll = true;
							}
							node = this.Item2Node(this.FirstItemInView);
						}
						if (node != null) {
							if (this._nFocusedModelColumnIndex >= 0) {
								this.Focus(node, this._nFocusedModelColumnIndex);
							}
							else if (this.Columns2.Count > 0) {
								this.Focus(node, this.GetModelColumnIndex(0));
							}
						}
					}
					break;
				}
				case Keys.PageDown: {
					if (this._focusedNode != null) {
						TreeTableViewNode node = this.Item2Node(this.LastItemInView);
						if (node == this._focusedNode) {
							ListViewItem first = FirstItemInView;
							ListViewItem last = LastItemInView;
							if (first != null && last != null) {
								int offset = (last.Index - first.Index + 1) * first.Bounds.Height;
								User32.SendMessage(this._listView.Handle, (uint)Win32Messages.LVM_SCROLL, 0, (uint)(offset));
								this._bQueueScroll = true;
							}
							node = this.Item2Node(this.LastItemInView);
						}
						if (node != null) {
							if (this._nFocusedModelColumnIndex >= 0) {
								this.Focus(node, this._nFocusedModelColumnIndex);
							}
							else if (this.Columns2.Count > 0) {
								this.Focus(node, this.GetModelColumnIndex(0));
							}
						}
					}
					break;
				}
				case Keys.End: {
					if (this._listView.ItemList.Count > 0) {
						TreeTableViewNode node = this.Item2Node(this._listView.ItemList[this._listView.ItemList.Count - 1]);
						if (node != null) {
							if (this._nFocusedModelColumnIndex < 0) {
								if (this.Columns2.Count > 0) {
									this.Focus(node, this.GetModelColumnIndex(0));
								}
							}
							else {
								this.Focus(node, this._nFocusedModelColumnIndex);
							}
						}
					}
					break;
				}
				case Keys.Home: {
					if (this._listView.ItemList.Count>0) {
						TreeTableViewNode node = this.Item2Node(this._listView.ItemList[0]);
						if (node != null) {
							if (this._nFocusedModelColumnIndex < 0) {
								if (this.Columns2.Count > 0) {
									this.Focus(node, this.GetModelColumnIndex(0));
								}
							}
							else {
								this.Focus(node, this._nFocusedModelColumnIndex);
							}
						}
					}
					break;
				}
				case Keys.Left: {
					if (this._focusedNode != null) {
						int p = this.GetViewColumnIndex(this._nFocusedModelColumnIndex) - 1;
						if (p < 0) {
							if (this._focusedNode.Expanded) {
								this._focusedNode.Collapse();
							}
						}
						else {
							this.Focus(this._focusedNode, this.GetModelColumnIndex(p));
						}
					}
					// Left and Right are always consumed, so the native list never scrolls
					// horizontally on them. At the first column Left collapses the node, and at
					// the last column Right expands it.
					return true;
				}
				case Keys.Up: {
					if (this._focusedNode != null) {
						TreeTableViewNode node = this._focusedNode.PrevVisibleNode;
						if (node != null) {
							if (this._nFocusedModelColumnIndex < 0) {
								if (this.Columns2.Count > 0) {
									this.Focus(node, this.GetModelColumnIndex(0));
								}
							}
							else {
								this.Focus(node, this._nFocusedModelColumnIndex);
							}
						}
					}
					break;
				}
				case Keys.Right: {
					if (this._focusedNode != null && this._nFocusedModelColumnIndex >= 0) {
						int p = this.GetViewColumnIndex(this._nFocusedModelColumnIndex) + 1;
						if (p >= this.Columns2.Count) {
							if (!this._focusedNode.Expanded) {
								this._focusedNode.Expand();
							}
						}
						else {
							this.Focus(_focusedNode, this.GetModelColumnIndex(p));
						}
					}
					return true;
				}
				case Keys.Down: {
					if (this._focusedNode != null) {
						TreeTableViewNode node = this._focusedNode.NextVisibleNode;
						if (node != null) {
							if (this._nFocusedModelColumnIndex < 0) {
								if (this.Columns2.Count > 0) {
									this.Focus(node, this.GetModelColumnIndex(0));
								}
							}
							else {
								this.Focus(node, this._nFocusedModelColumnIndex);
							}
						}
					}
					break;
				}
				case Keys.Multiply: {
					// Expanding everything with * stops after 5 s, so huge trees cannot hang the
					// UI.
					System.DateTime expiration = DateTime.Now + new TimeSpan(0, 0, 5);
					try {
						this.BeginUpdate();
						this.Cursor = Cursors.WaitCursor;
						foreach (TreeTableViewNode node in SelectedNodes) {
							node.ExpandAll(expiration);
						}
					}
					finally {
						this.Cursor = Cursors.Default;
						this.EndUpdate();
					}
					break;
				}
				case Keys.Add: {
					foreach (TreeTableViewNode node in SelectedNodes) {
						node.Expand();
					}
					break;
				}
				case Keys.Subtract: {
					foreach (TreeTableViewNode node in SelectedNodes) {
						node.Collapse();
					}
					break;
				}
				case Keys.Divide: {
					try {
						this.BeginUpdate();
						this.Cursor = Cursors.WaitCursor;
						foreach (TreeTableViewNode node in SelectedNodes) {
							node.CollapseAll();
						}
					}
					finally {
						this.Cursor = Cursors.Default;
						this.EndUpdate();
					}
					break;
				}
			}

			return false;
		}
		
		private bool HookLButtonDblClk(Point point) {

			if (this._bOpenEditOnDblClk) {

				// Check for cell/hit test
				int nModelColumnIndex;
				TreeTableViewNode node = this.GetNodeAt(point.X, point.Y, out nModelColumnIndex);
				if (node != null && nModelColumnIndex >= 0 && node.GetBounds(nModelColumnIndex, CellBoundsPortion.CellLabel).Contains(point.X, point.Y)) {
					node.Focus(nModelColumnIndex);
					// Double click opens the editor and cancels any pending single-click edit.
					if (BeginEdit(this._focusedNode, this._nFocusedModelColumnIndex)) {
						this._nDelayBeginEdit = -1;
						this._rectDelayBeginEdit = Rectangle.Empty;
						return true;
					}
				}

			}

			// Prevent from edit timer starting and set up again ...
			this._nDelayBeginEdit = -1;
			this._rectDelayBeginEdit = Rectangle.Empty;	

			if (this._toggleOnDblClk) {

				// Check for cell/hit test
				int nModelColumnIndex;
				TreeTableViewNode node = this.GetNodeAt(point.X, point.Y, out nModelColumnIndex);
				if (node != null) {
					node.Toggle();
				}

			}
			
			return false;
		}

		private bool HookLButtonDown(Point point) {

			// Check for cell/hit test
			int nModelColumnIndex;
			TreeTableViewNode node = this.GetNodeAt(point.X, point.Y, out nModelColumnIndex);
			if (node != null) {

				// Check to see if the plus/minus sign was clicked and if so handle it
				if (node.GetBounds(this.GetModelColumnIndex(0), CellBoundsPortion.PlusMinus).Contains(point.X, point.Y) && this.EndEdit(false)) {
					node.Toggle();
					return true;
				}
				
				// Check to see if the cell was clicked and if so handle it.
				Rectangle rectCell = node.GetBounds(nModelColumnIndex, CellBoundsPortion.CellLabel);
				Rectangle rectEdit = node.GetBounds(nModelColumnIndex, CellBoundsPortion.Editable);
				if (rectCell.Contains(point.X, point.Y)) {
					int nOldModelColumnIndex;
					ITreeTableViewEditor editor = this.GetColumnEditor(nModelColumnIndex);
					if (editor.OneClickEdit(node, nModelColumnIndex)) {
						// Go into (a special) edit mode immediately if the requested by the renderer.
						this.DeselectAll();
						node.Selected = true;
						node.Focus(nModelColumnIndex);
					}

					// Start edit timer, if the same cell as before is in focus and the click occurred inside the editable area.
					if (node == this.GetFocusedNode(out nOldModelColumnIndex) && nModelColumnIndex == nOldModelColumnIndex && rectEdit.Contains(point.X, point.Y) && this.ContainsFocus) {
						if (node != null && node.View != null) {
							if (editor.OneClickEdit(node, nModelColumnIndex)) {
								return BeginEdit(node, nModelColumnIndex);
							}
						}
						this._nDelayBeginEdit = System.DateTime.Now.Ticks;
						Size dragSize = SystemInformation.DragSize;
						this._rectDelayBeginEdit = new Rectangle(point.X - dragSize.Width / 2, point.Y - dragSize.Height / 2, dragSize.Width, dragSize.Height);
						return false;
					}

					// If the open editor refuses to close, the click is swallowed so the selection
					// does not change.
					if (!this.EndEdit(false)) {
						return true;
					}

					if (!MultiSelect) {
						this.DeselectAll();
						node.Selected = true;
					}
					node.Focus(nModelColumnIndex, false);

				}

			}
			else if (!this.EndEdit(false)) {
				return true;
			}

			return false;
		}

		private bool HookMouseWheel() {
			this._bQueueScroll = true;
			return false;
		}

		private bool HookRButtonDown(Point point) {

			// Handle the focusing of the focused node and column when the button is pressed.
			int nModelColumnIndex;
			TreeTableViewNode node = this.GetNodeAt(point.X, point.Y, out nModelColumnIndex);
			if (node != null) {
				if (node.GetBounds(nModelColumnIndex, CellBoundsPortion.CellLabel).Contains(point.X, point.Y)) {
					node.Focus(nModelColumnIndex, false);
				}
			}

			return false;
		}

		private bool HookReturn() {
			// Return commits only while the focused cell is being edited.
			if (this._focusedNode != null && this._nFocusedModelColumnIndex >= 0 && this._focusedNode.IsEditing(this._nFocusedModelColumnIndex) && !this._bInEndEdit) {
				this.EndEdit(false);
				return true;
			}
			return false;
		}

		private bool HookScroll() {
			
			// Fire event.
			OnScroll(EventArgs.Empty);

			// Special logic.
			return !EndEdit(false);
		}

		#endregion

		private void InitializeComponent() {
			components = new System.ComponentModel.Container();
			this._toolTip = new ToolTip(components);
			this.SuspendLayout();
			this.Name = "TreeTableView";
			this.ResumeLayout(false);
		}

		#region Private methods - Node handling

		/// <summary>
		/// Inserts a new flat list view item. Note, that this method does not omit any child items.
		/// </summary>
		/// <param name="nIndex">Insertion point.</param>
		/// <param name="node">The tree table view node.</param>
		internal void InsertFlat(int nIndex, TreeTableViewNode node) {

			ListViewItem item = new ListViewItem();
			item.Tag = node;
			// Node and item point at each other. RemoveFlat clears both links, so stale items
			// never resolve to a node.
			node.Item = item;
			this._listView.ItemList.Insert(nIndex, item);
			UpdateIncrementalSearchStrings(node);

			if (this._bKeepColumnWidthsAdjusted) {
				this.AdjustColumnWidths();
			}

		}

		/// <summary>
		/// Inserts a collection of new flat list view items. Note, that this method does not omit any child items.
		/// </summary>
		/// <param name="nIndex">Insertion point.</param>
		/// <param name="nodes">The tree table view nodes.</param>
		internal void InsertFlat(int nIndex, IEnumerable<TreeTableViewNode> nodes) {

			LList<ListViewItem> items = new LList<ListViewItem>();
			foreach (TreeTableViewNode node in nodes) {
				
				ListViewItem item = new ListViewItem();
				item.Tag = node;
				node.Item = item;
				UpdateIncrementalSearchStrings(node);

				items.Add(item);
			
			}

			this._listView.ItemList.InsertRange(nIndex, items);

			if (this._bKeepColumnWidthsAdjusted) {
				this.AdjustColumnWidths();
			}

		}

		/// <summary>
		/// Inserts the specified model node into the view with the given parent node.
		/// </summary>
		/// <param name="parentModelNode">The model parent node or 'null', if the item should be inserted into the top level.</param>
		/// <param name="nChildIndex">The index where the node should be inserted into.</param>
		/// <param name="childModelNode">The model child node.</param>
		private void InsertModelNode(ITreeTableNode parentModelNode, int nChildIndex, ITreeTableNode childModelNode) {
			
			TreeTableViewNode parentViewNode = this.GetViewNode(parentModelNode);
			// Inserts are ignored when the parent is not shown. They are also ignored when the
			// parent is still a placeholder; the children are then loaded when it is expanded.
			if (parentModelNode == null || parentViewNode != null) {
				if (parentViewNode == null || parentViewNode.Nodes.Count != 1 || !parentViewNode.Nodes[0].CellValues.Placeholder) {

					int nColumnCount = this._model.ColumnCount;

					TreeTableViewNode childViewNode = new TreeTableViewNode();
					// New nodes start collapsed. Only a placeholder child is added, so that each
					// level loads on demand.
					childViewNode.Collapse();
					this._nodeToModel[childViewNode] = childModelNode;
					this._modelToNode[childModelNode] = childViewNode;
					this.UpdateModelNode(childModelNode, null);
					if (parentViewNode != null) {
						parentViewNode.Nodes.Insert(nChildIndex, childViewNode);
					}
					else {
						this.Nodes.Insert(nChildIndex, childViewNode);
					}

					// Recursively add child nodes, but only 1 round to reduce memory consumption.
					if (childModelNode.HasChildren) {
						TreeTableViewNode placeholderChildViewNode = new TreeTableViewNode();
						placeholderChildViewNode.CellValues.Placeholder = true;
						childViewNode.Nodes.Add(placeholderChildViewNode);
					}

				}
			}
		}

        /// <summary>
        /// Inserts all given model nodes into the view with the given parent node.
        /// </summary>
        /// <param name="parentModelNode">The model parent node.</param>
        /// <param name="nChildIndex">The index where the nodes should be inserted into.</param>
        /// <param name="childModelNodes">The model child nodes.</param>
		private void InsertModelNodes(ITreeTableNode parentModelNode, int nChildIndex, IEnumerable<ITreeTableNode> childModelNodes) {
			
			TreeTableViewNode parentViewNode = this.GetViewNode(parentModelNode);
			if (parentModelNode == null || parentViewNode != null) {
				if (parentViewNode == null || parentViewNode.Nodes.Count != 1 || !parentViewNode.Nodes[0].CellValues.Placeholder) {

					int nColumnCount = this._model.ColumnCount;
					LList<TreeTableViewNode> childNodes = new LList<TreeTableViewNode>();

					foreach (ITreeTableNode childModelNode in childModelNodes) {

						TreeTableViewNode childViewNode = new TreeTableViewNode();
						childViewNode.Collapse();
						this._nodeToModel[childViewNode] = childModelNode;
						this._modelToNode[childModelNode] = childViewNode;
						this.UpdateModelNode(childModelNode, null);
						childNodes.Add(childViewNode);

					}
					if (parentViewNode != null) {
						parentViewNode.Nodes.InsertRange(nChildIndex, childNodes);
					}
					else {
						Nodes.InsertRange(nChildIndex, childNodes);
					}


					// Recursively add child nodes, but only 1 round to reduce memory consumption.
					foreach (ITreeTableNode childModelNode in childModelNodes) {
						if (childModelNode.HasChildren) {
							TreeTableViewNode placeholderChildViewNode = new TreeTableViewNode();
							placeholderChildViewNode.CellValues.Placeholder = true;
							_modelToNode[childModelNode].Nodes.Add(placeholderChildViewNode);
						}
					}

				}
			}
		}

		/// <summary>
		/// Retrieves the respective tree table view node given a list view item.
		/// </summary>
		/// <param name="item">The list view item.</param>
		/// <returns>The tree table view node.</returns>
		private TreeTableViewNode Item2Node(ListViewItem item) {
			if (item == null) {
				return null;
			}
			return (TreeTableViewNode)item.Tag;
		}

		/// <summary>
		/// Retrieves the respective list view item given a tree table view node.
		/// </summary>
		/// <param name="node">The tree table view node.</param>
		/// <returns>The list view item.</returns>
		private ListViewItem Node2Item(TreeTableViewNode node) {
			if (node == null) {
				return null;
			}
			return node.Item;
		}
		
		/// <summary>
		/// Inserts new node by handling insertion of flat nodes.
		/// </summary>
		/// <param name="nIndex">Insertion point.</param>
		/// <param name="node">The tree table view node.</param>
		internal void NodeInserted(int nIndex, TreeTableViewNode node) {
			
			// If node is visible, update flat list.
			if (node.Visible) {
				try {
					this.BeginUpdate();
					int nFlatIndex;
					TreeTableViewNode parentNode = node.Parent;
					// Flat position rules: first child of the root goes to row 0; first child of a
					// node goes right after the parent's row. Otherwise it goes after the last row
					// of the previous sibling's visible subtree.
					if (nIndex == 0) {
						if (node.Parent == null) {
							nFlatIndex = 0;
						}
						else {
							nFlatIndex = this._listView.ItemList.IndexOf(this.Node2Item(node.Parent)) + 1;
						}
					}
					else if (parentNode == null && nIndex == this._listView.ItemList.Count) {
						nFlatIndex = nIndex;
					}
					else {
						TreeTableViewNode prevNode = node.PrevNode;
						Debug.Assert(prevNode != null);
						nFlatIndex = this.GetLastFlatChildIndex(prevNode) + 1;
					}
					this.InsertFlat(nFlatIndex, node);

					// Recursively add child nodes.
					for (int i = 0; i < node.Nodes.Count; i++) {
						this.NodeInserted(i, node.Nodes[i]);
					}

				}
				finally {
					this.EndUpdate();
				}
			}

		}

		/// <summary>
		/// Removes an existing node by handling removal of flat nodes.
		/// </summary>
		/// <param name="node">The tree table view node.</param>
		internal void NodeRemoved(TreeTableViewNode node) {
			this._selNodes = null;
			try {
				int n = -1;
				this.BeginUpdate();
				
				// If node is visible, update flat list
				if (node.Visible) {

					// When the only selected node is removed, the row at its flat position, or the
					// one above it when it was the last row, is selected afterwards. The selection
					// then does not vanish.
					if (node.Selected && this._listView.SelectedItemList.Count == 1) {
						ListViewItem item = this.Node2Item(node);
						int nFlatIndex = this._listView.ItemList.IndexOf(item);
						if (item != null) {
							n = nFlatIndex + 1 != this._listView.ItemList.Count ? nFlatIndex : nFlatIndex - 1;
						}
					}

					// Cleanup child items.
					foreach (TreeTableViewNode childNode in node.Nodes) {
						NodeRemoved(childNode);
					}

					this.RemoveFlat(-1, node);

				}
				else {
					foreach (TreeTableViewNode childNode in node.Nodes) {
						NodeRemoved(childNode);
					}
				}

				// Cleanup data structures.
				ITreeTableNode modelNode = this.GetModelNode(node);
				this._nodeToModel.Remove(node);
				if (modelNode != null) {
					this._modelToNode.Remove(modelNode);
				}

				// Select a different node.
				if (n >= 0 && this._listView.ItemList.Count > 0) {
					n = Math.Min(n, this._listView.ItemList.Count - 1);
					ListViewItem item = this._listView.ItemList[n];
					TreeTableViewNode nodeToSelect = Item2Node(item);
					if (nodeToSelect != null) {
						nodeToSelect.Selected = true;
						nodeToSelect.Focus(GetModelColumnIndex(0));
					}
				}

			}
			finally {
				this.EndUpdate();
			}
		}

		/// <summary>
		/// Replaces an existing node by handling the replacement of flat nodes.
		/// </summary>
		/// <param name="nIndex">The replacement point.</param>
		/// <param name="oldNode">The old node.</param>
		/// <param name="newNode">The new node.</param>
		internal void NodeReplaced(int nIndex, TreeTableViewNode oldNode, TreeTableViewNode newNode) {
			try {
				this.BeginUpdate();
				this.NodeRemoved(oldNode);
				this.NodeInserted(nIndex, newNode);
			}
			finally {
				this.EndUpdate();
			}
		}

		/// <summary>
		/// Called when all nodes should be cleared.
		/// </summary>
		/// <param name="treeTableViewNode">The tree table view nodes.</param>
		private void NodesCleared(TreeTableViewNode[] treeTableViewNode) {
			try {
				this.BeginUpdate();
				this._listView.ItemList.Clear();
				this._focusedNode = null;
				this._nFocusedModelColumnIndex = -1;
				this._selNodes = null;
				this._nodeToModel.Clear();
				this._modelToNode.Clear();
				this._hasLevelAfterNodeCache.Clear();
				this._hasLevelBeforeNodeCache.Clear();
			}
			finally {
				this.EndUpdate();
			}
		}

		/// <summary>
		/// Handles node insertion events by handling insertion of flat nodes.
		/// </summary>
		/// <param name="nIndex">Insertion point.</param>
		/// <param name="nodes">The tree table view nodes.</param>
		private void NodesInserted(int nIndex, IEnumerable<TreeTableViewNode> nodes) {

			bool visible = false;
			TreeTableViewNode parentNode = null;
			foreach (TreeTableViewNode node in nodes) {
				visible = node.Visible;
				parentNode = node.Parent;
				break;
			}

			// If node is visible, update flat list.
			if (visible) {

				try {
					this.BeginUpdate();
					int nFlatIndex;					
					if (nIndex == 0) {
						if (parentNode == null) {
							nFlatIndex = 0;
						}
						else {
							nFlatIndex = this._listView.ItemList.IndexOf(Node2Item(parentNode)) + 1;
						}
					}
					else if (parentNode == null && nIndex == this._listView.ItemList.Count) {
						nFlatIndex = nIndex;
					}
					else {
						TreeTableViewNode prevNode = DerivePreviousNode(nodes);
						Debug.Assert(prevNode != null);
						nFlatIndex = this.GetLastFlatChildIndex(prevNode) + 1;
					}

					this.InsertFlat(nFlatIndex, nodes);
					foreach (TreeTableViewNode node in nodes) {
						this.NodesInserted(0, node.Nodes);
					}
				}
				finally {
					this.EndUpdate();
				}
			}
		}

		/// <summary>
		/// Removes an existing flat list view item.
		/// </summary>
		/// <param name="nIndex">Insertion index to remove at. (-1 to use the item itself).</param>
		/// <param name="node">The tree table view node.</param>
		internal void RemoveFlat(int nIndex, TreeTableViewNode node) {
			
			try {
				this.BeginUpdate();
				ListViewItem item = Node2Item(node);
				// The links are cleared before removal, so selection and paint handlers raised
				// during removal no longer map the item to the node.
				item.Tag = null;
				node.Item = null;
				// A focused node that disappears takes the focus with it. The column index is
				// reset too, so -1 always goes with a null node.
				if (node == this._focusedNode) {
					this._focusedNode = null;
					this._nFocusedModelColumnIndex = -1;
				}
				if (nIndex >= 0) {
					this._listView.ItemList.RemoveAt(nIndex);
				}
				else {
					this._listView.ItemList.Remove(item);
				}
			}
			finally {
				this.EndUpdate();
			}

			if (this._bKeepColumnWidthsAdjusted) {
				this.AdjustColumnWidths();
			}

		}

		/// <summary>
		/// Removes an existing consecutive range of flat list view items.
		/// </summary>
		/// <param name="nIndex">Index of the first item to be removed.</param>
		/// <param name="nLength">The number of items to be removed.</param>
		internal void RemoveFlat(int nIndex, int nLength) {

			try {

				this.BeginUpdate();
				for (int i = 0; i < nLength; i++) {
					ListViewItem item = this._listView.ItemList[nIndex + i];
					TreeTableViewNode node = this.Item2Node(item);
					if (node == this._focusedNode) {
						this._focusedNode = null;
						this._nFocusedModelColumnIndex = -1;
					}
					item.Tag = null;
					node.Item = null;
				}
				this._listView.ItemList.RemoveRange(nIndex, nLength);

			}
			finally {
				this.EndUpdate();
			}

			if (this._bKeepColumnWidthsAdjusted) {
				this.AdjustColumnWidths();
			}

		}

		/// <summary>
		/// Removes the specified model node from the view with the given parent node.
		/// </summary>
		/// <param name="parentModelNode">The model parent node or 'null', if the item should be removed from the top level.</param>
		/// <param name="nChildIndex">The index of the node to be removed.</param>
		/// <param name="childModelNode">The model child node.</param>
		private void RemoveModelNode(ITreeTableNode parentModelNode, int nChildIndex, ITreeTableNode childModelNode) {

			// Only remove node, if it was previously shown.
			if (GetViewNode(childModelNode) != null) {
		
				if (parentModelNode == null) {
					Nodes.RemoveAt(nChildIndex);
				}
				else {
					TreeTableViewNode parentViewNode = this.GetViewNode(parentModelNode);
					if (parentViewNode != null) {
						parentViewNode.Nodes.RemoveAt(nChildIndex);
					}
				}
		
			}
		}

		/// <summary>
		/// Handles rebuilding of TreeTableViewNodes from ITreeTableModelNodes.
		/// </summary>
		private void RebuildFromModel() {

			try {

				this.BeginUpdate();
				if (Model != null) {

					// Rebuild columns from model.
					this._listView.Columns.Clear();
					int columnCount = Model.ColumnCount;
					// A new mapper resets every column to its default order.
					this._columnIndexMapper = new ColumnIndexMapper(Model);
					for (int viewColumnIndex = 0; viewColumnIndex < columnCount; viewColumnIndex++) {
						
						// Retrieve information
						string text = Model.GetColumnName(viewColumnIndex);
						HorizontalAlignment alignment = Model.GetColumnAlignment(viewColumnIndex);
						ITreeTableViewRenderer renderer = Model.GetColumnRenderer(viewColumnIndex);
						ITreeTableViewEditor editor = Model.GetColumnEditor(viewColumnIndex);
						bool editable = Model.IsColumnEditable(viewColumnIndex);

						// Create the column header
						ColumnHeader column = new ColumnHeader { 
							Text = text, 
							TextAlign = alignment, 
							Tag = viewColumnIndex
						};
						this._listView.Columns.Add(column);
						this.SetColumnRenderer(viewColumnIndex, renderer);
						this.SetColumnEditor(viewColumnIndex, editor);
						this.SetColumnEditable(viewColumnIndex, editable);

					}

					// Add tree table view nodes from model nodes.
					this.RebuildNodesFromModel();

				}
				else {

					// Remove nodes from content.
					this.Clear();

				}
			}
			finally {
				this.EndUpdate();
			}

		}

		/// <summary>
		/// Builds TreeTableViewNodes from ITreeTableModelNodes.
		/// </summary>
		private void RebuildNodesFromModel() {

			this.Nodes.Clear();
			int n = Model.Sentinel.ChildCount;
			LList<ITreeTableNode> childModelNodes = new LList<ITreeTableNode>();
			for(int i = 0; i < n; i++) {
				ITreeTableNode childModelNode = Model.Sentinel.GetChild(i);
				childModelNodes.Add(childModelNode);
			}
			this.InsertModelNodes(null, 0, childModelNodes);

		}

		#endregion

		#region Protected methods - Node handling

		/// <summary>
		/// Raises the AfterCollapse event
		/// </summary>
		protected virtual void OnAfterCollapse(TreeTableViewEventArgs e) {
			if (AfterCollapse != null) {
				AfterCollapse(this, e);
			}
		}

		/// <summary>
		/// Raises the AfterEdit event
		/// </summary>
		protected virtual void OnAfterEdit(TreeTableViewEditEventArgs e) {
			if (AfterEdit != null) {
				AfterEdit(this, e);
			}
		}

		/// <summary>
		/// Raises the AfterEditAccepted event
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnAfterEditAccepted(TreeTableViewEditEventArgs e) {
			if (AfterEditAccepted != null) {
				AfterEditAccepted(this, e);
			}
		}

		/// <summary>
		/// Raises the AfterEditCancelled event
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnAfterEditCancelled(TreeTableViewEditEventArgs e) {
			if (AfterEditCancelled != null) {
				AfterEditCancelled(this, e);
			}
		}

		protected virtual void OnAfterExpand(TreeTableViewEventArgs e) {
			if (AfterExpand != null) {
				AfterExpand(this, e);
			}
		}

		protected override void OnBackColorChanged(EventArgs e) {
			base.OnBackColorChanged(e);
			this._backgroundBrush = new SolidBrush(BackColor);
			this.Repaint();
		}

		protected virtual void OnBeforeCollapse(TreeTableViewCancelEventArgs e) {
			if (BeforeCollapse != null) {
				BeforeCollapse(this, e);
			}
		}

		/// <summary>
		/// Raises the BeforeEdit event
		/// </summary>
		protected virtual void OnBeforeEdit(TreeTableViewEditEventArgs e) {
			if (BeforeEdit != null) {
				BeforeEdit(this, e);
			}
		}

		protected virtual void OnBeforeExpand(TreeTableViewCancelEventArgs e) {
			if (BeforeExpand != null) {
				BeforeExpand(this, e);
			}
		}

		/// <summary>
		/// Called when all nodes are cleared.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The event argument.</param>
		private void OnCleared(object sender, TreeTableViewNodeCollectionEventArgs e) {
			this.NodesCleared(e.Nodes);
			// Owners are cleared after the flat state has been reset, so the nodes can be added to
			// another collection.
			TreeTableViewNode[] nodes = e.Nodes;
			for (int i = 0; i < nodes.Length; i++) {
				TreeTableViewNode node = nodes[i];
				node.Owner = null;
			}
		}

		/// <summary>
		/// Raises the ColumnClick event
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnColumnClick(ColumnClickEventArgs e) {
			if (ColumnClick != null) {
				ColumnClick(this, e);
			}
		}

		/// <summary>
		/// Raises the ColumnDblClick event
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnColumnDblClick(ColumnClickEventArgs e) {
			if (ColumnDblClick != null) {
				ColumnDblClick(this, e);
			}
		}

		/// <summary>
		/// Raises the ColumnRClick event
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnColumnRClick(MouseEventArgs e) {
			if (ColumnRClick != null) {
				ColumnRClick(this, e);
			}
		}

		/// <summary>
		/// Triggers the ColumnWidthChanged event.
		/// </summary>
		/// <param name="e">The event args.</param>
		protected virtual void OnColumnWidthChanged(EventArgs e) {
			if (ColumnWidthChanged != null) {
				ColumnWidthChanged(this, e);
			}
		}

		/// <summary>
		/// Raises the ColumnWidthChanging event
		/// </summary>
		/// <param name="e">The event args.</param>
		protected virtual void OnColumnWidthChanging(ColumnWidthChangingEventArgs e) {
			if (ColumnWidthChanging != null) {
				ColumnWidthChanging(this, e);
			}
		}

		/// <summary>
		/// Raises the FocusedColumnChanged event
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnFocusedColumnChanged(EventArgs e) {

			// Delay fired events until update.
			if (InSelect == true) {
				this._bFocusedColumnChanged = true;
			}
			else {
				this._bQueueFocusedColumnChanged = true;
			}

		}

		protected override void OnGotFocus(EventArgs e) {
			if (this._listView.Focused) {
				base.OnGotFocus(e);
			}
			else {
                this._listView.Focus();
			}
		}

		protected override void OnHandleCreated(EventArgs e) {
			base.OnHandleCreated(e);
			this._bHandleDestroyed = false;
			this._selNodes = null;
			s_timer.Tick += new EventHandler(OnTick);

			// Renew the model registrations.
			if (this._model != null) {
				this._model.ColumnsChanged -= new EventHandler(OnModelColumnsChanged);
				this._model.Inserted -= new TreeTableModelEventHandler(OnModelInserted);
				this._model.Removed -= new TreeTableModelEventHandler(OnModelRemoved);
				this._model.StructureChanged -= new TreeTableModelEventHandler(OnModelStructureChanged);
				this._model.Changed -= new TreeTableModelEventHandler(OnModelChanged);
				this._model.ColumnsChanged += new EventHandler(OnModelColumnsChanged);
				this._model.Inserted += new TreeTableModelEventHandler(OnModelInserted);
				this._model.Removed += new TreeTableModelEventHandler(OnModelRemoved);
				this._model.StructureChanged += new TreeTableModelEventHandler(OnModelStructureChanged);
				this._model.Changed += new TreeTableModelEventHandler(OnModelChanged);
			}

			// Register to tree table control events.
			if (this._listView != null) {
				this._listView.Click += new EventHandler(HandleClick);
				this._listView.ColumnClick += new ColumnClickEventHandler(HandleColumnClick);
				this._listView.DoubleClick += new EventHandler(HandleDoubleClick);
				this._listView.DragDrop += new DragEventHandler(HandleDragDrop);
				this._listView.DragEnter += new DragEventHandler(HandleDragEnter);
				this._listView.DragLeave += new  EventHandler(HandleDragLeave);
				this._listView.DragOver += new DragEventHandler(HandleDragOver);
				this._listView.Enter += new EventHandler(HandleEnter);
				this._listView.GiveFeedback += new GiveFeedbackEventHandler(HandleGiveFeedback);
				this._listView.GotFocus += new EventHandler(HandleGotFocus);
				this._listView.ColumnRButtonClick += new MouseEventHandler(HandleColumnRClick);
				this._listView.ColumnWidthChanging += new ColumnWidthChangingEventHandler(HandleColumnWidthChanging);
				this._listView.ItemActivate += new EventHandler(HandleItemActivate);
				this._listView.ItemDrag += new ItemDragEventHandler(HandleItemDrag);
				this._listView.KeyDown += new KeyEventHandler(HandleKeyDown);
				this._listView.KeyPress += new KeyPressEventHandler(HandleKeyPress);
				this._listView.KeyUp += new KeyEventHandler(HandleKeyUp);
				this._listView.Leave += new EventHandler(HandleLeave);
				this._listView.LostFocus += new EventHandler(HandleLostFocus);
				this._listView.MouseDown += new MouseEventHandler(HandleMouseDown);
				this._listView.MouseEnter += new EventHandler(HandleMouseEnter);
				this._listView.MouseHover += new EventHandler(HandleMouseHover);
				this._listView.MouseLeave += new EventHandler(HandleMouseLeave);
				this._listView.MouseMove += new MouseEventHandler(HandleMouseMove);
				this._listView.MouseUp += new MouseEventHandler(HandleMouseUp);
				this._listView.MouseWheel += new MouseEventHandler(HandleMouseWheel);
				this._listView.QueryContinueDrag += new QueryContinueDragEventHandler(HandleQueryContinueDrag);
				this._listView.SelectedIndexChanged += new EventHandler(HandleSelectedIndexChanged);
				// Selection that existed before the handle was created is reported once the view
				// is live.
				if (this._listView.SelectedItemList.Count > 0) {
					this.OnSelectionChanged(EventArgs.Empty);
				}
			}
		}

		protected override void OnHandleDestroyed(EventArgs e) {
			base.OnHandleDestroyed(e);
			this._bHandleDestroyed = true;
			s_timer.Tick -= new EventHandler(OnTick);
			// Discard all model registrations.
			if (this._model != null) {
				this._model.ColumnsChanged -= new EventHandler(OnModelColumnsChanged);
				this._model.Inserted -= new TreeTableModelEventHandler(OnModelInserted);
				this._model.Removed -= new TreeTableModelEventHandler(OnModelRemoved);
				this._model.StructureChanged -= new TreeTableModelEventHandler(OnModelStructureChanged);
				this._model.Changed -= new TreeTableModelEventHandler(OnModelChanged);
			}
			// Unregister to tree table control events.
			if (this._listView != null) {
				this._listView.Click -= new EventHandler(HandleClick);
				this._listView.ColumnClick -= new ColumnClickEventHandler(HandleColumnClick);
				this._listView.DoubleClick -= new EventHandler(HandleDoubleClick);
				this._listView.DragDrop -= new DragEventHandler(HandleDragDrop);
				this._listView.DragEnter -= new DragEventHandler(HandleDragEnter);
				this._listView.DragLeave -= new  EventHandler(HandleDragLeave);
				this._listView.DragOver -= new DragEventHandler(HandleDragOver);
				this._listView.Enter -= new EventHandler(HandleEnter);
				this._listView.GiveFeedback -= new GiveFeedbackEventHandler(HandleGiveFeedback);
				this._listView.GotFocus -= new EventHandler(HandleGotFocus);
				this._listView.ColumnRButtonClick -= new MouseEventHandler(HandleColumnRClick);
				this._listView.ColumnWidthChanging -= new ColumnWidthChangingEventHandler(HandleColumnWidthChanging);
				this._listView.ItemActivate -= new EventHandler(HandleItemActivate);
				this._listView.ItemDrag -= new ItemDragEventHandler(HandleItemDrag);
				this._listView.KeyDown -= new KeyEventHandler(HandleKeyDown);
				this._listView.KeyPress -= new KeyPressEventHandler(HandleKeyPress);
				this._listView.KeyUp -= new KeyEventHandler(HandleKeyUp);
				this._listView.Leave -= new EventHandler(HandleLeave);
				this._listView.LostFocus -= new EventHandler(HandleLostFocus);
				this._listView.MouseDown -= new MouseEventHandler(HandleMouseDown);
				this._listView.MouseEnter -= new EventHandler(HandleMouseEnter);
				this._listView.MouseHover -= new EventHandler(HandleMouseHover);
				this._listView.MouseLeave -= new EventHandler(HandleMouseLeave);
				this._listView.MouseMove -= new MouseEventHandler(HandleMouseMove);
				this._listView.MouseUp -= new MouseEventHandler(HandleMouseUp);
				this._listView.MouseWheel -= new MouseEventHandler(HandleMouseWheel);
				this._listView.QueryContinueDrag -= new QueryContinueDragEventHandler(HandleQueryContinueDrag);
				this._listView.SelectedIndexChanged -= new EventHandler(HandleSelectedIndexChanged);
			}
		}

		private void OnModelChanged(object sender, TreeTableModelEventArgs e) {
			if (InvokeRequired) {
				// Model events may arrive on other threads and are marshalled to the UI thread
				// before the view is touched.
				Invoke(new TreeTableModelEventHandler((sender1, e1) => UpdateModelNode(e1.Child, e1)), sender, e);
			}
			else {
				UpdateModelNode(e.Child, e);
			}
		}

		private void OnModelColumnsChanged(object sender, EventArgs e) {
			if (InvokeRequired) {
				Invoke(new Action(RebuildFromModel));
			}
			else {
				RebuildFromModel();
			}
		}

		private void OnModelInserted(object sender, TreeTableModelEventArgs e) {
			if (InvokeRequired) {
				Invoke(new TreeTableModelEventHandler((sender1, e1) => InsertModelNode(e1.Parent, e1.ChildIndex, e1.Child)), sender, e);
			}
			else {
				InsertModelNode(e.Parent, e.ChildIndex, e.Child);
			}
		}

		private void OnModelRemoved(object sender, TreeTableModelEventArgs e) {
			if (InvokeRequired) {
				Invoke(new TreeTableModelEventHandler((sender1, e1) => RemoveModelNode(e1.Parent, e1.ChildIndex, e1.Child)), sender, e);
			}
			else {
				RemoveModelNode(e.Parent, e.ChildIndex, e.Child);
			}
		}

		private void OnModelStructureChanged(object sender, TreeTableModelEventArgs e) {
			if (InvokeRequired) {
				Invoke(new TreeTableModelEventHandler((sender1, e1) => OnModelStructureChanged(sender1, e1)), sender, e);
			}
			else {
				// The stored sets are swapped out so that a structure change does not overwrite a
				// store or restore the caller has in progress. They are put back in the finally
				// block.
				LHashSet<ITreeTableNode> hsStoredSelectedNodesBackup = this._hsStoredSelectedNodes;
				LHashSet<ITreeTableNode> hsStoredExpandedNodesBackup = this._hsStoredExpandedNodes;
				try {

					// Update internal infrastructure
					this._hsStoredExpandedNodes = new LHashSet<ITreeTableNode>();
					this._hsStoredSelectedNodes = new LHashSet<ITreeTableNode>();
					this.BeginUpdate();
					if (this._bAutoRestoreSelection) {
						this.StoreExpandedNodes();
						this.StoreSelectedNodes();
					}
					else if (this.SelectedNodes.Count > 0) {
						// Without automatic restore, an existing selection is assumed to change,
						// so a SelectionChanged event is forced.
						this._bSelectionChanged = true;
					}
					ITreeTableNode modelNode = e.Parent;
					TreeTableViewNode viewNode = this.GetViewNode(modelNode);

					if (modelNode != null && viewNode != null) {

						// Repopulate the node.
						if (viewNode.Nodes.Count != 1 || !viewNode.Nodes[0].CellValues.Placeholder) {
							viewNode.Nodes.Clear();
							int n = modelNode.ChildCount;
							for (int i = 0; i < n; i++) {
								this.InsertModelNode(modelNode, i, modelNode.GetChild(i));
							}
						}

					}
					else {

						// Repopulate the root node.
						this.RebuildNodesFromModel();

					}

					if (this._bAutoRestoreSelection) {
						this.RestoreExpandedNodes();
						this.RestoreSelectedNodes();
					}

				}
				finally {
					this._hsStoredExpandedNodes = hsStoredExpandedNodesBackup;
					this._hsStoredSelectedNodes = hsStoredSelectedNodesBackup;
					this.EndUpdate();
				}
			}
		}

		/// <summary>
		/// Raises the NodeActivate event
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnNodeActivate(EventArgs e) {
			if (NodeActivate != null) {
				NodeActivate(this, e);
			}
		}

		/// <summary>
		/// Raises the NodeDrag event
		/// </summary>
		protected virtual void OnNodeDrag(TreeTableViewDragEventArgs e) {
			if (NodeDrag != null) {
				NodeDrag(this, e);
			}
		}

		/// <summary>
		/// Handles NodesInserted events from the TreeTableViewNodeCollection.
		/// </summary>
		/// <param name="sender">The sender</param>
		/// <param name="e">The event argument</param>
		private void OnNodesInserted(object sender, TreeTableViewNodeCollectionEventArgs e) {

			// Determine, whether a batch insert can be done.
			bool bBatchable = true;
			for (int i = 0; i < e.Nodes.Length; i++) {
				int nIndex = e.Indices[i];
				TreeTableViewNode node = e.Nodes[i];
				if (node.Owner != null) {
					throw new InvalidOperationException("The node is already associated with another collection.");
				}
				node.Owner = this.Nodes;
				// A batch insert needs consecutive indices. Gaps fall back to inserting one at a
				// time.
				if (i > 0 && nIndex != e.Indices[i - 1] + 1) {
					bBatchable = false;
				}

			}

			// Perform batch or child wise insert.
			if (bBatchable && e.Indices.Length > 0) {
				this.NodesInserted(e.Indices[0], e.Nodes);
			}
			else {
				for (int i = 0; i < e.Nodes.Length; i++) {
					TreeTableViewNode node = e.Nodes[i];
					int nIndex = e.Indices[i];
					this.NodeInserted(nIndex, node);
				}
			}
		}

		/// <summary>
		/// Handles NodesRemoved events from the TreeTableViewNodeCollection.
		/// </summary>
		/// <param name="sender">The sender</param>
		/// <param name="e">The event argument</param>
		private void OnNodesRemoved(object sender, TreeTableViewNodeCollectionEventArgs e) {
			foreach (TreeTableViewNode node in e.Nodes) {
				this.NodeRemoved(node);
				node.Owner = null;
			}
		}

		/// <summary>
		/// Handles OnNodesReplaced events from the TreeTableViewNodeCollection.
		/// </summary>
		/// <param name="sender">The sender</param>
		/// <param name="e">The event argument</param>
		private void OnNodesReplaced(object sender, TreeTableViewNodeCollectionEventArgs e) {
			for (int i = 0; i < e.Nodes.Length; i++) {
				TreeTableViewNode newNode = e.Nodes[i];
				TreeTableViewNode oldNode = e.OldNodes[i];
				int nIndex = e.Indices[i];
				if (newNode.Owner != null) {
					throw new InvalidOperationException("The node is already associated with another collection.");
				}
				newNode.Owner = this.Nodes;
				this.NodeReplaced(nIndex, oldNode, newNode);
				oldNode.Owner = null;
			}
		}

		#endregion

		/// <summary>
		/// Raises the Scroll event.
		/// </summary>
		/// <param name="e">The event args.</param>
		protected virtual void OnScroll(EventArgs e) {
			if (Scroll != null) {
				Scroll(this, e);
			}
		}

		/// <summary>
		/// Raises the SelectionChanged event
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnSelectionChanged(EventArgs e) {

			// Discard the cached selected nodes.
			this._selNodes = null;

			// Delay fired events until update.
			if (InSelect == true) {
				this._bSelectionChanged = true;
			}
			else {
				this._bQueueSelectionChanged = true;
			}

		}

        protected override void OnSystemColorsChanged(EventArgs e) {
			base.OnSystemColorsChanged(e);
			UpdateGdiObjects();
			this.Repaint();
		}

		/// <summary>
		/// Handles a timer tick event.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">The event arguments.</param>
		private void OnTick(object sender, EventArgs e) {

			// Ticks come from one static timer shared by every instance. A view whose handle is
			// gone must ignore them, because its list view may already be disposed.
			if (this._bHandleDestroyed) {
				return;
			}

			// Fire a delayed SelectionChanged event
			if (this._bQueueSelectionChanged) {
				this._bQueueSelectionChanged = false;
				if (this.SelectionChanged != null) {
					this.SelectionChanged(this, EventArgs.Empty);
				}
			}

			// Fire a delayed FocusedColumnChanged event
			if (this._bQueueFocusedColumnChanged) {
				this._bQueueFocusedColumnChanged = false;
				if (this.FocusedColumnChanged != null) {
					this.FocusedColumnChanged(this, EventArgs.Empty);
				}
			}

			// Fire a delayed Scroll event
			if (this._bQueueScroll) {
				this._bQueueScroll = false;
				if (this.Scroll != null) {
					this.Scroll(this, EventArgs.Empty);
				}
			}

			// Show the error message box for an error which occurred in edit completion.
			if (this._delayedEndEditorErrorHandler != null) {
				DelayedEndEditErrorHandler handler = this._delayedEndEditorErrorHandler;
				this._delayedEndEditorErrorHandler = null;
				handler.Handle();
			}

			// Column moves are applied on the next tick, not inside the header's HDN_ENDDRAG
			// notification. The native header still owns its item array while that notification is
			// being processed.
			if (this._delayedMoveColumnHandler != null) {
				DelayedMoveColumnHandler delMoveColHnd = this._delayedMoveColumnHandler;
				this._delayedMoveColumnHandler = null;
				delMoveColHnd.Handle();
			}

			// Stop if the list view has been disposed.
			if (this._listView.IsDisposed) {	
				return;
			}

			// Determine position
			Point point = this._listView.PointToClient(Cursor.Position);

			// Handle start of edit timer.
			if (
				this._nDelayBeginEdit >= 0 && this._rectDelayBeginEdit.Contains(point) && DateTime.Now.Ticks - this._nDelayBeginEdit > 10000 * SystemInformation.DoubleClickTime &&
				this._focusedNode != null && this._nFocusedModelColumnIndex >= 0
			) {
				this._nDelayBeginEdit = -1;
				this._rectDelayBeginEdit = Rectangle.Empty;
				// The focused node may have been detached from the view while the timer was
				// pending. In that case the cell under the pointer becomes the edit target
				// instead.
				if (this._focusedNode.View == null) {
					int nModelColumnIndex;
					TreeTableViewNode node = this.GetNodeAt(point.X, point.Y, out nModelColumnIndex);
					if (node != null && nModelColumnIndex >= 0) {
						this._focusedNode = node;
						this._nFocusedModelColumnIndex = nModelColumnIndex;
					}
				}
				this.BeginEdit(this._focusedNode, this._nFocusedModelColumnIndex);
			}

			if (this._currentHoverPosition == this._currentMousePosition) {
				// The shared timer ticks every 50 ms, and 2,500,000 ticks is 250 ms. The tooltip
				// opens once the pointer has rested that long at one spot while the window is in
				// front. _bHovered stops it from reopening on every later tick until the pointer
				// moves.
				if (!this._bHovered && this._bWindowInFront && DateTime.Now.Ticks - this._hoverStartTicks >= 2500000) {
					if (this.InvokeShallOpenToolTip()) {
						this.HandleMouseHover();
						this._bHovered = true;
					}
					else {
						// If any listener vetoes the tooltip, the hover clock restarts rather than
						// staying expired. The listeners are asked again 250 ms later, not on
						// every tick.
						this._hoverStartTicks = DateTime.Now.Ticks;
					}
				}
			}
			else {
				this._currentHoverPosition = this._currentMousePosition;
				this._hoverStartTicks = DateTime.Now.Ticks;
				this._bHovered = false;
			}

		}

		/// <summary>
		/// Overridden to provide the UI automation provider.
		/// </summary>
		/// <param name="m">Window message.</param>
		protected override void WndProc(ref Message m) {
			// UI Automation queries arrive as WM_GETOBJECT with the root object id in LParam. Only
			// that request is answered with this control's provider, created lazily on first use.
			// Every other object id falls through to the default procedure, so standard
			// accessibility objects keep working.
			if (m.Msg == WM_GETOBJECT && m.LParam == new IntPtr(AutomationInteropProvider.RootObjectId)) {
				m.Result = AutomationInteropProvider.ReturnRawElementProvider(this.Handle, m.WParam, m.LParam, this.Provider);
			}
			else {
				base.WndProc(ref m);
			}
		}
		
		#region Private methods - Change handlers

		private void HandleClick(object sender, EventArgs e) {
			this.OnClick(e);
		}

		private void HandleColumnClick(object sender, ColumnClickEventArgs e) {
			ColumnClickEventArgs e2 = new ColumnClickEventArgs(GetModelColumnIndex(e.Column));
			this.OnColumnClick(e2);
		}

		private void HandleColumnRClick(object sender, MouseEventArgs e) {
			this.OnColumnRClick(e);
		}

		private void HandleColumnReordered() {
			int[] viewColumnIndices = new int[this._listView.Columns.Count];
			for (int i = 0; i < this._listView.Columns.Count; i++) {
				int nModelColumnIndexBackup = (int)this._listView.Columns[i].Tag;
				viewColumnIndices[nModelColumnIndexBackup] = i;
			}
			this.SetViewColumnIndices(viewColumnIndices);
		}

		private void HandleColumnWidthChanging(object sender, ColumnWidthChangingEventArgs e) {
			ColumnWidthChangingEventArgs e2 = new ColumnWidthChangingEventArgs(GetModelColumnIndex(e.ColumnIndex), e.NewWidth, e.Cancel);
			this.OnColumnWidthChanging(e2);
			e.Cancel = e2.Cancel;
		}

		private void HandleDoubleClick(object sender, EventArgs e) {
			this.OnDoubleClick(e);
		}

		private void HandleDragDrop(object sender, DragEventArgs e) {
			this._nDelayBeginEdit = -1;
			this._rectDelayBeginEdit = Rectangle.Empty;
			this.OnDragDrop(e);
		}

		private void HandleDragEnter(object sender, DragEventArgs e) {
			this._nDelayBeginEdit = -1;
			this._rectDelayBeginEdit = Rectangle.Empty;
			this.OnDragEnter(e);
		}

		private void HandleDragLeave(object sender, EventArgs e) {
			this._nDelayBeginEdit = -1;
			this._rectDelayBeginEdit = Rectangle.Empty;
			this.OnDragLeave(e);
		}

		private void HandleDragOver(object sender, DragEventArgs e) {
			
			this._nDelayBeginEdit = -1;
			this._rectDelayBeginEdit = Rectangle.Empty;

			// Execute expand nodes logic.
			Point point = this.PointToClient(new Point(e.X, e.Y));
			TreeTableViewNode node = GetNodeAt(point.X, point.Y);
			if (node != null && node.GetBounds(this.GetModelColumnIndex(0), CellBoundsPortion.PlusMinus).Contains(point) && !node.Expanded) {
				node.Expand();
			}
			if (DateTime.Now.Ticks - this._nDelayAutoScroll > 1000000) {
				this._nDelayAutoScroll = DateTime.Now.Ticks;
				ListViewItem item = this.Node2Item(node);
				if (item != null) {
					int curItemIndex = this._listView.ItemList.IndexOf(item);
					if (curItemIndex > 0) {
						this._listView.ItemList[curItemIndex - 1].EnsureVisible();
					}
					if (curItemIndex < this._listView.ItemList.Count - 1) {
						this._listView.ItemList[curItemIndex + 1].EnsureVisible();
					}
				}
			}

			this.OnDragOver(e);
		}

		private void HandleEditControlLostFocus() {
			this.EndEdit(false);
		}

		private void HandleEnter(object sender, EventArgs e) {
			this.OnEnter(e);
		}

		private void HandleGiveFeedback(object sender, GiveFeedbackEventArgs e) {
			this.OnGiveFeedback(e);
		}

		private void HandleGotFocus(object sender, EventArgs e) {
			this.OnGotFocus(e);
		}

		private void HandleHelpRequested(object sender, HelpEventArgs e) {
			this.OnHelpRequested(e);
		}

		private void HandleItemActivate(object sender, EventArgs e) {
			this.OnNodeActivate(e);
		}

		private void HandleItemDrag(object sender, ItemDragEventArgs e) {
			TreeTableViewNode node = this.Item2Node(e.Item as ListViewItem);
			if (node != null) {
				TreeTableViewDragEventArgs e2 = new TreeTableViewDragEventArgs(node, e.Button);
				this.OnNodeDrag(e2);
			}
		}

		private void HandleKeyDown(object sender, KeyEventArgs e) {
			this.OnKeyDown(e);
		}

		private void HandleKeyPress(object sender, KeyPressEventArgs e) {
			this.OnKeyPress(e);
		}

		private void HandleKeyUp(object sender, KeyEventArgs e) {
			this.OnKeyUp(e);
		}

		private void HandleLeave(object sender, EventArgs e) {
			this.OnLeave(e);
		}

		private void HandleLostFocus(object sender, EventArgs e) {
			this.OnLostFocus(e);
			if (!_toolTipRectangle.IsEmpty) {
				if (this._toolTip != null) {
					this._toolTip.Hide(this._listView);
				}
				_toolTipRectangle = Rectangle.Empty;
			}
		}

		private void HandleMouseDown(object sender, MouseEventArgs e) {
			this.OnMouseDown(e);
		}

		private void HandleMouseEnter(object sender, EventArgs e) {
			this.OnMouseEnter(e);
		}

		private void HandleMouseHover() {
			bool keepTooltip = false;
			try {
				using (Graphics g = this.CreateGraphics()) {
					Point position = this.PointToClient(Control.MousePosition);
					if (_toolTipRectangle.IsEmpty || !_toolTipRectangle.Contains(position)) {
						int nModelColumnIndex;
						TreeTableViewNode viewNode = this.GetNodeAt(position.X, position.Y, out nModelColumnIndex);
						if (viewNode != null && nModelColumnIndex >= 0) {
							ColumnAttributes ca = GetColumnAttributes(nModelColumnIndex);
							if (ca != null && ca.Renderer != null) {
								ITreeTableNode2 modelNode = GetModelNode(viewNode) as ITreeTableNode2;
								if (modelNode != null && !string.IsNullOrEmpty(modelNode.GetToolTipText(nModelColumnIndex))) {
									string text = modelNode.GetToolTipText(nModelColumnIndex);
									keepTooltip = true;
									_toolTipRectangle = GetBounds(viewNode, nModelColumnIndex, CellBoundsPortion.Editable);
									_toolTip.Show(text, _listView, position.X, position.Y + 24);
								}
								else {
									bool needsTooltip = false;
									if (ca.Renderer is ITreeTableViewRenderer2) {
										needsTooltip = ((ITreeTableViewRenderer2)ca.Renderer).NeedsTooltip(viewNode, nModelColumnIndex);
									}
									int preferredWidth = ca.Renderer.GetPreferredWidth(viewNode, nModelColumnIndex, g);
									Rectangle boundsCellLabel = this.GetBounds(viewNode, nModelColumnIndex, CellBoundsPortion.CellLabel);
									// A tooltip shows when the renderer asks for one, when the
									// content is wider than the cell, or when the cell runs past
									// the visible width.
									if (!(!needsTooltip && preferredWidth <= boundsCellLabel.Width) || boundsCellLabel.Left + preferredWidth > this.Width - SystemInformation.VerticalScrollBarWidth) {
										string text = ca.Renderer.GetStringRepresentation(viewNode, nModelColumnIndex);
										keepTooltip = true;
										_toolTipRectangle = GetBounds(viewNode, nModelColumnIndex, CellBoundsPortion.Editable);
										_toolTip.Show(text, _listView, position.X, position.Y + 24);
									}
								}
							}
						}
					}
				}
			}
			catch {

				// Ignoring exceptions is crucial, because a lot of exceptions are thrown on runtime.
				
			}
			finally {
				// Any failure or miss hides the tooltip and clears its rectangle, so mouse-move
				// tracking stays consistent.
				if (!keepTooltip) {
					this._toolTip.Hide(this._listView);
					this._toolTipRectangle = Rectangle.Empty;
				}
			}
		}

		private void HandleMouseHover(object sender, EventArgs e) {
			this.OnMouseHover(e);
		}

		private void HandleMouseLeave(object sender, EventArgs e) {

			this.OnMouseLeave(e);

			// The tooltip is hidden only when the pointer really left the control's area, not when
			// it merely crossed into a child.
			if (!this.RectangleToScreen(this.Bounds).Contains(Control.MousePosition)) {
				this._toolTip.Hide(this._listView);
				this._toolTipRectangle = Rectangle.Empty;
				this._currentMousePosition = Point.Empty;
				this._bWindowInFront = false;
			}

		}

		private void HandleMouseMove(object sender, MouseEventArgs e) {

			this.OnMouseMove(e);

			if (!_toolTipRectangle.IsEmpty && !_toolTipRectangle.Contains(e.X, e.Y)) {
				this._toolTip.Hide(this._listView);
				this._toolTipRectangle = Rectangle.Empty;
			}

			this._currentMousePosition = new Point(e.X, e.Y);
			this._bWindowInFront = true;

		}

		private void HandleMouseUp(object sender, MouseEventArgs e) {
			this.OnMouseUp(e);
		}

		private void HandleMouseWheel(object sender, MouseEventArgs e) {
			this.OnMouseWheel(e);
		}

		/// <summary>
		/// Handles paint events on the ListView and allows the renderers to draw the respective nodes.
		/// An additional event setup is currently necessary since we need a different behaviour than the 
		/// default ListView base class offers.
		/// </summary>
		/// <param name="e">The event argument</param>
		private void HandlePaint(PaintEventArgs e) {

			DetectColumnWidthChanged();

			if (this._listView.TopItem != null) {

				e.Graphics.FillRectangle(_backgroundBrush, e.ClipRectangle);

				// Determine the visible item range
				int nItemHeight = this._listView.GetBounds(this._listView.TopItem).Height;
				int first = this._listView.ItemList.IndexOf(this._listView.TopItem);
				// Visible rows are estimated from the client height. With grid lines, one extra
				// row is drawn on each side, so lines at the edges are painted.
				int last = nItemHeight != 0 ? first + this.Height / nItemHeight + 1 : first;
				if (this._bGridLines) {
					first--;
					last++;
				}
				first = Math.Max(first, 0);
				last = Math.Min(last, this._listView.ItemList.Count - 1);

				// Draw items.
				for (int i = first; i <= last; i++) {
					TreeTableViewNode node = this.Item2Node(this._listView.ItemList[i]);
					this.DrawNode(e.Graphics, node, i);
				}

				// Draw grid lines
				bool nodeFound = false;
				for (int i = first; i <= last; i++) {
					TreeTableViewNode node = this.Item2Node(this._listView.ItemList[i]);
					this.DrawNodeGrid(e.Graphics, node, i);
					if (node == this._focusedNode) {
						nodeFound = true;
					}
				}
				// The focus frame is drawn only if the focused node lies within the painted rows.
				if (nodeFound) {
					this.DrawNodeFocus(e.Graphics);
				}

				this.OnPaint(e);
			}

		}

		private void HandleQueryContinueDrag(object sender, QueryContinueDragEventArgs e) {
			OnQueryContinueDrag(e);
			this._listView.Refresh();
		}

		/// <summary>
		/// Handles item selection events on the ListView.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">The event argument</param>
		private void HandleSelectedIndexChanged(object sender, EventArgs e) {

			if (this._listView.EditControl == null) {
				// When no valid node is focused and a row becomes selected, the first selected row
				// becomes focused. The column is set to 0 when none was set, so keyboard
				// navigation has a start.
				if ((this._focusedNode == null || this._focusedNode.Item == null) && this.Columns2.Count > 0 && this._listView.SelectedItemList.Count > 0) {
					this._focusedNode = Item2Node(this._listView.SelectedItemList[0]);
					this._listView.SelectedItemList[0].Focused = true;
					if (this._nFocusedModelColumnIndex < 0) {
						this._nFocusedModelColumnIndex = 0;
					}
				}
				else if (this._focusedNode != null && this._listView.SelectedItemList.Count == 0) {
					this._focusedNode = null;
				}
				this.Repaint();
			}

			this.OnSelectionChanged(e);

		}

		#endregion

		/// <summary>
		/// Retrieves whether the node at the specified index has a level node after it at the given level.
		/// </summary>
		/// <param name="nFlatIndex">The flat index.</param>
		/// <param name="nLevel">The level.</param>
		/// <returns></returns>
		private bool HasLevelAfterNode(int nFlatIndex, int nLevel) {

			bool result;
			Point nodePoint = new Point(nLevel, nFlatIndex);
			if (!this._hasLevelAfterNodeCache.TryGetValue(nodePoint, out result)) {
				result = false;
				// The scan stops at the next row of the same level (true) or a shallower one
				// (false). Every row in between gets the same answer cached.
				int nextLevelNodeIndex = _listView.ItemList.Count - 1;
				for (int i = nFlatIndex + 1; i < this._listView.ItemList.Count; i++) {
					int nItemLevel = this.Item2Node(this._listView.ItemList[i]).Level;
					if (nItemLevel == nLevel) {
						result = true;
						nextLevelNodeIndex = i;
						break;
					}
					if (nItemLevel < nLevel) {
						nextLevelNodeIndex = i;
						break;
					}
				}
				for (int i = nFlatIndex + 1; i < nextLevelNodeIndex; i++) {
					this._hasLevelAfterNodeCache[new Point(nLevel, i)] = result;
				}
			}
			return result;

		}

		/// <summary>
		/// Retrieves whether the node at the specified index has a level node before it at the given level.
		/// </summary>
		/// <param name="nFlatIndex">The flat index.</param>
		/// <param name="nLevel">The level.</param>
		/// <returns></returns>
		private bool HasLevelBeforeNode(int nFlatIndex, int nLevel) {

			bool result;
			Point nodePoint = new Point(nLevel, nFlatIndex);
			if (!this._hasLevelBeforeNodeCache.TryGetValue(nodePoint, out result)) {
				result = false;
				int lastLevelNodeIndex = 0;
				// Any earlier row at this level or shallower counts as "before". Results for the
				// rows in between are cached.
				for (int i = nFlatIndex - 1; i >= 0; i--) {
					if (this.Item2Node(this._listView.ItemList[i]).Level <= nLevel) {
						result = true;
						lastLevelNodeIndex = i;
						break;
					}
				}
				for (int i = nFlatIndex - 1; i > lastLevelNodeIndex; i--) {
					this._hasLevelBeforeNodeCache[new Point(nLevel, i)] = result;
				}
			}
			return result;

		}

		private void InvalidateCachedColumnInfo() {
			for (int i = 0; i < this._columnAttributes.Length; i++) {
				this._columnAttributes[i].CachedX = -1;
				this._columnAttributes[i].CachedWidth = -1;
			}
		}

		/// <summary>
		/// Invokes a listening method for TreeTableView interactions where no return value is allowed.
		/// </summary>
		/// <param name="stListeningMethod">The name of the method to invoke.</param>
		private void InvokeListeningMethod(string stListeningMethod) {
			if (s_treeViewEventListeners != null && !String.IsNullOrEmpty(stListeningMethod)) {
				foreach (object interaction in s_treeViewEventListeners) {
					try {
						// Listeners are called by reflection, so listeners from other assembly
						// copies work without sharing the interface type. Their exceptions are
						// ignored.
						MethodInfo mth = typeof(ITreeTableViewEventListener).GetMethod(stListeningMethod);
						if (mth != null) {
							mth.Invoke(interaction, new object[] { this });
						}
					}
					catch {

						// Ignore errors.
					}
				}
			}
		}

		/// <summary>
		/// Performs an invokation of the given node.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <param name="nModelColumnIndex">The model column index.</param>
		public void InvokeNode(TreeTableViewNode node, int nModelColumnIndex) {
			DeselectAll();
			SetSelected(node, true);
			HandleDoubleClick(null, EventArgs.Empty);
		}

		private bool InvokeShallOpenToolTip() {
			if (s_treeViewEventListeners != null) {
				MethodInfo mth = typeof(ITreeTableViewEventListener).GetMethod("ShallOpenToolTip");
				if (mth != null) {
					foreach (object i in s_treeViewEventListeners) {
						try {
							// Any listener returning false vetoes the tooltip. Listeners that
							// throw are skipped.
							if (!(bool)mth.Invoke(i, new object[] { })) {
								return false;
							}
						}
						catch (Exception) {

							// Ignore errors.
						}
					}
				}
			}
			return true;
		}

		private bool IsCellEditable(TreeTableViewNode node, int nModelColumnIndex) {
			ITreeTableNode modelNode = GetModelNode(node);
			return modelNode == null || modelNode.IsEditable(nModelColumnIndex);
		}

		internal bool IsEditing(TreeTableViewNode node, int nModelColumnIndex) {
			return node == this._focusedNode && nModelColumnIndex == this._nFocusedModelColumnIndex && this._listView.EditControl != null;
		}

		/// <summary>
		/// Returns whether the node is selected.
		/// </summary>
		/// <param name="node">The tree table view node.</param>
		/// <returns></returns>
		internal bool IsSelected(TreeTableViewNode node) {
			ListViewItem item = this.Node2Item(node);
			// The index range check guards against items that were removed or are stale before the
			// selection list is asked.
			return (item != null && item.Index >= 0 && item.Index < this._listView.ItemList.Count && this._listView.SelectedItemList.Contains(item));
		}

		#region Protected methods

		protected override void Dispose(bool disposing) {
			if (disposing) {
				// Nodes are cleared before the node-collection handlers are removed, so the flat
				// list and the mappings are emptied through the normal path.
				this.Nodes.Clear();
				this._nodes.Inserted -= new TreeTableViewNodeCollectionEventHandler(OnNodesInserted);
				this._nodes.Removed -= new TreeTableViewNodeCollectionEventHandler(OnNodesRemoved);
				this._nodes.Replaced -= new TreeTableViewNodeCollectionEventHandler(OnNodesReplaced);
				this._nodes.Cleared -= new TreeTableViewNodeCollectionEventHandler(OnCleared);
				if (this._model != null) {
					this._model.ColumnsChanged -= new EventHandler(OnModelColumnsChanged);
					this._model.Inserted -= new TreeTableModelEventHandler(OnModelInserted);
					this._model.Removed -= new TreeTableModelEventHandler(OnModelRemoved);
					this._model.StructureChanged -= new TreeTableModelEventHandler(OnModelStructureChanged);
					this._model.Changed -= new TreeTableModelEventHandler(OnModelChanged);
				}
				if (this._toolTip != null) {
					this._toolTip.Dispose();
				}
				if (components != null)
					components.Dispose();
				this._listView.Clear();
				this._listView.Dispose();
				this._model = null;
			}
			base.Dispose(disposing);
		}

		#endregion

		#region Public properties

		/// <summary>
		/// Retrieves or specifies whether columns can be reordered via drag and drop.
		/// </summary>
		public bool AllowColumnReorder {
			get {
				return this._listView.AllowColumnReorder;
			}
			set {
				if (value != AllowColumnReorder) {
					this._listView.AllowColumnReorder = value;
					// Toggling reorder rebuilds the columns, so every column returns to its
					// default order.
					this.RebuildFromModel();
				}
			}
		}

		/// <summary>
		/// Retrieves or specifies whether to preserve node selections upon model structure changed event.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public bool AutoRestoreSelection {
			get {
				return this._bAutoRestoreSelection;
			}
			set {
				this._bAutoRestoreSelection = value;
			}
		}

		/// <summary>
		/// Retrieves or specifies the background color.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public override Color BackColor {
			get {
				return base.BackColor;
			}
			set {
				base.BackColor = value;
				this._listView.BackColor = value;
			}
		}

		/// <summary>
		/// Retrieves or specifies the border style.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public BorderStyle BorderStyle {
			get {
				return this._listView.BorderStyle;
			}
			set {
				this._listView.BorderStyle = value;
			}
		}

		/// <summary>
		/// Obsolete, use Columns2 instead.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ListView.ColumnHeaderCollection Columns {
			get {
				if (AllowColumnReorder) {
					throw new InvalidOperationException("If AllowColumnReorder is true, you must use the Columns2 property instead.");
				}
				// Without reordering, physical order equals model order, so the raw header
				// collection is safe to expose.
				return ColumnsSortedByViewIndex;
			}
		}

		/// <summary>
		/// Retrieves the column collection.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ColumnHeaderCollection Columns2 {
			get {
				return new ColumnHeaderCollection(this);
			}
		}

		internal ListView.ColumnHeaderCollection ColumnsSortedByViewIndex {
			get {
				return this._listView.Columns;
			}
		}

		/// <summary>
		/// Retrieves or specifies whether to relax the logic that automatically resizes columns based on contents.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public bool DoNotShrinkColumnsAutomatically {
			get {
				return this._bDoNotShrinkAutomatically;
			}
			set {
				this._bDoNotShrinkAutomatically = value;
			}
		}

		/// <summary>
		/// Returns the currently focused node.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public TreeTableViewNode FocusedNode {
			get {
				return this._focusedNode;
			}
		}

		/// <summary>
		/// Enables/disables the tree table view to self-focus on mouse click.
		/// </summary>
		[Browsable(true)]
		public bool ForceFocusOnClick {
			get {
				return this._bForceFocusOnClick;
			}
			set {
				this._bForceFocusOnClick = value;
			}
		}

		/// <summary>
		/// Retrieves or specifies the foreground color.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public override Color ForeColor {
			get {
				return this._listView.ForeColor;
			}
			set {
				this._listView.ForeColor = value;
			}
		}
		
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public bool GridLines {
			get {
				return this._bGridLines;
			}
			set {
				if (value != this._bGridLines) {
					this._bGridLines = value;
					this.Repaint();
				}
			}
		}
		
		/// <summary>
		/// Retrieves or specifies the header style.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public ColumnHeaderStyle HeaderStyle {
			get {
				return this._listView.HeaderStyle;
			}
			set {
				this._listView.HeaderStyle = value;
			}
		}

		/// <summary>
		/// Retrieves or specifies whether to hide a selected item when it loses focus.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), DefaultValue(true)]
		public bool HideSelection {
			get {
				return this._listView.HideSelection;
			}
			set {
				this._listView.HideSelection = value;
			}
		}

		/// <summary>
		/// Retrieves or specifies an immediate edit strategy when editing gets started.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public bool ImmediateEdit {
			get {
				return this._bImmediateEdit;
			}
			set {
				this._bImmediateEdit = value;
			}
		}

		/// <summary>
		/// Retrieves or specifies the indentation level.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public int Indent {
			get {
				return this._nIndent;
			}
			set {
				if (value != this._nIndent) {
					this._nIndent = value;
					this.Repaint();
				}
			}
		}

		/// <summary>
		/// Retrieves or specifies whether to adjust column widths automatically.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public bool KeepColumnWidthsAdjusted {
			get {
				return this._bKeepColumnWidthsAdjusted;
			}
			set {
				this._bKeepColumnWidthsAdjusted = value;
				if (this._bKeepColumnWidthsAdjusted) {
					this.AdjustColumnWidths();
				}
			}
		}

		/// <summary>
		/// Retrieves or specifies whether the last column can be resized.
		/// </summary>
		[Browsable(false)]
		internal bool LastColumnResizable {
			get {
				return this._lastColumnResizable;
			}
			set {
				this._lastColumnResizable = value;
			}
		}

		/// <summary>
		/// Retrieves or specifies the model.
		/// </summary>
		public ITreeTableModel Model {
			get {
				return _model;
			}
			set {
				if (_model != null) {
					_model.ColumnsChanged -= new EventHandler(OnModelColumnsChanged);
					_model.Inserted -= new TreeTableModelEventHandler(OnModelInserted);
					_model.Removed -= new TreeTableModelEventHandler(OnModelRemoved);
					_model.StructureChanged -= new TreeTableModelEventHandler(OnModelStructureChanged);
					_model.Changed -= new TreeTableModelEventHandler(OnModelChanged);
				}
				_model = value;
				if (_model != null) {
					_model.ColumnsChanged += new EventHandler(OnModelColumnsChanged);
					_model.Inserted += new TreeTableModelEventHandler(OnModelInserted);
					_model.Removed += new TreeTableModelEventHandler(OnModelRemoved);
					_model.StructureChanged += new TreeTableModelEventHandler(OnModelStructureChanged);
					_model.Changed += new TreeTableModelEventHandler(OnModelChanged);
				}
				// A virtual model switches the list into virtual mode before nodes are rebuilt.
				if (_model is VirtualTreeTableModel) {
					_listView.SetVirtualMode(true);
				}
				else {
					_listView.SetVirtualMode(false);
				}
				RebuildFromModel();
			}
		}

		/// <summary>
		/// Retrieves or specifies whether multiple selection is allowed.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public bool MultiSelect {
			get {
				return this._listView.MultiSelect;
			}
			set {
				this._listView.MultiSelect = value;
				// Turning off multi-select clears the selection entirely rather than keeping one
				// row.
				if (!value) {
					this.DeselectAll();
				}
			}
		}

		/// <summary>
		/// Retrieves the node collection.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public TreeTableViewNodeCollection Nodes {
			get {
				return this._nodes;
			}
		}

		/// <summary>
		/// Retrieves or specifies whether incremental search strings should not be maintained.
		/// </summary>
		public bool NoSearchStrings {
			get {
				return this._bNoSearchStrings;
			}
			set {
				this._bNoSearchStrings = value;
			}
		}

		/// <summary>
		/// Retrieves or specifies the OnlyWhenFocused option.
		/// </summary>
		public bool OnlyWhenFocused {
			get {
				return this._bOnlyWhenFocused;
			}
			set {
				this._bOnlyWhenFocused = value;
			}
		}

		/// <summary>
		/// Retrieves or specifies whether edit mode should be enabled upon double click.
		/// </summary>
		public bool OpenEditOnDblClk {
			get {
				return this._bOpenEditOnDblClk;
			}
			set {
				this._bOpenEditOnDblClk = value;
			}
		}

		/// <summary>
		/// Retrieves or specifies whether the view is read only.
		/// </summary>
		public bool ReadOnly {
			get {
				return this._bReadOnly;
			}
			set {
				this._bReadOnly = value;
			}
		}

		/// <summary>
		/// Retrieves or specifies whether the remaining client area of the control can be scrolled.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public bool Scrollable {
			get {
				return this._listView.Scrollable;
			}
			set {
				this._listView.Scrollable = value;
			}
		}

		/// <summary>
		/// Retrieves the collection of selected nodes.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public SelectedTreeTableViewNodeCollection SelectedNodes {
			get {
				// The collection is cached until OnSelectionChanged, NodeRemoved or a clear
				// invalidates it.
				if (this._selNodes == null) {
					this._selNodes = new SelectedTreeTableViewNodeCollection();
					ISelectedListViewItemList l = this._listView.SelectedItemList;
					ListViewItem[] items = new ListViewItem[l.Count];
					l.CopyTo(items, 0);
					foreach (ListViewItem item in items) {
						TreeTableViewNode viewNode = this.Item2Node(item);
						if (viewNode != null) {
							this._selNodes.AddSelection(viewNode);
						}
					}
				}
				return this._selNodes;
			}
		}

		/// <summary>
		/// Retrieves or specifies whether plus/minus lines are to be shown.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public bool ShowLines {
			get {
				return this._bShowLines;
			}
			set {
				if (value != this._bShowLines) {
					this._bShowLines = value;
					this.Repaint();
				}
			}
		}

		/// <summary>
		/// Retrieves or specifies whether expanded/collapsed symbols are to be shown.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public bool ShowPlusMinus {
			get {
				return this._bShowPlusMinus;
			}
			set {
				if (value != this._bShowPlusMinus) {
					this._bShowPlusMinus = value;
					this.Repaint();
				}
			}
		}

		/// <summary>
		/// Retrieves or specifies whether to show root lines.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public bool ShowRootLines {
			get {
				return this._bShowRootLines;
			}
			set {
				if (value != this._bShowRootLines) {
					this._bShowRootLines = value;
					this.Repaint();
				}
			}
		}

		/// <summary>
		/// Retrieves or specifies the small image list.
		/// </summary>
		public ImageList SmallImageList {
			get {
				return this._listView.SmallImageList;
			}
			set {
				this._listView.SmallImageList = value;
			}
		}

		/// <summary>
		/// Retrieves or specifies whether double clicking a node should toggle its expansion status.
		/// </summary>
		public bool ToggleOnDblClk {
			get {
				return this._toggleOnDblClk;
			}
			set {
				this._toggleOnDblClk = value;
			}
		}

		/// <summary>
		/// Retrieves or specifies the top tree table view node.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public TreeTableViewNode TopNode {
			get {
				ListViewItem item = this._listView.TopItem;
				return this.Item2Node(item);
			}
			set {
				ListViewItem item = this.Node2Item(value);
				ListViewItem oldTopItem = this._listView.TopItem;
				if (item != null && item != oldTopItem && this._listView.ItemList.Count > 0) {
					// During an update the list first scrolls to its last row. Setting TopItem
					// then scrolls downwards to the wanted row and places it at the top.
					if (this.InUpdate) {
						this._listView.EnsureVisible(this._listView.ItemList.Count - 1);
					}
					this._listView.TopItem = item;
				}
			}
		}

		/// <summary>
		/// Defines an update handle for a begin update/end update group. 
		/// Its object allows for use in using statements.
		/// </summary>
		public UpdateHandleImpl UpdateHandle {
			get {
				return new UpdateHandleImpl(this);
			}
		}
		
		/// <summary>
		/// Returns the row count of the view.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int VisibleRowCount {
			get {
				return _listView.ItemList.Count;
			}
		}

		#endregion
	}
}
