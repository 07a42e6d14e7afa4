/*
 * Handles drag selection from the margin, the owner-drawn quick tip popup, and zooming from the
 * menu, a dialog or Ctrl plus mouse wheel. DisplayQuickTip and CloseQuickTip set the shared quick
 * tip fields (_quickTipData, _quickTipPosition, _quickTipPoint, _quickTipSize) and then call
 * UpdateQuickTip. UpdateQuickTip places the tip below the caret line and calls
 * CalculateQuickTipSize, which lays out every header line and parameter cell; it then shows the
 * tooltip. The Popup handler reads _quickTipSize, and the Draw handler paints into the rectangles
 * that were laid out. Every zoom path ends by setting ZoomFactor, and the wheel path keeps it
 * between 0.1 and 4.0.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;
using _3S.CoDeSys.Utilities;
using _3S.CoDeSys.ControlsContrib.CommandBar;
using ZalteVo.Common;
using System.Windows.Automation.Provider;
using System.Windows.Automation;

namespace ZalteVo {
	/// <summary>
	/// Summary description for SynEdControl.
	/// </summary>
	public partial class SynEdControl : System.Windows.Forms.UserControl {
		public delegate void QueuedJob();
		#region PInvoke
		/// <summary>
		/// Sequential layout keeps the declared field order when the struct is marshalled to native
		/// code, so the fields must stay in this order.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct IconInfo {
			public bool fIcon;
			public int xHotspot; 
			public int yHotspot; 
			public IntPtr hbmMask; 
			public IntPtr hbmColor; 
		} 
		#endregion
		// ---------------
		#region MargineEvent
		private void OnMarginKeyUp(object sender, KeyEventArgs e) {
			// Only the Apps key opens the margin context menu from the keyboard.
			if(e.KeyCode == Keys.Apps) {
				OnMarginContextMenu(new ContextMenuEventArgs(true));
			}
		}
		private void OnMarginMouseMove(object sender, MouseEventArgs e) {
			// The alternate cursor shows only in the band just right of the fold markers, and the
			// arrow cursor returns elsewhere. Example: FoldMarkerSize 10, ExpandedWidth 40 and
			// CollapsedWidth 20 give the range 10 < X < 29.
			if(e.X > _margin.FoldMarkerSize && e.X < _margin.FoldMarkerSize + _margin.ExpandedWidth - _margin.CollapsedWidth - 1) {
				Cursor = ALT_CURSOR;

				// A negative start line means no margin drag is in progress (mouse-up sets it to
				// -1), so only the cursor changes.
				if(_marginDragStartLine < 0) {
					return;
				}

				// Integer division truncates toward zero, so -30/15 gives -2 and two ScrollUpLine
				// calls, while -10/15 gives 0 and no scrolling. The loop scrolls one line per step
				// until y reaches 0.
				int y = e.Y / _textArea.LineHeight;
				for(; y < 0; y++) {
					ScrollUpLine();
				}

				// The chunk cache must have laid out lines up to y before LineInfo is indexed.
				_chunkCache.UpdateChunksUpTo(y);

				int nLine = -1;
				// Past the last laid-out line, nLine stays -1 and the selection is left untouched.
				if(y < _chunkCache.LineInfo.Length) {
					nLine = _chunkCache.LineInfo[y].PhysicalLine;
				}

				if(nLine != -1) {
					// On an upward drag the selection runs from the start of the hovered line back
					// to the end of the line where the drag began, and the caret goes to the top
					// end.
					if(nLine < _marginDragStartLine) {
						int nStart = _buffer.GetLineStartOffset(nLine);
						int nEnd = _buffer.GetLineEndOffset(_marginDragStartLine) - 1;

						RangeSelection sel = new RangeSelection(nStart, nEnd);
						// Clearing first means each mouse move replaces the whole selection rather
						// than adding to it.
						SelectNone();
						SetSelection(sel);
						MoveCaretPosition(nStart);
					} else {
						// On a downward drag, or on the same line, the selection runs from the
						// start of the drag line to the end of the hovered line, and the caret
						// goes to the bottom end.
						int nStart = _buffer.GetLineStartOffset(_marginDragStartLine);
						int nEnd = _buffer.GetLineEndOffset(nLine);

						RangeSelection sel = new RangeSelection(nStart, nEnd);
						SelectNone();
						SetSelection(sel);
						MoveCaretPosition(nEnd);
					}
				}
			} else {
				Cursor = Cursors.Arrow;
			}
		}
		private void OnMarginMouseUp(object sender, MouseEventArgs e) {
			// Ending the drag makes later moves update only the cursor.
			_marginDragStartLine = -1;
		}
		#endregion
		#region QuickTip
		/// <summary>
		/// _quickTipData is replaced before UpdateQuickTip captures oldData, so the tip is shown
		/// because the point changes from the reset Point.Empty, not because the data differs.
		/// </summary>
		public void DisplayQuickTip(QuickTipData data, int position) {
			_quickTipData = data;
			_quickTipPosition = position;
			_quickTipPoint = Point.Empty;
			_quickTipSize = Size.Empty;
			UpdateQuickTip(false);
		}

		/// <summary>
		/// Null data and position -1 send UpdateQuickTip down its hide branch.
		/// </summary>
		public void CloseQuickTip() {
			_quickTipData = null;
			_quickTipPosition = -1;
			_quickTipPoint = Point.Empty;
			_quickTipSize = Size.Empty;
			UpdateQuickTip(false);
		}

		// --- helpers ---
		private void UpdateQuickTip(bool query) {
			if(!_bIsHandleExisting) {
				return;
			}

			// The old data and point are kept so that the tooltip is shown again only when one of
			// them changes.
			QuickTipData oldData = _quickTipData;
			Point oldPoint = _quickTipPoint;

			if(query && _quickTipData != null && _quickTipPosition >= 0) {
				// A false answer clears the tip, which then falls into the hide branch below.
				if(!_buffer.TokenMarker.QueryContinueQuickTip(this, _nCaret, ref _quickTipData, ref _quickTipPosition)) {
					_quickTipData = null;
					_quickTipPosition = -1;
				}
			}

			if(_quickTipData != null && _quickTipPosition >= 0) {
				try {
					// Lines are laid out up to the caret so OffsetToXY can resolve both the tip
					// offset and the caret offset.
					_chunkCache.UpdateChunksUpTo(CaretLine);

					// The offset goes from text-area coordinates through screen coordinates into
					// this control's coordinates, then moves one line down so the tip sits under
					// its text.
					_quickTipPoint = PointToClient(_textArea.PointToScreen(OffsetToXY(_quickTipPosition)));
					_quickTipPoint.Y += _textArea.LineHeight;

					Point ptCaret = PointToClient(_textArea.PointToScreen(OffsetToXY(CaretPosition)));
					ptCaret.Y += _textArea.LineHeight;

					// If the caret is on a later line than the tip offset, the tip moves below the
					// caret line.
					if(ptCaret.Y > _quickTipPoint.Y) {
						_quickTipPoint.Y = ptCaret.Y;
					}

					CalculateQuickTipSize();
					// If the tip would pass the bottom of the primary screen's working area, it
					// goes above the tip offset's line with a 4-pixel gap. Example: line top 500
					// and height 60 give Y = 436.
					if(_textArea.PointToScreen(_quickTipPoint).Y + _quickTipSize.Height > Screen.PrimaryScreen.WorkingArea.Bottom) {
						Point pointAbove = PointToClient(_textArea.PointToScreen(OffsetToXY(_quickTipPosition)));

						_quickTipPoint.Y = pointAbove.Y - _quickTipSize.Height - 4;
					}

					// The static Equals accepts nulls and defers to QuickTipData's own Equals.
					if(!Equals(oldData, _quickTipData) || oldPoint != _quickTipPoint) {
						// What the tip displays comes from OnQuickTipDraw and its size from
						// OnQuickTipPopup.
						_quickTip.Show("<quicktip>", this, _quickTipPoint);
					}
				} catch {}
			} else {
				// Hiding also resets the point and size, so the next show compares against Empty.
				_quickTip.Hide(this);
				_quickTipPoint = Point.Empty;
				_quickTipSize = Size.Empty;
			}
		}

		// --- events ---
		private void OnQuickTipDraw(object sender, DrawToolTipEventArgs e) {
			// Paints each header line and parameter cell into the rectangle CalculateQuickTipSize
			// assigned to it, each in its own font style. The text stays on one line and gets an
			// ellipsis where a clamped width cuts it.
			e.DrawBackground();
			e.DrawBorder();

			StringFormat sf = new StringFormat();
			sf.Alignment = StringAlignment.Near;
			sf.FormatFlags = StringFormatFlags.NoWrap;
			// With no hotkey prefix, an ampersand in the text is drawn literally rather than as an
			// underline.
			sf.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.None;
			sf.LineAlignment = StringAlignment.Near;
			sf.Trimming = StringTrimming.EllipsisCharacter;

			if(_quickTipData != null) {
				foreach(QuickTipHeaderLine headerLine in _quickTipData.HeaderLines) {
					// A font is derived from the control font for each line and disposed right
					// after drawing.
					using(Font fHeader = new Font(Font, headerLine.FontStyle)) {
						// Null text is drawn as an empty string.
						e.Graphics.DrawString(headerLine.Text ?? string.Empty, fHeader, SystemBrushes.InfoText, headerLine.LayoutRectangle, sf);
					}
				}

				foreach(QuickTipParameterLine parameterLine in _quickTipData.ParameterLines) {
					foreach(QuickTipParameterCell parameterCell in parameterLine.ParameterCells) {
						using(Font fParameter = new Font(Font, parameterCell.FontStyle)) {
							e.Graphics.DrawString(parameterCell.Text ?? string.Empty, fParameter, SystemBrushes.InfoText, parameterCell.LayoutRectangle, sf);
						}
					}
				}
			}
		}
		#endregion
		#region QuickTip - helpers
		/// <summary>
		/// First measures each header line and parameter cell (text width plus 8, height equal to
		/// the control font height), keeping the widest header and the widest cell of each column.
		/// If the larger of the header width and the sum of column widths exceeds two thirds of the
		/// primary screen's working width, widths are clamped. Finally it assigns positions and
		/// stores the total in _quickTipSize. Without data, _quickTipSize is left as it is.
		/// </summary>
		private void CalculateQuickTipSize() {
			using(Graphics g = CreateGraphics()) {
				int nMaxHeight = Font.Height;

				if(_quickTipData != null) {
					int nMaxHeaderLineWidth = 0;

					foreach(QuickTipHeaderLine headerLine in _quickTipData.HeaderLines) {
						using(Font fHeader = new Font(Font, headerLine.FontStyle)) {
							headerLine.X = 0;
							headerLine.Y = 0;
							headerLine.Width = g.MeasureString(headerLine.Text, fHeader).ToSize().Width + 8;
							headerLine.Height = nMaxHeight;

							nMaxHeaderLineWidth = Math.Max(nMaxHeaderLineWidth, headerLine.LayoutRectangle.Width);
						}
					}

					// Entry i ends up as the widest cell in column i across all parameter lines,
					// and the list grows whenever a line has more cells.
					LList<int> parameterWidths = new LList<int>();

					foreach(QuickTipParameterLine parameterLine in _quickTipData.ParameterLines) {
						for(int nParameterCell=0; nParameterCell<parameterLine.ParameterCellCount; nParameterCell++) {
							while(parameterWidths.Count <= nParameterCell) {
								parameterWidths.Add(0);
							}

							QuickTipParameterCell parameterCell = parameterLine.GetParameterCell(nParameterCell);
							using(Font fParameterCell = new Font(Font, parameterCell.FontStyle)) {
								parameterCell.X = 0;
								parameterCell.Y = 0;
								parameterCell.Width = g.MeasureString(parameterCell.Text, fParameterCell).ToSize().Width + 8;
								parameterCell.Height = nMaxHeight;

								parameterWidths[nParameterCell] = Math.Max(parameterWidths[nParameterCell], parameterCell.LayoutRectangle.Width);
							}
						}
					}

					int nSumOfParameterWidths = 0;

					foreach(int n in parameterWidths) {
						nSumOfParameterWidths += n;
					}

					int nMaxLineWidth = Math.Max(nMaxHeaderLineWidth, nSumOfParameterWidths);
					// Example: a working area 1920 wide caps lines at 1280. With 4 columns, each
					// cell and each column is limited to 1280/4 = 320.
					if(nMaxLineWidth > (2 * Screen.PrimaryScreen.WorkingArea.Width / 3)) {
						nMaxLineWidth = (2 * Screen.PrimaryScreen.WorkingArea.Width / 3);

						foreach(QuickTipHeaderLine headerLine in _quickTipData.HeaderLines) {
							if(headerLine.Width > nMaxLineWidth) {
								headerLine.Width = nMaxLineWidth;
							}
						}

						foreach(QuickTipParameterLine parameterLine in _quickTipData.ParameterLines) {
							foreach(QuickTipParameterCell parameterCell in parameterLine.ParameterCells) {
								// Count is at least 1 here because a cell exists, and each column
								// gets an equal share of the cap whatever its neighbours need.
								if(parameterCell.Width > nMaxLineWidth / parameterWidths.Count) {
									parameterCell.Width = nMaxLineWidth / parameterWidths.Count;
								}
							}
						}

						if(nMaxHeaderLineWidth > nMaxLineWidth) {
							nMaxHeaderLineWidth = nMaxLineWidth;
						}

						for(int nParameterCell=0; nParameterCell<parameterWidths.Count; nParameterCell++) {
							if(parameterWidths[nParameterCell] > (nMaxLineWidth / parameterWidths.Count)) {
								parameterWidths[nParameterCell] = nMaxLineWidth / parameterWidths.Count;
							}
						}

						nSumOfParameterWidths = 0;
						foreach(int n in parameterWidths) {
							nSumOfParameterWidths += n;
						}

						// The width is recomputed from the clamped values, so the tip can end up
						// narrower than the cap.
						nMaxLineWidth = Math.Max(nMaxHeaderLineWidth, nSumOfParameterWidths);
					}

					// Layout starts 4 pixels from the top, and each header line takes one font
					// height.
					int nHeight = 4;

					foreach(QuickTipHeaderLine headerLine in _quickTipData.HeaderLines) {
						headerLine.X = 4;
						headerLine.Y = nHeight;
						nHeight += nMaxHeight;
					}

					foreach(QuickTipParameterLine parameterLine in _quickTipData.ParameterLines) {
						// Height is added before each parameter line, so one blank row separates
						// the headers from the parameters. Example: h = 15 with two headers puts
						// them at 4 and 19, and the first parameter row at 49.
						nHeight += nMaxHeight;
						for(int nParameterCell=0; nParameterCell<parameterLine.ParameterCellCount; nParameterCell++) {
							QuickTipParameterCell parameterCell = parameterLine.GetParameterCell(nParameterCell);

							int nOffset = 4;
							// A cell's X is 4 plus the widths of all earlier columns, so cells
							// line up across lines even when a line has fewer cells.
							for(int nIdx=0; nIdx < nParameterCell; nIdx++) {
								nOffset += parameterWidths[nIdx];
							}

							parameterCell.X = nOffset;
							parameterCell.Y = nHeight;
						}
					}

					// Continuing the example, the height is 49 + 15 + 4 = 68: the last row, its
					// height, and 4 pixels below it.
					_quickTipSize = new Size(nMaxLineWidth + 8, nHeight + nMaxHeight + 4);
				}
			}
		}

		private void OnQuickTipPopup(object sender, PopupEventArgs e) {
			// The tooltip takes the computed size instead of its own measurement.
			e.ToolTipSize = _quickTipSize;
		}
		#endregion
		#region events
		/// <summary>
		/// Raises the event through the stored handler with this control as sender, and does
		/// nothing when no handler is set. The two methods below follow the same pattern.
		/// </summary>
		protected virtual void OnBeginDragDrop(BeginDragDropEventArgs e) {
			if(_ehTextAreaBeginDragDrop != null) {
				_ehTextAreaBeginDragDrop.Invoke(new object[] { this, e });
			}
		}
		protected virtual void OnTextAreaQueryTextToDrop(QueryTextToDropEventArgs e) {
			if(_ehTextAreaQueryTextToDrop != null) {
				_ehTextAreaQueryTextToDrop.Invoke(new object[] { this, e });
			}
		}
		protected virtual void OnZoomFactorChanged(EventArgs e) {
			if(_ehZoomFactorChanged != null) {
				_ehZoomFactorChanged.Invoke(new object[] { this, e });
			}
		}
		#endregion
		#region Zoom
		/// <summary>
		/// Only checks the clicked item; the zoom factor is left unchanged here.
		/// </summary>
		private void OnCustomZoomClick(object sender, EventArgs e)
		{
			(sender as CommandBarCheckBox).IsChecked = true;
		}

		private void OnDefaultZoomClick(object sender, EventArgs e)
		{
			// The item's text is the key into DefaultZoomValues. If there is no entry, value keeps
			// its default of 0 and that value is assigned.
			var item = (sender as CommandBarCheckBox);
			item.IsChecked = true;

			float value;
			DefaultZoomValues.TryGetValue(item.Text, out value);
			ZoomFactor = value;
		}

		/// <summary>
		/// The dialog starts at the current zoom, and the factor changes only when the user
		/// confirms with OK.
		/// </summary>
		private void OnZoomArbitrary(object sender, EventArgs e)
		{
			var zoomDialog = new ZoomDialog();
			zoomDialog.ZoomFactor = ZoomFactor;
			if (zoomDialog.ShowDialog(this) == DialogResult.OK) {

				ZoomFactor = zoomDialog.ZoomFactor;
			}
		}

		/// <summary>
		/// A zero delta gives None, which ZoomByMouseWheel ignores.
		/// </summary>
		private static ZoomDirection GetZoomDirection(int nMouseDelta)
		{
			if (Math.Sign(nMouseDelta) < 0)
			{
				return ZoomDirection.Down;
			}
			else if (Math.Sign(nMouseDelta) > 0)
			{
				return ZoomDirection.Up;
			}
			return ZoomDirection.None;
		}

		private void ZoomByMouseWheel(ZoomDirection zoomDirection) {
			// Wheel zoom does nothing while the zoom buttons are hidden.
			if (!ShowZoomButtons) return;

			// Rounding to one decimal lets a value such as 3.94 still step up, because it rounds
			// to 3.9, which is below 4.0.
			double currentZoom = Math.Round(ZoomFactor, 1);

			switch (zoomDirection) {
				case ZoomDirection.Up:
					if (currentZoom < 4.0) {
						ZoomFactor += 0.1f;
					}
					break;
				case ZoomDirection.Down:
					if (currentZoom > 0.1f) {
						ZoomFactor -= 0.1f;
					}
					break;
			}

			// Clamps any overshoot after the step. For example, 3.94 + 0.1 = 4.04 becomes 4.0.
			if (ZoomFactor > 4.0f) ZoomFactor = 4.0f;
			if (ZoomFactor < 0.1f) ZoomFactor = 0.1f;
		}

		/// <summary>
		/// Public entry point for wheel deltas; it still respects ShowZoomButtons and the 0.1 to
		/// 4.0 range.
		/// </summary>
		public void HandleZoomByMouseWheel(int nMouseDelta)
		{
			var zoomDirection = GetZoomDirection(nMouseDelta);
			ZoomByMouseWheel(zoomDirection);
		}

		#endregion
		#region
		protected override void OnMouseWheel(MouseEventArgs e) {
			// With Ctrl held, the wheel zooms and base scrolling is skipped.
			if((ModifierKeys & Keys.Control) != 0) {
				HandleZoomByMouseWheel(e.Delta);
			} else {
				base.OnMouseWheel(e);
			}
		}

		private void OnZoomButtonClick(object sender, EventArgs e) {
			// The zoom menu opens at the mouse position, converted to this control's coordinates.
			Point showPoint = PointToClient(Control.MousePosition);
			_zoomContextMenu.Show(this, showPoint);
		}
		#endregion

		private void OnRegisterRecentIntellisenseComponent(RegisterRecentIntellisenseComponentEventArgs e) {
			if(_ehIntellisenseRecentComponentRegistry != null) {
				_ehIntellisenseRecentComponentRegistry.Invoke(new object[] { this, e });
			}
		}
		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			components = new System.ComponentModel.Container();
			this._caretTimer = new System.Windows.Forms.Timer(components);
			this._zoomButton = new System.Windows.Forms.Button();
			this._zoomValue = new ZalteVo.UnselectableButton();
			this._vertScrollBar = new ZalteVo.MyVScrollBar();
			this._horzScrollBar = new ZalteVo.MyHScrollBar();
			this._textArea = new ZalteVo.TextArea();
			this._margin = new ZalteVo.Margin();
			this.SuspendLayout();
			// 
			// _caretTimer
			// 
			this._caretTimer.Interval = 500;
			// 
			// _zoomButton
			// 
			this._zoomButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this._zoomButton.FlatAppearance.BorderColor = System.Drawing.SystemColors.ControlDark;
			this._zoomButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this._zoomButton.Location = new System.Drawing.Point(460, 323);
			this._zoomButton.Name = "_zoomButton";
			this._zoomButton.Size = new System.Drawing.Size(20, 20);
			this._zoomButton.TabIndex = 4;
			this._zoomButton.UseVisualStyleBackColor = true;
			// 
			// _zoomValue
			// 
			this._zoomValue.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this._zoomValue.FlatAppearance.BorderColor = System.Drawing.SystemColors.ControlDark;
			this._zoomValue.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this._zoomValue.Location = new System.Drawing.Point(410, 323);
			this._zoomValue.Name = "_zoomValue";
			this._zoomValue.Size = new System.Drawing.Size(50, 20);
			this._zoomValue.TabIndex = 6;
			this._zoomValue.UseVisualStyleBackColor = true;
			// 
			// _vertScrollBar
			// 
			this._vertScrollBar.Location = new System.Drawing.Point(440, 184);
			this._vertScrollBar.Name = "_vertScrollBar";
			this._vertScrollBar.Size = new System.Drawing.Size(17, 80);
			this._vertScrollBar.TabIndex = 3;
			// 
			// _horzScrollBar
			// 
			this._horzScrollBar.Location = new System.Drawing.Point(64, 320);
			this._horzScrollBar.Name = "_horzScrollBar";
			this._horzScrollBar.Size = new System.Drawing.Size(80, 17);
			this._horzScrollBar.TabIndex = 2;
			// 
			// _textArea
			// 
			this._textArea.AllowDrop = true;
			this._textArea.BackColor = System.Drawing.SystemColors.Control;
			this._textArea.Cursor = System.Windows.Forms.Cursors.IBeam;
			this._textArea.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this._textArea.Location = new System.Drawing.Point(96, 0);
			this._textArea.Name = "_textArea";
			this._textArea.Size = new System.Drawing.Size(336, 280);
			this._textArea.TabIndex = 1;
			// 
			// _margin
			// 
			this._margin.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this._margin.Location = new System.Drawing.Point(0, 0);
			this._margin.Name = "_margin";
			this._margin.Size = new System.Drawing.Size(88, 280);
			this._margin.TabIndex = 0;
			// 
			// SynEdControl
			// 
			this.Controls.Add(this._zoomValue);
			this.Controls.Add(this._zoomButton);
			this.Controls.Add(this._vertScrollBar);
			this.Controls.Add(this._horzScrollBar);
			this.Controls.Add(this._textArea);
			this.Controls.Add(this._margin);
			this.Name = "SynEdControl";
			this.Size = new System.Drawing.Size(480, 360);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
