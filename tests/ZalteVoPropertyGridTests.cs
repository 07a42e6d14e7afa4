/*
 * A Provider hands a PropertyModel its root nodes and an optional filter. The model builds its own
 * tree under Sentinel when reloaded and loaded, and PropertyControl shows the provider's
 * properties. Node builds provider nodes, a null value making a category. Tree prints a tree as
 * first-column values with children in brackets, for the assertions to compare. After each change
 * of sort, category or filter the tests call Load again, with Reload first when a new filter is
 * set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using ZalteVo;

namespace Tests
{
    public class ZalteVoPropertyGridTests
    {
        /// <summary>
        /// Clone is memberwise, so a clone shares DataObject and the other references.
        /// </summary>
        class Item : IPropertyItem
        {
            public PropertyAccess Access { get; set; }
            public string Category { get; set; }
            public object DataObject { get; set; }
            public string Description { get; set; }
            public ITreeTableViewEditorFactory EditorFactory { get; set; }
            public Guid EditorGuid { get; set; }
            public string LowerBound { get; set; }
            public string Name { get; set; }
            public IPropertyObjectWrapper ObjectWrapper { get; set; }
            public ITreeTableViewRendererFactory RendererFactory { get; set; }
            public Guid RendererGuid { get; set; }
            public object Tag { get; set; }
            public PropertyType Type { get; set; }
            public string UpperBound { get; set; }
            public object Clone() { return MemberwiseClone(); }
        }

        /// <summary>A provider as the program hands one in: its nodes, a model, and maybe a filter.</summary>
        class Provider : IPropertyModelProvider
        {
            public readonly PropertyModel Model = new PropertyModel();
            public List<IPropertyNode> Roots = new List<IPropertyNode>();
            public IPropertyFilter Filter;
            public event PropertyModelEventHandler ChangedProperties;
            public IPropertyComparer PropertyComparer { get { return null; } }
            public IPropertyFilter PropertyFilter { get { return Filter; } }
            public IPropertyModel PropertyModel { get { return Model; } }
            public IPropertyNode[] PropertyRootNodes { get { return Roots.ToArray(); } }
            public string ProviderName { get { return "test"; } }
        }

        class HideFilter : IPropertyFilter
        {
            public PropertyFilterType Type;
            /// <summary>
            /// Only the node named Drive gets the chosen filter type; all others are shown.
            /// </summary>
            public PropertyFilterType Filter(IPropertyNode node) { return node.PropertyItem.Name == "Drive" ? Type : PropertyFilterType.SHOW; }
            public string SortByCategory { get; set; }
        }

        /// <summary>
        /// Every item is writable; a null value gives a CATEGORY node and any other an INT node.
        /// nSortFlag is what sorting by type compares.
        /// </summary>
        static PropertyNode Node(string stName, string stCategory, object value, int nSortFlag, params PropertyNode[] children)
        {
            var node = new PropertyNode(null, null, new Item { Name = stName, Category = stCategory, DataObject = value, Access = PropertyAccess.WRITE_ACCESS,
                Type = value == null ? PropertyType.CATEGORY : PropertyType.INT, Description = stName + " help" }, stName, nSortFlag);
            foreach (PropertyNode child in children)
                node.AppendChild(child);
            return node;
        }

        /// <summary>
        /// The model is tied to its provider before Reload and Load, so its tree exists before any
        /// assertion.
        /// </summary>
        static Provider Loaded(params IPropertyNode[] roots)
        {
            var provider = new Provider();
            provider.Roots.AddRange(roots);
            provider.Model.PropertyModelProvider = provider;
            provider.Model.Reload();
            provider.Model.Load();
            return provider;
        }

        /// <summary>
        /// For example, Drive with children Mode and Speed prints "Drive(Mode Speed)"; a leaf
        /// prints its value alone.
        /// </summary>
        static string Tree(ITreeTableNode node)
        {
            return string.Join(" ", Enumerable.Range(0, node.ChildCount).Select(i => node.GetChild(i))
                .Select(child => child.GetValue(0) + (child.HasChildren ? "(" + Tree(child) + ")" : "")));
        }

        [Fact]
        public void PropertyControlShowsSelectsAndEditsTheProvidersProperties()
        {
            PropertyNode speed = Node("Speed", "Drive", 1450, 1);
            var provider = new Provider();
            provider.Roots.Add(Node("General", "General", null, 1, Node("Name", "General", 7, 1)));
            provider.Roots.Add(Node("Drive", "Drive", null, 2, speed));
            var changes = new List<PropertyModelEventArgs>();
            provider.Model.ChangedProperties += (sender, e) => changes.Add(e);
            using (var form = new Form())
            {
                // The control is given only the provider, with no Reload or Load here, yet it
                // shows the two roots.
                var control = new PropertyControl { Dock = DockStyle.Fill, PropertyModelProvider = provider };
                form.Controls.Add(control);
                form.Show();
                Application.DoEvents();
                Assert.Equal(2, control.GetNodeCount());

                control.ChangeSelection(new IPropertyNode[] { speed });
                Assert.Same(speed, control.GetSelectedNodes().Single());

                // This maps the provider node to its model node and then to its view row; column 1
                // is the value.
                TreeTableViewNode viewNode = control.GetViewNode(provider.Model.GetModelNode(speed));
                viewNode.Focus(1);
                Assert.True(viewNode.BeginEdit(1));
                TextBox editor = viewNode.View.Controls[0].Controls.OfType<TextBox>().Single();
                Assert.Equal("1450", editor.Text);
                editor.Text = "1500";
                // The text "1500" comes back as the int 1500, matching the item's INT type.
                viewNode.EndEdit(1, false);
                // The edit reaches the provider's node, is told with it, and the view shows it.
                Assert.Equal(1500, speed.PropertyItem.DataObject);
                Assert.Same(speed, changes.Single().Node);
                Assert.Equal(1500, changes.Single().Value);
                Assert.Equal(1500, viewNode.CellValues[1]);
            }
        }

        [Fact]
        public void FilterShowsACategoryAndHidesNodesAloneOrWithTheirChildren()
        {
            // "Drive|Expert" gives Drive two categories, and GetCategories lists each once, in the
            // order met. Equal sort flags sort by name, so Drive comes before General and Mode
            // before Speed.
            Provider provider = Loaded(Node("General", "General", null, 1, Node("Name", "General", 7, 1)),
                Node("Drive", "Drive|Expert", null, 1, Node("Speed", "Drive", 1450, 1), Node("Mode", "Expert", 2, 1)));
            PropertyModel model = provider.Model;
            Assert.Equal(new[] { "General", "Drive", "Expert" }, model.GetCategories());
            Assert.Equal("Drive(Mode Speed) General(Name)", Tree(model.Sentinel));

            // Only nodes in the category stay, with the parents leading to them. Mode is Expert
            // and Drive lists Expert, so two nodes remain.
            model.SortByCategory = "Expert";
            model.Load();
            Assert.Equal("Drive(Mode)", Tree(model.Sentinel));
            Assert.Equal(2, model.NodeCount);

            var filter = new HideFilter { Type = PropertyFilterType.HIDE };
            provider.Filter = filter;
            model.Reload();
            model.Load();
            // A node hidden alone leaves its children in its place.
            Assert.Equal("General(Name) Mode Speed", Tree(model.Sentinel));
            // The hidden node has no model node of its own.
            Assert.Null(model.GetModelNode(provider.Roots[1]));

            // Now Speed and Mode go with Drive; only Load follows this change.
            filter.Type = PropertyFilterType.HIDE_ALSO_CHILDS;
            model.Load();
            Assert.Equal("General(Name)", Tree(model.Sentinel));
        }

        [Fact]
        public void SortOrdersEachLevelByTypeOrNameBothWays()
        {
            // b has sort flag 2 and the rest have 1, so ascending by type puts A and c, by name,
            // before b. Descending reverses every level, children too.
            PropertyModel model = Loaded(Node("b", "", 1, 2), Node("A", "", null, 1, Node("z", "", 1, 1), Node("y", "", 1, 1)), Node("c", "", 1, 1)).Model;
            // By type the sort flags decide; equal flags sort by name.
            Assert.Equal("A(y z) c b", Tree(model.Sentinel));
            model.SortAscending = false;
            model.Load();
            Assert.Equal("b c A(z y)", Tree(model.Sentinel));

            // Without type, names alone decide: c b A descending, A b c ascending.
            model.SortByType = false;
            model.Load();
            Assert.Equal("c b A(z y)", Tree(model.Sentinel));
            model.SortAscending = true;
            model.Load();
            Assert.Equal("A(y z) b c", Tree(model.Sentinel));
        }

        [Fact]
        public void LoadNamesTheNodesThatAreNewAndFindsNodesByTheirPath()
        {
            Provider provider = Loaded(Node("Drive", "", null, 1, Node("Speed", "", 1, 1)));
            PropertyModel model = provider.Model;
            // The id is the names from the root joined by dots. A second Load with nothing new
            // returns no ids.
            Assert.Equal("Speed", model.GetNodeFromStringId("Drive.Speed").PropertyItem.Name);
            Assert.Empty(model.Load());

            ((PropertyNode)provider.Roots[0]).AppendChild(Node("Mode", "", 1, 1));
            provider.Roots.Add(Node("Pump", "", null, 1, Node("Pressure", "", 1, 1)));
            // Only the topmost new nodes are named: Pump, but not its child Pressure.
            Assert.Equal(new[] { "Drive.Mode", "Pump" }, model.Load());
            // GetProviderNode maps a model node back to the provider's own node.
            Assert.Same(provider.Roots[1], model.GetProviderNode(model.GetNodeFromStringId("Pump")));
        }
    }
}
