/*
 * Undo record for inserting text at an offset. Redo inserts the text again and returns the offset
 * just after it; Undo removes Length characters and returns the offset. Length and Text are stored
 * separately, so Undo removes Length characters whatever Text holds.
 */
using System;
using System.Collections.Generic;


namespace ZalteVo
{
	internal class InsertAction : UndoableAction
	{
		#region construction

		public InsertAction(UndoManager undoMgr, int nOffset, int nLength, String stText, bool bClearDirty)
		{
			_undoMgr = undoMgr;
			_nOffset = nOffset;
			_nLength = nLength;
			_stText = stText;
			ClearDirty = bClearDirty;
		}

		#endregion

		#region publication: UndoableAction

		public override int Redo()
		{
			_undoMgr.Buffer.Insert(_nOffset, _stText);
			// Example: offset 10 and length 3 return 13, the position after the inserted text.
			return _nOffset + _nLength;
		}
		
		public override int Undo()
		{
			_undoMgr.Buffer.Remove(_nOffset, _nLength);
			// With ClearDirty set, undoing this insertion marks the buffer as not dirty.
			if (ClearDirty)
			{
				_undoMgr.Buffer.Dirty = false;
			}
			return _nOffset;
		}
		#endregion

		#region public fields

		public int Length
		{
			get
			{
				return _nLength;
			}
			set
			{
				_nLength = value;
			}
		}
		
		public int Offset
		{
			get
			{
				return _nOffset;
			}
			set
			{
				_nOffset = value;
			}
		}
		
		public String Text
		{
			get
			{
				return _stText;
			}
			set
			{
				_stText = value;
			}
		}
		#endregion

		#region internal fields

		private	int _nLength;
		private	int _nOffset;
		private	String _stText;
		private	UndoManager	_undoMgr;

		#endregion 

	}
}
