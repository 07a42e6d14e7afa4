// The example's property grid tab: an object's properties shown and edited through an
// IPropertyModelProvider.
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ZalteVo;

namespace ZalteVoExample
{
    /// <summary>The object whose properties the grid shows.</summary>
    internal class Motor
    {
        /// <summary>
        /// Every public property needs both Category and Description, because PropertyRootNodes
        /// reads both and dereferences them, so a property without them throws there. These
        /// attributes give two groups: General with Name and Enabled, and Drive with Speed and
        /// CurrentLimit.
        /// </summary>
        [Category("General"), Description("The motor's name.")]
        public string Name { get; set; } = "Motor 1";

        [Category("General"), Description("Whether the motor may run.")]
        public bool Enabled { get; set; } = true;

        [Category("Drive"), Description("Speed in rpm.")]
        public int Speed { get; set; } = 1450;

        [Category("Drive"), Description("Current limit in A.")]
        public double CurrentLimit { get; set; } = 4.5;
    }

    /// <summary>A property as the grid sees it; Tag holds the PropertyInfo.</summary>
    internal class ExamplePropertyItem : IPropertyItem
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

        /// <summary>
        /// This is a shallow copy, so the clone shares Tag, DataObject and the other reference
        /// values.
        /// </summary>
        public object Clone() { return MemberwiseClone(); }
    }

    /// <summary>Hands the object's properties to the grid, under a node per category; writes edits back and tells of them.</summary>
    internal class ObjectPropertyProvider : IPropertyModelProvider
    {
        private readonly object _target;
        /// <summary>
        /// The provider owns this model and listens to its changes from the constructor onward.
        /// </summary>
        private readonly PropertyModel _model = new PropertyModel();

        public ObjectPropertyProvider(object target)
        {
            _target = target;
            _model.ChangedProperties += OnModelChangedProperties;
        }

        public event PropertyModelEventHandler ChangedProperties;
        /// <summary>
        /// Returning null supplies neither a comparer nor a filter.
        /// </summary>
        public IPropertyComparer PropertyComparer { get { return null; } }
        public IPropertyFilter PropertyFilter { get { return null; } }
        public IPropertyModel PropertyModel { get { return _model; } }
        /// <summary>
        /// For a Motor, this is "Motor".
        /// </summary>
        public string ProviderName { get { return _target.GetType().Name; } }

        public IPropertyNode[] PropertyRootNodes
        {
            get
            {
                // Fresh nodes that read the current values are built on every get. GroupBy keeps
                // the order in which each category first appears among the properties that
                // GetProperties returns.
                return _target.GetType().GetProperties().GroupBy(p => p.GetCustomAttribute<CategoryAttribute>().Category).Select(group =>
                {
                    // The category node's item carries the CATEGORY type and is given no access,
                    // value or description.
                    PropertyNode category = new PropertyNode(null, null, new ExamplePropertyItem { Name = group.Key, Category = group.Key, Type = PropertyType.CATEGORY }, group.Key);
                    foreach (PropertyInfo property in group)
                        category.AppendChild(new PropertyNode(null, category, new ExamplePropertyItem
                        {
                            Name = property.Name, Category = group.Key, Access = PropertyAccess.WRITE_ACCESS, Tag = property,
                            Description = property.GetCustomAttribute<DescriptionAttribute>().Description, DataObject = property.GetValue(_target),
                            Type = property.PropertyType == typeof(bool) ? PropertyType.BOOL : property.PropertyType == typeof(int) ? PropertyType.INT
                                : property.PropertyType == typeof(double) ? PropertyType.DOUBLE : PropertyType.STRING
                        }, property.Name));
                    // The cast makes the element type IPropertyNode, so ToArray yields
                    // IPropertyNode[].
                    return (IPropertyNode)category;
                }).ToArray();
            }
        }

        /// <summary>
        /// PropertyInfo.SetValue does not convert, so e.Value must already have the property's
        /// type; Speed, for example, needs an int.
        /// </summary>
        private void OnModelChangedProperties(object sender, PropertyModelEventArgs e)
        {
            ((PropertyInfo)e.Node.PropertyItem.Tag).SetValue(_target, e.Value);
            // Listeners are told only after the object has been written, so they read the new
            // value.
            ChangedProperties?.Invoke(this, e);
        }
    }

    internal static class PropertyGridTab
    {
        public static TabPage Create()
        {
            Motor motor = new Motor();
            TabPage page = new TabPage("Property grid");
            PropertyControl grid = new PropertyControl { Name = "propertyControl", Dock = DockStyle.Fill, ShowExpert = true };
            Label state = new Label { Name = "motorState", Dock = DockStyle.Bottom, Height = 24 };
            ObjectPropertyProvider provider = new ObjectPropertyProvider(motor);
            // The label is rebuilt from the object itself after each edit.
            provider.ChangedProperties += (sender, e) => state.Text = Describe(motor);
            // The initial text is "Motor: Motor 1, enabled True, 1450 rpm, limit 4.5 A".
            state.Text = Describe(motor);
            grid.PropertyModelProvider = provider;
            page.Controls.Add(grid);
            // The label is docked to the bottom first, and the grid fills the rest.
            page.Controls.Add(state);
            return page;
        }

        private static string Describe(Motor motor)
        {
            return string.Format("Motor: {0}, enabled {1}, {2} rpm, limit {3} A", motor.Name, motor.Enabled, motor.Speed, motor.CurrentLimit);
        }
    }
}
