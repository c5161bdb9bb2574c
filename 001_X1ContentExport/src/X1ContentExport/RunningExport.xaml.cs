/*
 * Runs a tray-resident window that takes export requests from a local HTTP listener and carries
 * each one out on its own worker thread. The constructor either writes registry settings for an
 * "install" run and closes, or sets up the tray icon and starts the listener loop on a thread-pool
 * thread. That loop hands accepted requests to the UI thread, and ProcessRequestQuery starts the
 * export thread. The export thread checks prerequisites, reuses or re-exports server metadata
 * results files, then feeds each file through ProcessResultFile to an Exporter. The m_status
 * string and the shared Shutdown.m_shutdown flag coordinate the listener, the export thread,
 * window closing and power-suspend handling, which also feeds read-only power dependency
 * properties and routed events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Threading;
using System.Net;
using System.Configuration;
using System.ComponentModel;
using PowerAwareWindowClassLibrary;
using System.Windows.Media;
using System.Windows.Threading;
using X1Export;
using System.Xml;
using Microsoft.Win32;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Collections.ObjectModel;

namespace X1ContentExport
{
    /// <summary>
    /// Bit flags for SetThreadExecutionState, so values can be OR-ed together. ES_CONTINUOUS makes
    /// the requested state persist until the thread makes another call, rather than only resetting
    /// the idle timer once.
    /// </summary>
    [Flags]
    public enum EXECUTION_STATE : uint
    {
        ES_AWAYMODE_REQUIRED = 0x00000040,
        ES_CONTINUOUS        = 0x80000000,
        ES_DISPLAY_REQUIRED  = 0x00000002,
        ES_SYSTEM_REQUIRED   = 0x00000001
    }

    /// <summary>
    /// Interaction logic for RunningExport.xaml
    /// </summary>
    public partial class RunningExport : Window, IProgressContext
    {
        #region NativeMethods

        /// <summary>
        /// Win32 call that returns the thread's previous execution state, or zero if it fails. The
        /// export thread keeps that return value so it can restore the previous state afterwards.
        /// </summary>
        [DllImport("Kernel32.DLL", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern EXECUTION_STATE SetThreadExecutionState(EXECUTION_STATE state);

        /// <summary>
        /// Instance wrapper over the native call. ExportThreadCallbackFunction calls the extern
        /// directly because it is static.
        /// </summary>
        public EXECUTION_STATE SetExecutionState(EXECUTION_STATE state)
        {
            return SetThreadExecutionState(state);
        }

        #endregion

	    /// <summary>
	    /// The literal "Waiting on a request..." marks the idle state. MessageProc, ProcessRequest
	    /// and CloseButton_Click compare against it, and any other value (for example "In
	    /// Progress..." or "Exporting content...") counts as an export in progress.
	    /// </summary>
	    string m_status = "";

        /// <summary>
        /// Tray icon that remains the way back to the window while it is hidden. The constructor
        /// loads its image and wires a double-click to restore the window.
        /// </summary>
        private System.Windows.Forms.NotifyIcon ni = new System.Windows.Forms.NotifyIcon();

        /// <summary>
        /// Rebuilt from the current export's failed items each time the failed-operations link is
        /// clicked, and bound as the list view's ItemsSource.
        /// </summary>
        static ObservableCollection<X1Export.ExportItem> failedExportItemsCollection = new ObservableCollection<X1Export.ExportItem> { };

        /// <summary>
        /// Minimum list of fields required for content export to run
        /// </summary>
        static string[] requiredFieldsPst = { "Schema", "Type", "Name", "Path", "EID", 
                                              "URI", "Folder Name","Source"};

        /// <summary>
        /// In CheckForMandatoryFields only the "LN UIN" entry of this list can cause a failure, and
        /// only when the schema is not NsfMemoAttachments.10.
        /// </summary>
        static string[] requiredFieldsNsf = { "Schema", "Name", "Path", "LN UIN", "URI"};
        
        /// <summary>
        /// Used when the connector UID is 1 or the schema is ExchContainers.33, in both the online
        /// and the columns.results check.
        /// </summary>
        static string[] requiredFieldsFiles = { "Schema", "Source Type", "Name",  "Path",  
                                                "Date/Time", "Document Type"};

        /// <summary>
        /// Shared by the static export code: ProcessResultFile stores the exporter it creates for
        /// each results file here, so after a run it holds the last one. The end of the export
        /// thread and CloseButton_Click decide by its exporter type whether to call Destroy.
        /// </summary>
        static Exporter exporter = null;

        /// <summary>
        /// Filled by ShowLNPasswordDialog: null when the prompt is aborted, otherwise a non-empty
        /// entry. WrongPassword switches that dialog to a red retry message.
        /// </summary>
        public static string LnPassword = "";
        public static bool WrongPassword = false;

        /// <summary>
        /// Single-argument delegate types used to marshal calls onto the UI thread with
        /// Dispatcher.BeginInvoke or Invoke from the listener and export threads.
        /// </summary>
        public delegate void HttpListenerDelegate();
        public delegate void ActivateMainWindowDelegate();
        public delegate void CreateProcessRequestQueryDelegate(RequestQuery arg);
        public delegate void SetExportStatusDelegate(string arg);
        public delegate void SetListenerStatusDelegate(bool arg);
        public delegate void SetProgressVisibilityDelegate(Visibility arg);
        public delegate void LNPasswordDialogDelegate(string arg);
        public delegate void UpdateProgressMaximumDelegate(int arg);
        public delegate void SeeFailedOpsDelegate(Visibility arg);
        public delegate void ShutdownCleanupDoneDelegate(bool arg);
        public delegate void HideStopButtonDelegate();
        public delegate void SetWindowStateDelegate(WindowState state);
        private delegate void VoidHandler();
        /// <summary>
        /// A fresh instance is created for each request in ProcessRequestQuery. It is passed by ref
        /// through ProcessResultFile to the exporters and read later to list failed items.
        /// </summary>
        private ExportResult exportResult = null;
        private bool m_cleanupDone = false;
        
	    /// <summary>
	    /// Created and started in StartListener. ProcessRequest blocks on it for each incoming
	    /// request.
	    /// </summary>
	    private HttpListenerWrapper lw;
	    private HttpListenerDelegate httpListenerDelegate;
	    /// <summary>
	    /// Checked at the top of each listener loop pass and set by StopListener. OnClosing and
	    /// ExitApplication also read it so the listener is stopped only once.
	    /// </summary>
	    private bool cancelListenerThread;
        /// <summary>
        /// The current export worker. SetCleanupDone aborts it after the window closes.
        /// </summary>
        private Thread m_exportThread;

        /// <summary>
        /// Public view of m_status. The XP branch of MessageProc reads it through
        /// Application.Current.MainWindow.
        /// </summary>
        public string Status
        {
            get { return m_status; }
            set { m_status = value; }
        }

        #region Event Defenitions
        /// <summary>
        /// CLR event accessors that add and remove handlers on the routed events registered below,
        /// so callers can use += on them.
        /// </summary>
        public event RoutedEventHandler PreviewSystemResuming
        {
            add { AddHandler(PreviewSystemResumingEvent, value); }
            remove { RemoveHandler(PreviewSystemResumingEvent, value); }
        }
        public event RoutedEventHandler SystemResuming
        {
            add { AddHandler(SystemResumingEvent, value); }
            remove { RemoveHandler(SystemResumingEvent, value); }
        }
        public event RoutedEventHandler SystemSuspending
        {
            add { AddHandler(SystemSuspendingEvent, value); }
            remove { RemoveHandler(SystemSuspendingEvent, value); }
        }
        public event RoutedEventHandler PreviewSystemSuspending
        {
            add { AddHandler(PreviewSystemSuspendingEvent, value); }
            remove { RemoveHandler(PreviewSystemSuspendingEvent, value); }
        }
        #endregion
        #region Routed Events
        /// <summary>
        /// Each suspend and resume notification has a tunnelling Preview event and a bubbling
        /// event. The raise helpers below fire them in pairs.
        /// </summary>
        public static readonly RoutedEvent PreviewSystemResumingEvent =
            EventManager.RegisterRoutedEvent("PreviewSystemResumingEvent",
            RoutingStrategy.Tunnel, typeof(RoutedEventHandler), typeof(RunningExport));

        public static readonly RoutedEvent SystemResumingEvent =
            EventManager.RegisterRoutedEvent("SystemResumingEvent",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RunningExport));

        public static readonly RoutedEvent SystemSuspendingEvent =
            EventManager.RegisterRoutedEvent("SystemSuspendingEvent",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RunningExport));

        public static readonly RoutedEvent PreviewSystemSuspendingEvent =
            EventManager.RegisterRoutedEvent("PreviewSystemSuspendingEvent",
            RoutingStrategy.Tunnel, typeof(RoutedEventHandler), typeof(RunningExport));

        /// <summary>
        /// Each raise helper builds args with this window as source and routes them through
        /// RaiseEvent.
        /// </summary>
        private void RaisePreviewSystemResumingEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(PreviewSystemResumingEvent, this);
            this.RaiseEvent(args);
        }

        private void RaiseSystemResumingEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(SystemResumingEvent, this);
            this.RaiseEvent(args);
        }

        private void RaiseSystemSuspendingEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(SystemSuspendingEvent, this);
            this.RaiseEvent(args);
        }

        private void RaisePreviewSystemSuspendingEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(PreviewSystemSuspendingEvent, this);
            this.RaiseEvent(args);
        }

        #endregion

        #region DependencyProperty Callbacks

        /// <summary>
        /// The four property-changed callbacks forward changes to the matching CLR event. The
        /// properties are registered with UIElement as owner, so d may be another element. The "as"
        /// cast then yields null and nothing is raised.
        /// </summary>
        private static void OnPowerPlanChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RunningExport w = d as RunningExport;
            if (w != null && w.PowerPlanChanged != null)
            {
                w.PowerPlanChanged(w, e);
            }
        }

        private static void OnMonitorOnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RunningExport w = d as RunningExport;
            if (w != null && w.MonitorOnChanged != null)
            {
                w.MonitorOnChanged(w, e);
            }
        }

        private static void OnRemainingBatteryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RunningExport w = d as RunningExport;
            if (w != null && w.RemainingBatteryChanged != null)
            {
                w.RemainingBatteryChanged(w, e);
            }
        }

        private static void OnRunningOnBatteryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RunningExport w = d as RunningExport;
            if (w != null && w.RunningOnBatteryChanged != null)
            {
                w.RunningOnBatteryChanged(w, e);
            }
        }
        #endregion
        #region DependencyProperty PowerPlan Events

        public event DependencyPropertyChangedEventHandler PowerPlanChanged;

        /// <summary>
        /// The private setter goes through the property key, so only this class can change the
        /// value, although anyone can read it.
        /// </summary>
        public PowerPlan PowerPlan
        {
            get
            {
                return (PowerPlan)GetValue(PowerPlanProperty);
            }
            private set
            {
                SetValue(PowerPlanPropertyKey, value);
            }
        }
        #endregion

        #region DependencyProperty MonitorOn Events

        public event DependencyPropertyChangedEventHandler MonitorOnChanged;

        public bool MonitorOn
        {
            get
            {
                return (bool)GetValue(MonitorOnProperty);
            }
            private set
            {
                SetValue(MonitorOnPropertyKey, value);
            }
        }
        #endregion

        #region DependencyProperty RemainingBattery Events

        public event DependencyPropertyChangedEventHandler RemainingBatteryChanged;

        public int RemainingBattery
        {
            get
            {
                return (int)GetValue(RemainingBatteryProperty);
            }
            private set
            {
                SetValue(RemainingBatteryPropertyKey, value);
            }
        }
        #endregion

        #region DependencyProperty RunningOnBattery Events

        public event DependencyPropertyChangedEventHandler RunningOnBatteryChanged;

        public bool RunningOnBattery
        {
            get
            {
                return (bool)GetValue(RunningOnBatteryProperty);
            }
            private set
            {
                SetValue(RunningOnBatteryPropertyKey, value);
            }
        }
        #endregion

        /// <summary>
        /// The four read-only properties are registered on UIElement with Inherits, so values set
        /// on this window flow down its element tree. PowerPlan starts as Automatic until a
        /// power-scheme notification or the XP initialisation sets it.
        /// </summary>
        private static readonly DependencyPropertyKey PowerPlanPropertyKey
            = DependencyProperty.RegisterReadOnly("PowerPlan",
            typeof(PowerPlan), typeof(UIElement),
            new FrameworkPropertyMetadata(PowerPlan.Automatic,
                FrameworkPropertyMetadataOptions.Inherits |
                FrameworkPropertyMetadataOptions.OverridesInheritanceBehavior |
                FrameworkPropertyMetadataOptions.Journal,
                OnPowerPlanChanged)
            );
        public static readonly DependencyProperty PowerPlanProperty
            = PowerPlanPropertyKey.DependencyProperty;

        /// <summary>
        /// MonitorOn defaults to true. On XP it is never updated after
        /// InitializeDependencyPropertiesForXP sets it.
        /// </summary>
        private static readonly DependencyPropertyKey MonitorOnPropertyKey
            = DependencyProperty.RegisterReadOnly("MonitorOn",
            typeof(bool), typeof(UIElement),
            new FrameworkPropertyMetadata(true,
                FrameworkPropertyMetadataOptions.Inherits |
                FrameworkPropertyMetadataOptions.OverridesInheritanceBehavior |
                FrameworkPropertyMetadataOptions.Journal,
                OnMonitorOnChanged)
            );
        public static readonly DependencyProperty MonitorOnProperty
            = MonitorOnPropertyKey.DependencyProperty;

        /// <summary>
        /// Remaining battery percentage. It defaults to 0 until GetSystemPowerStatus or a
        /// battery-percentage notification supplies a value.
        /// </summary>
        private static readonly DependencyPropertyKey RemainingBatteryPropertyKey
            = DependencyProperty.RegisterReadOnly("RemainingBattery",
            typeof(int), typeof(UIElement),
            new FrameworkPropertyMetadata(0,
                FrameworkPropertyMetadataOptions.Inherits |
                FrameworkPropertyMetadataOptions.OverridesInheritanceBehavior |
                FrameworkPropertyMetadataOptions.Journal,
                OnRemainingBatteryChanged)
            );
        public static readonly DependencyProperty RemainingBatteryProperty
            = RemainingBatteryPropertyKey.DependencyProperty;

        /// <summary>
        /// Defaults to false, meaning AC power, until a power-source notification or status read
        /// says otherwise.
        /// </summary>
        private static readonly DependencyPropertyKey RunningOnBatteryPropertyKey
            = DependencyProperty.RegisterReadOnly("RunningOnBattery",
            typeof(bool), typeof(UIElement),
            new FrameworkPropertyMetadata(false,
                FrameworkPropertyMetadataOptions.Inherits |
                FrameworkPropertyMetadataOptions.OverridesInheritanceBehavior |
                FrameworkPropertyMetadataOptions.Journal,
                OnRunningOnBatteryChanged)
            );
        public static readonly DependencyProperty RunningOnBatteryProperty
            = RunningOnBatteryPropertyKey.DependencyProperty;

        /// <summary>
        /// Handles from RegisterPowerSettingNotification. They stay IntPtr.Zero until Loaded runs
        /// on Vista or later and are passed back to UnregisterPowerSettingNotification when the
        /// window closes.
        /// </summary>
        private IntPtr _hBattCapacity = IntPtr.Zero;
        private IntPtr _hMonitorOn = IntPtr.Zero;
        private IntPtr _hPowerScheme = IntPtr.Zero;
        private IntPtr _hPowerSrc = IntPtr.Zero;

        /// <summary>
        /// Subscribes this window handle to four power settings; the flag 0 means the notifications
        /// go to a window. Each change then arrives as WM_POWERBROADCAST with
        /// PBT_POWERSETTINGCHANGE in MessageProc.
        /// </summary>
        private void RegisterForVistaPowerNotifications(IntPtr hWnd)
        {
            _hPowerSrc = NativeMethods.RegisterPowerSettingNotification(hWnd, ref NativeMethods.GUID_ACDC_POWER_SOURCE, 0);
            _hBattCapacity = NativeMethods.RegisterPowerSettingNotification(hWnd, ref NativeMethods.GUID_BATTERY_PERCENTAGE_REMAINING, 0);
            _hMonitorOn = NativeMethods.RegisterPowerSettingNotification(hWnd, ref NativeMethods.GUID_MONITOR_POWER_ON, 0);
            _hPowerScheme = NativeMethods.RegisterPowerSettingNotification(hWnd, ref NativeMethods.GUID_POWERSCHEME_PERSONALITY, 0);
        }

        private void UnregisterForVistaPowerNotifications()
        {
            NativeMethods.UnregisterPowerSettingNotification(_hBattCapacity);
            NativeMethods.UnregisterPowerSettingNotification(_hMonitorOn);
            NativeMethods.UnregisterPowerSettingNotification(_hPowerScheme);
            NativeMethods.UnregisterPowerSettingNotification(_hPowerSrc);
        }

        /// <summary>
        /// The Loaded and Closed handlers are attached before base.OnInitialized so they are in
        /// place before the window can load. Both Loaded handlers run on the same event.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            this.Loaded += new RoutedEventHandler(PowerAwareWindow_Loaded);
            this.Loaded += new RoutedEventHandler(RunningExport_Loaded);
            Closed += new EventHandler(PowerAwareWindow_Closed);
            base.OnInitialized(e);
        }

        /// <summary>
        /// By Loaded the window has an HWND, so the interop helper yields a real handle for the
        /// message hook. Power setting registration needs that handle on major version 6 and above.
        /// Older systems instead take a one-time snapshot through GetSystemPowerStatus.
        /// </summary>
        private void PowerAwareWindow_Loaded(object sender, RoutedEventArgs e)
        {
            //Set up message proc.  This will let us intercept windows messages
            // for all of the power notifications...
            System.Windows.Interop.WindowInteropHelper wih = new System.Windows.Interop.WindowInteropHelper(this);
            System.Windows.Interop.HwndSource source =
                System.Windows.Interop.HwndSource.FromHwnd(wih.Handle);
            source.AddHook(MessageProc);

            if (_osVersion >= 6) //is Vista or greater
            {
                RegisterForVistaPowerNotifications(source.Handle);
            }
            else
            {//Initialize using XP API
                InitializeDependencyPropertiesForXP();
            }
        }

        /// <summary>
        /// Unregisters only on the branch that registered, so handles are released exactly where
        /// they were acquired.
        /// </summary>
        private void PowerAwareWindow_Closed(object sender, EventArgs e)
        {
            if (_osVersion >= 6) //is Vista or greater
            {
                UnregisterForVistaPowerNotifications();
            }
        }

        /// <summary>
        /// Attaches this window's handlers to its own power events once the window has loaded.
        /// </summary>
        private void RunningExport_Loaded(object sender, RoutedEventArgs e)
        {
            RemainingBatteryChanged += new DependencyPropertyChangedEventHandler(RunningExport_RemainingBatteryChanged);
            RunningOnBatteryChanged += new DependencyPropertyChangedEventHandler(RunningExport_RunningOnBatteryChanged);
            SystemSuspending += new RoutedEventHandler(RunningExport_SystemSuspending);
            SystemResuming += new RoutedEventHandler(RunningExport_SystemResuming);
            MonitorOnChanged += new DependencyPropertyChangedEventHandler(RunningExport_MonitorOnChanged);
            PowerPlanChanged += new DependencyPropertyChangedEventHandler(RunningExport_PowerPlanChanged);
        }

        private void RunningExport_MonitorOnChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void RunningExport_SystemResuming(object sender, RoutedEventArgs e)
        {
        }

        private void RunningExport_PowerPlanChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void RunningExport_SystemSuspending(object sender, RoutedEventArgs e)
        {
        }

        private void RunningExport_RunningOnBatteryChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void RunningExport_RemainingBatteryChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        #region XP Power APIs

        /// <summary>
        /// Maps SystemEvents power modes. StatusChange re-reads the battery and AC state into the
        /// dependency properties, while Suspend and Resume raise their Preview event and then the
        /// bubbling event.
        /// </summary>
        private void XP_SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            PowerModes pm = e.Mode;
            if (PowerModes.StatusChange == pm) //fires for charging state
            {
                if (NativeMethods.GetSystemPowerStatus(_xpPowerStatus))
                {
                    RunningOnBattery = (NativeMethods.ACLineStatus.Battery == _xpPowerStatus.ACLineStatus);
                    RemainingBattery = _xpPowerStatus.BatteryLifePercent;
                }
            }
            else if (PowerModes.Suspend == pm) //fires for going into sleep mode
            {
                RaisePreviewSystemSuspendingEvent();
                RaiseSystemSuspendingEvent();
            }
            else if (PowerModes.Resume == pm) //fires for waking out of sleep mode
            {
                RaisePreviewSystemResumingEvent();
                RaiseSystemResumingEvent();
            }
        }

        /// <summary>
        /// Reused buffer that GetSystemPowerStatus fills on each status read.
        /// </summary>
        private NativeMethods.SYSTEM_POWER_STATUS _xpPowerStatus = new NativeMethods.SYSTEM_POWER_STATUS();
        /// <summary>
        /// If GetSystemPowerStatus fails, the two battery properties keep their defaults (false and
        /// 0). The other two are set unconditionally.
        /// </summary>
        private void InitializeDependencyPropertiesForXP()
        {
            if (NativeMethods.GetSystemPowerStatus(_xpPowerStatus))
            {
                RunningOnBattery = (NativeMethods.ACLineStatus.Battery == _xpPowerStatus.ACLineStatus);
                RemainingBattery = _xpPowerStatus.BatteryLifePercent;
            }
            MonitorOn = true; //XP has no way to test this...
            PowerPlan = PowerPlan.Automatic; //XP did not have power plans...
        }
        #endregion

        /// <summary>
        /// Major OS version, compared against 6 throughout. For example, a 6.1 version takes the
        /// Vista path, while 5.1 takes the XP path.
        /// </summary>
        public readonly int _osVersion = Environment.OSVersion.Version.Major;
        #region OS Independent event listener
        /// <summary>
        /// Window hook for power messages. Anything other than WM_POWERBROADCAST falls through to
        /// IntPtr.Zero with handled left false, so WPF keeps processing it normally.
        /// </summary>
        private IntPtr MessageProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case NativeMethods.WM_POWERBROADCAST:      // 0x0218
                    if (_osVersion >= 6) //is Vista or greater
                    {
	                    // A suspend while an export is busy sets the shared shutdown flag, which
	                    // the export thread checks between steps. The empty Background-priority
	                    // Invoke on the UI thread's own dispatcher runs pending higher-priority
	                    // work before the hook returns.
	                    if (wParam.ToInt32() == NativeMethods.PBT_APMSUSPEND && m_status != "Waiting on a request...")
	                    {
	                        Shutdown.m_shutdown = true;
	                        Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Background, new VoidHandler(() => { }));
	                    }
                        //Handle power broadcast for Vista OS...
                        NativeMethods.my_POWERBROADCAST_SETTING myPBS = new NativeMethods.my_POWERBROADCAST_SETTING();
                        myPBS.wParam = wParam;
                        if (wParam.ToInt32() == NativeMethods.PBT_POWERSETTINGCHANGE)
                        {
                            NativeMethods.POWERBROADCAST_SETTING pbs = new NativeMethods.POWERBROADCAST_SETTING();
                            pbs = (NativeMethods.POWERBROADCAST_SETTING)Marshal.PtrToStructure(lParam, typeof(NativeMethods.POWERBROADCAST_SETTING));
                            myPBS.PowerSetting = pbs.PowerSetting;

                            // Get a pointer to the data field, this is data that may need
                            // parsed depending on the PowerSetting GUID...
                            IntPtr pData = lParam + Marshal.SizeOf(pbs);
                            if (pbs.DataLength == Marshal.SizeOf(typeof(int)))
                            {
                                myPBS.PowerChangeData = (int)Marshal.PtrToStructure(pData, typeof(int));
                            }
                            else if (pbs.DataLength == Marshal.SizeOf(typeof(Guid)))
                            {
                                myPBS.PowerPlanGuid = (Guid)Marshal.PtrToStructure(pData, typeof(Guid));
                            }
                        }

                        // The decoded values are copied into myPBS first because lParam is only
                        // valid during this message. Vista_OnPowerBroadcast then runs later at
                        // ApplicationIdle priority, after the hook has returned.
                        Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle,
                            new VoidVistaDelegate(Vista_OnPowerBroadcast), myPBS);
                    }
                    else
                    {
                        //Handle power broadcast for XP & below OSes...
	                    if (wParam.ToInt32() == 0) //query suspend
	                    {
	                        // On older systems a query-suspend message is refused when the main
	                        // window reports anything but the idle status, by returning the deny
	                        // code with handled set.
	                        RunningExport rw = (RunningExport)(System.Windows.Application.Current.MainWindow);

	                        if(rw.Status != "Waiting on a request...")
	                        	{
	                            IntPtr pResult = new IntPtr(0x424D5144);     // BROADCAST_QUERY_DENY
	                            handled = true;
	                            return pResult;
	                        }
	                    }
                    }
                    break;
            }

            return IntPtr.Zero;

        }

        delegate void VoidXPDelegate(IntPtr wParam);
        /// <summary>
        /// XP-style dispatch by broadcast code: a power status change refreshes the battery
        /// properties, suspend raises Preview then bubbling events, and resume-from-suspend does
        /// the same for resuming.
        /// </summary>
        private void XP_OnPowerBroadcast(IntPtr wParam)
        {
            switch (wParam.ToInt32())
            {
                case NativeMethods.PBT_APMPOWERSTATUSCHANGE:
                    NativeMethods.GetSystemPowerStatus(_xpPowerStatus);
                    RunningOnBattery = (NativeMethods.ACLineStatus.Battery == _xpPowerStatus.ACLineStatus);
                    RemainingBattery = _xpPowerStatus.BatteryLifePercent;
                    break;
                case NativeMethods.PBT_APMSUSPEND:
                    RaisePreviewSystemSuspendingEvent();
                    RaiseSystemSuspendingEvent();
                    break;
                case 7: // PBT_APMRESUMESUSPEND
                    RaisePreviewSystemResumingEvent();
                    RaiseSystemResumingEvent();
                    break;
            }
        }

        delegate void VoidVistaDelegate(NativeMethods.my_POWERBROADCAST_SETTING myPBS);
        /// <summary>
        /// Runs on the UI thread from the queued dispatcher call and turns a decoded broadcast into
        /// property changes or routed events. A power-scheme GUID other than the three known ones
        /// leaves PowerPlan unchanged.
        /// </summary>
        private void Vista_OnPowerBroadcast(NativeMethods.my_POWERBROADCAST_SETTING myPBS)
        {
            switch (myPBS.wParam.ToInt32())
            {
                case NativeMethods.PBT_APMSUSPEND:
                    RaiseSystemSuspendingEvent();
                    RaisePreviewSystemSuspendingEvent();
                    break;
                case 7: // PBT_APMRESUMESUSPEND
                    RaisePreviewSystemResumingEvent();
                    RaiseSystemResumingEvent();
                    break;
                case NativeMethods.PBT_POWERSETTINGCHANGE:
                    //setting changed...
                    if (myPBS.PowerSetting == NativeMethods.GUID_BATTERY_PERCENTAGE_REMAINING)
                    {
                        RemainingBattery = myPBS.PowerChangeData;
                    }
                    else if (myPBS.PowerSetting == NativeMethods.GUID_POWERSCHEME_PERSONALITY)
                    {
                        if (myPBS.PowerPlanGuid == NativeMethods.GUID_MAX_POWER_SAVINGS)
                        {
                            PowerPlan = PowerPlan.PowerSaver;
                        }
                        else if (myPBS.PowerPlanGuid == NativeMethods.GUID_MIN_POWER_SAVINGS)
                        {
                            PowerPlan = PowerPlan.HighPerformance;
                        }
                        else if (myPBS.PowerPlanGuid == NativeMethods.GUID_TYPICAL_POWER_SAVINGS)
                        {
                            PowerPlan = PowerPlan.Automatic;
                        }
                    }
                    else if (myPBS.PowerSetting == NativeMethods.GUID_ACDC_POWER_SOURCE)
                    {
                        // Power source codes 0, 1 and 2 map to false, true and true. Any other
                        // value leaves RunningOnBattery as it was.
                        switch (myPBS.PowerChangeData)
                        {
                            case NativeMethods.PoAc://0)
                                RunningOnBattery = false;
                                break;
                            case NativeMethods.PoDc://1)
                                RunningOnBattery = true;
                                break;
                            case NativeMethods.PoHot://2)
                                RunningOnBattery = true;
                                break;
                        }
                    }
                    else if (myPBS.PowerSetting == NativeMethods.GUID_MONITOR_POWER_ON)
                    {
                        // Only 0 and 1 change MonitorOn. Other values are ignored.
                        switch (myPBS.PowerChangeData)
                        {
                            case 0:
                                MonitorOn = false;
                                break;
                            case 1:
                                MonitorOn = true;
                                break;
                            default:
                                break;
                        }
                    }
                    break;
            }
        }
        #endregion
        
        /// <summary>
        /// Default constructor for RunningExport
        /// Initializes the UI components
        /// </summary>
        public RunningExport()
        {
            // GetCommandLineArgs includes the executable path at index 0, so a length of 2 means
            // exactly one argument. With "install", the method writes the registry values, reports
            // any failure in a message box, and closes without starting the listener or tray icon.
            if (Environment.GetCommandLineArgs().Length == 2)
            {
                if (Environment.GetCommandLineArgs()[1] == "install")
                {
                    try
                    {
                        WriteRequiredParametersToRegistry();
                    }
                    catch (Exception x)
                    {
                        MessageBox.Show("BELDAFEN Content Export Install failed. Content Export will not be available.\n" + x.Message, "BELDAFEN Content Export Install", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    this.Close();
                    return;
                }
            }

            App app = (App)Application.Current;
            InitializeComponent();
            
            try
            {
                // The tray icon comes from an application resource stream. If it cannot be loaded,
                // the error is shown and the window closes before the listener starts.
                this.ni.Icon = new System.Drawing.Icon(Application.GetResourceStream(new Uri("x1_export_content.ico", UriKind.Relative)).Stream);
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message, "BELDAFEN Content Export", MessageBoxButton.OK, MessageBoxImage.Error);
                this.Close();
                return;
            }

            ni.Visible = true;
            ni.Text = "BELDAFEN Content Export";
            // Minimizing hides the window (see OnStateChanged), so double-clicking the tray icon
            // is the way back: show, restore, then bring it to the front.
            ni.DoubleClick +=
                delegate(object sender, EventArgs args)
                {
					this.Show();
					this.WindowState = WindowState.Normal;
					this.Activate();
                };
            InitializeComponent();
            this.WindowState = WindowState.Minimized;
            // The listener starts here, so requests can be accepted while the window is still
            // hidden in the tray.
            StartListener();
            ExportButton.IsEnabled = false;
        }

        /// <summary>
        /// Brings the window to the foreground once it has loaded.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.Activate();
        }

        /// <summary>
        /// Write application's configuration settings in Windows Registry
        /// </summary>
        private void WriteRequiredParametersToRegistry()
        {
            // A 64-bit process (8-byte pointers) writes under Wow6432Node, so the values land at
            // the 32-bit registry view location. A 32-bit process uses the plain path.
            // CreateSubKey opens the key if it already exists and needs write access to HKLM;
            // failures reach the constructor's catch.
            string SubKey = "SOFTWARE\\BELDAFEN Desktop Search\\ContentExport";
            bool is64Bit = (IntPtr.Size == 8);
            if (is64Bit)
            {
                SubKey = "SOFTWARE\\Wow6432Node\\BELDAFEN Desktop Search\\ContentExport";
            }
            RegistryKey key = Registry.LocalMachine.CreateSubKey(SubKey);

            string listenerPortString = ConfigurationManager.AppSettings["listenerPort"];
            int listenerPort = 7777;
            if (listenerPortString != null && listenerPortString != "")
            {
                // int.Parse throws on a non-numeric setting, which aborts the install with the
                // message shown by the constructor. An empty or missing setting keeps 7777.
                listenerPort = int.Parse(listenerPortString);
            }

            string supportedConnectorUIDs = ConfigurationManager.AppSettings["supportedConnectorUIDs"];
            if (supportedConnectorUIDs == null || supportedConnectorUIDs == "")
            {
                supportedConnectorUIDs = "1,111313";
            }

            char[] separators = {','};
            // The comma-separated list becomes a multi-string value, one entry per UID. For
            // example, "1,111313" is stored as the two strings "1" and "111313".
            string[] supportedConnectorUIDsArray = supportedConnectorUIDs.Split(separators);

            key.SetValue("ListenerPort", listenerPort, RegistryValueKind.DWord);
            key.SetValue("supportedConnectorUIDs", supportedConnectorUIDsArray, RegistryValueKind.MultiString);
            key.SetValue("LocalSearchEnabled", 0, RegistryValueKind.DWord);
            key.SetValue("RemoteSearchEnabled", 1, RegistryValueKind.DWord);
        }

        /// <summary>
        /// A loop that listens for incoming connections through the http listener 
        /// </summary>
        private void ProcessRequest()
        {
            // Listener loop, run on a thread-pool thread started by StartListener. It blocks on
            // each request, passing the current status to the wrapper, and only sets status or
            // starts an export by posting to the UI thread.
            string listenerPortString = ConfigurationManager.AppSettings["listenerPort"];
	        if (listenerPortString == null && listenerPortString == ""){listenerPortString = "7777";}
	        m_status = "Waiting on a request...";
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new SetExportStatusDelegate(SetExportStatus), m_status);
            while (true)
            {
                if (cancelListenerThread)
                {
                    return;
                }
                try
                {
	                RequestQuery requestQuery = lw.ProcessRequest(m_status);
                    // A "status" request changes nothing and just waits for the next request.
                    if (requestQuery.Cmd == "status")
                    {
                        continue;
                    }
	                else if(requestQuery.Cmd == "export" || requestQuery.Cmd == "clientexport")
	               	{
	               		if(m_status != "Waiting on a request...")
	               			{
	               				MessageBox.Show("Content export currently in progress. Try again later", "BELDAFEN Content Export", MessageBoxButton.OK, MessageBoxImage.Information);
	               			}
	               		else
               			{
               				// m_status is set on this thread before anything is posted, so a
               				// second export request arriving straight after is already refused.
               				// The UI thread later sets the same value again through
               				// SetExportStatus, and ProcessRequestQuery then starts the export
               				// thread.
               				m_status = "In Progress...";
            				this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new SetExportStatusDelegate(SetExportStatus), m_status);
		                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new CreateProcessRequestQueryDelegate(ProcessRequestQuery), requestQuery);
               			}
	               	}
	               	else
	               	{
	               		MessageBox.Show("Invalid request: " + requestQuery.Cmd, "BELDAFEN Content Export", MessageBoxButton.OK, MessageBoxImage.Error);
	               	}
                }
                catch (Exception x)
                {
                    // Errors from the blocking call are shown only while the application is not
                    // shutting down, so stopping the listener on exit does not produce a message
                    // box.
                    if (!Shutdown.m_shutdown)
                    {
                        MessageBox.Show(x.Message,
                            "BELDAFEN Content Export - Exception", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Starts the export thread for the received request
        /// </summary>
        public void ProcessRequestQuery(RequestQuery requestQuery)
        {
            this.requestQuery = requestQuery;
            exportResult = new ExportResult();
            m_exportThread = new Thread(new ParameterizedThreadStart(ExportThreadCallbackFunction));
            m_exportThread.Start(this);
        }

        /// <summary>
        /// Searches the fixed GAC folder recursively for the Outlook interop assembly and returns
        /// true on any match. If the folder is missing, GetFiles throws, and the export thread's
        /// surrounding try catches it.
        /// </summary>
        private static bool IsOutlookInteropDllInstalled()
        {
            string[] interopFiles = Directory.GetFiles("c:\\WINDOWS\\assembly\\GAC", "Microsoft.Office.Interop.Outlook.dll", SearchOption.AllDirectories);
            if (interopFiles.Length > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Three outcomes: no Notes key, no Path value, or no domobj.tlb. Each sets its own errMsg
        /// and returns false. The path is joined by plain concatenation, so a registry Path of
        /// "C:\N\" is checked as "C:\N\domobj.tlb", which requires the stored value to end with a
        /// backslash.
        /// </summary>
        private static bool CheckLotusNotesInstallation(ref string errMsg)
        {
            string notesSubKey = "SOFTWARE\\Lotus\\Notes";
            RegistryKey key = Registry.LocalMachine.OpenSubKey(notesSubKey);
            if (key == null)
            {
                errMsg = "Lotus notes is not installed.";
                return false;
            }
            object notesPath = key.GetValue("Path");
            if (notesPath == null)
            {
                errMsg = "Lotus notes is not installed. Path is not set in registry";
                key.Close();
                return false;
            }
            if (File.Exists((string)notesPath + "domobj.tlb"))
            {
                key.Close();
                return true;
            }
            errMsg = "Lotus Domino Object type library doesn't exist.";
            key.Close();
            return false;
        }

        /// <summary>
        /// The first line of a whole results file holds the item count. This method returns it, or
        /// -1 after showing the error when the file cannot be read or parsed.
        /// </summary>
        private static int GetNumberOfItemsFromResultFile(string resultFile)
        {
            StreamReader sr = null;
            try
            {
                sr = new StreamReader(resultFile, Encoding.UTF8);
                int numberOfItems = int.Parse(sr.ReadLine());
                sr.Close();
                return numberOfItems;
            }
            catch (Exception x)
            {
                MessageBox.Show("Failed retrieving number of items from result file. Cause: " + x.Message, "BELDAFEN Content Export", MessageBoxButton.OK, MessageBoxImage.Error);
                return -1;
            }
        }

        /// <summary>
        /// Reads the items of a results file and exports them to the target folder.
        /// Chunk files (.part) use the column header passed in errMsg.
        /// </summary>
        private static bool ProcessResultFile(ExportType exportType, ref RunningExport runningExport, IProgressContext progress, string resultFile, string targetDir, ref ExportResult exportResult, ref string errMsg)
        {
            StreamReader sr = null;
            try
            {
                sr = new StreamReader(resultFile, Encoding.UTF8);
                string header;
                string line;
                int typeIdx = -1;
                int extensionIdx = -1;
                int lastModifiedTimeIdx = -1;
                int exchTypeIdx = -1;
                int exchSourceIdx = -1;
                int uriIdx = -1;
                int exchEidIdx = -1;
                int nameIdx = -1;
                int pathIdx = -1;
                int exchFolderNameIdx = -1;
                int exchFolderPathIdx = -1;
                int profilePstIdx = -1;
                int exchSidIdx = -1;
                int folderNameIdx = -1;
                int folderPathIdx = -1;
                int nsfLnUinIdx = -1;
                int connectorTypeUidIdx = -1;
                int schemaIdx = -1;
                string type = "";
                string extension = "";
                string lastModifiedTime = "";
                string exchType = "";
                string exchSource = "";
                string uri = "";
                string exchEid = "";
                string name = "";
                string path = "";
                string exchFolderName = "";
                string exchFolderPath = "";
                string profilePst = "";
                string exchSid = "";
                string nsfLnUin = "";
                string folderName = "";
                string folderPath = "";
                string connectorTypeUid = "";
                string schema = "";

                if (resultFile.IndexOf(".part") != -1)
                {
                    header = errMsg;
                }
                else
                {
                    sr.ReadLine();
                    header = sr.ReadLine();
                }

                char[] separators = { '\t' };
                // Each known column name records its position. Columns absent from the header keep
                // index -1, so their values stay empty strings for every row.
                string[] columns = header.Split(separators);
                for (int i = 0; i < columns.Length; i++)
                {
                    if (columns[i] == "type") typeIdx = i;
                    if (columns[i] == "extension") extensionIdx = i;
                    if (columns[i] == "last_modified_time") lastModifiedTimeIdx = i;
                    if (columns[i] == "exch_type") exchTypeIdx = i;
                    if (columns[i] == "exch_source") exchSourceIdx = i;
                    if (columns[i] == "uri") uriIdx = i;
                    if (columns[i] == "exch_eid") exchEidIdx = i;
                    if (columns[i] == "nsf_ln_uin") nsfLnUinIdx = i;
                    if (columns[i] == "folder_name") folderNameIdx = i;
                    if (columns[i] == "folder_path") folderPathIdx = i;
                    if (columns[i] == "exch_folder_name") exchFolderNameIdx = i;
                    if (columns[i] == "name") nameIdx = i;
                    if (columns[i] == "path") pathIdx = i;
                    if (columns[i] == "connector_type_uid") connectorTypeUidIdx = i;
                    if (columns[i] == "schema") schemaIdx = i;
                    if (columns[i] == "profile_pst") profilePstIdx = i;
                    if (columns[i] == "exch_folder_path") exchFolderPathIdx = i;
                    if (columns[i] == "exch_sid") exchSidIdx = i;
                }

                string[] fields = null;
                ExportItem exportItem = null;
                List<ExportItem> exportItems = new List<ExportItem>();

                // A file with nothing after the header logs a message and returns true without
                // creating an exporter.
                if (sr.Peek() < 0)
                {
                    X1Export.Logger.Info("Empty results file: " + resultFile);
                    sr.Close();
                    return true;
                }

                while (sr.Peek() >= 0)
                {
                    line = sr.ReadLine();
                    line = line.TrimEnd(separators);
                    fields = line.Split(separators);
                    // Each row must have exactly as many tab-separated fields as the header has
                    // columns. For example, a 5-column header and a 4-field row throw "Number of
                    // fields = 4 is different than the number of columns = 5", which the catch
                    // turns into errMsg.
                    if (fields.Length != columns.Length)
                    {
                        throw new Exception("Number of fields = " + fields.Length + " is different than the number of columns = " + columns.Length);
                    }

                    for (int i = 0; i < fields.Length; i++)
                    {
                        if (i == typeIdx) type = fields[i];
                        if (i == extensionIdx) extension = fields[i];
                        if (i == lastModifiedTimeIdx) lastModifiedTime = fields[i];
                        if (i == exchTypeIdx) exchType = fields[i];
                        if (i == exchSourceIdx) exchSource = fields[i];
                        if (i == uriIdx) uri = fields[i];
                        if (i == exchEidIdx) exchEid = fields[i];
                        if (i == folderNameIdx) folderName = fields[i];
                        if (i == folderPathIdx) folderPath = fields[i];
                        if (i == nsfLnUinIdx) nsfLnUin = fields[i];
                        if (i == exchFolderNameIdx) exchFolderName = fields[i];
                        if (i == nameIdx) name = fields[i];
                        if (i == pathIdx) path = fields[i];
                        if (i == connectorTypeUidIdx) connectorTypeUid = fields[i];
                        if (i == schemaIdx) schema = fields[i];
                        if (i == profilePstIdx) profilePst = fields[i];
                        if (i == exchFolderPathIdx) exchFolderPath = fields[i];
                        if (i == exchSidIdx) exchSid = fields[i];
                    }

                    // Item type is chosen in this order: UID 1 or type "Remote Files" gives a file
                    // item. UID 111313, or an empty type with exch_type "Remote Pst Email", gives
                    // a file item for schema ExchContainers.33 and a PST item otherwise. UID 2
                    // gives the other PST constructor, UID 6 gives one NSF form, and UID 109377 or
                    // the two Nsf memo schemas give the other. Anything else throws.
                    if (connectorTypeUid == "1" || type == "Remote Files")
                    {
                        exportItem = new ExportItemFiles(schema, type, extension, lastModifiedTime, uri, name, path, connectorTypeUid);
                    }
                    else if (connectorTypeUid == "111313" || (type == "" && exchType == "Remote Pst Email"))
                    {
                        if (schema == "ExchContainers.33")
                        {
                            exportItem = new ExportItemFiles(schema, type, extension, lastModifiedTime, uri, name, path, connectorTypeUid);
                        }
                        else
                        {
                            exportItem = new ExportItemPst(schema, type, extension, uri, name, path, exchType, exchSource, exchEid, exchFolderName, connectorTypeUid);
                        }
                    }
                    else if (connectorTypeUid == "2")
                    {
                        exportItem = new ExportItemPst(schema, type, extension, exchType, exchSource, exchEid, exchSid, path, exchFolderName, exchFolderPath, profilePst, connectorTypeUid);
                    }
                    else if (connectorTypeUid == "6")
                    {
                        exportItem = new ExportItemNsf(schema, type, profilePst, folderName, folderPath, nsfLnUin, connectorTypeUid);
                    }
                    else if (connectorTypeUid == "109377" || schema == "NsfMemo.10" || schema == "NsfMemoAttachments.10")
                    {
                        exportItem = new ExportItemNsf(schema, type, extension, uri, name, path, nsfLnUin, connectorTypeUid);
                    }
                    else
                    {
                        throw new Exception("Unsupported connector type UID: " + connectorTypeUid);
                    }

                    // List.Contains uses ExportItem's Equals, so rows equal under it are added
                    // once. This check scans the whole list for every row.
                    if (!exportItems.Contains(exportItem))
                    {
                        exportItems.Add(exportItem);
                    }

                    // The shutdown flag is checked after every row, so a long file stops within
                    // one row once a close or suspend sets it.
                    if (Shutdown.m_shutdown)
                    {
                        X1Export.Logger.Info("User shutdown initiated");
                        if (sr != null)
                        {
                            sr.Close();
                        }
                        return false;
                    }
                }
                sr.Close();

                X1Export.Logger.Info("Getting Exporter Type for connectorUid = " + connectorTypeUid);
                // The row variables still hold the values of the last row read, so the exporter is
                // picked from that row and then handles every item in the file.
                exporter = Exporter.GetExporter(ref runningExport, exportType, type, connectorTypeUid, exchType, schema);
                X1Export.Logger.Info("Starting exporting items (" + exportItems.Count + " item(s))...");
                exportResult.MetadataFile = resultFile;
                // The progress maximum is posted to the UI thread before Export starts, so
                // UpdateProgress values are measured against this file's item count.
                runningExport.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new UpdateProgressMaximumDelegate(runningExport.UpdateProgressMaximum), exportItems.Count);
                exporter.Export(progress, exportItems, targetDir, ref exportResult);
                exporter.Destroy();
                X1Export.Logger.Info("Done exporting items (" + exportItems.Count + " item(s))...");
            }
            catch (TypeInitializationException x)
            {
                if (sr != null)
                {
                    sr.Close();
                }
                if (x.InnerException != null)
                {
                    errMsg = x.Message + " " + x.InnerException.Message;
                }
                else
                {
                    errMsg = x.Message;
                }
                return false;
            }
            catch (Exception x)
            {
                if (sr != null)
                {
                    sr.Close();
                }
                if (x.InnerException != null)
                {
                    errMsg = x.Message + " " + x.InnerException.Message;
                }
                else
                {
                    errMsg = x.Message;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns false for every name, so EnumerateResultsFiles keeps each results file that has
        /// a completion marker.
        /// </summary>
        private static bool IsFileAlreadyProcessed(string correspondingResultFileName)
        {
            return false;
        }

        /// <summary>
        /// Lists the completed results files in the metadata folder, optionally with their chunk files
        /// </summary>
        private static List<string> EnumerateResultsFiles(RequestQuery requestQuery, bool lookForChunks)
        {
            string[] completedFiles = Directory.GetFiles(requestQuery.MetadataPath, "*.completed", SearchOption.AllDirectories);
            List<string> resultFiles = new List<string>();
            foreach (string completedFile in completedFiles)
            {
                X1Export.Logger.Info(completedFile);
                string resultFile = completedFile.Substring(0, completedFile.IndexOf(".completed"));
                if (File.Exists(resultFile))
                {
                    if (!IsFileAlreadyProcessed(resultFile))
                    {
                        resultFiles.Add(resultFile);
                        if (lookForChunks)
                        {
                            string folder = completedFile.Substring(0, completedFile.LastIndexOf('\\'));
                            string[] chunkFiles = Directory.GetFiles(folder, "*.part*", SearchOption.TopDirectoryOnly);
                            foreach (string chunkFile in chunkFiles)
                            {
                                resultFiles.Add(chunkFile);
                            }
                        }
                    }
                    else
                    {
                        X1Export.Logger.Info("File " + resultFile + " is already processed!");
                    }
                }
                else if (lookForChunks)
                {
                    string folder = completedFile.Substring(0, completedFile.LastIndexOf('\\'));
                    string[] chunkFiles = Directory.GetFiles(folder, "*.part*", SearchOption.TopDirectoryOnly);
                    if (chunkFiles.Length == 0)
                    {
                        X1Export.Logger.Error("Unexpected error!. Missing corresponding .results file for " + completedFile);
                    }
                    else
                    {
                        foreach (string chunkFile in chunkFiles)
                        {
                            resultFiles.Add(chunkFile);
                        }
                    }
                }
            }
            return resultFiles;
        }

        /// <summary>
        /// Checks that the search (or the exported metadata) holds the columns required for content export
        /// </summary>
        private static bool CheckForMandatoryFields(RequestQuery rq, bool metadataExists, ref string errMsg)
        {
            // Without local metadata, the search definition is fetched from the server's
            // publishedsearches command using the request's credentials and a 300000 ms
            // (five-minute) timeout. The first two response lines are skipped, and the remaining
            // lines, minus blanks and lone ".", are joined into XML. Any error, including a
            // missing required column, ends in the catch with its message in errMsg.
            if (!metadataExists)
            {
                string method = "GET";
                string url = "http://" + rq.X1Server + "/BELDAFEN/x1proxy.dll?cmd=publishedsearches&uids=" + rq.Search;
                try
                {
                    Uri uri = new Uri(url);
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
                    request.Credentials = new NetworkCredential(rq.User, rq.Password, rq.Domain);
                    request.UserAgent = "BELDAFEN Export Content";
                    request.KeepAlive = true;
                    request.Headers.Set("Pragma", "no-cache");
                    request.Timeout = 300000;
                    request.Method = method;

                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    Stream responseStream = response.GetResponseStream();
                    Encoding encoding = Encoding.GetEncoding("utf-8");
                    StreamReader reader = new StreamReader(responseStream, encoding);
                    reader.ReadLine();
                    reader.ReadLine();
                    StringBuilder xml = new StringBuilder();
                    while (true)
                    {
                        string line = reader.ReadLine();
                        if (line == null)
                        {
                            break;
                        }
                        if (line != "" && line != ".")
                        {
                            xml.Append(line);
                        }
                    }
                    response.Close();
                    reader.Close();

                    XmlDocument searchDoc = new XmlDocument();
                    // A null XmlResolver stops LoadXml from fetching external DTDs or entities
                    // referenced by the server's XML.
                    searchDoc.XmlResolver = null;
                    searchDoc.LoadXml(xml.ToString());
                    XmlNodeList searchStates = searchDoc.GetElementsByTagName("SearchState");
                    XmlNode searchState = searchStates.Item(0);
                    searchState.Attributes.GetNamedItem("TabName");
                    XmlNodeList colStates = searchDoc.GetElementsByTagName("ColState");

                    // The required-column list depends on ConnectorUIDInt: 1 or schema
                    // ExchContainers.33 uses the files list, 111313 the PST list, 109377 the NSF
                    // list. Any other connector is rejected as unsupported.
                    if (rq.ConnectorUIDInt == 1 || rq.Schema == "ExchContainers.33")
                    {
                        for (int i = 0; i < requiredFieldsFiles.Length; i++)
                        {
                            if (!FindRequiredColumnMatch(requiredFieldsFiles[i], ref colStates))
                            {
                                throw new Exception("Required column missing: " + requiredFieldsFiles[i]);
                            }
                        }
                    }
                    else if (rq.ConnectorUIDInt == 111313)
                    {
                        for (int i = 0; i < requiredFieldsPst.Length; i++)
                        {
                            if (!FindRequiredColumnMatch(requiredFieldsPst[i], ref colStates))
                            {
                                throw new Exception("Required column missing: " + requiredFieldsPst[i]);
                            }
                        }
                    }
                    else if (rq.ConnectorUIDInt == 109377)
                    {
                        for (int i = 0; i < requiredFieldsNsf.Length; i++)
                        {
                            if (!FindRequiredColumnMatch(requiredFieldsNsf[i], ref colStates) && requiredFieldsNsf[i] == "LN UIN" && rq.Schema != "NsfMemoAttachments.10")
                            {
                                throw new Exception("Required column missing: " + requiredFieldsNsf[i]);
                            }
                        }
                    }
                    else
                    {
                        errMsg = "Specified Search Type (ConnectorUID) is not supported for exporting.";
                        return false;
                    }
                    return true;
                }
                catch (Exception x)
                {
                    errMsg = x.Message;
                    return false;
                }
            }
            else
            {
                // A clientexport with existing metadata skips the column check entirely.
                if (rq.Cmd == "clientexport")
                {
                    return true;
                }

                // Exactly one columns.results must exist under the metadata path, found
                // recursively. Zero or several files fail with distinct messages.
                string[] columnsFiles = Directory.GetFiles(rq.MetadataPath, "columns.results", SearchOption.AllDirectories);
                if (columnsFiles.Length < 1)
                {
                    errMsg = "Missing columns.results file in server metadata export folder.";
                    return false;
                }
                if (columnsFiles.Length > 1)
                {
                    errMsg = "More than one columns.results file in server metadata export folder detected. This is not valid.";
                    return false;
                }

                string columnsFile = columnsFiles[0];
                StreamReader sr = new StreamReader(columnsFile, Encoding.UTF8);
                if (sr.Peek() < 0)
                {
                    sr.Close();
                    errMsg = "Empty columns.results file.";
                    return false;
                }

                char[] separators = { '\t' };
                string[] fields = null;
                string line = null;
                List<string> exportedColumns = new List<string>();
                while (sr.Peek() >= 0)
                {
                    line = sr.ReadLine();
                    line = line.TrimEnd(separators);
                    fields = line.Split(separators);
                    // Only lines with exactly three tab-separated fields count, and their middle
                    // field is the column name. For example, "7\tName\tx" adds "Name", while lines
                    // of any other shape are ignored.
                    if (fields.Length == 3)
                    {
                        exportedColumns.Add(fields[1]);
                    }
                }
                sr.Close();

                if (rq.ConnectorUIDInt == 1 || rq.Schema == "ExchContainers.33")
                {
                    for (int i = 0; i < requiredFieldsFiles.Length; i++)
                    {
                        if (!FindRequiredColumnMatch(requiredFieldsFiles[i], ref exportedColumns))
                        {
                            errMsg = "Required column missing: " + requiredFieldsFiles[i];
                            return false;
                        }
                    }
                }
                else if (rq.ConnectorUIDInt == 111313)
                {
                    for (int i = 0; i < requiredFieldsPst.Length; i++)
                    {
                        if (!FindRequiredColumnMatch(requiredFieldsPst[i], ref exportedColumns))
                        {
                            errMsg = "Required column missing: " + requiredFieldsPst[i];
                            return false;
                        }
                    }
                }
                else if (rq.ConnectorUIDInt == 109377)
                {
                    for (int i = 0; i < requiredFieldsNsf.Length; i++)
                    {
                        if (!FindRequiredColumnMatch(requiredFieldsNsf[i], ref exportedColumns) && requiredFieldsNsf[i] == "LN UIN" && rq.Schema != "NsfMemoAttachments.10")
                        {
                            errMsg = "Required column missing: " + requiredFieldsNsf[i];
                            return false;
                        }
                    }
                }
                else
                {
                    errMsg = "Specified Search Type (ConnectorUID) is not supported for exporting.";
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Compares the value of each ColState's first attribute exactly (ordinal, case-sensitive),
        /// so the column name must be the first attribute of the element.
        /// </summary>
        private static bool FindRequiredColumnMatch(string requiredField, ref XmlNodeList colStates)
        {
            for (int i = 0; i < colStates.Count; i++)
            {
                if (requiredField == colStates.Item(i).Attributes.Item(0).Value)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Exact ordinal comparison against the column names read from columns.results.
        /// </summary>
        private static bool FindRequiredColumnMatch(string requiredField, ref List<string> exportedColumns)
        {
            for (int i = 0; i < exportedColumns.Count; i++)
            {
                if (requiredField == exportedColumns[i])
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Asks the server to export the search metadata and collects the names of the results files it reports
        /// </summary>
        private static bool StartServerMetadataExport(RequestQuery rq, ref List<string> exportedResultFiles, ref string errMsg)
        {
            // Asks the server's results command to write the search's metadata into MetadataPath,
            // with the export size limit taken from configuration (default "50000000"). The
            // response gives a file count on its first line, then one file name per line. Reading
            // stops early if the stream ends, and a non-numeric count throws into the catch.
            try
            {
                string method = "GET";
                string exportMaxSize = ConfigurationManager.AppSettings["exportMaxSize"];
                if (exportMaxSize == null || exportMaxSize == "")
                {
                    exportMaxSize = "50000000";
                }
                string url = "http://" + rq.X1Server + "/BELDAFEN/x1proxy.dll?cmd=results&format=serversearch&search=" + rq.Search
                    + "&term=" + rq.Term + "&firstRow=0&count=50&sort=&export_results=" + rq.MetadataPath
                    + "&export_max_size=" + exportMaxSize;
                Uri uri = new Uri(url);
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
                request.Credentials = new NetworkCredential(rq.User, rq.Password, rq.Domain);
                request.UserAgent = "BELDAFEN Export Content";
                request.KeepAlive = true;
                request.Headers.Set("Pragma", "no-cache");
                request.Timeout = 300000;
                request.Method = method;

                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream responseStream = response.GetResponseStream();
                Encoding encoding = Encoding.GetEncoding("utf-8");
                StreamReader reader = new StreamReader(responseStream, encoding);
                string fileCount = reader.ReadLine();
                for (int i = 0; i < int.Parse(fileCount); i++)
                {
                    string resultFile = reader.ReadLine();
                    if (resultFile == null)
                    {
                        break;
                    }
                    // Inserting at index 0 leaves the names in reverse order of arrival. The order
                    // does not matter because ListsEqual sorts both lists before comparing.
                    exportedResultFiles.Insert(0, resultFile);
                }
                response.Close();
                reader.Close();
                return true;
            }
            catch (Exception x)
            {
                errMsg = x.Message;
                return false;
            }
        }

        /// <summary>
        /// Deletes the whole folder of each listed results file, recursively. Several files can
        /// share one folder, so a folder already removed by an earlier entry raises
        /// DirectoryNotFoundException, which is ignored. Any other error stops the loop and returns
        /// its message.
        /// </summary>
        private static bool DeleteExistingMetadataFiles(ref List<string> exportedResultFiles, ref string errMsg)
        {
            foreach (string resultFile in exportedResultFiles)
            {
                string folder = resultFile.Substring(0, resultFile.LastIndexOf('\\'));
                try
                {
                    Directory.Delete(folder, true);
                }
                catch (DirectoryNotFoundException)
                {
                }
                catch (Exception x)
                {
                    errMsg = x.Message;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Sorts both lists in place, so the caller's lists are reordered, then compares count and
        /// each element ordinally. For example, {"b","a"} and {"a","b"} are equal.
        /// </summary>
        private static bool ListsEqual(List<string> list1, List<string> list)
        {
            list.Sort();
            list1.Sort();
            if (list1.Count != list.Count)
            {
                return false;
            }
            for (int i = 0; i < list.Count; i++)
            {
                if (list1[i] != list[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// UI-thread targets for the export code. The export thread reaches them only through
        /// Dispatcher.BeginInvoke with the matching delegate types.
        /// </summary>
        public void UpdateProgressMaximum(int progressMax)
        {
            Progress.Maximum = progressMax;
        }

        public void SetProgressVisibility(Visibility visibility)
        {
            Progress.Visibility = visibility;
        }

        public void SetFailedOpsTbVisibility(Visibility visibility)
        {
            SeeFailedOpsTb.Visibility = visibility;
        }

        /// <summary>
        /// A false dialog result means cancel or close without OK; LnPassword then becomes null and
        /// the prompt ends. An OK with an empty password shows the dialog again, so the loop ends
        /// only with a non-empty password or an abort. WrongPassword switches the label to the red
        /// retry message before the first display.
        /// </summary>
        public void ShowLNPasswordDialog(string keyFilename)
        {
            X1ContentExport.LnPasswordDialog npd = new X1ContentExport.LnPasswordDialog();
            npd.KeyFilenameLbl.Content = "A password is required to access ID file:\n" + keyFilename;
            npd.Password.Focus();
            if (WrongPassword)
            {
	            npd.EnterThePassLbl.Content = "Wrong Password. Passwords are case sensitive.";
	            npd.EnterThePassLbl.Foreground = Brushes.Red;
            }
            bool? dialogResult = true;
            do
            {
                dialogResult = npd.ShowDialog();

                // Process input
                if (!dialogResult.GetValueOrDefault() && dialogResult.HasValue)//either the user clicked cancel, or closed the window via
                    // various means without pressing OK
                {
                    MessageBox.Show("The prompt for password was aborted by user", "BELDAFEN Content Export", MessageBoxButton.OK);
                    LnPassword = null;
                    return;
                }
                LnPassword = npd.Password.Password;
            } while (LnPassword == "");
        }

        public void HideStopButton()
        {
            ExportButton.Visibility = Visibility.Hidden;
        }

        public void ActivateMainWindow()
        {
            this.Activate();
        }

        /// <summary>
        /// Showing after setting the state matters because a minimized window has been hidden, and
        /// setting Normal alone would not make it visible.
        /// </summary>
        public void SetWindowState(WindowState state)
        {
            this.WindowState = state;
            this.Show();
        }
        
        /// <summary>
        /// Called on the UI thread when the export thread reports that shutdown cleanup is
        /// finished. Closing runs OnClosing, which stops the listener. The export thread, if one
        /// was started, is then aborted.
        /// </summary>
        public void SetCleanupDone(bool cleanupDone)
        {
        	m_cleanupDone = cleanupDone;
	        this.Close();
	        if (m_exportThread != null)
	        {
	            m_exportThread.Abort();
	        }
        }
        
        /// <summary>
        /// Called every time window state changes.
        /// If window state is minimized, the window is hidden so it's only accessible through the tray
        /// </summary>
        /// <param name="e"></param>
        protected override void OnStateChanged(EventArgs e)
        {
            // Minimizing hides the window completely, leaving it reachable only through the tray
            // icon's double-click.
            if (WindowState == WindowState.Minimized)
            {
                Hide();
            }
            base.OnStateChanged(e);
        }

	    /// <summary>
	    /// Set by ProcessRequestQuery before the export thread starts. The static export code reads
	    /// it through both the property and the field.
	    /// </summary>
	    private RequestQuery requestQuery;
	    public RequestQuery RequestQuery
	    {
	        get { return requestQuery; }
	        set { requestQuery = value; }
	    }

        /// <summary>
        /// Export thread: checks the prerequisites, exports or reuses the server metadata,
        /// then exports the content listed in every results file
        /// </summary>
        /// <param name="obj"></param>
        public static void ExportThreadCallbackFunction(object obj)
        {
            // obj is the window passed in by ProcessRequestQuery. Because this method is static,
            // every window access goes through this reference, and UI changes are posted to its
            // Dispatcher. Every early exit posts "Waiting on a request..." back to
            // SetExportStatus, which is what lets the listener accept the next export.
            IProgressContext ctx = (IProgressContext)obj;
            RunningExport window = (RunningExport)obj;
            // If shutdown was requested before the thread got going, it only asks the UI thread to
            // finish closing.
            if (Shutdown.m_shutdown)
            {
                window.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ShutdownCleanupDoneDelegate(window.SetCleanupDone), true);
                return;
            }

            window.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new SeeFailedOpsDelegate(window.SetFailedOpsTbVisibility), Visibility.Hidden);
            List<string> exportedResultFiles = null;
            try
            {
                // Lists existing completed results files and their chunks from an earlier export.
                // A non-empty list leads to the reuse-or-re-export question further down.
                exportedResultFiles = EnumerateResultsFiles(window.RequestQuery, true);
            }
            catch (Exception x)
            {
                MessageBox.Show("Failed enumerating results files.\n" + x.Message,
                    "BELDAFEN Content Export - EnumerateResultsFiles", MessageBoxButton.OK, MessageBoxImage.Error);
                window.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new SetExportStatusDelegate(window.SetExportStatus),
                                              "Waiting on a request...");
                return;
            }

            bool outlookExportNeeded = false;
            bool lotusExportNeeded = false;
            // File names containing "Outlook" or "Lotus" trigger the matching prerequisite check
            // even when the request's connector UID does not.
            foreach (string resultFile in exportedResultFiles)
            {
                string correspondingResultFileName = resultFile.Substring(resultFile.LastIndexOf('\\') + 1);
                if (correspondingResultFileName.Contains("Outlook"))
                {
                    outlookExportNeeded = true;
                }
                if (correspondingResultFileName.Contains("Lotus"))
                {
                    lotusExportNeeded = true;
                }
            }

            if (window.RequestQuery.ConnectorUID.Contains("109377") || lotusExportNeeded)
            {
                string notesErrMsg = "";
                if (!CheckLotusNotesInstallation(ref notesErrMsg))
                {
                    MessageBox.Show(notesErrMsg, "BELDAFEN Content Export - Check Lotus Notes Installation", MessageBoxButton.OK, MessageBoxImage.Error);
                    window.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new SetExportStatusDelegate(window.SetExportStatus),
                                                  "Waiting on a request...");
                    return;
                }
            }

            if (window.RequestQuery.ConnectorUID.Contains("111313") || outlookExportNeeded)
            {
                if (window.RequestQuery.Schema != "ExchContainers.33") //only needed for MSG packages...
                {
	                try
	                {
	                    // Invoke is synchronous, so the window is active before the first message
	                    // box appears from this worker thread.
	                    window.Dispatcher.Invoke(DispatcherPriority.Normal,
	                                             new ActivateMainWindowDelegate(window.ActivateMainWindow));
	                    // Keeps prompting until the interop assembly is found; any answer other
	                    // than Yes abandons the export.
	                    while (!IsOutlookInteropDllInstalled())
	                    {
	                        MessageBoxResult headsUpResult =
	                            MessageBox.Show(
	                                "BELDAFEN Content Export detected the required libraries export of PST emails are not present." +
	                                "\nPlease install Microsoft Office primary interop assemblies and click 'Yes' to continue." +
	                                "\nCheck BELDAFEN Content Export Release Notes on required prerequisites.",
	                                "BELDAFEN Content Export", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.OK);

	                        if (headsUpResult != MessageBoxResult.Yes)
	                        {
	                            window.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
	                                                          new SetExportStatusDelegate(window.SetExportStatus), "Waiting on a request...");
	                            return;
	                        }
	                    }
	
	                    bool outlookRunning = true;
	                    // Rescans all processes until none is named OUTLOOK. Answering OK rescans
	                    // after the user closes it, and Cancel abandons the export.
	                    while (outlookRunning)
	                    {
	                        outlookRunning = false;
	                        Process[] processes = Process.GetProcesses();
	                        string app = "OUTLOOK";
	                        app.ToLower();
	                        foreach (Process process in processes)            // Process each process in taskmanager
	                        {
	                            if (process.ProcessName.Equals(app))
	                            {
	                                MessageBoxResult headsUpResult =
	                                    MessageBox.Show("BELDAFEN Content Export detected Outlook is running." +
	                                                   "\nPlease close Outlook in order to continue.",
	                                                   "BELDAFEN Content Export", MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.OK);

	                                if (headsUpResult == MessageBoxResult.OK)
	                                {
	                                    outlookRunning = true;
	                                    break;
	                                }
	                                window.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
	                                                              new SetExportStatusDelegate(window.SetExportStatus),
	                                                              "Waiting on a request...");
	                                return;
	                            }
	                        }
	                    }
	                }
	                catch (Exception x)
	                {
	                    MessageBox.Show(
	                        "Unexpected exception while trying to determine if Office PIA are installed: " + x.Message,
	                        "BELDAFEN Content Export", MessageBoxButton.OK, MessageBoxImage.Error);
	                    window.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new SetExportStatusDelegate(window.SetExportStatus),
	                                                  "Waiting on a request...");
	                    return;
	                }
                }
            }

            window.Dispatcher.BeginInvoke(DispatcherPriority.Normal, 
                new SetProgressVisibilityDelegate(window.SetProgressVisibility), 
                Visibility.Hidden);

	        string errMsg2 = "";
	        
	        // With existing metadata, the user chooses between reusing it (Yes, checked against
	        // columns.results), re-exporting it (No: online column check, delete old folders, ask
	        // the server, wait), or cancelling. A clientexport skips the question and reuses.
	        if (exportedResultFiles.Count > 0)
	        {
                window.Dispatcher.Invoke(DispatcherPriority.Normal, new ActivateMainWindowDelegate(window.ActivateMainWindow));
                MessageBoxResult exportMetadataResult = MessageBoxResult.Yes;
                if (window.requestQuery.Cmd != "clientexport")
                {
                    exportMetadataResult = MessageBox.Show("Export content based on previously exported metadata?", 
                        "BELDAFEN Content Export", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                }
                if (exportMetadataResult == MessageBoxResult.Yes)
                {
                    if (!CheckForMandatoryFields(window.requestQuery, true, ref errMsg2))
                    {
                        MessageBox.Show("All required fields for content export on this search are not present.\n Modify the fields available in the BELDAFEN Server Search and try again.\n" + errMsg2, "BELDAFEN Content Export - CheckForMandatoryFields",
                            MessageBoxButton.OK, MessageBoxImage.Error);
                        window.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new SetExportStatusDelegate(window.SetExportStatus), "Waiting on a request...");
                        return;
                    }
                }
                else if (exportMetadataResult == MessageBoxResult.No)
                {
                    window.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new SetExportStatusDelegate(window.SetExportStatus), "Exporting metadata...");

                    //  check that we have all mandatory fields as columns to export.
	                if(!CheckForMandatoryFields(window.requestQuery, false, ref errMsg2))
	                {
	                    MessageBox.Show("All required fields for content export on this search are not present.\n Modify the fields available in the BELDAFEN Server Search and try again.\n" + errMsg2, "BELDAFEN Content Export - CheckForMandatoryFields",
	                        MessageBoxButton.OK, MessageBoxImage.Error);
	                    window.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new SetExportStatusDelegate(window.SetExportStatus), "Waiting on a request...");
	                    return;
	                }
	                //  delete old metadata files first
	                if (!DeleteExistingMetadataFiles(ref exportedResultFiles, ref errMsg2))
	                {
	                    MessageBox.Show("Failed deleting existing metadata files.\n" + errMsg2,
	                        "BELDAFEN Content Export - DeleteExistingMetadataFiles", MessageBoxButton.OK, MessageBoxImage.Error);
	                    window.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new SetExportStatusDelegate(window.SetExportStatus),
	                                                  "Waiting on a request...");
	                    return;
	                }
	                //  reset resultFiles 
	                exportedResultFiles.Clear();

	                if (Shutdown.m_shutdown)
	                {
	                    window.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ShutdownCleanupDoneDelegate(window.SetCleanupDone), true);
	                    return;
	                }
                
	                if (!StartServerMetadataExport(window.RequestQuery, ref exportedResultFiles, ref errMsg2))
	                {
	                    MessageBox.Show("Failed starting BELDAFEN Server metadata export.\n" + errMsg2, "BELDAFEN Content Export",
	                        MessageBoxButton.OK, MessageBoxImage.Error);
	                    window.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new SetExportStatusDelegate(window.SetExportStatus), "Waiting on a request...");
	                    return;
	                }
                
	                if (Shutdown.m_shutdown)
	                {
	                    window.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ShutdownCleanupDoneDelegate(window.SetCleanupDone), true);
	                    return;
	                }
                
	                // Polls every 2 seconds until the completed markers on disk match exactly the
	                // names the server reported. The shutdown flag is checked on each pass.
	                List<string> resultFiles = EnumerateResultsFiles(window.RequestQuery, false);
	                while (!ListsEqual(resultFiles, exportedResultFiles))
	                {
	                    if (Shutdown.m_shutdown)
	                    {
	                        window.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ShutdownCleanupDoneDelegate(window.SetCleanupDone), true);
	                        return;
	                    }
	                    Thread.Sleep(2000);
	                    resultFiles = EnumerateResultsFiles(window.RequestQuery, false);
	                }
                }
                else
                {
               		X1Export.Logger.Info("Exporting process canceled by user");
                    window.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new SetExportStatusDelegate(window.SetExportStatus), "Waiting on a request...");
                    return;
                }
	        }
	        else
	        {

	            // With no earlier metadata: online column check, server export, then the same wait
	            // for completion markers. Here a failure while enumerating is reported and the
	            // export is abandoned.
	            window.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new SetExportStatusDelegate(window.SetExportStatus), "Exporting metadata...");
                //  Before proceeding to export, check that we have all mandatory fields as columns to export.
                if (!CheckForMandatoryFields(window.requestQuery, false, ref errMsg2))
                {
                    MessageBox.Show("All required fields for content export on this search are not present.\n Modify the fields available in the BELDAFEN Server Search and try again.\n" + errMsg2, "BELDAFEN Content Export - CheckForMandatoryFields",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    window.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new SetExportStatusDelegate(window.SetExportStatus), "Waiting on a request...");
                    return;
                }

	            if (Shutdown.m_shutdown)
	            {
	                window.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ShutdownCleanupDoneDelegate(window.SetCleanupDone), true);
	                return;
	            }
            
	            if (!StartServerMetadataExport(window.RequestQuery, ref exportedResultFiles, ref errMsg2))
	            {
	                MessageBox.Show("Failed starting BELDAFEN Server metadata export.\n" + errMsg2, "BELDAFEN Content Export",
	                    MessageBoxButton.OK, MessageBoxImage.Error);
	                window.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new SetExportStatusDelegate(window.SetExportStatus), "Waiting on a request...");
	                return;
	            }
            
	            if (Shutdown.m_shutdown)
	            {
	                window.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ShutdownCleanupDoneDelegate(window.SetCleanupDone), true);
	                return;
	            }
            
	            try
	            {
	                List<string> resultFiles = EnumerateResultsFiles(window.RequestQuery, false);
	                while (!ListsEqual(resultFiles, exportedResultFiles))
	                {
	                    if (Shutdown.m_shutdown)
	                    {
	                        window.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ShutdownCleanupDoneDelegate(window.SetCleanupDone), true);
	                        return;
	                    }
	                    Thread.Sleep(2000);
	                    resultFiles = EnumerateResultsFiles(window.RequestQuery, false);
	                }
	            }
	            catch (Exception x)
	            {
	                MessageBox.Show("Failed enumerating results files.\n" + x.Message,
	                    "BELDAFEN Content Export - EnumerateResultsFiles", MessageBoxButton.OK, MessageBoxImage.Error);
	                window.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new SetExportStatusDelegate(window.SetExportStatus), "Waiting on a request...");
	                return;
	            }
	        }
            
            window.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new SetExportStatusDelegate(window.SetExportStatus), "Exporting content...");

            string errMsg = "";
            int resultsFileCounter = 1;

            window.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                             new SetProgressVisibilityDelegate(window.SetProgressVisibility),
                                             Visibility.Visible);
            
            bool atLeastOneExportError = false;
            // On Vista and later, the display is kept on for the whole content phase. The previous
            // state returned by the call is restored on normal completion and after shutdown
            // cleanup.
            EXECUTION_STATE prevState = EXECUTION_STATE.ES_CONTINUOUS;
            if (window._osVersion >= 6) //is vista or greater
            {
                prevState = SetThreadExecutionState(EXECUTION_STATE.ES_DISPLAY_REQUIRED 
                    | EXECUTION_STATE.ES_CONTINUOUS); 
            }

            // Enumerated again with chunks so that the chunk files of freshly exported metadata
            // are included. Each whole file comes before the chunks from its folder.
            exportedResultFiles = EnumerateResultsFiles(window.RequestQuery, true);
            // Export subfolders present before this run are remembered, so shutdown cleanup
            // deletes only folders this run created.
            List<string> existingDirs = Directory.Exists(window.RequestQuery.ExportPath)
                ? new List<string>(Directory.GetDirectories(window.RequestQuery.ExportPath, "*"))
                : new List<string>();
            foreach (string resultFile in exportedResultFiles)
            {
                // The per-file counter appears only with several files. For example, three files
                // show "Exporting content...1 of 3", then "2 of 3", then "3 of 3".
                if (exportedResultFiles.Count > 1)
                {
                    window.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new SetExportStatusDelegate(window.SetExportStatus), "Exporting content..." + resultsFileCounter + " of " + exportedResultFiles.Count);
                    X1Export.Logger.Info("Exporting content..." + resultsFileCounter + " of " + exportedResultFiles.Count);
                    resultsFileCounter++;
                }								
                // A clientexport request exports as CLOUD_ITEMS, and every other request as ITEMS.
                ExportType exportType = (window.RequestQuery.Cmd == "clientexport") ? 
                            ExportType.CLOUD_ITEMS : ExportType.ITEMS;

                try
                {
                    //a whole results file holds the column header that its chunks reuse
                    if (resultFile.IndexOf(".part") == -1)//not a chunk
                    {
                        StreamReader sr1 = new StreamReader(resultFile, Encoding.UTF8);
                        sr1.ReadLine(); //item count
                        errMsg = sr1.ReadLine();
                        sr1.Close();
                    }

                    string columnHeader = errMsg;
                    if (!ProcessResultFile(exportType, ref window, ctx, resultFile, window.RequestQuery.ExportPath, ref window.exportResult, ref errMsg))
                    {
                        X1Export.Logger.Error("Failed processing results file " + resultFile);
                        X1Export.Logger.Error("Cause: " + errMsg);
                        // ProcessResultFile overwrites errMsg with its error text on failure, so
                        // the header is put back to keep later chunks of the same file parseable.
                        errMsg = columnHeader;
                        atLeastOneExportError = true;
                    }
                }
                catch (Exception x)
                {
                    X1Export.Logger.Error(x.Message);
                }

                // After each file, a requested shutdown deletes every export subfolder not in the
                // earlier snapshot, reports cleanup done to the UI thread, restores the execution
                // state and ends the thread. Later files are skipped.
                if (Shutdown.m_shutdown)
                {
                    X1Export.Logger.Info("Performing cleanup");
                    string[] dirToDelete = Directory.GetDirectories(window.RequestQuery.ExportPath, "*");
                    for (int i = 0; i < dirToDelete.Length; i++)
                    {
                        if (existingDirs.Contains(dirToDelete[i]))
                        {
                            continue;
                        }
                        try
                        {
                            Directory.Delete(dirToDelete[i], true);
                        }
                        catch (Exception x)
                        {
                            X1Export.Logger.Info("Failed deleting export folder: " + x.Message);
                        }
                    }
                    window.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ShutdownCleanupDoneDelegate(window.SetCleanupDone), true);
                    X1Export.Logger.Info("Cleanup done.");
                    if (window._osVersion >= 6) //is vista or greater
                    {
                        SetThreadExecutionState(prevState);
                    }
                    return;
                }
            }
            
            window.exportResult.Log();

            if (atLeastOneExportError && !Shutdown.m_shutdown)
            {
                MessageBox.Show("There were errors when processing whole results files. Please check logs.",
                    "BELDAFEN Content Export", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // The failed-operations link is shown only when items failed and no shutdown is under
            // way.
            if (window.exportResult.ItemsFailedList.Count > 0 && !Shutdown.m_shutdown)
            {
                window.Dispatcher.BeginInvoke(DispatcherPriority.Normal, 
                                              new SeeFailedOpsDelegate(window.SetFailedOpsTbVisibility), Visibility.Visible);
            }

            // Exporters of the NOTES type are not destroyed here. For those, CloseButton_Click
            // calls Destroy when the user confirms closing.
            if (exporter != null)
            {
                if (exporter.GetExporterType() != Exporter.Type.NOTES)
                {
                    exporter.Destroy();
                }
            }

            if (!Shutdown.m_shutdown)
            {
                window.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new SetExportStatusDelegate(window.SetExportStatus), "Waiting on a request...");
            }
            if (window._osVersion >= 6) //is vista or greater
            {
                SetThreadExecutionState(prevState);
            }
        }
	    
        /// <summary>
        /// Besides updating the text, this sets m_status on the UI thread. Posting "Waiting on a
        /// request..." here is what makes the listener loop treat the application as idle again.
        /// </summary>
        public void SetExportStatus(string status)
        {
            StatusTb.Text = status;
            StatusTb.Foreground = new SolidColorBrush(Colors.Blue);
	        m_status = status;
        }
        /// <summary>
        /// Starts the local listener thread
        /// </summary>
        private void StartListener()
        {
            cancelListenerThread = false;
            try
            {
                lw = new HttpListenerWrapper();
            }
            catch (Exception x)
            {
                MessageBox.Show("Failed to start http listener\n" + x.Message, "BELDAFEN Content Export", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            string listenerPortString = ConfigurationManager.AppSettings["listenerPort"];
            string listenerAddress = "http://localhost:7777/";
	        string loopbackAddress = "http://127.0.0.1:7777/";
            if (listenerPortString != null && listenerPortString != "")
            {
                listenerAddress = "http://localhost:" + listenerPortString + "/";
                loopbackAddress = "http://127.0.0.1:" + listenerPortString + "/";
            }
            
            string[] prefixes = new string[]{listenerAddress, loopbackAddress}; 
            lw.Configure(prefixes, "/", Directory.GetCurrentDirectory());
            lw.Start();
            
            httpListenerDelegate = new HttpListenerDelegate(ProcessRequest);
            // Delegate BeginInvoke runs ProcessRequest on a thread-pool thread, leaving the UI
            // thread free.
            httpListenerDelegate.BeginInvoke(null, null);
        }

        /// <summary>
        /// Stops the listener thread and the http listener
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StopListener(object sender, RoutedEventArgs e)
        {
            // The flag is set before the wrapper stops, so when the blocked call returns or fails,
            // the loop sees the flag at its next pass and exits.
            cancelListenerThread = true;
            if (lw != null)
            {
                lw.Stop();
            }
        }

        public void Initialize()
        {
            InitializeComponent();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs args)
        {
            // Setting the shared flag makes the export thread and ProcessResultFile stop at their
            // next check. The listener is stopped only if it has not been stopped already.
            Shutdown.m_shutdown = true;
            if (Shutdown.m_shutdown)
            {
	            if(!cancelListenerThread)
		            	StopListener(null, null);
            }
        }
        /// <summary>
        /// Stops http listener before exiting the application
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExitApplication(object sender, RoutedEventArgs e)
        {
            // Same shutdown and listener stop as closing, driven by a UI command.
            Shutdown.m_shutdown = true;
            if (!cancelListenerThread)
	            StopListener(sender, e);
        }

        private void X1EnterpriseSolutionsHyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Opens the hyperlink's target with the shell's default handler.
            System.Diagnostics.Process.Start((e.Source as System.Windows.Documents.Hyperlink).NavigateUri.ToString());
        }

        private void SeeFailedOperationsHyperlink_Click(object sender, RoutedEventArgs e)
        {
            // The shared collection is refilled from the latest ExportResult, and stays empty if
            // no export has run yet. The log window then shows it modally.
            failedExportItemsCollection.Clear();
            if (exportResult != null && exportResult.ItemsFailedList != null)
            {
                foreach (ExportItem item in exportResult.ItemsFailedList)
                {
                    failedExportItemsCollection.Add(item);
                }
            }

            FailedOperationsLog failedOPsLog = new FailedOperationsLog();
            failedOPsLog.WindowStartupLocation = WindowStartupLocation.Manual;

            failedOPsLog.failedOperationsLogListView.BeginInit();
            failedOPsLog.failedOperationsLogListView.ItemsSource = failedExportItemsCollection;
            failedOPsLog.failedOperationsLogListView.EndInit();
            failedOPsLog.ShowDialog();
        }

        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// When idle, confirming exits by closing the window. During an export, confirming only
        /// sets the shutdown flag; the export thread then deletes the folders it created and posts
        /// SetCleanupDone, which closes the window. A NOTES-type exporter is destroyed in both
        /// cases before anything else.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {            
            string dialogMsg = "Are you sure you want to stop this export process?";
	    	if(m_status == "Waiting on a request...")
	    	{
	    		dialogMsg = "Are you sure you want to exit BELDAFEN Content Export tool?";
	    	}
	    	MessageBoxResult result = MessageBox.Show(dialogMsg, "Warning", MessageBoxButton.YesNo, MessageBoxImage.Warning);
	    	if (result == MessageBoxResult.Yes)
	    	{
	        	if (exporter != null && exporter.GetExporterType() == Exporter.Type.NOTES)
	            	{
	                	exporter.Destroy();
	                }
	                
	    		if(m_status == "Waiting on a request...")
		        {
		        	Close();
		        	return;
		        }

                Shutdown.m_shutdown = true;
                Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Background, new VoidHandler(() => { }));
            }
        }
        
	    /// <summary>
	    /// Progress callbacks from the export thread. Dispatcher.Invoke is synchronous, so the
	    /// worker waits at Background priority until the UI element is updated.
	    /// </summary>
	    public void UpdateProgress(double progress)
	    {
	        this.Dispatcher.Invoke(DispatcherPriority.Background,
	                               (SendOrPostCallback)delegate(object d)
	                                                   {
	                                                       Progress.SetValue(ProgressBar.ValueProperty, progress);
	                                                   }, null);
	    }

	    public void UpdateStatus(string status)
	    {
	        this.Dispatcher.Invoke(DispatcherPriority.Background,
	                               (SendOrPostCallback)delegate(object d)
	                                                   {
	                                                       StatusText.SetValue(TextBlock.TextProperty, status);
	                                                   }, null);
	    }

	    /// <summary>
	    /// Closes the window on the UI thread, even when called from the export thread.
	    /// </summary>
	    public void Finish()
	    {
	        this.Dispatcher.Invoke(DispatcherPriority.Background, (SendOrPostCallback)delegate(object d) { Close(); }, null);
	    }

	    private bool canceled;

	    public bool Canceled
	    {
	        get { return canceled; }
	    }
    }
}
