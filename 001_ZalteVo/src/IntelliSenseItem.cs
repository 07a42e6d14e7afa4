/*
 * One completion entry: an icon, a main text, an optional decoration, the text to insert, a
 * description and optional filter scopes. Entries sort by main text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZalteVo
{
    public class IntelliSenseItem: IComparable
    {
        #region Public property
        public Icon Icon
        {
            get
            {
                return _icon;
            }
        }

        public String MainText
        {
            get
            {
                return _mainText;
            }
        }

        public String DecorationText
        {
            get
            {
                return _decorationText;
            }
        }

        public String InsertionText
        {
            get
            {
                return _insertionText;
            }
        }

        public String Description
        {
            get
            {
                return _description;
            }
        }

        /// <summary>
        /// Array of String representing the scope of the IntelliSense item. This
        /// is an occasion for client to filter the items they want to display
        /// regarding the context. This argument can be null and can contains as
        /// many String as required.
        /// </summary>
        public String[] FilterScopes
        {
            // Returns the stored array itself, which may be null.
            get
            {
                return _filterScope;
            }
        }
        #endregion

        #region Construction
        public IntelliSenseItem(Icon icon, String mainText, String decorationText,
            String insertionText, String description, String[] filterScope)
        {
            _icon = icon;
            _mainText = mainText;
            _decorationText = decorationText;
            _insertionText = insertionText;
            _description = description;
            _filterScope = filterScope;
        }
        /// <summary>
        /// Uses the main text as the insertion text, with no decoration and no filter scopes.
        /// </summary>
        public IntelliSenseItem(Icon icon, String mainText, String description)
            : this(icon, mainText, null, mainText, description, null)
        {
        }

        /// <summary>
        /// Leaves FilterScopes null.
        /// </summary>
        public IntelliSenseItem(Icon icon, String mainText,
            String decorationText, String insertionText, String description)
        {
            _icon = icon;
            _mainText = mainText;
            _decorationText = decorationText;
            _insertionText = insertionText;
            _description = description;
        }

        #endregion

        #region Comparaison
        /// <summary>
        /// Compare function
        /// </summary>
        /// <param name="obj">Item to compare with</param>
        /// <returns></returns>
        public virtual int CompareTo(object obj)
        {
            // A null main text counts as empty, so such entries sort before all others. obj must
            // be an IntelliSenseItem: another type throws InvalidCastException, and null throws
            // NullReferenceException. The comparison is String.CompareTo, which is
            // culture-sensitive.
            String stThis = this.MainText != null ? 
                this.MainText : String.Empty;
            String stOther = ((IntelliSenseItem)(obj)).MainText != null ?
                ((IntelliSenseItem)(obj)).MainText : String.Empty;

            return (stThis.CompareTo(stOther));
        }
        #endregion

        #region Private variables
        private Icon _icon;
        private String _mainText;
        private String _decorationText;
        private String _insertionText;
        private String _description;
        private String [] _filterScope;
        #endregion

    }
}
