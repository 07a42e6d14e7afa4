/*
 * Exposes one cell of a node to UI Automation as a grid item, with a value and, for checkbox
 * columns, toggle support. The constructor looks up the column's renderer from the view's model
 * and registers fixed properties; this object itself answers the pattern requests it supports.
 * Reads come from the node's CellValues or from a JSON description built by TreeTableViewCellInfo.
 * Writes go through the view's model node via SetValue.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Provider;
using ZalteVo.Common;
using Newtonsoft.Json;

namespace ZalteVo
{
	//docs: http://msdn.microsoft.com/en-us/library/windows/desktop/ee671614(v=vs.85).aspx#UIA_in_us_templates
	//docs further (item 2.2.2.3.2.4.1, p.64): http://msdn.microsoft.com/en-us/library/cc313091
	internal class TreeTableViewCellUiaProvider : AbstractSimpleProvider, IGridItemProvider, IValueProvider, IToggleProvider
	{
		private int _nColumn;
		private TreeTableViewNode _node;
		private AbstractSimpleProvider _parent;
		private ITreeTableViewRenderer _renderer;

		public TreeTableViewCellUiaProvider(AbstractSimpleProvider parent, TreeTableViewNode node, int nColumn)
		{
			_node = node;
			_parent = parent;
			_nColumn = nColumn;
			var des = _node.View.Model;
			if (des != null)
			{
				_renderer = des.GetColumnRenderer(nColumn);
			}
			
			AddStaticProperty(AutomationElementIdentifiers.ControlTypeProperty.Id, ControlType.Custom.Id);
			AddStaticProperty(AutomationElementIdentifiers.ClassNameProperty.Id, "Cell");
			AddStaticProperty(AutomationElementIdentifiers.LocalizedControlTypeProperty.Id, "cell");
			// The automation id is "row:column", where row is the node's index among its siblings,
			// e.g. "2:0" for the third child in the first column.
			AddStaticProperty(AutomationElementIdentifiers.AutomationIdProperty.Id, string.Format("{0}:{1}", _node.Index, nColumn));
			AddStaticProperty(AutomationElementIdentifiers.IsKeyboardFocusableProperty.Id, true);
			AddStaticProperty(AutomationElementIdentifiers.IsControlElementProperty.Id, true);
			AddStaticProperty(AutomationElementIdentifiers.IsContentElementProperty.Id, true);
			AddStaticProperty(AutomationElementIdentifiers.IsEnabledProperty.Id, true);
			
			AddStaticProperty(AutomationElementIdentifiers.IsGridItemPatternAvailableProperty.Id, true);
			AddStaticProperty(AutomationElementIdentifiers.IsValuePatternAvailableProperty.Id, true);
		}

		public override object GetPatternProvider(int patternId)
		{
			// Toggle is offered only when the column renders a checkbox, because ToggleState
			// throws for any other renderer.
			if (patternId == GridItemPatternIdentifiers.Pattern.Id)
				return this;
			else if (patternId == ValuePatternIdentifiers.Pattern.Id)
				return this;
			else if (patternId == TogglePatternIdentifiers.Pattern.Id && _renderer is CheckBoxTreeTableViewRenderer)
				return this;
			
			return base.GetPatternProvider(patternId);
		}
		
		public void SetValue(string value)
		{
			if (this.IsReadOnly)
				throw new ApplicationException("Cell is readonly");
			
			// Only label columns accept text; other cell types are rejected even when the column
			// is editable.
			if (!(_renderer is LabelTreeTableViewRenderer))
				throw new NotSupportedException("Cell type unsupported, cannot change text");
			
			// The write goes to the model node behind this view node, not to CellValues directly;
			// if the view returns no model node, the call does nothing.
			var node = _node.View.GetModelNode(_node);
			if (node != null)
			{
				node.SetValue(_nColumn, value);
			}
		}
		
		public void Toggle()
		{
			ToggleState tgl = this.ToggleState;
			var node = _node.View.GetModelNode(_node);
			if (node != null)
			{
				// Flips the current state: On writes false and Off writes true, and the model then
				// updates the cell.
				node.SetValue(_nColumn, tgl == ToggleState.On ? false : true);
			}
		}
		
		#region grid Item
		public int Column
		{
			get { return _nColumn; }
		}

		public int ColumnSpan
		{
			get { return 1; }
		}

		public IRawElementProviderSimple ContainingGrid
		{
			get { return _parent; }
		}

		public bool IsReadOnly
		{
			get { return ! _node.View.GetModelNode(_node).IsEditable(_nColumn); }
		}

		public int Row
		{
			// Position within the sibling collection, not a flat row number across the tree; -1
			// when the node has no owner.
			get { return _node.Index; }
		}

		public int RowSpan
		{
			get { return 1; }
		}
		#endregion grid Item

		#region Toggle
		public ToggleState ToggleState
		{
			get
			{
				if (_renderer is CheckBoxTreeTableViewRenderer)
				{
					// Unboxes the cell value, so a checkbox cell must hold a bool.
					if (!(bool)_node.CellValues[_nColumn])
						return ToggleState.Off;
					else return ToggleState.On;
				}	
				else
					throw new ApplicationException("Cannot get toggle state of cell with " + _renderer.GetStringRepresentation(_node, _nColumn));
			}
		}
		#endregion

		#region value Pattern
		public string Value
		{
			get
			{
				// Built fresh on each read so the JSON reflects current cell values; if
				// serialization throws JsonSerializationException, the empty string is returned.
				TreeTableViewCellInfo cellInfo = new TreeTableViewCellInfo(_node, _node.View, _nColumn);
				string returnable = string.Empty;
				try
				{
					returnable = JsonConvert.SerializeObject(cellInfo, Newtonsoft.Json.Formatting.Indented);
				}
				catch (JsonSerializationException)
				{
				}
				return returnable;
			}
		}
		#endregion value Pattern
	}
}
