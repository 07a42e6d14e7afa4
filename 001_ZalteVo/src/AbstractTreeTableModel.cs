/*
 * Wraps one DefaultTreeTableModel that is created with the object, and routes each interface call
 * and each event subscription to it, so this class keeps no model state beyond that reference.
 * Derived classes reach the same instance through UnderlyingModel to add columns and nodes. Events
 * raised there reach the handlers attached here.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace ZalteVo
{
    /// <summary>
    /// Base for tree table models that keep their columns and nodes in a <see cref="DefaultTreeTableModel"/>:
    /// every <see cref="ITreeTableModel"/> member, events included, is handed to the underlying model,
    /// so a derived model only adds its own way of building nodes.
    /// </summary>
    public abstract class AbstractTreeTableModel : ITreeTableModel
    {
        /// <summary>
        /// Only its initializer assigns this private field, so handlers added through the events
        /// below stay on the same model for the object's whole lifetime.
        /// </summary>
        private DefaultTreeTableModel _underlyingModel = new DefaultTreeTableModel();

        /// <summary>
        /// The model that holds the columns and the root nodes.
        /// </summary>
        protected DefaultTreeTableModel UnderlyingModel
        {
            get { return _underlyingModel; }
        }

        /// <summary>
        /// The handler is stored in the underlying model's own event, not in this object, so
        /// removing it there or here has the same effect.
        /// </summary>
        public event TreeTableModelEventHandler Changed
        {
            add { _underlyingModel.Changed += value; }
            remove { _underlyingModel.Changed -= value; }
        }

        public event EventHandler ColumnsChanged
        {
            add { _underlyingModel.ColumnsChanged += value; }
            remove { _underlyingModel.ColumnsChanged -= value; }
        }

        public event TreeTableModelEventHandler Inserted
        {
            add { _underlyingModel.Inserted += value; }
            remove { _underlyingModel.Inserted -= value; }
        }

        public event TreeTableModelEventHandler Removed
        {
            add { _underlyingModel.Removed += value; }
            remove { _underlyingModel.Removed -= value; }
        }

        public event TreeTableModelEventHandler StructureChanged
        {
            add { _underlyingModel.StructureChanged += value; }
            remove { _underlyingModel.StructureChanged -= value; }
        }

        /// <summary>
        /// The members from here on are virtual, so a derived model can override any one of them
        /// while the others still go to the underlying model.
        /// </summary>
        public virtual int ColumnCount
        {
            get { return _underlyingModel.ColumnCount; }
        }

        public virtual ITreeTableNode Sentinel
        {
            get { return _underlyingModel.Sentinel; }
        }

        public virtual HorizontalAlignment GetColumnAlignment(int nColumnIndex)
        {
            return _underlyingModel.GetColumnAlignment(nColumnIndex);
        }

        public virtual ITreeTableViewEditor GetColumnEditor(int nColumnIndex)
        {
            return _underlyingModel.GetColumnEditor(nColumnIndex);
        }

        public virtual string GetColumnName(int nColumnIndex)
        {
            return _underlyingModel.GetColumnName(nColumnIndex);
        }

        public virtual ITreeTableViewRenderer GetColumnRenderer(int nColumnIndex)
        {
            return _underlyingModel.GetColumnRenderer(nColumnIndex);
        }

        public virtual bool IsColumnEditable(int nColumnIndex)
        {
            return _underlyingModel.IsColumnEditable(nColumnIndex);
        }

        /// <summary>
        /// An override of a Raise method affects only calls made through this object; code that
        /// calls the method on UnderlyingModel directly goes around it.
        /// </summary>
        public virtual void RaiseChanged(TreeTableModelEventArgs e)
        {
            _underlyingModel.RaiseChanged(e);
        }

        public virtual void RaiseColumnsChanged()
        {
            _underlyingModel.RaiseColumnsChanged();
        }

        public virtual void RaiseInserted(TreeTableModelEventArgs e)
        {
            _underlyingModel.RaiseInserted(e);
        }

        public virtual void RaiseRemoved(TreeTableModelEventArgs e)
        {
            _underlyingModel.RaiseRemoved(e);
        }

        public virtual void RaiseStructureChanged(TreeTableModelEventArgs e)
        {
            _underlyingModel.RaiseStructureChanged(e);
        }

        /// <summary>
        /// The node, the recursion flag and the comparer pass through unchanged, so any check on
        /// them is left to the underlying model.
        /// </summary>
        public virtual void Sort(ITreeTableNode rootNode, bool bRecursive, IComparer comparer)
        {
            _underlyingModel.Sort(rootNode, bRecursive, comparer);
        }
    }
}
