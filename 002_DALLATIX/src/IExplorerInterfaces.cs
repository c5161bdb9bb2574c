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
    /// Interop values for the MSHTML document host; the numbers must match the native definitions.
    /// </summary>
    public enum DOCHOSTUITYPE
    {
        DOCHOSTUITYPE_BROWSE,
        DOCHOSTUITYPE_AUTHOR,  // Design-Mode
    }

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
    /// Sequential layout with BStr strings matches the native structure. cbSize holds the structure
    /// size.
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
    /// Flag bits combined with OR; the values must match the native download-control flags.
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

}
