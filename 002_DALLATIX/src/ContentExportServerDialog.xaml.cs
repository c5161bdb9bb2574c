/*
 * Collects two UNC folder paths, one for exported content and one for metadata, checks them, and
 * asks a local listener service over HTTP to export the current search. Both text boxes start with
 * a grey placeholder path. Focusing a box, or filling it with a Browse button, clears the
 * placeholder and sets that box's flag, and OK is enabled only once both flags are set. The OK
 * handler then validates both folders, gathers the search origin, server login and search terms,
 * and sends one request URL built from them.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Controls;
using System.IO;
using System.Web;
using System.Reflection;

namespace DALLATIX {
	public partial class ContentExportServerDialog : Window {

		/// <summary>
		/// Created anew on each Browse click and only used inside getNetworkFolderPath.
		/// </summary>
		private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;
		/// <summary>
		/// Placeholder shown in grey in both boxes; the focus handlers compare against it to tell
		/// whether a box still holds the placeholder.
		/// </summary>
		private string dummyPath = "\\\\server\\share";
		/// <summary>
		/// Set once the network box has lost its placeholder or received a browsed path, and never
		/// reset, so OK stays enabled once both flags are true.
		/// </summary>
		private Boolean networkPathGotFocus;
		private Boolean metaDataPathGotFocus;

		public ContentExportServerDialog() {
			InitializeComponent();
			Title = ToLogic.GetTranslatedText("TContentExportDialog.TContentExportDialog");

			okButton.Content = ToLogic.GetTranslatedText("TContentExportDialog.okButton");
			cancelButton.Content = ToLogic.GetTranslatedText("TContentExportDialog.cancelButton");

			// The placeholder is grey; the handlers switch to black when real text replaces it.
			networkPathTextbox.Foreground = Brushes.Gray;
			metaDataPathTextbox.Foreground =  Brushes.Gray;
			networkPathTextbox.Text = dummyPath;
			metaDataPathTextbox.Text = dummyPath;
			networkPathExportLabel.Content = ToLogic.GetTranslatedText("TContentExportDialog.networkPath");
			metaDataExportLabel.Content = ToLogic.GetTranslatedText("TContentExportDialog.metaDataPath");
			browseButton1.Content = ToLogic.GetTranslatedText("TContentExportDialog.browseButton");
			browseButton2.Content = ToLogic.GetTranslatedText("TContentExportDialog.browseButton");
			// Stays disabled until both path boxes have been focused or filled by browsing.
			okButton.IsEnabled = false;

			BitmapImage bitmap = new BitmapImage(new Uri(ToLogic.GetRequiredImageResPath("options1.bmp")));
			// Frozen so the bitmap can no longer be changed and WPF need not track changes to it.
			bitmap.Freeze();
			bannerImage.Source = bitmap;
		}

		/// <summary>
		/// Clears the box only while it still shows the placeholder, so text the user has already
		/// typed is kept on later focus.
		/// </summary>
		void networkPathTextboxFocus(object sender, RoutedEventArgs e) {
			if (networkPathTextbox.Text == dummyPath) {
				networkPathTextbox.Foreground = Brushes.Black;
				networkPathTextbox.Text = "";
				networkPathGotFocus = true;
			}
			if (networkPathGotFocus && metaDataPathGotFocus) {
				okButton.IsEnabled = true;
			}
		}

		void metaDataPathTextboxFocus(object sender, RoutedEventArgs e) {
			if (metaDataPathTextbox.Text == dummyPath) {
				metaDataPathTextbox.Foreground = Brushes.Black;
				metaDataPathTextbox.Text = "";
				metaDataPathGotFocus = true;
			}
			if (networkPathGotFocus && metaDataPathGotFocus) {
				okButton.IsEnabled = true;
			}
		}

		void HandleLoaded(object sender, RoutedEventArgs e) {
			Utils.RemoveMinMaxButtons(this);
		}

		void HandleOkButtonClick(object sender, RoutedEventArgs e) {
			string metaDataPath = metaDataPathTextbox.Text.Trim();
			string networkPath = networkPathTextbox.Text.Trim();

			// Both paths must be non-empty after trimming and start with two backslashes, so local
			// paths such as C:\x are rejected before any disk access.
			if ((metaDataPath == "") ||  (networkPath == "")  ||  (!networkPath.StartsWith("\\\\")) || (!metaDataPath.StartsWith("\\\\"))) {
				Utils.X1MessageDlg(ToLogic.GetTranslatedText("TContentExportDialog.checkPaths"), ToLogic.GetTranslatedText("IDS_3002"), Utils.MB_OK + Utils.MB_ICONINFORMATION);
				return;
			}

			String ex = "";
			// ex receives the error text that the message appends after the folder name.
			bool validDir = Utils.CheckPathWritable(metaDataPath, out ex);
			if (!validDir) {
				String message = ToLogic.GetTranslatedText("TContentExportDialog.noAccessToFolder") + metaDataPath + "\r\n" + ToLogic.GetTranslatedText("TContentExportDialog.errorMessage") + ex;
				Utils.X1MessageDlg(message, ToLogic.GetTranslatedText("IDS_3001"), Utils.MB_OK + Utils.MB_ICONERROR);
				return;
			}
		
			// The metadata folder must hold no files and no subfolders at all; any entry stops the
			// export. This runs after the writability check, so the folder is known to be
			// reachable.
			var isEmpty = (Directory.GetFiles(metaDataPath).Length == 0 && Directory.GetDirectories(metaDataPath).Length == 0);
			if (!isEmpty) {
				String message = ToLogic.GetTranslatedText("TContentExportDialog.metadataPathNotEmpty") + metaDataPath;
				Utils.X1MessageDlg(message,  ToLogic.GetTranslatedText("IDS_3001"), Utils.MB_OK + Utils.MB_ICONERROR);
				return;
			}

			validDir = Utils.CheckPathWritable(networkPath, out ex);
			if (!validDir) {
				String message = ToLogic.GetTranslatedText("TContentExportDialog.noAccessToFolder") + networkPath + "\r\n" + ToLogic.GetTranslatedText("TContentExportDialog.errorMessage") + ex;
				Utils.X1MessageDlg(message, ToLogic.GetTranslatedText("IDS_3001"), Utils.MB_OK + Utils.MB_ICONERROR);
				return;			
			}
			
			// Listener port from the ContentExport registry key, 7777 when no value is found.
			int port = Utils.GetIntFromRegKey(ToLogic.GetBaseRegName() + "\\ContentExport", "ListenerPort", 7777, false);
			int iter;
			IntPtr tabId;
			// -1 means no result is selected; tabId identifies the result tab and feeds the source
			// and login lookups below.
			int firstSelectedId = ToLogic.GetFirstSelection(out iter, out tabId);

			if (firstSelectedId == -1) {
				Utils.X1MessageDlg(ToLogic.GetTranslatedText("TContentExportDialog.exportEnsureResults"), ToLogic.GetTranslatedText("IDS_3002"), Utils.MB_OK + Utils.MB_ICONINFORMATION);
				return;
			}

			IntPtr node = App.MainForm.GetSelectedNodeData();
			// No message is shown here; the click simply does nothing.
			if (node == IntPtr.Zero) {
				return;
			}
			
			String dbOrigin = "";
			// Plugin searches take the origin from the tab source's "searchUID" setting, others
			// from the selected node's DBOrigin value; either way an empty result stops the
			// export.
			if (ToLogic.CurrentSearchIsPluginSearch()) {
				uint theSourceId = ToLogic.GetTabSourceID(tabId);
				String ns;
				ToLogic.GetNamespaces(theSourceId, out ns);
				ToLogic.GetSourceSetting(ns, theSourceId, "searchUID", out dbOrigin); //get the origin
			}
			else {
				dbOrigin = ToLogic.GetSearchNodeValueByTagID(node, "DBOrigin");
			}

			if (dbOrigin.Equals("")) {
				Utils.X1MessageDlg(ToLogic.GetTranslatedText("TContentExportDialog.ErrorGettingSearchUID"), ToLogic.GetTranslatedText("IDS_3001"), Utils.MB_OK + Utils.MB_ICONERROR);
				return;
			}

			String x1server;
			String command;
			String user;
			String password;
			String domain;

			ToLogic.GetServerLoginInfo(tabId, out x1server, out command, out user, out password);
			domain = "";
			if (user.Contains("\\")) {
				String[] split = user.Split('\\');
				domain = split[0];
				user = split[1];
			}
					
			// term stays null when there is no main text and no column filter; concatenating null
			// into the URL gives an empty term parameter.
			String term = null;
			if (!String.IsNullOrEmpty(App.MainForm.MainSearchText)) {
				term = HttpUtility.UrlEncode("(" + App.MainForm.MainSearchText + ")");
			}
			// Each visible column with filter text adds its name without spaces plus encoded
			// ":(value)", joined by %01. Example: main text "abc" and column "File Name" filtered
			// by "x" give UrlEncode("(abc)") + "%01" + "FileName" + UrlEncode(":(x)").
			foreach (ColumnHeader h in ColumnHeaderPanel.visiblePanel.visibleHeaders) {
				if (h.EditText != "") {
					String metadataField = h.ColumnName;
					metadataField = metadataField.Replace(" ", "");
					String metadataValue = h.EditText;
					if (String.IsNullOrEmpty(term)) {
						term = metadataField + HttpUtility.UrlEncode(":(" + metadataValue + ")");
					}
					else {
						term = term + "%01" + metadataField + HttpUtility.UrlEncode(":(" + metadataValue + ")");
					}
				}
			}
			// Hidden columns with filter text are appended the same way after the visible ones, so
			// their filters also reach the export.
			foreach (ColumnHeader h in ColumnHeaderPanel.visiblePanel.invisibleHeaders) {
				if (h.EditText != "") {
					String metadataField = h.ColumnName;
					metadataField = metadataField.Replace(" ", "");
					String metadataValue = h.EditText;
					if (String.IsNullOrEmpty(term)) {
						term = metadataField + HttpUtility.UrlEncode(":(" + metadataValue + ")");
					}
					else {
						term = term + "%01" + metadataField + HttpUtility.UrlEncode(":(" + metadataValue + ")");
					}
				}
			}
		
			// Folder paths and credentials are URL-encoded here; x1server, dbOrigin and the
			// connector value go in as returned, and term was encoded piece by piece above.
			String url = "http://localhost:" +
							Convert.ToString(port) +
							"/x1?" +
							"cmd=export" +
							"&x1server=" + x1server +
							"&search=" + dbOrigin +
							"&term=" + term +	// Enter the search term
							"&metadata_path=" + HttpUtility.UrlEncode(metaDataPath) + //Set the index file path
							"&export_path=" + HttpUtility.UrlEncode(networkPath) + //Set the export path
							"&user=" + HttpUtility.UrlEncode(user) +
							"&password=" + HttpUtility.UrlEncode(password) +
							"&domain=" + HttpUtility.UrlEncode(domain) +
							"&connectorUID=" + ToLogic.GetConnectorsForSearch(node);
			ServerRequest sr = new ServerRequest(); 
			String returnValue;
			String error;
			// A failed request only shows a message; DialogResult is set to true afterwards in
			// either case, so the dialog closes after any request attempt.
			if (!sr.SendServerRequest(url, out returnValue, out error)) {
				Utils.X1MessageDlg(ToLogic.GetTranslatedText("TContentExportDialog.exportLocalServerError"), ToLogic.GetTranslatedText("IDS_3001"), Utils.MB_OK + Utils.MB_ICONERROR);
			}
			
			this.DialogResult = true;
		}

		/// <summary>
		/// Returns the chosen folder, or an empty string when browsing is cancelled; callers test
		/// the length to tell these apart.
		/// </summary>
		private string getNetworkFolderPath() {
			folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
			folderBrowserDialog.Description = ToLogic.GetTranslatedText("TContentExportDialog.browseNetworkPath");
			folderBrowserDialog.ShowNewFolderButton = false;

			//hide "Desktop" folder level.
			Type t = folderBrowserDialog.GetType();
			// Sets the non-public rootFolder field so the folder tree starts at network shortcuts
			// instead of the desktop.
			FieldInfo fi = t.GetField("rootFolder", BindingFlags.Instance | BindingFlags.NonPublic);
			fi.SetValue(folderBrowserDialog, Environment.SpecialFolder.NetworkShortcuts);

			if (Utils.X1ShowDialog(folderBrowserDialog)) {
				return folderBrowserDialog.SelectedPath;
			} 
			return "";
		}

		/// <summary>
		/// browseButton2 fills the network path box and browseButton1 the metadata box. A cancelled
		/// browse leaves the box and its flag untouched but still rechecks whether OK can be
		/// enabled.
		/// </summary>
		private void browseButton2_Click(object sender, RoutedEventArgs e) {
			String dir = getNetworkFolderPath();
			if (dir.Length > 0) {
				networkPathTextbox.Foreground = Brushes.Black;
				networkPathTextbox.Text = dir;
				networkPathGotFocus = true;
			}
			if (networkPathGotFocus && metaDataPathGotFocus) {
				okButton.IsEnabled = true;
			}
		}

		private void browseButton1_Click(object sender, RoutedEventArgs e) {
			String dir = getNetworkFolderPath();
			if (dir.Length > 0) {
				metaDataPathTextbox.Foreground = Brushes.Black;
				metaDataPathTextbox.Text = dir;
				metaDataPathGotFocus = true;
			}
			if (networkPathGotFocus && metaDataPathGotFocus) {
				okButton.IsEnabled = true;
			}
		}
	}
}
