using System;

using _3S.CoDeSys.Utilities;

namespace ZalteVo
{
  /// <summary>
  /// Describes a Selection, which is the basis for rectangle- and a normal selection inside the texteditor
  /// </summary>
	public abstract class Selection : ICloneable
	{
		/// <summary>
		/// Start and End are buffer offsets; StartLine and EndLine are line indexes that the
		/// constructors must set to match.
		/// </summary>
		private int _nStart;
		private int _nEnd;
		private int _nStartLine;
		private int _nEndLine;
		/// <summary>
		/// Offset where the Selection starts
		/// </summary>
		public int Start
		{
			get { return _nStart; }
			set { _nStart = value; }
		}

		/// <summary>
		/// Offset where the Selection ends
		/// </summary>
		public int End
		{
			get { return _nEnd; }
			set { _nEnd = value; }
		}

		/// <summary>
		/// The line, in which the Selection starts
		/// </summary>
		public int StartLine
		{
			get { return _nStartLine; }
			set { _nStartLine = value; }
		}

		/// <summary>
		/// The line, in which the Selection ends
		/// </summary>
		public int EndLine
		{
			get { return _nEndLine; }
			set { _nEndLine = value; }
		}

		/// <summary>
		/// Creates an empty selection (start and end are = 0)
		/// </summary>
		public Selection()
		{
		}

		/// <summary>
		/// Creates a Selection copying the start- und end-offset from the passed selection
		/// </summary>
		/// <param name="s"></param>
		public Selection(Selection s)
		{
			// Only the offsets are copied; both lines stay 0, so the caller has to set them.
			this._nStart = s.Start;
			this._nEnd = s.End;
		}

		/// <summary>
		/// Creates the given selection by setting start and end-offset
		/// </summary>
		/// <param name="start"></param>
		/// <param name="end"></param>
		public Selection(int nStart, int nEnd)
		{
			this._nStart = nStart;
			this._nEnd = nEnd;
		}

    /// <summary>
    /// return the start inside the passed buffer and specified line
    /// </summary>
    /// <param name="buffer">Buffer, over which the selection has to be created</param>
    /// <param name="line">the line you want to know where the selection starts</param>
    /// <returns>the offset where the selection starts in the passed line</returns>
    public abstract int GetStart(Buffer buffer, int nLine);

    /// <summary>
    /// return the end inside the passed buffer and specified line
    /// </summary>
    /// <param name="buffer">Buffer, over which the selection has to be created</param>
    /// <param name="line">the line you want to know where the selection ends</param>
    /// <returns>the offset where the selection ends in the passed line</returns>
    public abstract int GetEnd(Buffer buffer, int nLine);

		/// <summary>
		/// Returns the text of the selected text
		/// </summary>
		/// <param name="buffer">Buffer, over which the selection has to be created</param>
		/// <param name="builder"></param>
		public abstract void GetText(Buffer buffer, LStringBuilder builder);

    /// <summary>
    /// Set the selected text after starting the possibly changing of the text. Therefore it make Undo and Redo processing
    /// </summary>
    /// <param name="buffer">Buffer, where the selection has to be created</param>
    /// <param name="stText">The text, which has to replace the so-called selected parts of the buffer</param>
    /// <returns>the new origin start offset</returns>
    public abstract int SetText(Buffer buffer, string stText);
    
    #region ICloneable Members

    /// <summary>
    /// Creates a clone of the Selection (the underlying concrete Class also)
    /// </summary>
    /// <returns>new Selection, which could be changed in some manner like this was created</returns>
    public abstract object Clone();


    #endregion

    #region CreateSelection
    /// <summary>
    /// Creates the Selection by the movement to the left and the given caret position
    /// </summary>
    /// <param name="buffer">Buffer to use to create the dimnesions of the selection</param>
    /// <param name="caret">the caret (before the movement)</param>
    /// <param name="moveCaret">should the caret be moved? </param>
    /// <returns>A rect selection and the moveCaret variable</returns>
    public abstract RectSelection CreateRectSelectionByMovingLeft(Buffer buffer, int caret, out bool moveCaret);
		
    /// <summary>
    /// Creates the Selection by the movement to the right and the given caret position
    /// </summary>
    /// <param name="buffer">Buffer to use to create the dimnesions of the selection</param>
    /// <param name="caret">the caret (before the movement)</param>
    /// <param name="moveCaret">should the caret be moved? </param>
    /// <returns>A rect selection and the moveCaret variable</returns>
    public abstract RectSelection CreateRectSelectionByMovingRight(Buffer buffer, int caret, out bool moveCaret);

    /// <summary>
    /// Creates the Selection by the movement to up and the given caret position
    /// </summary>
    /// <param name="buffer">Buffer to use to create the dimnesions of the selection</param>
    /// <param name="caret">the caret (before the movement)</param>
    /// <param name="moveCaret">should the caret be moved? </param>
    /// <returns>A rect selection and the moveCaret variable</returns>
    public abstract RectSelection CreateRectSelectionByMovingUp(Buffer buffer, int caret, out bool moveCaret);

    /// <summary>
    /// Creates the Selection by the movement to down and the given caret position
    /// </summary>
    /// <param name="buffer">Buffer to use to create the dimnesions of the selection</param>
    /// <param name="caret">the caret (before the movement)</param>
    /// <param name="moveCaret">should the caret be moved? </param>
    /// <returns>A rect selection and the moveCaret variable</returns>
    public abstract RectSelection CreateRectSelectionByMovingDown(Buffer buffer, int caret, out bool moveCaret);
    #endregion
    /// <summary>
		/// Does this selection overlap with the passed selection s
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		public bool Overlaps(Selection s)
		{
			// The first test checks whether Start lies outside s; only then do End and enclosure of s decide.
			if (_nStart < s.Start || _nStart > s.End) {
				if ((_nEnd < s.Start || _nEnd > s.End) && !(_nStart < s.Start && _nEnd > s.End))
					return false;
			}
			return true;
		}
	}
}
