using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace DALLATIX
{
    /// <summary>
    /// Shows or hides the program's deskband (its search box on the taskbar) through the shell's
    /// ITrayDeskBand, which Windows has from Vista on; the caller checks for that version.
    /// </summary>
    static class DeskbandControls
    {
        /// <summary>
        /// CATID_DeskBand, the component category under which every deskband is registered.
        /// </summary>
        private const string CATID_DESKBAND = "{00021492-0000-0000-C000-000000000046}";

        public static void SetDeskbandVisibility(bool visible)
        {
            Guid clsid;
            if (!FindDeskband(out clsid))
                return;

            ITrayDeskBand trayDeskBand = (ITrayDeskBand)new TrayDeskBand();
            try
            {
                if (visible)
                {
                    // The taskbar reads the list of deskbands once; a deskband registered since
                    // (as on a first run) is only shown after this refresh.
                    trayDeskBand.DeskBandRegistrationChanged();
                    trayDeskBand.ShowDeskBand(ref clsid);
                }
                else
                {
                    trayDeskBand.HideDeskBand(ref clsid);
                }
            }
            finally
            {
                Marshal.ReleaseComObject(trayDeskBand);
            }
        }

        /// <summary>
        /// The program's deskband is the registered deskband whose in-process server lies in the
        /// program's own folder. Explorer loads deskbands from the native registry view, so on a
        /// 64-bit Windows that view is searched.
        /// </summary>
        private static bool FindDeskband(out Guid clsid)
        {
            string exeDir = Utils.ExcludeTrailingBackslash(ToLogic.GetExePath());
            RegistryView view = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Default;

            using (RegistryKey root = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, view))
            using (RegistryKey classes = root.OpenSubKey("CLSID"))
            {
                foreach (string name in classes.GetSubKeyNames())
                {
                    using (RegistryKey category = classes.OpenSubKey(name + "\\Implemented Categories\\" + CATID_DESKBAND))
                    {
                        if (category == null)
                            continue;
                    }
                    using (RegistryKey server = classes.OpenSubKey(name + "\\InprocServer32"))
                    {
                        string path = server == null ? null : server.GetValue("") as string;
                        if (path != null && string.Equals(Utils.SafeGetDirectoryName(path), exeDir, StringComparison.OrdinalIgnoreCase))
                        {
                            clsid = new Guid(name);
                            return true;
                        }
                    }
                }
            }

            clsid = Guid.Empty;
            return false;
        }

        /// <summary>
        /// CLSID_TrayDeskBand (shobjidl.h).
        /// </summary>
        [ComImport, Guid("E6442437-6C68-4F52-94DD-2CFED267EFB9")]
        private class TrayDeskBand
        {
        }

        /// <summary>
        /// ITrayDeskBand as shobjidl.h declares it; every method returns an HRESULT.
        /// </summary>
        [ComImport, Guid("6D67E846-5B9C-4db8-9CBC-DDE12F4254F1"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface ITrayDeskBand
        {
            [PreserveSig]
            int ShowDeskBand([In] ref Guid clsid);
            [PreserveSig]
            int HideDeskBand([In] ref Guid clsid);
            [PreserveSig]
            int IsDeskBandShown([In] ref Guid clsid);
            [PreserveSig]
            int DeskBandRegistrationChanged();
        }
    }
}
