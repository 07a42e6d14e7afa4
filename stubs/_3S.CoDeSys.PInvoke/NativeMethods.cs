// Stand-in for the outside library's NativeMethods (scroll position of a window): on Windows
// user32's GetScrollPos, under Mono the value of the control's own scroll bar.
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using _3S.CoDeSys.PInvoke;

namespace _3S.CoDeSys
{
    public static class NativeMethods
    {
        public static int GetScrollPosition(Control control, bool bHorizontal)
        {
            if (!Toolkit.IsMono)
                return GetScrollPos(control.Handle, bHorizontal ? 0 : 1);
            ScrollBar scrollBar = Toolkit.FindScrollBar(control, bHorizontal);
            return scrollBar != null ? scrollBar.Value : 0;
        }

        [DllImport("user32.dll")]
        private static extern int GetScrollPos(IntPtr hWnd, int nBar);
    }
}
