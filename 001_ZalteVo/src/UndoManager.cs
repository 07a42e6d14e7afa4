using System;
using System.Collections;

namespace ZalteVo
{
    /// <summary>
    /// Undo- / Redo-Manager
    /// </summary>
    internal class UndoManager
    {

        #region Member

        /// <summary>
        /// Pufferverweis
        /// </summary>
        private Buffer _buffer;


        /// <summary>
        /// Undo-Objekt, welches die Veränderung des Dirty-Flags durchgeführt hat
        /// (null, wenn die letzte Undo-Operation noch nicht im Sicherungsdatenbestand gesichert worden ist
        /// oder sich das Dirty-Flag nicht geändert hat)
        /// </summary>
        private UndoableAction _clearDirtyAction;

        /// <summary>
        /// Zwischenpufferspeicher für Gruppen von Bearbeitungsvorgängen
        /// </summary>
        private CompoundAction _compoundAction;

        /// <summary>
        /// Anzahl der ineinanderhängenden Gruppenvorgänge
        /// </summary>
        private int _nCompoundActionCount;

        /// <summary>
        /// Zähler für die gespeicherten Bearbeitungsvorgänge
        /// </summary>
        private int _nUndoCount;

        /// <summary>
        /// Aktuelle Position des Editors in der Undo-Vorgangsliste
        /// </summary>
        private int _nUndoPos;

        /// <summary>
        /// Liste der Undo-Vorgänge
        /// </summary>
        private ArrayList _undoList = new ArrayList(100);

        #endregion

        #region Constructors

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="buffer">
        /// Verweis auf den Textpuffer des Editors
        /// </param>
        public UndoManager(Buffer buffer)
        {
            _buffer = buffer;
        }

        #endregion

        #region Methods

        private void AddAction(UndoableAction action)
        {
            // Inserts at the cursor and advances it; entries from the old cursor position up to
            // the old count were redo entries, and a new edit makes them unreachable, so they are
            // dropped from the end backwards.
            _undoList.Insert(_nUndoPos++, action);
            // Example: count 5, pos 3 before the insert; pos becomes 4, so indices 4 and 5 (the
            // old redo entries, shifted by the insert) are removed, leaving 4 entries.
            for (int i = _nUndoCount; i >= _nUndoPos; i--)
                _undoList.RemoveAt(i);
            // Caps history at the buffer's UndoCount setting by discarding the oldest entry; only
            // one is dropped per call, which is enough because each call adds exactly one.
            if ((_nUndoPos > _buffer.Properties.UndoCount))
            {
                _undoList.RemoveAt(0);
                _nUndoPos--;
            }
            // After an edit there is nothing to redo, so count and position are equal.
            _nUndoCount = _nUndoPos;
        }

        private void DiscardRedo()
        {
            if (_compoundAction != null)
                return;
            _undoList.RemoveRange(_nUndoPos, _nUndoCount - _nUndoPos);
            _nUndoCount = _nUndoPos;
        }

        /// <summary>
        /// Eine Gruppe von Einzeltransaktionen wird als eine einzige 
        /// Undo/Redo-Transaktion behandelt.
        /// </summary>
        public void BeginCompoundAction()
        {
            // Nested Begin calls share one group; only the outermost call starts a new one.
            if (_nCompoundActionCount == 0)
                _compoundAction = new CompoundAction();
            _nCompoundActionCount++;
        }

        /// <summary>
        /// Information, daß der Messagepuffer in den Sicherungdatenbestand geschrieben worden ist
        /// </summary>
        public void BufferSaved()
        {
            // The action that last cleared the dirty flag no longer matches the saved state, so
            // its marker is dropped and no action clears the flag until the next save-state
            // action.
            if (_clearDirtyAction != null)
            {
                _clearDirtyAction.ClearDirty = false;
                _clearDirtyAction = null;
            }
        }

        /// <summary>
        /// Löscht die gespeicherten Bearbeitungsvorgänge
        /// </summary>
        public void Clear()
        {
            _undoList.Clear();
            _compoundAction = null;
            _nUndoPos = 0;
            _nUndoCount = 0;
        }

        /// <summary>
        /// Informiert den Undo-Manager über die Einfügung eines Pufferabschnitts
        /// </summary>
        /// <param name="nOffset">
        /// Position, an der das Einfügen beginnt
        /// </param>
        /// <param name="nLength">
        /// Länge des eingefügten Abschnitts
        /// </param>
        /// <param name="stText">
        /// String des eingefügten Abschnitts
        /// </param>
        /// <param name="bClearDirty">
        /// true = Die Operation hat das Dirty-Flag des Editors gelöscht.
        /// </param>
        public void ContentInserted(int nOffset, int nLength, string stText, bool bClearDirty)
        {
            // bei Zeicheneingabe per Hand wird die letzte Einfügung vergrößert
            UndoableAction action = LastAction;
            // Typed characters are merged into the previous insert so one undo removes a whole
            // run; an action that clears the dirty flag is never merged so its marker stays on its
            // own step.
            if ((!bClearDirty) && (action is InsertAction))
            {
                InsertAction lastInsertAction = (InsertAction)action;

                // fortlaufende Textfragmente verketten
                if (lastInsertAction.Offset == nOffset)
                {
                    lastInsertAction.Text = stText + lastInsertAction.Text;
                    lastInsertAction.Length += nLength;
                    DiscardRedo();
                    return;
                }
                // New text directly after the earlier run is appended.
                if (lastInsertAction.Offset + lastInsertAction.Length == nOffset)
                {
                    lastInsertAction.Text = lastInsertAction.Text + stText;
                    lastInsertAction.Length += nLength;
                    DiscardRedo();
                    return;
                }
            }

            InsertAction insertAction = new InsertAction(this, nOffset, nLength, stText, bClearDirty);

            // Only one action at a time may carry the clear-dirty marker; the previous holder
            // loses it.
            if (bClearDirty)
            {
                if (_clearDirtyAction != null)
                    _clearDirtyAction.ClearDirty = false;		// Markierung in alten Undo_Action löschen
                _clearDirtyAction = insertAction;
            }

            // Inside a group, actions collect in the group and reach the history only at the
            // outermost EndCompoundAction.
            if (_compoundAction != null)
                _compoundAction.UndoList.Add(insertAction);
            else
                AddAction(insertAction);
        }

        /// <summary>
        /// Informiert den Undo-Manager über die Entfernung eines Pufferabschnitts
        /// </summary>
        /// <param name="nOffset">
        /// Position, an der das Entfernen beginnt
        /// </param>
        /// <param name="nLength">
        /// Länge des entfernten Abschnitts
        /// </param>
        /// <param name="stText">
        /// String des entfernten Abschnitts
        /// </param>
        /// <param name="bClearDirty">
        /// true = Die Operation hat das Dirty-Flag des Editors gelöscht.
        /// </param>
        public void ContentRemoved(int nOffset, int nLength, string stText, bool bClearDirty)
        {
            UndoableAction action = LastAction;
            // Consecutive removals are merged so one undo restores a whole deleted run.
            if ((!bClearDirty) && (action is RemoveAction))
            {
                var lastRemoveAction = (RemoveAction)action;

                // Same offset means forward deletion: the removed text follows the earlier text.
                if (lastRemoveAction.Offset == nOffset)
                {
                    lastRemoveAction.Text = lastRemoveAction.Text + stText;
                    lastRemoveAction.Length += nLength;
                    DiscardRedo();
                    return;
                }

                // A range ending where the last removal began means backspacing: the text goes in
                // front and the start moves back. Example: last at 10 with "c", removing 1 char at
                // 9 gives offset 9.
                if (nOffset + nLength == lastRemoveAction.Offset)
                {
                    lastRemoveAction.Text = stText + lastRemoveAction.Text;
                    lastRemoveAction.Length += nLength;
                    lastRemoveAction.Offset = nOffset;
                    DiscardRedo();
                    return;
                }
            }


            var removeAction = new RemoveAction(this, nOffset, nLength, stText, bClearDirty);

            // Only one action carries the clear-dirty marker at a time.
            if (bClearDirty)
            {
                if (_clearDirtyAction != null)
                    _clearDirtyAction.ClearDirty = false;		// Markierung in alten Undo_Action löschen
                _clearDirtyAction = removeAction;
            }

            if (_compoundAction != null)
                _compoundAction.UndoList.Add(removeAction);
            else
                AddAction(removeAction);
        }

        /// <summary>
        /// Beendet newCompoundAction und fügt die Aktion dem Undo-Manager hinzu.
        /// </summary>
        public void EndCompoundAction()
        {
            // An End without a matching Begin throws instead of letting the counter go negative.
            if (_nCompoundActionCount == 0)
                throw new InvalidOperationException("Unbalanced BeginCompundAction()/EndCompoundAction()");	// should not happen

            // Only the outermost End commits the group; inner Ends only decrement.
            if (_nCompoundActionCount == 1)
            {
                // An empty group adds nothing, a single action is stored on its own, and only two
                // or more are wrapped as a group.
                switch (_compoundAction.UndoList.Count)
                {
                    case 0:
                        break;							// combound action is empty, nothing to do
                    case 1:
                        AddAction((UndoableAction)_compoundAction.UndoList[0]);
                        break;
                    default:
                        AddAction(_compoundAction);
                        break;
                }
                _compoundAction = null;
            }

            _nCompoundActionCount--;
        }

        /// <summary>
        /// Führt die letzte zurückgenommene Änderung aus
        /// </summary>
        /// <returns>
        /// Offset an dem der Cursor in einen sinnvollen Zustand versetzt werden soll
        /// </returns>
        public int Redo()
        {
            // Undo/redo inside an open group would mix the pending group with history, so it
            // throws.
            if (InsideCompoundAction)
                throw new InvalidOperationException("Unbalanced BeginCompundAction()/EndCompoundAction()");
            // Returns -1 when there is nothing to redo; otherwise redoes the entry at the cursor
            // and advances past it.
            return _nUndoPos != _nUndoCount 
                ? ((UndoableAction)_undoList[_nUndoPos++]).Redo() 
                : -1;
        }

        /// <summary>
        /// Nimmmt die zuletzt gemachte Änderung zurück
        /// </summary>
        /// <returns>
        /// Offset an dem der Cursor in einen sinnvollen Zustand versetzt werden soll
        /// </returns>
        public int Undo()
        {
            if (InsideCompoundAction)
                throw new InvalidOperationException("Unbalanced BeginCompundAction()/EndCompoundAction()");
            // Returns -1 when there is nothing to undo; otherwise steps back and undoes that
            // entry.
            return _nUndoPos > 0 
                ? ((UndoableAction)_undoList[--_nUndoPos]).Undo() 
                : -1;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Pufferverweis
        /// </summary>
        internal Buffer Buffer => _buffer;

        /// <summary>
        /// Gibt an ob die letzte Undo-Operation wiederhergestellt werden kann.
        /// </summary>
        public bool CanRedo => _nUndoPos != _nUndoCount;

        /// <summary>
        /// Gibt an ob, die letzte Änderung gelöscht werden kann.
        /// </summary>
        public bool CanUndo => _nUndoPos > 0;

        /// <summary>
        /// Letzte durchgeführte Aktion
        /// </summary>
        private UndoableAction LastAction
        {
            get
            {
                // While a group is open, merging is checked against the group's last action, not
                // the history.
                if (_compoundAction != null)
                {
                    var c = _compoundAction.UndoList.Count;
                    if (c != 0)
                    {
                        return (UndoableAction)_compoundAction.UndoList[c - 1];
                    }
                    else
                        return null;
                }
                else if (_nUndoCount == 0 || _nUndoPos == 0)
                    return null;
                else
                {
                    // The entry just before the cursor is the last done action; a group yields its
                    // last inner action so a following keystroke can merge into it.
                    UndoableAction action = (UndoableAction)_undoList[_nUndoPos - 1];
                    if (action is CompoundAction)
                    {
                        var ca = (CompoundAction)action;
                        return (UndoableAction)ca.UndoList[ca.UndoList.Count - 1];
                    }
                    else
                        return action;
                }
            }
        }

        /// <summary>
        /// Gibt an ob eigene Operation gerade innerhalb einer zusammenhängenden Bearbeitungsoperation ausgeführt wird.
        /// </summary>
        public bool InsideCompoundAction => _nCompoundActionCount > 0;

        #endregion
    }
}
