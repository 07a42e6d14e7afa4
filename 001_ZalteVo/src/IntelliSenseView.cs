/*
 * Shows a borderless popup list of completion items next to a host control, lets the user pick one
 * with the keyboard, mouse or wheel, and reports the pick through the Done event. Initialize
 * copies and sorts the items and wraps them in an IntellisenseItemProvider, which does the
 * filtering, scope switching and index lookup that painting, selection and scrolling all read
 * from. Show sizes and places the window, then installs keyboard and mouse hooks on the current
 * thread, so key presses meant for the host control reach HandleKeyboardMessage first. The
 * selected index, the top row (_nFirstItem) and the tool tip text are kept in step by
 * SetSelection(int, bool). Closing raises Done with the chosen item or null, and destroying the
 * handle removes the hooks.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Drawing;
using _3S.CoDeSys.Utilities;
using _3S.CoDeSys.PInvoke;

namespace ZalteVo
{
	/// <summary>
	/// Summary description for IntelliSenseView.
	/// </summary>
	public class IntelliSenseView : System.Windows.Forms.Form
	{
		/// <summary>
		/// Host control that owns the popup. It is set by Initialize and read through the Control
		/// property, which throws until then.
		/// </summary>
		private Control _control;
		/// <summary>
		/// Sorted private copy of the items passed to Initialize. The prefix search below assumes
		/// the provider's entries are in this sorted order.
		/// </summary>
		private IntelliSenseItem[] _items;
		/// <summary>
		/// Index of the selected entry in the provider's current list. It is -1 before the first
		/// selection and whenever the provider lists no items, because clamping to ItemCount - 1
		/// then yields -1.
		/// </summary>
		private int _nSelectedItem = -1;
		/// <summary>
		/// Index of the entry drawn in the top row; painting and mouse hit testing add the row
		/// offset to it.
		/// </summary>
		private int _nFirstItem;
		/// <summary>
		/// True when the selection was made explicitly rather than as a shorter-prefix fallback.
		/// Only a truly selected entry is filled with the selection brush and can be committed by
		/// Close or a double click.
		/// </summary>
		private bool _bTrulySelected;
		/// <summary>
		/// Point at which the list opens below the text, in host control client coordinates;
		/// SetLocation converts it to screen coordinates.
		/// </summary>
		private Point _primaryLocationDropDown;
		/// <summary>
		/// Optional point above which the list is placed when it does not fit below; Point.Empty
		/// means there is no such point.
		/// </summary>
		private Point _secondaryLocationDropUp;
		/// <summary>
		/// Hook handles from SetWindowsHookEx. IntPtr.Zero means not installed, and
		/// OnHandleDestroyed checks for it before unhooking.
		/// </summary>
		private IntPtr _keyboardHookHandle = IntPtr.Zero;
		private IntPtr _mouseHookHandle = IntPtr.Zero;
		/// <summary>
		/// These GCHandles keep the hook delegates alive while native code holds their function
		/// pointers; they are freed together with the hooks.
		/// </summary>
		private GCHandle _keyboardHookProcHandle;
		private GCHandle _mouseHookProcHandle;
		private IntelliSenseToolTip _toolTip = new IntelliSenseToolTip();
		/// <summary>
		/// Row height in pixels. Initialize replaces it with the measured height of a sample text
		/// in the form font plus 3.
		/// </summary>
		private int ITEM_HEIGHT = 16;
		/// <summary>
		/// At most this many rows are shown; the list scrolls beyond that, and PageUp/PageDown move
		/// by one less than this.
		/// </summary>
		const int MAX_VISIBLE_ITEMS = 10;
		/// <summary>
		/// The drawing resources are static, so every view shares them and the theme set by the
		/// latest Initialize call applies to all views.
		/// </summary>
		static Brush s_selectionBrush;
		static Pen s_selectionPen;
		static Brush s_highlightBrush;
		static Brush s_backgroundBrush;
		static Color s_foreGroundTextColor;
		static Color s_foreGroundTextColorDecoration;
		/// <summary>
		/// Text layout settings fixed in the static constructor: no wrapping, vertical centring and
		/// an ellipsis when text is cut.
		/// </summary>
		static readonly StringFormat s_stringFormat;
		static readonly TextFormatFlags s_textFormatFlags;		
		private IntellisenseItemProvider _itemProvider;
		/// <summary>
		/// True when the provider reports two or more scopes. It shows the filter bar and makes
		/// Left/Right switch scope.
		/// </summary>
		private bool _bEnabledScopeFilter;
		private Label labelFilterText;
		/// <summary>
		/// Zero-based index of the scope chosen with Left/Right, kept between 0 and ScopeCount - 1.
		/// </summary>
		private int _currentScopeSelection;
		private Label labelNaviRight;
		private Label labelNaviLeft;
		private Label labelFilter;
		private FlowLayoutPanel flowLayoutPanelFilter;
		private Panel panelFilter;
		private TableLayoutPanel tableLayoutPanelNavi;
		private VScrollBar _scrollBar;

		/// <summary>
		/// All painting happens in OnPaint with double buffering. Opaque skips background erasing
		/// because OnPaint fills every pixel, and Selectable false keeps the form from taking focus
		/// from the host control.
		/// </summary>
		public IntelliSenseView()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.Opaque, true);
			SetStyle(ControlStyles.Selectable, false);
			SetStyle(ControlStyles.UserPaint, true);
		}

		static IntelliSenseView()
		{
			s_stringFormat = new StringFormat(StringFormat.GenericDefault);
			s_stringFormat.Alignment = StringAlignment.Near;
			s_stringFormat.FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.NoClip;
			s_stringFormat.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.None;
			s_stringFormat.LineAlignment = StringAlignment.Center;
			s_stringFormat.Trimming = StringTrimming.EllipsisCharacter;
			s_textFormatFlags =
			   TextFormatFlags.EndEllipsis
			   | TextFormatFlags.NoClipping
			   | TextFormatFlags.VerticalCenter
			   | TextFormatFlags.NoPadding;
		}


		/// <summary>
		/// Must be called before Show. It binds the view to the host control and the item set, and
		/// throws ArgumentNullException for a null control or a null item array.
		/// </summary>
		public void Initialize(Control control, IntelliSenseItem[] items, ThemeProperties themeProperties = null)
		{
			if (control == null)
			{
				throw new ArgumentNullException("control");
			}
			if (items == null)
			{
				throw new ArgumentNullException("items");
			}

			// Row height comes from the actual font so that rows fit larger fonts; a measured
			// height of 13 gives 16-pixel rows.
			ITEM_HEIGHT = TextRenderer.MeasureText("MeasureMe", this.Font).Height + 3;
			
			// Setting GWL_HWNDPARENT makes the host control's window the owner of this popup
			// window.
			User32.SetWindowLong(Handle, GWL_HWNDPARENT, control.Handle);
			_control = control;
			// Follow the host control so the popup moves with it and the wheel over the host
			// scrolls the list. Both handlers are removed in OnHandleDestroyed.
			_control.Move += new EventHandler(OnControlMove);
			_control.MouseWheel += new MouseEventHandler(OnControlMouseWheel);
			// Copying before sorting leaves the caller's array order untouched.
			_items = new IntelliSenseItem[items.Length];
			Array.Copy(items, _items, _items.Length);
			Array.Sort(_items);
			_toolTip.Owner = this;
			_toolTip.Initialize(control);
			_itemProvider = new IntellisenseItemProvider(_items, true);
			// Placeholder position until RefreshNavigation writes the real one.
			labelFilter.Text =  string.Format("({0}/{1})", 1, 1);			
			// A single scope needs no filter bar.
			if (_itemProvider.ScopeCount < 2)
			{
				_bEnabledScopeFilter = false;
			}
			else
			{
				_bEnabledScopeFilter = true;
			}

			// The theme is applied last; it replaces the shared static brushes and colours.
			InitializeTheme(themeProperties);
		}

		/// <summary>
		/// Without an initialized theme, fixed system-like colours are used; otherwise each brush
		/// and colour comes from the theme.
		/// </summary>
		private void InitializeTheme(ThemeProperties themeProperties)
		{
			s_selectionPen = System.Drawing.SystemPens.Highlight;
			if (themeProperties == null || !themeProperties.IsInitialized())
			{
				s_selectionBrush = new SolidBrush(_3S.CoDeSys.ControlsContrib.Common.ColorHelper.GetVSNetSelectionColor());
				s_foreGroundTextColor = Color.Black;
				s_foreGroundTextColorDecoration = SystemColors.ControlDark;
				s_backgroundBrush = SystemBrushes.Window;
				s_highlightBrush = Brushes.Yellow;
			}
			else
			{
				s_selectionBrush = new SolidBrush(themeProperties.SelectionColor);
				s_foreGroundTextColor = themeProperties.TextForeColor;
				s_foreGroundTextColorDecoration = themeProperties.TextDecorationForeColor;
				s_backgroundBrush = new SolidBrush(themeProperties.TextBackColor);
				s_highlightBrush = new SolidBrush(themeProperties.HighlightColor);
			}
		}

		private Control Control
		{
			get
			{
				if (_control == null)
				{
					throw new InvalidOperationException("This IntelliSense view has not been initialized yet.");
				}
				return _control;
			}
		}

		/// <summary>
		/// Convenience overloads with no width limit (0) and no drop-up point (Point.Empty).
		/// </summary>
		public void Show(Point location)
		{
			Show(location, 0);
		}
		public void Show(Point location, int maxWidth)
		{
			Show(location, Point.Empty, maxWidth);
		}
		/// <summary>
		/// Creates and shows the popup and its tool tip without activating them (SW_SHOWNA), so
		/// keyboard focus stays in the host control. The height fits up to MAX_VISIBLE_ITEMS rows
		/// plus the filter bar. The width fits the widest item and scope name, capped at maxWidth
		/// when that is positive.
		/// </summary>
		public void Show(Point primaryLocationDropDown, Point secondaryLocationDropUp, int maxWidth)
		{
			_primaryLocationDropDown = primaryLocationDropDown;
			_secondaryLocationDropUp = secondaryLocationDropUp;

			// Only the first Show creates the windows; later calls skip creation and go straight
			// to sizing and placing.
			if (!Created)
			{
				CreateControl();
				User32.ShowWindow(Handle, (short)User32.ShowCommand.SW_SHOWNA);
			}
			if (!_toolTip.Created)
			{
				_toolTip.CreateControl();
				User32.ShowWindow(_toolTip.Handle, (short)User32.ShowCommand.SW_SHOWNA);
			}

			int shownItems = Math.Min(_itemProvider.ItemCount, MAX_VISIBLE_ITEMS);
			// Example: 25 items with 16-pixel rows and padding 4 give 10*16+4+4 = 168, plus either
			// 2 or the filter bar's height.
			Height = ITEM_HEIGHT * shownItems + DockPadding.Top + DockPadding.Bottom;
			if (_bEnabledScopeFilter)
			{
				panelFilter.Visible = true;
				Height += panelFilter.Height + panelFilter.Padding.Vertical + 2;
				RefreshNavigation();
			}
			else
			{
				panelFilter.Visible = false;
				Height += 2;
			}
			
			// Width pass: main text is measured in the form font and decoration text in italics,
			// each plus one pixel per character as spacing.
			int nWidth = 0;
			using (Font font = new Font(Font, FontStyle.Italic))
			{
				foreach (IntelliSenseItem item in _itemProvider.GetEnumerable())
				{
					int nItemWidth = 0;
					if (item.MainText != null)
					{
						nItemWidth += TextRenderer.MeasureText(item.MainText, Font).Width;
						nItemWidth += item.MainText.Length;//Little bit space
					}
					if (item.DecorationText != null)
					{
						nItemWidth += TextRenderer.MeasureText(item.DecorationText, font).Width;
						nItemWidth += item.DecorationText.Length;//Little bit space
					}					
					nWidth = Math.Max(nWidth, nItemWidth);
				}
			}

			//Take scope names into account:
			if (_bEnabledScopeFilter)
			{
				int nMaxScopeNameLength = 0;
				int nScopeSize = 0;
				foreach (string scopeName in _itemProvider.RegisteredScopes)
				{
					if (scopeName != null)
					{
						nMaxScopeNameLength = Math.Max(nMaxScopeNameLength, TextRenderer.MeasureText(scopeName, Font).Width);
					}
				}
				// The filter bar needs room for the widest scope name plus both arrow labels and
				// the position label, with their padding.
				nScopeSize = nMaxScopeNameLength + labelNaviLeft.Width + labelNaviLeft.Padding.Horizontal +
					labelFilter.Width + labelFilter.Padding.Horizontal +
					labelNaviRight.Width + labelNaviRight.Padding.Horizontal;

				nWidth = Math.Max(nWidth, nScopeSize);
			}

			// The 16 pixels leave room for the icon column, and the scroll bar width is added even
			// when the bar is hidden. For example, a widest item of 120, a scroll bar of 17 and
			// padding of 4+4 give 120+16+17+8 = 161.
			int nNewWidth = nWidth + 16 + _scrollBar.Width + DockPadding.Left + DockPadding.Right;
			if (maxWidth > 0 && nNewWidth > maxWidth)
			{
				nNewWidth = maxWidth;
			}
			Width = nNewWidth;
			// Placement depends on the final Width and Height, so it comes after sizing.
			SetLocation();
			RefreshScrollBar();
			
			// Hooks are limited to the current thread and get no module handle. The GCHandle keeps
			// each delegate reachable so the garbage collector cannot collect it while Windows may
			// still call it.
			User32.HookProc hookProc = new User32.HookProc(OnKeyboardHook);
			this._keyboardHookProcHandle = GCHandle.Alloc(hookProc);
			this._keyboardHookHandle = User32.SetWindowsHookEx(User32.HookType.WH_KEYBOARD, hookProc, IntPtr.Zero, Kernel32.GetCurrentThreadId());

			User32.HookProc mouseHookProc = new User32.HookProc(OnMouseHook);
			this._mouseHookProcHandle = GCHandle.Alloc(mouseHookProc);
			this._mouseHookHandle = User32.SetWindowsHookEx(User32.HookType.WH_MOUSE, mouseHookProc, IntPtr.Zero, Kernel32.GetCurrentThreadId());
			
			// Start with the first entry truly selected.
			SetSelection(0, true);
		}

		/// <summary>
		/// Entry point for typed text. The provider re-filters for the new text and the current
		/// scope, the scroll range is refreshed if the filtered list changed, and then the first
		/// entry starting with the text is selected. LastSearchText is stored afterwards so that
		/// Backspace and scope changes can reapply it.
		/// </summary>
		public void SetSelection(string stText, bool bCaseSensitive)
		{
			if (stText == null)
			{
				throw new ArgumentNullException("stText");
			}

			bool filterOpChanged;
			_itemProvider.CheckFilter(stText, out filterOpChanged, _itemProvider.ScopeChanged);
			if (filterOpChanged)
			{
				RefreshScrollBar();
			}
			SetSelection(stText, bCaseSensitive, true);
			_itemProvider.LastSearchText = stText;
		}

		/// <summary>
		/// Same as SetSelection, then moves the scroll bar so that the selected entry becomes the
		/// top row when possible.
		/// </summary>
		public void SetAndScrollToSelection(string stText, bool bCaseSensitive)
		{
			SetSelection(stText, bCaseSensitive);
			ScrollToSelection();
		}

		/// <summary>
		/// Selects by prefix without re-filtering the provider or updating LastSearchText.
		/// </summary>
		public void SetPreSelection(string stText, bool bCaseSensitive)
		{
			if(stText == null)
			{
				throw new ArgumentNullException("stText");
			}
			SetSelection(stText, bCaseSensitive, true);
		}

		private void ScrollToSelection()
		{
			// Only in-range indices are applied, because a ScrollBar throws when Value is set
			// above Maximum.
			if ((_nSelectedItem >= 0) && ! (_nSelectedItem > _scrollBar.Maximum))
			{
				_scrollBar.Value = _nSelectedItem;
			}
		}

		/// <summary>
		/// Prefix search over the provider's list, which must be sorted as String.Compare orders it
		/// with the same case setting. When no entry starts with stText, it retries with one
		/// character less and bSelectTruly false, so a partial match gets only a frame. Example:
		/// with items Abs, Add, Sin and the text Adx there is no match, so Ad is tried, the search
		/// lands on Add and selects it as a fallback.
		/// </summary>
		private void SetSelection(string stText, bool bCaseSensitive, bool bSelectTruly)
		{
			Debug.Assert(stText != null);

			// Empty text or an empty list selects the first entry as not truly selected; with no
			// items, the clamp leaves the index at -1.
			if ((stText.Length == 0) || (_items == null) || (_items.Length == 0) || (_itemProvider.ItemCount == 0))
			{
				SetSelection(0, false);
				RefreshScrollBar();
			}
			else
			{
				// binary search			
				int nMin = 0;
				int nMax = _itemProvider.ItemCount - 1;
				// Start in the middle; >> 1 halves the non-negative index.
				int nMiddle = nMax >> 1;

				while (true)
				{
					string text = _itemProvider.GetItemAtIndex(nMiddle).MainText ?? string.Empty;
					
					// A hit means the entry begins with stText; entries shorter than the prefix
					// cannot match.
					if ((text.Length >= stText.Length) && (String.Compare(text, 0, stText, 0, stText.Length, !bCaseSensitive) == 0))
					{
						// we want the first one found (but others may be found to the left!)
						int i = nMiddle - 1;
						// Walk left while entries still share the prefix, so the lowest matching
						// index is chosen. If every entry down to 0 matches, i ends at -1 and the
						// clamp in SetSelection(int, bool) turns it into 0.
						for (; i >= 0; i--)
						{
							text = _itemProvider.GetItemAtIndex(i).MainText ?? string.Empty;						

							if ((text.Length < stText.Length) || String.Compare(text, 0, stText, 0, stText.Length, !bCaseSensitive) != 0)
							{
								// we found left the first one...
								i++;
								break;
							}
						}
						SetSelection(i, bSelectTruly);
						return;
					}
					else
					{
						// If the middle entry sorts after stText, a match can only lie to its
						// left; otherwise it can only lie to its right.
						if (String.Compare(text, stText, !bCaseSensitive) > 0)
						{
							nMax = nMiddle - 1;
						}
						else
						{
							nMin = nMiddle + 1;
						}
						if (nMax < nMin)
						{
							// nothing found, try the string without the last character
							break;
						}
						nMiddle = (nMin + nMax) >> 1;
					}
				}
				// nothing found, try the string without the last character
				if (stText.Length > 0)
				{
					SetSelection(stText.Substring(0, stText.Length - 1), bCaseSensitive, false);
				}
			}
		}

		/// <summary>
		/// Moves the scope index one step, clamped to 0..ScopeCount - 1, then re-filters, updates
		/// the filter bar and reruns the last search text case-insensitively. Example: with 3
		/// scopes at index 2, a step right stays at 2.
		/// </summary>
		public void ChangeScopeSelection(bool bToRight)
		{
			if (_itemProvider != null)
			{				
				if (bToRight)
				{
					_currentScopeSelection = Math.Min(_itemProvider.ScopeCount - 1, _currentScopeSelection + 1);
				}
				else
				{
					_currentScopeSelection = Math.Max(0, _currentScopeSelection - 1);
				}
				_itemProvider.UpdateScopeFilter(_currentScopeSelection);
				RefreshNavigation();
				SetSelection(_itemProvider.LastSearchText, false);
			}
		}

		/// <summary>
		/// Shows the current scope name and position. An arrow that cannot be used gets a text
		/// colour equal to a background colour, so it does not show.
		/// </summary>
		private void RefreshNavigation()
		{
			if (_bEnabledScopeFilter)
			{
				labelFilterText.Text = _itemProvider.CurrentScopeName();
	
				bool bNaviLeft;
				bool bNaviRight;
				int nOperatorSelection;
				_itemProvider.DetermineNavigation(out bNaviLeft, out bNaviRight, out nOperatorSelection);
				if (bNaviLeft)
				{
					labelNaviLeft.ForeColor = SystemColors.ControlText;
				}
				else
				{
					labelNaviLeft.ForeColor = labelNaviRight.BackColor;
				}
				if (bNaviRight)
				{
					labelNaviRight.ForeColor = SystemColors.ControlText;
				}
				else
				{
					labelNaviRight.ForeColor = labelNaviRight.BackColor;
				}
				labelFilter.Text = string.Format("({0}/{1})", nOperatorSelection, _itemProvider.ScopeCount);
			}
		}

		/// <summary>
		/// A left click selects the row under the pointer: row = _nFirstItem + offset /
		/// ITEM_HEIGHT. For example, y 40 with a rectangle top of 4 and 16-pixel rows gives the
		/// second row below the top item. A double click on a valid, truly selected entry closes
		/// the popup and reports that entry. Focus is always handed back to the host control.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown (e);
			if (e.Button == System.Windows.Forms.MouseButtons.Left)
			{
				Rectangle itemRect = new Rectangle(DockPadding.Left, DockPadding.Right, Width - DockPadding.Right - DockPadding.Left, Height - DockPadding.Bottom - DockPadding.Top);
				if (itemRect.Contains(e.X, e.Y))
				{
					int nIndex = _nFirstItem + (e.Y - itemRect.Top) / ITEM_HEIGHT;
					SetSelection(nIndex, true);
					if ((e.Clicks == 2) && (_nSelectedItem >= 0) && (_nSelectedItem < _itemProvider.ItemCount) && (_bTrulySelected))
					{
						base.Close();
						OnDone(new IntelliSenseEventArgs(_itemProvider.GetItemAtIndex(_nSelectedItem)));
					}
				}
			}
			Control.Focus();
		}

		/// <summary>
		/// Draws a raised 3D frame and fills the inner area with the theme background. It then
		/// draws up to MAX_VISIBLE_ITEMS rows from _nFirstItem: the selection, the icon in a
		/// 16-pixel column, the main text with the search match highlighted, and the italic
		/// decoration text after it.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			e.Graphics.FillRectangle(SystemBrushes.Control, 0, 0, Width, Height);
			ControlPaint.DrawBorder3D(e.Graphics, 0, 0, Width, Height, Border3DStyle.Raised);
			e.Graphics.FillRectangle(
				s_backgroundBrush, 
				DockPadding.Left,
				DockPadding.Top,
				Width - DockPadding.Left - DockPadding.Right,
				Height - DockPadding.Top - DockPadding.Bottom);
		
			int nItems = Math.Min(_itemProvider.ItemCount, MAX_VISIBLE_ITEMS);
			int nItemWidth = Width - _scrollBar.Width - DockPadding.Left - DockPadding.Right;
			for (int i = _nFirstItem; (i < _nFirstItem + nItems) && (i < _itemProvider.ItemCount); i++)
			{
				Rectangle mainTextRect = new Rectangle(DockPadding.Left + 16 + 4, ((i - _nFirstItem) * ITEM_HEIGHT) + DockPadding.Top, nItemWidth - 17, ITEM_HEIGHT);
				Rectangle iconRect = new Rectangle(DockPadding.Left, ((i - _nFirstItem) * ITEM_HEIGHT) + DockPadding.Top, 16, ITEM_HEIGHT);
				Rectangle selectionTextRect = new Rectangle(mainTextRect.X - 2, mainTextRect.Y, mainTextRect.Width + 2, ITEM_HEIGHT);
				if (i == _nSelectedItem)
				{
					// A fallback selection gets only the outline; a true selection is also filled.
					if (_bTrulySelected)
					{
						e.Graphics.FillRectangle(s_selectionBrush, selectionTextRect);
					}
					e.Graphics.DrawRectangle(s_selectionPen, selectionTextRect);
				}

				if (_itemProvider.GetItemAtIndex(i).Icon != null)
				{
					e.Graphics.DrawIcon(_itemProvider.GetItemAtIndex(i).Icon, iconRect);
				}

				if (_itemProvider.GetItemAtIndex(i).MainText != null)
				{
					// The highlight is drawn before the text so the text lands on top of it.
					_itemProvider.HighlightSearchString(i, Font, mainTextRect, s_textFormatFlags, e.Graphics, s_highlightBrush);

					string mainText = _itemProvider.GetItemAtIndex(i).MainText;
					TextRenderer.DrawText(e.Graphics, mainText, Font, mainTextRect, s_foreGroundTextColor, s_textFormatFlags);
					// Decoration text starts after the measured main text plus one pixel per
					// character, the same spacing that Show uses for the width.
					int usedWidth = TextRenderer.MeasureText(e.Graphics, mainText, Font, mainTextRect.Size, s_textFormatFlags).Width;
					usedWidth += _itemProvider.GetItemAtIndex(i).MainText.Length; //add a little bit space
					mainTextRect.X += usedWidth;
					mainTextRect.Width -= usedWidth;
				}
				if (_itemProvider.GetItemAtIndex(i).DecorationText != null)
				{					
					using (Font font = new Font(Font, FontStyle.Italic))
					{
						TextRenderer.DrawText(e.Graphics, _itemProvider.GetItemAtIndex(i).DecorationText, font, mainTextRect, s_foreGroundTextColorDecoration, s_textFormatFlags);
					}
				}
			}
		}

		/// <summary>
		/// Undoes what Initialize and Show set up: the host event handlers, then each installed
		/// hook and its GCHandle. Each hook handle is reset to Zero, so a second call does not
		/// unhook or free again.
		/// </summary>
		protected override void OnHandleDestroyed(EventArgs e)
		{
			_control.Move -= new EventHandler(OnControlMove);
			_control.MouseWheel -= new MouseEventHandler(OnControlMouseWheel);
			if (_keyboardHookHandle != IntPtr.Zero)
			{
				User32.UnhookWindowsHookEx(_keyboardHookHandle);
				_keyboardHookProcHandle.Free();
				_keyboardHookHandle = IntPtr.Zero;
			}
			if (_mouseHookHandle != IntPtr.Zero)
			{
				User32.UnhookWindowsHookEx(_mouseHookHandle);
				_mouseHookProcHandle.Free();
				_mouseHookHandle = IntPtr.Zero;
			}
			base.OnHandleDestroyed (e);
		}


		/// <summary>
		/// Converts the drop-down point to screen coordinates. It shifts the popup left by its
		/// width if it would pass the right edge of the primary screen's working area. If it would
		/// pass the bottom, it moves up by Height + 50 when there is no drop-up point; otherwise it
		/// is placed so its bottom edge meets the drop-up point.
		/// </summary>
		private void SetLocation()
		{
			Point screenLocation = _control.PointToScreen(_primaryLocationDropDown);
			if (screenLocation.X + Width > Screen.PrimaryScreen.WorkingArea.Width)
			{
				screenLocation.X -= Width;
			}
			if (screenLocation.Y + Height > Screen.PrimaryScreen.WorkingArea.Height)
			{
				// no more space bellow the current position
				if (_secondaryLocationDropUp == Point.Empty)
				{
					// don't care where the list goes to
					screenLocation.Y -= Height + 50;
				}
				else
				{
					// the list must fit above the text
					screenLocation.Y = _control.PointToScreen(_secondaryLocationDropUp).Y - Height;
				}
			}
			Location = screenLocation;
		}

		/// <summary>
		/// Central selection update. It clamps the index to 0..ItemCount - 1 and changes state only
		/// when the index or the true/fallback flag changes. It then scrolls just enough to keep
		/// the entry visible and updates the tool tip. Example: selecting 14 with _nFirstItem at 0
		/// sets the scroll value to 14 - 10 + 1 = 5, making 14 the bottom row.
		/// </summary>
		private void SetSelection(int nSelectedItem, bool bTrulySelected)
		{
			if (nSelectedItem < 0)
			{
				nSelectedItem = 0;
			}
			if (nSelectedItem >= _itemProvider.ItemCount)
			{
				nSelectedItem = _itemProvider.ItemCount - 1;
			}			
			// An unchanged index still repaints while a filter is active, since the highlighted
			// search text may have changed.
			if (nSelectedItem == _nSelectedItem)
			{				
				if (_itemProvider.IsFilterActive)
				{
					Invalidate();
				}									
			}
			if ((nSelectedItem != _nSelectedItem) || (bTrulySelected != _bTrulySelected))
			{
				_nSelectedItem = nSelectedItem;
				_bTrulySelected = bTrulySelected;


				if (_nSelectedItem >= _nFirstItem + MAX_VISIBLE_ITEMS)
				{
					int nValue = _nSelectedItem - MAX_VISIBLE_ITEMS + 1;
					if (nValue > _scrollBar.Maximum)
					{
						_scrollBar.Value = _scrollBar.Maximum;
					}
					else
					{
						_scrollBar.Value = nValue;
					}
				}
				else if (_nSelectedItem < _nFirstItem)
				{
					_scrollBar.Value = Math.Max(0, _nSelectedItem);
				}
				Invalidate();
				
				// The tool tip shows the selected entry's description as plain text, or is cleared
				// when no entry is selected.
				if ((_nSelectedItem >= 0) && (_nSelectedItem < _itemProvider.ItemCount))
				{
					string description = GetPlainText(_itemProvider.GetItemAtIndex(_nSelectedItem).Description);
					_toolTip.SetToolTip(description);
				}
				else
				{
					_toolTip.SetToolTip(string.Empty);
				}
			}
		}

		/// <summary>
		/// Returns pain text in the form of one line only -> convert manually.
		/// </summary>
		/// <param name="comment"></param>
		/// <returns></returns>
		string GetPlainText(string comment)
		{
			// Strips anything shaped like a tag. If any were removed, each line is trimmed, runs
			// of spaces are collapsed and blank lines are dropped.
			string plainText = System.Text.RegularExpressions.Regex.Replace(comment ?? "", @"<.*?>", "");
			bool bHadTags = comment != plainText;
			comment = plainText;

			if (bHadTags)
			{
				var sb = new System.Text.StringBuilder();

				using (var sr = new System.IO.StringReader(comment))
				{
					string line;
					while ((line = sr.ReadLine()) != null)
					{
						line = line.Trim();
						while (line.Contains("  "))
						{
							line = line.Replace("  ", " ");
						}

						if (line.Length > 0)
						{
							sb.AppendLine(line);
						}
					}
				}

				comment = sb.ToString();
			}

			// Splits on any line ending, trims each line and expands tabs to four spaces.
			var comments = System.Text.RegularExpressions.Regex.Split(comment, "\r\n|\r|\n").Select(line => line.Trim().Replace("\t", "    ")).ToList();

			// Wrapping: a line longer than the tool tip's CharsPerLine is cut after the last space
			// within that width, or at exactly that width when there is no space, and the rest is
			// inserted as the next line to be wrapped in turn. Leading empty lines are removed.
			// Example: width 10 and "alpha beta gamma" give "alpha " and "beta gamma", which fits.
			int maxWidth = _toolTip.CharsPerLine;
			int n = 0;

			bool firstNonEmpty = false;
			bool cutOff = false;
			const int LINE_LIMIT = 20;
			while (n < comments.Count)
			{
				if (n > LINE_LIMIT)
				{
					//cut off IntelliSense box at 20 lines:
					cutOff = true;
					break;
				}

				string line = comments[n];

				if (!firstNonEmpty && string.IsNullOrEmpty(line))
				{
					comments.RemoveAt(n);
				}
				else
				{
					firstNonEmpty = true;
					if (line.Length > maxWidth)
					{
						int maxLength = line.Substring(0, maxWidth).LastIndexOf(' ');
						if (maxLength++ < 0)
						{
							//no space found -> cut off
							maxLength = maxWidth;
						}

						comments[n] = line.Substring(0, maxLength);

						if (n > comments.Count)
						{
							comments.Add(line.Substring(maxLength));
						}
						else
						{
							comments.Insert(n + 1, line.Substring(maxLength));
						}
					}
					n++;
				}
			}

			// Only the first n lines were processed, so only they are joined.
			comment = string.Join("\n", comments.ToArray(), 0, n);
			if (cutOff)
			{
				//cut off IntelliSense box at 20 lines:
				comment = comment.Substring(0, comment.Length - 6) + " [...]";
			}
			return comment;
		}

		/// <summary>
		/// Keyboard hook. nCode 0 means the message can be processed, and wParam is the virtual
		/// key, combined with the current modifier keys, so a key held with Shift or Ctrl does not
		/// match the plain cases below. A handled key returns 1 so the host control does not get
		/// it; any other key continues along the hook chain.
		/// </summary>
		private IntPtr OnKeyboardHook(int nCode, IntPtr wParam, IntPtr lParam)
		{
			if (nCode == 0)
			{
				Keys keyData = (Keys)wParam.ToInt64() | Control.ModifierKeys;
				if (HandleKeyboardMessage(keyData, lParam.ToInt64()))
				{
					return (IntPtr)1;
				}
			}
			return User32.CallNextHookEx(_keyboardHookHandle, nCode, wParam, lParam);
		}

		/// <summary>
		/// Mouse hook. It reads MOUSEHOOKSTRUCT from lParam to get the target window;
		/// HandleMouseMessage returns false in every case, so mouse messages are always passed on.
		/// </summary>
		private IntPtr OnMouseHook(int nCode, IntPtr wParam, IntPtr lParam)
		{

			if (nCode == 0)
			{
				MOUSEHOOKSTRUCT mouseData = (MOUSEHOOKSTRUCT)Marshal.PtrToStructure(lParam, typeof(MOUSEHOOKSTRUCT));
				if (HandleMouseMessage(mouseData.hwnd))
				{
					return (IntPtr)1;
				}
			}
			return User32.CallNextHookEx(_mouseHookHandle, nCode, wParam, lParam);
		}

		/// <summary>
		/// Bit 31 of the key flags is the transition state: 0 means the key is going down, so
		/// auto-repeats count and releases are ignored. The first Up or Down after a fallback
		/// selection only turns it into a true selection; later presses move it.
		/// </summary>
		private bool HandleKeyboardMessage(Keys keyData, long nFlags)
		{			
			if((nFlags & 0x80000000) == 0)// pressed?
			{
				switch (keyData)
				{
					case Keys.Up:
						if (!_bTrulySelected)
						{
							SetSelection(_nSelectedItem, true);
						}
						else
						{
							SetSelection(_nSelectedItem - 1, true);
						}
						return true;
					case Keys.Down:
						if (!_bTrulySelected)
						{
							SetSelection(_nSelectedItem, true);
						}
						else
						{
							SetSelection(_nSelectedItem + 1, true);
						}
						return true;
					case Keys.PageUp:
						SetSelection(_nSelectedItem - MAX_VISIBLE_ITEMS + 1, true);
						return true;
					case Keys.PageDown:
						SetSelection(_nSelectedItem + MAX_VISIBLE_ITEMS - 1, true);
						return true;
					case Keys.Home:
						SetSelection(0, true);
						return true;
					case Keys.End:
						SetSelection(_itemProvider.ItemCount - 1, true);
						return true;
					// Backspace shortens the search by one character but returns false, so the
					// host control still receives the key and deletes the character.
					case Keys.Back:
						if (_itemProvider.LastSearchText.Length > 1)
						{
							SetSelection(_itemProvider.LastSearchText.Substring(0, _itemProvider.LastSearchText.Length - 1), false);
						}
						return false;
					case Keys.Left:
						if (_bEnabledScopeFilter)
						{
							ChangeScopeSelection(false);
							return true;
						}
						return false;
					case Keys.Right:
						if (_bEnabledScopeFilter)
						{
							ChangeScopeSelection(true);
							return true;
						}
						return false;
					// Escape closes without a result. Tab and Return close with the truly selected
					// item and are swallowed only when there was one.
					case Keys.Escape:
						Close(true);
						return true;
					case Keys.Tab:
					case Keys.Return:
						return Close(false);
				}
			}
			return false;
		}

		/// <summary>
		/// Closes the form and raises Done with the truly selected item, or with null on escape or
		/// when nothing was truly selected. It returns whether an item was reported.
		/// </summary>
		public bool Close(bool bEscape)
		{
			base.Close();
			IntelliSenseItem item = null;
			if (!bEscape)
			{
				if ((_nSelectedItem >= 0) && (_nSelectedItem < _itemProvider.ItemCount) && (_bTrulySelected))
				{
					item = _itemProvider.GetItemAtIndex(_nSelectedItem);
				}
			}
			OnDone(new IntelliSenseEventArgs(item));
			return item != null;
		}

		/// <summary>
		/// Closes with a null result when the left or right button is down and the hooked message
		/// targets a window other than the popup, its scroll bar or its tool tip.
		/// </summary>
		private bool HandleMouseMessage(IntPtr hWnd)
		{
			// any mouse click or any mouse click outside the popup closes it
			if (
				((Control.MouseButtons == MouseButtons.Left) || (Control.MouseButtons == MouseButtons.Right))
				&&
				((hWnd != Handle) && (hWnd != _scrollBar.Handle))
				&&
				(hWnd != _toolTip.Handle))
			{
				base.Close();
				OnDone(new IntelliSenseEventArgs(null));
			}
			return false;
		}
	
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		static extern IntPtr SetWindowLong(IntPtr hWnd, int nIndex, IntPtr pValue);
		const int GWL_HWNDPARENT = -8;

		/// <summary>
		/// Done subscribers, stored through WeakMulticastDelegate and invoked with the sender and
		/// the arguments passed as an object array.
		/// </summary>
		WeakMulticastDelegate _ehDone;
		
		public event IntelliSenseEventHandler Done
		{
			add{_ehDone = WeakMulticastDelegate.CombineUnique(_ehDone, value);}
			remove{_ehDone = WeakMulticastDelegate.Remove(_ehDone, value);}
		}

		/// <summary>
		/// Raises the "Done" event
		/// </summary>
		/// <param name="e">any <see cref="System.EventArgs"/> you would like to pass to the eventhandler methods</param>
		protected virtual void OnDone(IntelliSenseEventArgs e)
		{
			if (_ehDone != null)
			{
				_ehDone.Invoke(new object[] { this, e });
			}
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this._scrollBar = new System.Windows.Forms.VScrollBar();
			labelFilterText = new Label();
			labelFilter = new Label();
			labelNaviRight = new Label();
			labelNaviLeft = new Label();
			flowLayoutPanelFilter = new FlowLayoutPanel();
			panelFilter = new Panel();
			tableLayoutPanelNavi = new TableLayoutPanel();
			flowLayoutPanelFilter.SuspendLayout();
			panelFilter.SuspendLayout();
			tableLayoutPanelNavi.SuspendLayout();
			SuspendLayout();
			// 
			// scrollBar
			// 
			this._scrollBar.Dock = System.Windows.Forms.DockStyle.Right;
			this._scrollBar.Location = new System.Drawing.Point(179, 4);
			this._scrollBar.Name = "_scrollBar";
			this._scrollBar.Size = new System.Drawing.Size(17, 142);
			this._scrollBar.TabIndex = 0;
			this._scrollBar.Scroll += new System.Windows.Forms.ScrollEventHandler(this.OnScrollBarScroll);
			this._scrollBar.ValueChanged += new System.EventHandler(this.OnScrollBarValueChanged);
			// 
			// labelFilterText
			// 
			labelFilterText.AutoSize = true;
			labelFilterText.Dock = DockStyle.Fill;
			labelFilterText.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			labelFilterText.Location = new System.Drawing.Point(9, 0);
			labelFilterText.Name = "labelFilterText";
			labelFilterText.Padding = new System.Windows.Forms.Padding(3, 0, 0, 0);
			labelFilterText.Size = new System.Drawing.Size(3, 13);
			labelFilterText.TabIndex = 1;
			labelFilterText.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// labelFilter
			// 
			labelFilter.AutoSize = true;
			labelFilter.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			labelFilter.Location = new System.Drawing.Point(3, 0);
			labelFilter.Name = "labelFilter";
			labelFilter.Size = new System.Drawing.Size(0, 13);
			labelFilter.TabIndex = 6;
			labelFilter.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// labelNaviRight
			// 
			labelNaviRight.AutoSize = true;
			labelNaviRight.Dock = DockStyle.Right;
			labelNaviRight.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			labelNaviRight.Location = new System.Drawing.Point(138, 0);
			labelNaviRight.Name = "labelNaviRight";
			labelNaviRight.Size = new System.Drawing.Size(34, 13);
			labelNaviRight.TabIndex = 4;
			labelNaviRight.Text = "==>";
			labelNaviRight.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// labelNaviLeft
			// 
			labelNaviLeft.AutoSize = true;
			labelNaviLeft.Dock = DockStyle.Left;
			labelNaviLeft.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			labelNaviLeft.Location = new System.Drawing.Point(3, 0);
			labelNaviLeft.Name = "labelNaviLeft";
			labelNaviLeft.Size = new System.Drawing.Size(34, 13);
			labelNaviLeft.TabIndex = 5;
			labelNaviLeft.Text = "<==";
			labelNaviLeft.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// flowLayoutPanelFilter
			// 
			flowLayoutPanelFilter.AutoSize = true;
			flowLayoutPanelFilter.Controls.Add(labelFilter);
			flowLayoutPanelFilter.Controls.Add(labelFilterText);
			flowLayoutPanelFilter.Dock = DockStyle.Fill;
			flowLayoutPanelFilter.Location = new Point(43, 0);
			flowLayoutPanelFilter.Margin = new Padding(3, 0, 3, 0);
			flowLayoutPanelFilter.Name = "flowLayoutPanelFilter";
			flowLayoutPanelFilter.Size = new Size(15, 13);
			flowLayoutPanelFilter.TabIndex = 3;
			// 
			// panelFilter
			// 
			panelFilter.AutoSize = true;
			panelFilter.Controls.Add(tableLayoutPanelNavi);
			panelFilter.Dock = DockStyle.Bottom;
			panelFilter.Location = new Point(4, 133);
			panelFilter.Name = "panelFilter";
			panelFilter.Size = new Size(175, 13);
			panelFilter.TabIndex = 4;
			// 
			// tableLayoutPanelNavi
			// 
			tableLayoutPanelNavi.AutoSize = true;
			tableLayoutPanelNavi.ColumnCount = 3;
			tableLayoutPanelNavi.ColumnStyles.Add(new ColumnStyle());
			tableLayoutPanelNavi.ColumnStyles.Add(new ColumnStyle());
			tableLayoutPanelNavi.ColumnStyles.Add(new ColumnStyle());
			tableLayoutPanelNavi.Controls.Add(flowLayoutPanelFilter, 1, 0);			
			tableLayoutPanelNavi.Controls.Add(labelNaviLeft, 0, 0);
			tableLayoutPanelNavi.Controls.Add(labelNaviRight, 2, 0);
			tableLayoutPanelNavi.Dock = DockStyle.Fill;
			tableLayoutPanelNavi.GrowStyle = TableLayoutPanelGrowStyle.FixedSize;
			tableLayoutPanelNavi.Location = new Point(0, 0);
			tableLayoutPanelNavi.Margin = new Padding(0);
			tableLayoutPanelNavi.Name = "tableLayoutPanelNavi";
			tableLayoutPanelNavi.RowCount = 1;
			tableLayoutPanelNavi.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
			tableLayoutPanelNavi.Size = new Size(175, 13);
			tableLayoutPanelNavi.TabIndex = 5;
			// 
			// IntelliSenseView
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(200, 150);
			this.Controls.Add(panelFilter);
			this.Controls.Add(this._scrollBar);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "IntelliSenseView";
			this.Padding = new System.Windows.Forms.Padding(4);
			this.ShowInTaskbar = false;
			this.Text = "IntelliSenseView";
			flowLayoutPanelFilter.ResumeLayout(false);
			flowLayoutPanelFilter.PerformLayout();
			panelFilter.ResumeLayout(false);
			panelFilter.PerformLayout();
			tableLayoutPanelNavi.ResumeLayout(false);
			tableLayoutPanelNavi.PerformLayout();
			ResumeLayout(false);
			PerformLayout();

		}
		#endregion

		/// <summary>
		/// User scrolling sets the top row directly from the scroll value and returns focus to the
		/// host control.
		/// </summary>
		private void OnScrollBarScroll(object sender, System.Windows.Forms.ScrollEventArgs e)
		{
			Control.Focus();
			_nFirstItem = _scrollBar.Value;
			Invalidate();
		}

		private void OnControlMove(object sender, EventArgs e)
		{
			SetLocation();
		}

		/// <summary>
		/// Math.Sign yields -1, 0 or 1, so each wheel event moves the list by at most one row: down
		/// for a negative delta and up for a positive one, stopping at the ends of the range.
		/// Marking the event handled keeps the host control from scrolling too; any exception is
		/// swallowed.
		/// </summary>
		private void OnControlMouseWheel(object sender, MouseEventArgs e)
		{
			try
			{
				int sign = Math.Sign(e.Delta);
				if (sign < 0)
				{
					for (int i = 0; i < -sign; i++)
					{
						if (_scrollBar.Value >= _scrollBar.Maximum)
							break;

						_scrollBar.Value += 1;
					}
				}
				else
				{
					for (int i = 0; i < sign; i++)
					{
						if (_scrollBar.Value <= 0)
							break;

						_scrollBar.Value -= 1;
					}
				}

				if (e is HandledMouseEventArgs)
				{
					((HandledMouseEventArgs)e).Handled = true;
				}
			}
			catch
			{
			}
		}
		/// <summary>
		/// Same step as the Down key: a fallback selection first becomes true, and each later call
		/// moves one entry down.
		/// </summary>
		private void ScrollDownLine()
		{
			if (!_bTrulySelected)
			{
				SetSelection(_nSelectedItem, true);
			}
			else
			{
				SetSelection(_nSelectedItem + 1, true);
			}
		}
		
		/// <summary>
		/// Same as ScrollDownLine, but moving up one entry.
		/// </summary>
		private void ScrollUpLine()
		{
			if (!_bTrulySelected)
			{
				SetSelection(_nSelectedItem, true);
			}
			else
			{
				SetSelection(_nSelectedItem - 1, true);
			}	
		}

		/// <summary>
		/// Keeps the top row so that the last page stays full. With 25 items (Maximum 24) and Value
		/// 20, the top row becomes 24 + 1 - 10 = 15. With 10 or fewer items, the top row stays at
		/// Minimum.
		/// </summary>
		private void OnScrollBarValueChanged(object sender, EventArgs e)
		{
			Control.Focus();

			if (_itemProvider.ItemCount <= MAX_VISIBLE_ITEMS)
			{
				_nFirstItem = _scrollBar.Minimum;
			}
			else if (_scrollBar.Value + MAX_VISIBLE_ITEMS > _scrollBar.Maximum)
			{
				_nFirstItem = _scrollBar.Maximum + 1 - MAX_VISIBLE_ITEMS;
			}
			else
			{
				_nFirstItem = _scrollBar.Value;
			}

			Invalidate();
		}

		/// <summary>
		/// Shows the scroll bar, with the range 0..ItemCount - 1, only when there are more items
		/// than visible rows; otherwise it hides the bar.
		/// </summary>
		private void RefreshScrollBar()
		{
			if (_itemProvider.ItemCount > MAX_VISIBLE_ITEMS)
			{
				if (_scrollBar.Visible == false)
				{
					_scrollBar.Show();
				}
				_scrollBar.Minimum = 0;
				_scrollBar.Maximum = _itemProvider.ItemCount - 1;				
			}
			else
			{
				_scrollBar.Hide();
			}
			Invalidate();
		}
	}
}
