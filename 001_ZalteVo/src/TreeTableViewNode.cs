/*
 * Represents one row of the tree-table: its cell values, its child collection and its expanded
 * state. A node knows its place only through Owner, the collection that holds it; Parent, View,
 * Index and siblings are all derived from that collection. A node not yet inserted therefore has
 * no view, and most view-facing calls then do nothing or return defaults. The node listens to its
 * own child collection and cell values, sets a child's Owner on insert or replace, clears it on
 * removal, and forwards each change to the view. Expand and collapse ask the view first, and the
 * view may veto them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZalteVo.Collections;
using _3S.CoDeSys.PInvoke;

namespace ZalteVo
{
	public class TreeTableViewNode
	{
		private bool _bExpanded = false;
		private ListViewItem _item;
		private TreeTableViewCellValueCollection _cellValues = new TreeTableViewCellValueCollection();
		private TreeTableViewNodeCollection _nodes;
		private TreeTableViewNodeCollection _owner;
		private object _tag;


		public TreeTableViewNode()
		{
			// The child collection is created with this node as its owning node, which is how a
			// child finds its Parent.
			_nodes = new TreeTableViewNodeCollection(this);
			
			// Subscribe for any change events in the nodes collection
			_nodes.Inserted += new TreeTableViewNodeCollectionEventHandler(OnNodesInserted);
			_nodes.Removed += new TreeTableViewNodeCollectionEventHandler(OnNodesRemoved);
			_nodes.Replaced += new TreeTableViewNodeCollectionEventHandler(OnNodesReplaced);
			_nodes.Cleared += new TreeTableViewNodeCollectionEventHandler(OnCleared);
			
			_cellValues.Changed += new EventHandler(OnCellValuesChanged);
		}
		
		public bool BeginEdit(int nModelColumnIndex)
		{
			if (View == null)
				return false;
			else
				return View.BeginEdit(this, nModelColumnIndex);
		}
		
		public bool BeginEdit(int nModelColumnIndex, char cImmediate)
		{
			if (View == null)
				return false;
			else
				return View.BeginEdit(this, nModelColumnIndex, cImmediate, 0L);
		}

		public void Collapse()
		{	
			// Without a view the flag changes directly. With a view, BeginCollapse may veto, and
			// EndCollapse runs only after the flag is cleared, so the view sees the new state.
			if (_bExpanded == true)
			{
				if (View != null)
				{
					if (View.BeginCollapse(this))
					{
						_bExpanded = false;
						View.EndCollapse(this);
					}
				}
				else
					_bExpanded = false;
			}
		}
		
		public void CollapseAll()
		{
			Collapse();
			// Recursion continues only if the collapse was not vetoed, so a node the view keeps
			// open leaves its subtree untouched.
			if (Expanded == false)
			{
				foreach (TreeTableViewNode node in Nodes)
					node.CollapseAll();
			}
		}

		public void EndEdit(int nModelColumnIndex, bool bCancel)
		{
			if (View != null && View.IsEditing(this, nModelColumnIndex))
				View.EndEdit(bCancel);
		}
		
		/// <summary>
		/// Brings the node's first visible column into view.
		/// </summary>
		public void EnsureVisible()
		{
			// Maps display position 0 to a model column index, because the overload below expects
			// model indices.
			EnsureVisible(View != null ? View.GetModelColumnIndex(0) : 0);
		}

		public void EnsureVisible(int nModelColumnIndex)
		{
			// Ancestors are expanded first so the node has a shown row to scroll to.
			ExpandParents();
			if (View != null)
				View.ScrollIntoView(this, nModelColumnIndex);
		}
		
		public void Expand()
		{		
			if (_bExpanded == false)
			{
				if (View != null)
				{
					if (View.BeginExpand(this, true))
					{
						_bExpanded = true;
						View.EndExpand(this);
					}
				}
				else
					_bExpanded = true;
			}
		}
		
		public void ExpandAll()
		{
			Expand();
			if (Expanded == true)
			{
				foreach (TreeTableViewNode node in Nodes)
					node.ExpandAll();
			}
		}

		public void ExpandAll(DateTime stopAfter)
		{
			Expand();
			if (Expanded == true)
			{
				foreach (TreeTableViewNode node in Nodes)
				{
					// The deadline is checked before each child, so expansion stops part way once
					// stopAfter has passed; nodes already expanded stay expanded.
					if (DateTime.Now > stopAfter)
						break;
					node.ExpandAll(stopAfter);
				}
			}
		}
		
		private void ExpandParents()
		{
			// Recurses to the root first, so ancestors open from the top down.
			if (Parent != null)
			{
				Parent.ExpandParents();
				Parent.Expand();
			}
		}
		
		/// <summary>
		/// Focuses the node in the first visible column.
		/// </summary>
		public void Focus()
		{
			Focus(View != null ? View.GetModelColumnIndex(0) : 0);
		}

		public void Focus(int nModelColumnIndex)
		{
			if (View != null)
				View.Focus(this, nModelColumnIndex);
		}
		
		public void Focus(int nModelColumnIndex, bool bScroll)
		{
			if (View != null)
				View.Focus(this, nModelColumnIndex, bScroll);
		}

		public Rectangle GetBounds(int nModelColumnIndex, CellBoundsPortion portion)
		{
			if (View != null)
				return View.GetBounds(this, nModelColumnIndex, portion);
			else
				return Rectangle.Empty;
		}
		
		public int GetNodeCount(bool bIncludeSubtrees)
		{
			// Counts children only, not this node. With bIncludeSubtrees, 2 children having 3
			// children each give 2 + 3 + 3 = 8.
			int nCount = Nodes.Count;
			if (bIncludeSubtrees == true)
			{
				foreach (TreeTableViewNode node in Nodes)
					nCount += node.GetNodeCount(true);
			}
			return nCount;
		}
		
		public bool IsEditing(int nModelColumnIndex)
		{
			if (View == null)
				return false;
			else
				return View.IsEditing(this, nModelColumnIndex);
		}
		
		public bool IsFocused(out int nModelColumnIndex)
		{
			nModelColumnIndex = -1;
			// When a view exists, the view call overwrites the out value; otherwise it stays -1.
			return (View != null && this == View.GetFocusedNode(out nModelColumnIndex));
		}
		
		private void OnCellValuesChanged(object sender, EventArgs e)
		{
			if (View != null)
				View.CellValuesChanged(this);
		}
		
		private void OnCleared(object sender, TreeTableViewNodeCollectionEventArgs e)
		{
			OnNodesRemoved(sender, e);
		}

		private void OnNodesInserted(object sender, TreeTableViewNodeCollectionEventArgs e)
		{
			// Indices and Nodes are parallel arrays. A node that already has an owner is rejected,
			// so a node belongs to only one collection at a time.
			for (int i = 0; i < e.Nodes.Length; i++)
			{
				TreeTableViewNode node = e.Nodes[i];
				int nIndex = e.Indices[i];
				
				if (node.Owner != null)
					throw new InvalidOperationException("The node is already associated with another collection.");
				
				// Owner is set before NodeInserted so the view can already read the node's Parent
				// and View.
				node.Owner = Nodes;
				if (View != null)
					View.NodeInserted(nIndex, node);
			}
		}

		private void OnNodesRemoved(object sender, TreeTableViewNodeCollectionEventArgs e)
		{
			for (int i = 0; i < e.Nodes.Length; i++)
			{
				TreeTableViewNode node = e.Nodes[i];
				
				// The view is notified while the node still has its Owner; clearing Owner
				// afterward detaches the node and makes its View null.
				if (View != null)
					View.NodeRemoved(node);
				node.Owner = null;
			}
		}
		
		private void OnNodesReplaced(object sender, TreeTableViewNodeCollectionEventArgs e)
		{
			for (int i = 0; i < e.Nodes.Length; i++)
			{
				TreeTableViewNode newNode = e.Nodes[i];
				TreeTableViewNode oldNode = e.OldNodes[i];
				int nIndex = e.Indices[i];
				
				// OldNodes is read in step with Nodes, so replace events must supply it. The new
				// node gets its owner before the view is told, and the old node loses its owner
				// afterward.
				if (newNode.Owner != null)
					throw new InvalidOperationException("The node is already associated with another collection.");
				
				newNode.Owner = Nodes;
				if (View != null)
					View.NodeReplaced(nIndex, oldNode, newNode);
				oldNode.Owner = null;
			}
		}

		public void Remove()
		{
			if (_owner != null)
				_owner.Remove(this);
		}
		
		public void Toggle()
		{
			try
			{
				// BeginUpdate and EndUpdate bracket the change; the finally block keeps them
				// paired even if expanding or collapsing throws.
				if (View != null)
					View.BeginUpdate();
				
				// GetKeyState sets the high bit while the key is down, so holding Ctrl switches to
				// collapsing or expanding the whole subtree.
				if ((User32.GetKeyState((int)Keys.ControlKey) & 0x8000) == 0)
				{
					if (Expanded == true)
						Collapse();
					else
						Expand();
				}
				else
				{
					if (Expanded == true)
						CollapseAll();
					else
						ExpandAll();
				}
			}
			finally
			{
				if (View != null)
					View.EndUpdate();
			}
		}

		public Rectangle Bounds
		{
			get
			{
				if (View != null)
					return GetBounds(View.GetModelColumnIndex(0), CellBoundsPortion.Node);
				else
					return Rectangle.Empty;			
			}
		}
		
		public TreeTableViewCellValueCollection CellValues
		{
			get { return _cellValues; }
		}
		
		public bool Displayed
		{
			get
			{
				if (View != null)
				{
					Rectangle viewRect = new Rectangle(0, 0, View.Width, View.Height);
					// True when the node's row rectangle overlaps the view's client area, with
					// both measured from the client origin.
					return viewRect.IntersectsWith(Bounds);
				}
				else
					return false;
			}
		}
		
		public bool Expanded
		{
			get { return _bExpanded; }
		}
		
		public TreeTableViewNode FirstNode
		{
			get 
			{
				if (Nodes.Count > 0)
					return (Nodes[0]);
				else
					return null;
			}
		}
		
		public bool Focused
		{
			get 
			{ 
				if (View == null)
					return false;
				else
					return (View.FocusedNode == this);
			}
		}
		
		public int Index
		{
			get 
			{ 
				if (_owner == null) 
					return -1;
				else
					return _owner.IndexOf(this);
			}
		}

		internal ListViewItem Item
		{
			get { return _item; }
			set
			{
				// An item can be attached once and detached once: assigning null to an unattached
				// node, or a second item to an attached one, throws.
				if (value == null && _item == null)
					throw new InvalidOperationException("This node has not been associated with an item yet.");
					
				if (value != null && _item != null)
					throw new InvalidOperationException("This node is already associated with an item.");
					
				_item = value;
			}
		}
		
		public TreeTableViewNode LastNode
		{
			get 
			{
				if (Nodes.Count > 0)
					return (Nodes[Nodes.Count - 1]);
				else
					return null;
			}
		}
		
		internal int Level
		{
			get
			{
				// Top-level nodes are level 0 and each parent adds one, so a grandchild of a
				// top-level node is level 2.
				if (Parent == null)
					return 0;
				else
					return Parent.Level + 1;
			}
		}

		public TreeTableViewNode NextNode
		{
			get
			{
				if (_owner != null)
				{
					int nIndex = Index;
					// Returns null for the last sibling or for a node without an owner.
					if ((nIndex + 1) < _owner.Count)
						return _owner[nIndex + 1];
				}
				return null;
			}
		}
		
		public TreeTableViewNode NextVisibleNode
		{
			get
			{
				if (View == null)
					return null;
				else
					return View.GetNextVisibleNode(this);
			}
		}
		
		public TreeTableViewNodeCollection Nodes
		{
			get { return _nodes; }
		}
		
		internal TreeTableViewNodeCollection Owner
		{
			get { return _owner; }
			set { _owner = value; }
		}
		
		public TreeTableViewNode Parent
		{
			get 
			{ 
				if (_owner == null)
					return null;
				else 
					return _owner.OwningNode;
			}
		}
		
		public TreeTableViewNode PrevNode
		{
			get
			{
				if (_owner != null)
				{
					int nIndex = Index;
					if (((nIndex - 1) >= 0))
						return _owner[nIndex - 1];
				}
				return null;
			}
		}
		
		public TreeTableViewNode PrevVisibleNode
		{
			get
			{
				if (View == null)
					return null;
				else
					return View.GetPrevVisibleNode(this);
			}
		}
		
		public bool Selected
		{
			get 
			{
				if (View == null)
					return false;
				else 
					return View.IsSelected(this);
			}
			set 
			{ 
				if (View != null)
				{
					View.SetSelected(this, value); 
				}
			}
		}
		
		private object Tag
		{
			get { return _tag; }
			set { _tag = value; }
		}
		
		public TreeTableView View
		{
			get 
			{ 
				if (_owner == null)
					return null;
				else
					return _owner.OwningView;
			}
		}
		
		public bool Visible
		{
			get 
			{ 
				// A top-level node is visible whenever it belongs to a view. Deeper nodes need
				// every ancestor expanded: a grandchild needs both its parent and its grandparent
				// expanded.
				if (Parent == null)
					return View != null;
				else
					return (Parent.Visible && Parent.Expanded);
			}
		}
	}
}
