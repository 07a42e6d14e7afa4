/*
 * Combo box whose owner-drawn drop-down rows show a remove icon on the highlighted row and raise
 * ComboBoxImageClick with the row index when that icon is clicked. After the handle is created it
 * looks up the native list window, and on the first drop-down it subclasses that window with
 * DropDownWindow to receive left-button releases. OnDrawItem records where each row's icon sits,
 * and comboListMouseUp hit-tests the release point against those rectangles. Removing the item is
 * left to the event handler.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Drawing2D;

using _3S.CoDeSys.UtilitiesContrib;

namespace ZalteVo
{
	public class RemoveableComboxBox : ComboBox
	{
		#region #Embedded Classes

		/// <summary>
		/// Subclassed native drop-down list window that forwards each left-button release, after
		/// default processing, as a MouseUp event in list-window coordinates.
		/// </summary>
		public class DropDownWindow : NativeWindow
		{

			private const int WM_LBUTTONUP = 0x0202;
			private const int WM_KEYUP = 0x0101;

			public event MouseEventHandler MouseUp;

			protected override void WndProc(ref Message m) {
				base.WndProc(ref m);
				if (m.Msg == WM_LBUTTONUP) {
					// The low 16 bits of lParam hold x and the higher bits y, e.g. 0x00230010
					// gives x 16 and y 35.
					int x = (m.LParam.ToInt32() & 0xFFFF);
					int y = (m.LParam.ToInt32() >> 16);
					
					if (this.MouseUp != null)
						this.MouseUp(null, new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
				}
			}
		}

		public class ComboBoxImageClickArgs : EventArgs
		{
			public ComboBoxImageClickArgs(int nClickItemIndex)
			{
				ClickItemIndex = nClickItemIndex;
			} 
			
			public int ClickItemIndex { get; private set; }

		}

		#endregion

		#region #Startup override
		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			COMBOBOXINFO combInfo = new COMBOBOXINFO();
			combInfo.cbSize = Marshal.SizeOf(combInfo);
			// cbSize must hold the struct size before the call; hwndList receives the handle of
			// the drop-down list window.
			GetComboBoxInfo(this.Handle, out combInfo);

			_dropDownHwnd = combInfo.hwndList;
			this.DrawMode = DrawMode.OwnerDrawFixed;
			this.DrawItem += new DrawItemEventHandler(OnDrawItem);

			// Cleared so the next drop-down hooks the list window belonging to this newly created
			// handle.
			_bInit = false;
		}

		protected override void OnHandleDestroyed(EventArgs e)
		{
			this.DrawItem -= OnDrawItem;
			this._customizedDropDownWnd.MouseUp -= comboListMouseUp;
			base.OnHandleDestroyed (e);
		}

		[DllImport("user32")]
		private static extern int GetComboBoxInfo(IntPtr hwnd, out COMBOBOXINFO comboInfo);

		protected override void OnDropDown(System.EventArgs e)
		{
			base.OnDropDown(e);
			// Hooks the list window once per handle; until the first drop-down, clicks on the list
			// are not seen.
			if (!_bInit)
			{
				_customizedDropDownWnd.MouseUp += new MouseEventHandler(comboListMouseUp);
				_customizedDropDownWnd.AssignHandle(this._dropDownHwnd);
				_bInit = true;
			}
		}

		#endregion

		#region #Owner draw combobox items

		protected void OnDrawItem(object sender, DrawItemEventArgs e)
		{
			#region #Draw item content

			if ((e.State & DrawItemState.Selected) != 0)
			{
				LinearGradientBrush selectBackgroundBrush = new LinearGradientBrush
					(e.Bounds, Color.FromArgb(255, 251, 237), Color.FromArgb(255, 236, 181), 
					LinearGradientMode.Vertical);

				// Row rectangles are in list-window coordinates, so the highlight starts at x 0
				// and is two pixels shorter than the row.
				Rectangle selectionBg = new Rectangle(0, e.Bounds.Y, e.Bounds.Width, e.Bounds.Height - 2);
				e.Graphics.FillRectangle(selectBackgroundBrush, selectionBg);
				Pen borderPen = new Pen(Color.FromArgb(229, 195, 101));
				e.Graphics.DrawRectangle(borderPen, selectionBg);
			}
			else
			{
				SolidBrush bgBrush = new SolidBrush(Color.FromArgb(217, 223, 230));
				e.Graphics.FillRectangle(bgBrush, e.Bounds);
			}
			
			// Display remove image
			Rectangle imgBounds = new Rectangle(e.Bounds.Width - 18, e.Bounds.Y, 15, 15);
			// The icon is painted only on the selected row, but its rectangle is recorded below
			// for every drawn row.
			if ((e.State & DrawItemState.Selected) != 0)
			{
				e.Graphics.DrawIcon(s_RemoveItemImage, imgBounds);
			}
			
			// Display text
			string itemText = string.Empty;
			if (e.Index >= 0)
			{
				// Removes entries of other indices at the same rectangle, so each on-screen slot
				// maps to the row drawn there last, e.g. after the list scrolls.
				List<int> staleKeys = new List<int>();
				foreach (KeyValuePair<int, Rectangle> kvp in _itemIconPositonTable)
				{
					if (kvp.Key != e.Index && kvp.Value == imgBounds)
						staleKeys.Add(kvp.Key);
				}
				foreach (int key in staleKeys)
					_itemIconPositonTable.Remove(key);
				_itemIconPositonTable[e.Index] = imgBounds;
				itemText = this.Items[e.Index].ToString();
			}
			// The text rectangle stops short of the icon; NoWrap with ellipsis trimming keeps long
			// text on one line.
			Rectangle textRec = new Rectangle(0, imgBounds.Y, e.Bounds.Width - imgBounds.Width, e.Bounds.Height + 2);
			System.Drawing.StringFormat sf = new System.Drawing.StringFormat();
			sf.LineAlignment = System.Drawing.StringAlignment.Near;
			sf.Alignment = System.Drawing.StringAlignment.Near;
			sf.FormatFlags = System.Drawing.StringFormatFlags.NoWrap
													| System.Drawing.StringFormatFlags.NoClip;
			sf.Trimming = System.Drawing.StringTrimming.EllipsisCharacter;

			e.Graphics.DrawString(itemText, this.Font, Brushes.Black, textRec, sf);

			#endregion

		}

		void comboListMouseUp(object sender, MouseEventArgs e)
		{
			foreach(KeyValuePair<int, Rectangle> kvp in _itemIconPositonTable)
			{
				if (kvp.Value.Contains(e.Location))
				{
					if (ComboBoxImageClick != null)
					{
						// Clearing first makes the positions be rebuilt on the next repaint; the
						// break is required because enumerating a dictionary after Clear would
						// throw.
						_itemIconPositonTable.Clear();
						this.ComboBoxImageClick(this, new ComboBoxImageClickArgs(kvp.Key));
						break; // Once completed, excape all work.
					}
				}
			}
		}

		#endregion

		#region #Member variables

		private static Icon s_RemoveItemImage
			= ResourceHelper.LoadIcon(typeof(RemoveableComboxBox), "ZalteVo.Images.EditDelete.ico");

		/// <summary>
		/// Maps an item index to the icon rectangle last drawn for it, in list-window coordinates.
		/// </summary>
		private Dictionary<int, Rectangle> _itemIconPositonTable = new Dictionary<int, Rectangle>();

		// To get combobox dropdown window handler , user window message hook to intersect all message.
		// If use "WM_ITEMCLICK" message, you could not get clicked items any more.
		private DropDownWindow _customizedDropDownWnd = new DropDownWindow();
		private IntPtr _dropDownHwnd;
		private bool _bInit;	// To sign the customized drop down window is hooked or not.
		/// <summary>
		/// Public delegate field raised with the clicked row index; while it is null, clicks on the
		/// icon do nothing.
		/// </summary>
		public EventHandler<ComboBoxImageClickArgs> ComboBoxImageClick;


		// Structures
		private struct COMBOBOXINFO {
			public Int32 cbSize;
			public RECT rcItem;
			public RECT rcButton;
			public Int32 stateButton;
			public IntPtr hwndCombo;
			public IntPtr hwndItem;
			public IntPtr hwndList;
		}
		private struct RECT {
			public int left;
			public int top;
			public int right;
			public int bottom;
		}

		#endregion

	}


}
