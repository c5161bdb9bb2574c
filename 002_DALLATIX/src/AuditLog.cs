using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Windows;
using System.Security.Cryptography;

namespace DALLATIX {
	/// <summary>
	/// audit log stuffs.
	/// </summary>
	public class AuditLog {
		public const string SEARCH_SESSIONS_FOLDER_NAME = "BELDAFEN Search Sessions";

		/// <summary>
		/// returns true iff the path points to a log file that can be opened.
		/// if true, session/description/timestamp point to their current values.
		/// </summary>
		public static bool GetProperties(
		 string fn, ref string logId, ref string sessionId, ref string description, ref string timestamp) {
			// Reads the four header lines that Start writes to a new file: the log ID line,
			// session ID, description and timestamp. Returns false if there are fewer than four
			// lines; ref arguments already read keep their new values.
			if (!File.Exists(fn))
				return false;

			StreamReader reader = new StreamReader(fn, Encoding.Unicode);
			try {
				string line;
				if ((line = reader.ReadLine()) == null)
					return false;
				logId = line;
				if ((line = reader.ReadLine()) == null)
					return false;
				sessionId = line;
				if ((line = reader.ReadLine()) == null)
					return false;
				description = line;
				if ((line = reader.ReadLine()) == null)
					return false;
				timestamp = line;
			} finally {
				reader.Close();
			}
			return true;
		}

		/// <summary>
		/// Returns true only when the hash on the first line matches a hash recomputed over
		/// everything after the first CRLF, which is the layout Stop writes.
		/// </summary>
		public static bool VerifyLogId(string fn, ref string errorMsg) {
			bool result = false;
			string fileContents = "";
			if (Utils.ReadFileAsStringUnicode(fn, ref fileContents, ref errorMsg)) {
				int index = fileContents.IndexOf("\r\n");
				string firstLine = fileContents.Substring(0, index);
				fileContents = fileContents.Remove(0, index + 2);
				string prefix = ToLogic.GetTranslatedText("AuditLogID");

				// The translated prefix has to match the text used when Stop signed the file, or
				// the leftover text won't equal the hash.
				firstLine = firstLine.Replace(prefix, "");
				firstLine = firstLine.Replace("\r\n", "");
				firstLine = firstLine.Trim();

				// A file with nothing after the first line hashes to an empty string, and that
				// never matches an empty leftover because of the prefix and Trim.
				string newLogCode = GenerateSessionLogHashCode(fileContents);

				if (firstLine.Equals(newLogCode))
					result = true;
			} else if (errorMsg != null && errorMsg.Length > 0) {
				errorMsg = ToLogic.GetTranslatedText("AuditLogErrorValidatingID") + errorMsg;
			}

			return result;
		}

		static StreamWriter logFile = null;
		static string session = "";
		static string computer = "";
		static string username = "";
		static string filepath = "";

		/// <summary>
		/// If auditLog is off: Starts the named session log (overwriting or
		/// creating a new one, according to whether the file was non-empty),
		/// and prevents further changes until Stop.
		/// </summary>
		/// <param name="sessionId">ignored if log file pointed to is non-empty</param>
		/// <param name="description">ignored if log file pointed to is non-empty</param>
		public static void Start(string fn, string sessionId, string description) {
			// All state is static, so only one log can be open at a time.
			if (logFile != null) // if already running, don't stop and (re)start..
				return;

			if (ToLogic.GetFeatureState("fSearchLogging") != "fsEnabled")
				return;

			string parentDir = Path.GetDirectoryName(fn);
			if (!Directory.Exists(parentDir)) {
				Directory.CreateDirectory(parentDir);
				Utils.CreateMyDocumentsShortcutTo(SEARCH_SESSIONS_FOLDER_NAME, parentDir);
			}

			// An existing file is appended to, but only after its header reads and its hash checks
			// out. Otherwise nothing is opened and logging stays off.
			bool append = File.Exists(fn);
			string logId = "";
			string existingSessionId = "";
			string existingDescription = "";
			string existingTimestamp = "";

			if (append && !GetProperties(fn, ref logId, ref existingSessionId, ref existingDescription, ref existingTimestamp))
				return;

			string errorMsg = "";
			if (append && !VerifyLogId(fn, ref errorMsg)) {
				string message = ToLogic.GetTranslatedText("AuditLogInvalidLogFile1") + " " + Utils.SafeGetFileName(fn) + " " + ToLogic.GetTranslatedText("AuditLogInvalidLogFile2");
				if (errorMsg != null && errorMsg.Length > 0)
					message += " " + errorMsg;
				Utils.X1MessageDlg(message, ToLogic.GetTranslatedText("IDS_3001"), (uint)MessageBoxButtons.OK | (uint)MessageBoxIcon.Hand);
				return;
			}

			// A new file's first line is only the prefix with no hash. Stop replaces that line
			// with the prefix followed by the hash.
			logFile = new StreamWriter(fn, append, Encoding.Unicode);
			if (!append) {
				logFile.WriteLine(ToLogic.GetTranslatedText("AuditLogID"));
				logFile.WriteLine(sessionId);
				logFile.WriteLine(description);
				logFile.WriteLine(DateTime.Now.ToString());
			}

			filepath = fn;
			session = sessionId;
			computer = Environment.MachineName;
			username = System.Security.Principal.WindowsIdentity.GetCurrent().Name;

			// Save path to INI in case BELDAFEN crashes..
			ToLogic.WriteIniString("General", "AuditLog", fn);

			App.MainForm.searchToolbar.SetSearchSessionText(false);
		}

		static byte[] X1_SESSION_LOG_KEY = Encoding.Unicode.GetBytes("{SESSION-LOG-KEY-PLACEHOLDER}");

		/// <summary>
		/// HMAC-SHA1 over the UTF-16 bytes gives 20 bytes, formatted as hyphen-separated hex pairs
		/// ("3F-A0-..."), 59 characters. Empty input skips hashing and returns "", which Stop
		/// reports as an error.
		/// </summary>
		public static string GenerateSessionLogHashCode(string hashableContents) {
			string result = "";
			if (hashableContents.Length > 0) {
				using (HMACSHA1 hmac = new HMACSHA1()) {
					hmac.Key = X1_SESSION_LOG_KEY;
					byte[] hashableContentsBytes = System.Text.Encoding.Unicode.GetBytes(hashableContents);
					result = BitConverter.ToString(hmac.ComputeHash(hashableContentsBytes));
				}
			}

			return result;
		}

		/// <param name="userInitiated">if true, stop logging both now and on reopening BELDAFEN..</param>
		public static void Stop(bool userInitiated) {
			if (logFile != null) {
				// Logs the search still on screen before closing, so it is covered by the hash.
				NewSearch(App.MainForm.MainSearchText);

				if (userInitiated)
					ToLogic.WriteIniString("General", "AuditLog", "");

				// The writer is closed before the file is read back, so all buffered rows are on
				// disk when the hash is computed.
				logFile.Close();
				logFile = null;

				string fileContents = "";
				string errorMsg = "";
				// Remove the existing hash code from the file prior to computation.
				if (Utils.ReadFileAsStringUnicode(filepath, ref fileContents, ref errorMsg)) {
					int index = fileContents.IndexOf("\r\n");
					fileContents = fileContents.Remove(0, index + 2);

					string newLogCode = GenerateSessionLogHashCode(fileContents);
					if (newLogCode.Length > 0) {
						// Environment.NewLine is CRLF on Windows, the same separator VerifyLogId
						// splits on, so the stored hash covers exactly the text after it.
						string newFileContents = ToLogic.GetTranslatedText("AuditLogID") + newLogCode + Environment.NewLine + fileContents;
					
						if (!Utils.SaveStringToFileUnicode(filepath, newFileContents, false, ref errorMsg)) {
							Utils.X1MessageDlg(errorMsg, ToLogic.GetTranslatedText("IDS_3001"), (uint)MessageBoxButtons.OK | (uint)MessageBoxIcon.Hand);
						}
					} else {
						Utils.X1MessageDlg(ToLogic.GetTranslatedText("AuditLogErrorGeneratingID"), ToLogic.GetTranslatedText("IDS_3001"), (uint)MessageBoxButtons.OK | (uint)MessageBoxIcon.Hand);

					}
				} else {
					Utils.X1MessageDlg(errorMsg, ToLogic.GetTranslatedText("IDS_3001"), (uint)MessageBoxButtons.OK | (uint)MessageBoxIcon.Hand);
				}

				session = "";
				computer = "";
				username = "";
				filepath = "";

				App.MainForm.searchToolbar.SetSearchSessionText(true);
			}
		}

		public static bool IsRunning() {
			return logFile != null;
		}

		public static string CurrentFilePath {
			get { return filepath; }
		}

		/// <summary>
		/// This checks whether audit logging was running when BELDAFEN crashed..
		/// </summary>
		public static void MaybeAutoStart() {
			// Start writes this path and only a user-initiated Stop clears it, so a path still
			// present here means logging was on when the program ended.
			string path = ToLogic.ReadIniString("General", "AuditLog", "");
			// KLUDGE: sessionId and description are not used if the file already exists..
			if (File.Exists(path))
				AuditLog.Start(path, "", "");
		}

		public static void NewSearch(string mainSearchExpression) {
			if (logFile == null) // logging had better be on!!!
				return;

			string timeStamp = DateTime.Now.ToString();

			List<string> src = new List<string>();
			List<string> desc = new List<string>();

			int slot;
			int mark;

			string arg = ToLogic.BeginStatusPaneCommandEnum(out mark);
			
			// The status pane is enumerated until an empty string comes back. Each entry gets one
			// block in the log.
			while (arg != "") {
				object[] elts = Utils.ParseJavascriptArgs(arg);
				// Element 2 is used when it is non-empty, with doubled backslashes turned into
				// slashes. Otherwise element 1 names the source. Element 8 is the results text.
				string f = (string)elts[2];
				if (f == "")
					f = (string)elts[1];
				else
					f = f.Replace("\\\\", "/");
				src.Add(f);
				desc.Add((string)elts[8]);

				arg = ToLogic.GetNextStatusPaneCommand(ref mark);
			}
			
			string source = "";
			// Each source gets a block: a header row with time, machine, session and user, then
			// Source, Query, any column queries, and Results.
			for (slot = 0; slot < src.Count; slot++) {
				// Make the row
				logFile.WriteLine(timeStamp + " -m " + computer + " -s " + session + " -u " + username + " Search");

				source = src[slot];

				logFile.WriteLine("Source:" + source);
				WriteQuery(source, null, mainSearchExpression);
				foreach (ColumnHeader h in ColumnHeaderPanel.visiblePanel.visibleHeaders)
					WriteQuery(source, h, h.EditText);
				foreach (ColumnHeader h in ColumnHeaderPanel.visiblePanel.invisibleHeaders)
					WriteQuery(source, h, h.EditText);
				logFile.WriteLine("Results:" + desc[slot]);
			}
		}

		/// <summary>
		/// Look for the column header in the current node data for the source and see if the
		/// node data has a non-blank search expression. If it is not blank, write it to the
		/// log file.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="h"></param>
		private static void WriteQuery(string source, ColumnHeader h, string expression) {
			// The main query is always written, even if empty. Column expressions are written only
			// when non-empty.
			if (h == null)
				logFile.WriteLine("Query:" + expression);
			else if (expression != "")
				logFile.WriteLine(h.ColumnName + ":" + expression);

			// With no header, -1 is passed. A header whose column isn't in the selected node's
			// data stops here.
			int column = -1;
			if (h != null) {
				column = ToLogic.FindNodeDataSearchColumn(App.MainForm.GetSelectedNodeData(), h.ColumnName);
				if (column < 0)
					return;
			}

			string sources = "";
			string expressionsText = "";
			if (!ToLogic.GetSelectedNodeASDInfo(column, ref sources, ref expressionsText))
				return;

			string[] srcs = Utils.NewlineSplit(sources);
			string[] expressions = Utils.NewlineSplit(expressionsText);

			// sources and expressionsText are parallel newline-separated lists. Only the first entry
			// matching this source is considered, and an empty column entry writes nothing.
			for (int i = 0; i < srcs.Length; i++)
				if (source == srcs[i]) {
					if (expressions[i] != "") {
						if (h == null)
							logFile.WriteLine("Query:" + expressions[i]);
						else
							logFile.WriteLine(h.ColumnName + ":" + expressions[i]);
						return;
					}

					break;
				}
		}
	}
}
