using System;
using System.Drawing;
using System.Runtime.InteropServices;
using MiteNia;
using System.Security.Cryptography;
using System.IO;

namespace MiteNia
{
    /// <summary>
    /// This class provides a wrapper for managed applictions to P/Invoke to  
    /// unmanaged code
    /// </summary>
    public sealed class ShellInterop
    {
        // Imports Windows API function for setting folder icons
        [DllImport("Shell32.dll", CharSet = CharSet.Auto)]
        public static extern UInt32 SHGetSetFolderCustomSettings(
            ref SHFOLDERCUSTOMSETTINGS pfcs,
            string pszPath,
            SHFOLDERCUSTOMSETTINGS_READWRITE dwReadWrite);

        /// <summary>
        /// Wrapper for SHChangeNotify signature
        /// </summary>
        /// <param name="wEventId"></param>
        /// <param name="uFlags"></param>
        /// <param name="dwItem1"></param>
        /// <param name="dwItem2"></param>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern void SHChangeNotify(HChangeNotifyEventID wEventId, HChangeNotifyFlags uFlags, IntPtr dwItem1, IntPtr dwItem2);

        // Imports for parsing display name
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern int SHParseDisplayName(
        [MarshalAs(UnmanagedType.LPWStr)] String pszName,
        IntPtr pbc,
        [Out] out IntPtr ppidl,
        uint sfgaoIn,
        out uint psfgaoOut);

        
        private const int RefreshInterval = 5;
        public static long LastRefreshTime = 0;

        /// <summary>
        /// Private constructor.  Class cannot be instantiated.
        /// </summary>
        private ShellInterop()
        {
        }

        /// <summary>
        /// Tells Explorer to redraw the Sync and Shared folders (overlay icons follow the sync
        /// state), at most once every RefreshInterval seconds.
        /// </summary>
        public static void RefreshIcon()
        {
            try
            {
                long now = DateTime.Now.Ticks / TimeSpan.TicksPerSecond;
                if (now - LastRefreshTime < RefreshInterval)
                    return;
                LastRefreshTime = now;

                foreach (string localPath in new string[] { SCSApplicationContext.fPathSync, SCSApplicationContext.fPathShared })
                {
                    IntPtr pidl;
                    uint attrs;
                    if (string.IsNullOrEmpty(localPath) || SHParseDisplayName(localPath, IntPtr.Zero, out pidl, 0, out attrs) != 0)
                        continue;
                    try
                    {
                        SHChangeNotify(HChangeNotifyEventID.SHCNE_UPDATEDIR, HChangeNotifyFlags.SHCNF_IDLIST | HChangeNotifyFlags.SHCNF_FLUSH, pidl, IntPtr.Zero);
                    }
                    finally
                    {
                        Marshal.FreeCoTaskMem(pidl);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("Failed to Refresh ICON - {0}", e.Message));
            }
        }

        /// <summary>
        /// Refresh all the dir icon 
        /// </summary>
        /// <param name="localPath">localPath</param>
        public static void RefreshDirIcon(string localPath)
        {
            if (string.IsNullOrEmpty(localPath))
                return;

            // The folder itself is refreshed first, then its subfolders recursively, then its
            // files. GetDirectories and GetFiles throw if the path is missing, and this method has
            // no catch.
            RefreshIcon(localPath);

            DirectoryInfo localDir = new DirectoryInfo(localPath);
            // refresh subfolder
            foreach (DirectoryInfo subDir in localDir.GetDirectories())
            {
                // Symbolic links are skipped so the recursion cannot follow a link back into its
                // own tree and loop without end.
                if (SCSUtilIO.IsSymbolicLink(subDir.FullName))
                    continue;

                RefreshDirIcon(subDir.FullName);
            }

            //refress all items
            foreach (FileInfo file in localDir.GetFiles())
            {
                RefreshIcon(file.FullName);
            }
        }

        /// <summary>
        /// Refresh Icon of Current Dir Pane
        /// </summary>
        /// <param name="path"></param>
        /// <param name="synctype"></param>
        public static void RefreshIcon(string path, SCSSyncType synctype)
        {
            try
            {
                if (!string.IsNullOrEmpty(path))
                {
                    // The path is in synchronised form, so it is converted to a local path before
                    // Explorer is told about it.
                    RefreshIcon(SCSUtilIO.ConvertToLocalPath(path, synctype));
                    // Stops at the root "/", which ends the walk up through the parent folders.
                    // Every level from the item to the root gets one refresh.
                    if (path != "/")
                    {
                        RefreshIcon(SCSUtilIO.GetDirOfPath(path), synctype);
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are only logged so a failed refresh never interrupts the caller.
                Logger.Error(string.Format("Failed to Refresh ICON - {0}, path:{1}", e.Message, path));
            }
        }

        /// <summary>
        /// refresh a dir's parent dir
        /// </summary>
        /// <param name="localPath"></param>
        public static void RefreshIcon(string localPath)
        {
            try
            {
                if (!string.IsNullOrEmpty(localPath))
                {
                    // The shell needs an unmanaged, null-terminated UTF-16 copy of the path
                    // because it cannot read a managed string.
                    IntPtr pathPtr = Marshal.StringToHGlobalUni(localPath);
                    try
                    {
                        // SHCNF_PATHW makes the shell read the item as a Unicode path string, and
                        // SHCNF_FLUSH makes the call wait until the notification has been handled.
                        // The path has to stay valid for the whole call.
                        SHChangeNotify(HChangeNotifyEventID.SHCNE_UPDATEITEM, HChangeNotifyFlags.SHCNF_PATHW | HChangeNotifyFlags.SHCNF_FLUSH,
                            pathPtr, IntPtr.Zero);
                    }
                    finally
                    {
                        // The buffer is freed in finally so a failing notify call cannot leak it.
                        // Freeing it earlier would leave the shell reading freed memory.
                        Marshal.FreeHGlobal(pathPtr);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("Failed to Refresh ICON - {0}, localPath: {1}", e.Message, localPath));
            }
        }
    }

    /// <summary>Events for SHChangeNotify (shlobj.h)</summary>
    public enum HChangeNotifyEventID : int
    {
        SHCNE_UPDATEDIR = 0x00001000,
        SHCNE_UPDATEITEM = 0x00002000,
    }

    /// <summary>Item types and flags for SHChangeNotify (shlobj.h)</summary>
    [Flags]
    public enum HChangeNotifyFlags : uint
    {
        SHCNF_IDLIST = 0x0000,
        SHCNF_PATHW = 0x0005,
        SHCNF_FLUSH = 0x1000,
    }
}
