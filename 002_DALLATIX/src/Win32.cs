/*
 * Collects Windows constants, structures and P/Invoke entry points for shell icons and file
 * copies, window messages and styles, private profile files and themes. It keeps no state: each
 * method calls straight into the DLL named in its attribute. The structures use sequential Unicode
 * layout to match the wide-character shell calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace DALLATIX
{
    /// <summary>
    /// The Windows API calls, constants and structures the UI uses, as user32, kernel32, shell32
    /// and uxtheme declare them.
    /// </summary>
    class Win32
    {
        public const uint FILE_ATTRIBUTE_DIRECTORY = 0x00000010;

        /// <summary>
        /// Together, SHGFI_ICON | SHGFI_SMALLICON asks SHGetFileInfoW for a small icon in hIcon,
        /// which the caller must later destroy.
        /// </summary>
        public const uint SHGFI_ICON = 0x000000100;
        public const uint SHGFI_SMALLICON = 0x000000001;

        public const uint FO_COPY = 0x0002;

        /// <summary>
        /// These are style bits for the GWL_STYLE value; for example, GetWindowLong(h, GWL_STYLE)
        /// &amp; ~WS_MAXIMIZEBOX, written back with SetWindowLong, removes the maximize box.
        /// </summary>
        public const int GWL_STYLE = -16;
        public const int WS_DISABLED = 0x08000000;
        public const int WS_MINIMIZEBOX = 0x00020000;
        public const int WS_MAXIMIZEBOX = 0x00010000;

        /// <summary>
        /// The inline strings of 260 and 80 characters give the native layout, so Marshal.SizeOf of
        /// this struct is the cbFileInfo to pass.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SHFILEINFOW
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        /// <summary>
        /// pFrom and pTo are raw pointers because the shell expects lists ended by two null
        /// characters; the bool marshals as a four-byte BOOL.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SHFILEOPSTRUCT
        {
            public IntPtr hwnd;
            public uint wFunc;
            public IntPtr pFrom;
            public IntPtr pTo;
            public ushort fFlags;
            public bool fAnyOperationsAborted;
            public IntPtr hNameMappings;
            public string lpszProgressTitle;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SHGetFileInfoW(string pszPath, uint dwFileAttributes, out SHFILEINFOW psfi, int cbFileInfo, uint uFlags);

        /// <summary>
        /// Returns zero on success; fAnyOperationsAborted then tells whether the user cancelled
        /// part of the operation.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern int SHFileOperation(ref SHFILEOPSTRUCT lpFileOp);

        /// <summary>
        /// Gives the same id for the same string to every process of the session, and zero on
        /// failure.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int RegisterWindowMessage(string lpString);

        [DllImport("user32.dll")]
        public static extern bool InSendMessage();

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern bool PostMessage(HandleRef hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        public static extern IntPtr GetLastActivePopup(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("kernel32.dll")]
        public static extern uint GetACP();

        // lpReturnedString is the caller's string, which the call fills in place.
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        public static extern uint GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, string lpReturnedString, uint nSize, string lpFileName);

        /// <summary>
        /// A null lpKeyName deletes the whole section, and a null lpString deletes just that key.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        public static extern bool WritePrivateProfileString(string lpAppName, string lpKeyName, string lpString, string lpFileName);

        [DllImport("uxtheme.dll")]
        public static extern bool IsThemeActive();

        [DllImport("uxtheme.dll", CharSet = CharSet.Unicode)]
        public static extern int GetCurrentThemeName(StringBuilder pszThemeFileName, int cchMaxNameChars, StringBuilder pszColorBuff, int cchMaxColorChars, StringBuilder pszSizeBuff, int cchMaxSizeChars);
    }
}
