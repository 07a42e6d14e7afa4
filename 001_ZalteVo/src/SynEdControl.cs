/*
 * A text-editing control: the constructor links a Buffer (text stored as offsets and physical
 * lines), a FoldVisibilityManager (maps physical lines to virtual lines, which skip folded ones)
 * and a ChunkCache (maps virtual lines to screen rows, several per line under soft wrap). The
 * public methods sit on top of that chain for undo/redo, clipboard, scrolling, offset-to-pixel
 * mapping, repaint of line ranges and selection. The view state _nFirstLine (virtual),
 * _nFirstPhysicalLine, _nLastPhysicalLine, _nVisibleLineCount and _nHorizontalOffset is shared by
 * all of them. Code that writes the first-line fields directly must then call
 * _chunkCache.SetFirstLine and RecalculateLastPhysicalLine before mapping or painting, as ScrollTo
 * does.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using _3S.CoDeSys.Utilities;

namespace ZalteVo
{
	public partial class SynEdControl : UserControl
	{
		private LList<QueuedJob> _queuedJobs = new LList<QueuedJob>();
		/// <summary>
		/// Active selection ranges, possibly several when multi-select is on;
		/// InvalidateSelectedLines repaints each of them and Paste treats a non-empty list as text
		/// to replace.
		/// </summary>
		private LList<Selection> _selection = new LList<Selection>();
		private bool _bBlink = true;
		private int _nBracketPosition = -1;
		private int _nBracketLength = -1;
		private int _nBracketLine = -1;
		/// <summary>
		/// Drag-and-drop caret and source range, each -1 until set.
		/// </summary>
		private int _nDndCaret = -1;
		private int _nDndCaretLine = -1;
		private int _nDndSourceOffset = -1;
		private int _nDndSourceLength = -1;
		private Properties _properties = new Properties();
		private int _nRecentlyChangedLine = -1;
		private int _intellisensePosition = -1;
		/// <summary>
		/// Pixel shift of the text: OffsetToXY adds it to chunk x positions and the XToOffset paths
		/// subtract it from mouse x. Scrolling left in ScrollTo clamps it to at most 0.
		/// </summary>
		private int _nHorizontalOffset;
		private bool _paintReadOnlyState = true;
		private int _marginDragStartLine = -1;
		private ToolTip _quickTip = new ToolTip();
		private int _quickTipPosition = -1;
		private Point _quickTipPoint = Point.Empty;
		private Size _quickTipSize = Size.Empty;
		/// <summary>
		/// 1 means 100%; DefaultZoomValues maps menu labels to such factors.
		/// </summary>
		private float _fZoomFactor = 1f;
		private int _zoomValueWidth = -1;
		private _3S.CoDeSys.ControlsContrib.CommandBar.CommandBarContextMenu _zoomContextMenu = new _3S.CoDeSys.ControlsContrib.CommandBar.CommandBarContextMenu();
		private readonly Dictionary<string, float> DefaultZoomValues = new Dictionary<string, float>();
		private bool _bShowZoomButtons = true;
		private bool _bAcceptsTab = true;
		private bool _bAcceptsEnter = true;
		private bool _bAcceptsEscape = true;
		private string _singleLineCueText = string.Empty;
		private bool _singleLinePaintCueEvenIfFocused = true;
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// InitializeComponent must run before AttachToEvents, because AttachToEvents skips any
		/// child control that is still null and would then wire nothing.
		/// </summary>
		public SynEdControl()
		{
			InitializeComponent();
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.UserPaint, true);
			AttachToEvents();

			// The buffer must exist before the fold manager, which takes the buffer and its
			// OffsetManager. The back-references are set afterwards because each object needs the
			// other.
			_buffer = new Buffer(_properties);
			_fvm = new FoldVisibilityManager(_buffer, _buffer.OffsetManager, this);
			_buffer.FoldVisibilityManager = _fvm;
			_buffer.SynEdControl = this;
			_textArea.Owner = this;
			_margin.Owner = this;

			_nFirstPhysicalLine = _fvm.FirstVisibleLine;
			_chunkCache = new ChunkCache(this);
			RecalculateVisibleLines();
			_chunkCache.SetFirstLine(0, _nFirstPhysicalLine, true);

			RecalculateLastPhysicalLine();
			PropertiesChanged();
			UpdateScrollBars();
			UpdateQuickTip(false);

			FireScrollEvent(true);

			_properties.SynEdControl = this;
			_quickTip.OwnerDraw = true;
			
			_zoomIcon = _3S.CoDeSys.UtilitiesContrib.ResourceHelper.LoadIcon(typeof(_3S.CoDeSys.ControlsContrib.Controls.WizardControl), "_3S.CoDeSys.ControlsContrib.Resources.Zoom.ico");
			_zoomButton.Image = _zoomIcon.ToBitmap();

			DefaultZoomValues.Add("400%", 4);
			DefaultZoomValues.Add("200%", 2);
			DefaultZoomValues.Add("150%", 1.5F);
			DefaultZoomValues.Add("100%", 1);
			DefaultZoomValues.Add("50%", 0.5F);
			DefaultZoomValues.Add("25%", 0.25F);

			// Assigns the initial 1f through the ZoomFactor property, so its setter runs once with
			// the default factor after the zoom controls exist.
			ZoomFactor = _fZoomFactor;
		}

		/// <summary>
		/// Mirror of AttachToEvents. Removing the caret timer's Tick handler is harmless even when
		/// it was never added, because removing an unsubscribed delegate does nothing.
		/// </summary>
		private void DetachFromEvents()
		{
			if (_quickTip != null)
			{
				_quickTip.Popup -= OnQuickTipPopup;
				_quickTip.Draw -= OnQuickTipDraw;
			}

			if (_textArea != null)
			{
				_textArea.MouseWheel -= OnTextAreaMouseWheel;
				_textArea.DragDrop -= OnTextAreaDragDrop;
				_textArea.DragEnter -= OnTextAreaDragEnter;
				_textArea.DragOver -= OnTextAreaDragOver;
				_textArea.DragLeave -= OnTextAreaDragLeave;
				_textArea.GiveFeedback -= OnTextAreaGiveFeedback;
				_textArea.KeyUp -= OnTextAreaKeyUp;
				_textArea.MouseDown -= OnTextAreaMouseDown;
				_textArea.MouseMove -= OnTextAreaMouseMove;
				_textArea.MouseUp -= OnTextAreaMouseUp;
			}

			if (_margin != null)
			{
				_margin.MouseWheel -= OnMarginMouseWheel;
				_margin.MouseDown -= OnMarginMouseDown;
				_margin.MouseMove -= OnMarginMouseMove;
				_margin.MouseUp -= OnMarginMouseUp;
			}

			if (_zoomButton != null)
			{
				_zoomButton.Click -= OnZoomButtonClick;
			}

			if (_caretTimer != null)
			{
				_caretTimer.Tick -= OnCaretTimerTick;
			}

			if (_vertScrollBar != null)
			{
				_vertScrollBar.ValueChanged -= OnVertScrollBarValueChanged;
			}

			if (_horzScrollBar != null)
			{
				_horzScrollBar.ValueChanged -= OnHorzScrollBarValueChanged;
			}
		}

		private void AttachToEvents()
		{
			if (_quickTip != null)
			{
				_quickTip.Popup += OnQuickTipPopup;
				_quickTip.Draw += OnQuickTipDraw;
			}

			if (_textArea != null)
			{
				_textArea.MouseWheel += OnTextAreaMouseWheel;
				_textArea.DragDrop += OnTextAreaDragDrop;
				_textArea.DragEnter += OnTextAreaDragEnter;
				_textArea.DragOver += OnTextAreaDragOver;
				_textArea.DragLeave += OnTextAreaDragLeave;
				_textArea.GiveFeedback += OnTextAreaGiveFeedback;
				_textArea.KeyUp += OnTextAreaKeyUp;
				_textArea.MouseDown += OnTextAreaMouseDown;
				_textArea.MouseMove += OnTextAreaMouseMove;
				_textArea.MouseUp += OnTextAreaMouseUp;
			}

			if (_margin != null)
			{
				_margin.MouseWheel += OnMarginMouseWheel;
				_margin.MouseDown += OnMarginMouseDown;
				_margin.MouseMove += OnMarginMouseMove;
				_margin.MouseUp += OnMarginMouseUp;
			}

			if (_zoomButton != null)
			{
				_zoomButton.Click += OnZoomButtonClick;
			}

			if (_caretTimer != null)
			{
				// With no positive blink time the Tick handler is not attached, so _bBlink stays
				// true and never toggles.
				if (SystemInformation.CaretBlinkTime > 0)
				{
					_caretTimer.Interval = SystemInformation.CaretBlinkTime;
					_caretTimer.Tick += OnCaretTimerTick;
				}
				else
				{
					_bBlink = true;
				}
			}

			if (_vertScrollBar != null)
			{
				_vertScrollBar.ValueChanged += OnVertScrollBarValueChanged;
			}

			if (_horzScrollBar != null)
			{
				_horzScrollBar.ValueChanged += OnHorzScrollBarValueChanged;
			}
		}
		
		#region Post processing

		protected override void OnLayout(LayoutEventArgs levent)
		{
			base.OnLayout(levent);
			DoLayout();
		}

		/// <summary>
		/// Idle processing is hooked only once the control loads. The zoom value box and zoom
		/// button are shown or hidden together according to _bShowZoomButtons.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			Application.Idle += OnIdle;

			_zoomButton.BackColor = _zoomValue.BackColor = SystemColors.Control;

			Button _zoomControl = _zoomButton;
			bool _bValue = _zoomValue.Visible = _bShowZoomButtons;
			_zoomControl.Visible = _bValue;
		}
		#endregion

		#region Properties

		internal void SetScrollBarsInitialized()
		{
			_bScrollBarsInitialized = true;
		}

		#endregion

		#region Public functions
		/// <summary>
		/// A negative position from the buffer means there was nothing to undo, and the caret is
		/// left where it is; Redo follows the same rule.
		/// </summary>
		public void Undo()
		{
			int nPos = _buffer.Undo();
			if (nPos >= 0) CaretPosition = nPos;
		}

		public void Redo()
		{
			int nPos = _buffer.Redo();
			if (nPos >= 0) CaretPosition = nPos;
		}

		/// <summary>
		/// With no selection, the whole caret line plus a newline is cut, so pasting it back
		/// inserts a complete line. An empty buffer does nothing.
		/// </summary>
		public void Cut()
		{
			string stSelectedText = SelectedText;
			if (stSelectedText != null && stSelectedText.Length > 0)
			{
				PutTextIntoClipboard(stSelectedText);
				Delete();
			}
			else if (_buffer.Length > 0)
			{
				string stValue = _buffer.GetLineText(CaretLine) + '\n';
				PutTextIntoClipboard(stValue);
				DeleteLine();
			}
		}

		public void Copy()
		{
			string stSelectedText = SelectedText;
			if (stSelectedText != null && stSelectedText.Length > 0)
			{
				PutTextIntoClipboard(stSelectedText);
			}
			else if (_buffer.Length > 0)
			{
				string stValue = _buffer.GetLineText(CaretLine) + '\n';
				PutTextIntoClipboard(stValue);
			}
		}

		/// <summary>
		/// Newlines are converted to the platform line break first. Setting the clipboard is tried
		/// up to five times, 100 ms apart, when it throws ExternalException, for example while
		/// another process holds the clipboard.
		/// </summary>
		private void PutTextIntoClipboard(string stText)
		{
			Debug.Assert(stText != null);

			stText = stText.Replace("\n", Environment.NewLine);
			int trys = 0;
			while (trys < 5)
			{
				try
				{
					Clipboard.SetDataObject(stText, true);
				}
				catch (ExternalException)
				{
					try
					{
						// Before retrying, it checks whether the clipboard already holds exactly
						// this text; if so the earlier attempt took effect and it stops. After
						// five failures it gives up without reporting.
						IDataObject dataObj = Clipboard.GetDataObject();
						if (dataObj != null
							&& dataObj.GetDataPresent(DataFormats.StringFormat)
							&& dataObj.GetData(DataFormats.StringFormat) as string == stText)
						{
							return;
						}
					}
					catch { }

					Thread.Sleep(100);
					trys++;
					continue;
				}
				// Reached only when SetDataObject did not throw, so a successful call leaves the
				// loop.
				break;
			}
		}

		public void Paste()
		{
			try
			{
				IDataObject dataObj = Clipboard.GetDataObject();
				if (dataObj != null && dataObj.GetDataPresent(DataFormats.StringFormat))
				{
					string value = dataObj.GetData(DataFormats.StringFormat) as string;
					if (value != null)
					{
						int nCaretLine = CaretLine;
						int nRectangularWidth = 0;

						// The rectangular selection is captured before the selection text is
						// cleared, so its row span can still set the paste mode and row count
						// afterwards.
						Selection sel = GetSelectionAtOffset(CaretPosition);
						if (sel != null && sel as RectSelection != null)
						{
							nCaretLine = sel.StartLine;
							// Row count of the rectangle, e.g. StartLine 4 and EndLine 6 give 3
							// rows.
							nRectangularWidth = sel.EndLine - sel.StartLine + 1;
						}

						if (_selection.Count != 0)
							SelectedText = null;

						// Block mode applies when the text ends with the block marker, or when it
						// has no marker at all and the target is a rectangular selection. A marker
						// that appears elsewhere in the text falls through to a plain insert.
						if (value.EndsWith("\0BLOCKSELECTION") ||
							!value.Contains("\0BLOCKSELECTION") &&
							sel != null && sel as RectSelection != null)
						{
							try
							{
								// The per-line inserts are grouped into one compound action, and
								// the finally block always closes it, even when an insert throws.
								_buffer.BeginCompoundAction();

								if (value.EndsWith("\0BLOCKSELECTION"))
									value = value.Substring(0, value.Length - "\0BLOCKSELECTION".Length);

								string[] stArray = value.Replace("\r\n", "\n").Replace("\r", "\n").Split('\n');
								// The caret's column is taken as a virtual width
								// (GetVirtualWidth), so every pasted row is inserted at the same
								// visual column even when lines differ in tabs or length.
								int nCaretPositionInLine = _buffer.GetVirtualWidth(CaretLine, CaretPosition - _buffer.GetLineStartOffset(CaretLine));
								int ln = nCaretLine;

								// Rows are padded to the longest clipboard line, and rows beyond
								// the clipboard lines become empty strings. Example: "ab\ncdef"
								// pasted into a 3-row rectangle gives "ab  ", "cdef" and "".
								if (sel != null && sel as RectSelection != null)
								{
									string[] stRect = new string[nRectangularWidth];
									int longestLine = 0;
									for (int ind = 0; ind < stArray.Length; ind++)
									{
										longestLine = longestLine < stArray[ind].Length ? stArray[ind].Length : longestLine;
									}

									for (int i = 0; i < stRect.Length; i++)
									{
										if (i < stArray.Length)
											stRect[i] = stArray[i].PadRight(longestLine, ' ');
										else
											stRect[i] = "";
									}

									for (int i = ln; i < ln + stRect.Length; i++)
									{
										// A newline is appended whenever the target row lies past
										// the last buffer line, so each pasted row has a line to
										// go into.
										if (i >= _buffer.LineCount)
											_buffer.Insert(_buffer.Length, "\n");

										_buffer.InsertAtColumn(i, nCaretPositionInLine, stRect[i - ln]);
									}
									SelectNone();
									if (sel.Start < sel.End)
										MoveCaretPosition(sel.Start);
									else
										MoveCaretPosition(sel.End);
								}
								else
								{
									for (int i = ln; i < ln + stArray.Length; i++)
									{
										if (i >= _buffer.LineCount)
											_buffer.Insert(_buffer.Length, "\n");

										_buffer.InsertAtColumn(i, nCaretPositionInLine, stArray[i - ln]);
									}
								}
							}
							finally
							{
								_buffer.EndCompoundAction();
							}
						}
						else
						{
							_buffer.Insert(CaretPosition, value);
						}
						// Any exception during paste, including clipboard access failures, is
						// swallowed by the outer catch and the buffer is left as far as it got.
						GetToken(_buffer.Length - 1);

					}
				}
			}
			catch { }
		}

		/// <summary>
		/// Skipped entirely for vertical when no lines fit. Under soft wrap the range gets
		/// visible-1 extra lines, so the last line can be scrolled up to the top of the view.
		/// </summary>
		public void UpdateScrollBars()
		{
			if (_nVisibleLineCount != 0)
			{
				// vert
				int lineCount = _fvm.VirtualLineCount;
				if (_properties.Wrap == Wrap.Soft)
					lineCount = lineCount + _nVisibleLineCount - 1;
				if (lineCount < _nFirstLine + _nVisibleLineCount)
				{
					int newFirstLine = Math.Max(0, lineCount - _nVisibleLineCount);
					if (newFirstLine != _nFirstLine)
					{
						FirstLine = newFirstLine;
						return;
					}
				}
				SetVertScrollBarValues(_nFirstLine, _nVisibleLineCount, 0, lineCount - 1);
			}
			// horz
			int w = _textArea.Width;
			if (w != 0)
			{
				_nMaxHorizontalScrollWidth = 0;
				_textArea.Repaint();

				// Small step is 1/20 of the width, at least 1 pixel, and the large step is half
				// the width. Example: 400 px gives steps of 20 and 200.
				_horzScrollBar.SmallChange = Math.Max(1, w / 20);
				_horzScrollBar.LargeChange = w / 2;
			}

			UpdateZoomBottonsBounds();
		}

		private void UpdateZoomBottonsBounds()
		{
			_zoomButton.Bounds = ZoomButtonBounds;
			_zoomValue.Bounds = ZoomValueBounds;
		}

		public void ScrollUpLine()
		{
			if (_nFirstLine <= 0) return;
			FirstLine--;
		}

		/// <summary>
		/// Under soft wrap it walks upward, adding each line's screen rows, until the next line
		/// would fill the view. Without wrap it moves up by exactly one screenful.
		/// </summary>
		public void ScrollUpPage()
		{
			if (_nFirstLine <= 0) return;
			int nNewFirstLine;
			if (_properties.Wrap == Wrap.Soft)
			{
				nNewFirstLine = _nFirstLine;
				int nImage = 0;
				while ((nNewFirstLine -= 1) >= 0)
				{
					int nSubRegions = _chunkCache.GetLineInfosForPhysicalLine(nNewFirstLine).Length;
					if (nImage + nSubRegions >= _nVisibleLineCount)
					{
						break;
					}
					nImage += nSubRegions;
				}
			}
			else
			{
				nNewFirstLine = _nFirstLine - _nVisibleLineCount;
			}
			FirstLine = nNewFirstLine;
		}

		public void ScrollDownLine()
		{
			int nLineCount = _fvm.VirtualLineCount;
			// && binds tighter than ||. Under soft wrap scrolling continues until only the last
			// line is at the top; otherwise it stops once the last line reaches the bottom.
			if (_properties.Wrap == Wrap.Soft && _nFirstLine + 1 < nLineCount
				|| _nFirstLine + _nVisibleLineCount < nLineCount)
			{
				FirstLine++;
			}
		}

		public void ScrollDownPage()
		{
			int nLineCount = _fvm.VirtualLineCount;
			if (_properties.Wrap == Wrap.Soft && _nFirstLine + 1 < nLineCount
				|| _nFirstLine + _nVisibleLineCount < nLineCount)
			{
				// The last physical line on screen becomes the new top line.
				FirstLine = _fvm.PhysicalToVirtual(_nLastPhysicalLine);
			}
		}

		public void ScrollToCaret(bool bDoElectricScroll)
		{
			ScrollTo(_nCaretLine, _nCaret - _buffer.GetLineStartOffset(_nCaretLine), bDoElectricScroll);
		}

		/// <summary>
		/// Scrolls so that the column nOffset of physical line nLine is visible, keeping
		/// ElectricBorders rows of context above and below it when asked. Columns past the end of
		/// the line are allowed; their overshoot is kept in pixels in nXAdd.
		/// </summary>
		public void ScrollTo(int nLine, int nOffset, bool bDoElectricScroll)
		{
			int nLength = _buffer.GetLineLength(nLine);
			int nXAdd = 0;
			int nElectricBorders = _properties.ElectricBorders;
			if (nOffset > nLength)
			{
				// Example: column 12 on a 10-character line with 8 px characters gives nXAdd 16,
				// and the column is clamped to 10.
				nXAdd = _nCharWidth * (nOffset - nLength);
				nOffset = nLength;
			}

			int nElectricLines = 0;
			// The borders apply only when the view holds more than twice their count. Example:
			// borders of 3 need at least 7 visible rows; otherwise they are 0.
			if (bDoElectricScroll && _nVisibleLineCount > 2 * nElectricBorders)
			{
				nElectricLines = nElectricBorders;
			}

			if (_nVisibleLineCount == 0)
			{
				FirstLine = _fvm.PhysicalToVirtual(Math.Max(0, nLine - nElectricBorders));
			}
			else
			{
				int nScreenLine = FindScreenLineByOffset(_buffer.GetLineStartOffset(nLine) + nOffset);

				// Boxed so that null can mean the pixel position has not been computed yet, which
				// is tested again further down.
				object pt = null;
				if (nScreenLine != -1)
				{
					int lineHeight = _textArea.LineHeight;
					// There is no top band at the start of the document and no bottom band when
					// the view reaches the end, so targets there count as inside. The width is
					// reduced by 5 px of slack.
					bool topBorderPresent = _nFirstLine != 0;
					bool bottomBorderPresent = _nVisibleLineCount + _nFirstLine != _fvm.VirtualLineCount;
					int topBorder = topBorderPresent ? lineHeight * nElectricLines : 0;
					int bottomBorder = bottomBorderPresent ? lineHeight * nElectricLines : 0;
					Rectangle rect = new Rectangle(0, topBorder, _textArea.Width - 5, _nVisibleLineCount * lineHeight - topBorder - bottomBorder);
					pt = OffsetToXY(nLine, nOffset);
					pt = Point.Add((Point)pt, new Size(nXAdd, 0));
					if (rect.Contains((Point)pt))
						return;
				}

				// Target is the line just after the last one on screen. The view advances by the
				// rows of both lines plus the border, taking rows from the top line by line.
				if (nLine - 1 == LastPhysicalLine)
				{
					// special case: line just before the last line
					int nElectricLinesTruncated = _chunkCache.GetLineInfosForPhysicalLine(_nLastPhysicalLine).Length +
													_chunkCache.GetLineInfosForPhysicalLine(_nLastPhysicalLine + 1).Length +
													nElectricLines;
					while (nElectricLinesTruncated > 0)
					{
						nElectricLinesTruncated -= _chunkCache.GetLineInfosForPhysicalLine(_nFirstPhysicalLine).Length;
						++_nFirstLine;
						_nFirstPhysicalLine = _fvm.GetNextVisibleLine(_nFirstPhysicalLine);
					}
				}
				else if (nScreenLine == -1)
				{
					if (nLine == _nLastPhysicalLine)
					{
						// special case: caret line at the bottom of the screen
						int nElectricLinesTruncated = _chunkCache.GetLineInfosForPhysicalLine(_nLastPhysicalLine).Length +
														nElectricLines;
						while (nElectricLinesTruncated > 0)
						{
							nElectricLinesTruncated -= _chunkCache.GetLineInfosForPhysicalLine(_nFirstPhysicalLine).Length;
							++_nFirstLine;
							int nNewFirstPhysicalLine = _fvm.GetNextVisibleLine(_nFirstPhysicalLine);
							if (nNewFirstPhysicalLine == -1)
								break;
							_nFirstPhysicalLine = nNewFirstPhysicalLine;
						}
					}
					// Off-screen target: a line just above the view scrolls up by border+1.
					// Without wrap, a line within half a screen of the end pins the view to the
					// bottom. Any other line is centred.
					int nLineVirtual = _fvm.PhysicalToVirtual(nLine);
					if (nLineVirtual == _nFirstLine - 1)
					{
						_nFirstLine = Math.Max(0, _nFirstLine - nElectricLines - 1);
						_nFirstPhysicalLine = _fvm.VirtualToPhysical(_nFirstLine);
					}
					else if (_properties.Wrap != Wrap.Soft && nLineVirtual >= _fvm.VirtualLineCount - _nVisibleLineCount / 2)
					{
						_nFirstLine = _fvm.VirtualLineCount - _nVisibleLineCount;
						if (_nFirstLine < 0)
							_nFirstLine = 0;
						_nFirstPhysicalLine = _fvm.VirtualToPhysical(_nFirstLine);
					}
					else
					{
						_nFirstPhysicalLine = nLine;

						// Walks back from the target through visible lines, adding their rows,
						// until more than half the view would be used. Example: with 20 visible
						// rows it stops before passing 10.
						int nDidLines = 0;
						while (true)
						{
							if (_fvm.IsLineVisible(_nFirstPhysicalLine))
							{
								int nPhysicalLines = _chunkCache.GetLineInfosForPhysicalLine(_nFirstPhysicalLine).Length;
								if (nDidLines + nPhysicalLines > _nVisibleLineCount / 2)
									break;
								nDidLines += nPhysicalLines;
							}
							int nNewFirstPhysicalLine = _fvm.GetPrevVisibleLine(_nFirstPhysicalLine);
							if (nNewFirstPhysicalLine == -1)
								break;
							_nFirstPhysicalLine = nNewFirstPhysicalLine;
						}

						_nFirstLine = _fvm.PhysicalToVirtual(_nFirstPhysicalLine);
					}
				}
				else if (nScreenLine < nElectricLines && _nFirstLine != 0)
				{
					int nMissingElectricLines = nElectricLines - nScreenLine;
					while (nMissingElectricLines > 0 && _nFirstLine > 0)
					{
						nMissingElectricLines -= _chunkCache.GetLineInfosForPhysicalLine(_nFirstPhysicalLine).Length;
						_nFirstLine--;
						_nFirstPhysicalLine = _fvm.GetPrevVisibleLine(_nFirstPhysicalLine);
					}
				}
				else if (nScreenLine >= _nVisibleLineCount - nElectricLines)
				{
					// Inside the bottom band. Example: 20 visible, border 3, target on row 18
					// gives 3-20+18+1 = 2 rows to scroll.
					int nMissingElectricLines = nElectricLines - _nVisibleLineCount + nScreenLine + 1;
					while (nMissingElectricLines > 0 && _nFirstLine <= _fvm.VirtualLineCount)
					{
						nMissingElectricLines -= _chunkCache.GetLineInfosForPhysicalLine(_nFirstPhysicalLine).Length;
						_nFirstLine++;
						_nFirstPhysicalLine = _fvm.GetNextVisibleLine(_nFirstPhysicalLine);
					}
				}

				// The first-line fields were written directly above, so the chunk cache and the
				// last physical line have to be synced here before OffsetToXY is used again.
				_chunkCache.SetFirstLine(_nFirstLine, _nFirstPhysicalLine, false);
				RecalculateLastPhysicalLine();
				if (pt == null)
				{
					pt = OffsetToXY(nLine, nOffset);
					if (pt == null) return;
					pt = Point.Add((Point)pt, new Size(nXAdd, 0));
				}

				// Horizontal scrolling keeps x within [0, width-charWidth-5). Scrolling left never
				// makes the offset positive.
				if (((Point)pt).X < 0)
				{
					_nHorizontalOffset = Math.Min(0, _nHorizontalOffset - ((Point)pt).X + _nCharWidth + 5);
				}
				else if (((Point)pt).X >= _textArea.Width - _nCharWidth - 5)
				{
					_nHorizontalOffset += _textArea.Width - ((Point)pt).X - _nCharWidth - 5;
				}
				UpdateScrollBars();
				UpdateQuickTip(false);
				_textArea.Repaint();
				_margin.Repaint();
				FireScrollEvent(true);
				FireScrollEvent(false);
			}
		}

		/// <summary>
		/// Chunks are computed lazily, so they must be brought up to the requested row before
		/// LineInfo is indexed.
		/// </summary>
		public int FindPhysicalLineByScreenLine(int nScreenLine)
		{
			_chunkCache.UpdateChunksUpTo(nScreenLine);
			return _chunkCache.LineInfo[nScreenLine].PhysicalLine;
		}

		public int FindScreenLineByOffset(int nOffset)
		{
			int nPhysicalLine = _buffer.FindLineByOffset(nOffset);
			nOffset -= _buffer.GetLineStartOffset(nPhysicalLine);
			return _chunkCache.FindScreenLineByOffset(nPhysicalLine, nOffset);
		}

		public int GetScreenLineStartOffset(int nLine)
		{
			_chunkCache.UpdateChunksUpTo(nLine);
			LineInfo li = _chunkCache.LineInfo[nLine];
			// A row past the end of the text has PhysicalLine -1, and -1 is returned for it.
			if (li.PhysicalLine == -1)
				return -1;
			return _buffer.GetLineStartOffset(li.PhysicalLine) + li.Offset;
		}

		public int GetScreenLineEndOffset(int nLine)
		{
			_chunkCache.UpdateChunksUpTo(nLine);
			LineInfo li = _chunkCache.LineInfo[nLine];
			if (li.PhysicalLine == -1)
				return -1;
			return _buffer.GetLineStartOffset(li.PhysicalLine) + li.Offset + li.Length;
		}

		public int XYToOffset(int x, int y)
		{
			return XYToOffset(x, y, true);
		}

		public int XYToOffset(int x, int y, bool bRound)
		{
			IInlineTextBox hitInlineTextBox;
			int dummy;
			return XYToOffset(x, y, bRound, out hitInlineTextBox, out dummy, out dummy);
		}

		/// <summary>
		/// Example: with a line height of 16, y = 50 is row 3. Rows below 0 or above
		/// _nVisibleLineCount return -1; row _nVisibleLineCount itself is allowed, which covers the
		/// partly visible bottom row.
		/// </summary>
		public int XYToOffset(int x, int y, bool bRound, out IInlineTextBox hitInlineTextBox, out int hitInlineTextBoxLeft, out int hitInlineTextBoxWidth)
		{
			int nLineHeight = _textArea.LineHeight;
			int nScreenLine = y / nLineHeight;
			if (nScreenLine < 0 || nScreenLine > _nVisibleLineCount)
			{
				hitInlineTextBox = null;
				hitInlineTextBoxLeft = 0;
				hitInlineTextBoxWidth = 0;
				return -1;
			}
			_chunkCache.UpdateChunksUpTo(nScreenLine);
			LineInfo li = _chunkCache.LineInfo[nScreenLine];
			Debug.Assert(li.ChunksValid);
			if (li.PhysicalLine == -1)
			{
				hitInlineTextBox = null;
				hitInlineTextBoxLeft = 0;
				hitInlineTextBoxWidth = 0;
				// A click below the text maps to one before the end offset of the last visible
				// line.
				return _buffer.GetLineEndOffset(_fvm.LastVisibleLine) - 1;
			}
			int nOffset = Chunk.XToOffset(li.Chunks, x - _nHorizontalOffset, bRound, out hitInlineTextBox, out hitInlineTextBoxLeft, out hitInlineTextBoxWidth);
			// A miss, or a hit at the very end of the subregion, is clamped to the subregion's
			// last character, Offset+Length-1.
			if (nOffset == -1 || nOffset == li.Offset + li.Length)
			{
				nOffset = li.Offset + li.Length - 1;
			}
			return _buffer.GetLineStartOffset(li.PhysicalLine) + nOffset;
		}

		/// <summary>
		/// Takes a physical line and an x in control pixels. When no chunk is hit, the result is
		/// the line length, which is the end of the line.
		/// </summary>
		private int XToOffset(int nLine, int x)
		{
			x -= _nHorizontalOffset;
			int nOffset = Chunk.XToOffset(_chunkCache.LineToChunkList(nLine), x, true);
			if (nOffset == -1) nOffset = _buffer.GetLineLength(nLine);
			return nOffset;
		}

		/// <summary>
		/// Splits the absolute offset into a physical line and a column, then maps that pair.
		/// </summary>
		public Point OffsetToXY(int nOffset)
		{
			int nLine = _buffer.FindLineByOffset(nOffset);
			nOffset -= _buffer.GetLineStartOffset(nLine);
			return OffsetToXY(nLine, nOffset);
		}        

		public Point OffsetToXY(int nLine, int nOffset)
		{
			int nScreenLine = _chunkCache.FindScreenLineByOffset(nLine, nOffset);
			// The line lies outside the view, so it has no screen position; the point returned lies
			// one line above the view, where nothing painted there shows.
			if (nScreenLine == -1)
			{
				Debug.Assert(nLine < _nFirstPhysicalLine || nLine >= _nLastPhysicalLine);
				return new Point(0, -_textArea.LineHeight);
			}
			// Y is the top of the screen row, and X adds the horizontal scroll offset to the
			// position inside the chunks.
			Point pt = new Point
			{
				Y = nScreenLine * _textArea.LineHeight
			};
			_chunkCache.UpdateChunksUpTo(nScreenLine);
			LineInfo li = _chunkCache.LineInfo[nScreenLine];
			Debug.Assert(li.ChunksValid);
			pt.X = _nHorizontalOffset + Chunk.OffsetToX(li.Chunks, nOffset);
			return pt;
		}

		/// <summary>
		/// Takes screen rows in either order, both inclusive. When the chunk cache reports that a
		/// full repaint is needed, both panes are repainted whole instead.
		/// </summary>
		public void InvalidateScreenLineRange(int nStart, int nEnd)
		{
			if (_chunkCache.GetAndResetNeedFullRepaint())
			{
				RecalculateLastPhysicalLine();
				_textArea.Repaint();
				_margin.Repaint();
			}
			else
			{
				if (nStart > nEnd)
				{
					int nTemp = nStart;
					nStart = nEnd;
					nEnd = nTemp;
				}
				// Example: rows 5 and 3 are swapped, giving y = 3*height and a band 3 rows high.
				int nY = nStart * _textArea.LineHeight;
				int nHeight = (nEnd - nStart + 1) * _textArea.LineHeight;
				_textArea.Repaint(0, nY, _textArea.Width, nHeight);
				_margin.Repaint(0, nY, _margin.Width, nHeight);
			}
		}

		/// <summary>
		/// Lines outside the visible physical range, or hidden by folding, are ignored.
		/// </summary>
		public void InvalidateLine(int nLine)
		{
			if (nLine < _nFirstPhysicalLine || nLine > _nLastPhysicalLine || !_fvm.IsLineVisible(nLine))
				return;

			int nStartScreenLine = -1;
			int nEndScreenLine = -1;
			// Finds the first row at or after the line, and the row holding its last wrapped
			// subregion. A row past the end of the text ends the range there.
			for (int i = 0; i <= _nVisibleLineCount; i++)
			{
				_chunkCache.UpdateChunksUpTo(i);
				if (_chunkCache.LineInfo == null)
					break;
				LineInfo li = _chunkCache.LineInfo[i];
				if ((li.PhysicalLine >= nLine || li.PhysicalLine == -1) && nStartScreenLine == -1)
				{
					nStartScreenLine = i;
				}
				if ((li.PhysicalLine >= nLine && li.LastSubregion) || li.PhysicalLine == -1)
				{
					nEndScreenLine = i;
					break;
				}
			}

			// Updating chunks during the scan may set the full-repaint flag, so the flag is
			// checked only after the loop. In that case, or when no end row was found, the range
			// runs to the bottom of the view.
			if (_chunkCache.GetAndResetNeedFullRepaint())
			{
				RecalculateLastPhysicalLine();
				nEndScreenLine = _nVisibleLineCount;
			}
			else if (nEndScreenLine == -1)
			{
				nEndScreenLine = _nVisibleLineCount;
			}
			InvalidateScreenLineRange(nStartScreenLine, nEndScreenLine);
		}

		/// <summary>
		/// Same scan as InvalidateLine but for a range of physical lines given in either order. The
		/// start row defaults to 0 when no row at or after nStart was found.
		/// </summary>
		public void InvalidateLineRange(int nStart, int nEnd)
		{
			if (nStart > nEnd)
			{
				int nTemp = nStart;
				nStart = nEnd;
				nEnd = nTemp;
			}
			if (nStart > _nLastPhysicalLine || nEnd < _nFirstPhysicalLine)
				return;

			int nStartScreenLine = -1;
			int nEndScreenLine = -1;
			for (int i = 0; i <= _nVisibleLineCount; i++)
			{
				_chunkCache.UpdateChunksUpTo(i);
				LineInfo li = _chunkCache.LineInfo[i];
				if ((li.PhysicalLine >= nStart || li.PhysicalLine == -1) && nStartScreenLine == -1)
				{
					nStartScreenLine = i;
				}
				if ((li.PhysicalLine >= nEnd && li.LastSubregion) || li.PhysicalLine == -1)
				{
					nEndScreenLine = i;
					break;
				}
			}

			if (nStartScreenLine == -1)
				nStartScreenLine = 0;

			if (_chunkCache.GetAndResetNeedFullRepaint())
			{
				RecalculateLastPhysicalLine();
				nEndScreenLine = _nVisibleLineCount;
			}
			else if (nEndScreenLine == -1)
			{
				nEndScreenLine = _nVisibleLineCount;
			}
			InvalidateScreenLineRange(nStartScreenLine, nEndScreenLine);
		}

		/// <summary>
		/// Repaints the caret line and every line spanned by each selection.
		/// </summary>
		public void InvalidateSelectedLines()
		{
			InvalidateLine(_nCaretLine);
			for (int i = 0; i < _selection.Count; i++)
			{
				Selection s = _selection[i];
				InvalidateLineRange(s.StartLine, s.EndLine);
			}
		}

		public void SelectAll()
		{
			SetSelection(new RangeSelection(0, _buffer.Length));
			MoveCaretPosition(_buffer.Length, true);
		}

		public void SelectLine()
		{
			int nStart = _buffer.GetLineStartOffset(_nCaretLine);
			// The selection ends one before GetLineEndOffset. With multi-select on, it is added to
			// the existing ranges instead of replacing them.
			int nEnd = _buffer.GetLineEndOffset(_nCaretLine) - 1;
			Selection s = new RangeSelection(nStart, nEnd);
			if (_bMultiSelect)
				AddToSelection(s);
			else
				SetSelection(s);
			MoveCaretPosition(nEnd);
		}

		public void SelectParagraph()
		{
			if (_buffer.GetLineLength(_nCaretLine) == 0) return;

			int nStartLine = _nCaretLine;
			int nEndLine = _nCaretLine;
			while (nStartLine >= 0 && _buffer.GetLineLength(nStartLine) != 0)
			{
				nStartLine--;
			}
			while (nEndLine < _buffer.LineCount && _buffer.GetLineLength(nEndLine) != 0)
			{
				nEndLine++;
			}

			int nStart = _buffer.GetLineStartOffset(nStartLine + 1);
			int nEnd = _buffer.GetLineEndOffset(nEndLine - 1) - 1;
			Selection s = new RangeSelection(nStart, nEnd);
			if (_bMultiSelect)
				AddToSelection(s);
			else
				SetSelection(s);
			MoveCaretPosition(nEnd);
		}

		public void SelectWord()
		{
			if (_buffer.GetLineLength(_nCaretLine) == 0) return;

			int nLineStart = _buffer.GetLineStartOffset(_nCaretLine);
			int nOffset = _nCaret - nLineStart;
			string stLine = _buffer.GetLineText(_nCaretLine);
			// At the end of the line the column steps back one, so the word just before the caret
			// is selected. The word end search starts one column after the word start search.
			if (nOffset == _buffer.GetLineLength(_nCaretLine))
				nOffset--;

			string stNoWordSep = _buffer.TokenMarker.NoWordSep;
			int nWordStart = TextUtilities.FindWordStart(stLine, nOffset, stNoWordSep);
			int nWordEnd = TextUtilities.FindWordEnd(stLine, nOffset + 1, stNoWordSep);
			Selection s = new RangeSelection(nLineStart + nWordStart, nLineStart + nWordEnd);
			if (_bMultiSelect)
				AddToSelection(s);
			else
				SetSelection(s);
			MoveCaretPosition(nLineStart + nWordEnd);
		}

		#endregion
	}
}
