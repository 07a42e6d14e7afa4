// Stand-in for UIAutomationProvider, which Mono lacks: the provider interfaces and enums that the
// library's UI Automation providers implement. No UI Automation client runs here, so
// AutomationInteropProvider hands out no provider.
namespace System.Windows.Automation.Provider
{
    [Flags]
    public enum ProviderOptions
    {
        ClientSideProvider = 1,
        ServerSideProvider = 2,
        NonClientAreaProvider = 4,
        OverrideProvider = 8,
        ProviderOwnsSetFocus = 16,
        UseComThreading = 32
    }

    public enum NavigateDirection
    {
        Parent,
        NextSibling,
        PreviousSibling,
        FirstChild,
        LastChild
    }

    public interface IRawElementProviderSimple
    {
        ProviderOptions ProviderOptions { get; }
        IRawElementProviderSimple HostRawElementProvider { get; }
        object GetPatternProvider(int patternId);
        object GetPropertyValue(int propertyId);
    }

    public interface IRawElementProviderFragment : IRawElementProviderSimple
    {
        Rect BoundingRectangle { get; }
        IRawElementProviderFragmentRoot FragmentRoot { get; }
        IRawElementProviderFragment Navigate(NavigateDirection direction);
        int[] GetRuntimeId();
        IRawElementProviderSimple[] GetEmbeddedFragmentRoots();
        void SetFocus();
    }

    public interface IRawElementProviderFragmentRoot : IRawElementProviderFragment
    {
        IRawElementProviderFragment ElementProviderFromPoint(double x, double y);
        IRawElementProviderFragment GetFocus();
    }

    public interface IGridProvider
    {
        int RowCount { get; }
        int ColumnCount { get; }
        IRawElementProviderSimple GetItem(int row, int column);
    }

    public interface IGridItemProvider
    {
        int Row { get; }
        int Column { get; }
        int RowSpan { get; }
        int ColumnSpan { get; }
        IRawElementProviderSimple ContainingGrid { get; }
    }

    public interface IValueProvider
    {
        bool IsReadOnly { get; }
        string Value { get; }
        void SetValue(string value);
    }

    public interface IToggleProvider
    {
        ToggleState ToggleState { get; }
        void Toggle();
    }

    public interface ISelectionProvider
    {
        bool CanSelectMultiple { get; }
        bool IsSelectionRequired { get; }
        IRawElementProviderSimple[] GetSelection();
    }

    public interface ISelectionItemProvider
    {
        bool IsSelected { get; }
        IRawElementProviderSimple SelectionContainer { get; }
        void Select();
        void AddToSelection();
        void RemoveFromSelection();
    }

    public interface IInvokeProvider
    {
        void Invoke();
    }

    public interface IExpandCollapseProvider
    {
        ExpandCollapseState ExpandCollapseState { get; }
        void Expand();
        void Collapse();
    }

    public static class AutomationInteropProvider
    {
        public const int RootObjectId = -25;

        /// <summary>No UI Automation client is served here: the message is answered with no provider.</summary>
        public static IntPtr ReturnRawElementProvider(IntPtr hwnd, IntPtr wParam, IntPtr lParam, IRawElementProviderSimple el)
        {
            return IntPtr.Zero;
        }

        /// <summary>
        /// Gives null for every window in this stub, unlike UIAutomationProvider, whose
        /// HostProviderFromHandle returns the host provider for the window's handle.
        /// </summary>
        public static IRawElementProviderSimple HostProviderFromHandle(IntPtr hwnd)
        {
            return null;
        }
    }
}
