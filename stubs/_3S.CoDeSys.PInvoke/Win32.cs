// Stand-in for the outside library's Win32 declarations: message numbers and structures.
using System;
using System.Runtime.InteropServices;

namespace _3S.CoDeSys.PInvoke
{
    public enum Win32Messages
    {
        WM_DESTROY = 0x0002,
        WM_PAINT = 0x000F,
        WM_SETCURSOR = 0x0020,
        WM_NOTIFY = 0x004E,
        WM_NCHITTEST = 0x0084,
        WM_NCLBUTTONDOWN = 0x00A1,
        WM_KEYDOWN = 0x0100,
        WM_KEYUP = 0x0101,
        WM_CHAR = 0x0102,
        WM_SYSKEYDOWN = 0x0104,
        WM_SYSKEYUP = 0x0105,
        WM_HSCROLL = 0x0114,
        WM_VSCROLL = 0x0115,
        WM_MOUSEFIRST = 0x0200,
        WM_LBUTTONDOWN = 0x0201,
        WM_LBUTTONDBLCLK = 0x0203,
        WM_RBUTTONDOWN = 0x0204,
        WM_MBUTTONDOWN = 0x0207,
        WM_MOUSEWHEEL = 0x020A,
        /// <summary>
        /// With this value WM_MOUSEHWHEEL (0x020E) falls outside the range, so the Mono mouse hook
        /// skips it.
        /// </summary>
        WM_MOUSELAST = 0x020D,
        WM_CAPTURECHANGED = 0x0215,
        WM_PRINT = 0x0317,
        WM_PRINTCLIENT = 0x0318,
        LVM_FIRST = 0x1000,
        LVM_SCROLL = LVM_FIRST + 20,
        LVM_GETHEADER = LVM_FIRST + 31,
        LVM_SUBITEMHITTEST = LVM_FIRST + 57
    }

    public enum LVM
    {
        SCROLL = Win32Messages.LVM_SCROLL
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int x;
        public int y;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct NMHDR
    {
        public IntPtr hwndFrom;
        public IntPtr idFrom;
        public int code;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct LVHITTESTINFO
    {
        public POINT pt;
        public uint flags;
        public int iItem;
        public int iSubItem;
        public int iGroup;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct MOUSEHOOKSTRUCT
    {
        public POINT pt;
        public IntPtr hwnd;
        public uint wHitTestCode;
        public IntPtr dwExtraInfo;
    }
}
