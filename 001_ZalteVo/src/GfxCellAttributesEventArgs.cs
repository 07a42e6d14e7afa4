/*
 * Immutable payload for GfxCellAttributes.Changed that carries the attribute set, the key that
 * changed, and its effective value before and after the change.
 */
using System;

namespace ZalteVo
{
    public class GfxCellAttributesEventArgs : EventArgs
    {
        #region Public Constructors

        /// <summary>
        /// Values are stored as given; GfxCellAttributes passes the results of its one-argument
        /// indexer, so a value is null wherever the key was undefined, as NewValue is after a
        /// Reset.
        /// </summary>
        public GfxCellAttributesEventArgs(
            GfxCellAttributes attrs, object attribute, 
            object oldValue, object newValue)
        {
            this._attrs = attrs;
            this._attribute = attribute;
            this._oldValue = oldValue;
            this._newValue = newValue;
        }
        #endregion Public Constructors

        #region Public Properties

        public object Attribute
        {
            get
            {
                return this._attribute;
            }
        }

        public GfxCellAttributes Attrs
        {
            get
            {
                return _attrs;
            }
        }

        public object NewValue
        {
            get
            {
                return this._newValue;
            }
        }

        public object OldValue
        {
            get
            {
                return this._oldValue;
            }
        }
        #endregion Public Properties

        #region Private Fields

        object _attribute;

        GfxCellAttributes _attrs;

        object _newValue;

        object _oldValue;
        #endregion Private Fields
    }
}
