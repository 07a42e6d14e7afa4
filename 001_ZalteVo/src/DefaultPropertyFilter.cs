using System;

namespace ZalteVo
{
    /// <summary>
    /// A concrete implementation of the IPropertyFilter, also used
    /// by the PropertiesView by default.
    /// Can filter nodes by category.
    /// </summary>
    public class DefaultPropertyFilter : IPropertyFilter
    {
        #region private fields

        private string _stCategory = "";

        #endregion

        #region public methods

        public PropertyFilterType Filter(IPropertyNode node)
        {
            // An empty category shows everything; otherwise a node is shown only if one of its
            // '|'-separated categories matches exactly, case-sensitive.
            if (_stCategory == "")
                return PropertyFilterType.SHOW;
            if (!String.IsNullOrEmpty(node.PropertyItem.Category))
            {
                char[] cSeparator = { '|' };
                String[] stCategories = node.PropertyItem.Category.Split(cSeparator);

                for (int i = 0; i < stCategories.Length; ++i)
                    if (stCategories[i].Equals(_stCategory))
                        return PropertyFilterType.SHOW;
            }
            return PropertyFilterType.HIDE;
        }

        #endregion

        #region public properties

        /// <summary>
        /// Nodes will be filtered by category
        /// </summary>
        public string SortByCategory
        {
            get { return _stCategory; }
            set { _stCategory = value; }
        }

        #endregion
    }
}
