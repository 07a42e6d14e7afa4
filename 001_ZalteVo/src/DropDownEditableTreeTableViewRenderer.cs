using System;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

using _3S.CoDeSys.Utilities;

namespace ZalteVo
{
    using System;
    using System.Drawing;

    
    /// <summary>
    /// Label renderer that displays a default entry text in place of the default value.
    /// </summary>
    public class DropDownEditableTreeTableViewRenderer : LabelTreeTableViewRenderer
    {
        private short _defaultValue;
        private string _stDefaultEnty;
        public DropDownEditableTreeTableViewRenderer( bool bPathEllipses, short DefaultValue, string stDefaultEntry  ) : base( bPathEllipses )
        {
            _defaultValue = DefaultValue;
            // Only the empty string is replaced by the built-in entry text; null is stored as
            // given.
            if( stDefaultEntry == string.Empty )
            {
                _stDefaultEnty = Strings.DropDown_StyleValue;
            }
            else
            {
                _stDefaultEnty = stDefaultEntry;
            }
        }

        /// <summary>
        /// Draws a data item by painting its background and its text (the result of a call to <see cref="ConvertToString"/>, or the default entry if it equals the default value).
        /// </summary>
        /// <param name="node">The node encompassing the item (cell).</param>
        /// <param name="nModelColumnIndex">The zero-based column from the underlying model.</param>
        /// <param name="g">The Graphics instance onto which the method paints.</param>
        public override void DrawCell( TreeTableViewNode node, int nModelColumnIndex, Graphics g )
        {
            if ( node == null )
            {
                throw new ArgumentNullException( "node" );
            }

            if ( g == null )
            {
                throw new ArgumentNullException( "g" );
            }

            TreeTableView view = node.View;
            if ( view == null )
            {
                throw new ArgumentException( "The node is not associated with a view." );
            }
			
            // convert the node's value to a string
            string stText = ConvertToString( node.CellValues[nModelColumnIndex] );
            // For null text nothing is drawn, including the background.
            if ( stText != null )
            {
                // eliminate newlines so the text doesn't wrap to the next line
                stText = stText.Replace( "\r\n", "  " ).Replace( "\r", "  " ).Replace( "\n", "  " );

                // draw the text (with appropriate formatting including trimming) in the column's rendering box
                StringFormat stringFormat = GetStringFormat( view, nModelColumnIndex );
                Rectangle rect = node.GetBounds( nModelColumnIndex, CellBoundsPortion.CellLabel );
                // stagger the start of the string by 2 points
                rect.X += 2;
                rect.Width -= 2;

                // fill the background
                using ( Brush backColorBrush = GetBackColorBrush( node, nModelColumnIndex ) )
                {
                    g.FillRectangle( backColorBrush, rect );
                }
				
                // The test compares converted text, not values. With a default of 0, any value
                // whose text is "0" is shown as the default entry.
                if( stText.Equals(_defaultValue.ToString()))
                {
                    stText = _stDefaultEnty;
                }

                using ( Brush foreColorBrush = GetForeColorBrush( node, nModelColumnIndex ) )
                {
                    using ( Font font = new Font( view.Font, GetFontStyle( node, nModelColumnIndex ) ) )
                    {						
                        g.DrawString( stText, font, foreColorBrush, (RectangleF)rect, stringFormat );
                    }
                }
            }
        }
    }
}
