// Stand-in for the commercial TD.SandBar toolbar library, which no registry serves: a small
// toolbar on ToolStrip with the items, menus and events that the library's callers use.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace TD.SandBar
{
    public enum ToolBarOverflow
    {
        Show,
        Hide
    }

    public class WhidbeyRenderer : ToolStripProfessionalRenderer
    {
    }

    public class ToolBar : ToolStrip
    {
        public ToolBar()
        {
            Items = new ToolbarItemBaseCollection(base.Items);
        }

        public Guid Guid { get; set; }

        public new ToolbarItemBaseCollection Items { get; private set; }

        public ToolBarOverflow Overflow
        {
            get { return CanOverflow ? ToolBarOverflow.Show : ToolBarOverflow.Hide; }
            set { CanOverflow = value == ToolBarOverflow.Show; }
        }
    }

    /// <summary>
    /// An item of a toolbar or menu; Activate is raised when it is clicked. Each item added to a
    /// collection brings a separator before it that shows while BeginGroup is set.
    /// </summary>
    public abstract class ToolbarItemBase : ToolStripMenuItem
    {
        private bool _bBeginGroup;
        private Icon _icon;
        internal readonly ToolStripSeparator Separator = new ToolStripSeparator { Available = false };

        protected ToolbarItemBase() { }

        protected ToolbarItemBase(string text) : base(text) { }

        public event EventHandler Activate;

        public bool BeginGroup
        {
            get { return _bBeginGroup; }
            set { _bBeginGroup = value; Separator.Available = value; }
        }

        public Icon Icon
        {
            get { return _icon; }
            set { _icon = value; Image = value != null ? value.ToBitmap() : null; }
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            Activate?.Invoke(this, e);
        }
    }

    public class ButtonItem : ToolbarItemBase
    {
    }

    public class MenuPopupEventArgs : EventArgs
    {
    }

    public abstract class MenuItemBase : ToolbarItemBase
    {
        public delegate void BeforePopupEventHandler(object sender, MenuPopupEventArgs e);

        protected MenuItemBase() { Items = new ToolbarItemBaseCollection(DropDownItems); }

        protected MenuItemBase(string text) : base(text) { Items = new ToolbarItemBaseCollection(DropDownItems); }

        public event BeforePopupEventHandler BeforePopup;

        public ToolbarItemBaseCollection Items { get; private set; }

        protected override void OnDropDownShow(EventArgs e)
        {
            BeforePopup?.Invoke(this, new MenuPopupEventArgs());
            base.OnDropDownShow(e);
        }
    }

    public class DropDownMenuItem : MenuItemBase
    {
    }

    public class MenuButtonItem : MenuItemBase
    {
        public MenuButtonItem() { }

        public MenuButtonItem(string text, EventHandler activate) : base(text)
        {
            Activate += activate;
        }
    }

    public class ToolbarItemBaseCollection
    {
        private readonly ToolStripItemCollection _strip;
        private readonly List<ToolbarItemBase> _items = new List<ToolbarItemBase>();

        internal ToolbarItemBaseCollection(ToolStripItemCollection strip)
        {
            _strip = strip;
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public int Add(ToolbarItemBase item)
        {
            _items.Add(item);
            _strip.Add(item.Separator);
            _strip.Add(item);
            return _items.Count - 1;
        }

        public MenuButtonItem Add(string text, EventHandler activate)
        {
            MenuButtonItem item = new MenuButtonItem(text, activate);
            Add(item);
            return item;
        }

        public void AddRange(ToolbarItemBase[] items)
        {
            foreach (ToolbarItemBase item in items)
                Add(item);
        }

        public void Clear()
        {
            _items.Clear();
            _strip.Clear();
        }

        public void CopyTo(ToolbarItemBase[] array, int index)
        {
            _items.CopyTo(array, index);
        }
    }
}
