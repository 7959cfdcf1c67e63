using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Reflection;

namespace MiteNia
{
    /// <summary>Indicates settings for the shell folder</summary>
    [Flags]
    public enum SHFOLDERCUSTOMSETTINGS_READWRITE : uint
    {
        /// <summary>Read custom folder settings</summary>
        FCS_READ = 0x00000001,

        /// <summary>Write custom settings for the shell folder</summary>
        FCS_FORCEWRITE = 0x00000002,

        /// <summary>Write FCS_READ|FCS_FORCEWRITE</summary>
        FCS_WRITE = (SHFOLDERCUSTOMSETTINGS_READWRITE.FCS_READ | SHFOLDERCUSTOMSETTINGS_READWRITE.FCS_FORCEWRITE)
    }

    /// <summary>Indicates valid fields in SHFOLDERCUSTOMSETTINGS structure or flags to set the custom settings for a shell folder</summary>
    [Flags]
    public enum FOLDERCUSTOMSETTINGSMASK : uint
    {
        /// <summary>Folder view</summary>
        FCSM_VIEWID = 0x00000001,

        /// <summary>Custom web view attribute</summary>
        FCSM_WEBVIEWTEMPLATE = 0x00000002,

        /// <summary>Infotip for the folder</summary>
        FCSM_INFOTIP = 0x00000004,

        /// <summary>CLSID</summary>
        FCSM_CLSID = 0x00000008,
        /// <summary>
        /// Icon file and logo bits sit between CLSID and FLAGS; together the seven values cover
        /// bits 0 through 6 without overlap, so masks can be OR'ed freely.
        /// </summary>
        FCSM_ICONFILE = 0x00000010,
        FCSM_LOGO = 0x00000020,

        /// <summary>Flags</summary>
        FCSM_FLAGS = 0x00000040,
    }

    /// <summary>Used by the SHGetSetFolderCustomSettings method to associate a GUID with the folder and set various folder options</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct SHFOLDERCUSTOMSETTINGS
    {
        /// <summary>Size of the structure</summary>
        public uint dwSize;

        /// <summary>folder custom settings mask which indicates valid fields in the SHFOLDERCUSTOMSETTINGS structure or flags to set the custom settings for a shell folder</summary>
        public FOLDERCUSTOMSETTINGSMASK dwMask;

        /// <summary>GUID associated with the folder</summary>
        public IntPtr pvid;

        /// <summary>Path of the webview template</summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pszWebViewTemplate;

        /// <summary>Size of the webview buffer</summary>
        public uint cchWebViewTemplate;

        /// <summary>Version number of the webview template</summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pszWebViewTemplateVersion;

        /// <summary>Infotip for the folder</summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pszInfoTip;

        /// <summary>Size of the Infotip buffer</summary>
        public uint cchInfoTip;

        /// <summary>Optional - read as CLSID of handler</summary>
        public IntPtr pclsid;

        /// <summary>Flags controlling what customizations were applied</summary>
        public uint dwFlags;

        /// <summary>Path of the icon file</summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pszIconFile;

        /// <summary>size of the pszIconFile buffer</summary>
        public uint cchIconFile;
        /// <summary>Icon index in pszIconFile</summary>
        public int iIconIndex;

        /// <summary>Path of the logo</summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pszLogo;

        /// <summary>Size of the logo buffer</summary>
        public uint cchLogo;
    }
}

namespace IWshRuntimeLibrary
{
    /// <summary>
    /// Embedded COM interop type for the Windows Script Host shortcut object; it is matched to the
    /// COM interface by this GUID, so the GUID must not change.
    /// </summary>
    [ComImport, TypeIdentifier, Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
    [DefaultMember("FullName")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IWshShortcut
    {
        /// <summary>
        /// Each accessor carries its own DispId because calls go through IDispatch; a getter and
        /// setter pair must share the same id or the property reads and writes different members.
        /// </summary>
        string Description { [DispId(0x3e9)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(0x3e9)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        /// <summary>
        /// TargetPath is exchanged as a BSTR, so a null string here is marshaled as a null BSTR.
        /// </summary>
        string TargetPath { [DispId(0x3ed)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(0x3ed)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        string WorkingDirectory { [DispId(0x3ef)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(0x3ef)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        /// <summary>
        /// Changes made through the setters are held in the shortcut object and reach the .lnk file
        /// only when Save is called.
        /// </summary>
        [DispId(0x7d1)]
        void Save();
    }
}

namespace IWshRuntimeLibrary
{
    /// <summary>
    /// The Windows Script Host shell object ("WScript.Shell"). Declared in source because the SDK
    /// cannot build a COM reference; `new WshShell()` creates the WshShellClass coclass.
    /// Members are reached through IDispatch by name.
    /// </summary>
    [ComImport, Guid("41904400-BE18-11D3-A28B-00104BD35090"), CoClass(typeof(WshShellClass))]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface WshShell
    {
        /// <summary>Opens or creates a .lnk file; the result is an IWshShortcut.</summary>
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object CreateShortcut([In, MarshalAs(UnmanagedType.BStr)] string PathLink);
    }

    [ComImport, Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8"), ClassInterface(ClassInterfaceType.None)]
    public class WshShellClass
    {
    }
}

namespace Shell32
{
    /// <summary>Shell folder of "Shell.Application".NameSpace (Microsoft Shell Controls And Automation).</summary>
    [ComImport, Guid("BBCBDE60-C3FF-11CE-8350-444553540000")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Folder
    {
        FolderItem ParseName([In, MarshalAs(UnmanagedType.BStr)] string bName);
    }

    [ComImport, Guid("FAC32C80-CBE4-11CE-8350-444553540000")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface FolderItem
    {
        /// <summary>The ShellLinkObject of a shortcut item.</summary>
        object GetLink { [return: MarshalAs(UnmanagedType.IDispatch)] get; }
    }

    [ComImport, Guid("88A05C00-F000-11CE-8350-444553540000")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ShellLinkObject
    {
        /// <summary>Target path of the shortcut.</summary>
        string Path { [return: MarshalAs(UnmanagedType.BStr)] get; }
    }
}
