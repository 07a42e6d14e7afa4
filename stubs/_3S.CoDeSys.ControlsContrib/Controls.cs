// Stand-in for the outside controls library's WizardControl. The library's callers only name it
// to find this assembly's icons (Resources/*.ico, blank placeholders).
using System.Windows.Forms;

namespace _3S.CoDeSys.ControlsContrib.Controls
{
    public class WizardControl : UserControl
    {
    }
}
