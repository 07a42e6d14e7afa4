/*
 * Smart-tag support for the group box in the designer. The designer supplies one action list per
 * request; the list exposes a chosen set of the control's properties grouped under "General" and
 * "Tooltip". Getters read the control directly, while setters go through the property descriptors
 * so that edits pass through the designer's change tracking.
 */
using System.Windows.Forms;
using System.ComponentModel.Design;
using System.ComponentModel;
using System.Windows.Forms.Design;
using ZalteVo;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Windows.Forms.Design.Behavior;

namespace ZalteVo
{
    /// <summary>
    /// Wraps the component being designed; each bound property mirrors one public property of the
    /// control.
    /// </summary>
    class ExpandableGroupBoxActionList : DesignerActionList
    {

        public ExpandableGroupBoxActionList(IComponent component)
            : base(component)
        {

        }

        // Bound properties
        public bool Collapsed
        {
            get
            {
                return ((ExpandableGroupBox)Component).Collapsed;
            }
            set
            {
                // Setting the value through the property descriptor, not the control, lets the
                // designer record the change for undo and code serialization.
                TypeDescriptor.GetProperties(Component)["Collapsed"].SetValue(Component, value);
            }
        }

        public bool Collapsible
        {
            get
            {
                return ((ExpandableGroupBox)Component).Collapsible;
            }
            set
            {
                TypeDescriptor.GetProperties(Component)["Collapsible"].SetValue(Component, value);
            }
        }

        public Font HeaderFont
        {
            get
            {
                return ((ExpandableGroupBox)Component).HeaderFont;
            }
            set
            {
                TypeDescriptor.GetProperties(Component)["HeaderFont"].SetValue(Component, value);
            }
        }

        public string HeaderTooltip
        {
            get
            {
                return ((ExpandableGroupBox)Component).HeaderTooltip;
            }
            set
            {
                TypeDescriptor.GetProperties(Component)["HeaderTooltip"].SetValue(Component, value);
            }
        }

        public int HeaderTooltipAutoPopDelay
        {
            get
            {
                return ((ExpandableGroupBox)Component).HeaderTooltipAutoPopDelay;
            }
            set
            {
                TypeDescriptor.GetProperties(Component)["HeaderTooltipAutoPopDelay"].SetValue(Component, value);
            }
        }

        public int HeaderTooltipDelay
        {
            get
            {
                return ((ExpandableGroupBox)Component).HeaderTooltipDelay;
            }
            set
            {
                TypeDescriptor.GetProperties(Component)["HeaderTooltipDelay"].SetValue(Component, value);
            }
        }

        /// <summary>
        /// Shown as "Header Text" but bound to the control's Text property.
        /// </summary>
        public string Title
        {
            get
            {
                return ((ExpandableGroupBox)Component).Text;
            }
            set
            {
                TypeDescriptor.GetProperties(Component)["Text"].SetValue(Component, value);
            }
        }

        /// <summary>
        /// Property item names must match this class's property names exactly, because they are
        /// resolved by name; category names group items under their headers.
        /// </summary>
        public override DesignerActionItemCollection GetSortedActionItems()
        {
            DesignerActionItemCollection items = new DesignerActionItemCollection();

            items.Add(new DesignerActionHeaderItem("General Settings", "General"));
            items.Add(new DesignerActionPropertyItem("Title",
                "Header Text", "General"));
            items.Add(new DesignerActionPropertyItem("HeaderFont",
                "Header Font", "General"));
            items.Add(new DesignerActionPropertyItem("Collapsible",
                "Collapsible", "General"));
            items.Add(new DesignerActionPropertyItem("Collapsed",
                "Collapsed", "General"));

            items.Add(new DesignerActionHeaderItem("Tooltip Settings", "Tooltip"));
            items.Add(new DesignerActionPropertyItem("HeaderTooltip",
                "Header Tooltip", "Tooltip"));
            items.Add(new DesignerActionPropertyItem("HeaderTooltipDelay",
                "Tooltip Delay (ms)", "Tooltip"));
            items.Add(new DesignerActionPropertyItem("HeaderTooltipAutoPopDelay",
                "Tooltip AutoPopDelay (ms)", "Tooltip"));
            return items;
        }
    }

    /// <summary>
    /// ParentControlDesigner lets child controls be dropped into the box at design time.
    /// </summary>
    class ExpandableGroupBoxDesigner : ParentControlDesigner
    {
        public override DesignerActionListCollection ActionLists
        {
            get
            {
                if (this.Control != null && (this.Control is ExpandableGroupBox))
                {
                    ExpandableGroupBox ctrl = (ExpandableGroupBox)this.Control;
                    // As a side effect of asking for the action lists, an empty Text is filled
                    // from Name.
                    if (!string.IsNullOrEmpty(ctrl.Name) && string.IsNullOrEmpty(ctrl.Text))
                        ctrl.Text = ctrl.Name;
                }

                // A new list is built on each request.
                DesignerActionListCollection actionLists = new DesignerActionListCollection();
                actionLists.Add(new ExpandableGroupBoxActionList(this.Control));
                return actionLists;
            }
        }
    }
}
