/*
 * Professional tool strip renderer that draws with SandBarColorTable's colors instead of the
 * defaults.
 */
using System.Windows.Forms;

namespace ZalteVo.Common
{
	public class ProfessionalToolStripRenderer : ToolStripProfessionalRenderer
    {
        public ProfessionalToolStripRenderer()
            : base(new SandBarColorTable())
        {
        }
    }
}
