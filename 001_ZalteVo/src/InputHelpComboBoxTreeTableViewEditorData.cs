/*
 * An immutable pair of the text offered in the input-help combo box and the tag that AcceptEdit
 * returns for it.
 */
using System;

namespace ZalteVo
{
    public class InputHelpComboBoxTreeTableViewEditorData
    {
        #region construction
        /// <summary>
        /// The text is required and throws when null; the tag may be null.
        /// </summary>
        public InputHelpComboBoxTreeTableViewEditorData(
            String stText, Object tag)
        {
            if (stText == null)
            {
                throw new ArgumentNullException("stText");
            }
            _stText = stText;
            _tag = tag;
        }
        #endregion

        #region fields
        private String _stText;
        private Object _tag;
        #endregion

        #region properties
        public object Tag
        {
            get { return _tag; }
        }

        public string Text
        {
            get { return _stText; }
        }
        #endregion
    }
}
