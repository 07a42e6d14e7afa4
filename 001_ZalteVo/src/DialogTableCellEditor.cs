using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZalteVo
{
	/// <summary>
	/// Table cell editor that shows a text box with a button in the active cell.
	/// Derived classes specify what happens when the button is clicked.
	/// </summary>
	public abstract class DialogTableCellEditor : ITableCellEditor
	{
		protected DialogTableCellEditor()
		{
		}

		public object AcceptEdit( TableView tableView , int nRow , int nColumn , System.Windows.Forms.Control control )
		{
			// The control must be the TextBoxWithButton returned by BeginEdit.
			return ( (TextBoxWithButton) control ).TextBox.Text;
		}

		public System.Windows.Forms.Control BeginEdit( TableView tableView , int nRow , 
			int nColumn , ref bool bEditComplete )
		{
			TableCell activeCell = tableView.Cells[ nRow, nColumn ];
			TableColumnHeader columnHeader = tableView.Columns[ nColumn ];

			// Only cells holding a string are edited. For a missing cell or any other value, null
			// is returned and no editor appears.
			if( activeCell != null && activeCell.Value != null && activeCell.Value is string )
			{
				TextBoxWithButton control = new TextBoxWithButton();
				control.TextBox.BackColor = activeCell.BackColor;
				control.TextBox.BorderStyle = BorderStyle.Fixed3D;
				control.TextBox.Font = ( activeCell.Font != null ? activeCell.Font : tableView.Font );
				control.TextBox.ForeColor = activeCell.ForeColor;
				control.TextBox.Multiline = false;
				control.TextBox.ScrollBars = ScrollBars.None;
				control.TextBox.Text = ( string ) activeCell.Value;
				control.TextBox.TextAlign = columnHeader.TextAlign;
				// A fresh control and handler are made for each edit, so the handler runs only for
				// the control being edited.
				control.Button.Click += new EventHandler( OnButtonClick );

				// The whole text is selected so that typing replaces the old value.
				control.TextBox.SelectAll();
				return control;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Handle the button click event.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The event information.</param>
		private void OnButtonClick( object sender , EventArgs e )
		{
			// The sender is the button, and its Parent is taken as the TextBoxWithButton, so the
			// button must be a direct child of that control.
			TextBoxWithButton parent = (TextBoxWithButton)( (System.Windows.Forms.Control)sender ).Parent;
			HandleButtonClick( parent );
		}

		/// <summary>
		/// Derived classes must specify how to handle
		/// a click of the button of the editing control.
		/// </summary>
		/// <param name="control">The editing control whose button was clicked.</param>
		protected abstract void HandleButtonClick(TextBoxWithButton control );

		/// <summary>
		/// Gets value indicating whether a single click on the cell 
		/// will result in the cell invoking the editor.
		/// </summary>
		public bool OneClickEdit
		{
			get
			{
				return false;
			}
		}
	}
}
