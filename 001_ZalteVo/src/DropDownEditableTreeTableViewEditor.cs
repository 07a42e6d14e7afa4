using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace ZalteVo
{
    /// <summary>
    /// TreeTableViewEditor that uses an editable drop-down combo box control
    /// offering a default entry.
    /// </summary>
    /// <seealso cref="ITreeTableViewEditor"/>
    /// <seealso cref="TreeTableView"/>
	public class DropDownEditableTreeTableViewEditor : ITreeTableViewEditor
	{
			
		private short _defaultValue;
		private string _sDefaultValue;

		public DropDownEditableTreeTableViewEditor( short iDefault, string sDefault )
		{
			_defaultValue = iDefault;
			// Only the empty string is replaced by the built-in entry text; null is stored as
			// given.
			if( sDefault == string.Empty )
			{
				_sDefaultValue = Strings.DropDown_StyleValue;
			}
			else
			{
				_sDefaultValue = sDefault;
			}
		}

		#region ITreeTableViewEditor Members

		/// <summary>
		/// Given a data item's position and a reference to its containing control,
		/// get its value.
		/// </summary>
		/// <param name="node">The node presented as a row of data.</param>
		/// <param name="control">A control provided from a call to BeginEdit.</param>
		/// <returns>The default value if the default entry was selected, otherwise the converted text.</returns>
		public virtual object AcceptEdit( TreeTableViewNode node, Control control )
		{
			// The list holds only the default entry, so any selection means it was picked, and the
			// short default value is returned instead of its display text.
			if(((ComboBox)control).SelectedIndex != -1 || control.Text.Length == 0)
			{
				return _defaultValue;
			}
			else if ( control.Tag is Type )
			{
				// Typed text is converted back to the type of the value that was being edited,
				// which BeginEdit stored in Tag.
				return ConvertFromString( control.Text, (Type)control.Tag );
			}
	
			return null;
		}

		/// <summary>
		/// Creates an editable combo box positioned over the data item, containing
		/// the default entry and showing the current value unless it is the default value.
		/// </summary>
		/// <param name="node">The node displaying the cell for which editing is required.</param>
		/// <param name="nModelColumnIndex">The column from the data model.</param>
		/// <param name="cImmediate">The character that activated editing, if any.</param>
		/// <param name="bEditComplete"></param>
		/// <returns>A control that works as a data item editor.</returns>
		public Control BeginEdit( TreeTableViewNode node, int nModelColumnIndex, char cImmediate, ref bool bEditComplete )
		{
			if ( node == null )
			{
				throw new ArgumentNullException( "node" );
			}

			TreeTableView view = node.View;
			if ( view == null )
			{
				throw new ArgumentException( "The node is not associated with a view." );
			}

			// determine the current value of the column
			object value = node.CellValues[nModelColumnIndex];
			// create the editing control and configure it to look as much
			// like the cell as possible, preserving its absolute location
			ComboBox control = new ComboBox();
			control.BackColor = view.BackColor;
			control.Bounds = node.GetBounds( nModelColumnIndex, CellBoundsPortion.Editable );
			control.Font = view.Font;
			control.ForeColor = view.ForeColor;
			control.DropDownStyle = ComboBoxStyle.DropDown;
			// The default entry is the only item in the list; any other value must be typed.
			control.Items.Add( _sDefaultValue );

			// The cell value is unboxed as a short, so this editor fits only columns holding short
			// values. A cell at the default value opens with an empty text box instead of its
			// number.
			if( (short)value != _defaultValue )
			{
				control.Text = value.ToString();
			}
			else
			{
				control.Text = string.Empty;
			}

			// AcceptEdit reads this type to convert the typed text back.
			control.Tag = ( value != null ? value.GetType() : null );

			return control;
		}

        protected virtual object ConvertFromString(string stText, Type type)
        {
            if ( stText != null )
            {
                // A converter that cannot parse the text throws from ConvertFromString instead of
                // returning null.
                TypeConverter converter = TypeDescriptor.GetConverter( type );
                if ( converter != null && converter.CanConvertFrom( typeof (string) ) )
                {
                    return converter.ConvertFromString( stText );
                }
            }

            return null;
        }

        /// <summary>
        /// Returns a value indicating whether the TreeTableViewEditor supports the user
        /// editing data items after only a single click.
        /// </summary>
        /// <returns>false - The TreeTableViewEditor does not support single-click editing.</returns>
        public bool OneClickEdit( TreeTableViewNode node, int nColumnIndex )
        {
			return false;
        }
		#endregion
	}
}
