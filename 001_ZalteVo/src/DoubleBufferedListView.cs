/*
 * List view with double buffering that passes custom-draw notifications to the base handler only
 * while message 0xF is being handled, and swallows those arriving at any other time.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace ZalteVo
{
    internal class DoubleBufferedListView : ListView
    {
        /// <summary>
        /// True only while the base handler processes message 0xF; read when a notification
        /// arrives.
        /// </summary>
        bool isInWmPaintMsg;

        public DoubleBufferedListView()
        {
            this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            this.DoubleBuffered = true;
        }

        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case 0xF:
                    isInWmPaintMsg = true;
                    base.WndProc(ref m);
                    isInWmPaintMsg = false;
                    break;

                case 0x204E:
                    // This message carries an NMHDR in its LParam, and only its code field is
                    // examined.
                    NMHDR nmhdr = (NMHDR)m.GetLParam(typeof(NMHDR));
                    if (nmhdr.code == -12) //NM_CUSTOMDRAW
                    {
                        // Custom-draw outside painting is dropped; every other notification code
                        // passes through unchanged.
                        if (isInWmPaintMsg)
                            base.WndProc(ref m);
                    }
                    else
                    {
                        base.WndProc(ref m);
                    }
                    break;

                default:
                    base.WndProc(ref m);
                    break;
            }
        }

        
        /// <summary>
        /// Sequential layout matches the native header so GetLParam can marshal it field by field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct NMHDR
        {
            public IntPtr hwndFrom;
            public IntPtr idFrom;
            public Int32 code;
        }
    }
}
