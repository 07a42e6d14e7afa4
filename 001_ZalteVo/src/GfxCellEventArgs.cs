/*
 * Event payload naming one cell; GfxCellCollection creates one for each cell it attaches or
 * detaches and passes it to the owner's RaiseCellAdded or RaiseCellRemoved.
 */
using System;

namespace ZalteVo
{
    public class GfxCellEventArgs : EventArgs
    {
        #region Public Constructors

        public GfxCellEventArgs(GfxCell cell)
        {
            _cell = cell;
        }
        #endregion Public Constructors

        #region Public Properties

        public GfxCell Cell { get { return _cell; } }
        #endregion Public Properties

        #region Private Fields

        GfxCell _cell;
        #endregion Private Fields
    }
}
