/*
 * Exposes a tree-table node to UI Automation as a navigable fragment with expand/collapse,
 * selection, invoke, a read-only JSON value and a one-row grid of cells. Navigation creates new
 * provider objects on demand: children get this node's path extended by its index, while siblings
 * keep the same path. GetRuntimeId combines that path with the node's index to identify the
 * element. Actions are forwarded to the node or its view, and the control is reached through the
 * fragment root, which must be the tree-table's own provider.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Provider;
using System.Collections.Generic;
using ZalteVo.Common;
using Newtonsoft.Json;

namespace ZalteVo
{
	//docs: http://msdn.microsoft.com/en-us/library/ms746783(v=VS.85).aspx
	//docs: http://msdn.microsoft.com/en-us/library/windows/desktop/ee671614(v=vs.85).aspx#UIA_in_us_templates
	//docs further (item 2.2.2.3.2.4.1, p.64): http://msdn.microsoft.com/en-us/library/cc313091
	internal class TreeTableViewNodeUiaFragmentProvider : AbstractFragmentProvider, IExpandCollapseProvider, IValueProvider, ISelectionItemProvider, IInvokeProvider, IGridProvider
	{
		private TreeTableViewNode _node;
		/// <summary>
		/// Sibling indices of the ancestors from the top level down to this node's parent, without
		/// this node's own index. For example, the second child of the fourth top-level node has
		/// path [3] and index 1.
		/// </summary>
		private List<int> _path;
		
		public TreeTableViewNodeUiaFragmentProvider(TreeTableViewNode node, IRawElementProviderFragment fragmentParent, IRawElementProviderFragmentRoot fragmentRoot, List<int> path) : base(fragmentParent, fragmentRoot)
		{
			_node = node;
			_path = path;
			
			AddStaticProperty(AutomationElementIdentifiers.LocalizedControlTypeProperty.Id, "Node");
			AddStaticProperty(AutomationElementIdentifiers.AutomationIdProperty.Id, "node " + _node.Index);
			AddStaticProperty(AutomationElementIdentifiers.IsKeyboardFocusableProperty.Id, true);
			AddStaticProperty(AutomationElementIdentifiers.IsControlElementProperty.Id, true);
			AddStaticProperty(AutomationElementIdentifiers.IsContentElementProperty.Id, true);
			
			AddStaticProperty(AutomationElementIdentifiers.IsExpandCollapsePatternAvailableProperty.Id, true);
			AddStaticProperty(AutomationElementIdentifiers.IsValuePatternAvailableProperty.Id, true);
			AddStaticProperty(AutomationElementIdentifiers.IsSelectionItemPatternAvailableProperty.Id, true);
			AddStaticProperty(AutomationElementIdentifiers.IsInvokePatternAvailableProperty.Id, true);
			AddStaticProperty(AutomationElementIdentifiers.IsGridPatternAvailableProperty.Id, true);
		}

		#region select pattern
		public void AddToSelection()
		{
			_node.View.SetSelected(_node, true);
		}

		public void RemoveFromSelection()
		{
			_node.View.SetSelected(_node, false);
		}
		
		public void Select()
		{
			// Display position 0 is mapped to a model column, so scrolling targets the first
			// column shown.
			int colIndex = _node.View.GetModelColumnIndex(0);
			_node.EnsureVisible(colIndex);
			// Other selections are cleared first, so this node ends up as the only selected one.
			_node.View.DeselectAll();
			_node.View.SetSelected(_node, true);
		}

		public bool IsSelected
		{
			get { return _node.Selected;}
		}

		public IRawElementProviderSimple SelectionContainer
		{
			get { return _fragmentParent; }
		}
		#endregion select pattern

		#region Invoke pattern
		public void Invoke()
		{
			int colIndex = _node.View.GetModelColumnIndex(0);
			_node.View.InvokeNode(_node, colIndex);
		}
		#endregion Invoke pattern

		#region IRawElementProviderFragment
		public override Rect BoundingRectangle
		{
			get
			{
				// Bounds are in the view's client coordinates, while UI Automation expects screen
				// coordinates, hence the conversion.
				System.Drawing.Rectangle boundsOnScreen = _node.View.RectangleToScreen(_node.Bounds);
				return new Rect(boundsOnScreen.X, boundsOnScreen.Y, boundsOnScreen.Width, boundsOnScreen.Height);
			}
		}

		protected override IRawElementProviderFragment GetFirstChild()
		{
			if ((_node.Nodes as IEnumerable<TreeTableViewNode>).Any())
			{
				// The child's path is this node's path plus this node's index; path [3] with Index
				// 1 becomes [3, 1].
				List<int> path = new List<int>(_path.Count + 1);
				path.AddRange(_path);
				path.Add(_node.Index);
				return new TreeTableViewNodeUiaFragmentProvider((_node.Nodes as IEnumerable<TreeTableViewNode>).First(), this, _fragmentRoot, path );
			}
			else
				return null;
		}

		protected override IRawElementProviderFragment GetLastChild()
		{
			if ((_node.Nodes as IEnumerable<TreeTableViewNode>).Any())
			{
				List<int> path = new List<int>(_path.Count + 1);
				path.AddRange(_path);
				path.Add(_node.Index);
				return new TreeTableViewNodeUiaFragmentProvider((_node.Nodes as IEnumerable<TreeTableViewNode>).Last(), this, _fragmentRoot, path);
			}
			else
				return null;
		}

		protected override string GetName()
		{
			string cellText = null;
			// The name comes from column 0's string form when a model exists; otherwise from the
			// item's trimmed text, and failing that from the first cell value.
			var du = Control.Model;
			if (du != null)
			{
				int nColumnCount = du.ColumnCount;
				cellText = du.GetColumnRenderer(0).GetStringRepresentation(_node, 0);
			}
			if (cellText != null)
				return cellText;
			else if (_node.Item != null)
				return _node.Item.Text.Trim();
			else
				return _node.CellValues[0].ToString();
		}

		protected override IRawElementProviderFragment GetNextSibling()
		{
			if (_node.NextNode != null)
				return new TreeTableViewNodeUiaFragmentProvider(_node.NextNode, _fragmentParent, _fragmentRoot, _path);
			else
				return null;
		}

		//docs for control types: http://msdn.microsoft.com/en-us/library/ms734747.aspx 
		public override object GetPatternProvider(int patternId)
		{
			// This class implements all five patterns, so it returns itself; any other id goes to
			// the base class.
			if (patternId == ExpandCollapsePatternIdentifiers.Pattern.Id ||
				patternId == ValuePatternIdentifiers.Pattern.Id ||
				patternId == SelectionItemPatternIdentifiers.Pattern.Id ||
				patternId == InvokePatternIdentifiers.Pattern.Id ||
				patternId == GridPatternIdentifiers.Pattern.Id )
				return this;
			
			return base.GetPatternProvider(patternId);
		}

		protected override IRawElementProviderFragment GetPreviousSibling()
		{
			if (_node.PrevNode != null)
				return new TreeTableViewNodeUiaFragmentProvider(_node.PrevNode, _fragmentParent, _fragmentRoot, _path);
			else
				return null;
		}

		public override int[] GetRuntimeId()
		{
			// For path [0, 2] and index 1 the result is [3, 0, 2, 1]. Nodes at different positions
			// in the tree get different ids because the path includes every ancestor's index.
			List<int> returnable = new List<int>(_path.Count + 1);
			returnable.Add(3);//RuntimeIDBase appended to runtimeId: https://msdn.microsoft.com/en-us/library/windows/desktop/ee671673(v=vs.85).aspx (Requirements-section)
			returnable.AddRange(_path);//= list of child indices of containing nodes 
			returnable.Add(_node.Index);//own index
			return returnable.ToArray();
		}

		public override void SetFocus()
		{
			// Focuses model column 0 and scrolls it into view.
			_node.Focus(0, true);
		}
		#endregion IRawElementProviderFragment

		#region IExpandCollapseProvider
		public void Collapse()
		{
			_node.Collapse();
		}

		public void Expand()
		{
			_node.Expand();
		}

		public ExpandCollapseState ExpandCollapseState
		{
			get
			{
				// A node without children reports LeafNode whatever its expanded flag says.
				if ( ! (_node.Nodes as IEnumerable<TreeTableViewNode>).Any())
					return ExpandCollapseState.LeafNode;
				
				if ( ! _node.Expanded)
					return ExpandCollapseState.Collapsed;
				
				return ExpandCollapseState.Expanded;
			}
		}
		#endregion IExpandCollapseProvider
		
		#region Grid Provider
		public IRawElementProviderSimple GetItem(int row, int column)
		{
			// Checks the whole view's top-level nodes, not this node's children, before building
			// the cell.
			if (! (Control.Nodes as IEnumerable<TreeTableViewNode>).Any())
				throw new ApplicationException("Grid contains no items");

			// Columns at or beyond the model's column count are rejected; with no model
			// ColumnCount is 0, so every column is rejected.
			if (this.ColumnCount <= column)
				throw new ArgumentOutOfRangeException("column");
			
			// The grid is this node's single row, so the cell is built for this node, with this
			// provider as its containing grid.
			return new TreeTableViewCellUiaProvider(this, _node, column);
		}
		
		public int RowCount
		{
			get { return 1; }
		}

		public int ColumnCount
		{
			get
			{
				var du = Control.Model;
				if (du != null)
				{
					return du.ColumnCount;
				}
				else
					return 0;
			}
		}
		#endregion Grid Provider

		#region TTV convenience members
		private TreeTableView Control
		{
			get {
				// The fragment root must be the tree-table's provider; the assertion checks this
				// in debug builds only.
				System.Diagnostics.Debug.Assert(_fragmentRoot as TreeTableViewUiaProvider != null);
				return (_fragmentRoot as TreeTableViewUiaProvider).Control;
			}
		}
		#endregion TTV convenience members

		#region Value pattern (serializes whole object (only works for first columns))
		public string Value
		{
			get
			{
				System.Diagnostics.Debug.Assert(_fragmentRoot as TreeTableViewUiaProvider != null);
				TreeTableView ftv = (_fragmentRoot as TreeTableViewUiaProvider).Control;
				// Rebuilt on each read so the JSON shows current values; a
				// JsonSerializationException yields the empty string.
				TreeTableViewNodeInfo nodeInfo = new TreeTableViewNodeInfo(_node, ftv);
				string returnable = string.Empty;
				try
				{
					returnable = JsonConvert.SerializeObject(nodeInfo, Newtonsoft.Json.Formatting.Indented);
				}
				catch (JsonSerializationException)
				{
				}
				return returnable;
			}
		}

		/// <summary>
		/// The value is read-only, as IsReadOnly reports, so setting it has no effect.
		/// </summary>
		public void SetValue(string value)
		{
		}

		public bool IsReadOnly
		{
			get { return true; }
		}
		#endregion Value pattern
	}
}
