/*
 * Lets the user pick a database file, either from a directory tree listed per server through
 * ToLogic or through a file dialog, and returns the chosen server and path. ShowLotusBrowseDialog
 * creates the single instance in the static dlg field, optionally pre-adds a server and shows the
 * window. On Loaded the logic layer is asked to start browsing, and SetLotusBrowseServers later
 * fills the server list, stops the spinner and lists the root directory once. Folders are listed
 * lazily on first expansion. Selecting a node writes its path into the file box, which the OK
 * handler uses to decide which server to open against.
 */
using OUTSIDEXLib;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using DALLATIX;

namespace DALLATIX
{
    public partial class LotusBrowseDialog : Window
    {
        /// <summary>
        /// Current instance; SetLotusBrowseServers ignores calls while it is null.
        /// </summary>
        static LotusBrowseDialog dlg = null;
        /// <summary>
        /// Makes only the first server list trigger the initial directory listing; reset to true on
        /// each Loaded.
        /// </summary>
        static bool dirTreeNeedsFirstFill = true;

        /// <summary>
        /// Passed to CanvasSpinner together with ratio and the spinner canvases.
        /// </summary>
        private const double spinSpeed = 0.85;
        private X1TreeView dirTreeView;
        private CanvasSpinner canvasSpinner;
        private static int imageIndexStore;
        private static int imageIndexFolderClosed;
        private static int imageIndexFolderOpen;
        /// <summary>
        /// Passed by reference to StartSpinnerAnimation, which can update it.
        /// </summary>
        private bool isSpinnerInitialized;
        private double ratio = 2;

        /// <summary>
        /// Registers the store, closed-folder and open-folder icons. The OK handler's comparison
        /// with imageIndexStore depends on this having run.
        /// </summary>
        public static void InitIconLists()
        {
	        imageIndexStore = X1TreeView.AddCustomIconToIconLists("lotus0.bmp");
	        imageIndexFolderClosed = X1TreeView.AddCustomIconToIconLists("lotus1.bmp");
	        imageIndexFolderOpen = X1TreeView.AddCustomIconToIconLists("lotus2.bmp");
        }

        /// <summary>
        /// The spinner starts at once, and the server label shows loading text until
        /// SetLotusBrowseServers replaces it.
        /// </summary>
        public LotusBrowseDialog()
        {
            InitializeComponent();
            Title = ToLogic.GetTranslatedText("TLotusBrowseDialog.TLotusBrowseDialog");
            serverLabel.Content = ToLogic.GetTranslatedText("LOADING_SERVERS");
            dirLabel.Content = ToLogic.GetTranslatedText("TLotusBrowseDialog.Label2");
	        refreshButton.Content = ToLogic.GetTranslatedText("TLotusBrowseDialog.BtRefresh");
            fileLabel.Content = ToLogic.GetTranslatedText("TLotusBrowseDialog.Label3");
	        browseButton.Content = ToLogic.GetTranslatedText("TLotusBrowseDialog.BtBrowse");
	        okButton.Content = ToLogic.GetTranslatedText("TLotusBrowseDialog.BtOpen");
            cancelButton.Content = ToLogic.GetTranslatedText("TLotusBrowseDialog.BtCancel");

            fileTextBox.Text = "";

            dirTreeView = new X1TreeView(false);
            dirTreeView.SelectedItemChanged += HandleDirSelectionChanged;
            dirGrid.Children.Add(dirTreeView);

            serverComboBox.TabIndex = 0;
            dirTreeView.TabIndex = 1;
            refreshButton.TabIndex = 2;
            fileTextBox.TabIndex = 3;
            browseButton.TabIndex = 4;
            okButton.TabIndex = 5;
            cancelButton.TabIndex = 6;
            serverComboBox.Focus();

            isSpinnerInitialized = false;
            this.canvasSpinner = new CanvasSpinner(this.ratio, spinSpeed, innerSpinnerCanvas, spinnerCanvas, spinner);
            this.canvasSpinner.StartSpinnerAnimation(ref this.isSpinnerInitialized);
        }

        /// <summary>
        /// Asks the logic layer to begin browsing and re-arms the one-time first directory fill.
        /// </summary>
        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            Utils.RemoveMinMaxButtons(this);
            ToLogic.StartLotusBrowse();
            dirTreeNeedsFirstFill = true;
        }

        /// <summary>
        /// Returns true after OK succeeds, with the selected server and the file box text; the
        /// translated local-source name comes back as an empty server. Every other outcome,
        /// including any exception, returns false with both outputs empty. A non-empty aServerIn is
        /// added as a combo item but not selected here.
        /// </summary>
        public static bool ShowLotusBrowseDialog(string aPort, string aServerIn, out string aServerOut, out string aPathOut, bool enableServerCombo)
        {
            aServerOut = "";
            aPathOut = "";
            dlg = new LotusBrowseDialog();
            try
            {
                if (!enableServerCombo)
                {
                    dlg.serverComboBox.IsEnabled = false;
                }
                
                if (aServerIn != "")
                {
                    ComboBoxItem item = new ComboBoxItem();
                    item.Content = aServerIn;
                    dlg.serverComboBox.Items.Add(item);
                }
                    
                if (Utils.X1ShowDialog(dlg))
                {
                    aServerOut = dlg.ServerComboBoxText;
                    if (aServerOut.ToLowerInvariant() == ToLogic.GetTranslatedText("SOURCE_LOCAL").ToLowerInvariant())
                    {
                        aServerOut = "";
                    }
                    aPathOut = dlg.fileTextBox.Text;
                    return true;
                }
            }
            catch (Exception)
            {
                // eat this error
            }
            finally
            {
	            // dispose window frame, if needed
	            dlg = null;
            }
            return false;
        }

        /// <summary>
        /// Adds each newline-separated server as a combo item and selects the first one added when
        /// the combo was empty before. If aServerIn was pre-added, it holds index 0 and no new item
        /// is selected. Then stops the spinner, sets the final label and lists the root directory
        /// the first time only.
        /// </summary>
        public static void SetLotusBrowseServers(string servers)
        {
            if (dlg != null)
            {
                string[] serversArray = Utils.NewlineSplit(servers);
                for (int i = 0; i < serversArray.Length; i++)
                {
                    ComboBoxItem item = new ComboBoxItem();
                    item.Content = serversArray[i];
                    int index = dlg.serverComboBox.Items.Add(item);
                    if (index == 0)
                    {
                        dlg.serverComboBox.SelectedIndex = index;
                    }
                }

                dlg.StopSpinnerAnimation();
                dlg.serverLabel.Content = ToLogic.GetTranslatedText("TLotusBrowseDialog.Label1");

                if (dirTreeNeedsFirstFill)
                {
                    dlg.ListDir(null);
                    dirTreeNeedsFirstFill = false;
                }
            }
        }

        public void StopSpinnerAnimation()
        {
            this.canvasSpinner.StopSpinnerAnimation();
        }

        /// <summary>
        /// With an empty tree and an empty file box, this acts as Refresh. With a filled tree and
        /// either an empty box or a selected folder, the click is ignored without a message.
        /// Otherwise the database is opened, and a failure shows an error, with a separate message
        /// for a local file whose extension is not .nsf.
        /// </summary>
        private void HandleOkButtonClick(object sender, RoutedEventArgs e)
        {
            if (dirTreeView.Items.Count == 0 && fileTextBox.Text == "")
            {
                // initial folder list not filled and no db file, so treat as a click of the refresh button
                ListDir(null);
                return;
            }

            // A selected node that is not the root and lacks the store icon is a folder, which
            // cannot be opened.
            if (dirTreeView.Items.Count > 0 && (fileTextBox.Text == "" || (dirTreeView.SelectedNode != null && dirTreeView.SelectedNode != dirTreeView.RootNode && dirTreeView.SelectedNode.ImageIndex != imageIndexStore)))
            {
                // perhaps a bad file name or no folder selected
                return;
            }

            // The combo's server is used only while the box still holds the selected node's path;
            // a typed or browsed path is opened with an empty server.
            string selectedServer = ""; // local first, unless valid local is not found
            if (fileTextBox.Text.Equals(GetPath(dirTreeView.SelectedNode)))
            {
                selectedServer = ServerComboBoxText;
            }
            if (OpenDatabase(selectedServer, fileTextBox.Text))
            {
                this.DialogResult = true;
            }
            else if (ServerComboBoxText == "" || ServerComboBoxText.ToLowerInvariant() == ToLogic.GetTranslatedText("SOURCE_LOCAL").ToLowerInvariant())
            {
                // check if local file is to blame for failure
                if (Path.GetExtension(fileTextBox.Text) != ".nsf")
                {
                    Utils.X1MessageDlg(ToLogic.GetTranslatedText("INVALID_DATABASE_FILE"), ToLogic.GetTranslatedText("IDS_3001"), Utils.MB_ICONERROR);
                }
                else
                {
                    Utils.X1MessageDlg(ToLogic.GetTranslatedText("INVALID_DATABASE_OPEN"), ToLogic.GetTranslatedText("IDS_3001"), Utils.MB_ICONERROR);
                }
            }
            else
            {
                // report problem
                Utils.X1MessageDlg(ToLogic.GetTranslatedText("INVALID_DATABASE_OPEN"), ToLogic.GetTranslatedText("IDS_3001"), Utils.MB_ICONERROR);
            }
        }

        private bool OpenDatabase(string pServer, string pDbName)
        {
            return ToLogic.LotusBrowseOpenDatabase(pServer, pDbName);
        }

        /// <summary>
        /// Clears the tree and file box, then calls the OK handler. With both now empty it takes
        /// the refresh branch and lists the new server's root directory.
        /// </summary>
        private void HandleServerComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // invalidate form elements
            dirTreeView.Items.Clear();
            fileTextBox.Text = "";

            // reload directories
            if (serverComboBox.SelectedIndex >= 0)
            {
                // perform a click of the ok button
                HandleOkButtonClick(null, null);
            }
        }

        private string GetPath(X1TreeViewNode node)
        {
            string path = "";
            while (node != null && node != dirTreeView.RootNode)
            {
                // get the caption from this node
                string caption = node.Caption;
                int start = caption.IndexOf('[');
                if (start >= 0)
                {
                    caption = caption.Substring(start + 1, caption.Length - start - 1);
                    start = caption.IndexOf(']');
                    if (start >= 0)
                        caption = caption.Substring(0, start);
                }
                // add to full path
                path = caption + '\\' + path;
                // get next ancestor and go around loop
                node = node.ParentNode;
            }
            // Drops the trailing backslash left by the first part added.
            if (path != "" && path[path.Length - 1] == '\\') // remove last backslash
                path = path.Substring(0, path.Length - 1);
            return path;
        }

        /// <summary>
        /// Lists the directory for parentNode as its children; null clears the tree and lists the
        /// root. The first find call passes the server and path, and later calls pass empty strings
        /// to continue the same listing until nothing more is found.
        /// </summary>
        private void ListDir(X1TreeViewNode parentNode)
        {
            if (parentNode == null)
            {
                dirTreeView.Items.Clear();
                parentNode = dirTreeView.RootNode;
            }
            string path = GetPath(parentNode);

            // use find file names to list from path
            bool isFolder;
            string fileName;
            string fileInfo;
            bool found = ToLogic.LotusBrowseDirectoryFind(ServerComboBoxText, path, out isFolder, out fileName, out fileInfo);
            while (found)
            {
                // add node to tree
                X1TreeViewNode node = parentNode.AddChild();
                if (isFolder)
                {
                    node.Caption = fileName;
                    node.ImageIndex = imageIndexFolderClosed;
                    // A non-null DataObject marks the folder as not yet listed. The blank child
                    // makes it expandable until HandleNodeExpanded replaces it.
                    node.DataObject = 1; // add a dummy child for lazy fill
                    node.AddChild();
                    node.Expanded += HandleNodeExpanded;
                    node.Collapsed += HandleNodeCollapsed;
                }
                else
                {
                    // GetPath reduces this "info [name]" caption back to the name.
                    node.Caption = fileInfo + " [" + fileName + "]";
                    node.ImageIndex = imageIndexStore;
                }

                found = ToLogic.LotusBrowseDirectoryFind("", "", out isFolder, out fileName, out fileInfo);
            }
        }

        /// <summary>
        /// Keeps the file box equal to the selected node's path, which is the equality the OK
        /// handler checks.
        /// </summary>
        private void HandleDirSelectionChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            X1TreeViewNode node = dirTreeView.SelectedNode;
            fileTextBox.Text = GetPath(node);
        }

        /// <summary>
        /// On a folder's first expansion, drops the placeholder, clears the flag so the folder is
        /// listed only once, and lists its contents. The open icon is shown only if the folder then
        /// has children, so an empty folder keeps the closed icon.
        /// </summary>
        private void HandleNodeExpanded(object sender, RoutedEventArgs e)
        {
            // find node
            X1TreeViewNode node = (X1TreeViewNode)sender;
            if (node == null || node == dirTreeView.RootNode)
                return;

            // populate this node's child dirs lazily
            if (node.DataObject != null)
            {
                node.DeleteChildren();
                node.DataObject = null;
                ListDir(node);
            }

            // update folder image to reflect that it is open
            if (node.NumChildren != 0)
            {
                node.ImageIndex = imageIndexFolderOpen;
            }
        }

        private void HandleNodeCollapsed(object sender, RoutedEventArgs e)
        {
            // find node
            X1TreeViewNode node = (X1TreeViewNode)sender;
            if (node == null || node == dirTreeView.RootNode)
                return;

            // update folder image to reflect that it is collapsed
            node.ImageIndex = imageIndexFolderClosed;
        }

        /// <summary>
        /// A chosen file replaces the box text. Since it then differs from the selected node's
        /// path, OK opens it with an empty server.
        /// </summary>
        private void HandleBrowseButtonClick(object sender, RoutedEventArgs e)
        {
            string newPath;
            if (Utils.ShowOpenDialog("", ToLogic.GetTranslatedText("FILTER_NOTES"), "", "", false, out newPath))
            {
                fileTextBox.Text = newPath;
            }
        }

        private void HandleRefreshButtonClick(object sender, RoutedEventArgs e)
        {
            ListDir(null);
        }

        /// <summary>
        /// Content of the selected item, or empty when nothing is selected.
        /// </summary>
        private string ServerComboBoxText
        {
            get
            {
                ComboBoxItem item = (ComboBoxItem)serverComboBox.SelectedItem;
                if (item != null)
                    return (string)item.Content;
                return "";
            }
        }
    }
}
