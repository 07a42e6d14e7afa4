using System.Collections;
using System.Collections.Generic;

using Utilities = _3S.CoDeSys.Utilities;

namespace ZalteVo.Collections
{
	/// <summary>
	/// Read-only list of the selected nodes of a TreeTableView, in the order of the list view's
	/// selection. The view fills it and builds a new one when the selection changes.
	/// </summary>
	public class SelectedTreeTableViewNodeCollection : IEnumerable<TreeTableViewNode>
	{
		private Utilities.LList<TreeTableViewNode> _nodes = new Utilities.LList<TreeTableViewNode>();

		public int Count
		{
			get { return _nodes.Count; }
		}

		public TreeTableViewNode this[int nIndex]
		{
			get { return _nodes[nIndex]; }
		}

		public void CopyTo(TreeTableViewNode[] nodes, int nIndex)
		{
			_nodes.CopyTo(nodes, nIndex);
		}

		public IEnumerator<TreeTableViewNode> GetEnumerator()
		{
			return _nodes.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		internal void AddSelection(TreeTableViewNode node)
		{
			_nodes.Add(node);
		}
	}
}
