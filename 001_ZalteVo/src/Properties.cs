/*
 * Holds the display and editing settings of the editor control and reports changes to it. Each
 * public setter validates first where it has a rule, stores the value only when it differs from
 * the current one, and then calls FirePropertyChanged, which calls PropertiesChanged on the
 * attached control only once that control's window handle exists; before that, values are stored
 * without notifying anyone. Font name and size changes, and zoom changes reported through
 * HandleZoomFactorChanged, also invalidate the cached font handles of every syntax style and of
 * the fold line style. The 256 syntax styles are indexed by token value and are disposed together
 * with the fold line style.
 */
using System;
using System.Drawing;
using _3S.CoDeSys.ControlsContrib.Common;

namespace ZalteVo
{
	/// <summary>
	/// Display and editing settings of the syntax editor control.
	/// </summary>
	public class Properties : IDisposable
	{
		/// <summary>
		/// Null until a control is attached; while null, no notifications are sent and the zoomed
		/// font sizes equal the base sizes.
		/// </summary>
		SynEdControl _synEdControl;
		/// <summary>
		/// Fields without initializers start at their type defaults: false, 0, or the enum member
		/// whose value is 0.
		/// </summary>
		bool _bNoTabs;
		Wrap _wrap;
		int _nMaxLineLength;
		bool _bEolMarkers;
		bool _bBlockCaret;
		/// <summary>
		/// Kept at 0 or above by its setter.
		/// </summary>
		int _nElectricBorders;
		FontStyle _marginFontStyle;
		ClickAction _marginAltClickAction;
		SyntaxStyle _foldLineStyle;
		/// <summary>
		/// Always 256 entries, one per token value cast to int; the SyntaxStyles setter enforces
		/// that length.
		/// </summary>
		SyntaxStyle[] _syntaxStyles;
		bool _viewWhitespace;
		bool _viewIndentationGuides;

		int _nTabSize = 4;
		int _nIndentSize = 4;
		int _nUndoCount = 100;
		string _stWordBreakChars = string.Empty;
		Folding _folding = ZalteVo.Folding.Indent;
		/// <summary>
		/// The generic monospace family name is the default for both the text font and the margin
		/// font.
		/// </summary>
		string _stFont = FontFamily.GenericMonospace.Name;
		float _fFontSize = 8.25f;
		Color _backgroundColor = Color.FromArgb (255, 255, 255);
		Color _foregroundColor = Color.FromArgb (0, 0, 0);
		bool _bLineHighlight = true;
		Color _lineHighlightColor = Color.FromArgb (255, 255, 224);
		bool _bBracketHighlight = true;
		Color _bracketHighlightColor = Color.FromArgb (0, 0, 0);
		Color _eolMarkerColor = Color.FromArgb (0, 153, 153);
		bool _bWrapGuide = true;
		Color _wrapGuideColor = Color.FromArgb (128, 128, 255);
		Color _caretColor = Color.FromArgb (0, 0, 0);
		Color _selectionColor = Color.FromArgb (204, 204, 255);
		/// <summary>
		/// Computed once, when the instance is created, from the system Control and Window colours
		/// at that moment.
		/// </summary>
		Color _inactiveSelectionColor = ColorHelper.CalculateColor (SystemColors.Control, SystemColors.Window, 255);
		bool _bCaretBlink = true;
		Color _marginBackgroundColor = Color.FromArgb (255, 255, 255);
		Color _marginForegroundColor = Color.FromArgb (0, 160, 160);
		Color _marginHighlightColor = Color.FromArgb (0, 0, 102);
		Color _marginHighlightIntervalColor = Color.FromArgb (0, 0, 153);
		Color _marginCurrentLineColor = Color.FromArgb (208, 64, 64);
		bool _bMarginBracketHighlight = true;
		Color _marginBracketHighlightColor = Color.FromArgb (102, 102, 153);
		Color _marginFocusBorderColor = Color.FromArgb (0, 160, 160);
		Color _marginNoFocusBorderColor = Color.FromArgb (204, 204, 204);
		Color _marginFoldColor = Color.FromArgb (102, 102, 153);
		Color _singleLineCueTextColor = Color.Gray;
		string _stMarginFont = FontFamily.GenericMonospace.Name;
		float _fMarginFontSize = 8.25f;
		bool _bMarginLineNumbers = true;
		bool _bMarginHighlightCurrentLine = true;
		/// <summary>
		/// Plain, Shift and Control clicks on the margin have separate defaults; the Alt action has
		/// no initializer, so it starts at the ClickAction member with value 0.
		/// </summary>
		ClickAction _marginClickAction = ClickAction.ToggleFold;
		ClickAction _marginShiftClickAction = ClickAction.SelectFold;
		ClickAction _marginControlClickAction = ClickAction.ToggleFoldFully;

		/// <summary>
		/// Field initializers have already run at this point, so the default styles built here use
		/// the initial foreground and background colours; each style receives this instance.
		/// </summary>
		public Properties ()
		{
			_foldLineStyle = new SyntaxStyle (this, Color.FromArgb (0, 153, 153), Color.FromArgb (238, 238, 238), FontStyle.Bold);
			_syntaxStyles = new SyntaxStyle [256];
			// Each slot gets its own instance rather than one shared style, so replacing or
			// disposing one slot leaves the others intact.
			for (int i = 0; i < _syntaxStyles.Length; i++)
				_syntaxStyles [i] = new SyntaxStyle (this, _foregroundColor, _backgroundColor, FontStyle.Regular);
		}

		/// <summary>
		/// Links these settings to a control; setting it sends no change notification.
		/// </summary>
		internal SynEdControl SynEdControl
		{
			get { return _synEdControl; }
			set { _synEdControl = value; }
		}

		public int TabSize
		{
			get { return _nTabSize; }
			set
			{
				// Values below 1 throw; 1 is the smallest accepted tab size.
				if (value < 1)
					throw new ArgumentOutOfRangeException ();
				if (value != _nTabSize)
				{
					_nTabSize = value;
					FirePropertyChanged (Property.TabSize);
				}
			}
		}

		public int IndentSize
		{
			get { return _nIndentSize; }
			set
			{
				// Same lower bound of 1 as TabSize.
				if (value < 1)
					throw new ArgumentOutOfRangeException ();
				if (value != _nIndentSize)
				{
					_nIndentSize = value;
					FirePropertyChanged (Property.IndentSize);
				}
			}
		}

		public bool NoTabs
		{
			get { return _bNoTabs; }
			set
			{
				if (value != _bNoTabs)
				{
					_bNoTabs = value;
					FirePropertyChanged (Property.NoTabs);
				}
			}
		}

		public int UndoCount
		{
			get { return _nUndoCount; }
			set
			{
				// At least one undo step must be kept; 0 and negative values throw.
				if (value < 1)
					throw new ArgumentOutOfRangeException ();
				if (value != _nUndoCount)
				{
					_nUndoCount = value;
					FirePropertyChanged (Property.UndoCount);
				}
			}
		}

		public Wrap Wrap
		{
			get { return _wrap; }
			set
			{
				if (value != _wrap)
				{
					_wrap = value;
					FirePropertyChanged (Property.Wrap);
				}
			}
		}

		public int MaxLineLength
		{
			get { return _nMaxLineLength; }
			set
			{
				// Unlike TabSize, zero is accepted here; only negative values throw.
				if (value < 0)
					throw new ArgumentOutOfRangeException ();
				if (value != _nMaxLineLength)
				{
					_nMaxLineLength = value;
					FirePropertyChanged (Property.MaxLineLength);
				}
			}
		}

		public Folding Folding
		{
			get { return _folding; }
			set
			{
				if (value != _folding)
				{
					_folding = value;
					FirePropertyChanged (Property.Folding);
				}
			}
		}

		public string Font
		{
			get { return _stFont; }
			set
			{
				// Null throws; any other string, including an empty one, is stored as given.
				if (value == null)
					throw new ArgumentNullException ();
				if (value != _stFont)
				{
					_stFont = value;
					// The handles are invalidated first, so that when the control is notified no
					// style still holds a font handle built for the old name.
					InvalidateFontHandles ();
					FirePropertyChanged (Property.Font);
				}
			}
		}

		public float FontSize
		{
			get { return _fFontSize; }
			set
			{
				// Negative sizes throw; zero passes this check.
				if (value < 0f)
					throw new ArgumentOutOfRangeException ();
				if (value != _fFontSize)
				{
					_fFontSize = value;
					// Same order as for Font: handles for the old size are dropped before the
					// notification.
					InvalidateFontHandles ();
					FirePropertyChanged (Property.FontSize);
				}
			}
		}

		/// <summary>
		/// Example: FontSize 8.25 with a control ZoomFactor of 2 gives 16.5; with no control
		/// attached, 8.25 is returned unchanged.
		/// </summary>
		public float ZoomedFontSize
		{
			get
			{
				if (_synEdControl != null)
					return _fFontSize * _synEdControl.ZoomFactor;
				return _fFontSize;
			}
		}

		public Color BackgroundColor
		{
			get { return _backgroundColor; }
			set
			{
				if (value != _backgroundColor)
				{
					_backgroundColor = value;
					// Only the null, tab and whitespace token slots are rebuilt with the new
					// background and the current foreground; every other token style keeps its own
					// colours.
					_syntaxStyles [(int)Token.NULL] = new SyntaxStyle (this, _foregroundColor, _backgroundColor, FontStyle.Regular);
					_syntaxStyles [(int)Token.TAB] = new SyntaxStyle (this, _foregroundColor, _backgroundColor, FontStyle.Regular);
					_syntaxStyles [(int)Token.WHITESPACE] = new SyntaxStyle (this, _foregroundColor, _backgroundColor, FontStyle.Regular);
					FirePropertyChanged (Property.BackgroundColor);
				}
			}
		}

		public bool LineHighlight
		{
			get { return _bLineHighlight; }
			set
			{
				if (value != _bLineHighlight)
				{
					_bLineHighlight = value;
					FirePropertyChanged (Property.LineHighlight);
				}
			}
		}

		public Color LineHighlightColor
		{
			get { return _lineHighlightColor; }
			set
			{
				if (value != _lineHighlightColor)
				{
					_lineHighlightColor = value;
					FirePropertyChanged (Property.LineHighlightColor);
				}
			}
		}

		public bool BracketHighlight
		{
			get { return _bBracketHighlight; }
			set
			{
				if (value != _bBracketHighlight)
				{
					_bBracketHighlight = value;
					FirePropertyChanged (Property.BracketHighlight);
				}
			}
		}

		public Color BracketHighlightColor
		{
			get { return _bracketHighlightColor; }
			set
			{
				if (value != _bracketHighlightColor)
				{
					_bracketHighlightColor = value;
					FirePropertyChanged (Property.BracketHighlightColor);
				}
			}
		}

		public bool EolMarkers
		{
			get { return _bEolMarkers; }
			set
			{
				if (value != _bEolMarkers)
				{
					_bEolMarkers = value;
					FirePropertyChanged (Property.EolMarkers);
				}
			}
		}

		public Color EolMarkerColor
		{
			get { return _eolMarkerColor; }
			set
			{
				if (value != _eolMarkerColor)
				{
					_eolMarkerColor = value;
					FirePropertyChanged (Property.EolMarkerColor);
				}
			}
		}

		public bool WrapGuide
		{
			get { return _bWrapGuide; }
			set
			{
				if (value != _bWrapGuide)
				{
					_bWrapGuide = value;
					FirePropertyChanged (Property.WrapGuide);
				}
			}
		}

		public Color WrapGuideColor
		{
			get { return _wrapGuideColor; }
			set
			{
				if (value != _wrapGuideColor)
				{
					_wrapGuideColor = value;
					FirePropertyChanged (Property.WrapGuideColor);
				}
			}
		}

		public Color CaretColor
		{
			get { return _caretColor; }
			set
			{
				if (value != _caretColor)
				{
					_caretColor = value;
					FirePropertyChanged (Property.CaretColor);
				}
			}
		}

		public Color SelectionColor
		{
			get { return _selectionColor; }
			set
			{
				if (value != _selectionColor)
				{
					_selectionColor = value;
					FirePropertyChanged (Property.SelectionColor);
				}
			}
		}

		public Color InactiveSelectionColor
		{
			get { return _inactiveSelectionColor; }
			set
			{
				if (value != _inactiveSelectionColor)
				{
					_inactiveSelectionColor = value;
					FirePropertyChanged (Property.InactiveSelectionColor);
				}
			}
		}

		public bool CaretBlink
		{
			get { return _bCaretBlink; }
			set
			{
				if (value != _bCaretBlink)
				{
					_bCaretBlink = value;
					FirePropertyChanged (Property.CaretBlink);
				}
			}
		}

		public bool BlockCaret
		{
			get { return _bBlockCaret; }
			set
			{
				if (value != _bBlockCaret)
				{
					_bBlockCaret = value;
					FirePropertyChanged (Property.BlockCaret);
				}
			}
		}

		public int ElectricBorders
		{
			get { return _nElectricBorders; }
			set
			{
				if (value < 0)
					throw new ArgumentOutOfRangeException ();
				if (value != _nElectricBorders)
				{
					_nElectricBorders = value;
					FirePropertyChanged (Property.ElectricBorders);
				}
			}
		}

		public Color MarginBackgroundColor
		{
			get { return _marginBackgroundColor; }
			set
			{
				if (value != _marginBackgroundColor)
				{
					_marginBackgroundColor = value;
					FirePropertyChanged (Property.MarginBackgroundColor);
				}
			}
		}

		public Color MarginForegroundColor
		{
			get { return _marginForegroundColor; }
			set
			{
				if (value != _marginForegroundColor)
				{
					_marginForegroundColor = value;
					FirePropertyChanged (Property.MarginForegroundColor);
				}
			}
		}

		public Color MarginHighlightColor
		{
			get { return _marginHighlightColor; }
			set
			{
				if (value != _marginHighlightColor)
				{
					_marginHighlightColor = value;
					FirePropertyChanged (Property.MarginHighlightColor);
				}
			}
		}

		public bool MarginBracketHighlight
		{
			get { return _bMarginBracketHighlight; }
			set
			{
				if (value != _bMarginBracketHighlight)
				{
					_bMarginBracketHighlight = value;
					FirePropertyChanged (Property.MarginBracketHighlight);
				}
			}
		}

		public Color MarginBracketHighlightColor
		{
			get { return _marginBracketHighlightColor; }
			set
			{
				if (value != _marginBracketHighlightColor)
				{
					_marginBracketHighlightColor = value;
					FirePropertyChanged (Property.MarginBracketHighlightColor);
				}
			}
		}

		public Color MarginFocusBorderColor
		{
			get { return _marginFocusBorderColor; }
			set
			{
				if (value != _marginFocusBorderColor)
				{
					_marginFocusBorderColor = value;
					FirePropertyChanged (Property.MarginFocusBorderColor);
				}
			}
		}

		public Color MarginNoFocusBorderColor
		{
			get { return _marginNoFocusBorderColor; }
			set
			{
				if (value != _marginNoFocusBorderColor)
				{
					_marginNoFocusBorderColor = value;
					FirePropertyChanged (Property.MarginNoFocusBorderColor);
				}
			}
		}

		public Color SingleLineCueTextColor
		{
			get { return _singleLineCueTextColor; }
			set
			{
				if (value != _singleLineCueTextColor)
				{
					_singleLineCueTextColor = value;
					FirePropertyChanged (Property.SingleLineCueTextColor);
				}
			}
		}

		public string MarginFont
		{
			get { return _stMarginFont; }
			set
			{
				// Null throws; unlike Font, a new margin font name does not invalidate the syntax
				// styles' font handles.
				if (value == null)
					throw new ArgumentNullException ();
				if (value != _stMarginFont)
				{
					_stMarginFont = value;
					FirePropertyChanged (Property.MarginFont);
				}
			}
		}

		public float MarginFontSize
		{
			get { return _fMarginFontSize; }
			set
			{
				// Negative margin sizes throw; zero passes.
				if (value < 0f)
					throw new ArgumentOutOfRangeException ();
				if (value != _fMarginFontSize)
				{
					_fMarginFontSize = value;
					FirePropertyChanged (Property.MarginFontSize);
				}
			}
		}

		/// <summary>
		/// Scales the same way as ZoomedFontSize; for example, 8.25 at a zoom factor of 1.5 gives
		/// 12.375.
		/// </summary>
		public float ZoomedMarginFontSize
		{
			get
			{
				if (_synEdControl != null)
					return _fMarginFontSize * _synEdControl.ZoomFactor;
				return _fMarginFontSize;
			}
		}

		public FontStyle MarginFontStyle
		{
			get { return _marginFontStyle; }
			set
			{
				if (value != _marginFontStyle)
				{
					_marginFontStyle = value;
					FirePropertyChanged (Property.MarginFontStyle);
				}
			}
		}

		public bool MarginLineNumbers
		{
			get { return _bMarginLineNumbers; }
			set
			{
				if (value != _bMarginLineNumbers)
				{
					_bMarginLineNumbers = value;
					FirePropertyChanged (Property.MarginLineNumbers);
				}
			}
		}

		public bool MarginHighlightCurrentLine
		{
			get { return _bMarginHighlightCurrentLine; }
			set
			{
				if (value != _bMarginHighlightCurrentLine)
				{
					_bMarginHighlightCurrentLine = value;
					FirePropertyChanged (Property.MarginHighlightCurrentLine);
				}
			}
		}

		public ClickAction MarginClickAction
		{
			get { return _marginClickAction; }
			set
			{
				if (value != _marginClickAction)
				{
					_marginClickAction = value;
					FirePropertyChanged (Property.MarginClickAction);
				}
			}
		}

		public ClickAction MarginShiftClickAction
		{
			get { return _marginShiftClickAction; }
			set
			{
				if (value != _marginShiftClickAction)
				{
					_marginShiftClickAction = value;
					FirePropertyChanged (Property.MarginShiftClickAction);
				}
			}
		}

		public ClickAction MarginControlClickAction
		{
			get { return _marginControlClickAction; }
			set
			{
				if (value != _marginControlClickAction)
				{
					_marginControlClickAction = value;
					FirePropertyChanged (Property.MarginControlClickAction);
				}
			}
		}

		public ClickAction MarginAltClickAction
		{
			get { return _marginAltClickAction; }
			set
			{
				if (value != _marginAltClickAction)
				{
					_marginAltClickAction = value;
					FirePropertyChanged (Property.MarginAltClickAction);
				}
			}
		}

		public SyntaxStyle FoldLineStyle
		{
			get { return _foldLineStyle; }
			set
			{
				// Null throws before the comparison, so the fold line style is never null after
				// construction.
				if (value == null)
					throw new ArgumentNullException ();
				// The comparison is by reference, so assigning the current instance again does
				// nothing, while a different instance with identical values still notifies.
				if (!object.ReferenceEquals (value, _foldLineStyle))
				{
					_foldLineStyle = value;
					FirePropertyChanged (Property.FoldLineStyle);
				}
			}
		}

		public SyntaxStyle[] SyntaxStyles
		{
			get { return _syntaxStyles; }
			set
			{
				if (value == null)
					throw new ArgumentNullException ();
				// The length must stay 256 because styles are looked up by casting a token to int,
				// as the BackgroundColor setter does.
				if (value.Length != 256)
					throw new ArgumentException ("Syntax style array must have a length of 256 elements.");
				// Arrays compare by reference here, so editing elements of the current array in
				// place sends no notification; assigning a new array does.
				if (value != _syntaxStyles)
				{
					_syntaxStyles = value;
					FirePropertyChanged (Property.SyntaxStyles);
				}
			}
		}

		public bool ViewWhitespace
		{
			get { return _viewWhitespace; }
			set
			{
				if (value != _viewWhitespace)
				{
					_viewWhitespace = value;
					FirePropertyChanged (Property.ViewWhitespace);
				}
			}
		}

		public bool ViewIndentationGuides
		{
			get { return _viewIndentationGuides; }
			set
			{
				if (value != _viewIndentationGuides)
				{
					_viewIndentationGuides = value;
					FirePropertyChanged (Property.ViewIndentationGuides);
				}
			}
		}

		/// <summary>
		/// Only drops font handles and sends no notification; the zoomed sizes are computed on
		/// every read, so they need no update here.
		/// </summary>
		public void HandleZoomFactorChanged ()
		{
			InvalidateFontHandles ();
		}

		/// <summary>
		/// Walks all 256 syntax styles and then the fold line style, so each cached font is rebuilt
		/// from the current name, size and zoom the next time it is needed.
		/// </summary>
		void InvalidateFontHandles ()
		{
			foreach (SyntaxStyle style in _syntaxStyles)
				style.InvalidateFontHandle ();
			_foldLineStyle.InvalidateFontHandle ();
		}

		/// <summary>
		/// Whichever property changed, the control receives the same single PropertiesChanged call,
		/// and only after its handle is created.
		/// </summary>
		void FirePropertyChanged (Property property)
		{
			if (SynEdControl != null && SynEdControl.IsHandleCreated)
				SynEdControl.PropertiesChanged ();
		}

		#region IDisposable implementation
		public void Dispose ()
		{
			Dispose (true);
			// The finalizer is suppressed because the styles have just been disposed through the
			// explicit path.
			GC.SuppressFinalize (this);
		}

		/// <summary>
		/// Disposes every syntax style and the fold line style; both the explicit Dispose call and
		/// the finalizer run this same code.
		/// </summary>
		void Dispose (bool bDisposing)
		{
			foreach (SyntaxStyle style in _syntaxStyles)
				style.Dispose ();
			_foldLineStyle.Dispose ();
		}

		/// <summary>
		/// Reached only for instances that were never disposed explicitly, because Dispose
		/// suppresses finalization.
		/// </summary>
		~Properties ()
		{
			Dispose (false);
		}
		#endregion // IDisposable implementation
	}
}
