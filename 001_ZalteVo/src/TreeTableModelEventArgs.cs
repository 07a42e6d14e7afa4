using System;

namespace ZalteVo
{
	#region TreeTableModelListener event arguments
	
	/// <summary>
	/// Wraps events fired from the TreeTable.
	/// </summary>
	[Serializable]
	public class TreeTableModelEventArgs : EventArgs
	{
		/// <summary>
		/// False unless the four-argument constructor is used with true.
		/// </summary>
		private				bool				_bDontCreateViewNode;
		private				ITreeTableNode		_child;
		/// <summary>
		/// Position of the child in the parent's child collection; it is passed through unchecked.
		/// </summary>
		private				int					_nChildIndex;
		private				ITreeTableNode		_parent;

	#region Constructors
		/// <summary>
		/// Standard class constructor
		/// </summary>
		/// <param name="parent"></param>
		/// <param name="nChildIndex"></param>
		/// <param name="child"></param>
		public TreeTableModelEventArgs(ITreeTableNode parent, int nChildIndex, ITreeTableNode child)
		{
			_parent = parent;
			_nChildIndex = nChildIndex;
			_child = child;
			_bDontCreateViewNode = false;
		}
		/// <summary>
		/// Class constructor with option to not create a view for the fired
		/// model.
		/// </summary>
		/// <param name="parent"></param>
		/// <param name="nChildIndex"></param>
		/// <param name="child"></param>
		/// <param name="bDoNotCreateViewNode"></param>
		public TreeTableModelEventArgs(ITreeTableNode parent, int nChildIndex, ITreeTableNode child, bool bDoNotCreateViewNode)
		{
			_parent = parent;
			_nChildIndex = nChildIndex;
			_child = child;
			_bDontCreateViewNode = bDoNotCreateViewNode;
		}
	#endregion

		/// <summary>
		/// If the change caused by a model mutation should not result in the
		/// creation of a View.
		/// </summary>
		public bool DontCreateViewNode
		{
			get
			{
				return _bDontCreateViewNode;
			}
		}

		/// <summary>
		/// The resulting child of the event.
		/// </summary>
		public ITreeTableNode Child
		{
			get
			{
				return _child;
			}
		}
		/// <summary>
		/// The child collection index for the event it refers to.
		/// </summary>
		public int ChildIndex
		{
			get
			{
				return _nChildIndex;
			}
		}

		/// <summary>
		/// The parent node of the event.
		/// </summary>
		public ITreeTableNode Parent
		{
			get
			{
				return _parent;
			}
		}
	}
	#endregion
}
