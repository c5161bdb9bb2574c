/*
 * Two modal WPF dialogs are defined here: a report-terms dialog and a crash-report query dialog.
 * The report dialog runs in one of two modes. In local mode, OK closes it with DialogResult true.
 * In server mode, it checks a network path, sends an asynchronous report request while a spinner
 * runs, and shows the server's reply in a results dialog. Its advanced-options button opens a
 * browser on a report URL built from the current column filters and sorts. If the dialog closes
 * without a true result, HandleChangedTerms may copy the edited terms into the main search. The
 * crash dialog shows a message, collects a description and an email address, and returns the
 * description text.
 */
using System;
using System.ComponentModel;
using System.Reflection; // BindingFlags
using System.Text; // StringBuilder
using System.Text.RegularExpressions; // Regex.Split
using System.Web; // HttpUtility.UrlEncode
using System.Windows.Interop; // Marshalling
using System.Windows.Media; // RotateTransform, etc
using System.Windows.Media.Imaging; // BitmapImage

using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Net;

namespace DALLATIX {
	/// <summary>
	/// Interaction logic for ReportTermsDialog.xaml
	/// </summary>
	public partial class ReportTermsDialog : Window {

		#region Members

		/// <summary>
		/// Terms passed in at construction. HandleClosed compares them with the edited text to
		/// decide whether to offer applying the edits to the main search.
		/// </summary>
		private string origTerms;

		// For server reporting
		private bool isServerReport;
		/// <summary>
		/// A new browser dialog is created on every Browse click, so no folder choice carries over
		/// between clicks.
		/// </summary>
		private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;
		/// <summary>
		/// Assigned only by sendServerReportRequest. HandleClosed cancels it if a request was
		/// started.
		/// </summary>
		private ServerRequest serverRequest;

		// For spinner
		private bool isSpinnerInitialized;
		/// <summary>
		/// The spinner size ratio, stroke thickness and speed are passed unchanged to CanvasSpinner
		/// in the constructor.
		/// </summary>
		private const double spinnerRatioSize = 4;
		private const double spinnerBrushStrokeSize = 5;
		private const double spinSpeed = 1;
		private CanvasSpinner canvasSpinner;

		#endregion // Members

		#region Constructor

		/// <summary>
		/// terms is the baseline used for change detection, while curTerms is what the user sees
		/// and edits. isServerSearch picks the mode, which is fixed for the life of the dialog.
		/// </summary>
		public ReportTermsDialog(string terms, string curTerms, bool isServerSearch) {
			InitializeComponent();

			// For spinner
			isSpinnerInitialized = false;
			canvasSpinner = new CanvasSpinner(spinnerRatioSize, spinSpeed, innerSpinnerCanvas, spinnerCanvas, spinner);
			canvasSpinner.SetStrokeThickness(spinnerBrushStrokeSize);	

			// In server mode, the path box starts with gray placeholder text and OK stays disabled
			// until the box gets focus or a folder is browsed.
			if (isServerSearch) {
				isServerReport = isServerSearch;
				Title = ToLogic.GetTranslatedText("TReportTermsDialog.TReportTermsDialogServerReport");
				okButton.Content = ToLogic.GetTranslatedText("TReportTermsDialog.OKButtonServerSearch");

				networkPathTextbox.Foreground = Brushes.Gray;
				// dummyPath is a field initializer, so it is already set when the constructor body
				// reads it here.
				networkPathTextbox.Text = dummyPath;
				okButton.IsEnabled = false;

				serverExportLabel.Content = ToLogic.GetTranslatedText("TReportTermsDialog.ServerPathExportLabel");
				browseButton.Content = ToLogic.GetTranslatedText("TReportTermsDialog.browseButton");
				advancedOptionsButton.Content = ToLogic.GetTranslatedText("TReportTermsDialog.advancedOptionsButton");
			}
			else {
				isServerReport = false;
				Title = ToLogic.GetTranslatedText("TReportTermsDialog.TReportTermsDialog");
				okButton.Content = ToLogic.GetTranslatedText("TReportTermsDialog.OKButton");

				// In local mode every server-export control is hidden, and OK simply closes the
				// dialog.
				networkPathTextbox.Visibility = Visibility.Hidden;
				serverExportLabel.Visibility = Visibility.Hidden;
				advancedOptionsButton.Visibility = Visibility.Hidden;
				browseButton.Visibility = Visibility.Hidden;
			}

			termsLabel.Content = ToLogic.GetTranslatedText("TReportTermsDialog.TermsLabel");
			filtersLabel.Content = ToLogic.GetTranslatedText("TReportTermsDialog.FiltersLabel");
			cancelButton.Content = ToLogic.GetTranslatedText("TReportTermsDialog.CancelButton");

			// Banner
			BitmapImage bitmapImage = new BitmapImage(new Uri(ToLogic.GetRequiredImageResPath("options1.bmp")));
			// Freezing makes the bitmap read-only and shareable before it becomes the banner
			// source.
			bitmapImage.Freeze();
			bannerImage.Source = bitmapImage;

			// Terms
			origTerms = terms;
			termsTextBox.Text = curTerms;

			// Filters
			foreach (ColumnHeader visHeader in ColumnHeaderPanel.visiblePanel.visibleHeaders) {
				if (visHeader.EditText != "")
					filtersTextBox.Text = filtersTextBox.Text + visHeader.ColumnName + ": " + visHeader.EditText + "\r\n";
			}
			foreach (ColumnHeader invisHeader in ColumnHeaderPanel.visiblePanel.invisibleHeaders) {
				if (invisHeader.EditText != "")
					filtersTextBox.Text = filtersTextBox.Text + invisHeader.ColumnName + ": " + invisHeader.EditText + "\r\n";
			}

			termsTextBox.Focus();
		}

		private void HandleLoaded(object sender, RoutedEventArgs e) {
			Utils.RemoveMinMaxButtons(this);
		}

		#endregion // Constructor

		#region C# Events

		/// <summary>
		/// Completion callback for the request started in sendServerReportRequest. It re-enables
		/// the controls that method disabled and stops the spinner. A cancelled request, as from
		/// HandleClosed, shows nothing. Otherwise the error message, or the UTF-8 decoded response
		/// body, goes to the results dialog.
		/// </summary>
		public void DownloadServerReportCompleted(object sender, DownloadDataCompletedEventArgs e) {
			okButton.IsEnabled = true;
			networkPathTextbox.IsEnabled = true;
			browseButton.IsEnabled = true;

			// Stop spinner
			canvasSpinner.StopSpinnerAnimation();

			if (!e.Cancelled) {
				string returnedResult = "";
				if (e.Error != null) {
					returnedResult = e.Error.Message;
				}
				else {
					byte[] result = e.Result;
					returnedResult = System.Text.Encoding.UTF8.GetString(result);
				}

				ServerReportResultsDialog dlg = new ServerReportResultsDialog(returnedResult);
				Utils.X1ShowDialog(dlg);
			}
		}

		/// <summary>
		/// In server mode, OK never closes the dialog. It checks the path and starts the request,
		/// and the user closes the dialog separately.
		/// </summary>
		private void HandleOkButtonClick(object sender, RoutedEventArgs e) {

			if (ServerReport) {
				// Only a UNC-style start is checked. For example, "C:\reports" is rejected, while
				// "\\host\share" passes.
				if (networkPathTextbox.Text == "" || !networkPathTextbox.Text.StartsWith(@"\\")) {
					// network path must begin with "\\"
					Utils.X1MessageDlg(ToLogic.GetTranslatedText("TReportTermsDialog.errorOnNetworkPath"), ToLogic.GetTranslatedText("IDS_3001"),
						Utils.MB_ICONERROR | Utils.MB_OK);
					return;
				}

				sendServerReportRequest();
			}
			else {
				DialogResult = true;
			}
		}


		/// <summary>
		/// DialogResult is not true after a cancel, after closing the window, and after any
		/// server-mode run, because that path never sets it. In all these cases the user may be
		/// asked whether to apply the edited terms.
		/// </summary>
		private void HandleClosed(object sender, EventArgs e) {
			if (DialogResult != true) {
				// User cancelled
				ReportTermsDialog.HandleChangedTerms(origTerms, termsTextBox.Text);
			}

			// Cancel the pending request
			if (ServerReport && (serverRequest != null))
				serverRequest.CancelAsyncRequest();
		}


		#endregion // C# Events


		#region Public Routines

		/// <summary>
		/// The edited terms are applied only if they differ from the originals and the user answers
		/// Yes. The pieces returned by Utils.NewlineSplit are joined with " | ", so the pieces "a"
		/// and "b" become "a | b" in the main search box before the search is re-run.
		/// </summary>
		public static void HandleChangedTerms(string origTerms, string curTerms) {
			if (origTerms != curTerms) {
				if (Utils.X1MessageDlg(ToLogic.GetTranslatedText("ReportConfirmation"), ToLogic.GetTranslatedText("IDS_3003"), Utils.MB_ICONQUESTION | Utils.MB_YESNO) == Utils.IDYES) {
					// Join terms with | separator
					System.Text.StringBuilder sb = new System.Text.StringBuilder();
					string[] terms = Utils.NewlineSplit(curTerms);
					for (int i = 0; i < terms.Length; i++) {
						if (sb.Length > 0)
							sb.Append(" | ");
						sb.Append(terms[i]);
					}

					App.MainForm.MainSearchText = sb.ToString();
					App.MainForm.HandleSearchChanged();
				}
			}
		}

		public string CurrentTerms {
			get { return termsTextBox.Text; }
		}

		public bool ServerReport {
			get {
				return isServerReport;
			}
		}

		public string ServerExportPath {
			get {
				return networkPathTextbox.Text;
			}
		}

		#endregion // Public Routines


		#region ServerReporting

		private string dummyPath = @"\\server\share";

		/// <summary>
		/// The placeholder is cleared only while it is still shown unchanged. Focusing the box then
		/// turns the text black and enables OK, even before anything is typed.
		/// </summary>
		private void NetworkPathTextboxFocus(object sender, RoutedEventArgs e) {
			if (networkPathTextbox.Text == dummyPath) {
				networkPathTextbox.Foreground = Brushes.Black;
				networkPathTextbox.Text = "";
				okButton.IsEnabled = true;
			}
		}

		/// <summary>
		/// A folder picked here replaces the path text. Cancelling the picker leaves the text and
		/// the OK state as they were.
		/// </summary>
		private void browseButton_Click(object sender, RoutedEventArgs e) {
			folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
			folderBrowserDialog.Description = ToLogic.GetTranslatedText("TReportTermsDialog.networkFolderBrowserDescription");
			folderBrowserDialog.ShowNewFolderButton = false;

			// Hide other views, only show Network, needs Reflection
			const int networkFolderId = 0x12; // CSIDL_NETWORK
			Type folderBrowserType = folderBrowserDialog.GetType();
			// FolderBrowserDialog has no public property for this, so its private rootFolder field
			// is set through reflection. This roots the folder tree at the network folder.
			FieldInfo fbdFieldInfo = folderBrowserType.GetField("rootFolder", BindingFlags.NonPublic | BindingFlags.Instance);
			fbdFieldInfo.SetValue(folderBrowserDialog, (System.Environment.SpecialFolder)networkFolderId);

			if (Utils.X1ShowDialog(folderBrowserDialog)) {
				networkPathTextbox.Foreground = Brushes.Black;
				okButton.IsEnabled = true;
				networkPathTextbox.Text = folderBrowserDialog.SelectedPath;
			}
		}

		/// <summary>
		/// Builds three values for the advanced report URL. Every visible column gets the next
		/// index, but hidden columns get one only when filtered or sorted. For example, visible A
		/// is filtered "x y", visible B is sorted descending at level 2, and hidden C is sorted at
		/// level 1. The result is columns "A,B,C", columnTerms "&amp;term0=x+y" and sortString
		/// "3;-2".
		/// </summary>
		private void GetAdvancedColumnParams(out string columns, out string columnTerms, out string sortString) {
			columns = "";
			columnTerms = "";
			ColumnHeaderPanel colHeaderPanel = ColumnHeaderPanel.visiblePanel;

			// Pre-allocate, then post-process, to get sorts in right order according to SortLevel
			string[] sortArray = new string[ColumnHeader.MaxSortLevels];
			// Calculate actual index per column header and set it in the sort array.
			int curColumnIndex = 0;

			// Visible column headers
			foreach (ColumnHeader visHeader in colHeaderPanel.visibleHeaders) {
				if (columns == "") {
					columns = visHeader.ColumnName;
				}
				else {
					columns = columns + "," + visHeader.ColumnName;
				}

				if (visHeader.EditText != "") {
					string QueryStr = HttpUtility.UrlEncode(visHeader.EditText);
					if (columnTerms == "") {
						columnTerms = "&term" + curColumnIndex.ToString() + "=" + QueryStr;
					}
					else {
						columnTerms = columnTerms + "&term" + curColumnIndex.ToString() + "=" + QueryStr;
					}
				}

				if (visHeader.SortLevelText.Length > 0) {
					try {
						// A non-numeric level makes Convert throw, and a level outside
						// 1..MaxSortLevels makes the array index throw. The catch below swallows
						// both, so that column simply adds no sort.
						int sortLevel = System.Convert.ToInt32(visHeader.SortLevelText) - 1;

						string descendingPrefix = "";
						if (visHeader.IsSortedDescending)
							descendingPrefix = "-";

						// Update sort string using the column position as an index starting at 1
						sortArray[sortLevel] = descendingPrefix + System.Convert.ToString(curColumnIndex + 1);
					}
					catch (Exception) {
					}
				}
				curColumnIndex++;
			}

			// Hidden column headers
			foreach (ColumnHeader hidHeader in colHeaderPanel.invisibleHeaders) {
				// Hidden columns are sent only when they carry a filter or a sort. Otherwise they
				// would shift the indices of columns that matter.
				if (hidHeader.EditText != "" || hidHeader.SortLevelText.Length > 0) {
					if (columns == "") {
						columns = hidHeader.ColumnName;
					}
					else {
						columns = columns + "," + hidHeader.ColumnName;
					}

					if (hidHeader.EditText != "") {
						string QueryStr = HttpUtility.UrlEncode(hidHeader.EditText);
						if (columnTerms == "") {
							columnTerms = "&term" + curColumnIndex.ToString() + "=" + QueryStr;
						}
						else {
							columnTerms = columnTerms + "&term" + curColumnIndex.ToString() + "=" + QueryStr;
						}
					}

					if (hidHeader.SortLevelText.Length > 0) {
						try {
							int sortLevel = System.Convert.ToInt32(hidHeader.SortLevelText) - 1;

							string descendingPrefix = "";
							if (hidHeader.IsSortedDescending)
								descendingPrefix = "-";

							// Update sort string using the column position as an index starting at 1
							sortArray[sortLevel] = descendingPrefix + System.Convert.ToString(curColumnIndex + 1);
						}
						catch (Exception) {
						}
					}
					curColumnIndex++;
				}
			}

			// Process sorting arry
			sortString = "";
			// Empty slots, meaning unused sort levels, are skipped, and the rest are joined with
			// ";" in level order.
			for (int i = 0; i < sortArray.Length; i++) {
				if (sortArray[i] != null) {
					string sortNum = sortArray[i].Trim();
					if (sortNum.Length > 0) {
						if (sortString.Length == 0) {
							sortString = sortNum;
						}
						else {
							sortString = sortString + ";" + sortNum;
						}
					}
				}
			}

			// When no column is sorted, the URL carries sort=-1.
			if (sortString.Length == 0) {
				sortString = "-1";
			}
		}

		/// <summary>
		/// This requires a selected result row. The report URL is built from the selected search's
		/// name and UID, the current terms, and the column filters and sorts. It is opened in the
		/// default browser, and the dialog then closes with DialogResult true, so no terms prompt
		/// follows. If no node data is selected, nothing happens and the dialog stays open.
		/// </summary>
		private void advancedOptionsButton_Click(object sender, RoutedEventArgs e) {
			string name = "";
			string uid = "";
			long docs = -1;
			string file_class = "";

			int initialIndexPos;
			int count;
			IntPtr initialSelPtr;

			initialIndexPos = ToLogic.GetFirstSelection(out count, out initialSelPtr);

			if (initialIndexPos == -1) {
				Utils.X1MessageDlg(ToLogic.GetTranslatedText("ReportEnsureResults"), ToLogic.GetTranslatedText("IDS_3002"),
					Utils.MB_ICONINFORMATION | Utils.MB_OK);
				return;
			}

			if (ToLogic.GetSelectedSearchInfo(ref name, ref uid, ref docs, ref file_class)) {
				// Get columns and url params in the format: name1,name2,name3 & term0=term0&term2=term2
				string columns, columnTerms, sortString;
				GetAdvancedColumnParams(out columns, out columnTerms, out sortString);

				// Join the newline separated terms with OR
				string terms = CurrentTerms.Trim();
				// Each terms line becomes an OR clause. "a\r\nb" becomes "a OR b" after outer
				// whitespace is trimmed.
				terms = terms.Replace("\r\n", " OR ");

				IntPtr nodeData = App.MainForm.GetSelectedNodeData();

				if (!nodeData.Equals(IntPtr.Zero)) {
					string server, home, username, password;

					// GetSelectedSearchInfo() overwrites name, so need to re-fetch it for plugin sources:
					string uidOut;
					// For plugin searches, both the UID and the display name come from the tab's
					// source settings. Other searches take the UID from the node's DBOrigin tag
					// and keep the name from GetSelectedSearchInfo.
					if (ToLogic.CurrentSearchIsPluginSearch()) {
						UInt32 sourceID = ToLogic.GetTabSourceID(initialSelPtr);
						string namespacesOut;
						ToLogic.GetNamespaces(sourceID, out namespacesOut);
						ToLogic.GetSourceSetting(namespacesOut, sourceID, "searchUID", out uidOut);
						ToLogic.GetSourceSetting(namespacesOut, sourceID, "searchName", out name);
					} else {
						uidOut = ToLogic.GetSearchNodeValueByTagID(nodeData, "DBOrigin");
					}

					ToLogic.GetServerLoginInfo(initialSelPtr, out server, out home, out username, out password);

					// The server comes from the login info of the first selected row. Only the
					// name, columns and terms are URL-encoded here, while columnTerms is already
					// encoded.
					string completeQuery = @"http://" + server + @"/X1search/X1Report.aspx?" + "search=" + HttpUtility.UrlEncode(name) +
											"&uid=" + uidOut +
											"&columns=" + HttpUtility.UrlEncode(columns) + "&term=" +
											HttpUtility.UrlEncode(terms);

					if (columnTerms != "") {
						completeQuery = completeQuery + columnTerms;
					}

					completeQuery = completeQuery + "&sort=" + sortString +
										"&cmd=" + "results" + "&mode=" + "newsession" + "&hide_close=1";
					
					// Launch a browser
					string error;
					// A browser failure is reported, but the dialog still closes afterwards.
					bool browseResult = Utils.OpenURLInBrowser(completeQuery, out error);
					if (!browseResult) {
						Utils.X1MessageDlg(error, ToLogic.GetTranslatedText("IDS_3001"), Utils.MB_ICONERROR | Utils.MB_OK);
					}

					// Close the dialog
					DialogResult = true;
				}
			}
		}

		/// <summary>
		/// Runs only from OK in server mode, after the path check. It needs a selected row, a
		/// "Source Type" column and a search UID, and it shows a message and returns early when any
		/// of these is missing. It then builds the request URL, starts the spinner, sends the
		/// request asynchronously and locks the inputs until DownloadServerReportCompleted runs.
		/// </summary>
		private void sendServerReportRequest() {
			// Get all selected files
			int initialIndexPos;
			int count;
			IntPtr initialSelPtr;

			initialIndexPos = ToLogic.GetFirstSelection(out count, out initialSelPtr);
			if (initialIndexPos == -1) {
				Utils.X1MessageDlg(ToLogic.GetTranslatedText("ReportEnsureResults"), ToLogic.GetTranslatedText("IDS_3002"),
					Utils.MB_ICONINFORMATION | Utils.MB_OK);
				return;
			}

			int typeIndex = ToLogic.FindColumnByName(initialSelPtr, "Source Type");
			if (typeIndex == -1) {
				Utils.X1MessageDlg(ToLogic.GetTranslatedText("ReportColumnMissing"), ToLogic.GetTranslatedText("IDS_3002"),
					Utils.MB_ICONINFORMATION | Utils.MB_OK);
				return;
			}

			// ii counts every line, including empty ones, so skipped lines leave gaps. The lines
			// "a", "", "b" give "&reportTerm0=a&reportTerm2=b".
			string[] terms = Regex.Split(CurrentTerms, "\r\n");
			int ii = 0;
			string reportTerms = "";
			foreach (string term in terms) {
				if (!term.Equals("")) {
					string urlEncodedTerm = HttpUtility.UrlEncode(term);
					if (reportTerms.Length == 0) {
						reportTerms = "&reportTerm0=" + urlEncodedTerm;
					}
					else {
						reportTerms = reportTerms + "&reportTerm" + ii + "=" + urlEncodedTerm;
					}
				}

				ii++;
			}

			// Get selected SourceType value

			IntPtr nodeData = App.MainForm.GetSelectedNodeData();
			if (nodeData.Equals(IntPtr.Zero)) {
				return;
			}

			string uidValue = null;

			if (ToLogic.CurrentSearchIsPluginSearch()) {
				UInt32 sourceID = ToLogic.GetTabSourceID(initialSelPtr);
				// Get first source setting
				string namespacesOut;
				ToLogic.GetNamespaces(sourceID, out namespacesOut);
				ToLogic.GetSourceSetting(namespacesOut, sourceID, "searchUID", out uidValue);
			} else {
				uidValue = ToLogic.GetSearchNodeValueByTagID(nodeData, "DBOrigin");
			}
			if (string.IsNullOrEmpty(uidValue)) {
				Utils.X1MessageDlg(ToLogic.GetTranslatedText("TReportTermsDialog.ErrorGettingSearchUID"), ToLogic.GetTranslatedText("IDS_3001"),
					Utils.MB_ICONERROR | Utils.MB_OK);
				return;
			}

			string server, home, username, password;

			ToLogic.GetServerLoginInfo(initialSelPtr, out server, out home, out username, out password);

			// A DOMAIN\user login is split into its domain and user name parts
			string domain = "";
			if (username.Contains(@"\")) {
				string[] userDomain = username.Split('\\');
				domain = userDomain[0];
				username = userDomain[1];	
			}

			string columnTerms = "";
			// Each filter is sent as the column name without spaces, plus the URL-encoded
			// ":(text)". Several filters are joined with "%01". Column "File Name" filtered "x"
			// gives "FileName%3a(x)".
			foreach (ColumnHeader visHeader in ColumnHeaderPanel.visiblePanel.visibleHeaders) {
				if (visHeader.EditText != "") {
					string columnTag = visHeader.ColumnName;
					columnTag = columnTag.Replace(" ", "");
					string editText = visHeader.EditText;
					if (columnTerms.Length == 0) {
						columnTerms = columnTag + HttpUtility.UrlEncode(@":(" + editText + @")");
					}
					else {
						columnTerms = columnTerms + "%01" + columnTag + HttpUtility.UrlEncode(@":(" + editText + @")");
					}
				}
			}
			foreach (ColumnHeader invisHeader in ColumnHeaderPanel.visiblePanel.invisibleHeaders) {
				if (invisHeader.EditText != "") {
					string columnTag = invisHeader.ColumnName;
					columnTag = columnTag.Replace(" ", "");
					string editText = invisHeader.EditText;
					if (columnTerms.Length == 0) {
						columnTerms = columnTag + HttpUtility.UrlEncode(@":(" + editText + @")");
					}
					else {
						columnTerms = columnTerms + "%01" + columnTag + HttpUtility.UrlEncode(@":(" + editText + @")");
					}
				}
			}

			// Send request
			serverRequest = new ServerRequest(username, password, domain);
			// The export path and report terms ride on the same results query. Grouping by "Source
			// Type" is the reason that column is required above.
			string serverRequestString = @"http://" + server + home + @"?cmd=results&format=serversearch&search=" + uidValue +
				"&term=" + columnTerms + @"&firstRow=0&count=10&sort=&export_results=" + HttpUtility.UrlEncode(ServerExportPath) + reportTerms + 
				"&reportGroupBy=" + HttpUtility.UrlEncode("Source Type");

			// A Size total is requested only when the selection has a Size column.
			int colIndexOfSize = ToLogic.FindColumnByName(initialSelPtr, "Size");
			if (colIndexOfSize != -1) {
				// Include the size total when the Size column exists
				serverRequestString = serverRequestString + "&reportTotal=Size";
			}

			// Start spinner - sequential since the send request is asynchronous, hence can be sent immediately.
			canvasSpinner.StartSpinnerAnimation(ref isSpinnerInitialized);

			// The call returns at once, and DownloadServerReportCompleted runs when the download
			// ends, fails or is cancelled.
			serverRequest.SendServerRequestASync(serverRequestString, DownloadServerReportCompleted);
					
			// OK, the path box and Browse stay disabled until the callback re-enables them, so a
			// second request cannot start in the meantime.
			okButton.IsEnabled = false;
			networkPathTextbox.IsEnabled = false;
			browseButton.IsEnabled = false;
		}

		#endregion // ServerReporting
	}


	/// <summary>
	/// Interaction logic for CrashQueryDialog.xaml
	/// </summary>
	public partial class CrashQueryDialog : Window {
		#region Members

		/// <summary>
		/// The translated link text doubles as the address opened when the underlined link is
		/// clicked.
		/// </summary>
		private string url;

		#endregion // Members

		#region Constructor

		/// <summary>
		/// The given message is shown in bold. The email box is pre-filled from the Debug/UserEmail
		/// INI entry.
		/// </summary>
		public CrashQueryDialog(string message) {
			InitializeComponent();

			url = ToLogic.GetTranslatedText("TCrashQueryForm.Label5");
			Underline ul = new Underline();
			ul.Inlines.Add(new Run(url));
			ul.Foreground = Brushes.Blue;
			ul.Cursor = Cursors.Hand;
			ul.MouseLeftButtonUp += new MouseButtonEventHandler(HandleClickUnderline);

			Title = ToLogic.GetTranslatedText("TCrashQueryForm.TCrashQueryForm");
			textBlock1.Text = ToLogic.GetTranslatedText("TCrashQueryForm.Label1");
			textBlock3.Text = ToLogic.GetTranslatedText("TCrashQueryForm.Label2");
			// The next one is a hyperlink that should be entirely underlined
			textBlock4.Inlines.Clear();
			textBlock4.Inlines.Add(ToLogic.GetTranslatedText("TCrashQueryForm.Label3") + " " + ToLogic.GetTranslatedText("TCrashQueryForm.Label4") + " ");
			textBlock4.Inlines.Add(ul);
			textBlock4.Inlines.Add(" " + ToLogic.GetTranslatedText("TCrashQueryForm.Label6"));

			label1.Content = ToLogic.GetTranslatedText("TCrashQueryForm.Label7");
			textBlock5.Text = ToLogic.GetTranslatedText("TCrashQueryForm.Label8");
			okButton.Content = ToLogic.GetTranslatedText("TCrashQueryForm.Submit");

			Bold b = new Bold();
			b.Inlines.Add(new Run(message));
			textBlock2.Inlines.Clear();
			textBlock2.Inlines.Add(b);

			descTextBox.Text = "";

			// Retrieve last used email.
			emailTextBox.Text = ToLogic.ReadIniString(@"Debug", @"UserEmail", @"");

			// With networking disabled, the dialog shrinks to a notice. The description, email and
			// link controls are hidden, so the description stays empty.
			if (ToLogic.IsNetworkDisabled()) {
				// If the network is disabled, the report can't be sent. Ask the user to send it themselves.
				textBlock1.Text = ToLogic.GetTranslatedText("NeedToClose");
				okButton.Content = ToLogic.GetTranslatedText("OK");
				descTextBox.Visibility = Visibility.Hidden;
				textBlock3.Visibility = Visibility.Hidden;
				textBlock4.Visibility = Visibility.Hidden;
				label1.Visibility = Visibility.Hidden;
				emailTextBox.Visibility = Visibility.Hidden;
				textBlock5.Visibility = Visibility.Hidden;
				MinHeight = 200;
				Height = MinHeight;
			} else {
				// Descriptive text field has default focus
				descTextBox.Focus();
			}
		}

		private void HandleLoaded(object sender, RoutedEventArgs e) {
			Utils.RemoveMinMaxButtons(this);
		}

		#endregion // Constructor

		#region C# Events

		/// <summary>
		/// The email is saved for the next crash only when networking is enabled, which means the
		/// email box was visible.
		/// </summary>
		private void HandleOkButtonClick(object sender, RoutedEventArgs e) {
			// The caller will examine descTextBox.Text to determine whether the user hit OK, and then grab the user's description from there.
			if (!ToLogic.IsNetworkDisabled()) {
				// Write out the email address
				ToLogic.WriteIniString(@"Debug", @"UserEmail", emailTextBox.Text);
			}

			DialogResult = true;
		}

		#endregion // C# Events

		#region Public Routines

		/// <summary>
		/// The description text is read after the modal dialog closes, whatever DialogResult it
		/// closed with. An empty string results when nothing was typed or the network was disabled.
		/// </summary>
		public static string ShowCrashQueryDialog(string message) {
			CrashQueryDialog queryDialog = new CrashQueryDialog(message);
			Utils.X1ShowDialog(queryDialog);

			return queryDialog.descTextBox.Text;
		}

		#endregion // Public Routines

		/// <summary>
		/// Opens the same translated text shown as the link, through ToLogic.BrowseInNewWindow.
		/// </summary>
		private void HandleClickUnderline(object sender, MouseButtonEventArgs e) {
			ToLogic.BrowseInNewWindow(url);
		}
	}
}
