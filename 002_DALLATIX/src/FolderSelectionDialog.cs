/*
 * Shows a tree of folders whose icons act as check boxes, so the user can pick which folders to
 * include, and keeps that tree in step with the logic layer through ToLogic calls.
 * ShowSelectTreeForm and SaveFoldersLists each create one instance in the static dlg field and
 * call ToLogic.InitSelectTree. ShowSelectTreeForm also shows the dialog, then both may save
 * through ToLogic.SaveFoldersListsViaConduit, and both end in ReleaseDialog. The public static
 * members for adding nodes, reading and writing check states, lazy-fill placeholders and button
 * setup all work on that current dlg, so they only work while it exists. Icon clicks, Select All
 * and Deselect All change icon images and report leaf changes to the logic layer, which can veto
 * each change through a StateChanging event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DALLATIX;

namespace DALLATIX
{
    public partial class FolderSelectionDialog : Window
    {
        /// <summary>
        /// Check states as exchanged with the logic layer. StateIndexToImageIndex and
        /// ImageIndexToStateIndex translate them to and from the icon image indices registered in
        /// InitIconLists. stNoImageState stands for any node whose image is none of the three
        /// icons.
        /// </summary>
        const int stNoImageState  = 0;
        const int stUncheckedState = 1;
        const int stCheckedState = 2;
        const int stInactiveState = 4;

        /// <summary>
        /// Created in the constructor and added to folderGrid; every node's icon image doubles as
        /// its check box.
        /// </summary>
        private X1TreeView folderTreeView;
        /// <summary>
        /// Set once any node is given a lazy-fill placeholder; SelectTreeInited then passes false
        /// to Expand on the root.
        /// </summary>
        bool willLazyFill;
        /// <summary>
        /// Marker stored as the DataObject of placeholder children, which make a node expandable
        /// before its real children are loaded. IsDummy compares against it by value, and
        /// ReleaseDialog never passes it to SelectTreeDisposeNodeData.
        /// </summary>
        IntPtr dummy = new IntPtr(1);
        /// <summary>
        /// Image indices returned by X1TreeView.AddCustomIconToIconLists; they only hold the right
        /// values after InitIconLists has run.
        /// </summary>
        static int imageIndexUnchecked;
        static int imageIndexChecked;
        static int imageIndexInactive;

        /// <summary>
        /// Current dialog used by every static method. It is set at the start of ShowSelectTreeForm
        /// or SaveFoldersLists and cleared in ReleaseDialog.
        /// </summary>
        static FolderSelectionDialog dlg = null;

        /// <summary>
        /// Registers the three check icons. Run this before any state translation or node click,
        /// because the static indices stay unset until then.
        /// </summary>
        public static void InitIconLists()
        {
            imageIndexUnchecked = X1TreeView.AddCustomIconToIconLists("chkempty.bmp");
            imageIndexChecked = X1TreeView.AddCustomIconToIconLists("chkfull.bmp");
            imageIndexInactive = X1TreeView.AddCustomIconToIconLists("chkerror.bmp");
        }

        /// <summary>
        /// Private, so instances come only from the static entry points, which also assign dlg.
        /// </summary>
        private FolderSelectionDialog()
        {
            InitializeComponent();
	        Title = ToLogic.GetTranslatedText("TSelectTreeForm.TTreeViewForm");
	        folderLabel.Content = ToLogic.GetTranslatedText("TSelectTreeForm.SelectLabel");
	        selectAllButton.Content = ToLogic.GetTranslatedText("TSelectTreeForm.SelectAllButton");
	        deselectAllButton.Content = ToLogic.GetTranslatedText("TSelectTreeForm.DeselectAllButton");
	        addFoldersButton.Content = ToLogic.GetTranslatedText("TSelectTreeForm.AddFoldersButton");
	        removeFoldersButton.Content = ToLogic.GetTranslatedText("TSelectTreeForm.RemoveFoldersButton");
	        okButton.Content = ToLogic.GetTranslatedText("TSelectTreeForm.OKButton");
	        cancelButton.Content = ToLogic.GetTranslatedText("TSelectTreeForm.CancelButton");

            // The tree is built in code rather than markup, so its tab order is set here along
            // with the buttons.
            folderTreeView = new X1TreeView(false);
            folderGrid.Children.Add(folderTreeView);

            folderTreeView.TabIndex = 0;
            selectAllButton.TabIndex = 1;
            deselectAllButton.TabIndex = 2;
            addFoldersButton.TabIndex = 3;
            removeFoldersButton.TabIndex = 4;
            okButton.TabIndex = 5;
            cancelButton.TabIndex = 6;
            folderTreeView.Focus();

            willLazyFill = false;
        }

        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            Utils.RemoveMinMaxButtons(this);
        }

        /// <summary>
        /// Returns true only when the user confirms with OK, and the folder lists are then saved. A
        /// non-empty error from InitSelectTree is shown in an error box and gives false without
        /// showing the dialog. The finally block releases node data on every path, including
        /// exceptions.
        /// </summary>
        public static bool ShowSelectTreeForm(uint dbid, int incScanId)
        {
            dlg = new FolderSelectionDialog();

            try
            {
                // initialize the tree with some data
                string errorStr = ToLogic.InitSelectTree(dbid, incScanId);
                // An empty string means the tree was set up; any other text is the message to
                // show.
                if (errorStr != "")
                {
                    Utils.X1MessageDlg(errorStr, ToLogic.GetTranslatedText("IDS_3001"), Utils.MB_ICONERROR);
                    return false;
                }

                // show the dialog
                bool retValue = Utils.X1ShowDialog(dlg);

                // if the ok button was pressed, save the changes
                if (retValue)
                {
                    // Saves only after OK. On Cancel, HandleCancelButtonClick has already called
                    // SelectTreeClose(false) and nothing is saved here.
                    ToLogic.SaveFoldersListsViaConduit(dbid, incScanId);
                }

                return retValue;
            }
            finally
            {
	            ReleaseDialog();
            }
        }

        /// <summary>
        /// Builds the same tree without showing it and saves it at once, so the lists are stored
        /// with their current check states. An initialization error ends the call without a
        /// message.
        /// </summary>
        public static void SaveFoldersLists(uint dbid, int incScanId)
        {
            dlg = new FolderSelectionDialog();

            try
            {
                // initialize the tree with some data
                string errorStr = ToLogic.InitSelectTree(dbid, incScanId);
                if (errorStr != "")
                    return;

                // save changes
                ToLogic.SaveFoldersListsViaConduit(dbid, incScanId);
            }
            finally
            {
                ReleaseDialog();
            }
        }

        /// <summary>
        /// Walks every node and asks the logic layer to dispose the data pointer stored on it, then
        /// frees the node's handle. Zero pointers and the lazy-fill marker are skipped because they
        /// are not data handed in through AddSelectTreeObject. Clearing dlg afterwards makes
        /// GetSelectTreeNodeCount return 0 again.
        /// </summary>
        private static void ReleaseDialog()
        {
            IntPtr dataHandle;
            // free all pointers
            foreach (X1TreeViewNode x1tvNode in dlg.folderTreeView.AllNodesList)
            {
                dataHandle = (IntPtr)x1tvNode.DataObject;
                if (dataHandle != IntPtr.Zero &&
                    dataHandle != dlg.dummy)
                {
                    ToLogic.SelectTreeDisposeNodeData(dataHandle);
                }
                x1tvNode.FreeHandle();
            }
            // dispose window frame, if needed
            dlg = null;
        }

        /// <summary>
        /// Expands the root, passing false when any node awaits lazy filling. If there is a
        /// top-level node, the first one is focused and scrolled into view.
        /// </summary>
        public static void SelectTreeInited()
        {
            // prepare tree for selection
            dlg.folderTreeView.RootNode.Expand(!dlg.willLazyFill);
            if (dlg.folderTreeView.RootNode.NumChildren > 0)
            {
                X1TreeViewNode firstNode =  dlg.folderTreeView.RootNode.GetFirstChild();
                dlg.folderTreeView.SetFocusedNode(firstNode);
                firstNode.MakeVisible();
            }
        }

        /// <summary>
        /// Shows the add and remove buttons with their translated captions. Add is disabled when
        /// disabled is true, otherwise enabled when market is true, otherwise enabled unless
        /// readOnly. For example, disabled false, market false and readOnly true leave both buttons
        /// disabled. Remove always copies Add's enabled state.
        /// </summary>
        public static void SetupSelectTreeForOutlook(bool disabled, bool market, bool readOnly)
        {
            dlg.addFoldersButton.Content = ToLogic.GetTranslatedText("ADD_PST");
            dlg.addFoldersButton.Visibility = Visibility.Visible;
            dlg.removeFoldersButton.Visibility = Visibility.Visible;
            if (disabled)
            {
                dlg.addFoldersButton.IsEnabled = false;
            }
            else if (market)
            {
                dlg.addFoldersButton.IsEnabled = true;
            }
            else
            {
                dlg.addFoldersButton.IsEnabled = !readOnly;
            }
            dlg.removeFoldersButton.IsEnabled = dlg.addFoldersButton.IsEnabled;
            dlg.removeFoldersButton.Content = ToLogic.GetTranslatedText("REMOVE_PST");
        }

        /// <summary>
        /// Clears the tree and shows both buttons with database captions. Add is always enabled,
        /// while Remove keeps whatever enabled state it already had.
        /// </summary>
        public static void SetupSelectTreeForLotus()
        {
	        dlg.folderTreeView.Items.Clear(); // tells the form to start a new list during this next initialization
	        dlg.addFoldersButton.Content = ToLogic.GetTranslatedText("ADD_DATABASE");
	        dlg.addFoldersButton.Visibility = Visibility.Visible;
	        dlg.addFoldersButton.IsEnabled = true; // special case - we can always add more
	        dlg.removeFoldersButton.Content = ToLogic.GetTranslatedText("REMOVE_DATABASE");
	        dlg.removeFoldersButton.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The null check lets this run when no dialog is current.
        /// </summary>
        public static int GetSelectTreeNodeCount()
        {
            if (dlg == null) // could be called before nodes are added
                return 0;
            return dlg.folderTreeView.AllNodesList.Count;
        }

        /// <summary>
        /// Reads entry i of the flat node list. An index past the end, or a lazy-fill placeholder,
        /// gives a zero handle, zero data and stNoImageState, so callers can tell skipped entries
        /// apart.
        /// </summary>
        public static void GetSelectTreeNode(int i, out IntPtr nodeHandle, out IntPtr nodeData, out int stateIndex)
        {
            if (i < dlg.folderTreeView.AllNodesList.Count)
            {
                // there are children, so extract values
                X1TreeViewNode node = (X1TreeViewNode)dlg.folderTreeView.AllNodesList[i];
                if (!dlg.IsDummy(node))
                {
                    nodeHandle = node.Handle;
                    nodeData = (IntPtr)node.DataObject;
                    stateIndex = ImageIndexToStateIndex(node.ImageIndex);
                    return;
                }
            }
            nodeHandle = IntPtr.Zero;
            nodeData = IntPtr.Zero;
            stateIndex = stNoImageState;
        }

        /// <summary>
        /// Adds a node named name carrying data and returns its handle for later calls. With child
        /// true the node goes under the node for parentHandle; with child false it goes beside it,
        /// under that node's parent. A zero or unknown handle means the root, and a missing parent
        /// also falls back to the root. For example, child false with a top-level node's handle
        /// adds another top-level node.
        /// </summary>
        public static IntPtr AddSelectTreeObject(bool child, IntPtr parentHandle, string name, IntPtr data)
        {
            X1TreeViewNode parentNode;
            if (parentHandle == IntPtr.Zero)
                    parentNode = null;
            else
            {
                parentNode = X1TreeViewNode.NodeFromHandle(parentHandle);
            }

            if (parentNode == null)
            {
                parentNode = dlg.folderTreeView.RootNode;
            }
            if (!child)
            {
                parentNode = parentNode.ParentNode;
                if (parentNode == null)
                {
                    parentNode = dlg.folderTreeView.RootNode;
                }
            }

            // add child node
            X1TreeViewNode node = parentNode.AddChild();
            // The click handler later finds the node again by matching this image, so every node
            // gets both handlers.
            node.Img.MouseLeftButtonDown += dlg.HandleImageMouseLeftButtonDown;
            node.Expanded += dlg.HandleNodeExpanded;
            node.Caption = name;
            // ReleaseDialog later passes this pointer to SelectTreeDisposeNodeData unless it is
            // zero.
            node.DataObject = data;

            return node.Handle;
        }

        /// <summary>
        /// An image that is none of the three check icons gives stNoImageState.
        /// </summary>
        public static int GetSelectTreeNodeStateIndex(IntPtr nodeHandle)
        {
            X1TreeViewNode node = X1TreeViewNode.NodeFromHandle(nodeHandle);
            return ImageIndexToStateIndex(node.ImageIndex);
        }

        /// <summary>
        /// A state with no matching icon sets image index -1.
        /// </summary>
        public static void SetSelectTreeNodeStateIndex(IntPtr nodeHandle, int stateIndex)
        {
            X1TreeViewNode node = X1TreeViewNode.NodeFromHandle(nodeHandle);
            node.ImageIndex = StateIndexToImageIndex(stateIndex);
        }

        /// <summary>
        /// A node reported as having children gets a single placeholder child carrying the marker,
        /// so it can be expanded and filled later in HandleNodeExpanded. Passing false does nothing
        /// and removes no existing children.
        /// </summary>
        public static void SetSelectTreeNodeHasChildren(IntPtr nodeHandle, bool hasChildren)
        {
            X1TreeViewNode node = X1TreeViewNode.NodeFromHandle(nodeHandle);
            if (hasChildren)
            {
                if (node.NumChildren == 0)
                {
                    node.AddChild().DataObject = dlg.dummy;
                }
                dlg.willLazyFill = true;
            }
        }

        /// <summary>
        /// Climbs from the given node to the ancestor whose grandparent is the root, or that has no
        /// grandparent, and returns that ancestor's handle plus its parent's data. For root &gt; A
        /// &gt; B &gt; C, starting at C moves to B and stops, giving B's handle and A's data;
        /// starting at B gives the same result.
        /// </summary>
        public static void GetSelectTreeStoreNode(IntPtr nodeHandle, out IntPtr storeNodeHandle, out IntPtr storeNodeParentData)
        {
            // get the actual node from the handle
            X1TreeViewNode node = X1TreeViewNode.NodeFromHandle(nodeHandle);

            // get this object's store node
            X1TreeViewNode tmpNode = node;
            while (tmpNode != null && tmpNode.ParentNode != null && (tmpNode.ParentNode.ParentNode != null && !tmpNode.ParentNode.ParentNode.Equals(dlg.folderTreeView.RootNode)))
            {
                tmpNode = tmpNode.ParentNode;
            }
            storeNodeHandle = tmpNode.Handle;
            if (tmpNode != null && tmpNode.ParentNode != null)
            {
                storeNodeParentData = (IntPtr)tmpNode.ParentNode.DataObject;
            }
            else
            {
                storeNodeParentData = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Tells the logic layer the dialog closed with OK, then sets DialogResult, which closes
        /// the window and makes ShowSelectTreeForm save.
        /// </summary>
        private void HandleOkButtonClick(object sender, RoutedEventArgs e)
        {
            ToLogic.SelectTreeClose(true);
            DialogResult = true;
        }

        private void HandleCancelButtonClick(object sender, RoutedEventArgs e)
        {
            ToLogic.SelectTreeClose(false);
	        DialogResult = false;
        }

        /// <summary>
        /// Maps an exchanged state to its icon index; any other state gives -1.
        /// </summary>
        private static int StateIndexToImageIndex(int stateIndex)
        {
            if (stateIndex == stUncheckedState)
                return imageIndexUnchecked;
            if (stateIndex == stCheckedState)
                return imageIndexChecked;
            if (stateIndex == stInactiveState)
                return imageIndexInactive;
            return -1;
        }

        private static int ImageIndexToStateIndex(int imageIndex)
        {
            if (imageIndex == imageIndexUnchecked)
                return stUncheckedState;
            if (imageIndex == imageIndexChecked)
                return stCheckedState;
            if (imageIndex == imageIndexInactive)
                return stInactiveState;
            return stNoImageState;
        }

        /// <summary>
        /// Applies imageIndex to the node's subtree; the node's own icon is assumed to be already
        /// updated. Only leaves, meaning nodes with no children or only the placeholder, go to
        /// SelectTreeSelectDeselect, with checked meaning select and unchecked meaning deselect;
        /// any other index sets neither flag. Each child is first offered as StateChanging, and a
        /// vetoed child keeps itself and its subtree unchanged. Inactive children keep their icon
        /// but are still notified and recursed into.
        /// </summary>
        private void ChangeAllChildren(X1TreeViewNode node, int imageIndex)
        {
            // handle wild case where node is a dummy child for lazy fill
            if (IsDummy(node))
                return;

            // tell the logic layer about the node change
            if ((IntPtr)node.DataObject != IntPtr.Zero)
            {
                // A dummy parent counts as a leaf because its real children are not loaded yet;
                // the loop below stops at it.
                if (node.NumChildren == 0 || IsDummyParent(node))
                {
                    // only change logic state of leaf nodes
                    ToLogic.SelectTreeSelectDeselect((IntPtr)node.DataObject, imageIndex == imageIndexChecked, imageIndex == imageIndexUnchecked);
                }
            }

            // assume the node has already changed, so change the children appropriately
            if (IsDummyParent(node))
                return;
            for (int i = 0; i < node.NumChildren; i++)
            {
                X1TreeViewNode childNode = node.GetNode(i);
                if (ToLogic.SelectTreeNodeEvent("StateChanging", childNode.Caption, (IntPtr)childNode.DataObject))
                {
                    if (childNode.ImageIndex != imageIndexInactive)
                    {
                        // change caption icon
                        childNode.ImageIndex = imageIndex;
                    }
                    // notify, then recurse
                    ToLogic.SelectTreeNodeEvent("StateChanged", childNode.Caption, (IntPtr)childNode.DataObject);
                    ChangeAllChildren(childNode, imageIndex);
                }
            }
        }

        /// <summary>
        /// Marks every ancestor checked, up to the node that has no parent.
        /// </summary>
        private void CheckParents(X1TreeViewNode node)
        {
            if (node.ParentNode != null)
            {
                node.ParentNode.ImageIndex = imageIndexChecked;
                CheckParents(node.ParentNode);
            }
        }

        /// <summary>
        /// On the first expansion of a node that holds only the placeholder, removes the
        /// placeholder and asks the logic layer to fill the node. The child count is read after the
        /// delete. Nodes that are already filled are left alone because they no longer hold the
        /// placeholder.
        /// </summary>
        private void HandleNodeExpanded(object sender, RoutedEventArgs e)
        {
            // find node
            X1TreeViewNode node = (X1TreeViewNode)sender;
            if (node == null)
		        return;

            // populate this node lazily
            if (IsDummyParent(node))
            {
                // this node has a dummy child, which must be deleted and the real data inserted
                node.DeleteChildren();
                ToLogic.SelectTreeLazyFill(node.Handle, node.NumChildren, (IntPtr)node.DataObject);
            }
        }

        private bool IsDummy(X1TreeViewNode node)
        {
            return (IntPtr)node.DataObject == dummy;
        }

        private bool IsDummyParent(X1TreeViewNode node)
        {
            // True only for exactly one child that carries the marker.
            return node.NumChildren == 1 && IsDummy(node.GetFirstChild());
        }

        /// <summary>
        /// Toggles the clicked node between unchecked and checked; inactive or unmarked icons keep
        /// their image. The node is found by a linear search over all nodes, comparing icon images.
        /// Without Ctrl, the change spreads to all children and, when checking, to every ancestor.
        /// With Ctrl, only the node changes, apart from the parent pass below.
        /// </summary>
        private void HandleImageMouseLeftButtonDown(object sender, MouseEventArgs args)
        {
            System.Windows.Controls.Image image = (System.Windows.Controls.Image)sender;
            X1TreeViewNode node = null;
            foreach (X1TreeViewNode nodeTmp in folderTreeView.AllNodesList)
            {
                if (nodeTmp.Img.Equals(image))
                {
                    node = nodeTmp;
                    break;
                }
            }
            if (node == null) return; // not found

            // A false answer to StateChanging cancels the whole click.
            if (ToLogic.SelectTreeNodeEvent("StateChanging", node.Caption, (IntPtr)node.DataObject))
            {
                // modify display(logic tree modifications are made in ChangeAllChildren)
                if (node.ImageIndex == imageIndexUnchecked)
                {
                    node.ImageIndex = imageIndexChecked;
                }
                else if (node.ImageIndex == imageIndexChecked)
                {
                    node.ImageIndex = imageIndexUnchecked;
                }

                if (!Utils.CtrlKeyIsDown())
                {
                    ChangeAllChildren(node, node.ImageIndex);
                    if (node.ImageIndex == imageIndexChecked)
                    {
                        CheckParents(node);
                    }
                }
                ToLogic.SelectTreeNodeEvent("StateChanged", node.Caption, (IntPtr)node.DataObject);

                // check parents
                if (node.ImageIndex == imageIndexChecked)
                {
                    // This pass runs even with Ctrl held. If the logic layer answers true to
                    // CheckParents for the parent, every ancestor is checked; otherwise only
                    // ancestors with Level below 2 are. For example, a Level 3 node with a false
                    // answer leaves its Level 2 parent untouched by this loop and checks the
                    // ancestors above it.
                    if (node.Level > 0)
                    {
                        X1TreeViewNode tmpNode = node.ParentNode;
                        if (tmpNode != null)
                        {
                            bool include = !ToLogic.SelectTreeNodeEvent("CheckParents", tmpNode.Caption, (IntPtr)tmpNode.DataObject);
                            while (tmpNode != null)
                            {
                                if (!include || tmpNode.Level < 2)
                                {
                                    tmpNode.ImageIndex = imageIndexChecked;
                                }
                                tmpNode = tmpNode.ParentNode;
                            }
                        }
                    }
                }
            }
        }

        private void HandleSelectAllButtonClick(object sender, RoutedEventArgs e)
        {
            SelectAll(true);
        }

        private void HandleDeselectAllButtonClick(object sender, RoutedEventArgs e)
        {
            SelectAll(false);
        }

        /// <summary>
        /// Sets every non-placeholder node to checked or unchecked in list order, skipping inactive
        /// ones, and reports leaf nodes to the logic layer. A StateChanging veto stops the whole
        /// pass: earlier nodes stay changed and the refocus at the end is skipped.
        /// </summary>
        private void SelectAll(bool selectNotDeslect)
        {
            foreach (X1TreeViewNode node in folderTreeView.AllNodesList)
            {
                if (!IsDummy(node))
                {
                    if (ToLogic.SelectTreeNodeEvent("StateChanging", node.Caption, (IntPtr)node.DataObject))
                    {
                        // modify display and data members
                        if (node.ImageIndex != imageIndexInactive)
                        {
                            // change this node's and all children node's image indices
                            if (selectNotDeslect)
                            {
                                node.ImageIndex = imageIndexChecked;
                            }
                            else
                            {
                                node.ImageIndex = imageIndexUnchecked;
                            }
                            if ((IntPtr)node.DataObject != IntPtr.Zero)
                            {
                                if (node.NumChildren == 0 || IsDummyParent(node))
                                {
                                    // only change logic state of leaf nodes
                                    ToLogic.SelectTreeSelectDeselect((IntPtr)node.DataObject, selectNotDeslect, !selectNotDeslect);
                                }
                            }
                            ToLogic.SelectTreeNodeEvent("StateChanged", node.Caption, (IntPtr)node.DataObject);
                        }
                    }
                    else
                    {
                        // action was aborted, no need to continue
                        return;
                    }
                }
            }
            // Refocuses and scrolls to the first top-level node, as SelectTreeInited does.
            if (dlg.folderTreeView.RootNode.NumChildren > 0)
            {
                X1TreeViewNode firstNode =  dlg.folderTreeView.RootNode.GetFirstChild();
                dlg.folderTreeView.SetFocusedNode(firstNode);
                firstNode.MakeVisible();
            }
        }

        /// <summary>
        /// What Add does is left entirely to the logic layer.
        /// </summary>
        private void HandleAddFoldersButtonClick(object sender, RoutedEventArgs e)
        {
            ToLogic.SelectTreeAddFolders();
        }

        /// <summary>
        /// Only a selected node at Level 0 is reported as top level, together with its data;
        /// otherwise zero data is sent. The node leaves the tree only when the logic layer returns
        /// true.
        /// </summary>
        private void HandleRemoveFoldersButtonClick(object sender, RoutedEventArgs e)
        {
            // find selected item
            X1TreeViewNode selectedNode = (X1TreeViewNode)folderTreeView.SelectedItem;

            // figure out if removing top-level parent node
            bool isTopLevel = selectedNode != null && selectedNode.Level == 0;
            IntPtr topLevelData;
            if (isTopLevel)
            {
                topLevelData = (IntPtr)selectedNode.DataObject;
            }
            else
            {
                topLevelData = IntPtr.Zero;
            }
            // remove
            if (ToLogic.SelectTreeRemoveFolders(isTopLevel, topLevelData))
            {
                selectedNode.Delete();
            }
        }
    }
}
