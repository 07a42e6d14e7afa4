/*
 * Exposes a GfxEdControl to UI Automation as the root of a fragment tree. The constructor
 * registers fixed property values. Each child or selection query builds a fresh GfxCellUiaProvider
 * for a top-level cell, passing this provider as parent, the cell's index in Cells and an empty
 * list. The provider answers the Selection pattern itself, reporting the control's SelectedCells
 * and allowing several cells or none.
 */
using _3S.CoDeSys.Utilities;
using System;
using System.Collections.Generic;
using System.Windows.Automation;
using System.Windows.Automation.Provider;

namespace ZalteVo
{
    public class GfxEdControlUiaProvider : ZalteVo.Common.AbstractFragmentRootProvider, ISelectionProvider
    {
        /// <summary>
        /// The UI Automation provider-description property, registered by its numeric id alongside
        /// the named identifiers below.
        /// </summary>
        private const int ProviderDescriptionPropertyId = 30107;

        private GfxEdControl _control;
        public GfxEdControlUiaProvider(GfxEdControl control)
        {
            _control = control;
            this.AddStaticProperty(AutomationElementIdentifiers.ControlTypeProperty.Id, ControlType.Custom.Id);
            this.AddStaticProperty(AutomationElementIdentifiers.LocalizedControlTypeProperty.Id, "GfxEdControl");
            this.AddStaticProperty(ProviderDescriptionPropertyId, @"UI Automation Provider for GfxEdControl");
            this.AddStaticProperty(AutomationElementIdentifiers.HelpTextProperty.Id, "GfxEdControl is a common container control for graphical languages");
            // _control.Name is read once here, so the automation id stays the name the control had
            // when this provider was built.
            this.AddStaticProperty(AutomationElementIdentifiers.AutomationIdProperty.Id, _control.Name);
            this.AddStaticProperty(AutomationElementIdentifiers.IsKeyboardFocusableProperty.Id, true);
            this.AddStaticProperty(AutomationElementIdentifiers.IsControlElementProperty.Id, true);
            this.AddStaticProperty(AutomationElementIdentifiers.IsContentElementProperty.Id, true);
        }

        public override IRawElementProviderFragment ElementProviderFromPoint(double x, double y)
        {
            return null;
        }

        /// <summary>
        /// Each call returns a new provider object, with index 0 and an empty list for the first
        /// top-level cell; an empty Cells collection yields no child.
        /// </summary>
        protected override IRawElementProviderFragment GetFirstChild()
        {
            if (_control.Cells.Count > 0)
                return new GfxCellUiaProvider(_control.Cells[0], this, 0, new List<int>());
            else
                return null;
        }

        /// <summary>
        /// Index is Cells.Count - 1; the count guards the empty case where that would be -1.
        /// </summary>
        protected override IRawElementProviderFragment GetLastChild()
        {
            if (_control.Cells.Count > 0)
                return new GfxCellUiaProvider(_control.Cells[_control.Cells.Count - 1], this, _control.Cells.Count - 1, new List<int>());
            else
                return null;
        }

        protected override string GetName()
        {
            return "GfxEdControl";
        }

        /// <summary>
        /// Returning this works because the class implements ISelectionProvider; every other
        /// pattern id is left to the base class.
        /// </summary>
        public override object GetPatternProvider(int patternId)
        {
            if (patternId == SelectionPatternIdentifiers.Pattern.Id)
            {
                return this;
            }
            else
                return base.GetPatternProvider(patternId);
        }

        public override object GetPropertyValue(int propertyId)
        {
            return base.GetPropertyValue(propertyId);
        }

        /// <summary>
        /// The index handed to each provider is the cell's position in Cells, matching the index
        /// used by GetFirstChild and GetLastChild.
        /// </summary>
        public IRawElementProviderSimple[] GetSelection()
        {
            List<IRawElementProviderSimple> selectedCellProviders = new List<IRawElementProviderSimple>();
            foreach (GfxCell selectedCell in _control.SelectedCells)
            {
                // Providers are built per call like the child providers, so repeated GetSelection
                // calls return distinct provider objects for the same cells.
                IRawElementProviderSimple selectedCellAccessibility = new GfxCellUiaProvider(selectedCell, this, _control.Cells.IndexOf(selectedCell), new List<int>());
                selectedCellProviders.Add(selectedCellAccessibility);
            }
            return selectedCellProviders.ToArray();
        }

        /// <summary>
        /// Reading Handle on a WinForms control creates the window handle if it does not exist yet.
        /// </summary>
        protected override IntPtr GetWindowHandle()
        {
            return _control.Handle;
        }

        public bool CanSelectMultiple
        {
            get { return true; }
        }

        public bool IsSelectionRequired
        {
            // Because a selection is not required, an empty SelectedCells makes GetSelection
            // return an empty array.
            get { return false; }
        }
    }
}
