/*
 * Exposes a TreeTableView to UI Automation as a fragment root that also answers the Grid pattern.
 * The constructor stores the control and registers fixed properties; navigation wraps the first or
 * last top-level node in a new node fragment provider on each call. Grid rows map to top-level
 * Nodes by index and columns to Model.ColumnCount, and GetItem pairs the two in a cell provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Automation;
using System.Windows.Automation.Provider;

namespace ZalteVo
{
    internal class TreeTableViewUiaProvider : ZalteVo.Common.AbstractFragmentRootProvider, IGridProvider
    {
        private TreeTableView _control = null;

        public TreeTableViewUiaProvider(TreeTableView control)
        {
            // The null check must come before the AddStaticProperty calls, since the AutomationId
            // one reads control.Name.
            if (control == null)
            {
                throw new System.ArgumentNullException("control");
            }
            this._control = control;
            this.AddStaticProperty(AutomationElementIdentifiers.ControlTypeProperty.Id, ControlType.Custom.Id);
            this.AddStaticProperty(AutomationElementIdentifiers.ClassNameProperty.Id, "TreeTableView");
            this.AddStaticProperty(AutomationElementIdentifiers.LocalizedControlTypeProperty.Id, "TTView");
            this.AddStaticProperty(AutomationElementIdentifiers.AutomationIdProperty.Id, this._control.Name);
            this.AddStaticProperty(AutomationElementIdentifiers.IsKeyboardFocusableProperty.Id, true);
            this.AddStaticProperty(AutomationElementIdentifiers.IsControlElementProperty.Id, true);
            this.AddStaticProperty(AutomationElementIdentifiers.IsContentElementProperty.Id, true);
            // Advertising the Grid pattern here relies on GetPatternProvider returning this
            // provider for that pattern id.
            this.AddStaticProperty(AutomationElementIdentifiers.IsGridPatternAvailableProperty.Id, true);
        }

        protected override IRawElementProviderFragment GetFirstChild()
        {
            // An empty Nodes collection yields null, meaning the root has no children.
            if (!this.Control.Nodes.Any())
                return null;

            // Each call passes a new empty list, so fragments never share one.
            return new TreeTableViewNodeUiaFragmentProvider(this.Control.Nodes.First(), this, this, new List<int>());
        }

        public IRawElementProviderSimple GetItem(int row, int column)
        {
            // An empty grid throws ApplicationException, not a range error, whatever the
            // arguments.
            if (!this._control.Nodes.Any())
            {
                throw new System.ApplicationException("Grid contains no items");
            }
            // Rows index top-level nodes only; with 3 nodes, row 3 throws
            // ArgumentOutOfRangeException.
            if (!(_control.Nodes.Count > row))
            {
                throw new System.ArgumentOutOfRangeException("row");
            }
            if (!(_control.Model.ColumnCount > column))
            {
                throw new System.ArgumentOutOfRangeException("column");
            }
            return new TreeTableViewCellUiaProvider(this, this._control.Nodes[row], column);
        }

        protected override IRawElementProviderFragment GetLastChild()
        {
            if (!this.Control.Nodes.Any())
                return null;

            return new TreeTableViewNodeUiaFragmentProvider(this.Control.Nodes.Last(), this, this, new List<int>());
        }

        protected override string GetName()
        {
            return "TreeTableView";
        }

        public override object GetPatternProvider(int patternId)
        {
            if (patternId == GridPatternIdentifiers.Pattern.Id)
            {
                return this;
            }

            return base.GetPatternProvider(patternId);
        }

        protected override IntPtr GetWindowHandle()
        {
            return this._control.Handle;
        }

        public int ColumnCount
        {
            get
            {
                return this._control.Model.ColumnCount;
            }
        }

        public TreeTableView Control
        {
            get
            {
                return this._control;
            }
        }

        public override ProviderOptions ProviderOptions
        {
            get
            {
                // Server-side provider whose calls use COM threading.
                return ProviderOptions.ServerSideProvider | ProviderOptions.UseComThreading;
            }
        }

        public int RowCount
        {
            get
            {
                // Counts top-level nodes only, so nested nodes never add rows; an empty control
                // reports 0.
                if (!this._control.Nodes.Any())
                    return 0;

                return this._control.Nodes.Count;
            }
        }
    }
}
