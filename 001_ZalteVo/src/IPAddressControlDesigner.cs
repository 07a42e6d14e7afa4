/*
 * Windows Forms designer for IPAddressControl. It offers only moving when the control sizes
 * itself, and adds a baseline snap line so the control can be aligned with neighbouring text.
 */
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Windows.Forms.Design;
using System.Collections;
using System.Drawing.Design;
using System.Windows.Forms;

namespace ZalteVo
{
    class IPAddressControlDesigner : ControlDesigner
    {
        public override SelectionRules SelectionRules
        {
            get
            {
                // With AutoSize on, the control sets its own size, so no sizing handles are
                // offered. Otherwise all four edges can be dragged.
                if (this.Control.AutoSize)
                {
                    return SelectionRules.Moveable | SelectionRules.Visible;
                }
                return SelectionRules.Moveable | SelectionRules.Visible | SelectionRules.TopSizeable | SelectionRules.BottomSizeable | SelectionRules.LeftSizeable | SelectionRules.RightSizeable;
            }
        }

        public override IList SnapLines
        {
            get
            {
                // The cast assumes this designer is attached only to IPAddressControl; any other
                // control type would throw here.
                IPAddressControl ipAddressControl = (IPAddressControl)this.Control;

                IList snapLines = base.SnapLines;

                snapLines.Add(new System.Windows.Forms.Design.Behavior.SnapLine(System.Windows.Forms.Design.Behavior.SnapLineType.Baseline, ipAddressControl.Baseline));

                return snapLines;
            }
        }
    }
}
