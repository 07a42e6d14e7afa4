// Stand-in for UIAutomationTypes, which Mono lacks: the identifier classes and enums that the
// library's UI Automation providers name. Ids are the published UI Automation ids.
namespace System.Windows.Automation
{
    public class AutomationIdentifier
    {
        internal AutomationIdentifier(int id, string programmaticName)
        {
            Id = id;
            ProgrammaticName = programmaticName;
        }

        public int Id { get; private set; }
        public string ProgrammaticName { get; private set; }
    }

    public class AutomationProperty : AutomationIdentifier
    {
        internal AutomationProperty(int id, string name) : base(id, name) { }
    }

    public class AutomationPattern : AutomationIdentifier
    {
        internal AutomationPattern(int id, string name) : base(id, name) { }
    }

    public class ControlType : AutomationIdentifier
    {
        internal ControlType(int id, string name) : base(id, name) { }

        public static readonly ControlType Custom = new ControlType(50025, "ControlType.Custom");
    }

    public static class AutomationElementIdentifiers
    {
        public static readonly AutomationProperty NameProperty = new AutomationProperty(30005, "AutomationElementIdentifiers.NameProperty");
        public static readonly AutomationProperty ControlTypeProperty = new AutomationProperty(30003, "AutomationElementIdentifiers.ControlTypeProperty");
        public static readonly AutomationProperty LocalizedControlTypeProperty = new AutomationProperty(30004, "AutomationElementIdentifiers.LocalizedControlTypeProperty");
        public static readonly AutomationProperty IsKeyboardFocusableProperty = new AutomationProperty(30009, "AutomationElementIdentifiers.IsKeyboardFocusableProperty");
        public static readonly AutomationProperty IsEnabledProperty = new AutomationProperty(30010, "AutomationElementIdentifiers.IsEnabledProperty");
        public static readonly AutomationProperty AutomationIdProperty = new AutomationProperty(30011, "AutomationElementIdentifiers.AutomationIdProperty");
        public static readonly AutomationProperty ClassNameProperty = new AutomationProperty(30012, "AutomationElementIdentifiers.ClassNameProperty");
        public static readonly AutomationProperty HelpTextProperty = new AutomationProperty(30013, "AutomationElementIdentifiers.HelpTextProperty");
        public static readonly AutomationProperty IsControlElementProperty = new AutomationProperty(30016, "AutomationElementIdentifiers.IsControlElementProperty");
        public static readonly AutomationProperty IsContentElementProperty = new AutomationProperty(30017, "AutomationElementIdentifiers.IsContentElementProperty");
        public static readonly AutomationProperty NativeWindowHandleProperty = new AutomationProperty(30020, "AutomationElementIdentifiers.NativeWindowHandleProperty");
        public static readonly AutomationProperty IsExpandCollapsePatternAvailableProperty = new AutomationProperty(30028, "AutomationElementIdentifiers.IsExpandCollapsePatternAvailableProperty");
        public static readonly AutomationProperty IsGridItemPatternAvailableProperty = new AutomationProperty(30029, "AutomationElementIdentifiers.IsGridItemPatternAvailableProperty");
        public static readonly AutomationProperty IsGridPatternAvailableProperty = new AutomationProperty(30030, "AutomationElementIdentifiers.IsGridPatternAvailableProperty");
        public static readonly AutomationProperty IsInvokePatternAvailableProperty = new AutomationProperty(30031, "AutomationElementIdentifiers.IsInvokePatternAvailableProperty");
        public static readonly AutomationProperty IsSelectionItemPatternAvailableProperty = new AutomationProperty(30036, "AutomationElementIdentifiers.IsSelectionItemPatternAvailableProperty");
        public static readonly AutomationProperty IsValuePatternAvailableProperty = new AutomationProperty(30043, "AutomationElementIdentifiers.IsValuePatternAvailableProperty");
    }

    public static class InvokePatternIdentifiers { public static readonly AutomationPattern Pattern = new AutomationPattern(10000, "InvokePatternIdentifiers.Pattern"); }
    public static class SelectionPatternIdentifiers { public static readonly AutomationPattern Pattern = new AutomationPattern(10001, "SelectionPatternIdentifiers.Pattern"); }
    public static class ValuePatternIdentifiers { public static readonly AutomationPattern Pattern = new AutomationPattern(10002, "ValuePatternIdentifiers.Pattern"); }
    public static class ExpandCollapsePatternIdentifiers { public static readonly AutomationPattern Pattern = new AutomationPattern(10005, "ExpandCollapsePatternIdentifiers.Pattern"); }
    public static class GridPatternIdentifiers { public static readonly AutomationPattern Pattern = new AutomationPattern(10006, "GridPatternIdentifiers.Pattern"); }
    public static class GridItemPatternIdentifiers { public static readonly AutomationPattern Pattern = new AutomationPattern(10007, "GridItemPatternIdentifiers.Pattern"); }
    public static class SelectionItemPatternIdentifiers { public static readonly AutomationPattern Pattern = new AutomationPattern(10010, "SelectionItemPatternIdentifiers.Pattern"); }
    public static class TogglePatternIdentifiers { public static readonly AutomationPattern Pattern = new AutomationPattern(10015, "TogglePatternIdentifiers.Pattern"); }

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
