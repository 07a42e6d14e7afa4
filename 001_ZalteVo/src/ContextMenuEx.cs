using System.Windows.Forms;

namespace ZalteVo
{
    /// <summary>
    /// An extension to ContextMenu that is based on the ContextMenuStrip. By default, it behaves much 
    /// like a ContextMenuStrip.
    /// </summary>
    public class ContextMenuEx : ContextMenuStrip
    {
    }
}
