// Stand-ins for the outside controls library's colour and UI helpers.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace _3S.CoDeSys.ControlsContrib.Common
{
    public static class ColorHelper
    {
        /// <summary>Blends the two colours: alpha 255 gives the first, 0 the second.</summary>
        public static Color CalculateColor(Color front, Color back, int alpha)
        {
            return Color.FromArgb(
                (front.R * alpha + back.R * (255 - alpha)) / 255,
                (front.G * alpha + back.G * (255 - alpha)) / 255,
                (front.B * alpha + back.B * (255 - alpha)) / 255);
        }

        /// <summary>The light background of tool windows: the control colour lightened towards the window colour.</summary>
        public static Color GetVSNetBackgroundColor()
        {
            return CalculateColor(SystemColors.Control, SystemColors.Window, 220);
        }

        /// <summary>The soft selection colour: the highlight colour blended into the window colour.</summary>
        public static Color GetVSNetSelectionColor()
        {
            return CalculateColor(SystemColors.Highlight, SystemColors.Window, 70);
        }
    }

    public static class UIHelper
    {
        /// <summary>The innermost focused control of the active form that is a T, or null.</summary>
        public static T GetFirstFocusedUiElement<T>() where T : Control
        {
            Control control = Form.ActiveForm;
            T found = control as T;
            while (control != null)
            {
                ContainerControl container = control as ContainerControl;
                control = container != null ? container.ActiveControl : null;
                if (control is T)
                    found = (T)control;
            }
            return found;
        }
    }
}
