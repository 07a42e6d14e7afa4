/*
 * Edits Decimal table cells with a NumericUpDown whose range, step, decimal places and hexadecimal
 * mode are fixed at construction. BeginEdit builds the control styled after the cell and its
 * column. AcceptEdit reads the control's Value back, so it expects the control that BeginEdit
 * returned.
 */
using System;
using System.Windows.Forms;

namespace ZalteVo
{
    public class NumericTableCellEditor : ITableCellEditor
    {
        #region Construction

        public NumericTableCellEditor(Decimal decMinimum, Decimal decMaximum, Decimal decIncrement, int nDecimalPlaces,
            bool bHexadecimal)
        {
            _decMinimum = decMinimum;
            _decMaximum = decMaximum;
            _decIncrement = decIncrement;
            _nDecimalPlaces = nDecimalPlaces;
            _bHexadecimal = bHexadecimal;
        }

        #endregion

        #region ITableCellEditor Members

        /// <summary>
        /// The cast throws InvalidCastException if the control is not a NumericUpDown.
        /// </summary>
        public object AcceptEdit(TableView tableView, int nRow, int nColumn, Control control)
        {
            return ((NumericUpDown)control).Value;
        }

        public Control BeginEdit(TableView tableView, int nRow, int nColumn, ref bool bEditComplete)
        {
            TableCell cell = tableView.Cells[nRow, nColumn];
            TableColumnHeader columnHeader = tableView.Columns[nColumn];
            // Cells that are empty or hold a non-Decimal value get no editor, and null is
            // returned.
            if (cell != null && cell.Value != null && cell.Value is Decimal)
            {
                // Properties are assigned in the order written, so Minimum and Maximum are in
                // place before Value; a cell value outside that range makes NumericUpDown throw
                // ArgumentOutOfRangeException.
                NumericUpDown ctrl = new NumericUpDown
                {
                    BackColor = cell.BackColor,
                    BorderStyle = BorderStyle.Fixed3D,
                    Font = cell.Font != null ? cell.Font : tableView.Font,
                    ForeColor = cell.ForeColor,
                    // Mono's NumericUpDown puts right-aligned text under its spin buttons.
                    TextAlign = columnHeader.TextAlign == HorizontalAlignment.Right && Type.GetType("Mono.Runtime") != null
                        ? HorizontalAlignment.Left : columnHeader.TextAlign,
                    Minimum = _decMinimum,
                    Maximum = _decMaximum,
                    Increment = _decIncrement,
                    DecimalPlaces = _nDecimalPlaces,
                    Hexadecimal = _bHexadecimal,
                    Value = (Decimal)cell.Value
                };
                return ctrl;
            }
            return null;
        }

        /// <summary>
        /// Editing takes more than a single click.
        /// </summary>
        public bool OneClickEdit
        {
            get
            {
                return false;
            }
        }

        #endregion

        #region Fields

        private decimal _decIncrement;
        private decimal _decMaximum;
        private decimal _decMinimum;
        private bool _bHexadecimal;
        private int _nDecimalPlaces;

        #endregion
    }
}
