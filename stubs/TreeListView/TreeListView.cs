// Stands in for the TreeListView control (namespace System.Windows.Forms) that the manager's main
// window uses: a ListView in Details view whose rows hold child rows; double-clicking a row with
// children expands or collapses it ("+"/"-" in its first column).
using System.Collections;
using System.Collections.Generic;

namespace System.Windows.Forms
{
    public enum TreeListViewExpandMethod
    {
        EntireItemDbleClick,
        None
    }

    public class TreeListView : ListView
    {
        public TreeListView()
        {
            View = View.Details;
            FullRowSelect = true;
            Items = new TreeListViewItemCollection(this, null);
        }

        public new TreeListViewItemCollection Items { get; }

        public new SelectedTreeListViewItemCollection SelectedItems
        {
            get { return new SelectedTreeListViewItemCollection(base.SelectedItems); }
        }

        /// <summary>
        /// Stored but never read in this stub, so rows stay in the order they were added, unlike
        /// the TreeListView control, which sorts its items with this comparer.
        /// </summary>
        public TreeListViewItemCollection.TreeListViewItemCollectionComparer Comparer { get; set; }

        public TreeListViewExpandMethod ExpandMethod { get; set; }

        /// <summary>Lays the rows out again: each root item, then the children of the expanded ones.</summary>
        internal void RefreshRows()
        {
            ListViewItem selected = base.SelectedItems.Count > 0 ? base.SelectedItems[0] : null;
            BeginUpdate();
            base.Items.Clear();
            AddRows(Items, 0);
            EndUpdate();
            if (selected != null && selected.ListView == this)
                selected.Selected = true;
        }

        void AddRows(TreeListViewItemCollection items, int level)
        {
            foreach (TreeListViewItem item in items)
            {
                // This stub overwrites the item's first-column text with indentation and a "+" or
                // "-" marker, so any text a caller set there is lost; the TreeListView control
                // keeps the text and draws its own expand glyphs.
                item.Text = new string(' ', level * 4) + (item.Items.Count == 0 ? "" : item.IsExpanded ? "-" : "+");
                base.Items.Add(item);
                if (item.IsExpanded)
                    AddRows(item.Items, level + 1);
            }
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            base.OnDoubleClick(e);
            if (ExpandMethod != TreeListViewExpandMethod.None && SelectedItems.Count > 0 && SelectedItems[0].Items.Count > 0)
            {
                SelectedItems[0].IsExpanded = !SelectedItems[0].IsExpanded;
                RefreshRows();
            }
        }
    }

    public class TreeListViewItem : ListViewItem
    {
        public TreeListViewItem()
        {
            Items = new TreeListViewItemCollection(null, this);
        }

        public TreeListViewItemCollection Items { get; }

        public TreeListViewItem Parent { get; internal set; }

        public bool IsExpanded { get; set; }

        internal TreeListView Owner
        {
            get { return Parent != null ? Parent.Owner : ListView as TreeListView; }
        }
    }

    public class TreeListViewItemCollection : IEnumerable
    {
        readonly List<TreeListViewItem> _items = new List<TreeListViewItem>();
        readonly TreeListView _view;
        readonly TreeListViewItem _parent;

        internal TreeListViewItemCollection(TreeListView view, TreeListViewItem parent)
        {
            _view = view;
            _parent = parent;
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public TreeListViewItem this[int index]
        {
            get { return _items[index]; }
        }

        public void Add(TreeListViewItem item)
        {
            item.Parent = _parent;
            _items.Add(item);
            Refresh();
        }

        public void Clear()
        {
            _items.Clear();
            Refresh();
        }

        void Refresh()
        {
            TreeListView view = _view ?? _parent.Owner;
            if (view != null)
                view.RefreshRows();
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        public class TreeListViewItemCollectionComparer
        {
            public int Column { get; set; }

            public SortOrder SortOrder { get; set; }
        }
    }

    public class SelectedTreeListViewItemCollection
    {
        readonly ListView.SelectedListViewItemCollection _selected;

        internal SelectedTreeListViewItemCollection(ListView.SelectedListViewItemCollection selected)
        {
            _selected = selected;
        }

        public int Count
        {
            get { return _selected.Count; }
        }

        public TreeListViewItem this[int index]
        {
            get { return (TreeListViewItem)_selected[index]; }
        }
    }
}
