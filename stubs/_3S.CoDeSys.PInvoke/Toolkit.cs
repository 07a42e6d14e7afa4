// Part of the stand-in for the outside library's Win32 wrappers: under Mono there is no
// user32/gdi32, so the wrappers reach the windows through the WinForms toolkit's own (internal)
// message dispatch and window functions instead.
using System;
using System.Reflection;
using System.Windows.Forms;

namespace _3S.CoDeSys.PInvoke
{
    internal static class Toolkit
    {
        internal static readonly bool IsMono = Type.GetType("Mono.Runtime") != null;

        private static readonly Type s_xplatUI = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI");
        private static readonly Type s_msg = typeof(Control).Assembly.GetType("System.Windows.Forms.Msg");

        /// <summary>Calls one of the toolkit's window functions (XplatUI) by name.</summary>
        internal static object Call(string name, params object[] args)
        {
            foreach (MethodInfo method in s_xplatUI.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                ParameterInfo[] parameters = method.GetParameters();
                if (method.Name == name && parameters.Length == args.Length && !parameters[parameters.Length - 1].ParameterType.IsByRef)
                {
                    if (parameters.Length > 1 && parameters[1].ParameterType == s_msg)
                        args[1] = Enum.ToObject(s_msg, args[1]);
                    return method.Invoke(null, args);
                }
            }
            throw new MissingMethodException(s_xplatUI.FullName, name);
        }

        /// <summary>Delivers the message to the window's WndProc, as Windows' SendMessage does.</summary>
        internal static IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            return (IntPtr)Call("SendMessage", hWnd, msg, wParam, lParam);
        }

        /// <summary>
        /// The scroll bar of a toolkit control that scrolls itself (Mono's ListView and TreeView keep
        /// theirs in fields); null when it has none.
        /// </summary>
        internal static ScrollBar FindScrollBar(Control control, bool bHorizontal)
        {
            for (Type type = control.GetType(); type != null; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = typeof(ScrollBar).IsAssignableFrom(field.FieldType) ? field.GetValue(control) : null;
                    if (bHorizontal ? value is HScrollBar : value is VScrollBar)
                        return (ScrollBar)value;
                }
            }
            return null;
        }

        /// <summary>Moves the scroll bar by the delta, within its range.</summary>
        internal static void Scroll(ScrollBar scrollBar, int nDelta)
        {
            if (scrollBar != null && nDelta != 0)
                scrollBar.Value = Math.Max(scrollBar.Minimum, Math.Min(scrollBar.Maximum - scrollBar.LargeChange + 1, scrollBar.Value + nDelta));
        }
    }
}
