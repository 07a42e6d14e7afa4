// Stand-in for the outside library's user32/kernel32/gdi32 wrappers. On Windows each calls the
// real API; under Mono, which has none of them, each does the same work through the WinForms
// toolkit: messages go through its own dispatch to the window's WndProc, thread hooks become
// message filters, and the list view messages that Mono's ListView does not answer are answered
// from the ListView's own API.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace _3S.CoDeSys.PInvoke
{
    public static class User32
    {
        public delegate IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam);

        public enum HookType
        {
            WH_KEYBOARD = 2,
            WH_MOUSE = 7
        }

        public enum ShowCommand
        {
            SW_HIDE = 0,
            SW_SHOWNA = 8
        }

        public static int SendMessage(IntPtr hWnd, uint msg, uint wParam, uint lParam)
        {
            IntPtr wp = (IntPtr)unchecked((int)wParam), lp = (IntPtr)unchecked((int)lParam);
            if (!Toolkit.IsMono)
                return NativeSendMessage(hWnd, (int)msg, wp, lp).ToInt32();
            ListView listView = Control.FromHandle(hWnd) as ListView;
            if (listView != null && msg == (uint)Win32Messages.LVM_SCROLL)
            {
                Toolkit.Scroll(Toolkit.FindScrollBar(listView, true), wp.ToInt32());
                Toolkit.Scroll(Toolkit.FindScrollBar(listView, false), lp.ToInt32());
                return 1;
            }
            return Toolkit.SendMessage(hWnd, (int)msg, wp, lp).ToInt32();
        }

        public static int SendMessage(IntPtr hWnd, uint msg, uint wParam, ref LVHITTESTINFO lParam)
        {
            if (!Toolkit.IsMono)
                return NativeSendMessage(hWnd, (int)msg, (IntPtr)unchecked((int)wParam), ref lParam).ToInt32();
            ListView listView = Control.FromHandle(hWnd) as ListView;
            if (listView != null && msg == (uint)Win32Messages.LVM_SUBITEMHITTEST)
            {
                // As Windows does, the sub-item is the column under the point, whatever sub-items the row holds.
                ListViewItem item = listView.HitTest(lParam.pt.x, lParam.pt.y).Item;
                lParam.iItem = lParam.iSubItem = -1;
                int nLeft = item != null ? item.Bounds.Left : 0;
                ColumnHeader[] columns = new ColumnHeader[listView.Columns.Count];
                ((System.Collections.ICollection)listView.Columns).CopyTo(columns, 0);
                Array.Sort(columns, (a, b) => a.DisplayIndex.CompareTo(b.DisplayIndex));
                foreach (ColumnHeader column in columns)
                {
                    if (item != null && lParam.pt.x >= nLeft && lParam.pt.x < nLeft + column.Width)
                    {
                        lParam.iItem = item.Index;
                        lParam.iSubItem = column.Index;
                    }
                    nLeft += column.Width;
                }
                return lParam.iItem;
            }
            IntPtr p = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(LVHITTESTINFO)));
            try
            {
                Marshal.StructureToPtr(lParam, p, false);
                int result = Toolkit.SendMessage(hWnd, (int)msg, (IntPtr)unchecked((int)wParam), p).ToInt32();
                lParam = (LVHITTESTINFO)Marshal.PtrToStructure(p, typeof(LVHITTESTINFO));
                return result;
            }
            finally
            {
                Marshal.FreeHGlobal(p);
            }
        }

        public static IntPtr GetParent(IntPtr hWnd)
        {
            return Toolkit.IsMono ? (IntPtr)Toolkit.Call("GetParent", hWnd, false) : NativeGetParent(hWnd);
        }

        /// <summary>The state of a key: bit 0x8000 is set while it is down.</summary>
        public static ushort GetKeyState(int nVirtKey)
        {
            if (!Toolkit.IsMono)
                return unchecked((ushort)NativeGetKeyState(nVirtKey));
            Keys key = (Keys)nVirtKey;
            // Under Mono, only Ctrl, Shift, Alt and the three mouse buttons are known, and any
            // other key reads as up. The toggle bit 0x0001, which Windows sets for keys such as
            // Caps Lock, is never set.
            bool bDown = key == Keys.ControlKey ? (Control.ModifierKeys & Keys.Control) != 0
                : key == Keys.ShiftKey ? (Control.ModifierKeys & Keys.Shift) != 0
                : key == Keys.Menu ? (Control.ModifierKeys & Keys.Alt) != 0
                : key == Keys.LButton ? (Control.MouseButtons & MouseButtons.Left) != 0
                : key == Keys.RButton ? (Control.MouseButtons & MouseButtons.Right) != 0
                : key == Keys.MButton && (Control.MouseButtons & MouseButtons.Middle) != 0;
            return (ushort)(bDown ? 0x8000 : 0);
        }

        public static bool ShowWindow(IntPtr hWnd, short nCmdShow)
        {
            if (!Toolkit.IsMono)
                return NativeShowWindow(hWnd, nCmdShow);
            // Under Mono, every command except SW_HIDE shows the window. The result is whatever
            // the toolkit's SetVisible returns, where Windows returns whether the window was
            // visible before.
            return (bool)Toolkit.Call("SetVisible", hWnd, nCmdShow != (short)ShowCommand.SW_HIDE, false);
        }

        /// <summary>
        /// Waits, with the left button down at pt (client coordinates of hWnd), until the mouse
        /// leaves the drag rectangle (true) or the button is released (false).
        /// </summary>
        public static bool DragDetect(IntPtr hWnd, POINT pt)
        {
            if (!Toolkit.IsMono)
                return NativeDragDetect(hWnd, pt);
            Control control = Control.FromHandle(hWnd);
            Point start = control != null ? control.PointToScreen(new Point(pt.x, pt.y)) : Cursor.Position;
            Size drag = SystemInformation.DragSize;
            Rectangle rect = new Rectangle(start.X - drag.Width / 2, start.Y - drag.Height / 2, drag.Width, drag.Height);
            while ((Control.MouseButtons & MouseButtons.Left) != 0)
            {
                if (!rect.Contains(Cursor.Position))
                    return true;
                // Windows captures the mouse and waits in a loop of its own. This loop instead
                // pumps every pending message, so other handlers run while it waits.
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return false;
        }

        /// <summary>
        /// Under Mono only the owner (GWL_HWNDPARENT) can be set: the window is given the top-level
        /// window of the control as its owner.
        /// </summary>
        public static IntPtr SetWindowLong(IntPtr hWnd, int nIndex, IntPtr dwNewLong)
        {
            if (!Toolkit.IsMono)
                return NativeSetWindowLong(hWnd, nIndex, dwNewLong);
            Control owner = Control.FromHandle(dwNewLong);
            IntPtr previous;
            s_owners.TryGetValue(hWnd, out previous);
            // Under Mono, any other index, or a handle that is not a control, changes nothing. The
            // value returned is the owner last stored here for the window, or zero if none was
            // stored.
            if (nIndex == GWL_HWNDPARENT && owner != null)
            {
                Toolkit.Call("SetOwner", hWnd, (owner.TopLevelControl ?? owner).Handle);
                s_owners[hWnd] = dwNewLong;
            }
            return previous;
        }

        private const int GWL_HWNDPARENT = -8;

        /// <summary>The owner each window was given through SetWindowLong, which returns the one it replaces.</summary>
        private static readonly Dictionary<IntPtr, IntPtr> s_owners = new Dictionary<IntPtr, IntPtr>();

        public static IntPtr SetWindowsHookEx(HookType hookType, HookProc lpfn, IntPtr hMod, uint dwThreadId)
        {
            if (!Toolkit.IsMono)
                return NativeSetWindowsHookEx((int)hookType, lpfn, hMod, dwThreadId);
            HookFilter filter = new HookFilter(hookType, lpfn);
            Application.AddMessageFilter(filter);
            // Under Mono, hMod and dwThreadId are ignored, and the handle is a counter kept here
            // rather than a Windows hook handle.
            IntPtr handle = (IntPtr)(++s_nLastHook);
            s_hooks[handle] = filter;
            return handle;
        }

        public static bool UnhookWindowsHookEx(IntPtr hhk)
        {
            if (!Toolkit.IsMono)
                return NativeUnhookWindowsHookEx(hhk);
            HookFilter filter;
            if (!s_hooks.TryGetValue(hhk, out filter))
                return false;
            s_hooks.Remove(hhk);
            Application.RemoveMessageFilter(filter);
            return true;
        }

        /// <summary>Under Mono each hook is a message filter of its own, so no next hook is called here.</summary>
        public static IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam)
        {
            return Toolkit.IsMono ? IntPtr.Zero : NativeCallNextHookEx(hhk, nCode, wParam, lParam);
        }

        private static int s_nLastHook;
        private static readonly Dictionary<IntPtr, HookFilter> s_hooks = new Dictionary<IntPtr, HookFilter>();

        /// <summary>
        /// A thread hook under Mono: it sees the thread's keyboard or mouse messages before their
        /// window does, as a hook does, and a non-zero answer swallows the message.
        /// </summary>
        private class HookFilter : IMessageFilter
        {
            private readonly HookType _type;
            private readonly HookProc _proc;

            internal HookFilter(HookType type, HookProc proc)
            {
                _type = type;
                _proc = proc;
            }

            public bool PreFilterMessage(ref Message m)
            {
                if (_type == HookType.WH_KEYBOARD)
                {
                    bool bDown = m.Msg == (int)Win32Messages.WM_KEYDOWN || m.Msg == (int)Win32Messages.WM_SYSKEYDOWN;
                    if (!bDown && m.Msg != (int)Win32Messages.WM_KEYUP && m.Msg != (int)Win32Messages.WM_SYSKEYUP)
                        return false;
                    // Bit 31 of the key flags tells a release.
                    long nFlags = (m.LParam.ToInt64() & 0x7FFFFFFF) | (bDown ? 0 : 0x80000000);
                    return _proc(0, m.WParam, (IntPtr)nFlags) != IntPtr.Zero;
                }
                if (m.Msg < (int)Win32Messages.WM_MOUSEFIRST || m.Msg > (int)Win32Messages.WM_MOUSELAST)
                    return false;
                // The wHitTestCode and dwExtraInfo fields stay zero here, where a Windows mouse
                // hook fills them.
                MOUSEHOOKSTRUCT data = new MOUSEHOOKSTRUCT { hwnd = m.HWnd };
                data.pt.x = Cursor.Position.X;
                data.pt.y = Cursor.Position.Y;
                IntPtr p = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MOUSEHOOKSTRUCT)));
                try
                {
                    Marshal.StructureToPtr(data, p, false);
                    return _proc(0, (IntPtr)m.Msg, p) != IntPtr.Zero;
                }
                finally
                {
                    Marshal.FreeHGlobal(p);
                }
            }
        }

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern IntPtr NativeSendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern IntPtr NativeSendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref LVHITTESTINFO lParam);

        [DllImport("user32.dll", EntryPoint = "GetParent")]
        private static extern IntPtr NativeGetParent(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "GetKeyState")]
        private static extern short NativeGetKeyState(int nVirtKey);

        [DllImport("user32.dll", EntryPoint = "ShowWindow")]
        private static extern bool NativeShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll", EntryPoint = "DragDetect")]
        private static extern bool NativeDragDetect(IntPtr hWnd, POINT pt);

        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        private static extern IntPtr NativeSetWindowLong(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

        [DllImport("user32.dll", EntryPoint = "SetWindowsHookEx")]
        private static extern IntPtr NativeSetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hMod, uint dwThreadId);

        [DllImport("user32.dll", EntryPoint = "UnhookWindowsHookEx")]
        private static extern bool NativeUnhookWindowsHookEx(IntPtr hhk);

        [DllImport("user32.dll", EntryPoint = "CallNextHookEx")]
        private static extern IntPtr NativeCallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);
    }

    public static class Kernel32
    {
        public static uint GetCurrentThreadId()
        {
#pragma warning disable 618
            return Toolkit.IsMono ? (uint)AppDomain.GetCurrentThreadId() : NativeGetCurrentThreadId();
#pragma warning restore 618
        }

        [DllImport("kernel32.dll", EntryPoint = "GetCurrentThreadId")]
        private static extern uint NativeGetCurrentThreadId();
    }

    public static class Gdi32
    {
        /// <summary>Under Mono a font handle is the Font's own GDI+ object, which the Font frees.</summary>
        public static bool DeleteObject(IntPtr hObject)
        {
            // Under Mono, any handle, not only a font's, is reported as deleted, and nothing is
            // freed.
            return Toolkit.IsMono || NativeDeleteObject(hObject);
        }

        [DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
        private static extern bool NativeDeleteObject(IntPtr hObject);
    }
}
