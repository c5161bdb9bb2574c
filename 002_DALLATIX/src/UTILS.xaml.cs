/*
 * Gathers static helpers for the desktop UI: keyboard and drag tests, quote and script-argument
 * handling, ASCII, UTF-8 and Unicode file I/O, registry values under Software for the current user
 * or local machine, INI access, message boxes and file dialogs, e-mail checks, highlight colors
 * and bitmask flags. WPF dialogs shown through X1ShowDialog are pushed on a shared static stack,
 * so GetTopmostModal, X1MessageDlg and IsAnyModalUp can parent new windows to the innermost dialog
 * and tell whether one is open. Highlight colors live in a shared static table that takes INI
 * overrides on first request. The file also defines event data for node edits and a toolbar whose
 * four paging buttons forward their clicks to ToLogic.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Controls;
using System.IO;
using System.Diagnostics;
using System.Text;
using Microsoft.Win32;

namespace DALLATIX
{
    public class Utils
    {
		public const string X1_REG_KEY_NM = "BELDAFEN Desktop Search";
		public const string SERVER_PLUGIN_OLD = "X1ServerPlugin";
		/// <summary>
		/// IsPluginNameSupported accepts either of these two names.
		/// </summary>
		public const string SERVER_PLUGIN_NEW = "X1eDiscoveryPlugin";

		/// <summary>
		/// Button codes occupy the low four bits of a flags value; X1MessageDlg isolates them with
		/// MB_TYPEMASK.
		/// </summary>
		public const uint MB_OK = 0x00000000;
		public const uint MB_OKCANCEL = 0x00000001;
		public const uint MB_YESNOCANCEL = 0x00000003;
		public const uint MB_YESNO = 0x00000004;
		private const uint MB_TYPEMASK = 0x0000000F;
		
		/// <summary>
		/// Icon codes sit in bits 4 to 7 and are isolated with MB_ICONMASK, so one flags value can
		/// combine both, e.g. MB_YESNO | MB_ICONQUESTION = 0x24.
		/// </summary>
		public const uint MB_ICONERROR = 0x00000010;
		public const uint MB_ICONQUESTION = 0x00000020;
		public const uint MB_ICONWARNING = 0x00000030;
		public const uint MB_ICONINFORMATION = 0x00000040;
		private const uint MB_ICONMASK = 0x000000F0;
		
		/// <summary>
		/// Values returned by X1MessageDlg, matching the Win32 dialog result codes.
		/// </summary>
		public const int IDOK = 1;
		public const int IDCANCEL = 2;
		public const int IDYES = 6;
		public const int IDNO = 7;

		/// <summary>
		/// Compares with OrdinalIgnoreCase, so an all-lowercase spelling of either name passes;
		/// null matches neither and returns false.
		/// </summary>
		public static bool IsPluginNameSupported(string pluginNm) {
			if (string.Equals(pluginNm, SERVER_PLUGIN_NEW, StringComparison.OrdinalIgnoreCase) || string.Equals(pluginNm, SERVER_PLUGIN_OLD, StringComparison.OrdinalIgnoreCase)) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Separator for ParseJavascriptArgs: quote, comma, quote, the boundary between two
		/// double-quoted arguments.
		/// </summary>
		static string[] delim = { "\",\"" };

		public static bool ShiftKeyIsDown()
		{
			// Either Shift key counts; the Down flag is tested by masking the key state.
			return ((Keyboard.GetKeyStates(Key.LeftShift) & KeyStates.Down) > 0 ||
				   (Keyboard.GetKeyStates(Key.RightShift) & KeyStates.Down) > 0);
		}

		public static bool CtrlKeyIsDown()
		{
			return ((Keyboard.GetKeyStates(Key.LeftCtrl) & KeyStates.Down) > 0 ||
				   (Keyboard.GetKeyStates(Key.RightCtrl) & KeyStates.Down) > 0);
		}

		public static bool IsDragDistance(Point p1, Point p2)
		{
			// True as soon as either axis alone exceeds its system minimum drag distance, so a
			// purely horizontal move past the threshold qualifies.
			return Math.Abs(p1.Y - p2.Y) > SystemParameters.MinimumVerticalDragDistance ||
				   Math.Abs(p1.X - p2.X) > SystemParameters.MinimumHorizontalDragDistance;
		}

		/// <summary>
		/// Replaces curly opening and closing double quotes with the plain double quote through the
		/// ref parameter and reports whether anything changed; curly single quotes are left alone.
		/// </summary>
		public static bool MaybeFixQuotes(ref string text)
		{
			bool fixUp = false;

			if (text.Contains("“"))
			{
				text = text.Replace('“', '"');
				fixUp = true;
			}
			if (text.Contains("”"))
			{
				text = text.Replace('”', '"');
				fixUp = true;
			}
			return fixUp;
		}

		/// <summary>
		/// Prepares text for a double-quoted JavaScript literal. Order matters: escaping quotes
		/// first would let the backslash step double the new backslash, turning a"b into a\"b and
		/// then a\\"b, where the quote ends the literal. Only backslash and quote are escaped.
		/// </summary>
		public static string EscapeJavascriptString(string s)
		{
			string slashesEscaped = s.Replace("\\", "\\\\");  // escape backslashes first
			return slashesEscaped.Replace("\"", "\\\"");      // escape double quotes
		}

		/// <summary>
		/// Splits input such as "a","b","c" on the quote-comma-quote boundary into "a, b and c",
		/// then strips leading and trailing quotes from each piece, giving a, b, c. A comma not
		/// flanked by quotes stays inside its argument; an empty input gives one empty argument.
		/// </summary>
		public static object[] ParseJavascriptArgs(string s)
		{
			int i;
			string[] split = s.Split(delim, System.StringSplitOptions.None);
			object[] args = new object[split.Length];
			for (i = 0; i < split.Length; i++)
				args[i] = split[i].TrimStart('\"').TrimEnd('\"');

			return args;
		}

		public static void SetFAYT(System.Windows.Forms.HtmlDocument document)
		{
			Object[] objs = new Object[1];
			// The page script receives 1 only in STANDARD_REFINE mode; every other mode sends 0.
			if (App.MainForm.searchInterfaceMode == SearchInterfaceMode.STANDARD_REFINE)
				objs[0] = 1;
			else
				objs[0] = 0;
			document.InvokeScript("X1SetIsFAYT", objs);
		}
		
		public static long GetFileSize(string fn)
		{
			// FileInfo.Length throws when the file does not exist, so a missing file raises rather
			// than returning a size.
			return new FileInfo(fn).Length;
		}

		// check that the specified file can be opened for reading
		public static bool CheckFileOpenable(string fn, out string error)
		{
			error = "";
			FileStream fr;
			try {
				fr = File.Open(fn, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read );
			} catch (Exception ex) {
				error = ex.Message;
				// Opening with FileShare.Read fails while another process has the file open for
				// writing; that IOException is recognised by the text "it is being used" in its
				// message and replaced with a translated message. Any other failure returns the
				// raw exception message.
				if (ex is IOException && error.Contains("it is being used")) {
					error = ToLogic.GetTranslatedText("IDS_SHARING_VIOLATION");
				}
				return false;
			}
			// Only openability matters, so the stream is closed at once.
			fr.Close();
			
			return true;
		}
		
		// check that BELDAFEN can write in the specified directory
		public static bool CheckPathWritable(string path, out string error)
		{
			error = "";
			try {
				// Probes by creating and deleting x1.tmp after removing one trailing backslash, so
				// "C:\Data" and "C:\Data\" both probe C:\Data\x1.tmp. Any exception, from a
				// missing directory to denied access, returns false with its message.
				path = ExcludeTrailingBackslash(path);
				string testFile = path + "\\x1.tmp";
				using (StreamWriter w = new StreamWriter(testFile)) {
					// Closing before File.Delete releases the handle the writer holds on the file,
					// which the delete needs.
					w.Close();
					if (File.Exists(testFile)) {
						File.Delete(testFile);
					}
				}
			} catch (Exception ex) {
				error = ex.Message;
				return false;
			}
			return true;
		}

		/// <summary>
		/// An unopenable file and an empty file both give "". Bytes are decoded as ASCII, so each
		/// byte above 0x7F becomes '?'.
		/// </summary>
		public static string ReadFileAsString(string fn)
		{
			FileStream fr;
			try {
				fr = File.Open(fn, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read );
			} catch {
				return "";
			}

			byte[] buffer = new byte[fr.Length];

			fr.Read(buffer, 0, (int)(fr.Length));
			fr.Close();

			ASCIIEncoding encoding = new ASCIIEncoding();
			return encoding.GetString(buffer);
		}

		/// <summary>
		/// Creates or truncates the file and writes s as ASCII, each char outside 0-127 becoming
		/// '?'. A failure to open returns silently; errors while writing still throw.
		/// </summary>
		public static void SaveStringToFile(string s, string fn)
		{
			FileStream fr;
			try {
				fr = File.Open(fn, System.IO.FileMode.Create, System.IO.FileAccess.Write );
			} catch {
				return;
			}

			ASCIIEncoding encoding = new ASCIIEncoding();
			byte[] buffer = encoding.GetBytes(s);

			fr.Write(buffer, 0, buffer.Length);
			fr.Close();
		}
		
		/// <summary>
		/// Same as SaveStringToFile but UTF-8; GetBytes writes no byte-order mark.
		/// </summary>
		public static void SaveStringToUTF8File(string s, string fn)
		{
			FileStream fr;
			try {
				fr = File.Open(fn, System.IO.FileMode.Create, System.IO.FileAccess.Write );
			} catch {
				return;
			}

			UTF8Encoding encoding = new UTF8Encoding();
			byte[] buffer = encoding.GetBytes(s);

			fr.Write(buffer, 0, buffer.Length);
			fr.Close();
		}

		// Save contents to a file, using Unicode.  Returns false on error, and sets error in error param.
		public static bool SaveStringToFileUnicode(string fn, string contents, bool append, ref string error)
		{
			try {
				// Encoding.Unicode is UTF-16 little-endian. Append true adds to an existing file,
				// false replaces it, and a missing file is created either way; error is touched
				// only on failure.
				using (StreamWriter sw = new StreamWriter(fn, append, System.Text.Encoding.Unicode)) {
					sw.Write(contents);
					sw.Close();
					return true;
				}
			} catch (Exception ex) {
				error = ex.Message;
				return false;
			}
		}

		// Read contents of a file, using Unicode.  Returns false on error, and sets error in error param.
		public static bool ReadFileAsStringUnicode(string fn, ref string contents, ref string error )
		{
			// A missing file gets a translated message; other failures, such as denied access,
			// report the raw exception message. contents is assigned only on success.
			if( !File.Exists( fn ) )
			{
				error = ToLogic.GetTranslatedText( "IDS_FILE_DOES_NOT_EXIST" );
				return false;
			}

			try {
				StringBuilder sb = new StringBuilder( "", 1000 );
				using( StreamReader sr = new StreamReader( fn, System.Text.Encoding.Unicode ) )
				{
					string line;
					while( (line = sr.ReadLine()) != null )
					{
						// Lines are rejoined with Environment.NewLine, so every line break becomes
						// that sequence and the result always ends with one, even when the file
						// did not; an empty file gives "".
						sb.Append( line + Environment.NewLine );
					}

					sr.Close();

					contents = sb.ToString();
					return true;
				}
			}
			catch( Exception e )
			{
				error = e.Message;
				return false;
			}
		}

		/// <summary>
		/// Each registry helper prefixes key with Software\ and uses HKEY_CURRENT_USER when user is
		/// true, otherwise HKEY_LOCAL_MACHINE. Writers open an existing key and never create one;
		/// for a missing key OpenSubKey returns null, SetValue throws and the catch discards it, as
		/// it does any access error.
		/// </summary>
		public static void SaveStringInRegKey( string key, string value, string str, bool user )
		{
			try
			{
				key = @"Software\" + key;
				if (user)
				{
					using (RegistryKey RegKey = Registry.CurrentUser.OpenSubKey(key, true))
					{
						RegKey.SetValue(value, str, RegistryValueKind.String);
					}
				}
				else
				{
					using (RegistryKey RegKey = Registry.LocalMachine.OpenSubKey(key, true))
					{
						RegKey.SetValue(value, str, RegistryValueKind.String);
					}
				}
			}
			catch( Exception )
			{
			}
		}

		/// <summary>
		/// The stored value is returned only when it exists with kind String; any other kind falls
		/// through to defaultValue. A missing key (null from OpenSubKey) or missing value
		/// (GetValueKind throws) is caught and also yields defaultValue.
		/// </summary>
		public static string GetStringFromRegKey( string key, string value, string defaultValue, bool user )
		{
			try
			{
				key = @"Software\" + key;
				if (user)
				{
					using (RegistryKey RegKey = Registry.CurrentUser.OpenSubKey(key))
					{
						if (RegKey.GetValueKind(value) == RegistryValueKind.String)
						{
							return (string)(RegKey.GetValue(value, defaultValue));
						}
					}
				}
				else
				{
					using (RegistryKey RegKey = Registry.LocalMachine.OpenSubKey(key))
					{
						if (RegKey.GetValueKind(value) == RegistryValueKind.String)
						{
							return (string)(RegKey.GetValue(value, defaultValue));
						}
					}
				}
			}
			catch( Exception )
			{
			}

			return defaultValue;
		}

		/// <summary>
		/// Stores the int's 32-bit pattern as a DWORD, so GetIntFromRegKey reads back the same int,
		/// including negatives.
		/// </summary>
		public static void SaveIntInRegKey( string key, string value, int intVal, bool user )
		{
			try
			{
				key = @"Software\" + key;
				if (user)
				{
					using (RegistryKey RegKey = Registry.CurrentUser.OpenSubKey(key, true))
					{
						RegKey.SetValue(value, intVal, RegistryValueKind.DWord);
					}
				}
				else
				{
					using (RegistryKey RegKey = Registry.LocalMachine.OpenSubKey(key, true))
					{
						RegKey.SetValue(value, intVal, RegistryValueKind.DWord);
					}
				}
			}
			catch( Exception )
			{
			}
		}

		/// <summary>
		/// Same lookup pattern as GetStringFromRegKey, but only a DWord value is returned; a string
		/// or QWORD value gives defaultValue.
		/// </summary>
		public static int GetIntFromRegKey( string key, string value, int defaultValue, bool user )
		{
			try
			{
				key = @"Software\" + key;
				if (user)
				{
					using (RegistryKey RegKey = Registry.CurrentUser.OpenSubKey(key))
					{
						if (RegKey.GetValueKind(value) == RegistryValueKind.DWord)
						{
							return (int)(RegKey.GetValue(value, defaultValue));
						}
					}
				}
				else
				{
					using (RegistryKey RegKey = Registry.LocalMachine.OpenSubKey(key))
					{
						if (RegKey.GetValueKind(value) == RegistryValueKind.DWord)
						{
							return (int)(RegKey.GetValue(value, defaultValue));
						}
					}
				}
			}
			catch( Exception )
			{
			}

			return defaultValue;
		}

		/// <summary>
		/// Stores the array as a multi-string value; a null array makes SetValue throw, which is
		/// swallowed.
		/// </summary>
		public static void SaveMultiStringToRegKey( string key, string value, string[] multiString, bool user )
		{
			try
			{
				key = @"Software\" + key;
				if (user)
				{
					using (RegistryKey RegKey = Registry.CurrentUser.OpenSubKey(key, true))
					{
						RegKey.SetValue(value, multiString, RegistryValueKind.MultiString);
					}
				}
				else
				{
					using (RegistryKey RegKey = Registry.LocalMachine.OpenSubKey(key, true))
					{
						RegKey.SetValue(value, multiString, RegistryValueKind.MultiString);
					}
				}
			}
			catch( Exception )
			{
			}
		}

		public static string[] GetMultiStringFromRegKey( string key, string value, string[] defaultValue, bool user )
		{
			try
			{
				key = @"Software\" + key;
				if (user) {
					using (RegistryKey RegKey = Registry.CurrentUser.OpenSubKey(key)) {
						if (RegKey.GetValueKind(value) == RegistryValueKind.MultiString) {
							return (string[])(RegKey.GetValue(value, defaultValue));
						}
					}
				} else {
					using (RegistryKey RegKey = Registry.LocalMachine.OpenSubKey(key)) {
						if (RegKey.GetValueKind(value) == RegistryValueKind.MultiString) {
							return (string[])(RegKey.GetValue(value, defaultValue));
						}
					}
				}
			}
			catch( Exception )
			{
			}

			return defaultValue;
		}

		/// <summary>
		/// Clears the minimize and maximize bits of the window's style. A style read of 0 is
		/// treated as failure and nothing is written.
		/// </summary>
		public static void RemoveMinMaxButtons(Window w)
		{
			IntPtr Handle = new WindowInteropHelper( w ).Handle;
			int ws = Win32.GetWindowLong(Handle, Win32.GWL_STYLE);
			if (ws != 0)
			{
				ws &= ~Win32.WS_MINIMIZEBOX & ~Win32.WS_MAXIMIZEBOX;
				Win32.SetWindowLong(Handle, Win32.GWL_STYLE, ws);
			}
		}

		/// <summary>
		/// Maps flag bits to WPF MessageBox arguments and the result back to an ID code, e.g. flags
		/// 0x24 gives button bits 0x4 (YesNo) and icon bits 0x20 (Question). Unknown icon bits show
		/// no icon; Cancel and closing the box both give IDCANCEL.
		/// </summary>
		public static int X1MessageDlg( string msg, string caption, uint flags )
		{
			MessageBoxButton btns;
			MessageBoxImage img;
			uint btnBits = flags & MB_TYPEMASK;

			switch( btnBits )
			{
				// default shares the MB_OK branch, so button codes 2 and 5 to 15 show a single OK
				// button.
				default:
				case MB_OK: btns = MessageBoxButton.OK; break;
				case MB_OKCANCEL: btns = MessageBoxButton.OKCancel; break;
				case MB_YESNOCANCEL: btns = MessageBoxButton.YesNoCancel; break;
				case MB_YESNO: btns = MessageBoxButton.YesNo; break;
			}

			switch( flags & MB_ICONMASK )
			{
				case MB_ICONERROR: img = MessageBoxImage.Error; break;
				case MB_ICONQUESTION: img = MessageBoxImage.Question; break;
				case MB_ICONWARNING: img = MessageBoxImage.Warning; break;
				case MB_ICONINFORMATION: img = MessageBoxImage.Information; break;
				default: img = MessageBoxImage.None; break;
			}

			// Owning the box by the innermost tracked dialog keeps it above that dialog;
			// GetTopmostModal falls back to App.MainForm, and the unowned overload is used only
			// when that is null too.
			Window topmostModal = GetTopmostModal();
			MessageBoxResult res = ( topmostModal == null ) ? MessageBox.Show( msg, caption, btns, img ) :
			                                                  MessageBox.Show( topmostModal, msg, caption, btns, img );

			switch( res )
			{
				case MessageBoxResult.Yes: return IDYES;
				case MessageBoxResult.No: return IDNO;
				case MessageBoxResult.OK: return IDOK;
				default: return IDCANCEL;
			}
		}

		/// <summary>
		/// An empty title, default extension or initial directory leaves the dialog's own default.
		/// With multi true the paths are joined with CR LF, which NewlineSplit splits again; on
		/// cancel fileNames is "".
		/// </summary>
		public static bool ShowOpenDialog( string title, string filter, string defExt, string initDir, bool multi, out string fileNames )
		{
			System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();

			if( title != "" )
				dlg.Title = title;
			dlg.Filter = filter;
			if( defExt != "" )
				dlg.DefaultExt = defExt;
			dlg.Multiselect = multi;
			if( initDir != "" )
				dlg.InitialDirectory = initDir;

			bool ret;
			// The finally guarantees every EnterUnsafeCWDSection call is matched by
			// LeaveUnsafeCWDSection even if showing the dialog throws.
			App.MainForm.EnterUnsafeCWDSection();
			try
			{
				ret = X1ShowDialog( dlg );
			}
			finally
			{
				App.MainForm.LeaveUnsafeCWDSection();
			}

			if( ret )
			{
				if( multi )
					fileNames = String.Join( "\r\n", dlg.FileNames );
				else
					fileNames = dlg.FileName;
			}
			else
			{
				fileNames = "";
			}

			return ret;
		}

		/// <summary>
		/// filterIndex is the 1-based index of the chosen filter, e.g. 2 for CSV in
		/// "Text|*.txt|CSV|*.csv"; -1 signals cancel.
		/// </summary>
		public static bool ShowSaveDialog( string title, string filter, out string fileName, out int filterIndex )
		{
			System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog();

			if( title != "" )
				dlg.Title = title;
			dlg.Filter = filter;

			bool ret = X1ShowDialog( dlg );

			if( ret )
			{
				fileName = dlg.FileName;
				filterIndex = dlg.FilterIndex;
			}
			else
			{
				fileName = "";
				filterIndex = -1;
			}

			return ret;
		}

		/// <summary>
		/// Keeps the dialog on modalStack exactly while it is shown, so nested dialogs,
		/// X1MessageDlg and IsAnyModalUp see it as innermost; the finally pops it even if
		/// ShowDialog throws. The owner is set only when the current top window is visible, and a
		/// null result counts as false.
		/// </summary>
		public static bool X1ShowDialog( Window dlg )
		{
			Window topmostModal = GetTopmostModal();

			if( topmostModal.IsVisible ) dlg.Owner = topmostModal;

			// modalStack is created on first use; GetTopmostModal and IsAnyModalUp treat null as
			// empty.
			if( modalStack == null )
				modalStack = new List<Window>();
			modalStack.Add( dlg );
			try
			{
				return dlg.ShowDialog() ?? false;
			}
			finally
			{
				modalStack.Remove( dlg );
			}
		}

		/// <summary>
		/// WinForms common dialogs are not pushed on modalStack; only DialogResult.OK counts as
		/// success.
		/// </summary>
		public static bool X1ShowDialog( System.Windows.Forms.CommonDialog dlg )
		{
			return dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK;
		}

		/// <summary>
		/// Print dialogs also stay off modalStack; a null result counts as false.
		/// </summary>
		public static bool X1ShowDialog( System.Windows.Controls.PrintDialog dlg )
		{
			return dlg.ShowDialog() ?? false;
		}

		/// <summary>
		/// Shared by every caller of this class; the last element is the innermost open dialog.
		/// </summary>
		static List<Window> modalStack;

		public static Window GetTopmostModal()
		{
			if( modalStack == null || modalStack.Count == 0 ) return App.MainForm;

			return modalStack[modalStack.Count - 1];
		}

		public static bool IsAnyModalUp()
		{
			IntPtr mainFormHandle;
			try
			{
				mainFormHandle = new WindowInteropHelper( App.MainForm ).Handle;
			}
			catch
			{
				return false;
			}

			// Detects modals not shown through X1ShowDialog too: a disabled main window, or a last
			// active popup other than the main window, means one is up. Only when neither holds
			// does it consult the tracked stack. If no handle can be obtained, e.g. App.MainForm
			// is null, it reports false.
			bool isDisabled = ( Win32.GetWindowLong( mainFormHandle, Win32.GWL_STYLE ) & Win32.WS_DISABLED ) != 0;

			IntPtr lastPopup = Win32.GetLastActivePopup( mainFormHandle );
			if( !isDisabled && ( lastPopup == IntPtr.Zero || lastPopup == mainFormHandle) )
				return (modalStack != null && modalStack.Count != 0);

			return true;
		}

		public static string[] NewlineSplit( string s )
		{
			if( s == "" )
				return new string[0];

			// CR LF becomes LF and one trailing newline is dropped, so "a\r\nb\r\n" gives [a, b]
			// without an empty last entry; "" gives an empty array, while "\n" gives one empty
			// string.
			s = s.Replace( "\r\n", "\n" );
			if( s.Length > 0 && s[s.Length - 1] == '\n' )
				s = s.Substring( 0, s.Length - 1 );

			return s.Split( '\n' );
		}

		public static string ReadIniString( string iniFile, string section, string id, string def )
		{
			// The result is buf up to its first NUL after the call; if no NUL is found, "" is
			// returned.
			string buf = new string( ' ', 1024 );
			Win32.GetPrivateProfileString( section, id, def, buf, 1024, iniFile );
			int n = buf.IndexOf( '\0' );
			return (n < 0) ? "" : buf.Substring( 0, n );
		}

		public static void WriteIniString( string iniFile, string section, string id, string val )
		{
			// The call's return value is not checked.
			Win32.WritePrivateProfileString( section, id, val, iniFile );
		}

		public static string MakeButtonCaption( string silName )
		{
			return MakeCaption( silName, true );
		}

		public static string MakeMenuCaption( string silName )
		{
			return MakeCaption( silName, false );
		}

		private static string MakeCaption( string name, bool forButtonNotMenu )
		{
			string longname = name.Contains( "." )? name: "TDesktopMainForm." + name;
			string ret = ToLogic.GetTranslatedText( longname ).Replace( "&", (forButtonNotMenu? "": "_") );
			return (ret.StartsWith( "FIXME" ))? name: ret;
		}

		/// <summary>
		/// True when the feature is enabled and the tool is already running or was just started. A
		/// named mutex in the Local namespace marks a running instance, so
		/// WaitHandleCannotBeOpenedException from OpenExisting means none is running. A missing
		/// executable returns false silently; a launch error is also shown to the user.
		/// </summary>
		public static bool MaybeLaunchContentExportTool()
		{
			bool success = false;
			if (ToLogic.GetFeatureState("fContentExport") == "fsEnabled")
			{
				const string MUTEX_NAME = "Local\\X1ContentExport";
				bool toolNotRunning = false;
				try
				{
					System.Threading.Mutex.OpenExisting(MUTEX_NAME);
				}
				catch (System.Threading.WaitHandleCannotBeOpenedException)
				{
					// expect WaitHandleCannotBeOpenedException is thrown if tool is not running.
					toolNotRunning = true;
				}
				// Starting true makes an already-running tool count as success; the launch branch
				// can still clear it.
				success = true;
				// Launch if tool is not running.
				if (toolNotRunning)
				{
					string path = ToLogic.GetExePath() + "\\X1ContentExport.exe";
					if (System.IO.File.Exists(path))
					{
						try
						{
							Process.Start(path);
						}
						catch (Exception e)
						{
							success = false;
							string msg = ToLogic.GetTranslatedText("ContentExportFailedToLaunch") + e.Message;
							X1MessageDlg(msg, ToLogic.GetTranslatedText("IDS_3002"), MB_ICONINFORMATION);
						}
					}
					else
					{
						success = false; // file not found
					}
					
				}
			}
			return success;
		}
		
		/// <summary>
		/// The shell opens url with its default handler. A Win32Exception only records its message;
		/// any other exception triggers a second attempt with an explicitly named browser, and only
		/// if that also fails does the method return false.
		/// </summary>
		public static bool OpenURLInBrowser(string url, out string error)
		{
			error = "";
			bool success = true;
			try 
			{
				Process.Start(url);
			}
			catch (Exception e)
			{
				if (e is System.ComponentModel.Win32Exception)
				{
					error = e.Message;
				}
				else
				{
					/*
					 * When no default browser is registered, starting the URL
					 * throws an unexpected exception type.
					 */
					try 
					{
						//Attempt to remedy by calling a browser explicitly:
						ProcessStartInfo pi = new ProcessStartInfo("IExplore.exe", url);
						Process.Start(pi);
					}
					catch (Exception)
					{
						// The message comes from the first exception, not the fallback's.
						error = ToLogic.GetTranslatedText("FailedOpeningBrowser") + e.Message;
						success = false;
					}
				}
			}
			return success;
		}

		/// <summary>
		/// These three wrappers return "" whenever the Path call throws, e.g. for a path with an
		/// invalid character; null input passes through as null.
		/// </summary>
		public static string SafeGetExtension(string fn)
		{
			string ext;
			try
			{
				ext = Path.GetExtension(fn);
			}
			catch
			{
				return "";
			}
			return ext;
		}

		public static string SafeGetDirectoryName(string fn)
		{
			string dir;
			try
			{
				dir = Path.GetDirectoryName(fn);
			}
			catch
			{
				return "";
			}
			return dir;
		}
		
		public static string SafeGetFileName(string filepath)
		{
			string fn;
			try
			{
				fn = Path.GetFileName(filepath);
			}
			catch
			{
				return "";
			}
			return fn;
		}
		
		/// <summary>
		/// Removes at most one trailing backslash: "C:\" becomes "C:", and a path ending in two
		/// backslashes keeps one.
		/// </summary>
		public static string ExcludeTrailingBackslash(string path)
		{
			if (path.EndsWith("\\"))
			{
				path = path.Substring(0, path.Length - 1);
			}
			return path;
		}

		/// <summary>
		/// Allows only ASCII letters, digits and @ . _ -; any other character, such as a space or
		/// an accented letter, returns true. Null and "" contain none.
		/// </summary>
		public static bool ContainsInvalidEmailChar(string s)
		{
			if (s == null) return false;

			for (int i = 0; i < s.Length; i++)
			{
				char x = s[i];
				if ((x >= 'A' && x <= 'Z') || 
					(x >= 'a' && x <= 'z') ||
					(x >= '0' && x <= '9') ||
					x == '@' || x == '.' || x == '_' || x == '-')
					continue;
				else return true;
			}
			return false;
		}
		
		public static bool IsEmailAddress(string s)
		{
			if (s == null) return false;

			int atPos = -1, dotPos = -1;
			for (int i = 0; i < s.Length; i++)
			{
				char x = s[i];
				if (x == '@')
				{
					if (atPos >= 0)
					{
						return false;
					}
					else
					{
						atPos = i;
					}
				}
				else if (x == '.')
				{
					// Dots before the @ pass but are not recorded; only the first dot after it is.
					if (dotPos == -1 && atPos >= 0)
					{
						dotPos = i;
					}
				}
				else if ((x >= 'A' && x <= 'Z') || 
					     (x >= 'a' && x <= 'z') ||
					     (x >= '0' && x <= '9') ||
					     x == '_' || x == '-')
				{
					continue;
				}
				else
				{
					return false;
				}
			}
			return (atPos > 0 && dotPos > atPos + 1);
		}
		
		public static string ByteArrayToHexString(byte[] array)
		{
			// Two uppercase hex digits per byte, e.g. {0x0A, 0xFF} gives "0AFF"; an empty array
			// gives "".
			StringBuilder sb = new StringBuilder(array.Length * 2);
			foreach (byte b in array)
			{
				sb.Append(b.ToString("X2"));
			}

			return (sb.ToString());
		}
		
		public static void UpdateEDiscoveryLinks(string newDataDir)
		{
			// "BELDAFEN Search Sessions.lnk" => newDataDir (+ "\\BELDAFEN Search Sessions\\")
			string oldLink = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "\\" + "BELDAFEN Search Sessions" + ".lnk";
			// Only shortcuts that already exist in the Documents folder are deleted and rebuilt to
			// point at subfolders of newDataDir; a missing one is not created.
			if (File.Exists(oldLink))
			{
				File.Delete(oldLink);
				string target = newDataDir + "\\BELDAFEN Search Sessions\\";
				CreateMyDocumentsShortcutTo("BELDAFEN Search Sessions", target);
			}

			// "BELDAFEN Reports.lnk" => newDataDir (+ "\\BELDAFEN Reports\\")
			oldLink = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "\\" + "BELDAFEN Reports" + ".lnk";
			if (File.Exists(oldLink))
			{
				File.Delete(oldLink);
				string target = newDataDir + "\\BELDAFEN Reports\\";
				CreateMyDocumentsShortcutTo("BELDAFEN Reports", target);
			}
		}

		public static void CreateMyDocumentsShortcutTo(string name, string target)
		{
			// Builds a shell link through COM IShellLink, sets only its target path, saves it as
			// name.lnk in the Documents folder and releases the COM object.
			IShellLink link = new ShellLink() as IShellLink;
			link.SetPath(target);
			
			// save link to My Documents
			string linkFile = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "\\" + name + ".lnk";
			((IPersistFile)link).Save(linkFile, true);
			Marshal.ReleaseComObject(link);
		}

		/// <summary>
		/// GetHighlightColor wraps indexes with this count, so it must match the length of
		/// highlightColors.
		/// </summary>
		const int NUM_HIGHLIGHT_COLORS = 5;
		/// <summary>
		/// Default opaque palette; INI overrides replace entries in place and stay for the process.
		/// </summary>
		static System.Windows.Media.Color[] highlightColors = 
		{
			System.Windows.Media.Color.FromArgb( 255, 255, 153, 051 ),
			System.Windows.Media.Color.FromArgb( 255, 153, 153, 255 ),
			System.Windows.Media.Color.FromArgb( 255, 102, 204, 102 ),
			System.Windows.Media.Color.FromArgb( 255, 204, 153, 255 ),
			System.Windows.Media.Color.FromArgb( 255, 255, 204, 051 )
		};
		/// <summary>
		/// Set once overrides are applied, so later calls skip the INI lookup.
		/// </summary>
		static bool customColorsChecked = false;

		public static System.Windows.Media.Color GetHighlightColor( int num )
		{
			// Negative num returns black; otherwise num wraps around the palette, e.g. 7 % 5 = 2
			// selects the third color.
			if( !customColorsChecked )
			{
                for( int i = 0; i < NUM_HIGHLIGHT_COLORS; i++ )
                {
                    string buf = (i + 1).ToString();
                    string strField = "Highlight" + buf;

                    string value;
                    value = ToLogic.ReadIniString("Colors", strField, "");
                    if (value != "")
                    {
                        // Highlight1 to Highlight5 in section Colors hold RRGGBB hex without a 0x
                        // prefix, e.g. "FF9933" gives red 255, green 153, blue 51; alpha is forced
                        // to 255 and an empty value keeps the default.
                        int val = int.Parse( value, System.Globalization.NumberStyles.AllowHexSpecifier );
                        byte red = (byte)((val & 0xFF0000) >> 16);
                        byte green = (byte)((val & 0x00FF00) >> 8);
                        byte blue = (byte)((val & 0x0000FF));

						highlightColors[i] = System.Windows.Media.Color.FromArgb( 255, red, green, blue );
                    }
				}
				customColorsChecked = true;
			}
			if( num < 0 )
			{
				return System.Windows.Media.Colors.Black;
			}
			num %= NUM_HIGHLIGHT_COLORS;
			return highlightColors[num];
		}

		public static uint GetHighlightColorBGR( int num )
		{
			System.Windows.Media.Color col = GetHighlightColor( num );
			// Packs the color as 0x00BBGGRR, the Win32 COLORREF order: red 255, green 153, blue 51
			// gives 0x003399FF.
			return (((uint)col.B) << 16) + (((uint)col.G) << 8) + col.R;
		}

		/// <summary>
		/// argPos is 1-based, argPos 1 meaning bit 0: bitmask 0b0101 with argPos 2 and arg true
		/// gives 0b0111; argPos 3 with arg false gives 0b0001. argPos 0 wraps to 255, and a uint
		/// shift uses only the low five bits of its count, so it addresses bit 31.
		/// </summary>
		public static uint ParseBoolToBitmask(bool arg, uint bitmask, byte argPos)
		{
			uint ret = 0;

			// Convert argPos from 1-indexed to 0-indexed
			argPos--;

			// Adjust the 1 by argPos to make a mask that sets the right bit
			uint u = 1;
			u <<= argPos;

			if (arg)
			{
				// Add the bit
				ret = (bitmask | u);
			}
			else
			{
				// Remove the bit
				u = ~u;
				ret = (bitmask & u);
			}
			return ret;
		}

		/// <summary>
		/// Uses the same 1-based bit numbering as ParseBoolToBitmask.
		/// </summary>
		public static bool ParseBoolFromBitmask(uint bitmask, byte argPos)
		{
			argPos--;

			uint u = 1;
			u <<= argPos;

			return ((bitmask & (u)) != 0);
		}

		public static bool CurrentSearchIsServerSearch()
		{
			SearchTreeNode node;
			// The all-searches tree wins; the favorites tree is checked only when the first has no
			// SearchTreeNode selected, and no selection in either means false.
			node = SearchesPane.searchesPane.AllSearchesTree.SelectedNode as SearchTreeNode;
			if (node == null)
			{
				node = SearchesPane.searchesPane.FavoritesTree.SelectedNode as SearchTreeNode;
			}
			return (node != null && node.IsServerSearch);
		}

		/// <summary>
		/// Cuts at the first '|', then, if the rest starts with '(' and its first ')' is the last
		/// character, strips the parentheses and one leading '$': "($Inbox)|x" gives "Inbox",
		/// "(Notes)" gives "Notes", "a(b)" is unchanged.
		/// </summary>
		public static string ParseLotusFolderName(string folderName)
		{
			string file_name = string.Copy(folderName);
			int ps = file_name.IndexOf("|");
			if (-1 != ps)
			{
				file_name = file_name.Substring(0, ps);
			}
			if (file_name.IndexOf("(") == 0 && ((file_name.Length - 1) == (file_name.IndexOf(")"))))
			{
				file_name = file_name.Substring(1, file_name.Length - 2);

				if (file_name.IndexOf("$") == 0)
				{
					file_name = file_name.Substring(1);
				}
			}

			return file_name;
		}
	
		/// <summary>
		/// Returns the first process, in Process.GetProcesses order, whose name starts with
		/// processName, case-sensitively, so a prefix can match a longer name. Null, empty or no
		/// match returns null.
		/// </summary>
		public static Process GetProcess(string processName)
		{
			Process myProcess = null;
			if (processName == null || processName == "")return myProcess;
			Process[] processList = Process.GetProcesses();
			foreach(Process p in processList)
			{
				if(p.ProcessName.StartsWith(processName))
				{
					myProcess = p;
					break;
				}
			}
			return myProcess;
		}

		/// <summary>
		/// True only when Kill returned without throwing; any exception, e.g. an exited process or
		/// denied access, gives false. It does not wait for the exit.
		/// </summary>
		public static Boolean KillProcess(Process targetProcess)
		{
			Boolean isSucceeded = false;
			if(targetProcess == null) return isSucceeded;
			try
			{
				targetProcess.Kill();
				isSucceeded = true;
			}
			catch(Exception)
			{}

			return isSucceeded;
		}
    }

    /// <summary>
    /// Event data for a finished node edit with one settable flag, starting false.
    /// </summary>
    public class NodeEditFinishedArgs : EventArgs
    {
		private bool textIsInvalid;

		public NodeEditFinishedArgs()
		{
			textIsInvalid = false;
		}

		public bool TextIsInvalid
		{
			get { return textIsInvalid; }
			set { textIsInvalid = value; }
		}
    }

    /// <summary>
    /// Toolbar holding Previous, Next, GetMore and GetAll buttons, each click forwarded to a
    /// matching ToLogic handler; UpdateButtons sets which are enabled.
    /// </summary>
    public class SarToolbar : ToolBar
    {
		private X1Button previousButton;
		private X1Button nextButton;
		private X1Button getMoreButton;
		private X1Button getAllButton;

		public SarToolbar()
		{
			previousButton = new X1Button("FederatorBackButton", "Previous");
			previousButton.Click += HandlePreviousButtonClick;
			previousButton.ToolTip = ToLogic.GetTranslatedText("Hint_FederatorBackButton");

			nextButton = new X1Button("FederatorForwardButton", "Next");
			nextButton.Click += HandleNextButtonClick;
			nextButton.ToolTip = ToLogic.GetTranslatedText("Hint_FederatorForwardButton");

			getMoreButton = new X1Button("FederatorGetMoreButton", "GetMore");
			getMoreButton.Click += HandleGetMoreButtonClick;
			getMoreButton.ToolTip = ToLogic.GetTranslatedText("Hint_FederatorGetMoreButton");

			getAllButton = new X1Button("FederatorGetAllButton", "GetAll");
			getAllButton.Click += HandleGetAllButtonClick;
			getAllButton.ToolTip = ToLogic.GetTranslatedText("Hint_FederatorGetAllButton");

			Items.Add(previousButton);
			Items.Add(nextButton);
			Items.Add(getMoreButton);
			Items.Add(getAllButton);

			// The explicit points override the 90-degree angle: the gradient runs from halfway
			// down to the bottom, so the top half shows the first color solid.
			LinearGradientBrush brush = new LinearGradientBrush(Theme.Office11ToolbarsColor1, Theme.Office11ToolbarsColor2, 90.0);
			brush.StartPoint = new Point(0, 0.5);
			brush.EndPoint = new Point(0, 1);
			Background = brush;
		}

		/// <summary>
		/// Previous needs page &gt; 0; Next and GetMore need page &gt;= 0, a completed search and
		/// more pages; GetAll needs support and page &gt;= 0. Page 0 after a search with more pages
		/// enables Next, not Previous. STANDARD_REFINE disables all four, GetMore is enabled only
		/// in FEDERATOR_REFINE, and other modes change nothing.
		/// </summary>
		public void UpdateButtons(SearchInterfaceMode mode, int federatorSeachPage, bool wasSearched, bool someFederatorHasMorePages, bool supportsGetAll)
		{
			switch (mode)
			{
				case SearchInterfaceMode.STANDARD_REFINE:
					previousButton.IsEnabled = false;
					nextButton.IsEnabled = false;
					getMoreButton.IsEnabled = false;
					getAllButton.IsEnabled = false;
					break;
				case SearchInterfaceMode.FEDERATOR_SEARCH:
					previousButton.IsEnabled = wasSearched && federatorSeachPage > 0;
					nextButton.IsEnabled = wasSearched && someFederatorHasMorePages && federatorSeachPage >= 0;
					getAllButton.IsEnabled = supportsGetAll && federatorSeachPage >= 0;
					getMoreButton.IsEnabled = false;
					break;
				case SearchInterfaceMode.FEDERATOR_REFINE:
					previousButton.IsEnabled = wasSearched && federatorSeachPage > 0;
					nextButton.IsEnabled = wasSearched && someFederatorHasMorePages && federatorSeachPage >= 0;
					getAllButton.IsEnabled = supportsGetAll && federatorSeachPage >= 0;
					getMoreButton.IsEnabled = wasSearched && someFederatorHasMorePages && federatorSeachPage >= 0;
					break;
			}
		}

		private void HandlePreviousButtonClick(object sender, RoutedEventArgs args)
		{
			ToLogic.HandleFederatorBackButtonClick();
		}

		private void HandleNextButtonClick(object sender, RoutedEventArgs args)
		{
			ToLogic.HandleFederatorForwardButtonClick();
		}

		private void HandleGetMoreButtonClick(object sender, RoutedEventArgs args)
		{
			ToLogic.HandleFederatorGetMoreButtonClick();
		}

		private void HandleGetAllButtonClick(object sender, RoutedEventArgs args)
		{
			ToLogic.HandleFederatorGetAllButtonClick();
		}
    }
}
