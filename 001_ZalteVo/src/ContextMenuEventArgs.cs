/*
 * Event data telling the handler whether the context menu was invoked by keyboard; the flag is
 * fixed at construction.
 */
using System;

namespace ZalteVo
{
    public class ContextMenuEventArgs : EventArgs
    {
        private bool _invokedByKeyboard;

        public ContextMenuEventArgs(bool invokedByKeyboard)
        {
            _invokedByKeyboard = invokedByKeyboard;
        }

        public bool InvokedByKeyboard
        {
            get { return _invokedByKeyboard; }
        }
    }
}
