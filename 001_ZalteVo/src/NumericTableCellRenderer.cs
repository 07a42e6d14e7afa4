/*
 * Shows Decimal cell values as text using Decimal.ToString with the format string given at
 * construction, with alignment handled by the base renderer.
 */
using System;
using System.Windows.Forms;

namespace ZalteVo
{
    public class NumericTableCellRenderer : StringBaseTableCellRenderer
    {
        #region Construction

        public NumericTableCellRenderer(String stFormat, HorizontalAlignment alignment)
            : base(alignment)
        {
            _stFormat = stFormat;
        }

        #endregion

        #region Impl.

        /// <summary>
        /// The unboxing cast requires a boxed Decimal; for example, format "N2" renders 1234.5 as
        /// "1,234.50" under an English culture.
        /// </summary>
        protected override string ConvertValue(object value)
        {
            return ((Decimal)value).ToString(_stFormat);
        }

        #endregion

        #region Fields

        private string _stFormat;

        #endregion
    }
}
