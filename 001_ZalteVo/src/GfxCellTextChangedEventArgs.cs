/*
 * Immutable payload for a change to a cell's text, holding the cell and its text before and after.
 * The constructor stores the three values as given, without null checks or any comparison of the
 * two strings.
 */
using System;

namespace ZalteVo
{
    public class GfxCellTextChangedEventArgs : EventArgs
    {
        #region Public Constructors

        public GfxCellTextChangedEventArgs(
            GfxCell cell, string oldText, string newText)
        {
            this._cell = cell;
            this._oldText = oldText;
            this._newText = newText;
        }
        #endregion Public Constructors

        #region Public Properties

        public GfxCell Cell
        {
            get
            {
                return this._cell;
            }
        }

        public string NewText
        {
            get
            {
                return this._newText;
            }
        }

        public string OldText
        {
            get
            {
                return this._oldText;
            }
        }
        #endregion Public Properties

        #region Private Fields

        GfxCell _cell;

        string _newText;

        string _oldText;
        #endregion Private Fields
    }
}
