using System;

namespace ZalteVo
{
    /// <summary>
    /// Carries the id and new text of a changed field; both are settable, so handlers can change
    /// them.
    /// </summary>
    public class FieldChangedEventArgs : EventArgs
    {
        private int _fieldId;
        private string _text;

        /// <summary>
        /// The id of the changed field
        /// </summary>
        public int FieldId
        {
            get
            {
                return _fieldId;
            }
            set
            {
                _fieldId = value;
            }
        }

        /// <summary>
        /// The new text of the changed field
        /// </summary>
        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                _text = value;
            }
        }
    }
}
