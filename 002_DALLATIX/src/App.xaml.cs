/*
 * Runs the WPF application around an external DLL reached through ToLogic. At startup it connects
 * to the DLL and passes the first two command-line arguments to it. It may shut down straight away
 * if ToLogic runs unit tests. When no debugger is attached, unhandled dispatcher exceptions are
 * marked handled and their messages and stack traces are passed to ToLogic.HandleCrash. On exit,
 * ToLogic.Shutdown runs only if the connection succeeded.
 */
using System;
using System.Windows;

namespace DALLATIX
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
		static App app;
		FromLogic fromLogic;
		public static MainWindow MainForm;
		public static bool appIsRunning = false;
		public static bool appIsClosing = false;
		/// <summary>
		/// Set only after ConnectToDLL succeeds, so OnExit skips ToLogic.Shutdown when the DLL
		/// never loaded.
		/// </summary>
		public static bool connectedToDLL = false;

		public App()
		{
			app = this;
			app.ShutdownMode = ShutdownMode.OnMainWindowClose;

			// only mask errors when no debugger is attached (otherwise the debugger stops here)
			if (!System.Diagnostics.Debugger.IsAttached)
			{
				DispatcherUnhandledException += HandleDispatcherUnhandledException;
			}
		}

		void HandleDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs args)
		{
			// Marking the exception handled stops WPF's default unhandled-exception behavior, so
			// the crash is reported only through DumpExceptionInfoAndDie.
			args.Handled = true;
			DumpExceptionInfoAndDie(args.Exception);
		}

		public static void DumpExceptionInfoAndDie(Exception e)
		{
			String message = "";
			String stackTrace = "";

			// Walks the InnerException chain. An outer exception with one inner one gives
			// "outer\n***\ninner", with the separator only between entries. Null input gives two
			// empty strings.
			while (e != null)
			{
				message += e.Message;
				stackTrace += e.StackTrace;
				e = e.InnerException;
				if (e != null)
				{
					message += "\n***\n";
					stackTrace += "\n***\n";
				}
			}

			ToLogic.HandleCrash(message, stackTrace);
		}

		public static void Kill()
		{
			// just in case we're in a modal dialog, don't dismiss the modaless, just terminate the mother
			app.Shutdown(1000008);
		}
		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);

			fromLogic = new FromLogic();
			String errText;
			if (!ToLogic.ConnectToDLL(fromLogic, out errText))
			{
				Utils.X1MessageDlg("Unable to load x1lib.dll (" + errText + ").  Please re-install BELDAFEN.", "Fatal Error", 0);
			}
			else
			{
				connectedToDLL = true;
				String[] args = Environment.GetCommandLineArgs();

				// Missing arguments become empty strings, so StartupLogic always receives two
				// values.
				String firstArg = args.Length > 1 ? args[1] : "";
				String secondArg = args.Length > 2 ? args[2] : "";
				ToLogic.StartupLogic(firstArg, secondArg);

				PerfLog.Initialize();

				if (ToLogic.MaybeRunUnitTests())
				{
					Shutdown();
				}
			}
		}

		protected override void OnExit(ExitEventArgs e)
		{
			// Any exception during shutdown is swallowed here.
			try
			{
				base.OnExit(e);
				appIsClosing = true;

				if (connectedToDLL)
				{
					ToLogic.Shutdown();
				}

				PerfLog.Close();
			}
			catch
			{ }
		}
	}
}
