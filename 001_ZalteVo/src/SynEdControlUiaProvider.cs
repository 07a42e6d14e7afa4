using System;
using System.Windows.Automation;
using System.Windows.Automation.Provider;
using ZalteVo.Common;

namespace ZalteVo
{
    /// <summary>
    /// Provides static properties for the UI Automation framework about the control itself.
    /// </summary>
    /// <see cref="IRawElementProviderFragment"/>
    class SynEdControlUiaProvider : AbstractSimpleProvider, IValueProvider
    {
        private SynEdControl _control;

        #region IValueProvider members

        // Indicates whether the value of the element can be changed.
        public bool IsReadOnly
        {
            // The value can always be set through automation; SetValue replaces the whole control
            // text.
            get { return false;  } // Always allow setting values
        }

        // The value of this element.
        public string Value
        {
            get { return _control.Text; }
        }

        #endregion

        public SynEdControlUiaProvider(SynEdControl control)
        {
            if (control == null) { throw new ArgumentNullException("control"); }
            _control = control;

            AddStaticProperty(AutomationElementIdentifiers.ControlTypeProperty.Id, ControlType.Custom.Id);
            AddStaticProperty(AutomationElementIdentifiers.ClassNameProperty.Id, "SynEdControl");
            AddStaticProperty(AutomationElementIdentifiers.LocalizedControlTypeProperty.Id, "SynEdControl");
            // The automation id is read once, at construction, so renaming the control later has
            // no effect.
            AddStaticProperty(AutomationElementIdentifiers.AutomationIdProperty.Id, _control.Name);
            
            AddStaticProperty(AutomationElementIdentifiers.IsKeyboardFocusableProperty.Id, true);
            AddStaticProperty(AutomationElementIdentifiers.IsControlElementProperty.Id, true);
            AddStaticProperty(AutomationElementIdentifiers.IsContentElementProperty.Id, true);
            AddStaticProperty(AutomationElementIdentifiers.IsValuePatternAvailableProperty.Id, true);
        }

        protected override IntPtr GetWindowHandle()
        {
            return _control.Handle;
        }

        public override object GetPatternProvider(int patternId)
        {
            // Return a reference that supports the value pattern.
            if (patternId == ValuePatternIdentifiers.Pattern.Id)
                return this as IValueProvider;    

            // All other patterns are not supported on the control itself.
            return base.GetPatternProvider(patternId);
        }

        public void SetValue(string value)
        {
            _control.Text = value;
        }
    }
}
