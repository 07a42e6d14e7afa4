// Stands in for the host program AutoShop.exe that the manager installs packages into: it is not
// rebuilt; this exe only carries the host's file version (read by the manager's version checks)
// and, when started, shows an empty window.
using System.Windows.Forms;

namespace AutoShop
{
    static class Program
    {
        static void Main()
        {
            Application.Run(new Form { Text = "AutoShop" });
        }
    }
}
