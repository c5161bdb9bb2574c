/*
 * Declares the Win32 constants, setting GUIDs, structures and P/Invoke signatures that a window
 * needs to hear power broadcasts, read the AC and battery state, and give a reason for blocking
 * shutdown. A setting GUID passed to RegisterPowerSettingNotification returns a handle, which is
 * later handed to UnregisterPowerSettingNotification. The window then gets WM_POWERBROADCAST with
 * PBT_POWERSETTINGCHANGE in wParam, and lParam points at a POWERBROADCAST_SETTING followed by its
 * data.
 */
using System;
using System.Runtime.InteropServices;

namespace PowerAwareWindowClassLibrary
{
    /// <summary>
    /// The Windows power-notification, power-status and shutdown-block APIs (user32, kernel32, winuser.h, winnt.h).
    /// </summary>
    public static class NativeMethods
    {
        /// <summary>
        /// The wParam of this message holds one of the PBT_ codes that follow.
        /// </summary>
        public const int WM_POWERBROADCAST = 0x0218;
        public const int PBT_APMSUSPEND = 0x0004;
        public const int PBT_APMPOWERSTATUSCHANGE = 0x000A;
        public const int PBT_POWERSETTINGCHANGE = 0x8013;

        // SYSTEM_POWER_CONDITION
        public const int PoAc = 0;
        /// <summary>
        /// These match the DWORD sent with GUID_ACDC_POWER_SOURCE: 0 is AC, 1 is battery and 2 is a
        /// short-term source such as a UPS.
        /// </summary>
        public const int PoDc = 1;
        public const int PoHot = 2;

        // Power setting GUIDs (passed by reference to RegisterPowerSettingNotification).
        public static Guid GUID_ACDC_POWER_SOURCE = new Guid("5D3E9A59-E9D5-4B00-A6BD-FF34FF516548");
        public static Guid GUID_BATTERY_PERCENTAGE_REMAINING = new Guid("A7AD8041-B45A-4CAE-87A3-EECBB468A9E1");
        public static Guid GUID_MONITOR_POWER_ON = new Guid("02731015-4510-4526-99E6-E5A17EBD1AEA");
        /// <summary>
        /// The data sent for this setting is itself a GUID, one of the three scheme GUIDs below.
        /// </summary>
        public static Guid GUID_POWERSCHEME_PERSONALITY = new Guid("245D8541-3943-4422-B025-13A784F679B7");
        public static Guid GUID_MAX_POWER_SAVINGS = new Guid("A1841308-3541-4FAB-BC81-F71556F20B4A");
        public static Guid GUID_MIN_POWER_SAVINGS = new Guid("8C5E7FDA-E8BF-4A96-9A85-A6E23A8C635C");
        public static Guid GUID_TYPICAL_POWER_SAVINGS = new Guid("381B4222-F694-41F0-9685-FF5BB260DF2E");

        /// <summary>
        /// Declared as a byte to match the native field; 255 means the state is unknown.
        /// </summary>
        public enum ACLineStatus : byte
        {
            Battery = 0,
            AC = 1,
            Unknown = 255
        }

        /// <summary>
        /// Declared as a class, so it is passed by reference and [Out] lets GetSystemPowerStatus
        /// fill it in; the field order and sizes must match the native struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class SYSTEM_POWER_STATUS
        {
            public ACLineStatus ACLineStatus;
            public byte BatteryFlag;
            /// <summary>
            /// Ranges from 0 to 100, with 255 meaning unknown.
            /// </summary>
            public byte BatteryLifePercent;
            public byte SystemStatusFlag;
            /// <summary>
            /// Given in seconds, with -1 meaning unknown.
            /// </summary>
            public int BatteryLifeTime;
            public int BatteryFullLifeTime;
        }

        /// <summary>
        /// The fixed head of a PBT_POWERSETTINGCHANGE setting; its Data follows at Marshal.SizeOf of it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct POWERBROADCAST_SETTING
        {
            /// <summary>
            /// A 16-byte Guid plus a 4-byte uint makes the head 20 bytes long, so Data begins at
            /// offset 20.
            /// </summary>
            public Guid PowerSetting;
            public uint DataLength;
        }

        /// <summary>
        /// One power broadcast as handed from the window procedure to the dispatcher.
        /// </summary>
        public struct my_POWERBROADCAST_SETTING
        {
            public IntPtr wParam;
            public Guid PowerSetting;
            public int PowerChangeData;
            public Guid PowerPlanGuid;
        }

        /// <summary>
        /// A Flags value of 0 marks hRecipient as a window handle. The call returns IntPtr.Zero on
        /// failure, and Marshal.GetLastWin32Error then gives the cause.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr RegisterPowerSettingNotification(IntPtr hRecipient, ref Guid PowerSettingGuid, int Flags);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool UnregisterPowerSettingNotification(IntPtr Handle);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetSystemPowerStatus([Out] SYSTEM_POWER_STATUS lpSystemPowerStatus);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ShutdownBlockReasonCreate(IntPtr hWnd, [MarshalAs(UnmanagedType.LPWStr)] string pwszReason);
    }
}
