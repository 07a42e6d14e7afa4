/*
 * Ordered list of child cells owned by either a parent cell or an editor control. It keeps each
 * cell's Container back-reference in step and reports additions and removals to the owner. Insert,
 * RemoveAt and the indexer setter call AttachCell or DetachCell before changing the inner list, so
 * the owner's event fires while the list still holds its old contents. A copy built from another
 * collection has no owner and becomes read-only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using _3S.CoDeSys.Utilities;

namespace ZalteVo
{
    public class GfxCellCollection : IList<GfxCell>
    {
        #region GfxCellCollection()

        internal GfxCellCollection(GfxCell cell)
        {
            _inner = new LList<GfxCell>();
            if (cell == null)
            {
                throw new ArgumentNullException("cell");
            }
            this._owningCell = cell;
            this._modifiable = true;
        }
        #endregion

        #region GfxCellCollection(GfxEdControl)

        internal GfxCellCollection(GfxEdControl control)
        {
            _inner = new LList<GfxCell>();
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }
            
            this._owningControl = control;
            this._modifiable = true;
        }
        #endregion

        /// <summary>
        /// Opens the flag just long enough for Add to run, then closes it, so any later Insert,
        /// RemoveAt, Clear or indexer set throws InvalidOperationException. The copied cells keep
        /// their Container because AttachCell does nothing without an owner.
        /// </summary>
        internal GfxCellCollection(ICollection<GfxCell> c)
        {
            _inner = new LList<GfxCell>();
            if (c == null)
            {
                throw new ArgumentNullException("c");
            }
            
            this._modifiable = true;
            foreach (GfxCell i in c)
            {
                this.Add(i);
            }
            this._modifiable = false;
        }

        /// <summary>
        /// Appends through Insert, so the read-only check and the attach notification apply here
        /// too.
        /// </summary>
        public void Add(GfxCell item)
        {
            this.Insert(this.Count, item);
        }

        /// <summary>
        /// Sets Container before the owner raises CellAdded, so handlers see the cell pointing at
        /// this collection even though it is not yet in the inner list.
        /// </summary>
        private void AttachCell(GfxCell cell)
        {
            if (cell != null)
            {
                if (this._owningCell != null)
                {
                    cell.Container = this;
                    this._owningCell.RaiseCellAdded(new GfxCellEventArgs(cell));
                }
                else if (this._owningControl != null)
                {
                    cell.Container = this;
                    this._owningControl.RaiseCellAdded(new GfxCellEventArgs(cell));
                }
            }
        }

        /// <summary>
        /// Removes cells from the front one at a time, so each goes through DetachCell and raises
        /// its own removal. An empty collection does nothing, even when it is read-only.
        /// </summary>
        public void Clear()
        {
            while (this.Count > 0)
            {
                this.RemoveAt(0);
            }
        }

        public bool Contains(GfxCell item)
        {
            return this._inner.Contains(item);
        }

        public void CopyTo(GfxCell[] array, int arrayIndex)
        {
            this._inner.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Container is cleared when the cell is removed.
        /// </summary>
        private void DetachCell(GfxCell cell)
        {
            if (cell != null)
            {
                if (this._owningCell != null)
                {
                    cell.Container = null;
                    this._owningCell.RaiseCellRemoved(new GfxCellEventArgs(cell));
                }
                else if (this._owningControl != null)
                {
                    cell.Container = null;
                    this._owningControl.RaiseCellRemoved(new GfxCellEventArgs(cell));
                }
            }
        }

        public IEnumerator<GfxCell> GetEnumerator()
        {
            return this._inner.GetEnumerator();
        }

        public int IndexOf(GfxCell item)
        {
            return this._inner.IndexOf(item);
        }

        public void Insert(int index, GfxCell item)
        {
            if (!(this._modifiable))
            {
                throw new InvalidOperationException("This collection is read-only.");
            }
            this.AttachCell(item);
            this._inner.Insert(index, item);
        }

        /// <summary>
        /// Removes only the first occurrence; returns false without raising anything when the cell
        /// is absent.
        /// </summary>
        public bool Remove(GfxCell item)
        {
            int i = this.IndexOf(item);

            if (i >= 0)
            {
                this.RemoveAt(i);
                return true;
            }

            return false;
        }

        public void RemoveAt(int index)
        {
            if (!(this._modifiable))
            {
                throw new InvalidOperationException("This collection is read-only.");
            }
            // The cell is read and detached before the inner removal, so removal handlers still
            // find it in the list.
            GfxCell c = this[index];
            this.DetachCell(c);
            this._inner.RemoveAt(index);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this._inner.GetEnumerator();
        }

        public int Count
        {
            get
            {
                return this._inner.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return (!(this._modifiable));
            }
        }

        public GfxCell this[int index]
        {
            get
            {
                return this._inner[index];
            }
            // Detaches the old cell before attaching the new one. Assigning the cell that is
            // already in that slot still raises a removal followed by an add.
            set
            {
                if (!(this._modifiable))
                {
                    throw new InvalidOperationException("This collection is read-only.");
                }
                this.DetachCell(this._inner[index]);
                this.AttachCell(value);
                this._inner[index] = value;
            }
        }

        internal GfxCell OwningCell
        {
            get
            {
                return this._owningCell;
            }
        }

        internal GfxEdControl OwningControl
        {
            get
            {
                return this._owningControl;
            }
        }
        /// <summary>
        /// An owned collection sets exactly one of the two owners; a copy sets neither.
        /// </summary>
        private LList<GfxCell> _inner;
        private bool _modifiable;
        private GfxCell _owningCell;
        private GfxEdControl _owningControl;
    }
}
