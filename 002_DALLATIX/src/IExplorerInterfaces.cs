/*
 * A collection of interop definitions for objects that don't come from OUTSIDEXLib
 * and aren't available in .NET libraries
 * 
 * */

using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;

using OUTSIDEXLib;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms.Integration;
using System.Web;

namespace DALLATIX
{
    /// <summary>
    /// BROWSE takes the implicit value 0 and AUTHOR the value 1.
    /// </summary>
    public enum DOCHOSTUITYPE
    {
        DOCHOSTUITYPE_BROWSE,
        DOCHOSTUITYPE_AUTHOR,  // Design-Mode
    }

    /// <summary>
    /// Bit values meant to be ORed together into DOCHOSTUIINFO.dwFlags.
    /// </summary>
    public enum DOCHOSTUIFLAG
    {
        DOCHOSTUIFLAG_DIALOG = 0x00000001,
        DOCHOSTUIFLAG_DISABLE_HELP_MENU = 0x00000002,
        DOCHOSTUIFLAG_NO3DBORDER = 0x00000004,
        DOCHOSTUIFLAG_SCROLL_NO = 0x00000008,
        DOCHOSTUIFLAG_DISABLE_SCRIPT_INACTIVE = 0x00000010,
        DOCHOSTUIFLAG_OPENNEWWIN = 0x00000020,
        DOCHOSTUIFLAG_DISABLE_OFFSCREEN = 0x00000040,
        DOCHOSTUIFLAG_FLAT_SCROLLBAR = 0x00000080,
        DOCHOSTUIFLAG_DIV_BLOCKDEFAULT = 0x00000100,
        DOCHOSTUIFLAG_ACTIVATE_CLIENTHIT_ONLY = 0x00000200,
        DOCHOSTUIFLAG_OVERRIDEBEHAVIORFACTORY = 0x00000400,
        DOCHOSTUIFLAG_CODEPAGELINKEDFONTS = 0x00000800,
        DOCHOSTUIFLAG_URL_ENCODING_DISABLE_UTF8 = 0x00001000,
        DOCHOSTUIFLAG_URL_ENCODING_ENABLE_UTF8 = 0x00002000,
        DOCHOSTUIFLAG_ENABLE_FORMS_AUTOCOMPLETE = 0x00004000,
        DOCHOSTUIFLAG_ENABLE_INPLACE_NAVIGATION = 0x00010000,
        DOCHOSTUIFLAG_IME_ENABLE_RECONVERSION = 0x00020000,
        DOCHOSTUIFLAG_THEME = 0x00040000,
        DOCHOSTUIFLAG_NOTHEME = 0x00080000,
        DOCHOSTUIFLAG_NOPICS = 0x00100000,
        DOCHOSTUIFLAG_NO3DOUTERBORDER = 0x00200000,
        DOCHOSTUIFLAG_DELEGATESIDOFDISPATCH = 0x00400000,
    }

    public enum DOCHOSTUIDBLCLK
    {
        DOCHOSTUIDBLCLK_DEFAULT = 0,
        DOCHOSTUIDBLCLK_SHOWPROPERTIES = 1,
        DOCHOSTUIDBLCLK_SHOWCODE = 2,
    }

    /// <summary>
    /// Sequential layout keeps the fields in the native order, and the two strings are marshalled
    /// as BSTRs. Every field is private and no member uses them, so managed code here cannot read
    /// or set them; the struct only gives GetHostInfo the right shape.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct DOCHOSTUIINFO
    {
        private UInt32 cbSize;
        private UInt32 dwFlags;
        private UInt32 dwDoubleClick;
        [MarshalAs(UnmanagedType.BStr)]
        private string pchHostCss;
        [MarshalAs(UnmanagedType.BStr)]
        private string pchHostNS;
    }

    /// <summary>
    /// The underlying type is uint because OfflineIfNotConnected, 0x80000000, does not fit in a
    /// signed int.
    /// </summary>
    public enum BrowserOptions : uint
    {
        None = 0x00000000,
        AlwaysOffline = 0x10000000,
        BackgroundSounds = 0x00000040,
        DontRunActiveX = 0x00000200,
        IgnoreCache = 0x00002000,
        IgnoreProxy = 0x00004000,
        Images = 0x00000010,
        NoActiveXDownload = 0x00000400,
        NoBehaviors = 0x00008000,
        NoCharSets = 0x00010000,
        NoClientPull = 0x20000000,
        NoJava = 0x00000100,
        NoFrameDownload = 0x00080000,
        NoScripts = 0x00000080,
        OfflineIfNotConnected = 0x80000000,
        UTF8 = 0x00040000,
        Videos = 0x00000020,
    }

    /// <summary>
    /// Mirrors the Win32 MSG structure field for field, so TranslateAccelerator and OnMnemonic can
    /// receive it by reference.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct tagMSG
    {
        public IntPtr hwnd;
        public uint message;
        public IntPtr wParam;
        public IntPtr lParam;
        public uint time;
        public mshtml.tagPOINT pt;
    }

    /// <summary>
    /// These are IUnknown-based interfaces, so COM calls methods by slot: the declaration order
    /// must match the native vtable and must not be rearranged. PreserveSig methods hand the raw
    /// HRESULT back as an int instead of turning a failure into an exception.
    /// </summary>
    [ComImport, Guid("00000118-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOleClientSite
    {
        [PreserveSig] int SaveObject();
        [PreserveSig] int GetMoniker(int dwAssign, int dwWhichMoniker, [MarshalAs(UnmanagedType.Interface)] out object moniker);
        [PreserveSig] int GetContainer([MarshalAs(UnmanagedType.Interface)] out object container);
        [PreserveSig] int ShowObject();
        [PreserveSig] int OnShowWindow(int fShow);
        [PreserveSig] int RequestNewObjectLayout();
    }

    /// <summary>
    /// ShowContextMenu and TranslateAccelerator return their HRESULT directly, so an implementer
    /// can report whether it handled the event. On the void methods, a normal return reports
    /// success, and an exception thrown by the implementation becomes a failure HRESULT.
    /// </summary>
    [ComImport, Guid("BD3F23C0-D43E-11CF-893B-00AA00BDCE1A"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDocHostUIHandler
    {
        [PreserveSig] int ShowContextMenu(uint dwID, ref mshtml.tagPOINT ppt, [MarshalAs(UnmanagedType.IUnknown)] object pcmdtReserved, [MarshalAs(UnmanagedType.IDispatch)] object pdispReserved);
        void GetHostInfo(ref DOCHOSTUIINFO pInfo);
        void ShowUI(uint dwID, IntPtr pActiveObject, IntPtr pCommandTarget, IntPtr pFrame, IntPtr pDoc);
        void HideUI();
        void UpdateUI();
        void EnableModeless(int fEnable);
        void OnDocWindowActivate(int fActivate);
        void OnFrameWindowActivate(int fActivate);
        void ResizeBorder(ref mshtml.tagRECT prcBorder, IntPtr pUIWindow, int fRameWindow);
        [PreserveSig] int TranslateAccelerator(ref tagMSG lpMsg, ref Guid pguidCmdGroup, uint nCmdID);
        void GetOptionKeyPath([MarshalAs(UnmanagedType.LPWStr)] ref string pchKey, uint dw);
        void GetDropTarget(IntPtr pDropTarget, ref IntPtr ppDropTarget);
        void GetExternal([MarshalAs(UnmanagedType.IDispatch)] ref object ppDispatch);
        void TranslateUrl(uint dwTranslate, [MarshalAs(UnmanagedType.LPWStr)] string pchURLIn, [MarshalAs(UnmanagedType.LPWStr)] ref string ppchURLOut);
        /// <summary>
        /// This takes the Windows Forms IDataObject rather than the COM one from
        /// System.Runtime.InteropServices.ComTypes.
        /// </summary>
        void FilterDataObject(System.Windows.Forms.IDataObject pDO, ref System.Windows.Forms.IDataObject ppDORet);
    }

    // SetClientSite is the first slot of IOleObject; the slots after it are not called.
    [ComImport, Guid("00000112-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOleObject
    {
        void SetClientSite(IOleClientSite pClientSite);
    }

    /// <summary>
    /// Only the three IOleControl methods are declared here, in vtable order after IUnknown.
    /// </summary>
    [ComImport, Guid("B196B288-BAB4-101A-B69C-00AA00341D07"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOleControl
    {
        void GetControlInfo(IntPtr pCI);
        void OnMnemonic(ref tagMSG pMsg);
        void OnAmbientPropertyChange(int dispID);
    }

    // IShellLinkW, declared in vtable order up to SetPath.
    [ComImport, Guid("000214F9-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IShellLink
    {
        void GetPath([Out, MarshalAs(UnmanagedType.LPWStr)] System.Text.StringBuilder pszFile, int cch, IntPtr pfd, uint fFlags);
        void GetIDList(out IntPtr ppidl);
        void SetIDList(IntPtr pidl);
        void GetDescription([Out, MarshalAs(UnmanagedType.LPWStr)] System.Text.StringBuilder pszName, int cch);
        void SetDescription([MarshalAs(UnmanagedType.LPWStr)] string pszName);
        void GetWorkingDirectory([Out, MarshalAs(UnmanagedType.LPWStr)] System.Text.StringBuilder pszDir, int cch);
        void SetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] string pszDir);
        void GetArguments([Out, MarshalAs(UnmanagedType.LPWStr)] System.Text.StringBuilder pszArgs, int cch);
        void SetArguments([MarshalAs(UnmanagedType.LPWStr)] string pszArgs);
        void GetHotkey(out ushort pwHotkey);
        void SetHotkey(ushort wHotkey);
        void GetShowCmd(out int piShowCmd);
        void SetShowCmd(int iShowCmd);
        void GetIconLocation([Out, MarshalAs(UnmanagedType.LPWStr)] System.Text.StringBuilder pszIconPath, int cch, out int piIcon);
        void SetIconLocation([MarshalAs(UnmanagedType.LPWStr)] string pszIconPath, int iIcon);
        void SetRelativePath([MarshalAs(UnmanagedType.LPWStr)] string pszPathRel, uint dwReserved);
        void Resolve(IntPtr hwnd, uint fFlags);
        /// <summary>
        /// Slots after SetPath are not declared, so only methods up to SetPath can be called
        /// through this interface.
        /// </summary>
        void SetPath([MarshalAs(UnmanagedType.LPWStr)] string pszFile);
    }

    // The shell's link object (CLSID_ShellLink).
    [ComImport, Guid("00021401-0000-0000-C000-000000000046")]
    public class ShellLink
    {
    }

}
