/*
 * Keeps an ordered list of TreeTableViewNode objects owned either by a view or by a parent node,
 * and reports changes to subscribers through WeakMulticastDelegate fields. Add, Insert,
 * InsertRange, Remove, RemoveAt, Clear and the indexer setter change the list first and raise
 * Inserted, Removed, Cleared or Replaced afterwards, so handlers see the updated list. IsReadOnly
 * returns false here, but each public mutator checks it, so an override returning true makes them
 * throw NotSupportedException. The non-generic IList members cast their object arguments and pass
 * them to the typed methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms.Design;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Security.Permissions;
using System.Windows.Forms;

using Utilities = _3S.CoDeSys.Utilities;

namespace ZalteVo.Collections
{
	public class TreeTableViewNodeCollection : IList, ICollection, IEnumerable, IEnumerable<TreeTableViewNode>
	{
		#region Events

		/// <summary>
		/// Handlers receive this collection as the sender, followed by the event arguments.
		/// </summary>
		public event TreeTableViewNodeCollectionEventHandler Cleared
		{
			add
			{
				_ehCleared = Utilities.WeakMulticastDelegate.CombineUnique(_ehCleared, value);
			}

			remove
			{
				_ehCleared = Utilities.WeakMulticastDelegate.Remove(_ehCleared, value);
			}
		}

		public event TreeTableViewNodeCollectionEventHandler Inserted
		{
			add
			{
				_ehInserted = Utilities.WeakMulticastDelegate.CombineUnique(_ehInserted, value);
			}

			remove
			{
				_ehInserted = Utilities.WeakMulticastDelegate.Remove(_ehInserted, value);
			}
		}

		public event TreeTableViewNodeCollectionEventHandler Removed
		{
			add
			{
				_ehRemoved = Utilities.WeakMulticastDelegate.CombineUnique(_ehRemoved, value);
			}

			remove
			{
				_ehRemoved = Utilities.WeakMulticastDelegate.Remove(_ehRemoved, value);
			}
		}

		public event TreeTableViewNodeCollectionEventHandler Replaced
		{
			add
			{
				_ehReplaced = Utilities.WeakMulticastDelegate.CombineUnique(_ehReplaced, value);
			}

			remove
			{
				_ehReplaced = Utilities.WeakMulticastDelegate.Remove(_ehReplaced, value);
			}
		}

		#endregion

		#region Fields

		private Utilities.WeakMulticastDelegate _ehCleared;

		private Utilities.WeakMulticastDelegate _ehInserted;

		private Utilities.WeakMulticastDelegate _ehRemoved;

		private Utilities.WeakMulticastDelegate _ehReplaced;

		/// <summary>
		/// Protected, so subclasses can change it directly, but changes made that way raise no
		/// events.
		/// </summary>
		protected ArrayList _list;

		/// <summary>
		/// The internal constructors set one of these two owners; the public constructor leaves
		/// both null.
		/// </summary>
		private TreeTableViewNode _owningNode;

		private TreeTableView _owningView;

		#endregion

		#region Properties

		public virtual int Count
		{
			get
			{
				return _list.Count;
			}
		}

		public virtual bool IsFixedSize
		{
			get
			{
				return false;
			}
		}

		public virtual bool IsReadOnly
		{
			get
			{
				return false;
			}
		}

		public virtual bool IsSynchronized
		{
			get
			{
				return false;
			}
		}

		public virtual TreeTableViewNode this[int nIndex]
		{
			get
			{
				return (TreeTableViewNode)_list[nIndex];
			}

			// The old node is read first so that Replaced can report both the new and the old
			// node.
			set
			{
				if (IsReadOnly)
				{
					throw new NotSupportedException("The collection is read-only.");
				}

				TreeTableViewNode oldValue = this[nIndex];
				_list[nIndex] = value;
				OnReplaced(new TreeTableViewNodeCollectionEventArgs(nIndex, value, oldValue));
			}
		}

		internal TreeTableViewNode OwningNode
		{
			get
			{
				return _owningNode;
			}
		}

		/// <summary>
		/// Prefers the owning view; a child collection falls back to its parent node's View;
		/// returns null when neither owner is set.
		/// </summary>
		internal TreeTableView OwningView
		{
			get
			{
				if (_owningView != null)
				{
					return _owningView;
				}
				else if (_owningNode != null)
				{
					return _owningNode.View;
				}

				return null;
			}
		}

		public virtual object SyncRoot
		{
			get
			{
				return null;
			}
		}

		object IList.this[int nIndex]
		{
			get
			{
				return this[nIndex];
			}

			set
			{
				this[nIndex] = (TreeTableViewNode)value;
			}
		}

		#endregion

		#region Constructors

		public TreeTableViewNodeCollection()
		{
			_list = new ArrayList();
		}

		internal TreeTableViewNodeCollection(TreeTableView owningView)
			: this()
		{
			this._owningView = owningView;
		}

		internal TreeTableViewNodeCollection(TreeTableViewNode owningNode)
			: this()
		{
			this._owningNode = owningNode;
		}

		#endregion

		#region Methods

		public virtual int Add(TreeTableViewNode node)
		{
			if (IsReadOnly)
			{
				throw new NotSupportedException("The collection is read-only.");
			}

			int nIndex = _list.Add(node);
			OnInserted(new TreeTableViewNodeCollectionEventArgs(nIndex, node));
			return nIndex;
		}

		/// <summary>
		/// A null array is ignored; each node raises its own Inserted event, unlike InsertRange.
		/// </summary>
		public virtual void AddRange(TreeTableViewNode[] nodes)
		{
			if (IsReadOnly)
			{
				throw new NotSupportedException("The collection is read-only.");
			}

			if (nodes != null)
			{
				foreach (TreeTableViewNode node in nodes)
				{
					Add(node);
				}
			}
		}

		public virtual void Clear()
		{
			if (IsReadOnly)
			{
				throw new NotSupportedException("The collection is read-only.");
			}

			// The nodes are copied before the list is emptied, so the Cleared event can still
			// report them.
			TreeTableViewNode[] nodes = new TreeTableViewNode[_list.Count];
			_list.CopyTo(nodes);
			// The index array has one entry per node and is left at zero.
			TreeTableViewNodeCollectionEventArgs e = new TreeTableViewNodeCollectionEventArgs(new int[_list.Count], nodes);
			_list.Clear();
			OnCleared(e);
		}

		public virtual bool Contains(TreeTableViewNode node)
		{
			return _list.Contains(node);
		}

		public virtual void CopyTo(Array dest, int nIndex)
		{
			_list.CopyTo(dest, nIndex);
		}

		public virtual IEnumerator GetEnumerator()
		{
			return _list.GetEnumerator();
		}

		/// <summary>
		/// Yields lazily from _list, so changing the list during enumeration makes the ArrayList
		/// enumerator throw InvalidOperationException.
		/// </summary>
		IEnumerator<TreeTableViewNode> IEnumerable<TreeTableViewNode>.GetEnumerator()
		{
			foreach (TreeTableViewNode node in _list)
			{
				yield return node;
			}
		}

		public virtual int IndexOf(TreeTableViewNode node)
		{
			return _list.IndexOf(node);
		}

		public virtual void Insert(int nIndex, TreeTableViewNode node)
		{
			if (IsReadOnly)
			{
				throw new NotSupportedException("The collection is read-only.");
			}

			_list.Insert(nIndex, node);
			OnInserted(new TreeTableViewNodeCollectionEventArgs(nIndex, node));
		}

		/// <summary>
		/// Inserts the nodes one after another from nIndex and raises a single Inserted event
		/// afterwards; a null sequence throws in foreach, unlike AddRange.
		/// </summary>
		public virtual void InsertRange(int nIndex, IEnumerable<TreeTableViewNode> nodes)
		{
			if (IsReadOnly)
			{
				throw new NotSupportedException("The collection is read-only.");
			}

			List<TreeTableViewNode> tempNodes = new List<TreeTableViewNode>();
			List<int> nIndexes = new List<int>();
			foreach (TreeTableViewNode node in nodes)
			{
				tempNodes.Add(node);
				// Records each node's final position before the increment: inserting [A, B, C] at
				// 2 records 2, 3 and 4.
				nIndexes.Add(nIndex);
				_list.Insert(nIndex++, node);
			}

			OnInserted(new TreeTableViewNodeCollectionEventArgs(nIndexes.ToArray(), tempNodes.ToArray()));
		}

		private void OnCleared(TreeTableViewNodeCollectionEventArgs e)
		{
			if (_ehCleared != null)
			{
				object[] args = new object[] { this, e };
				_ehCleared.Invoke(args);
			}
		}

		protected virtual void OnInserted(TreeTableViewNodeCollectionEventArgs e)
		{
			if (_ehInserted != null)
			{
				object[] args = new object[] { this, e };
				_ehInserted.Invoke(args);
			}
		}

		protected virtual void OnRemoved(TreeTableViewNodeCollectionEventArgs e)
		{
			if (_ehRemoved != null)
			{
				object[] args = new object[] { this, e };
				_ehRemoved.Invoke(args);
			}
		}

		protected virtual void OnReplaced(TreeTableViewNodeCollectionEventArgs e)
		{
			if (_ehReplaced != null)
			{
				object[] args = new object[] { this, e };
				_ehReplaced.Invoke(args);
			}
		}

		/// <summary>
		/// IndexOf yields -1 for a node that is not in the list, which the private overload ignores
		/// without raising an event.
		/// </summary>
		public virtual void Remove(TreeTableViewNode node)
		{
			if (IsReadOnly)
			{
				throw new NotSupportedException("The collection is read-only.");
			}

			Remove(IndexOf(node), node);
		}

		/// <summary>
		/// Removed is raised only when an item was actually removed, and it carries the index the
		/// node had.
		/// </summary>
		private void Remove(int nIndex, TreeTableViewNode node)
		{
			if (nIndex >= 0)
			{
				_list.RemoveAt(nIndex);

				OnRemoved(new TreeTableViewNodeCollectionEventArgs(nIndex, node));
			}
		}

		/// <summary>
		/// The node is read through the indexer first, so an index out of range throws before
		/// anything changes, and Removed can report the node.
		/// </summary>
		public virtual void RemoveAt(int nIndex)
		{
			if (IsReadOnly)
			{
				throw new NotSupportedException("The collection is read-only.");
			}

			Remove(nIndex, this[nIndex]);
		}

		#endregion

		#region IList members

		/// <summary>
		/// Non-node objects fail the cast with InvalidCastException; null casts through unchanged.
		/// </summary>
		int IList.Add(object obj)
		{
			return Add((TreeTableViewNode)obj);
		}

		bool IList.Contains(object obj)
		{
			return Contains((TreeTableViewNode)obj);
		}

		int IList.IndexOf(object obj)
		{
			return IndexOf((TreeTableViewNode)obj);
		}

		void IList.Insert(int nIndex, object obj)
		{
			Insert(nIndex, (TreeTableViewNode)obj);
		}

		void IList.Remove(object obj)
		{
			Remove((TreeTableViewNode)obj);
		}

		#endregion
	}
}
