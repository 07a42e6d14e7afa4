/*
 * Draws a table cell as a single line of text: background, optional focus frame, then the value
 * turned into a string by the subclass's ConvertValue. The text is aligned and trimmed by one
 * StringFormat shared across draws. Errors from conversion or drawing are shown in the cell in
 * red.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

namespace ZalteVo
{
	public abstract class StringBaseTableCellRenderer : BaseTableCellRenderer
	{
        #region Construction and Destruction

        public StringBaseTableCellRenderer(HorizontalAlignment alignment) 
            : base()
        {
            // Init StringFormat
            switch (alignment)
            {
                case HorizontalAlignment.Right:
                    _format.Alignment = StringAlignment.Far;
                    break;
                case HorizontalAlignment.Center:
                    _format.Alignment = StringAlignment.Center;
                    break;
                default:
                    _format.Alignment = StringAlignment.Near;
                    break;
            }
            // No hotkey prefix, so an ampersand in a value is drawn as it is; long text is cut
            // with an ellipsis and centred vertically.
            _format.HotkeyPrefix = HotkeyPrefix.None;
            _format.LineAlignment = StringAlignment.Center;
            _format.Trimming = StringTrimming.EllipsisCharacter;
        }

        #endregion
        
        #region Overridden members

        public override void Draw(Graphics g, TableView tableView, int nRow, int nColumn)
        {
            TableCell cell = tableView.Cells[nRow, nColumn];
            Rectangle rtBounds = tableView.GetCellBounds(nRow, nColumn);

            // A missing cell paints nothing, not even the background.
            if (cell != null)
            {
                object cellValue = cell.Value;

                Font cellFont = cell.Font;

                Brush foreBrush = new SolidBrush(cell.ForeColor);
                Brush backBrush = GetBackBrush(tableView, nRow, nColumn);

                Pen focusPen = GetFocusPen(tableView, nRow, nColumn);

                if (cellFont == null)
                {
                    cellFont = tableView.Font;
                }

                g.FillRectangle(backBrush, rtBounds);

                if (focusPen != null)
                {
                    // Inset by one pixel so the frame's right and bottom edges stay inside the
                    // cell.
                    g.DrawRectangle(focusPen, rtBounds.X, rtBounds.Y, 
                        rtBounds.Width - 1, rtBounds.Height - 1);
                }

                if (cellValue != null)
                {
                    try
                    {
                        string stValue = this.ConvertValue(cellValue);

                        g.DrawString(stValue, cellFont,	foreBrush, rtBounds, _format);
                    }
                    catch(Exception ex)
                    {
                        // The exception message replaces the value, so one bad cell does not stop
                        // the table from painting.
                        g.DrawString(ex.Message, cellFont, Brushes.Red, rtBounds, _format);
                    }
                }

                // Only foreBrush is created here, so only it is disposed here.
                foreBrush.Dispose();
            }
        }

        #endregion

        #region Methods

        protected abstract string ConvertValue(object value);

        #endregion

        #region Fields

        /// <summary>
        /// A copy of GenericTypographic, so the constructor's settings do not touch the shared
        /// instance.
        /// </summary>
        private StringFormat _format = new StringFormat(StringFormat.GenericTypographic);

        #endregion
    }
}
