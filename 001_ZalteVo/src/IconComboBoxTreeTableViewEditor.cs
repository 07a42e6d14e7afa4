using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using _3S.CoDeSys.Utilities;
using UT;

namespace ZalteVo
{
	/// <summary>
	/// A helper class for allowing the user to edit a value in the list view control directly using a IconComboBox
	/// </summary>
	public class IconComboBoxTreeTableViewEditor : ITreeTableViewEditor
	{
		#region Fields (1)


		/// <summary>
		/// The items in the combo box
		/// </summary>
		private IconComboBoxItem[] _items;

		#endregion Fields

		#region Constructors (1)

		public IconComboBoxTreeTableViewEditor( IEnumerable<IconComboBoxItem> comboBoxItems )
		{
			if (comboBoxItems == null)
			{
				throw new ArgumentNullException("comboBoxItems");
			}

			// The items are copied once; every editor combo created later shares these same item
			// instances.
			_items = Fun.ToArr(comboBoxItems);
		}

		#endregion Constructors

		#region Methods (9)

		/// <summary>
		/// Accepts the edit.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <param name="control">The control.</param>
		/// <returns></returns>
		public object AcceptEdit( TreeTableViewNode node, Control control )
		{
			object returnValue = null;

			if( control is IconComboBox )
			{
				var combo = (IconComboBox)control;
				if ( combo.SelectedItem is IconComboBoxItem )
				{
					// The committed value is the selected item's Tag, not the item. Null comes
					// back when nothing is selected or the control is another type.
					returnValue = ((IconComboBoxItem)combo.SelectedItem).Tag;
				}
			}

			return returnValue;
		}

		/// <summary>
		/// Begins edit mode for the specified cell.
		/// </summary>
		/// <param name="node"></param>
		/// <param name="nModelColumnIndex"></param>
		/// <param name="cImmediate"></param>
		/// <param name="bEditComplete"></param>
		/// <returns></returns>
		public virtual Control BeginEdit(TreeTableViewNode node, int nModelColumnIndex, char cImmediate, ref bool bEditComplete)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}

			var view = node.View;

			if( view == null )
			{
				throw new ArgumentException("The node is not associated with a view.");
			}

			return BeginEdit(
				node.CellValues[nModelColumnIndex],
				node.GetBounds(nModelColumnIndex, CellBoundsPortion.Editable),
				view.BackColor,
				view.ForeColor,
				view.Font,
				nModelColumnIndex,
				cImmediate,
				ref bEditComplete );
		}

		/// <summary>
		/// Begins edit mode for the specified list view item and the specified value (Overloaded method).
		/// </summary>
		/// <param name="value">The object to be edited.</param>
		/// <param name="bounds">The bounds of the cell, in client coordinates.</param>
		/// <param name="backColor">The back color to use.</param>
		/// <param name="foreColor">The fore color to use.</param>
		/// <param name="font">The font to use.</param>
		/// <param name="nColumnIndex">The index of the column that will be edited.</param>
		/// <param name="cImmediate"></param>
		/// <param name="bEditComplete"></param>
		public virtual Control BeginEdit(object value, Rectangle bounds, Color backColor, Color foreColor, Font font, int nColumnIndex, char cImmediate, ref bool bEditComplete)
		{
			var combo = new IconComboBox { DropDownStyle = ComboBoxStyle.DropDownList };

			// A DropDownList style only allows choosing one of the given items, with no free text.
			combo.Items.AddRange(_items);

			combo.BackColor = backColor;
			combo.Bounds = bounds;
			combo.Font = font;
			combo.ForeColor = foreColor;

			// true to scale the size of the combo box to show an integral number of items; false to display a partial item
			combo.IntegralHeight = true;

			// Set the selection in the combo box to the item that is represented in the listview item
			combo.SelectedIndex = GetIndexToSelect(value);

			return combo;
		}

		/// <summary>
		/// Gets the index to select in the combo box given a cell's value
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public virtual int GetIndexToSelect(object value)
		{
			// Matches the cell value against the items by Equals, then against the items' Tags.
			// A value that matches neither gives -1, which leaves the combo with no selection.
			int index = Array.IndexOf(_items, value);
			for (int i = 0; index < 0 && i < _items.Length; i++)
			{
				if (_items[i] != null && Equals(_items[i].Tag, value))
				{
					index = i;
				}
			}
			return index;
		}

		/// <summary>
		/// Returns whether the cell is edited with a single click; this editor never is.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <param name="nColumnIndex">The column index.</param>
		/// <returns></returns>
		public bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
		{
			return false;
		}

		#endregion Methods

		#region Properties (1)

		/// <summary>
		/// Gets or sets the items.
		/// </summary>
		/// <value>The items.</value>
		protected IconComboBoxItem[] Items
		{
			get { return _items; }
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("Items");
				}
				_items = value;
			}
		}

		#endregion Properties
	}
}
