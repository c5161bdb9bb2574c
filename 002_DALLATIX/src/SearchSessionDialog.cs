/*
 * Lets the user start, stop, resume, open and verify audit-log search sessions stored as .log
 * files in one folder under the data path. The constructor creates the folder if needed and builds
 * a tree with an all-sessions node whose children come from the readable .log files. It also works
 * out the next numbered default name. Selecting a node fills the name and description boxes,
 * typing a name selects the matching node, and OK either stops the running session and rebuilds
 * the tree or starts one under the typed name. The static changingText flag keeps those two
 * handlers from overwriting each other.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace DALLATIX
{
	/// <summary>
	/// Interaction logic for SearchSessionDialog.xaml
	/// </summary>
	public partial class SearchSessionDialog : Window
	{
		private const uint MB_ICONERROR = 16;
		private const uint MB_ICONWARNING = 48;
		private const uint MB_ICONINFORMATION = 64;

		/// <summary>
		/// Set by InitIconLists, which has to run before sessions are listed; until then nodes get
		/// icon index 0.
		/// </summary>
		private static int sessionIconIndex;
		X1TreeView createInTreeView;
		private string sessionDir;
		private string defSessionName;
		private string defSessionDesc;
		private int defSessionId;

		public static void InitIconLists()
		{
			sessionIconIndex = X1TreeView.AddCustomIconToIconLists("session.bmp");
		}

		public SearchSessionDialog()
		{
			InitializeComponent();

			// Every session path is built by appending a bare file name to this folder, so it
			// keeps the trailing backslash.
			sessionDir = ToLogic.GetDataPath() + "\\BELDAFEN Search Sessions\\";
			if (!System.IO.Directory.Exists(sessionDir))
			{
				System.IO.Directory.CreateDirectory(sessionDir);
				Utils.CreateMyDocumentsShortcutTo("BELDAFEN Search Sessions", sessionDir);
			}
			defSessionName = ToLogic.GetTranslatedText("NEW_SESSION");
			defSessionDesc = "";
			
			Title = ToLogic.GetTranslatedText("TSearchSessionForm.TSearchSessionForm");
			okButton.Content = ToLogic.GetTranslatedText("TSearchSessionForm.OkayButton");
			cancelButton.Content = ToLogic.GetTranslatedText("TSearchSessionForm.CloseButton");
			openButton.Content = ToLogic.GetTranslatedText("TSearchSessionForm.OpenButton");
			verifyButton.Content = ToLogic.GetTranslatedText("TSearchSessionForm.VerifyButton");
			createInLabel.Content = ToLogic.GetTranslatedText("TSearchSessionForm.CurrentSessions");
			nameLabel.Content = ToLogic.GetTranslatedText("TSearchSessionForm.Label1");
			descLabel.Content = ToLogic.GetTranslatedText("TSearchSessionForm.Label3");

			createInTreeView = new X1TreeView(false);
			createInTreeView.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(HandleSelectionChanged);
			createInTreeView.PreviewMouseDoubleClick += new MouseButtonEventHandler(HandleMouseDoubleClick);
			createInGrid.Children.Add(createInTreeView);
			
			X1TreeViewNode rootNode = createInTreeView.RootNode.AddChild();
			rootNode.Caption = ToLogic.GetTranslatedText("ALL_SESSIONS");
			rootNode.ImageIndex = X1TreeView.FolderImageIndex;
			// Returns one more than the highest number found after the default name, e.g. logs
			// named with the default name plus 3 and plus 7 give 8.
			defSessionId = AddNodesChildren(rootNode);
			rootNode.Expand(true);
			rootNode.IsSelected = true;

			// While a session runs, OK becomes a stop button and both boxes are shown empty and
			// read-only.
			if (AuditLog.IsRunning())
			{
				okButton.Content = ToLogic.GetTranslatedText("TSearchSessionForm.StopSession");
				descTextBox.IsReadOnly = true;
				descTextBox.Background = System.Windows.Media.Brushes.Transparent;
				descTextBox.Text = "";
				nameTextBox.IsReadOnly = true;
				nameTextBox.Background = System.Windows.Media.Brushes.Transparent;
				nameTextBox.Text = "";
			}

			nameTextBox.TabIndex = 0;
			descTextBox.TabIndex = 1;
			createInTreeView.TabIndex = 2;
			okButton.TabIndex = 3;
			cancelButton.TabIndex = 4;
			nameTextBox.Focus();
			nameTextBox.SelectAll();
			nameTextBox.MaxLength = 45;
		}

		private void HandleLoaded(object sender, RoutedEventArgs e)
		{
			Utils.RemoveMinMaxButtons(this);
		}
		protected void HandleMouseDoubleClick(object sender, RoutedEventArgs e)
		{
			openSelectedItem();
		}

		private void openButton_Click(object sender, RoutedEventArgs e)
		{
			openSelectedItem();
		}
		
		private void openSelectedItem()
		{
			try
			{
				// The first child of the tree's root is the all-sessions node; selecting it opens
				// the session folder, while a session node opens its .log file with the shell.
				if (createInTreeView.RootNode.GetFirstChild().IsSelected)
				{
					System.Diagnostics.Process.Start(sessionDir);
				}
				else
				{
					X1TreeViewNode selNode = (X1TreeViewNode)createInTreeView.SelectedItem;
					if (selNode != null && selNode.DataObject != null)
					{
						System.Diagnostics.Process.Start(sessionDir + (string)selNode.DataObject);
					}
				}
			}
			catch (System.Exception e)
			{
				Utils.X1MessageDlg(e.Message, ToLogic.GetTranslatedText("IDS_3001"), MB_ICONERROR);
			}
		}

		protected virtual void HandleSelectionChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			X1TreeViewNode selNode = (X1TreeViewNode)createInTreeView.SelectedItem;
			// A node with no file name attached is the all-sessions node, meaning a new session.
			// The name gets the default name and next number, unless the change came from typing
			// in the name box. The description gets back what was last typed.
			if (selNode == null || selNode.DataObject == null)
			{
				if (!AuditLog.IsRunning())
				{
					okButton.Content = ToLogic.GetTranslatedText("TSearchSessionForm.OkayButton");
					if (!changingText)
						nameTextBox.Text = defSessionName + defSessionId;
					descTextBox.IsReadOnly = false;
					descTextBox.Background = System.Windows.Media.Brushes.White;
					descTextBox.Text = defSessionDesc;
				}
				else
				{
					descTextBox.Text = "";
					nameTextBox.Text = "";
				}
			}
			else
			{
				if (!AuditLog.IsRunning())
				{
					okButton.Content = ToLogic.GetTranslatedText("TSearchSessionForm.ResumeButton");
				}
				string name, desc, date, id;
				name = "";
				desc = "";
				date = "";
				id = "";
				// Only the name and description read from the log are shown; the description is
				// read-only for an existing session.
				AuditLog.GetProperties(sessionDir + (string)selNode.DataObject, ref id, ref name, ref desc, ref date);
				nameTextBox.Text = name;
				descTextBox.IsReadOnly = true;
				descTextBox.Background = Brushes.Transparent;
				descTextBox.Text = desc; 
			}
		}

		private void HandleOkButtonClick(object sender, RoutedEventArgs e)
		{
			if (AuditLog.IsRunning())
			{
				// After stopping, the tree is rebuilt because the listing leaves out the running
				// log, so the finished log only appears now.
				AuditLog.Stop(true);

				// Refresh
				X1TreeViewNode rootNode = createInTreeView.RootNode.GetFirstChild();
				rootNode.DeleteChildren();
				defSessionId = AddNodesChildren(rootNode);
				// Clearing then setting the selection makes it change even when the root was
				// already selected, so the selection handler runs and refills the boxes.
				rootNode.IsSelected = false;
				rootNode.IsSelected = true;
				rootNode.Expand(true);
				
				descTextBox.IsReadOnly = false;
				descTextBox.Background = System.Windows.Media.Brushes.White;
				nameTextBox.IsReadOnly = false;
				nameTextBox.Background = System.Windows.Media.Brushes.White;
			}
			else
			{
				string sessionName = nameTextBox.Text.Trim();
				// An empty or invalid name is refused with a message listing the characters; focus
				// returns to the name box and the dialog stays open.
				if (sessionName == "" || !ToLogic.IsValidSourceName(sessionName))
				{
					Utils.X1MessageDlg(ToLogic.GetTranslatedText("IDS_1140") + "\r\n\r\n\\ / : * ? \" < > | && ( ) [ ] { }\r\n\r\n" +
						ToLogic.GetTranslatedText("IDS_1141") + " \".\".",
						ToLogic.GetTranslatedText("IDS_3002"), MB_ICONINFORMATION);
					nameTextBox.Focus();
					return;
				}
				// Logs to the folder under the session's name plus .log, then closes the dialog
				// with a true result.
				AuditLog.Start(sessionDir + sessionName + ".log", sessionName, descTextBox.Text.Trim());
				DialogResult = true;
			}
		}

		private int AddNodesChildren(X1TreeViewNode parentNode)
		{
			int maxid = 0;
			if (System.IO.Directory.Exists(sessionDir))
			{
				System.IO.DirectoryInfo info = new System.IO.DirectoryInfo(sessionDir);

				string name;
				int id;
				string sessionName;
				string desc;
				string date;
				string id2;
				X1TreeViewNode node;
				foreach (System.IO.FileInfo file in info.GetFiles("*.log"))
				{
					// Skips the log currently being written, so it is never listed or counted
					// while running.
					if (!AuditLog.IsRunning() || !AuditLog.CurrentFilePath.Equals(sessionDir + file.Name))
					{
						name = System.IO.Path.GetFileNameWithoutExtension(file.Name);
						// Case-insensitive prefix match on the default name followed by an
						// integer; the file counts toward the next number even if its properties
						// can't be read below.
						if (name.Length > defSessionName.Length && name.ToLowerInvariant().IndexOf(defSessionName.ToLowerInvariant()) == 0 &&
							int.TryParse(name.Substring(defSessionName.Length), out id) && id > maxid)
						{
							maxid = id;
						}

						sessionName = desc = date = id2 = "";
						if (AuditLog.GetProperties(sessionDir + file.Name, ref id2, ref sessionName, ref desc, ref date))
						{
							node = parentNode.AddChild();
							node.Caption = sessionName + " - " + date;
							node.ImageIndex = sessionIconIndex;
							// Stores the bare file name; the other handlers prepend sessionDir to
							// it.
							node.DataObject = file.Name;
						}
					}
				}
			}
			// A missing or empty folder gives 1.
			return maxid + 1;
		}

		/// <summary>
		/// Static, so shared by every instance of the dialog; it is set while the name handler runs
		/// so the selection change it causes leaves the typed name alone.
		/// </summary>
		private static bool changingText = false;

		private void HandleNameTextBoxTextChanged(object sender, TextChangedEventArgs e)
		{
			if (changingText)
				return;

			changingText = true;
			try
			{
				// The null checks let this run before the tree exists, since the constructor
				// creates the tree only after InitializeComponent.
				if(okButton != null && !AuditLog.IsRunning())
					okButton.IsEnabled = nameTextBox.Text.Trim() != "";
				if(createInTreeView != null)
				{
					string name = nameTextBox.Text.Trim();
					string name2;
					foreach(X1TreeViewNode node in createInTreeView.AllNodesList)
					{
						if(node.DataObject != null)
						{
							name2 = System.IO.Path.GetFileNameWithoutExtension((string)node.DataObject);
							// An exact, case-sensitive match of the trimmed text with a log's base
							// name selects that node; with no match the all-sessions node is
							// selected.
							if(name2 == name)
							{
								node.IsSelected = true;
								return;
							}
						}
					}
					createInTreeView.RootNode.GetFirstChild().IsSelected = true;
				}
			}
			finally
			{
				changingText = false;
			}
		}

		private void HandleDescTextBoxTextChanged(object sender, TextChangedEventArgs e)
		{
			// Only text typed for a new session is remembered, so returning to the all-sessions
			// node restores it.
			if (!descTextBox.IsReadOnly)
				defSessionDesc = descTextBox.Text;
		}

		private void verifyButton_Click(object sender, RoutedEventArgs e)
		{
			string filter = ToLogic.GetTranslatedText("TSearchSessionForm.X1_SEARCH_LOG_FILE") + "|*.log";
			string fileName;
			if (Utils.ShowOpenDialog("", filter, "", sessionDir, false, out fileName))
			{
				string reason = "";
				string msg;
				// On a failed check, any reason given is appended to the warning message.
				if (AuditLog.VerifyLogId(fileName, ref reason))
				{
					// Match
					msg = ToLogic.GetTranslatedText("TSearchSessionForm.HashIDMatch1") + Utils.SafeGetFileName(fileName) + ' ' + ToLogic.GetTranslatedText("TSearchSessionForm.HashIDMatch2");
					Utils.X1MessageDlg(msg, ToLogic.GetTranslatedText("IDS_3002"), MB_ICONINFORMATION);
				}
				else
				{
					// No Match
					msg = ToLogic.GetTranslatedText("TSearchSessionForm.HashIDMatch1") + Utils.SafeGetFileName(fileName) + ' ' + ToLogic.GetTranslatedText("TSearchSessionForm.HashIDMatch3");
					if (reason != null && reason.Length > 0)
						msg += ' ' + reason;
					Utils.X1MessageDlg(msg, ToLogic.GetTranslatedText("IDS_3000"), MB_ICONWARNING);
				}
			}
		}

	}
}
