/*
 * Clears two bits in the native window value stored at index -16 of a WPF window's handle, reading
 * it with user32 GetWindowLong and writing it back with SetWindowLong.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace MiteNia
{
    static class WindowExtensions
    {
        [DllImport("user32.dll")]
        internal static extern int SetWindowLong(IntPtr hwnd, int index, int value);

        [DllImport("user32.dll")]
        internal static extern int GetWindowLong(IntPtr hwnd, int index);

        internal static void HideMinimizeAndMaximizeButtons(
            this System.Windows.Window window)
        {
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            long value = GetWindowLong(hwnd, -16);
            SetWindowLong(hwnd, -16, (int)(value & ~131072 & ~65536));
        }
    }
}
