/*
 * Shows a tree of file types with check boxes plus a text box of custom extensions, and saves both
 * on OK unless setup reports read-only mode. ShowWhiteListForm keeps the single open dialog in the
 * static dlg. The static node methods work on that instance and expect to be called only while it
 * is set. They fill the tree through a running itemCount index that reuses existing nodes before
 * adding new ones. File-type icons are cached in a static list that outlives each dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace DALLATIX {
	public partial class WhiteListDialog: Window {

		/// <summary>
		/// Set only while ShowWhiteListForm runs; the static node methods and the button handlers
		/// dereference it.
		/// </summary>
		private static WhiteListDialog dlg;
		/// <summary>
		/// One entry per extension whose icon was added to the tree's icon lists, kept across
		/// dialog instances so each icon is added once.
		/// </summary>
		private static List<FileTypeIcon> fileTypeIcons;
		X1TreeView whiteListTreeView;
		private bool readOnlyMode;

		WhiteListDialog() {
			InitializeComponent();

			Title = ToLogic.GetTranslatedText("TWhiteListForm.TWhiteListForm");

			whiteListLabel.Content = ToLogic.GetTranslatedText("TWhiteListForm.Label1");
			// Ampersands are removed from the translated captions before use.
			selectAllButton.Content = ToLogic.GetTranslatedText("TWhiteListForm.SelectAllButton").Replace("&", "");
			deselectAllButton.Content = ToLogic.GetTranslatedText("TWhiteListForm.DeselectAllButton").Replace("&", "");
			resetButton.Content = ToLogic.GetTranslatedText("TWhiteListForm.ResetButton").Replace("&", "");
			customTextBlock.Text = ToLogic.GetTranslatedText("TWhiteListForm.Label3") + "\r\n" + ToLogic.GetTranslatedText("TWhiteListForm.Label4");
			changesTextBlock.Text = ToLogic.GetTranslatedText("TWhiteListForm.Label2");
			okButton.Content = ToLogic.GetTranslatedText("btnOK");
			cancelButton.Content = ToLogic.GetTranslatedText("btnCancel");

			whiteListTreeView = new X1TreeView(true);
			whiteListGrid.Children.Add(whiteListTreeView);

			whiteListTreeView.TabIndex = 0;
			selectAllButton.TabIndex = 1;
			deselectAllButton.TabIndex = 2;
			resetButton.TabIndex = 3;
			customTextBox.TabIndex = 4;
			okButton.TabIndex = 5;
			cancelButton.TabIndex = 6;

			if (fileTypeIcons == null) {
				fileTypeIcons = new List<FileTypeIcon>();
			}
			readOnlyMode = false;
			customTextBox.Text = "";
			whiteListTreeView.Focus();
		}

		void HandleLoaded(object sender, RoutedEventArgs e) {
			Utils.RemoveMinMaxButtons(this);

			string customText;
			// Loads the tree (false here, true from Reset) and returns the custom extension text
			// and whether the list may be changed; in read-only mode the edit buttons are disabled
			// and OK saves nothing.
			ToLogic.SetupWhiteListTree(false, out customText, out readOnlyMode);
			customTextBox.Text = customText;

			if (readOnlyMode) {
				selectAllButton.IsEnabled = false;
				deselectAllButton.IsEnabled = false;
				resetButton.IsEnabled = false;
				changesTextBlock.IsEnabled = false;
			}
		}

		void HandleOkButtonClick(object sender, RoutedEventArgs e) {
			if (!readOnlyMode) {
				// Any character with a code of 256 or more rejects the input, and the first such
				// character is selected so the user can see it.
				for (int i = 0; i < customTextBox.Text.Length; i++) {
					Char character = customTextBox.Text[i];
					if (Convert.ToInt32(character) >= 256) {
						Utils.X1MessageDlg(ToLogic.GetTranslatedText("UNSUPPORTED_EXTENSIONS"), ToLogic.GetTranslatedText("IDS_3001"), Utils.MB_OK + Utils.MB_ICONERROR);
						customTextBox.SelectionStart = i;
						customTextBox.SelectionLength = 1;
						customTextBox.Focus();
						return;
					}
				}

				// A node is saved as enabled only when fully checked; a partial check counts as
				// disabled.
				foreach (X1TreeViewNode node in dlg.whiteListTreeView.AllNodesList) {
					ToLogic.SetWhiteListNodeEnabled((IntPtr)node.DataObject, node.CheckState == X1TreeView.CHECK_STATE_FULL);
				}
				
				// Entries may be separated by commas or line breaks, and each is trimmed and given
				// a leading dot. Example: "txt, .doc\r\n\r\nPDF" gives ".txt,.doc,|,|,|,.PDF", the
				// replaces reduce this to ".txt,.doc,.PDF", and the saved text is
				// ".TXT\r\n.DOC\r\n.PDF".
				String[] extensions = customTextBox.Text.Split(',', '\r', '\n');
				for (int i = 0; i < extensions.Length; i++) {
					extensions[i] = extensions[i].Trim();
					// Empty pieces become "|" so the replaces below can drop them together with a
					// neighbouring comma.
					if (extensions[i] == "") {
						extensions[i] = "|";
					}
					else if (extensions[i][0] != '.') {
						extensions[i] = '.' + extensions[i];
					}
				}
				String customExtensions = string.Join(",", extensions);
				customExtensions = customExtensions.Replace("|,", "");
				customExtensions = customExtensions.Replace(",|", "");
				customExtensions = customExtensions.Replace("|", "");
				customExtensions = customExtensions.Replace(",", "\r\n");

				ToLogic.SaveWhiteList(customExtensions.ToUpperInvariant());
			}
			this.DialogResult = true;
		}

		public static bool ShowWhiteListForm() {
			// ReleaseDialog runs in finally, so tree handles are freed and dlg is cleared even if
			// showing the dialog throws.
			dlg = new WhiteListDialog();
			try {
				return Utils.X1ShowDialog(dlg);
			}
			finally {
				ReleaseDialog();
			}
		}

		private static void ReleaseDialog() {
			dlg.whiteListTreeView.FreeHandles();
			dlg = null;
		}

		/// <summary>
		/// Returns a zero handle and empty text when the node at index i has no parent or is
		/// top-level, with the root as its parent.
		/// </summary>
		public static void GetWhiteListNodeParent(int i, out IntPtr parentNodeHandle, out String parentNodeText) {
			X1TreeViewNode node = ((X1TreeViewNode)dlg.whiteListTreeView.AllNodesList[i]).ParentNode;
			if (node == null || node == dlg.whiteListTreeView.RootNode) {
				parentNodeHandle = IntPtr.Zero;
				parentNodeText = "";
				return;
			}
			parentNodeHandle = node.Handle;
			parentNodeText = node.Caption;
		}

		/// <summary>
		/// Reuses the node at itemCount if the tree already has one, otherwise adds a top-level
		/// node. Either way it becomes an unchecked group with no icon and no data, and itemCount
		/// moves on by one.
		/// </summary>
		public static IntPtr GetOrAddWhiteListParentNode(ref int itemCount, ref int checkCount, String nodeText) {
			X1TreeViewNode node;
			if (itemCount < dlg.whiteListTreeView.AllNodesList.Count) {
				node = (X1TreeViewNode) dlg.whiteListTreeView.AllNodesList[itemCount];
			}
			else {
				node = dlg.whiteListTreeView.RootNode.AddChild();
			}
			node.Caption = nodeText;
			itemCount++;

			node.ImageIndex = -1;
			node.CheckState = X1TreeView.CHECK_STATE_EMPTY;
			node.DataObject = IntPtr.Zero;
			node.UpdateCheckState();
			return node.Handle;
		}

		/// <summary>
		/// Reuses the node at itemCount or adds one under the given parent, under the root if the
		/// handle yields no node. Only new nodes get nodeText as caption; reused ones keep theirs.
		/// </summary>
		public static void SetupWhiteListChildNode(ref int itemCount, ref int checkCount, IntPtr parentNodeHandle, String nodeText, String extension, bool enabled, IntPtr data) {
			X1TreeViewNode parent = X1TreeViewNode.NodeFromHandle(parentNodeHandle);
			X1TreeViewNode node;
			if (itemCount < dlg.whiteListTreeView.AllNodesList.Count) {
				node = (X1TreeViewNode) dlg.whiteListTreeView.AllNodesList[itemCount];
			}
			else {
				if (parent == null) {
					node = dlg.whiteListTreeView.RootNode.AddChild();
				}
				else {
					node = parent.AddChild();
				}
				node.Caption = nodeText;
			}
			itemCount++;

			// An empty extension becomes "." and "txt" becomes ".txt", matching the cache key
			// format.
			if (extension == "" || extension[0] != '.') {
				extension = '.' + extension;
			}
			int iconIndex = -1;
			foreach (FileTypeIcon fti in fileTypeIcons) {
				if (fti.extension == extension) {
					iconIndex = fti.iconIndex;
					break;
				}
			}
			// A missing icon is loaded by IconHelper for a made-up file name with this extension,
			// such as "dummy.txt". If loading fails, nothing is cached, the node gets -1, and the
			// next call tries again.
			if (iconIndex == -1) {
				BitmapSource bitmap = IconHelper.LoadSmallFileIconAsBitmap("dummy" + extension);
				if (bitmap != null) {
					iconIndex = X1TreeView.AddCustomIconToIconLists(bitmap);
					fileTypeIcons.Add(new FileTypeIcon(extension, iconIndex));
				}
			}
			node.ImageIndex = iconIndex;
			if (enabled) {
				node.CheckState = X1TreeView.CHECK_STATE_FULL;
			}
			else {
				node.CheckState = X1TreeView.CHECK_STATE_EMPTY;
			}
			node.DataObject = data;
			
			// Refreshes the parent's check state after the child's state has changed.
			if (parent != null) {
				parent.UpdateCheckState();
			}
		}

		void HandleSelectAllButtonClick(object sender, RoutedEventArgs e) {
			foreach (X1TreeViewNode node in dlg.whiteListTreeView.AllNodesList) {
				node.CheckState = X1TreeView.CHECK_STATE_FULL;
			}
		}

		void HandleDeselectAllButtonClick(object sender, RoutedEventArgs e) {
			foreach (X1TreeViewNode node in dlg.whiteListTreeView.AllNodesList) {
				node.CheckState = X1TreeView.CHECK_STATE_EMPTY;
			}
		}

		/// <summary>
		/// Rebuilds the tree with the reset flag set; the returned custom text and read-only flag
		/// are not applied, so the custom box keeps its contents.
		/// </summary>
		void HandleResetButtonClick(object sender, RoutedEventArgs e) {
			string customText;
			bool ro;
			ToLogic.SetupWhiteListTree(true, out customText, out ro);
		}
	}

	/// <summary>
	/// Cache entry pairing an extension with its leading dot and its index in the tree's icon
	/// lists.
	/// </summary>
	class FileTypeIcon {
		public String extension;
		public int iconIndex;

		public FileTypeIcon(String e, int i) {
			extension = e;
			iconIndex = i;
		}
	}
}
