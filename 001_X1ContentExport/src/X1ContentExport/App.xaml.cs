/*
 * Keeps one copy of the exporter running per Windows session and coordinates how the process
 * stops. OnStartup tries to create a named mutex and exits if another instance already holds it.
 * AppExit and an accepted session end both set the shared Shutdown.m_shutdown flag, which the
 * exporters check before each item, and then let queued dispatcher work run. When the session ends
 * during an export, the user is asked first, and a refusal also registers a shutdown block reason.
 * Unhandled UI exceptions are logged, and then the process ends.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Diagnostics;
using System.Windows.Threading;


using X1Export;

namespace X1ContentExport
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private delegate void VoidHandler();

        /// <summary>
        /// Owned by this process from startup, and released in AppExit.
        /// </summary>
        System.Threading.Mutex mutex;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // The "Local\" prefix scopes the name to the current logon session, so instances in
            // other sessions do not conflict.
            string mutexName = "Local\\X1ContentExport";
            bool createdNew = false;
            // If the constructor throws, createdNew stays false and the code treats this as
            // another instance running.
            try
            {
                // With initiallyOwned set to true, the startup thread owns the mutex whenever
                // createdNew comes back true.
                mutex = new System.Threading.Mutex(true, mutexName, out createdNew);
            }
            catch
            {
            }

            if (!createdNew)
            {
                System.Windows.Forms.MessageBox.Show("X1ContentExport.exe is already running.", "Information",
                    System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Asterisk);

                // The process exits whichever button the user pressed.
                System.Environment.Exit(0);
            }
        }

        private void AppStartup(object sender, StartupEventArgs args)
        {
        }

        private void AppExit(object sender, ExitEventArgs e)
        {
            // Set before pumping the dispatcher, so export loops that run in the pumped work stop
            // at their next item.
            X1ContentExport.Shutdown.m_shutdown = true;

            // The empty delegate at Background priority lets higher-priority queued dispatcher
            // operations finish before exit continues.
            var result = Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Background, 
                new VoidHandler(()=>{}));

            try
            {
                // Null when the constructor threw; ReleaseMutex throws if this thread does not own
                // it, and the empty catch swallows that.
                if (mutex != null)
                {
                    mutex.ReleaseMutex();
                }
            }
            catch
            {
            }

        }

        private void App_SessionEnding(object sender, SessionEndingCancelEventArgs e)
        {
            RunningExport exp = (MainWindow as RunningExport);

            // The idle status text means no export is in progress, so the session may end without
            // asking.
            if (exp.Status == "Waiting on a request...")
                return;

            // Ask the user if they want to allow the session to end
            string msg = string.Format("{0}. End session?", e.ReasonSessionEnding);

            // ask the user if they wish to abort the shutdown
            MessageBoxResult result =
            MessageBox.Show("Do you really want to end this session while the Export tool is running?", "BELDAFEN Content Export - Session Ending",
                  MessageBoxButton.YesNo);

            // Process the result
            if (result == MessageBoxResult.No)
            {
                // If the user does not want to allow the session to end cancel the event
                e.Cancel = true;

                // ShutdownBlockReasonCreate exists only on Windows Vista (major version 6) and
                // later.
                if (Environment.OSVersion.Version.Major >= 6)
                {
                    //Call Native.ShutdownBlockReasonCreate
                    System.IntPtr whdl = new WindowInteropHelper(MainWindow).Handle;
                   if (PowerAwareWindowClassLibrary.NativeMethods.ShutdownBlockReasonCreate(whdl, "User approved shutdown blocking."))
                    {
                        Logger.Info("Shutdown blocking succeeded");
                    }
                    else
                    {
                        Logger.Info("Shutdown blocking failed");
                    }
                }
            }
            else
            {
                // Same stop sequence as AppExit: raise the flag, then drain queued dispatcher
                // work.
                X1ContentExport.Shutdown.m_shutdown = true;

                var shutdownResult = Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Background,
                    new VoidHandler(() => { }));
            }
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                Logger.Error("Unhandled exception caught: " + e.Exception.Message);
            }
            catch (Exception)
            {
            }

            // Marking the exception handled stops WPF's default crash handling, and Exit then ends
            // the process with code 0.
            e.Handled = true;
            System.Environment.Exit(0);
        }
    }
}
