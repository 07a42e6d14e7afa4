/*
 * Vertical scroll bar that lets code in this assembly force its window handle to be recreated
 * through the protected RecreateHandle.
 */
using System.Windows.Forms;

namespace ZalteVo
{
    class MyVScrollBar : VScrollBar
    {
        public MyVScrollBar()
            : base()
        {
        }
 
        internal void ForceRecreateHandle()
        {
            this.RecreateHandle();
        }
    }
}
