/*
 * Carries the direction, field id and selection mode that go with an event handing focus on from
 * one field to another. Each value is a plain read/write property over a private field.
 */
using System;

namespace ZalteVo
{
    class CedeFocusEventArgs :  EventArgs
    {
        
        /// <summary>
        /// Each field keeps its type's default until a sender assigns it. The setters take any
        /// value without checks.
        /// </summary>
        private Direction      _direction;
        private int            _fieldId;
        private SelectionMode  _selection;


        #region ##### The Gets and Sets #####

        public Direction Direction
        {
            get
            {
                return this._direction;
            }
            set
            {
                this._direction = value;
            }
        }

        public int FieldId
        {
            get
            {
                return this._fieldId;
            }
            set
            {
                this._fieldId = value;
            }
        }

        public SelectionMode Selection
        {
            get
            {
                return _selection;
            }
            set
            {
                this._selection = value;
            }
        }
          #endregion		
    }
}
