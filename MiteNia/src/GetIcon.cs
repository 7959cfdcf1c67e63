/*
 * Asks the Windows shell for a folder's small icon through SHGetFileInfo, turns the returned icon
 * handle into a WPF BitmapSource and then frees the handle, so callers get an image that holds no
 * native icon handle.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace MiteNia
{
    static class GetIcon
    {
        /// <summary>
        /// The layout and the 260 and 80 character buffers must match the native structure, and
        /// Unicode marshalling matches the Unicode entry point; otherwise the returned fields land
        /// in the wrong places.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        private const uint SHGFI_ICON = 0x100;
        private const uint SHGFI_SMALLICON = 0x1;
        private const uint SHGFI_USEFILEATTRIBUTES = 0x10;
        private const uint FILE_ATTRIBUTE_DIRECTORY = 0x10;

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// The small shell icon of a folder (its desktop.ini icon included). A folder that is not
        /// on the disk gets the plain folder icon; null when the shell gives none.
        /// </summary>
        public static BitmapSource GetIconBitmapSource(string path)
        {
            SHFILEINFO info = new SHFILEINFO();
            // For a missing path the shell does not look at the disk and takes the passed
            // FILE_ATTRIBUTE_DIRECTORY as the item's attributes.
            uint flags = SHGFI_ICON | SHGFI_SMALLICON | (Directory.Exists(path) ? 0 : SHGFI_USEFILEATTRIBUTES);
            SHGetFileInfo(path, FILE_ATTRIBUTE_DIRECTORY, ref info, (uint)Marshal.SizeOf(info), flags);
            if (info.hIcon == IntPtr.Zero)
                return null;

            try
            {
                return Imaging.CreateBitmapSourceFromHIcon(info.hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                // This also runs when the conversion throws, since the handle that SHGFI_ICON
                // returns belongs to the caller.
                DestroyIcon(info.hIcon);
            }
        }
    }
}
