/*
 * Exposes two Win32 constant values, a redraw message and a composited extended style, plus the
 * user32 SendMessage import.
 */
using System.Runtime.InteropServices;

namespace MiteNia
{
    public static class NativeMethods
    {
        public static int WM_SETREDRAW = 0x000B;
        public static int WS_EX_COMPOSITED = 0x02000000;

        //Methods
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern System.IntPtr SendMessage(System.IntPtr hWnd, int Msg, System.IntPtr wParam, System.IntPtr lParam);
    }
}
