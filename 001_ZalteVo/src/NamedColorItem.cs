/*
 * Read-only IColorItem that copies the colour and both names out of a named-colour array once, at
 * construction. Later changes made to that array through NamedColorHelper setters therefore do not
 * reach this item.
 */
using System;

namespace ZalteVo
{
    class NamedColorItem : IColorItem
    {
        #region Fields

        private System.Drawing.Color _color;
        private String _stCanonicalName;
        private String _stLocalizedName;

        #endregion

        #region Constructor

        public NamedColorItem(Object[] colorAndNames)
        {
            if (colorAndNames == null)
            {
                throw new ArgumentNullException("colorAndNames");
            }
            // Arrays of three or more elements pass this check, but the helper getters below
            // accept only exactly three elements of the right types and throw ArgumentException
            // otherwise.
            if (colorAndNames.Length < 3)
            {
                throw new ArgumentException("colorAndNames", "Unexpected size of describing array");
            }
            _color = NamedColorHelper.GetColor(colorAndNames);
            _stCanonicalName = NamedColorHelper.GetCanonicalName(colorAndNames);
            _stLocalizedName = NamedColorHelper.GetLocalizedName(colorAndNames);
        }

        #endregion

        #region IColorItem Members

        /// <summary>
        /// Non-localized name of this color.
        /// </summary>
        public String CanonicalName
        {
            get
            {
                return _stCanonicalName;
            }
        }

        /// <summary>
        /// Gets the color represented by this item.
        /// </summary>
        public System.Drawing.Color Color
        {
            get
            {
                return _color;
            }
        }

        /// <summary>
        /// Gets the display name (which might be localized) of this color.
        /// </summary>
        public String Name
        {
            get
            {
                return _stLocalizedName;
            }
        }

        #endregion
    }
}
