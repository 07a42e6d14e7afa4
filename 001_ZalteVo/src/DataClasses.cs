/*
 * Event-argument types carry what the tree-table view reports with its events: the node, and where
 * relevant the action, mouse button, column index, value or collection positions. Each exposes
 * read-only properties set once in its constructor. The cancel and edit variants derive from
 * CancelEventArgs, so a handler can set Cancel to veto the pending step. The node-collection
 * variant always stores arrays, wrapping a single index and node into one-element arrays, so
 * handlers can walk Indices, Nodes and OldNodes in parallel.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace ZalteVo
{
	[Serializable]
	public class TreeTableViewCancelEventArgs : CancelEventArgs
	{
		private TreeTableViewAction _action;
		private TreeTableViewNode _node;
		
		public TreeTableViewCancelEventArgs(TreeTableViewNode node, TreeTableViewAction action)
		{
			_node = node;
			_action = action;
		}

		public TreeTableViewAction Action
		{
			get { return _action; }
		}
		
		public TreeTableViewNode Node
		{
			get { return _node; }
		}
	}
	
	[Serializable]
	public class TreeTableViewDragEventArgs : EventArgs
	{
		private MouseButtons _button;
		private TreeTableViewNode _node;
		
		public TreeTableViewDragEventArgs(TreeTableViewNode node, MouseButtons button)
		{
			_node = node;
			_button = button;
		}
		
		public MouseButtons Button
		{
			get { return _button; }
		}
		
		public TreeTableViewNode Node
		{
			get { return _node; }
		}
	}
	
	[Serializable]
	public class TreeTableViewEditEventArgs : CancelEventArgs
	{
		/// <summary>
		/// Column number in model numbering, returned as ColumnIndex.
		/// </summary>
		private int _nModelColumnIndex;
		private TreeTableViewNode _node;
		private object _value;
		
		public TreeTableViewEditEventArgs(TreeTableViewNode node, int nModelColumnIndex, object value)
		{
			_node = node;
			_nModelColumnIndex = nModelColumnIndex;
			_value = value;
		}
		
		public int ColumnIndex
		{
			get { return _nModelColumnIndex; }
		}
		
		public TreeTableViewNode Node
		{
			get { return _node; }
		}
		
		public object Value
		{
			get { return _value; }
		}
	}
	
	[Serializable]
	public class TreeTableViewEventArgs : EventArgs
	{
		private TreeTableViewAction _action;
		private TreeTableViewNode _node;

		
		public TreeTableViewEventArgs(TreeTableViewNode node, TreeTableViewAction action)
		{
			_node = node;
			_action = action;
		}

		public TreeTableViewAction Action
		{
			get { return _action; }
		}
		
		public TreeTableViewNode Node
		{
			get { return _node; }
		}
	}
	
	[Serializable]
	public class TreeTableViewNodeCollectionEventArgs : EventArgs
	{
		private int[] _indices;
		private TreeTableViewNode[] _nodes;
		/// <summary>
		/// Stays null unless a replacement supplies the displaced nodes; when set, OldNodes lines
		/// up entry for entry with Nodes and Indices.
		/// </summary>
		private TreeTableViewNode[] _oldNodes = null;
	
		public TreeTableViewNodeCollectionEventArgs(int nIndex, TreeTableViewNode node) : this(nIndex, node, null)
		{
		}

		public TreeTableViewNodeCollectionEventArgs(int[] indices, TreeTableViewNode[] nodes) : this(indices, nodes, null)
		{
		}

		public TreeTableViewNodeCollectionEventArgs(int nIndex, TreeTableViewNode node, TreeTableViewNode oldNode) 
		{
			int[] indices = new int[1] { nIndex };
			TreeTableViewNode[] nodes = new TreeTableViewNode[1] { node };
			// A null oldNode leaves OldNodes null rather than a one-element array holding null, so
			// handlers of insert or remove events see no old nodes at all.
			TreeTableViewNode[] oldNodes = oldNode != null ? new TreeTableViewNode[1] { oldNode } : null;
			Init(indices, nodes, oldNodes);
		}
		
		public TreeTableViewNodeCollectionEventArgs(int[] indices, TreeTableViewNode[] nodes, TreeTableViewNode[] oldNodes) 
		{
			Init(indices, nodes, oldNodes);
		}
		
		/// <summary>
		/// Shared by both main constructors. The arrays are stored as given, not copied, so a
		/// caller that changes them afterward also changes what handlers read.
		/// </summary>
		private void Init(int[] indices, TreeTableViewNode[] nodes, TreeTableViewNode[] oldNodes) 
		{
			_indices = indices;
			_nodes = nodes;
			_oldNodes = oldNodes;
		}
		
		public int[] Indices
		{
			get { return _indices; }
		}
		
		public TreeTableViewNode[] Nodes
		{
			get { return _nodes; }
		}
		
		public TreeTableViewNode[] OldNodes
		{
			get { return _oldNodes; }
		}
	}
}
