/*
 * Shows a modal dialog in which the user picks how deeply each folder in a tree is scanned (none,
 * names only, content or all content) and sets a maximum scan size. A node's scan state is held
 * only in its tree image index, so the IsNodeState_ and SetNodeState_ helpers read and write that
 * index. A folder either inherits its parent's state or carries a user override, and a grayed
 * image marks a folder with differing descendants. ToLogic builds the tree through the static
 * callbacks, which reach the one open dialog through the static dlg field. Nodes are filled lazily
 * behind placeholder children and a polling timer, OK commits through ToLogic, and ReleaseDialog
 * frees per-node data afterwards.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace DALLATIX
{
    /// <summary>
    /// Interaction logic for FileScannerOptionsDialog.xaml
    /// </summary>

#pragma warning disable CS0219, CS0414

    public partial class FileScannerOptionsDialog : Window
    {
        /// <summary>
        /// Scan-state codes passed to and from ToLogic and stored in the radio buttons' Tag.
        /// fiLocked arrives only through SetFileTreeNodeState, and fiDefault resolves in
        /// SetNodeState to content or to the parent's state.
        /// </summary>
        const int fiDefault = 0;
        const int fiNoIndex = 1;
        const int fiNameOnlyIndex = 2;
        const int fiContentIndex = 3;
        const int fiLocked = 4;
        const int fiAllContentIndex = 5;

        /// <summary>
        /// Built in code rather than in XAML and hosted in folderGrid by the constructor; every
        /// node state is read from and written to its nodes.
        /// </summary>
        X1TreeView folderTreeView;
        /// <summary>
        /// Holds the maximum scan size in the unit chosen in multiplierComboBox;
        /// HandleOkButtonClick clamps it to 1..2048 on commit.
        /// </summary>
        RangeTextBox maxScanRangeTextBox;

        /// <summary>
        /// Set from ShowFileTreeForm; when true, HandleLoaded opens the whitelist dialog as soon as
        /// this dialog appears.
        /// </summary>
        bool showWhiteList;
        /// <summary>
        /// Read-only flags from ToLogic.FileTreeOnFormCreate. IsNodeState_ReadOnly picks one per
        /// node by its path kind, and generalIsReadOnly disables the size and filter controls, so
        /// OK commits with the size left at 0.
        /// </summary>
        bool localIsReadOnly;
        bool networkIsReadOnly;
        bool externalIsReadOnly;
        bool generalIsReadOnly;
        /// <summary>
        /// Mode strings from ToLogic ("Hidden", "Disabled", "Market" or "Enabled") that decide how
        /// the add and remove buttons for each path kind appear. "Market" turns the network add
        /// click into a message and the external add click into no action.
        /// </summary>
        string networkMarket;
        string externalMarket;

        /// <summary>
        /// Polls ToLogic every 300 ms while it reports pending tree work; every starter checks
        /// IsEnabled first, so a running timer is not restarted.
        /// </summary>
        System.Windows.Threading.DispatcherTimer lazyFillTimer;

        /// <summary>
        /// Set while UpdateRightPane checks a radio button, so HandleRadioButtonClick does not
        /// treat that as a user choice and change the node again.
        /// </summary>
        bool ignoreRadioEvents;

        /// <summary>
        /// Image indices registered by InitIconLists, one for each combination of state, inherited
        /// or user, and active or grayed, plus one for locked. Several share a bitmap, and the
        /// state helpers tell states apart only by comparing these indices, so they rely on each
        /// registration returning a distinct index. Until InitIconLists runs they are all 0, and
        /// every state test would match.
        /// </summary>
        static int imageIndexNoContent_Inherited;
        static int imageIndexContent_Inherited;
        static int imageIndexAllContent_Inherited;
        static int imageIndexNone_Inherited;
        static int imageIndexNoContent_User;
        static int imageIndexContent_User;
        static int imageIndexAllContent_User;
        static int imageIndexNone_User;
        static int imageIndexNoContent_InheritedGrayed;
        static int imageIndexContent_InheritedGrayed;
        static int imageIndexAllContent_InheritedGrayed;
        static int imageIndexNone_InheritedGrayed;
        static int imageIndexNoContent_UserGrayed;
        static int imageIndexContent_UserGrayed;
        static int imageIndexAllContent_UserGrayed;
        static int imageIndexNone_UserGrayed;
        static int imageIndexNone_Locked;

        /// <summary>
        /// Must run before the dialog is shown, because node states cannot be told apart until
        /// these indices are set.
        /// </summary>
        public static void InitIconLists()
        {
            imageIndexNoContent_Inherited = X1TreeView.AddCustomIconToIconLists("chkpartial1.bmp");
            imageIndexContent_Inherited = X1TreeView.AddCustomIconToIconLists("chkpartial2.bmp");
            imageIndexAllContent_Inherited = X1TreeView.AddCustomIconToIconLists("chkfull.bmp");
            imageIndexNone_Inherited = X1TreeView.AddCustomIconToIconLists("chkempty.bmp");
            imageIndexNoContent_User = X1TreeView.AddCustomIconToIconLists("chkpartial1.bmp");
            imageIndexContent_User = X1TreeView.AddCustomIconToIconLists("chkpartial2.bmp");
            imageIndexAllContent_User = X1TreeView.AddCustomIconToIconLists("chkfull.bmp");
            imageIndexNone_User = X1TreeView.AddCustomIconToIconLists("chkempty.bmp");
            imageIndexNoContent_InheritedGrayed = X1TreeView.AddCustomIconToIconLists("chkmixed.bmp");
            imageIndexContent_InheritedGrayed = X1TreeView.AddCustomIconToIconLists("chkmixed.bmp");
            imageIndexAllContent_InheritedGrayed = X1TreeView.AddCustomIconToIconLists("chkmixed.bmp");
            imageIndexNone_InheritedGrayed = X1TreeView.AddCustomIconToIconLists("chkmixed.bmp");
            imageIndexNoContent_UserGrayed = X1TreeView.AddCustomIconToIconLists("chkmixed.bmp");
            imageIndexContent_UserGrayed = X1TreeView.AddCustomIconToIconLists("chkmixed.bmp");
            imageIndexAllContent_UserGrayed = X1TreeView.AddCustomIconToIconLists("chkmixed.bmp");
            imageIndexNone_UserGrayed = X1TreeView.AddCustomIconToIconLists("chkmixed.bmp");
            // The locked image shares the names-only bitmap, but IsNodeState_None counts it as no
            // indexing.
            imageIndexNone_Locked = X1TreeView.AddCustomIconToIconLists("chkpartial1.bmp");
        }

        private FileScannerOptionsDialog(bool autoShowWhiteList)
        {
            // InitializeComponent must run first so that the XAML-named controls exist before
            // their text is set below.
            InitializeComponent();

            // All visible text comes from ToLogic's translation table, looked up by key.
            Title = ToLogic.GetTranslatedText("TFileTreeForm.TFileTreeForm");
            folderLabel.Content = ToLogic.GetTranslatedText("TFileTreeForm.Label3");
            addButton.Content = ToLogic.GetTranslatedText("TFileTreeForm.NetworkPathAddButton2");
            removeButton.Content = ToLogic.GetTranslatedText("TFileTreeForm.NetworkPathRemoveButton2");
            addExternalButton.Content = ToLogic.GetTranslatedText("TFileTreeForm.NetworkPathAddButton3");
            removeExternalButton.Content = ToLogic.GetTranslatedText("TFileTreeForm.NetworkPathRemoveButton3");
            optionsLabel.Content = ToLogic.GetTranslatedText("TFileTreeForm.Label1");
            allContentTextBlock.Text = ToLogic.GetTranslatedText("TFileTreeForm.AllContentLabel");
            contentTextBlock.Text = ToLogic.GetTranslatedText("TFileTreeForm.ContentLabel2");
            noContentTextBlock.Text = ToLogic.GetTranslatedText("TFileTreeForm.NoContentLabel");
            noneTextBlock.Text = ToLogic.GetTranslatedText("TFileTreeForm.NoneLabel");
            overrideWarningTextBlock.Text = ToLogic.GetTranslatedText("TFileTreeForm.OverrideWarningLabel");
            contentOptionsGroupBox.Header = ToLogic.GetTranslatedText("TFileTreeForm.ContentOptionsGroupBox");
            whiteListButton.Content = ToLogic.GetTranslatedText("TFileTreeForm.WhitelistButton");
            maxFileSizeTextBlock.Text = ToLogic.GetTranslatedText("TFileTreeForm.MaxFileSizeLabel") + "\r\n" + ToLogic.GetTranslatedText("TFileTreeForm.Label2");
            okButton.Content = ToLogic.GetTranslatedText("TFileTreeForm.OKButton");
            cancelButton.Content = ToLogic.GetTranslatedText("TFileTreeForm.CancelButton");
            preferIFilterCheckBox.Content = "";
            useIFilterIfNotBuiltinCheckBox.Content = "";
            currentFolderTextBox.Text = "";
            ((ComboBoxItem)multiplierComboBox.Items[0]).Content = ToLogic.GetTranslatedText("TFileTreeForm.Kilobytes");
            ((ComboBoxItem)multiplierComboBox.Items[1]).Content = ToLogic.GetTranslatedText("TFileTreeForm.Megabytes");

            // The selection handler keeps the right pane and the remove buttons in step with the
            // chosen folder.
            folderTreeView = new X1TreeView(false);
            folderTreeView.SelectedItemChanged += HandleFolderSelectionChanged;
            folderGrid.Children.Add(folderTreeView);

            // Range 1 to 2048 with a default of 25; HandleLoaded replaces the default with the
            // stored value.
            maxScanRangeTextBox = new RangeTextBox();
            maxScanRangeTextBox.MinValue = 1;
            maxScanRangeTextBox.MaxValue = 2048;
            maxScanRangeTextBox.Increment = 10;
            maxScanRangeTextBox.Value = 25;
            maxScanGrid.Children.Add(maxScanRangeTextBox);

            // Explicit tab order across code-created and XAML controls, tree first; for the range
            // box it is the inner TextBox that carries the index.
            folderTreeView.TabIndex = 0;
            addButton.TabIndex = 1;
            removeButton.TabIndex = 2;
            addExternalButton.TabIndex = 3;
            removeExternalButton.TabIndex = 4;
            allContentRadioButton.TabIndex = 5;
            contentRadioButton.TabIndex = 6;
            noContentRadioButton.TabIndex = 7;
            noneRadioButton.TabIndex = 8;
            whiteListButton.TabIndex = 9;
            maxScanRangeTextBox.TextBox.TabIndex = 10;
            multiplierComboBox.TabIndex = 11;
            okButton.TabIndex = 12;
            cancelButton.TabIndex = 13;

            // Created stopped. HandleLoaded, node expansion, a network reset and the add dialogs
            // start it when ToLogic reports pending work.
            lazyFillTimer = new System.Windows.Threading.DispatcherTimer();
            lazyFillTimer.IsEnabled = false;
            lazyFillTimer.Interval = TimeSpan.FromMilliseconds(300);
            lazyFillTimer.Tick += HandleLazyFillTimer;

            showWhiteList = autoShowWhiteList;

            // External paths reuse the local read-only flag.
            ToLogic.FileTreeOnFormCreate(out localIsReadOnly, out networkIsReadOnly, out generalIsReadOnly,
                                                    out networkMarket, out externalMarket);
            externalIsReadOnly = localIsReadOnly;
            ignoreRadioEvents = false;

            // Any string other than these four leaves the network buttons as the XAML declared
            // them. In "Enabled" mode they follow networkIsReadOnly, and UpdateRemoveButtons later
            // recomputes removeButton from the selection.
            if (networkMarket == "Hidden")
            {
                addButton.Visibility = Visibility.Hidden;
                removeButton.Visibility = Visibility.Hidden;
            }
            else if (networkMarket == "Disabled")
            {
                addButton.IsEnabled = false;
                removeButton.IsEnabled = false;
            }
            else if (networkMarket == "Market")
            {
                addButton.IsEnabled = true;
                removeButton.IsEnabled = true;
            }
            else if (networkMarket == "Enabled")
            {
                addButton.IsEnabled = !networkIsReadOnly;
                removeButton.IsEnabled = !networkIsReadOnly;
            }

            // The same four modes apply to the external buttons, with "Enabled" following
            // externalIsReadOnly.
            if (externalMarket == "Hidden")
            {
                addExternalButton.Visibility = Visibility.Hidden;
                removeExternalButton.Visibility = Visibility.Hidden;
            }
            else if (externalMarket == "Disabled")
            {
                addExternalButton.IsEnabled = false;
                removeExternalButton.IsEnabled = false;
            }
            else if (externalMarket == "Market")
            {
                addExternalButton.IsEnabled = true;
                removeExternalButton.IsEnabled = true;
            }
            else if (externalMarket == "Enabled")
            {
                addExternalButton.IsEnabled = !externalIsReadOnly;
                removeExternalButton.IsEnabled = !externalIsReadOnly;
            }

            // HandleOkButtonClick skips reading these controls when generalIsReadOnly is set.
            maxScanRangeTextBox.IsEnabled = !generalIsReadOnly;
            multiplierComboBox.IsEnabled = !generalIsReadOnly;
            preferIFilterCheckBox.IsEnabled = !generalIsReadOnly;
            useIFilterIfNotBuiltinCheckBox.IsEnabled = !generalIsReadOnly;
        }

        void HandleLoaded(object sender, RoutedEventArgs e)
        {
            // Runs on the Loaded event, once the window exists, so its title-bar buttons can be
            // changed.
            Utils.RemoveMinMaxButtons(this);

            uint maxScan;
            int numUnindexed;
            bool preferIFilterOverBuiltin, useIFilterIfNotBuiltinParser;
            // FileTreeOnFormShow returns the stored settings and whether ToLogic has tree work
            // pending, which decides if the timer starts.
            bool startLazyFillTimer = ToLogic.FileTreeOnFormShow(out maxScan, out numUnindexed,
                                            out preferIFilterOverBuiltin, out useIFilterIfNotBuiltinParser);
            if (startLazyFillTimer && !lazyFillTimer.IsEnabled)
            {
                lazyFillTimer.Start();
            }

            // 2097152 is 2048 × 1024, so any value up to it still fits the box's 2048 limit after
            // one shift by 10. Larger values are shifted by 20 and shown with the second
            // multiplier: 5242880 becomes 5, while 102400 becomes 100 with the first multiplier.
            if (maxScan > 2097152)
            {
                multiplierComboBox.SelectedIndex = 1;
                maxScan >>= 10;
            }
            else
            {
                multiplierComboBox.SelectedIndex = 0;
            }
            maxScanRangeTextBox.Value = maxScan >> 10;

            preferIFilterCheckBox.IsChecked = preferIFilterOverBuiltin;
            useIFilterIfNotBuiltinCheckBox.IsChecked = useIFilterIfNotBuiltinParser;

            // The legend images beside the radio buttons use the user-state indices, so they match
            // the icons in the tree.
            X1TreeView.SetImageSource(allContentImage, imageIndexAllContent_User);
            X1TreeView.SetImageSource(contentImage, imageIndexContent_User);
            X1TreeView.SetImageSource(noContentImage, imageIndexNoContent_User);
            X1TreeView.SetImageSource(noneImage, imageIndexNone_User);
            X1TreeView.SetImageSource(starImage, imageIndexContent_InheritedGrayed);

            // Tags map each radio button to the state code that HandleRadioButtonClick passes to
            // UserSetNodeState.
            noneRadioButton.Tag = fiNoIndex;
            noContentRadioButton.Tag = fiNameOnlyIndex;
            contentRadioButton.Tag = fiContentIndex;
            allContentRadioButton.Tag = fiAllContentIndex;

            // Selects the first top-level folder, if there is one, so the right pane opens on a
            // real node.
            if (folderTreeView.RootNode.NumChildren > 0)
            {
                X1TreeViewNode node = folderTreeView.RootNode.GetFirstChild();
                folderTreeView.SetFocusedNode(node);
            }
            UpdateRightPane();

            // Hidden once the pane is filled; their checked values are still passed to
            // FileTreeCommitChanges on OK.
            preferIFilterCheckBox.Visibility = Visibility.Hidden;
            useIFilterIfNotBuiltinCheckBox.Visibility = Visibility.Hidden;

            // The handler reads neither argument, so null is passed for both.
            if (showWhiteList)
            {
                HandleWhiteListButtonClick(null, null);
            }

            folderTreeView.Focus();
        }

        /// <summary>
        /// The single open dialog, through which the static callbacks reach the tree.
        /// ShowFileTreeForm sets it and ReleaseDialog clears it, and the callbacks need it to be
        /// set.
        /// </summary>
        private static FileScannerOptionsDialog dlg = null;

        /// <summary>
        /// Returns the result of Utils.X1ShowDialog; the finally block releases node data even when
        /// showing the dialog throws.
        /// </summary>
        public static bool ShowFileTreeForm(bool autoShowWhiteList)
        {
            dlg = new FileScannerOptionsDialog(autoShowWhiteList);
            try
            {
                return Utils.X1ShowDialog(dlg);
            }
            finally
            {
                ReleaseDialog();
            }
        }

        /// <summary>
        /// Calls FileTreeReleaseNodeData once with IntPtr.Zero, then once for each node's data
        /// pointer, skipping zero and the placeholder marker set by SetHasChildren. Each node
        /// handle is freed too. dlg is cleared last because the loop reads its tree.
        /// </summary>
        private static void ReleaseDialog()
        {
            ToLogic.FileTreeReleaseNodeData(IntPtr.Zero);
            IntPtr dataObject;
            foreach (X1TreeViewNode node in dlg.folderTreeView.AllNodesList)
            {
                dataObject = (IntPtr)node.DataObject;
                if (dataObject != IntPtr.Zero && dataObject != dlg.dummy)
                {
                    ToLogic.FileTreeReleaseNodeData(dataObject);
                }
                node.FreeHandle();
            }
            dlg = null;
        }

        /// <summary>
        /// Callback through which ToLogic builds the tree. A zero handle, or one that
        /// NodeFromHandle resolves to null, adds a top-level folder under the root. The new node
        /// gets the image-click and expand handlers, holds ToLogic's data pointer and starts with a
        /// placeholder child so it can be expanded. Its handle is returned for later callbacks.
        /// </summary>
        public static IntPtr AddFileTreeObject(IntPtr nodeHandle, string nodeText, IntPtr nodeData)
        {
            X1TreeViewNode parentNode;
            if (nodeHandle == IntPtr.Zero)
                parentNode = null;
            else
                parentNode = X1TreeViewNode.NodeFromHandle(nodeHandle);
            if (parentNode == null)
                parentNode = dlg.folderTreeView.RootNode;

            X1TreeViewNode node = parentNode.AddChild();
            node.Img.MouseLeftButtonDown += new MouseButtonEventHandler(dlg.HandleImageMouseLeftButtonDown);
            node.Expanded += new RoutedEventHandler(dlg.HandleNodeExpanded);
            node.Caption = nodeText;
            node.DataObject = nodeData;
            SetHasChildren(node, true);
            return node.Handle;
        }

        /// <summary>
        /// Lets ToLogic set a node's state under the same rules as a user choice, but without
        /// UserSetNodeState's prompt or index update.
        /// </summary>
        public static void SetFileTreeNodeState(IntPtr nodeHandle, int state, bool overrideChildState)
        {
            X1TreeViewNode node = X1TreeViewNode.NodeFromHandle(nodeHandle);
            dlg.SetNodeState(node, state, overrideChildState);
        }

        public static IntPtr GetFileTreeNodeData(IntPtr nodeHandle)
        {
            X1TreeViewNode node = X1TreeViewNode.NodeFromHandle(nodeHandle);
            return (IntPtr)node.DataObject;
        }

        public static void SetFileTreeNodeHasChildren(IntPtr nodeHandle, bool hasChildren)
        {
            X1TreeViewNode node = X1TreeViewNode.NodeFromHandle(nodeHandle);
            SetHasChildren(node, hasChildren);
        }

        /// <summary>
        /// A node with no children gets one placeholder child marked with dummy, which makes it
        /// expandable before its real children are known. Clearing deletes children only when the
        /// single child is that placeholder, so real children are never removed here.
        /// </summary>
        static void SetHasChildren(X1TreeViewNode node, bool hasChildren)
        {
            if (hasChildren)
            {
                if (node.NumChildren == 0)
                {
                    X1TreeViewNode child = node.AddChild();
                    child.DataObject = dlg.dummy;
                }
            }
            else if (dlg.IsDummyParent(node))
            {
                node.DeleteChildren();
            }
        }

        /// <summary>
        /// Marks placeholder children. It must not equal any data pointer ToLogic supplies, since
        /// IsDummy and ReleaseDialog tell placeholders apart by this value alone.
        /// </summary>
        IntPtr dummy = (IntPtr)1;

        bool IsDummy(X1TreeViewNode node)
        {
            return (IntPtr)node.DataObject == dummy;
        }

        /// <summary>
        /// True only for a node whose sole child is the placeholder, that is, a node not yet
        /// filled.
        /// </summary>
        bool IsDummyParent(X1TreeViewNode node)
        {
            return node.NumChildren == 1 && IsDummy(node.GetFirstChild());
        }

        /// <summary>
        /// The handler receives the Image, so the node is found by scanning every node for it.
        /// Locked and read-only nodes ignore clicks. Otherwise a click cycles names only → content
        /// → all content → none → names only, applied through UserSetNodeState before the pane is
        /// refreshed.
        /// </summary>
        void HandleImageMouseLeftButtonDown(object sender, MouseEventArgs args)
        {
            Image img = (Image)sender;
            X1TreeViewNode node = null;
            foreach (X1TreeViewNode n in folderTreeView.AllNodesList)
            {
                if (n.Img.Equals(img))
                {
                    node = n;
                    break;
                }
            }
            if (node == null)
            {
                return;
            }
            if (IsNodeState_Locked(node) || IsNodeState_ReadOnly(node))
            {
                return;
            }

            int newState;
            if (IsNodeState_NoContent(node))
            {
                newState = fiContentIndex;
            }
            else if (IsNodeState_Content(node))
            {
                newState = fiAllContentIndex;
            }
            else if (IsNodeState_AllContent(node))
            {
                newState = fiNoIndex;
            }
            else if (IsNodeState_None(node))
            {
                newState = fiNameOnlyIndex;
            }
            else
            {
                return;
            }

            UserSetNodeState(node, newState);
            UpdateRightPane();
        }

        /// <summary>
        /// Only top-level nodes are offered to FileTreeHandleNetworkExpand, along with whether
        /// their children are still unloaded. When it returns true, the updated hasChildren adds or
        /// clears the placeholder. A node still holding only its placeholder then loses it and is
        /// passed to FileTreeLazyFill, and the timer starts when that returns true.
        /// </summary>
        void HandleNodeExpanded(object sender, RoutedEventArgs e)
        {
            X1TreeViewNode node = (X1TreeViewNode)sender;
            if (node == null || node == folderTreeView.RootNode)
            {
                return;
            }

            if (node.Level == 0)
            {
                bool hasChildren = node.NumChildren > 0;
                if (ToLogic.FileTreeHandleNetworkExpand(
                                    (IntPtr)node.DataObject,
                                    ref hasChildren,
                                    IsDummyParent(node) || node.GetFirstChild() == null))
                {
                    SetHasChildren(node, hasChildren);
                }
            }

            if (IsDummyParent(node))
            {
                node.DeleteChildren();
                if (ToLogic.FileTreeLazyFill(node.Handle, (IntPtr)node.DataObject))
                {
                    if (!lazyFillTimer.IsEnabled)
                        lazyFillTimer.Start();
                }
            }
        }

        /// <summary>
        /// Each state test matches the active and grayed images of both the inherited and the user
        /// form; the root never has a state.
        /// </summary>
        bool IsNodeState_NoContent(X1TreeViewNode node)
        {
            if (node == null || node == folderTreeView.RootNode)
            {
                return false;
            }
            return (node.ImageIndex == imageIndexNoContent_Inherited ||
                        node.ImageIndex == imageIndexNoContent_InheritedGrayed ||
                        node.ImageIndex == imageIndexNoContent_User ||
                        node.ImageIndex == imageIndexNoContent_UserGrayed);
        }

        bool IsNodeState_Content(X1TreeViewNode node)
        {
            if (node == null || node == folderTreeView.RootNode)
            {
                return false;
            }
            return (node.ImageIndex == imageIndexContent_Inherited ||
                        node.ImageIndex == imageIndexContent_InheritedGrayed ||
                        node.ImageIndex == imageIndexContent_User ||
                        node.ImageIndex == imageIndexContent_UserGrayed);
        }

        bool IsNodeState_AllContent(X1TreeViewNode node)
        {
            if (node == null || node == folderTreeView.RootNode)
            {
                return false;
            }
            return (node.ImageIndex == imageIndexAllContent_Inherited ||
                        node.ImageIndex == imageIndexAllContent_InheritedGrayed ||
                        node.ImageIndex == imageIndexAllContent_User ||
                        node.ImageIndex == imageIndexAllContent_UserGrayed);
        }

        bool IsNodeState_None(X1TreeViewNode node)
        {
            if (node == null || node == folderTreeView.RootNode)
            {
                return false;
            }
            // None also matches the locked image, so a locked node reads as no indexing.
            return (node.ImageIndex == imageIndexNone_Inherited ||
                        node.ImageIndex == imageIndexNone_InheritedGrayed ||
                        node.ImageIndex == imageIndexNone_User ||
                        node.ImageIndex == imageIndexNone_UserGrayed ||
                        node.ImageIndex == imageIndexNone_Locked);
        }

        /// <summary>
        /// Inherited and User split the same states by origin; the locked image belongs to neither,
        /// so a locked node counts as neither.
        /// </summary>
        bool IsNodeState_Inherited(X1TreeViewNode node)
        {
            if (node == null || node == folderTreeView.RootNode)
            {
                return false;
            }
            return (node.ImageIndex == imageIndexNoContent_Inherited ||
                        node.ImageIndex == imageIndexContent_Inherited ||
                        node.ImageIndex == imageIndexAllContent_Inherited ||
                        node.ImageIndex == imageIndexNone_Inherited ||
                        node.ImageIndex == imageIndexNoContent_InheritedGrayed ||
                        node.ImageIndex == imageIndexContent_InheritedGrayed ||
                        node.ImageIndex == imageIndexAllContent_InheritedGrayed ||
                        node.ImageIndex == imageIndexNone_InheritedGrayed);
        }

        bool IsNodeState_User(X1TreeViewNode node)
        {
            if (node == null || node == folderTreeView.RootNode)
            {
                return false;
            }
            return (node.ImageIndex == imageIndexNoContent_User ||
                        node.ImageIndex == imageIndexContent_User ||
                        node.ImageIndex == imageIndexAllContent_User ||
                        node.ImageIndex == imageIndexNone_User ||
                        node.ImageIndex == imageIndexNoContent_UserGrayed ||
                        node.ImageIndex == imageIndexContent_UserGrayed ||
                        node.ImageIndex == imageIndexAllContent_UserGrayed ||
                        node.ImageIndex == imageIndexNone_UserGrayed);
        }

        bool IsNodeState_Grayed(X1TreeViewNode node)
        {
            if (node == null || node == folderTreeView.RootNode)
            {
                return false;
            }
            return (node.ImageIndex == imageIndexNoContent_InheritedGrayed ||
                        node.ImageIndex == imageIndexContent_InheritedGrayed ||
                        node.ImageIndex == imageIndexAllContent_InheritedGrayed ||
                        node.ImageIndex == imageIndexNone_InheritedGrayed ||
                        node.ImageIndex == imageIndexNoContent_UserGrayed ||
                        node.ImageIndex == imageIndexContent_UserGrayed ||
                        node.ImageIndex == imageIndexAllContent_UserGrayed ||
                        node.ImageIndex == imageIndexNone_UserGrayed);
        }

        /// <summary>
        /// Unlike the other tests, this one does not exclude the root.
        /// </summary>
        bool IsNodeState_Locked(X1TreeViewNode node)
        {
            return node != null && node.ImageIndex == imageIndexNone_Locked;
        }

        /// <summary>
        /// When all three path kinds are read-only the answer is true without asking ToLogic.
        /// Otherwise the node's path kind picks the flag, checking network first, then external,
        /// then local.
        /// </summary>
        bool IsNodeState_ReadOnly(X1TreeViewNode node)
        {
            if (node == null || node == folderTreeView.RootNode)
            {
                return false;
            }
            if ((networkIsReadOnly && externalIsReadOnly && localIsReadOnly))
            {
                return true;
            }
            if (ToLogic.IsFileTreeNodePathNetwork((IntPtr)node.DataObject))
            {
                return networkIsReadOnly;
            }
            if (ToLogic.IsFileTreeNodePathExternal((IntPtr)node.DataObject))
            {
                return externalIsReadOnly;
            }
            return localIsReadOnly;
        }

        /// <summary>
        /// Swaps an active image for its grayed twin, keeping state and origin, and leaves grayed
        /// or locked images alone. SetNodeState_Active is the exact reverse.
        /// </summary>
        void SetNodeState_Greyed(X1TreeViewNode node)
        {
            if (node == null || node == folderTreeView.RootNode)
            {
                return;
            }
            if (node.ImageIndex == imageIndexNoContent_Inherited)
                node.ImageIndex = imageIndexNoContent_InheritedGrayed;
            else if (node.ImageIndex == imageIndexContent_Inherited)
                node.ImageIndex = imageIndexContent_InheritedGrayed;
            else if (node.ImageIndex == imageIndexAllContent_Inherited)
                node.ImageIndex = imageIndexAllContent_InheritedGrayed;
            else if (node.ImageIndex == imageIndexNone_Inherited)
                node.ImageIndex = imageIndexNone_InheritedGrayed;
            else if (node.ImageIndex == imageIndexNoContent_User)
                node.ImageIndex = imageIndexNoContent_UserGrayed;
            else if (node.ImageIndex == imageIndexContent_User)
                node.ImageIndex = imageIndexContent_UserGrayed;
            else if (node.ImageIndex == imageIndexAllContent_User)
                node.ImageIndex = imageIndexAllContent_UserGrayed;
            else if (node.ImageIndex == imageIndexNone_User)
                node.ImageIndex = imageIndexNone_UserGrayed;
        }

        void SetNodeState_Active(X1TreeViewNode node)
        {
            if (node == null || node == folderTreeView.RootNode)
            {
                return;
            }
            if (node.ImageIndex == imageIndexNoContent_InheritedGrayed)
                node.ImageIndex = imageIndexNoContent_Inherited;
            else if (node.ImageIndex == imageIndexContent_InheritedGrayed)
                node.ImageIndex = imageIndexContent_Inherited;
            else if (node.ImageIndex == imageIndexAllContent_InheritedGrayed)
                node.ImageIndex = imageIndexAllContent_Inherited;
            else if (node.ImageIndex == imageIndexNone_InheritedGrayed)
                node.ImageIndex = imageIndexNone_Inherited;
            else if (node.ImageIndex == imageIndexNoContent_UserGrayed)
                node.ImageIndex = imageIndexNoContent_User;
            else if (node.ImageIndex == imageIndexContent_UserGrayed)
                node.ImageIndex = imageIndexContent_User;
            else if (node.ImageIndex == imageIndexAllContent_UserGrayed)
                node.ImageIndex = imageIndexAllContent_User;
            else if (node.ImageIndex == imageIndexNone_UserGrayed)
                node.ImageIndex = imageIndexNone_User;
        }

        /// <summary>
        /// Walks from the parent up to the root, without including it, telling ToLogic that each
        /// ancestor now has a differing descendant. An ancestor is grayed only when ToLogic returns
        /// true. SetNodeNotDifferent reverses this and reactivates ancestors on true.
        /// </summary>
        void SetNodeDifferent(X1TreeViewNode node)
        {
            for (X1TreeViewNode n = node.ParentNode; n != null && n != folderTreeView.RootNode;
                                                                n = n.ParentNode)
            {
                if (ToLogic.SetFileTreeNodeDifferent(true, (IntPtr)n.DataObject))
                {
                    SetNodeState_Greyed(n);
                }
            }
        }

        void SetNodeNotDifferent(X1TreeViewNode node)
        {
            for (X1TreeViewNode n = node.ParentNode; n != null && n != folderTreeView.RootNode;
                                                                n = n.ParentNode)
            {
                if (ToLogic.SetFileTreeNodeDifferent(false, (IntPtr)n.DataObject))
                {
                    SetNodeState_Active(n);
                }
            }
        }

        /// <summary>
        /// Pushes a state down the subtree, skipping at once a node that holds only its
        /// placeholder. Without force only inherited children change, so user overrides and their
        /// whole subtrees are kept. With force every child becomes inherited. fiDefault maps to
        /// inherited content. Outside force, a child that ToLogic still reports as having differing
        /// descendants is grayed.
        /// </summary>
        void SetChildStates(X1TreeViewNode node, int state, bool force)
        {
            for (X1TreeViewNode child = node.GetFirstChild(); !IsDummyParent(node) && child != null;
                                child = node.GetNextChild(child))
            {
                if (force || IsNodeState_Inherited(child))
                {
                    if (state == fiDefault)
                        child.ImageIndex = imageIndexContent_Inherited;
                    else if (state == fiNoIndex)
                        child.ImageIndex = imageIndexNone_Inherited;
                    else if (state == fiNameOnlyIndex)
                        child.ImageIndex = imageIndexNoContent_Inherited;
                    else if (state == fiContentIndex)
                        child.ImageIndex = imageIndexContent_Inherited;
                    else if (state == fiAllContentIndex)
                        child.ImageIndex = imageIndexAllContent_Inherited;
                    if (!force && ToLogic.FileTreeNodeChildren((IntPtr)child.DataObject, false) > 0)
                    {
                        SetNodeState_Greyed(child);
                    }
                    SetChildStates(child, state, force);
                }
            }
            // After a forced pass, ToLogic is called with true for this node.
            if (force)
            {
                ToLogic.FileTreeNodeChildren((IntPtr)node.DataObject, true);
            }
        }

        /// <summary>
        /// Applies a state to one node and then to its subtree. The locked state returns at once
        /// and leaves children unchanged. Once the node's own image is set, it is grayed when
        /// children are kept and ToLogic reports differing descendants, and SetChildStates then
        /// passes the state down.
        /// </summary>
        void SetNodeState(X1TreeViewNode node, int state, bool overrideChildState)
        {
            if (state == fiLocked)
            {
                node.ImageIndex = imageIndexNone_Locked;
                return;
            }

            // Top-level nodes have no parent to inherit from: default and content map to inherited
            // content, the others to user overrides. For the node whose caption matches the
            // translated IDS_01 text, default and none map to inherited none and the rest to user
            // overrides.
            if (node.ParentNode == null || node.ParentNode == folderTreeView.RootNode)
            {
                if (state == fiDefault)
                    node.ImageIndex = imageIndexContent_Inherited;
                else if (state == fiNoIndex)
                    node.ImageIndex = imageIndexNone_User;
                else if (state == fiNameOnlyIndex)
                    node.ImageIndex = imageIndexNoContent_User;
                else if (state == fiContentIndex)
                    node.ImageIndex = imageIndexContent_Inherited;
                else if (state == fiAllContentIndex)
                    node.ImageIndex = imageIndexAllContent_User;
                if (node.Caption == ToLogic.GetTranslatedText("IDS_01"))
                {
                    if (state == fiDefault) node.ImageIndex = imageIndexNone_Inherited;
                    else if (state == fiNoIndex) node.ImageIndex = imageIndexNone_Inherited;
                    else if (state == fiNameOnlyIndex) node.ImageIndex = imageIndexNoContent_User;
                    else if (state == fiContentIndex) node.ImageIndex = imageIndexContent_User;
                    else if (state == fiAllContentIndex) node.ImageIndex = imageIndexAllContent_User;
                }
            }
            else if (state == fiDefault ||
                        (state == fiNoIndex && IsNodeState_None(node.ParentNode)) ||
                        (state == fiNameOnlyIndex && IsNodeState_NoContent(node.ParentNode)) ||
                        (state == fiContentIndex && IsNodeState_Content(node.ParentNode)) ||
                        (state == fiAllContentIndex && IsNodeState_AllContent(node.ParentNode)))
            {
                // Default, or the parent's own state, makes the node inherit. A former override
                // first clears the ancestors' differing mark, then the parent's state is copied in
                // inherited form, so a child under content ends as inherited content.
                if (IsNodeState_User(node))
                {
                    SetNodeNotDifferent(node);
                }
                if (IsNodeState_Locked(node.ParentNode)) node.ImageIndex = imageIndexNone_Locked;
                else if (IsNodeState_NoContent(node.ParentNode)) node.ImageIndex = imageIndexNoContent_Inherited;
                else if (IsNodeState_Content(node.ParentNode)) node.ImageIndex = imageIndexContent_Inherited;
                else if (IsNodeState_AllContent(node.ParentNode)) node.ImageIndex = imageIndexAllContent_Inherited;
                else if (IsNodeState_None(node.ParentNode)) node.ImageIndex = imageIndexNone_Inherited;
            }
            else
            {
                // Any other choice becomes a user override, and a node that was inherited first
                // marks its ancestors as differing.
                if (IsNodeState_Inherited(node))
                {
                    SetNodeDifferent(node);
                }
                if (state == fiNoIndex)
                    node.ImageIndex = imageIndexNone_User;
                else if (state == fiNameOnlyIndex)
                    node.ImageIndex = imageIndexNoContent_User;
                else if (state == fiContentIndex)
                    node.ImageIndex = imageIndexContent_User;
                else if (state == fiAllContentIndex)
                    node.ImageIndex = imageIndexAllContent_User;
            }

            // Keeping child overrides can leave differing descendants, so the node is grayed
            // whenever ToLogic counts any.
            if (!overrideChildState && ToLogic.FileTreeNodeChildren((IntPtr)node.DataObject, false) > 0)
            {
                SetNodeState_Greyed(node);
            }

            SetChildStates(node, state, overrideChildState);
        }

        /// <summary>
        /// Front end for user choices. A top-level network node not yet expanded is reset in
        /// ToLogic first, and the timer is started to fill it.
        /// </summary>
        void UserSetNodeState(X1TreeViewNode node, int newState)
        {
            bool forceChildren = false;
            bool isNetworkNode = (node.Level == 0 && ToLogic.IsFileTreeNodePathNetwork((IntPtr)node.DataObject));
            if (isNetworkNode && IsDummyParent(node))
            {
                ToLogic.FileTreeResetNetwork(node.Handle, (IntPtr)node.DataObject);
                if (!lazyFillTimer.IsEnabled)
                {
                    lazyFillTimer.Start();
                }
            }
            // Only asks when a descendant differs. Yes overwrites the descendants, No keeps their
            // overrides, and Cancel leaves everything unchanged.
            if (ToLogic.FileTreeNodeChildren((IntPtr)node.DataObject, false) > 0)
            {
                int reply = Utils.X1MessageDlg(
                    ToLogic.GetTranslatedText("IDS_02") +
                        ToLogic.GetTranslatedText("IDS_03"),
                    ToLogic.GetTranslatedText("IDS_3003"),
                    (uint)MessageBoxButton.YesNoCancel);
                // A reply other than these three leaves forceChildren false and goes on.
                if (reply == Utils.IDYES)
                    forceChildren = true;
                else if (reply == Utils.IDNO)
                    forceChildren = false;
                else if (reply == Utils.IDCANCEL)
                    return;
            }
            // The tree is updated first, then ToLogic records the choice, including whether the
            // node ended up inherited, as when a child picks its parent's state.
            SetNodeState(node, newState, forceChildren);
            ToLogic.FileTreeIndexListUpdate((IntPtr)node.DataObject,
                                            forceChildren, node.Level,
                                            IsNodeState_Inherited(node), newState);
        }

        /// <summary>
        /// Reads the state back from the image. None includes locked, and a node matching no image,
        /// such as the root, reports content.
        /// </summary>
        int GetNodeState(X1TreeViewNode node)
        {
            if (IsNodeState_NoContent(node))
                return fiNameOnlyIndex;
            if (IsNodeState_Content(node))
                return fiContentIndex;
            if (IsNodeState_AllContent(node))
                return fiAllContentIndex;
            if (IsNodeState_None(node))
                return fiNoIndex;
            return fiContentIndex;
        }

        /// <summary>
        /// The size is read only when general settings are editable, clamped to 1..2048 and
        /// multiplied by 1024 for the second multiplier, so 3 commits as 3072. Any exception from
        /// reading or committing is caught and ignored, and the dialog still closes with true.
        /// </summary>
        private void HandleOkButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                uint maxScan = 0;
                if (!generalIsReadOnly)
                {
                    maxScan = maxScanRangeTextBox.Value;
                    maxScan = Math.Max(maxScanRangeTextBox.MinValue, maxScan);
                    maxScan = Math.Min(maxScanRangeTextBox.MaxValue, maxScan);
                    if (multiplierComboBox.SelectedIndex == 1)
                        maxScan <<= 10;
                }
                ToLogic.FileTreeCommitChanges(generalIsReadOnly, maxScan,
                                        preferIFilterCheckBox.IsChecked == true,
                                        useIFilterIfNotBuiltinCheckBox.IsChecked == true);
            }
            catch
            {
            }
            this.DialogResult = true;
        }

        private void HandleWhiteListButtonClick(object sender, RoutedEventArgs e)
        {
            WhiteListDialog.ShowWhiteListForm();
        }

        /// <summary>
        /// In "Market" mode the add button only shows ToLogic's message. Otherwise a confirmed
        /// NetworkPathDialog starts the timer so ToLogic's pending tree work is polled.
        /// </summary>
        private void HandleAddButtonClick(object sender, RoutedEventArgs e)
        {
            if (networkMarket == "Market")
            {
                ToLogic.ShowNetworkMarketingMessage();
                return;
            }
            if (NetworkPathDialog.ShowNetworkPathDialog())
            {
                if (!lazyFillTimer.IsEnabled)
                    lazyFillTimer.Start();
            }
        }

        /// <summary>
        /// UpdateRemoveButtons enables this only for a top-level network folder. ToLogic is told
        /// first, with the node's level and caption, and then the node and its children leave the
        /// tree.
        /// </summary>
        private void HandleRemoveButtonClick(object sender, RoutedEventArgs e)
        {
            X1TreeViewNode node = folderTreeView.SelectedNode;
            if (node == null)
            {
                return;
            }
            ToLogic.FileTreeDeleteNode(node.Handle, node.Level, node.Caption);
            node.DeleteChildren();
            node.Delete();
        }

        /// <summary>
        /// In "Market" mode the click does nothing; otherwise a confirmed ExternalDrivesDialog
        /// starts the timer.
        /// </summary>
        private void HandleAddExternalButtonClick(object sender, RoutedEventArgs e)
        {
            if (externalMarket == "Market")
            {
                return;
            }
            if (ExternalDrivesDialog.ShowExternalDrivesDialog())
            {
                if (!lazyFillTimer.IsEnabled)
                    lazyFillTimer.Start();
            }
        }

        /// <summary>
        /// Enabled only for a top-level external folder; ToLogic gets the handle with level 0 and
        /// an empty caption.
        /// </summary>
        private void HandleRemoveExternalButtonClick(object sender, RoutedEventArgs e)
        {
            X1TreeViewNode node = folderTreeView.SelectedNode;
            if (node == null)
            {
                return;
            }
            ToLogic.FileTreeDeleteNode(node.Handle, 0, "");
            node.DeleteChildren();
            node.Delete();
        }

        /// <summary>
        /// Stopped before each call and restarted only while ToLogic returns true, so polling ends
        /// on the first false.
        /// </summary>
        void HandleLazyFillTimer(object Sender, EventArgs args)
        {
            lazyFillTimer.Stop();
            if (ToLogic.HandleFileTreeLazyFileTimer())
            {
                lazyFillTimer.Start();
            }
        }

        /// <summary>
        /// Toggles the path box and the radio buttons together; UpdateRightPane then narrows the
        /// radio buttons by the node's read-only state.
        /// </summary>
        void EnableRightPane(bool enabled)
        {
            currentFolderTextBox.IsEnabled = enabled;
            allContentRadioButton.IsEnabled = enabled;
            contentRadioButton.IsEnabled = enabled;
            noContentRadioButton.IsEnabled = enabled;
            noneRadioButton.IsEnabled = enabled;
        }

        /// <summary>
        /// The network remove button also needs networkIsReadOnly to be false; the external one
        /// depends on no read-only flag.
        /// </summary>
        void UpdateRemoveButtons()
        {
            X1TreeViewNode node = folderTreeView.SelectedNode;
            removeButton.IsEnabled = (!networkIsReadOnly && node != null && node.Level == 0 && ToLogic.IsFileTreeNodePathNetwork((IntPtr)node.DataObject));
            removeExternalButton.IsEnabled = (node != null && node.Level == 0 && ToLogic.IsFileTreeNodePathExternal((IntPtr)node.DataObject));
        }

        /// <summary>
        /// Clears the radio buttons, then shows the selected folder's path and state. With no
        /// selection the pane is disabled and left unchecked.
        /// </summary>
        void UpdateRightPane()
        {
            allContentRadioButton.IsChecked = false;
            contentRadioButton.IsChecked = false;
            noContentRadioButton.IsChecked = false;
            noneRadioButton.IsChecked = false;
            X1TreeViewNode node = folderTreeView.SelectedNode;
            if (node == null)
            {
                EnableRightPane(false);
                return;
            }

            EnableRightPane(true);
            string path = ToLogic.GetFileTreeNodePath((IntPtr)node.DataObject);
            int len = path.Length;
            // Paths longer than 30 characters keep their last 27 with "..." in front, so at most
            // 30 are shown; a 40-character path keeps characters 13 to 39.
            if (len > 30)
            {
                path = "..." + path.Substring(len - 27, 27);
            }
            currentFolderTextBox.Text = path;

            // Clearing the flag in finally means an exception cannot leave radio events ignored.
            ignoreRadioEvents = true;
            try
            {
                int state = GetNodeState(node);
                if (state == fiNameOnlyIndex)
                {
                    noContentRadioButton.IsChecked = true;
                }
                else if (state == fiContentIndex)
                {
                    contentRadioButton.IsChecked = true;
                }
                else if (state == fiAllContentIndex)
                {
                    allContentRadioButton.IsChecked = true;
                }
                else if (state == fiNoIndex)
                {
                    noneRadioButton.IsChecked = true;
                }
            }
            finally
            {
                ignoreRadioEvents = false;
            }

            // Radio buttons are disabled for read-only nodes, even though EnableRightPane enabled
            // them above.
            bool isEnabled = !IsNodeState_ReadOnly(node);
            allContentRadioButton.IsEnabled = isEnabled;
            contentRadioButton.IsEnabled = isEnabled;
            noContentRadioButton.IsEnabled = isEnabled;
            noneRadioButton.IsEnabled = isEnabled;
        }

        private void HandleFolderSelectionChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            UpdateRightPane();
            UpdateRemoveButtons();
        }

        /// <summary>
        /// The Tag holds the boxed state code set in HandleLoaded. The pane is refreshed
        /// afterwards, which also restores the old check if the user cancelled the prompt.
        /// </summary>
        private void HandleRadioButtonClick(object sender, RoutedEventArgs e)
        {
            if (ignoreRadioEvents)
            {
                return;
            }

            X1TreeViewNode node = folderTreeView.SelectedNode;
            if (node == null)
            {
                return;
            }

            int state = (int)((RadioButton)sender).Tag;
            UserSetNodeState(node, state);
            UpdateRightPane();
        }
    }

#pragma warning restore CS0219, CS0414
}
