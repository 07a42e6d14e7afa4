using System.Windows.Forms;

namespace ZalteVo
{
    /// <summary>
    /// Summary description for UnselectableButton.
    /// </summary>
    public class UnselectableButton : Button
    {

        public UnselectableButton()
        {
            // Clicking this button never moves keyboard focus to it.
            SetStyle(ControlStyles.Selectable, false);
        }
    }
}
