/*
 * Lists the editor properties as int-backed members without explicit values. The members cover tab
 * and indent sizes, undo, wrapping, folding, fonts, colors, caret behavior, the margin's look and
 * its click actions, syntax styles, and whitespace and indentation-guide display. Any stored or
 * transmitted number therefore depends on where its member sits in the list.
 */
namespace ZalteVo
{
	public enum Property : int {
		/// <summary>
		/// Numbering starts here at 0 and rises by one per member, so inserting or reordering
		/// members shifts every later number.
		/// </summary>
		TabSize,
		IndentSize,
		NoTabs,
		UndoCount,
		Wrap,
		MaxLineLength,
		Folding,
		Font,
		FontSize,
		BackgroundColor,
		LineHighlight,
		LineHighlightColor,
		BracketHighlight,
		BracketHighlightColor,
		EolMarkers,
		EolMarkerColor,
		WrapGuide,
		WrapGuideColor,
		CaretColor,
		SelectionColor,
		InactiveSelectionColor,
		CaretBlink,
		BlockCaret,
		ElectricBorders,
		MarginBackgroundColor,
		MarginForegroundColor,
		MarginHighlightColor,
		MarginBracketHighlight,
		MarginBracketHighlightColor,
		MarginFocusBorderColor,
		MarginNoFocusBorderColor,
		MarginFont,
		MarginFontSize,
		MarginFontStyle,
		MarginLineNumbers,
		MarginHighlightCurrentLine,
		MarginClickAction,
		MarginShiftClickAction,
		MarginControlClickAction,
		MarginAltClickAction,
		FoldLineStyle,
		SyntaxStyles,
		ViewWhitespace,
		ViewIndentationGuides,
		/// <summary>
		/// Last member; counting from TabSize at 0, it gets the value 44.
		/// </summary>
		SingleLineCueTextColor
	};
}
