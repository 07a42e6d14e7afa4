/*
 * Cell editor offering an editable drop-down of fixed choices for string cells; the choices are
 * copied at construction, so later changes to the passed collection do not reach the editor, and
 * the typed or picked text becomes the new value.
 */
using System;
using System.Collections.Specialized;
using System.Windows.Forms;

namespace ZalteVo
{
	public class EditableChoiceTableCellEditor : ITableCellEditor
	{
		private StringCollection _itemList = new StringCollection();
		private bool _bSorted;

		public EditableChoiceTableCellEditor( System.Collections.ICollection itemList , bool bSorted )
		{
			// Each item is cast to string, so a collection holding any other type throws here.
			foreach ( string stItem in itemList )
			{
				_itemList.Add( stItem );
			}
			_bSorted = bSorted;
		}

		public object AcceptEdit( TableView tableView , int nRow , int nColumn , Control control )
		{
			return control.Text;
		}

		public Control BeginEdit( TableView tableView , int nRow , int nColumn , ref bool bEditComplete )
		{
			TableCell cell = tableView.Cells[ nRow, nColumn ];
			// Missing cells, null values and non-string values get no editor: null is returned.
			if( cell == null || cell.Value == null || !( cell.Value is string ) )
			{
				return null;
			}
			else
			{
				ComboBox control = new ComboBox();
				foreach( string stItem in _itemList )
				{
					control.Items.Add( stItem );
				}

				control.BackColor = cell.BackColor;
				control.DropDownStyle = ComboBoxStyle.DropDown;
				control.Font = ( cell.Font != null ? cell.Font : tableView.Font );
				control.ForeColor = cell.ForeColor;
				control.IntegralHeight = true;
				control.SelectedText = ( string ) cell.Value;
				// Sorted is applied after the items are added, so the combo box reorders them
				// itself.
				control.Sorted = _bSorted;
				control.Text = ( string ) cell.Value;
				return control;
			}
		}

		public string[] Items
		{
			get
			{
				// Returns a copy, so callers cannot change the editor's choices.
				string[] ret = new string[ _itemList.Count ];
				_itemList.CopyTo( ret, 0 );
				return ret;
			}
		}

		public bool OneClickEdit
		{
			get
			{
				return false;
			}
		}

		public bool Sorted
		{
			get
			{
				return _bSorted;
			}
		}
	}
}
