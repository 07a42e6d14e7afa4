/*
 * Edits an opacity value in a tree-table cell through a ColorAlphaControl placed over the cell's
 * editable bounds and drawn with a fixed base colour. Each change in the control is written
 * straight to the model node, as ImmediateUpdate announces, and AcceptEdit returns the control's
 * value at the end. Position offsets are not used: the getter returns 0 and the setter does
 * nothing.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace ZalteVo
{
	public class OpacityValueTreeTableViewEditor : ITreeTableViewEditor3, ITreeTableViewEditor2, ITreeTableViewEditor
	{
		#region Declares

		/// <summary>
		/// Links one control to one cell: on each ValueChanged it writes the control's value to the
		/// node's model column.
		/// </summary>
		private class ImmediateModification
		{
			#region Fields

			private int _columnIndex;
			private TreeTableViewNode _viewNode;

			#endregion

			#region Construction and Destruction

			internal ImmediateModification(TreeTableViewNode viewNode, int columnIndex, ColorAlphaControl control)
			{
				_viewNode = viewNode;
				_columnIndex = columnIndex;
				// The control's event list references this object, which keeps it alive as long as
				// the control.
				control.ValueChanged += OnValueChanged;
			}
			#endregion

			#region Event handlers implementations

			private void OnValueChanged(object sender, EventArgs e)
			{
				ColorAlphaControl alpha = sender as ColorAlphaControl;
				System.Diagnostics.Debug.Assert(alpha != null, "alpha != null");
				System.Diagnostics.Debug.Assert(_viewNode.View != null, "Node does no longer belong to a TreeTableView");
				// Goes through the view's model node, so the value reaches the model and not just
				// the displayed node.
				_viewNode.View.GetModelNode(_viewNode).SetValue(_columnIndex, alpha.Value);
			}
			#endregion

		}

		#endregion

		#region Fields

		private Color _color;

		#endregion

		#region Construction and destruction

		public OpacityValueTreeTableViewEditor(uint uiColor)
		{ 
			// Takes 0xRRGGBB and ignores the top byte; for example, 0x336699 gives red 51, green
			// 102 and blue 153, with alpha always 255.
			int nRed = (int)(uiColor & (uint)0xff0000) >> 16;
			int nGreen = (int)(uiColor & (uint)0xff00) >> 8;
			int nBlue = (int)(uiColor & (uint)0xff);
			_color = Color.FromArgb(255, nRed, nGreen, nBlue);
		}

		#endregion

		#region ITreeTableViewEditor3 Members

		public object AcceptEdit(TreeTableViewNode node, System.Windows.Forms.Control control)
		{
			// Expects the control from BeginEdit; any other control type fails the cast.
			return ((ColorAlphaControl)control).Value;
		}

		public System.Windows.Forms.Control BeginEdit(TreeTableViewNode node, int nModelColumnIndex, char cImmediate, ref bool bEditComplete)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			if (node.View == null)
			{
				throw new ArgumentException("The node is not associated with a view.");
			}
			object opacityValue = node.CellValues[nModelColumnIndex];

			// Create control
			ColorAlphaControl control = new ColorAlphaControl();
			control.Initialize(node.GetBounds(nModelColumnIndex, CellBoundsPortion.Editable), opacityValue, _color);

			// Create immediate modification
			new ImmediateModification(node, nModelColumnIndex, control);

			return control;
		}

		public long GetPositionOffset(Control control)
		{
			return 0L;
		}

		public bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
		{
			return false;
		}

		public void SetPositionOffset(long lPositionOffset, Control control)
		{
		}

		public bool ImmediateUpdate
		{
			get
			{
				return true;
			}
		}

		#endregion
	}
}
