/*
 * Records one removal of text from the undo manager's buffer so it can be replayed or reversed:
 * Redo removes Length characters at Offset again, and Undo puts the saved Text back at Offset.
 */
using System;
using System.Collections.Generic;

namespace ZalteVo
{
	internal class RemoveAction : UndoableAction
	{
		string _stText;
		int _nOffset;
		int _nLength;
		UndoManager _undoMgr;

		public RemoveAction(UndoManager undoMgr, int nOffset, int nLength, string stText, bool bClearDirty)
		{
			_undoMgr = undoMgr;
			_nOffset = nOffset;
			_nLength = nLength;
			_stText = stText;
			ClearDirty = bClearDirty;
		}

		#region IUndoable Members

		public override int Redo()
		{
			_undoMgr.Buffer.Remove(_nOffset, _nLength);
			return _nOffset;
		}

		/// <summary>
		/// Returns Offset + Length, which is just past the reinserted text when Text holds Length
		/// characters; when ClearDirty is set, the buffer is also marked clean after restoring.
		/// </summary>
		public override int Undo()
		{
			_undoMgr.Buffer.Insert(_nOffset, _stText);
			if (ClearDirty)
				_undoMgr.Buffer.Dirty = false;

			return _nOffset + _nLength;
		}

		public int Length
		{
			get { return _nLength; }
			set { _nLength = value; }
		}

		public int Offset
		{
			get { return _nOffset; }
			set { _nOffset = value; }
		}

		public string Text
		{
			get { return _stText; }
			set { _stText = value; }
		}
		#endregion
	}
}
