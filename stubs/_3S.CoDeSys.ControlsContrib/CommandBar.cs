// Stand-in for the outside controls library's command bar context menu, on a ContextMenuStrip.
using System;
using System.Windows.Forms;

namespace _3S.CoDeSys.ControlsContrib.CommandBar
{
    public class CommandBarContextMenu : ContextMenuStrip
    {
        public CommandBarContextMenu()
        {
            Items = new CommandBarItemCollection(base.Items);
        }

        public new CommandBarItemCollection Items { get; private set; }
    }

    public class CommandBarItemCollection
    {
        private readonly ToolStripItemCollection _items;

        internal CommandBarItemCollection(ToolStripItemCollection items)
        {
            _items = items;
        }

        public CommandBarCheckBox AddCheckBox(string text)
        {
            CommandBarCheckBox checkBox = new CommandBarCheckBox(text);
            _items.Add(checkBox);
            return checkBox;
        }

        public CommandBarButton AddButton(string text, EventHandler click)
        {
            CommandBarButton button = new CommandBarButton(text);
            button.Click += click;
            _items.Add(button);
            return button;
        }

        public void AddSeparator()
        {
            _items.Add(new ToolStripSeparator());
        }

        public void Clear()
        {
            _items.Clear();
        }
    }

    public class CommandBarButton : ToolStripMenuItem
    {
        public CommandBarButton(string text) : base(text) { }
    }

    public class CommandBarCheckBox : ToolStripMenuItem
    {
        public CommandBarCheckBox(string text) : base(text) { }

        public bool IsChecked
        {
            get { return Checked; }
            set { Checked = value; }
        }
    }
}
