/*
 * Base for actions that support undo and redo, each returning an int, plus a ClearDirty flag.
 */
namespace ZalteVo
{
    internal abstract class UndoableAction
    {
        public bool ClearDirty
        {
            get { return _bClearDirty; }
            set { _bClearDirty = value; }
        }

        public abstract int Redo();
        public abstract int Undo();

        private bool _bClearDirty;
    }
}
