using System.Collections;

namespace ZalteVo
{
    /// <summary>
    /// Groups several actions into one undo step. Undo runs backwards and Redo forwards; each
    /// returns the last inner action's position, or -1 when the list is empty.
    /// </summary>
    internal class CompoundAction : UndoableAction
    {
        // the list of actions that make it up. they are done or undone in this order.
        private ArrayList _undoList = new ArrayList();

        public ArrayList UndoList
        {
            get { return _undoList; }
        }

        public override int Undo()
        {
            // undo in reverse order
            int pos = -1;
            for (int j = _undoList.Count - 1; j >= 0; j--)
            {
                pos = ((UndoableAction)_undoList[j]).Undo();
            }
            return pos;
        }

        public override int Redo()
        {
            // redo in same order (not that it would matter since all zero-length actions)
            int pos = -1;
            for (int j = 0; j < _undoList.Count; j++)
            {
                pos = ((UndoableAction)_undoList[j]).Redo();
            }
            return pos;
        }
    }
}
