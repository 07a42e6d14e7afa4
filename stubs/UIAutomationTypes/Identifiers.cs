// Stand-in for UIAutomationTypes, which Mono lacks: the identifier classes and enums that the
// library's UI Automation providers name. Ids are the published UI Automation ids.
namespace System.Windows.Automation
{
    /// <summary>
    /// Holds only the numeric Id in this stub; the UIAutomationTypes class also offers
    /// ProgrammaticName and CompareTo.
    /// </summary>
    public class AutomationIdentifier
    {
        internal AutomationIdentifier(int id)
        {
            Id = id;
        }

        public int Id { get; private set; }
    }

    public class AutomationProperty : AutomationIdentifier
    {
        internal AutomationProperty(int id) : base(id) { }
    }

    public class AutomationPattern : AutomationIdentifier
    {
        internal AutomationPattern(int id) : base(id) { }
    }

    /// <summary>
    /// Only Custom is defined here, unlike UIAutomationTypes, whose ControlType also provides
    /// Button, List, Tree and the other standard control types.
    /// </summary>
    public class ControlType : AutomationIdentifier
    {
        internal ControlType(int id) : base(id) { }

        public static readonly ControlType Custom = new ControlType(50025);
    }

    public static class AutomationElementIdentifiers
    {
        public static readonly AutomationProperty NameProperty = new AutomationProperty(30005);
        public static readonly AutomationProperty ControlTypeProperty = new AutomationProperty(30003);
        public static readonly AutomationProperty LocalizedControlTypeProperty = new AutomationProperty(30004);
        public static readonly AutomationProperty IsKeyboardFocusableProperty = new AutomationProperty(30009);
        public static readonly AutomationProperty IsEnabledProperty = new AutomationProperty(30010);
        public static readonly AutomationProperty AutomationIdProperty = new AutomationProperty(30011);
        public static readonly AutomationProperty ClassNameProperty = new AutomationProperty(30012);
        public static readonly AutomationProperty HelpTextProperty = new AutomationProperty(30013);
        public static readonly AutomationProperty IsControlElementProperty = new AutomationProperty(30016);
        public static readonly AutomationProperty IsContentElementProperty = new AutomationProperty(30017);
        public static readonly AutomationProperty IsExpandCollapsePatternAvailableProperty = new AutomationProperty(30028);
        public static readonly AutomationProperty IsGridItemPatternAvailableProperty = new AutomationProperty(30029);
        public static readonly AutomationProperty IsGridPatternAvailableProperty = new AutomationProperty(30030);
        public static readonly AutomationProperty IsInvokePatternAvailableProperty = new AutomationProperty(30031);
        public static readonly AutomationProperty IsSelectionItemPatternAvailableProperty = new AutomationProperty(30036);
        public static readonly AutomationProperty IsValuePatternAvailableProperty = new AutomationProperty(30043);
    }

    public static class InvokePatternIdentifiers { public static readonly AutomationPattern Pattern = new AutomationPattern(10000); }
    public static class SelectionPatternIdentifiers { public static readonly AutomationPattern Pattern = new AutomationPattern(10001); }
    public static class ValuePatternIdentifiers { public static readonly AutomationPattern Pattern = new AutomationPattern(10002); }
    public static class ExpandCollapsePatternIdentifiers { public static readonly AutomationPattern Pattern = new AutomationPattern(10005); }
    public static class GridPatternIdentifiers { public static readonly AutomationPattern Pattern = new AutomationPattern(10006); }
    public static class GridItemPatternIdentifiers { public static readonly AutomationPattern Pattern = new AutomationPattern(10007); }
    public static class SelectionItemPatternIdentifiers { public static readonly AutomationPattern Pattern = new AutomationPattern(10010); }
    public static class TogglePatternIdentifiers { public static readonly AutomationPattern Pattern = new AutomationPattern(10015); }

    public enum ExpandCollapseState
    {
        Collapsed,
        Expanded,
        PartiallyExpanded,
        LeafNode
    }

    public enum ToggleState
    {
        Off,
        On,
        Indeterminate
    }
}
