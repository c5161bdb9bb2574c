/*
 * Shows a modal picker for a folder in a Notes database, with Move and Copy buttons (or a single
 * OK) and a box for naming a new folder. ShowLotusFolderChooser keeps the instance in the static
 * dlg field while it runs. This lets the static AddLotusFolderChooserObject and
 * AddDefaultFoldersNode reach the open tree. Custom folders go under a "Folders" node that is
 * moved to the bottom, and other folders go under the tree root. Selecting a node turns its chain
 * of captions into a backslash path in Folder. When the dialog closes, the caller gets Folder,
 * copyEmail and NewFolder, and every node's data and handle are released.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DALLATIX;

namespace DALLATIX
{
    /// <summary>
    /// Interaction logic for LotusChooseDialog.xaml
    /// </summary>
    public partial class LotusChooseDialog : Window
    {
        /// <summary>
        /// Built in code rather than XAML, and added into foldersGrid by the constructor.
        /// </summary>
        private X1TreeView folderTreeView;

        /// <summary>
        /// The instance being shown. It is set only while ShowLotusFolderChooser runs and is null
        /// at other times, so the static helpers that use it work only during that call.
        /// </summary>
        private static LotusChooseDialog dlg = null;
        /// <summary>
        /// IntPtr.Zero means no database was given. In that case HandleLoaded builds no tree and
        /// the New button does nothing.
        /// </summary>
        private IntPtr NotesDatabase;
        /// <summary>
        /// Path of the selected node. It is empty when the tree root or the Folders node is
        /// selected, and Inbox and JunkMail are rewritten into special forms.
        /// </summary>
        private string Folder;
        private bool copyEmail;
        private bool NewFolder;

        /// <summary>
        /// Parent of custom folders. It is null until HandleLoaded builds the tree.
        /// </summary>
        private X1TreeViewNode foldersRootNode = null;

        /// <summary>
        /// These icon indices also mark what kind of node each is: the store icon marks Inbox or
        /// junk, and the "other" icons disable Move and Copy. The comparisons below depend on
        /// InitIconLists having set them.
        /// </summary>
        private static int imageIndexStore;
        private static int imageIndexFolderClosed;
        private static int imageIndexFolderOpen;
        private static int imageIndexOtherFolderClosed;
        private static int imageIndexOtherFolderOpen;

        public static void InitIconLists()
        {
            imageIndexStore            = X1TreeView.AddCustomIconToIconLists("lotus0.bmp"); 
            imageIndexFolderClosed     = X1TreeView.AddCustomIconToIconLists("lotus1.bmp"); 
            imageIndexFolderOpen       = X1TreeView.AddCustomIconToIconLists("lotus2.bmp"); 
            imageIndexOtherFolderClosed = X1TreeView.AddCustomIconToIconLists("lotus3.bmp"); 
            imageIndexOtherFolderOpen  = X1TreeView.AddCustomIconToIconLists("lotus4.bmp"); 
        }

        public LotusChooseDialog(bool doShowMoveCopyButtons)
        {
            InitializeComponent();

            Title = ToLogic.GetTranslatedText("TLnChooseFolderDlg.TLnChooseFolderDlg");
            foldersLabel.Content = ToLogic.GetTranslatedText("TLnChooseFolderDlg.Label2");
            newButton.Content = ToLogic.GetTranslatedText("TLnChooseFolderDlg.BNewFolder");
            moveButton.Content = ToLogic.GetTranslatedText("TLnChooseFolderDlg.BMove");
            copyButton.Content = ToLogic.GetTranslatedText("TLnChooseFolderDlg.BCopy");
            cancelButton.Content = ToLogic.GetTranslatedText("TLnChooseFolderDlg.BtCancel");

            // In single-button mode the copy button becomes OK, so confirming always goes through
            // the copy handler and sets copyEmail to true.
            if (!doShowMoveCopyButtons)
            {
                moveButton.Visibility = Visibility.Hidden;
                copyButton.Content = ToLogic.GetTranslatedText("TLnChooseFolderDlg.BOK");
            }
            
            newTextBox.Text = "";

            folderTreeView = new X1TreeView(false);
            folderTreeView.SelectedItemChanged += HandleFoldersSelectionChanged;
            foldersGrid.Children.Add(folderTreeView);

            folderTreeView.TabIndex = 0;
            newTextBox.TabIndex = 1;
            newButton.TabIndex = 2;
            moveButton.TabIndex = 3;
            copyButton.TabIndex = 4;
            cancelButton.TabIndex = 5;

            NotesDatabase = IntPtr.Zero;
            Folder = "";
            copyEmail = false;
            NewFolder = false;

            folderTreeView.Focus();
        }

        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            Utils.RemoveMinMaxButtons(this);

            // The tree is filled only once the window has loaded and only if the caller supplied a
            // database.
            if (NotesDatabase != IntPtr.Zero)
            {
                AddDefaultFoldersNode();
                ToLogic.InitLotusFolderChooserSelectTree(NotesDatabase);
                // Runs after ToLogic has added its nodes, so the Folders node ends up below them.
                // The first root child is then expanded, focused and scrolled into view.
                foldersRootNode.MoveToBottom();

                if (folderTreeView.RootNode.NumChildren > 0)
                {
                    folderTreeView.RootNode.Expand(true);
                    var child = folderTreeView.RootNode.GetFirstChild();
                    folderTreeView.SetFocusedNode(child);
                    child.MakeVisible();
                }
            }
        }

        /// <summary>
        /// Returns true only when the window closes with DialogResult true, which is set by the
        /// move handler after its checks pass. The out values are empty or false on any other
        /// close. The finally block runs on every exit, exceptions included.
        /// </summary>
        public static bool ShowLotusFolderChooser(IntPtr aNotesDatabase, out string aFolder, out bool CopyEmail, out bool NewFolder, bool doShowMoveCopyButtons)
        {
            aFolder = "";
            CopyEmail = false;
            NewFolder = false;

            dlg = new LotusChooseDialog(doShowMoveCopyButtons);

            try
            {
                dlg.NotesDatabase = aNotesDatabase;

                if (Utils.X1ShowDialog(dlg))
                {
                    aFolder = dlg.Folder;
                    CopyEmail = dlg.copyEmail;
                    NewFolder = dlg.NewFolder;
                    return true;
                }
            }
            finally
            {
                // A non-zero DataObject came from ToLogic, either as data given to
                // AddLotusFolderChooserObject or as the handle from ValidateLotusFolder, so it is
                // handed back to ToLogic to dispose. The Folders node holds IntPtr.Zero and only
                // has its handle freed.
                foreach (X1TreeViewNode node in dlg.folderTreeView.AllNodesList)
                {
                    IntPtr tmp = (IntPtr)node.DataObject;
                    if (tmp != IntPtr.Zero)
                        ToLogic.SelectTreeDisposeNodeData(tmp);
                    
                    node.FreeHandle();
                }

                dlg = null;
            }

            return false;
        }

        private void AddDefaultFoldersNode()
        {
            // Reads handlers from dlg rather than this, so it relies on ShowLotusFolderChooser
            // having set dlg.
            foldersRootNode = folderTreeView.RootNode.AddChild();
            foldersRootNode.Caption = "Folders";
            foldersRootNode.DataObject = IntPtr.Zero;

            foldersRootNode.Expanded  += dlg.HandleNodeExpanded;
            foldersRootNode.Collapsed += dlg.HandleNodeCollapsed;
            foldersRootNode.ImageIndex = imageIndexOtherFolderClosed;
        }

        /// <summary>
        /// Places a node reported by ToLogic. A zero or unresolved parent handle falls back to the
        /// Folders node for custom folders or to the tree root otherwise. When child is false, the
        /// node becomes a sibling: it goes under the parent's parent, or under the same fallback if
        /// there is none. Example: a parent handle for "Projects" under the root with child false
        /// adds the node under the root, beside Projects.
        /// </summary>
        public static IntPtr AddLotusFolderChooserObject(IntPtr parent, string text, IntPtr data, bool child,
                                                      bool isInboxOrJunk, bool isRealEmailFolder, bool isCustomFolder)
        {
            X1TreeViewNode parentNode;

            if (parent != IntPtr.Zero)
            {
                parentNode = X1TreeViewNode.NodeFromHandle(parent);
            }
            else
            {
                parentNode = null;
            }

            if (parentNode == null)
            {
                parentNode = isCustomFolder ? dlg.foldersRootNode : dlg.folderTreeView.RootNode;
            }

            if (!child)
            {
                parentNode = parentNode.ParentNode;
                if (parentNode == null)
                {
                    parentNode = isCustomFolder ? dlg.foldersRootNode : dlg.folderTreeView.RootNode;
                }
            }

            X1TreeViewNode newNode = parentNode.AddChild();
            parentNode.MoveDown();
            newNode.Caption = text;
            newNode.DataObject = data;
            newNode.Expanded += dlg.HandleNodeExpanded;
            newNode.Collapsed += dlg.HandleNodeCollapsed;

            // The icon sets the node's kind. Inbox and junk get the store icon, which New refuses
            // as a parent. Real email folders get the normal folder icon. Anything else gets the
            // "other" icon, which disables Move and Copy.
            if (isInboxOrJunk)
            {
                newNode.ImageIndex = imageIndexStore;
            }
            else if (isRealEmailFolder)
            {
                newNode.ImageIndex = imageIndexFolderClosed;
            }
            else
            {
                newNode.ImageIndex = imageIndexOtherFolderClosed;
            }

            // The handle is returned so ToLogic can pass it back later as the parent of further
            // nodes.
            return newNode.Handle;
        }

        /// <summary>
        /// Walks up from the node, stopping before the tree root or the Folders node. When a
        /// caption contains '[', only the text after it, up to a ']', is used. Example: "Mail
        /// [Work]" under "Archive" gives "Work\", then "Archive\Work\", and the trailing backslash
        /// is trimmed to "Archive\Work". A '[' with no ']' keeps everything after the '['.
        /// </summary>
        private string GetPath(X1TreeViewNode node)
        {
            string path = "";
        
            while (node != null && node != folderTreeView.RootNode && node != foldersRootNode)
            {
                string s = node.Caption;
                int i = s.IndexOf('[');
                if (i >= 0)
                {
                    s = s.Substring(i + 1, s.Length - i - 1);
                    i = s.IndexOf(']');
                    if (i >= 0)
                        s = s.Substring(0, i);
                }
                path = s + '\\' + path;
                node = node.ParentNode;
            }

            if (path != "" && path[path.Length - 1] == '\\')
                    path = path.Substring(0, path.Length - 1);

            return path;
        }

        private void HandleFoldersSelectionChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            X1TreeViewNode node = folderTreeView.SelectedNode;
            Folder = GetPath(node);

            // Example: "Inbox" becomes "($Inbox)", and "JunkMail" becomes "($JunkMail)|JunkMail".
            // Nested paths are left unchanged.
            if (Folder == "Inbox")
                Folder = "($" + Folder + ")";
            else if (Folder == "JunkMail")
                Folder = "($" + Folder + ")|" + Folder;

            UpdateControls(node);
        }

        private void HandleMoveButtonClick(object sender, RoutedEventArgs e)
        {
            // An empty Folder means the tree root or the Folders node is selected, and neither can
            // be confirmed.
            if (folderTreeView.SelectedNode == null || Folder == "")
                return;

            // NewFolder is always replaced here by what ToLogic says about the selected node's
            // data, whatever the New button set before. Setting DialogResult closes the window.
            NewFolder = ToLogic.IsNewLotusFolder((IntPtr)folderTreeView.SelectedNode.DataObject);
            DialogResult = true;
        }

        private void HandleCopyButtonClick(object sender, RoutedEventArgs e)
        {
            // Reuses the move checks; only copyEmail differs.
            copyEmail = true;
            HandleMoveButtonClick(sender, e);
        }

        private void HandleNewButtonClick(object sender, RoutedEventArgs e)
        {
            if (NotesDatabase == IntPtr.Zero)
                return;

            string s = "";
            X1TreeViewNode parentNode = null;
            // Store-icon nodes (Inbox or junk) can't hold new folders. In that case, or when
            // nothing is selected, the name gets no prefix and the node is placed under the tree
            // root.
            if (folderTreeView.SelectedNode != null && folderTreeView.SelectedNode.ImageIndex != imageIndexStore)
            {
                parentNode = folderTreeView.SelectedNode;
                s = Folder + '\\';
            }
            
            if (newTextBox.Text != "")
            {
                IntPtr tmp;
                // A false result is reported as the name already existing. On success, tmp becomes
                // the node's data and is disposed in ShowLotusFolderChooser's finally block.
                if (!ToLogic.ValidateLotusFolder(NotesDatabase, newTextBox.Text, s, Folder, out tmp))
                {
                    Utils.X1MessageDlg(ToLogic.GetTranslatedText("AlreadyExists"), ToLogic.GetTranslatedText("IDS_3002"), Utils.MB_OK);
                    return;
                }
                else
                {
                    // With no usable selection, the new node goes under the tree root, not under
                    // the Folders node.
                    if (parentNode == null)
                        parentNode = folderTreeView.RootNode;

                    X1TreeViewNode newNode = parentNode.AddChild();
                    newNode.Caption = newTextBox.Text;
                    newNode.DataObject = tmp;
                    newNode.Expanded += HandleNodeExpanded;
                    newNode.Collapsed += HandleNodeCollapsed;
                    newNode.ImageIndex = imageIndexFolderClosed;
                    folderTreeView.SetFocusedNode(newNode);

                    NewFolder = true;
                }
            }
        }

        /// <summary>
        /// Only swaps the icon between closed and open. The tree root is skipped.
        /// </summary>
        private void HandleNodeExpanded(object sender, RoutedEventArgs e)
        {
            X1TreeViewNode node = (X1TreeViewNode)sender;
            if (node == null || node == folderTreeView.RootNode)
                return;
            
            UpdateIcons(node, true);
        }

        private void HandleNodeCollapsed(object sender, RoutedEventArgs e)
        {
            X1TreeViewNode node = (X1TreeViewNode)sender;
            if (node == null || node == folderTreeView.RootNode)
                return;

            UpdateIcons(node, false);
        }

        private void UpdateControls(X1TreeViewNode node)
        {
            // Move and Copy are disabled for the "other" kind, which includes the Folders node and
            // non-email folders. New is enabled only on the Folders node or inside its subtree.
            moveButton.IsEnabled = (node.ImageIndex != imageIndexOtherFolderClosed)
                                && (node.ImageIndex != imageIndexOtherFolderOpen);

            copyButton.IsEnabled = moveButton.IsEnabled;

            newButton.IsEnabled = node.HasAsParent(foldersRootNode) || node == foldersRootNode;
        }

        /// <summary>
        /// Keeps each node within its own icon pair, closed or open, and leaves store icons and
        /// unknown icons unchanged.
        /// </summary>
        private void UpdateIcons(X1TreeViewNode node, bool expanded)
        {
            if (node.ImageIndex == imageIndexFolderClosed || node.ImageIndex == imageIndexFolderOpen)
            {
                if (expanded)
                    node.ImageIndex = imageIndexFolderOpen;
                else
                    node.ImageIndex = imageIndexFolderClosed;
            }
            else if (node.ImageIndex == imageIndexOtherFolderClosed || node.ImageIndex == imageIndexOtherFolderOpen)
            {
                if (expanded)
                    node.ImageIndex = imageIndexOtherFolderOpen;
                else
                    node.ImageIndex = imageIndexOtherFolderClosed;
            }
        }
    }
}
