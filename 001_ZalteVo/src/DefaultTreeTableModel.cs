using System;
using System.Collections;
using System.Windows.Forms;
using _3S.CoDeSys.Utilities;

namespace ZalteVo
{
    /// <summary>
    /// Default implementation of <see cref="ITreeTableModel"/> that keeps its root nodes under a sentinel node.
    /// </summary>
    public class DefaultTreeTableModel : ITreeTableModel
    {
        /// <summary>
        /// Every event stores its handlers in a WeakMulticastDelegate, and the matching Raise
        /// method invokes it with an object array of sender and arguments.
        /// </summary>
        public event TreeTableModelEventHandler Changed
        {
            add { _ehChanged = WeakMulticastDelegate.CombineUnique( _ehChanged, value ); }
            remove { _ehChanged = WeakMulticastDelegate.Remove( _ehChanged, value ); }
        }

        public event EventHandler ColumnsChanged
        {
            add { _ehColumnsChanged = WeakMulticastDelegate.CombineUnique( _ehColumnsChanged, value ); }
            remove { _ehColumnsChanged = WeakMulticastDelegate.Remove( _ehColumnsChanged, value ); }
        }

        public event TreeTableModelEventHandler Inserted
        {
            add { _ehInserted = WeakMulticastDelegate.CombineUnique( _ehInserted, value ); }
            remove { _ehInserted = WeakMulticastDelegate.Remove( _ehInserted, value ); }
        }

        public event TreeTableModelEventHandler Removed
        {
            add { _ehRemoved = WeakMulticastDelegate.CombineUnique( _ehRemoved, value ); }
            remove { _ehRemoved = WeakMulticastDelegate.Remove( _ehRemoved, value ); }
        }

        public event TreeTableModelEventHandler StructureChanged
        {
            add { _ehStructureChanged = WeakMulticastDelegate.CombineUnique( _ehStructureChanged, value ); }
            remove { _ehStructureChanged = WeakMulticastDelegate.Remove( _ehStructureChanged, value ); }
        }

        /// <summary>
        /// The number of columns in the model.
        /// </summary>
        public virtual int ColumnCount
        {
            get { return _columns.Count; }
        }

        /// <summary>
        /// A node that holds the root nodes of the model - such a node cannot itself
        /// be a child of another node (it has a null Parent).
        /// </summary>
		public virtual ITreeTableNode Sentinel
        {
            get { return _sentinel; }
        }

        /// <summary>
        /// Adds a column to the end of the model's collection of columns and raises the ColumnsChanged event.
        /// </summary>
        /// <returns>The number of columns after the addition.</returns>
		public virtual int AddColumn( string stName , HorizontalAlignment alignment , ITreeTableViewRenderer renderer , ITreeTableViewEditor editor , bool bEditable )
        {
            TreeTableViewColumn column = new TreeTableViewColumn( stName , alignment , renderer , editor , bEditable );
            _columns.Add( column );
            RaiseColumnsChanged();
            // This is the count, not the new index. Adding to a model with 2 columns returns 3,
            // and the new column sits at index 2.
            return _columns.Count;
        }

        /// <summary>
        /// Appends a node to the child list of the sentinel and raises the Inserted event.
        /// </summary>
        /// <param name="node"></param>
        /// <returns>The index of the newly inserted node.</returns>
		public virtual int AddRootNode( ITreeTableNode node )
        {
            // The sentinel raises Inserted itself, with a null parent and the new index, so no
            // Raise call is needed here.
            return _sentinel.AddChild( node );
        }

        /// <summary>
        /// Removes all nodes from the sentinel's collection of children and raises the StructureChanged event.
        /// </summary>
        public virtual void ClearRootNodes()
        {
            // The sentinel raises StructureChanged with a null node and index -1 after clearing.
            _sentinel.ClearChildren();
        }

        /// <summary>
        /// The column getters below all go through this non-virtual lookup, so an override of one
        /// getter does not change the others.
        /// </summary>
        public TreeTableViewColumn GetColumn( int nColumnIndex )
        {
            return _columns[nColumnIndex];
        }

        /// <summary>
        /// Gets the alignment of data text in a column.
        /// </summary>
        /// <param name="nColumnIndex"></param>
        /// <returns>The alignment of the column.</returns>
		public virtual HorizontalAlignment GetColumnAlignment( int nColumnIndex )
        {
            return GetColumn( nColumnIndex ).Alignment;
        }

        /// <summary>
        /// Gets the editor of the column.
        /// </summary>
        /// <param name="nColumnIndex">The column index.</param>
		public virtual ITreeTableViewEditor GetColumnEditor( int nColumnIndex )
        {
            return GetColumn( nColumnIndex ).Editor;
        }

        /// <summary>
        /// Gets the name of the column.
        /// </summary>
		public virtual string GetColumnName( int nColumnIndex )
        {
            return GetColumn( nColumnIndex ).Name;
        }

        /// <summary>
        /// Gets the renderer of the column.
        /// </summary>
        /// <param name="nColumnIndex">The column index.</param>
        public virtual ITreeTableViewRenderer GetColumnRenderer( int nColumnIndex )
        {
            return GetColumn( nColumnIndex ).Renderer;
        }

        /// <summary>
        /// Inserts a column at the specified index, moving the column formerly at that location, and all columns to its right, one column to the right, and raises the ColumnsChanged event.
        /// </summary>
		public virtual void InsertColumn( int nColumnIndex , string stName , HorizontalAlignment alignment , ITreeTableViewRenderer renderer , ITreeTableViewEditor editor , bool bEditable )
        {
            TreeTableViewColumn column = new TreeTableViewColumn( stName , alignment , renderer , editor , bEditable );
            _columns.Insert( nColumnIndex , column );
            RaiseColumnsChanged();
        }

        /// <summary>
        /// Inserts a node into the child list of the sentinel using the provided index, and raises the Inserted event.
        /// </summary>
        /// <param name="nIndex"></param>
        /// <param name="node"></param>
		public virtual void InsertRootNode( int nIndex , ITreeTableNode node )
        {
            _sentinel.InsertChild( nIndex , node );
        }

        /// <summary>
        /// Sorts the children of a node.
        /// </summary>
        /// <param name="rootNode">The node whose children should be sorted.</param>
        /// <param name="bRecursive">True to progress sorting down the hierarchy.</param>
        /// <param name="comparer">A comparer that can compare a pair of <see cref="ITreeTableNode"/>s.</param>
        /// <returns>True if the order of any nodes changed.</returns>
        private bool InternalSort( ITreeTableNode rootNode, bool bRecursive, IComparer comparer )
        {
            bool bChanged = false;

            // A node with no children is skipped, so QuickSort never receives the range 0..-1.
            if ( rootNode.ChildCount > 0 )
            {
                // sort this level
                if ( SortUtil.QuickSort( rootNode, comparer, 0, rootNode.ChildCount - 1 ) )
                    bChanged = true;

                // Children are visited only after their own level is sorted, so the recursion
                // follows the final order.
                if ( bRecursive)
                {
                    // sort deeper levels
                    for ( int i = 0; i < rootNode.ChildCount; ++i )
                    {
                        ITreeTableNode node = rootNode.GetChild( i );
                        // The recursive call must come first: written as "bChanged ||
                        // InternalSort(...)", short-circuiting would stop deeper levels from being
                        // sorted once one change had been seen.
                        bChanged = InternalSort( node, true, comparer) || bChanged;
                    }
                }
            }

            return bChanged;
        }

        /// <summary>
        /// Gets whether the column can be edited.
        /// </summary>
		public virtual bool IsColumnEditable( int nColumnIndex )
        {
            return GetColumn( nColumnIndex ).Editable;
        }

        /// <summary>
        /// Raises the Changed event.
        /// </summary>
        /// <param name="e">The event arguments.</param>
		public virtual void RaiseChanged( TreeTableModelEventArgs e )
        {
            // The field stays null until a handler is added, so it must be tested before Invoke.
            if ( _ehChanged != null )
                _ehChanged.Invoke( new object[] { this, e } );
        }

        /// <summary>
        /// Raises the ColumnsChanged event.
        /// </summary>
		public virtual void RaiseColumnsChanged()
        {
            if ( _ehColumnsChanged != null )
                _ehColumnsChanged.Invoke( new object[] { this, EventArgs.Empty } );
        }

        /// <summary>
        /// Raises the Inserted event.
        /// </summary>
        /// <param name="e">The event arguments.</param>
		public virtual void RaiseInserted( TreeTableModelEventArgs e )
        {
            if ( _ehInserted != null )
                _ehInserted.Invoke( new object[] { this, e } );
        }

        /// <summary>
        /// Raises the Removed event.
        /// </summary>
        /// <param name="e">The event arguments.</param>
		public virtual void RaiseRemoved( TreeTableModelEventArgs e )
        {
            if ( _ehRemoved != null )
                _ehRemoved.Invoke( new object[] { this, e } );
        }

        /// <summary>
        /// Raises the StructureChanged event.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        public virtual void RaiseStructureChanged( TreeTableModelEventArgs e )
        {
            if ( _ehStructureChanged != null )
                _ehStructureChanged.Invoke( new object[] { this, e } );
        }

        /// <summary>
        /// Removes the given column from the model and raises the ColumnsChanged event.
        /// </summary>
		public virtual void RemoveColumn( int nColumnIndex )
        {
            _columns.RemoveAt( nColumnIndex );
            RaiseColumnsChanged();
        }

        /// <summary>
        /// Tells the model to remove a given node from its collection of nodes maintained under the sentinel.  This is a convenience for those without enough information to use the overload based on index and only a reference to the node at hand.
        /// </summary>
		public virtual void RemoveRootNode( ITreeTableNode node )
        {
            // If the node is not a root node, nothing is removed and no event is raised.
            _sentinel.RemoveChild( node );
        }

        /// <summary>
        /// Removes a node from the child list of the sentinel at the given index position, and raises the Removed event.
        /// </summary>
		public virtual void RemoveRootNode( int nIndex )
        {
            _sentinel.RemoveChild( nIndex );
        }

        /// <summary>
        /// Sort the children of a node.
        /// </summary>
        /// <param name="rootNode">The node whose children should be sorted.  If null, the sentinel is used.</param>
        /// <param name="bRecursive">True to progress sorting down the hierarchy.</param>
        /// <param name="comparer">A comparer that can compare a pair of <see cref="ITreeTableNode"/>s, or null to use the default comparer.</param>
        public void Sort( ITreeTableNode rootNode, bool bRecursive, IComparer comparer )
        {
            // Null means the root level: the children of the sentinel.
            if ( rootNode == null )
                rootNode = _sentinel;

            if ( comparer == null )
                comparer = SortUtil.DEFAULT_COMPARER;

            // Listeners hear one StructureChanged after the whole sort, and only if some order
            // actually changed.
            if ( InternalSort( rootNode, bRecursive, comparer ) )
            {
                TreeTableModelEventArgs e;
                // The sentinel is reported as a null node, as in the sentinel's own Inserted,
                // Removed and StructureChanged events, so listeners read null as the root level.
                if ( rootNode == _sentinel )
                    e = new TreeTableModelEventArgs( null, -1, null );
                else
                    e = new TreeTableModelEventArgs( rootNode, -1, null );

                RaiseStructureChanged( e );
            }
        }

        /// <summary>
        /// A dynamically-allocated sentinel.
        /// </summary>
        private class SentinelTreeTableNode : ITreeTableNode
        {
            public int ChildCount
            {
                get { return _children.Count; }
            }

            public bool HasChildren
            {
                get { return _children.Count > 0; }
            }

            public ITreeTableNode Parent
            {
                // The sentinel never has a parent, which is what marks it as the top of the tree.
                get { return null; }
            }

            /// <summary>
            /// The sentinel raises all of its change events through this model, so it cannot exist
            /// without one.
            /// </summary>
            public SentinelTreeTableNode( ITreeTableModel model )
            {
                if ( model == null )
                    throw new ArgumentNullException( "model" );

                _model = model;
            }

            public int AddChild( ITreeTableNode node )
            {
                if ( node == null )
                    throw new ArgumentNullException( "node" );

                // The count taken before Add is the position the new node will occupy.
                int nIndex = _children.Count;
                _children.Add( node );
                TreeTableModelEventArgs e = new TreeTableModelEventArgs( null, nIndex, node );
                _model.RaiseInserted( e );
                return nIndex;
            }

            public void ClearChildren()
            {
                _children.Clear();
                TreeTableModelEventArgs e = new TreeTableModelEventArgs( null, -1, null );
                _model.RaiseStructureChanged( e );
            }

            public ITreeTableNode GetChild( int nIndex )
            {
                return _children[nIndex];
            }

            public int GetIndex( ITreeTableNode node )
            {
                return _children.IndexOf( node );
            }

            /// <summary>
            /// The sentinel carries no cell data; it must never be rendered or edited as a row.
            /// </summary>
            public object GetValue( int nColumnIndex )
            {
                throw new InvalidOperationException( "Cannot query the sentinel node." );
            }

            public void InsertChild( int nIndex, ITreeTableNode node )
            {
                if ( node == null )
                    throw new ArgumentNullException( "node" );

                _children.Insert( nIndex, node );
                TreeTableModelEventArgs e = new TreeTableModelEventArgs( null, nIndex, node );
                _model.RaiseInserted( e );
            }

            public bool IsEditable( int nColumnIndex )
            {
                throw new InvalidOperationException( "Cannot query the sentinel node." );
            }

            public void RemoveChild( ITreeTableNode node )
            {
                if ( node == null )
                    throw new ArgumentNullException( "node" );

                // Only the first occurrence is removed.
                int nIndex = _children.IndexOf( node );
                if ( nIndex >= 0 )
                    RemoveChild( nIndex );
            }

            public void RemoveChild( int nIndex )
            {
                // The node is read before removal so the Removed event can carry it.
                ITreeTableNode node = _children[nIndex];
                _children.RemoveAt( nIndex );
                TreeTableModelEventArgs e = new TreeTableModelEventArgs( null, nIndex, node );
                _model.RaiseRemoved( e );
            }

            public void SetValue( int nColumnIndex, object value )
            {
                throw new InvalidOperationException( "Cannot modify the sentinel node." );
            }

            /// <summary>
            /// This raises no event; callers that reorder, such as Sort, report the change
            /// afterwards.
            /// </summary>
            public void SwapChildren( int nIndex1, int nIndex2 )
            {
                ITreeTableNode node = _children[nIndex1];
                _children[nIndex1] = _children[nIndex2];
                _children[nIndex2] = node;
            }

            private ITreeTableModel _model;
            private LList<ITreeTableNode> _children = new LList<ITreeTableNode>();
        }

        private SentinelTreeTableNode _sentinel;
        private WeakMulticastDelegate _ehChanged;
        private WeakMulticastDelegate _ehColumnsChanged;
        private WeakMulticastDelegate _ehInserted;
        private WeakMulticastDelegate _ehRemoved;
        private WeakMulticastDelegate _ehStructureChanged;
        private LList<TreeTableViewColumn> _columns = new LList<TreeTableViewColumn>();

        public DefaultTreeTableModel()
        {
            // The sentinel needs a reference to this model, so it is created here rather than in a
            // field initializer.
            _sentinel = new SentinelTreeTableNode( this );
        }
    }
}
