// The library's example: one window with a tab per control family, each fed a little data
// through the controls' public API.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ZalteVo;
using ZalteVo.Controls;

namespace ZalteVoExample
{
    /// <summary>A row of the example's tree table: its cell values and child rows.</summary>
    internal class ExampleNode : ITreeTableNode
    {
        /// <summary>
        /// Every node of one tree shares this model, and it raises the insert and change events.
        /// </summary>
        private readonly ITreeTableModel _model;
        /// <summary>
        /// There is one value per column, and GetValue indexes it directly, so each row needs as
        /// many values as the model has columns, which is three here.
        /// </summary>
        private readonly object[] _values;
        private readonly List<ExampleNode> _children = new List<ExampleNode>();

        /// <summary>
        /// The constructor does not attach the node anywhere: children are attached through Add,
        /// and roots through the model's AddRootNode.
        /// </summary>
        public ExampleNode(ITreeTableModel model, ExampleNode parent, params object[] values)
        {
            _model = model;
            _values = values;
            Parent = parent;
        }

        /// <summary>Appends a child and tells the model, so that the view shows it.</summary>
        public ExampleNode Add(params object[] values)
        {
            ExampleNode child = new ExampleNode(_model, this, values);
            _children.Add(child);
            // The event is raised after the child is appended, so its index is the new last one;
            // under motor, Speed gets 0 and Current gets 1.
            _model.RaiseInserted(new TreeTableModelEventArgs(this, _children.Count - 1, child));
            return child;
        }

        public ITreeTableNode GetChild(int nIndex) { return _children[nIndex]; }
        /// <summary>
        /// The node must be an ExampleNode for the cast to work; a node that is not a child gives
        /// -1.
        /// </summary>
        public int GetIndex(ITreeTableNode node) { return _children.IndexOf((ExampleNode)node); }
        public object GetValue(int nColumnIndex) { return _values[nColumnIndex]; }
        public bool IsEditable(int nColumnIndex) { return _model.IsColumnEditable(nColumnIndex); }

        public void SetValue(int nColumnIndex, object value)
        {
            _values[nColumnIndex] = value;
            // A root node has no Parent, so its index is looked up in the model's Sentinel, while
            // the event still carries the null Parent; for the pump row, that is
            // Sentinel.GetIndex(pump).
            ITreeTableNode parent = Parent ?? _model.Sentinel;
            _model.RaiseChanged(new TreeTableModelEventArgs(Parent, parent.GetIndex(this), this));
        }

        /// <summary>
        /// Swaps the two entries in the list only and raises no model event.
        /// </summary>
        public void SwapChildren(int nIndex1, int nIndex2)
        {
            ExampleNode node = _children[nIndex1];
            _children[nIndex1] = _children[nIndex2];
            _children[nIndex2] = node;
        }

        public int ChildCount { get { return _children.Count; } }
        public bool HasChildren { get { return _children.Count > 0; } }
        /// <summary>
        /// The parent is set once at construction and never changes afterwards.
        /// </summary>
        public ITreeTableNode Parent { get; private set; }
    }

    internal class ExampleForm : Form
    {
        public ExampleForm()
        {
            Text = "ZalteVo example";
            ClientSize = new Size(760, 520);
            TabControl tabs = new TabControl { Dock = DockStyle.Fill };
            // The first five tabs are built here and wrapped by Page, while the others build their
            // own TabPage.
            tabs.TabPages.Add(Page("Tree table", CreateTreeTable()));
            tabs.TabPages.Add(Page("Lists", CreateLists()));
            tabs.TabPages.Add(Page("Colours", CreateColours()));
            tabs.TabPages.Add(Page("Containers", CreateContainers()));
            tabs.TabPages.Add(Page("Small controls", CreateSmallControls()));
            tabs.TabPages.Add(GfxEdTab.Create());
            tabs.TabPages.Add(PropertyGridTab.Create());
            tabs.TabPages.Add(TableGridTab.Create());
            tabs.TabPages.Add(EditorTab.Create());
            Controls.Add(tabs);
        }

        private static TabPage Page(string stText, Control content)
        {
            TabPage page = new TabPage(stText);
            // The content is docked to fill, so it follows the size of the tab.
            content.Dock = DockStyle.Fill;
            page.Controls.Add(content);
            return page;
        }

        private static Control CreateTreeTable()
        {
            TreeTableView view = new TreeTableView { GridLines = true, OpenEditOnDblClk = true, ImmediateEdit = true };
            DefaultTreeTableModel model = new DefaultTreeTableModel();
            model.AddColumn("Name", HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            model.AddColumn("Value", HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, true);
            model.AddColumn("Unit", HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            // The model is given to the view before any node is added, and Add raises its insert
            // events on this same model.
            view.Model = model;
            ExampleNode motor = new ExampleNode(model, null, "Motor", "on", "");
            model.AddRootNode(motor);
            motor.Add("Speed", "1450", "rpm");
            // Add returns the new child, so the chained call puts Limit under Current, not under
            // Motor.
            motor.Add("Current", "3.2", "A").Add("Limit", "4.0", "A");
            ExampleNode pump = new ExampleNode(model, null, "Pump", "off", "");
            model.AddRootNode(pump);
            pump.Add("Pressure", "2.5", "bar");
            // Only the Name and Value columns are given widths.
            view.Columns[0].Width = 160;
            view.Columns[1].Width = 100;
            return view;
        }

        private class Tags : ITagListViewItemProvider
        {
            public TagListViewItem[] GetTagListViewItems()
            {
                // Each call returns a new array, with ids 1 to 3.
                return new[] { new TagListViewItem(1, "motor"), new TagListViewItem(2, "pump"), new TagListViewItem(3, "valve") };
            }
        }

        private class Images : IZoomableImageListViewItemProvider
        {
            public ZoomableImageListViewItem[] GetZoomableImageListViewItems(int iPreferedSize)
            {
                // The swatches are made at the size the view asks for, so each call creates new
                // bitmaps.
                return new[] { new ZoomableImageListViewItem(1, "red", Swatch(Color.Red, iPreferedSize)), new ZoomableImageListViewItem(2, "green", Swatch(Color.Green, iPreferedSize)) };
            }

            private static Image Swatch(Color color, int nSize)
            {
                Bitmap bitmap = new Bitmap(nSize, nSize);
                using (Graphics g = Graphics.FromImage(bitmap))
                    g.Clear(color);
                return bitmap;
            }
        }

        private static Control CreateLists()
        {
            // The panel fills row by row in the order the controls are added: the tree and tags on
            // top, the icons and images below.
            TableLayoutPanel panel = new TableLayoutPanel { ColumnCount = 2, RowCount = 2 };
            TreeViewEx tree = new TreeViewEx { Dock = DockStyle.Fill };
            // Nodes.Add returns the new node, so Motor and Pump become children of Plant.
            tree.Nodes.Add("Plant").Nodes.AddRange(new[] { new TreeNode("Motor"), new TreeNode("Pump") });
            tree.ExpandAll();
            TagListView tags = new TagListView { Dock = DockStyle.Fill };
            tags.SetTagListViewItemProvider(new Tags());
            // The system icons are 32 pixels high (Mono has no smaller ones): the rows are made as high.
            IconListBox icons = new IconListBox { Dock = DockStyle.Fill, FixedItemHeight = 32 };
            icons.Items.AddRange(new object[] { new IconListboxItem("Information", SystemIcons.Information), new IconListboxItem("Warning", SystemIcons.Warning) });
            ZoomableImageListView images = new ZoomableImageListView { Dock = DockStyle.Fill };
            images.SetZoomableImageListViewItemProvider(new Images());
            panel.Controls.AddRange(new Control[] { tree, tags, icons, images });
            return panel;
        }

        /// <summary>
        /// This is kept as a field, unlike the other controls, so that the instance handler can
        /// reach it.
        /// </summary>
        private readonly Label _colorName = new Label { AutoSize = true };

        // The picker holds its handlers weakly: the form, which lives as long as the window, handles the event.
        private void OnSelectedColorChanged(object sender, EventArgs e)
        {
            // The sender is the picker, because this handler is attached only to the picker.
            _colorName.Text = ((ColorPicker)sender).Color.Name;
        }

        private Control CreateColours()
        {
            FlowLayoutPanel panel = new FlowLayoutPanel();
            ColorPicker picker = new ColorPicker { Color = Color.SteelBlue, Width = 200 };
            Label label = _colorName;
            // The event fires only on a change, so the start colour's name is shown here, which is
            // "SteelBlue".
            label.Text = picker.Color.Name;
            picker.SelectedColorChanged += OnSelectedColorChanged;
            ColorAlphaControl alpha = new ColorAlphaControl();
            // The alpha control starts from the same colour as the picker.
            alpha.Initialize(new Rectangle(0, 0, 250, 24), 128, Color.SteelBlue);
            panel.Controls.AddRange(new Control[] { picker, label, alpha });
            return panel;
        }

        private static Control CreateContainers()
        {
            SplitContainerEx split = new SplitContainerEx();
            ExpandableGroupBox group = new ExpandableGroupBox { Text = "Expandable group", Dock = DockStyle.Top, Height = 120, Collapsible = true };
            group.Controls.Add(new Label { Text = "Collapse me with the header.", AutoSize = true, Location = new Point(10, 30) });
            HeadlineGroupBox headline = new HeadlineGroupBox { Text = "Headline group", Dock = DockStyle.Top, Height = 100 };
            headline.Controls.Add(new Label { Text = "Content", AutoSize = true, Location = new Point(10, 30) });
            // Docking works in reverse order of addition, so group, which is added last, is docked
            // first and takes the top, with headline beneath it.
            split.Panel1.Controls.AddRange(new Control[] { headline, group });
            VerticalTabControl vertical = new VerticalTabControl { Dock = DockStyle.Fill };
            vertical.TabPages.Add(new VerticalTabPage { Text = "General" });
            vertical.TabPages.Add(new VerticalTabPage { Text = "Advanced" });
            InfoBarControl info = new InfoBarControl { Dock = DockStyle.Bottom, HeaderText = "Info bar", Height = 80, ContentControl = new Label { Text = "Some information." } };
            // The info bar is docked to the bottom first, and vertical then fills the rest.
            split.Panel2.Controls.AddRange(new Control[] { vertical, info });
            return split;
        }

        private static Control CreateSmallControls()
        {
            FlowLayoutPanel panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown };
            // The item height matches the 32-pixel system icons, as in the icon list.
            IconComboBox iconCombo = new IconComboBox { Width = 200, ItemHeight = 32 };
            iconCombo.Items.AddRange(new object[] { new IconComboBoxItem("Information", SystemIcons.Information, 1), new IconComboBoxItem("Error", SystemIcons.Error, 2) });
            iconCombo.SelectedIndex = 0;
            ComboBoxWithToolTips tipCombo = new ComboBoxWithToolTips { Width = 200 };
            tipCombo.Items.AddRange(new object[] { "first entry", "second entry" });
            ToolBarEx toolBar = new ToolBarEx { Dock = DockStyle.None, Width = 200, ImageList = new ImageList() };
            // The image indexes 0 and 1 are the ones the two buttons refer to.
            toolBar.ImageList.Images.Add(SystemIcons.Information);
            toolBar.ImageList.Images.Add(SystemIcons.Warning);
            toolBar.Buttons.AddRange(new[] { new ToolBarButton { ImageIndex = 0 }, new ToolBarButton { ImageIndex = 1 } });
            ProgressControl progress = new ProgressControl { Width = 300 };
            progress.NextTask("Copying", 4, "files");
            progress.TaskProgress("a.txt", 1);
            UnselectableButton button = new UnselectableButton { Text = "Unselectable", AutoSize = true };
            // The lambda captures progress, and each click reports b.txt with 1 again.
            button.Click += (sender, e) => progress.TaskProgress("b.txt", 1);
            panel.Controls.AddRange(new Control[] { toolBar, iconCombo, tipCombo, progress, button });
            return panel;
        }

        /// <summary>
        /// Windows Forms needs a single-threaded apartment on its UI thread.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            // Visual styles are enabled before any control is created.
            Application.EnableVisualStyles();
            Application.Run(new ExampleForm());
        }
    }
}
