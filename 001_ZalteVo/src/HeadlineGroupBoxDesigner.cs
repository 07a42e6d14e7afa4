/*
 * Supplies the design-time smart tag panel for HeadlineGroupBox. The designer builds a new action
 * list every time ActionLists is read. The action list's proxy properties read straight from the
 * control but write through TypeDescriptor, so the designer sees each change as a property edit.
 * The Title proxy maps onto the control's Text.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;


namespace ZalteVo
{
	/// <summary>
	/// Designer for HeadlineGroupBox that supplies its action list.
	/// </summary>
	internal class HeadlineGroupBoxDesigner : ParentControlDesigner
	{
		public override DesignerActionListCollection ActionLists
		{
			get
			{
				if ((Control != null) && (Control is HeadlineGroupBox))
				{
					HeadlineGroupBox headlinegroupbox = (HeadlineGroupBox)Control;

					// Fills an empty header with the control's Name. The Text setter remeasures
					// the header and resizes the control, so this can change its height when the
					// smart tag is opened.
					if (!String.IsNullOrEmpty(headlinegroupbox.Name) && String.IsNullOrEmpty(headlinegroupbox.Text))
					{
						headlinegroupbox.Text = headlinegroupbox.Name;
					}
				}

				DesignerActionListCollection actionlist = new DesignerActionListCollection();
				// The action list wraps the same control instance, so its getters always reflect
				// the control's current state.
				actionlist.Add(new HeadlineGroupBoxActionList(Control));

				return actionlist;
			}
		}
	}

	/// <summary>
	/// Smart tag action list for HeadlineGroupBox.
	/// </summary>
	internal class HeadlineGroupBoxActionList : DesignerActionList
	{
		public HeadlineGroupBoxActionList(IComponent component) : base(component)
		{
		}

		/// <summary>
		/// Returns collection of DesignerActionItem objects used to build up the contents of the UserControl's SmartPanel
		/// </summary>
		/// <returns>The property controls shown in the Designer task pane.</returns>
		public override DesignerActionItemCollection GetSortedActionItems()
		{
			DesignerActionItemCollection items = new DesignerActionItemCollection();
			// The first argument of each property item must match a public property on this action
			// list. The category string groups the items under the header of the same category.
			items.Add(new DesignerActionHeaderItem("General Settings", "General"));
			// Title is the action list's own property, which forwards to the control's Text.
			items.Add(new DesignerActionPropertyItem("Title", "Header Text", "General"));
			items.Add(new DesignerActionPropertyItem("HeaderFont", "Header Font", "General"));
			items.Add(new DesignerActionPropertyItem("Collapsible", "Collapsible", "General"));
			items.Add(new DesignerActionPropertyItem("Collapsed", "Collapsed", "General"));

			items.Add(new DesignerActionHeaderItem("Tooltip Settings", "Tooltip"));
			items.Add(new DesignerActionPropertyItem("HeaderTooltip", "Header Tooltip", "Tooltip"));
			items.Add(new DesignerActionPropertyItem("HeaderTooltipDelay", "Tooltip Delay (ms)", "Tooltip"));
			items.Add(new DesignerActionPropertyItem("HeaderTooltipAutoPopDelay", "Tooltip AutoPopDelay (ms)", "Tooltip"));

			return items;
		}

		public bool Collapsed
		{
			get { return ((HeadlineGroupBox)Component).Collapsed; }
			// Writing through the PropertyDescriptor rather than the control's setter notifies the
			// design environment of the change, so it can be undone and serialized.
			set { TypeDescriptor.GetProperties(Component)["Collapsed"].SetValue(Component, value); }
		}

		public bool Collapsible
		{
			get { return ((HeadlineGroupBox)Component).Collapsible; }
			set { TypeDescriptor.GetProperties(Component)["Collapsible"].SetValue(Component, value); }
		}

		public Font HeaderFont
		{
			get { return ((HeadlineGroupBox)Component).HeaderFont; }
			set { TypeDescriptor.GetProperties(Component)["HeaderFont"].SetValue(Component, value); }
		}

		public string HeaderTooltip
		{
			get { return ((HeadlineGroupBox)Component).HeaderTooltip; }
			set { TypeDescriptor.GetProperties(Component)["HeaderTooltip"].SetValue(Component, value); }
		}

		public int HeaderTooltipAutoPopDelay
		{
			get { return ((HeadlineGroupBox)Component).HeaderTooltipAutoPopDelay; }
			set { TypeDescriptor.GetProperties(Component)["HeaderTooltipAutoPopDelay"].SetValue(Component, value); }
		}

		public int HeaderTooltipDelay
		{
			get { return ((HeadlineGroupBox)Component).HeaderTooltipDelay; }
			set { TypeDescriptor.GetProperties(Component)["HeaderTooltipDelay"].SetValue(Component, value); }
		}

		public string Title
		{
			get { return ((HeadlineGroupBox)Component).Text; }
			// The control's Text is set by its real property name, so Title stays a proxy only.
			set { TypeDescriptor.GetProperties(Component)["Text"].SetValue(Component, value); }
		}
	}
}
