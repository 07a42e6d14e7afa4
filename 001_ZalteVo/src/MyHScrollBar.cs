/*
 * Horizontal scroll bar that lets code in this assembly force its window handle to be recreated
 * through the protected RecreateHandle.
 */
using System.Windows.Forms;

namespace ZalteVo
{
    class MyHScrollBar : HScrollBar
    {
        public MyHScrollBar()
            : base()
        {
        }
 
        internal void ForceRecreateHandle()
        {
            this.RecreateHandle();
        }
    }
}
