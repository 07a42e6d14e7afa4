/*
 * Keeps a list of column descriptions and a hidden sentinel node whose children are the top-level
 * tree nodes, and exposes both through ITreeTableModel. Column edits raise ColumnsChanged. Callers
 * swap in a whole new set of roots with SetRootNodes and may reorder nodes with Sort, and both
 * report through StructureChanged. Per-node change, insert and remove notifications are refused
 * with InvalidOperationException, so the model changes only through a new root array or a sort.
 */
using System;
using System.Collections;
using _3S.CoDeSys.Utilities;
using System.Windows.Forms;

namespace ZalteVo
{
  public class VirtualTreeTableModel : ITreeTableModel
  {
    #region Inner types

    /// <summary>
    /// Invisible root whose children are the model's top-level nodes; it has no cells, so GetValue,
    /// IsEditable and SetValue all throw.
    /// </summary>
    private class SentinelTreeTableNode : ITreeTableNode
    {
      private ITreeTableNode[] _children;      

      internal SentinelTreeTableNode(ITreeTableNode[] children)
      {
        // Array.Clone makes a shallow copy, so later changes to the caller's array do not reach
        // the sentinel, and SwapChildren does not reach the caller's array. A null array is kept
        // as null and then behaves as having no children.
        _children = ( children != null ) ? ( ITreeTableNode[] ) children.Clone() : null;
      } // SentinelTreeTableNode

      #region ITreeTableNode Members

      public ITreeTableNode GetChild(int nIndex)
      {
        // With null children every index is rejected here; with an array, an index outside
        // 0..Length-1 makes the array access throw IndexOutOfRangeException instead.
        if( _children == null )
          throw new ArgumentOutOfRangeException("nIndex");
        return _children[nIndex];
      } // GetChild

      public int GetIndex(ITreeTableNode node)
      {
        // Returns -1 both when there are no children and when the node is not among them.
        if( _children == null )
          return -1;
        return Array.IndexOf(_children, node);
      } // GetIndex

      public object GetValue(int nColumnIndex)
      {
        throw new InvalidOperationException("Cannot query the sentinel node.");
      } // GetValue

      public bool IsEditable(int nColumnIndex)
      {
        throw new InvalidOperationException("Cannot query the sentinel node.");
      } // IsEditable

      public void SetValue(int nColumnIndex, object value)
      {
         throw new InvalidOperationException("Cannot query the sentinel node.");
      } // SetValue

      /// <summary>
      /// Exchanges two entries of the sentinel's own copy in place; equal indexes leave the order
      /// unchanged.
      /// </summary>
      public void SwapChildren(int nIndex1, int nIndex2)
      {
        ITreeTableNode t = _children[nIndex1];
        _children[nIndex1] = _children[nIndex2];
        _children[nIndex2] = t;
      } // SwapChildren

      #endregion

      #region ITreeNode Members

      public int ChildCount
      {
        get { return _children != null ? _children.Length : 0; }
      } // ChildCount

      public bool HasChildren
      {
        get { return _children != null && _children.Length > 0; }
      }

      public ITreeTableNode Parent
      {
        // The sentinel is the top of the tree, so it has no parent.
        get { return null; }
      }

      #endregion
    } // class SentinelTreeTableNode

    #endregion Inner types

    private LList<TreeTableViewColumn> _columns = new LList<TreeTableViewColumn>();
    /// <summary>
    /// Starts with an empty, non-null array, so ChildCount is 0 until SetRootNodes is first called.
    /// </summary>
    private SentinelTreeTableNode _sentinel = new SentinelTreeTableNode( new ITreeTableNode[0] );

    #region ITreeTableModel Members

    /// <summary>
    /// Returns the new column's index, which is the count minus one after the add; for example, the
    /// third column added returns 2.
    /// </summary>
    public virtual int AddColumn(string stName, HorizontalAlignment alignment, ITreeTableViewRenderer renderer, ITreeTableViewEditor editor, bool bEditable)
    {
      TreeTableViewColumn ttvci = new TreeTableViewColumn(stName, alignment, renderer, editor, bEditable);
      _columns.Add( ttvci );
      RaiseColumnsChanged();
      return _columns.Count - 1;      
    } // AddColumn

    public int ColumnCount
    {
      get { return _columns.Count; }
    }

    public HorizontalAlignment GetColumnAlignment(int nColumnIndex)
    {
      return _columns[nColumnIndex].Alignment;
    } // GetColumnAlignment

    public ITreeTableViewEditor GetColumnEditor(int nColumnIndex)
    {
      return _columns[nColumnIndex].Editor;
    } // GetColumnEditor

    public string GetColumnName(int nColumnIndex)
    {
      return _columns[nColumnIndex].Name;
    } // GetColumnName

    public ITreeTableViewRenderer GetColumnRenderer(int nColumnIndex)
    {
      return _columns[nColumnIndex].Renderer; ;
    } // ColumnRenderer

    /// <summary>
    /// Unlike AddColumn this returns nothing; columns at and after nColumnIndex move up by one
    /// index.
    /// </summary>
    public virtual void InsertColumn(int nColumnIndex, string stName, HorizontalAlignment alignment, ITreeTableViewRenderer renderer, ITreeTableViewEditor editor, bool bEditable)
    {
      TreeTableViewColumn ttvci = new TreeTableViewColumn(stName, alignment, renderer, editor, bEditable);
      _columns.Insert( nColumnIndex, ttvci );
      RaiseColumnsChanged();
    } // InsertColumn

    public bool IsColumnEditable(int nColumnIndex)
    {
      return false;
    } // IsColumnEditable

    public event TreeTableModelEventHandler Changed;

    protected virtual void OnChanged(TreeTableModelEventArgs e)
    {
      if( Changed != null )
        Changed(this, e);
    } // OnChanged

    public event EventHandler ColumnsChanged;

    protected virtual void OnColumnsChanged(EventArgs e)
    {
      if( ColumnsChanged != null )
        ColumnsChanged(this, e);
    }

    public event TreeTableModelEventHandler Inserted;

    protected virtual void OnInserted(TreeTableModelEventArgs e)
    {
      if( Inserted != null )
        Inserted(this, e);
    } // OnInserted

    public event TreeTableModelEventHandler Removed;

    protected virtual void OnRemoved(TreeTableModelEventArgs e)
    {
      if( Removed != null )
        Removed(this, e);
    }

    public event TreeTableModelEventHandler StructureChanged;

    protected virtual void OnStructureChanged(TreeTableModelEventArgs e)
    {
      if( StructureChanged != null )
        StructureChanged(this, e);
    } // OnStructureChanged

    /// <summary>
    /// RaiseChanged, RaiseInserted and RaiseRemoved throw on every call; only structure and column
    /// changes can be announced.
    /// </summary>
    public void RaiseChanged(TreeTableModelEventArgs e)
    {
      throw new InvalidOperationException("Instances of ImmutableTreeTableModel cannot be modified.");
    }

    public void RaiseColumnsChanged()
    {
      OnColumnsChanged(EventArgs.Empty);
    }

    public void RaiseInserted(TreeTableModelEventArgs e)
    {
      throw new InvalidOperationException("Instances of ImmutableTreeTableModel cannot be modified.");
    }

    public void RaiseRemoved(TreeTableModelEventArgs e)
    {
      throw new InvalidOperationException("Instances of ImmutableTreeTableModel cannot be modified.");
    }

    public void RaiseStructureChanged(TreeTableModelEventArgs e)
    {
      OnStructureChanged(e);
    }

    public virtual void RemoveColumn(int nColumnIndex)
    {
      _columns.RemoveAt( nColumnIndex );
      RaiseColumnsChanged();
    } // RemoveColumn

    /// <summary>
    /// Replaces the sentinel instead of editing it, then raises StructureChanged with a null node
    /// and index -1, so the event names no particular node. Passing null gives a sentinel with no
    /// children.
    /// </summary>
    public void SetRootNodes(ITreeTableNode[] nodes)
    {
      _sentinel = new SentinelTreeTableNode(nodes);
      TreeTableModelEventArgs e = new TreeTableModelEventArgs(null, -1, null);
      RaiseStructureChanged(e);
    } // SetRootNodes

    public ITreeTableNode Sentinel
    {
      get { return _sentinel; }
    } // Sentinel

    /// <summary>
    /// A null rootNode means the sentinel, that is the whole top level, and a null comparer falls
    /// back to SortUtil.DEFAULT_COMPARER. The event carries the sorted node, or null when the
    /// sentinel was sorted, which matches the null node that SetRootNodes sends.
    /// </summary>
    public void Sort(ITreeTableNode rootNode, bool bRecursive, IComparer comparer)
    {
      if( rootNode == null ) rootNode = _sentinel;
      if( comparer == null ) comparer = SortUtil.DEFAULT_COMPARER;
      if( InternalSort(rootNode, bRecursive, comparer) )
      {
        // Sorting is a bit expensive in process time, but if there is nothing changed,
        // there is no need to inform the view...
        TreeTableModelEventArgs ttme = new TreeTableModelEventArgs(
          ( rootNode != _sentinel ) ? rootNode : null,
          -1, null);
        RaiseStructureChanged(ttme);
      }
    } // Sort

    #endregion

    #region Helper methods

    /// <summary>
    /// Sorts rootNode's children through SortUtil.QuickSort over indexes 0..ChildCount-1 and, with
    /// bRecursive, goes down into every child. The |= form always runs the recursive call, so every
    /// subtree gets sorted even after an earlier one has reported a change. The result is true if
    /// any level changed; a node without children returns false without calling QuickSort.
    /// </summary>
    private bool InternalSort(ITreeTableNode rootNode, bool bRecursive, IComparer comparer)
    {
      bool bResult = false;
      if( rootNode.ChildCount > 0 )
      {
        bResult = SortUtil.QuickSort(rootNode, comparer, 0, rootNode.ChildCount - 1);
        // A non-recursive sort stops after the first level and returns only that level's result.
        if( !bRecursive ) return bResult;
        for(int i = 0; i < rootNode.ChildCount; i++) {
          ITreeTableNode child = rootNode.GetChild(i);
          bResult |= InternalSort(child, bRecursive, comparer);
        }
      }
      return bResult;
    } // InternalSort

    #endregion
  }
}
