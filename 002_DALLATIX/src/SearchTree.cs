/*
 * Tree view used both as the all-searches tree and as the favorites tree, told apart by the
 * integer handle given to the constructor. Static helpers map handles and flags to the two trees
 * on the main form. They report the previous and current selection as handles, using a node's root
 * search when it has one. Selection changes are filtered: category nodes and nodes the logic layer
 * will not focus are undone by reselecting the last accepted node, and accepted ones are recorded
 * and forwarded to the logic layer. The context menu is rebuilt on each open for contextMenuNode,
 * and its handlers usually focus that node before calling the logic layer. Update refreshes
 * enabled states one node per call, and a 500 ms timer drives guided navigation updates.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace DALLATIX
{
    public class SearchTree : X1TreeView
    {
        /// <summary>
        /// Passed as the constructor's handle. FromHandle maps 1 to the all-searches tree and every
        /// other value to favorites.
        /// </summary>
        public const int SEARCHES_TREE_HANDLE = 1;
        public const int FAVORITES_TREE_HANDLE = 2;
    
        /// <summary>
        /// Holds one of the two constants; it chooses the context menu layout, the sort target and
        /// favorites handling.
        /// </summary>
        private int handle;

        /// <summary>
        /// Last selection accepted by HandleSelectionChanged; it is not changed when a selection is
        /// rejected or when selection events are disabled.
        /// </summary>
        private SearchTreeNode selectedNode;
        private SearchTreeNode lastSelectedNode; // selection held before the current one
        /// <summary>
        /// Node the context menu acts on: set through ContextMenuNode or, failing that, the
        /// selection at open time, and cleared when the menu closes.
        /// </summary>
        private SearchTreeNode contextMenuNode;
        private bool contextMenuIsOpening;
        /// <summary>
        /// Raised around programmatic reselection so HandleSelectionChanged ignores the change it
        /// causes itself.
        /// </summary>
        private bool disableHandleSelectionChange;
        /// <summary>
        /// Cursor into allNodes for Update; -1 means no pass is running.
        /// </summary>
        private int currentUpdateNodeIndex;
        private DispatcherTimer guidedNavTimer;

        public static SearchTree FromHandle(IntPtr handle)
        {
            if ((int)handle == SEARCHES_TREE_HANDLE)
                return App.MainForm.AllSearchesTree;
            else
                return App.MainForm.FavoritesTree;
        }

        public static void MakeActiveControl(bool isFavorites)
        {
            if (isFavorites)
                App.MainForm.FavoritesTree.Focus();
            else
                App.MainForm.AllSearchesTree.Focus();
        }

        public static void ClearOldSelection(bool isFavorites)
        {
        }

        public static System.IntPtr GetPendingSelectionChangeOldNode(bool isFavorites)
        {
            SearchTreeNode node;
            if (isFavorites)
                node = App.MainForm.FavoritesTree.lastSelectedNode;
            else
                node = App.MainForm.AllSearchesTree.lastSelectedNode;

            if (node == null)
                return IntPtr.Zero;

            // A node with a root search reports that search's handle instead of its own.
            if (node.rootSearchNode != null)
                return node.rootSearchNode.Handle;
            else
                return node.Handle;
        }

        public static System.IntPtr GetPendingSelectionChangeNewNode(bool isFavorites)
        {
            SearchTreeNode node;
            if (isFavorites)
                node = App.MainForm.FavoritesTree.selectedNode;
            else
                node = App.MainForm.AllSearchesTree.selectedNode;

            if (node == null)
                return IntPtr.Zero;

            if (node.rootSearchNode != null)
                return node.rootSearchNode.Handle;
            else
                return node.Handle;
        }
        
        public static void UpdateGuidedNavSearch()
        {
            SearchTreeNode node = App.MainForm.AllSearchesTree.selectedNode;

            // Only facet-term nodes have a guided navigation search to update.
            if (node != null && node.Type == SearchNodeTypes.FacetTerm)
                node.UpdateGuidedNavSearch();
        }
        
        public SearchTree(int handle) : base(false)
        {
		    this.BorderThickness = new Thickness(0,0,0,0);
            this.handle = handle;

            lastSelectedNode = null;
            disableHandleSelectionChange = false;
            allowDragAndDrop = true;
            ContextMenu = new ContextMenu();
            ContextMenu.Opened += HandleContextMenuOpened;
            ContextMenu.Closed += HandleContextMenuClosed;
            
            // Starts an enabled-state pass from the first node, driven by Update.
            if (ToLogic.GetFeatureState("fRemoteSearches") != "fsEnabled")
                BeginEnabledStatesUpdate();
        }

        protected override void SetupRootNode()
        {
            // The root is a SearchTreeNode, so code casting the root and its children to
            // SearchTreeNode holds.
            root = new SearchTreeNode(this, null);
        }

        public override void AddNodeToAllNodesList(X1TreeViewNode node)
        {
            base.AddNodeToAllNodesList(node);
        }

        public override void RemoveNodeFromAllNodesList(X1TreeViewNode node)
        {
            base.RemoveNodeFromAllNodesList(node);
        }

        public void SelectSearch(string name)
        {
            // Picks the first node in allNodes order whose caption matches exactly; with no match,
            // nothing changes.
            foreach (SearchTreeNode node in allNodes)
            {
                if (node.Caption == name)
                {
                    node.IsSelected = true;
                    break;
                }
            }
        }

        private void UpdateGuidedNavNodes(object sender, EventArgs args)
        {
            SearchTreeNode node = selectedNode;

            if (node == null)
                return;
                
            // Climbs to the nearest ancestor that is a search, so a selected child node updates
            // the search it belongs to.
            while (node != null && !node.IsSearch)
                node = (SearchTreeNode)node.ParentNode;
                
            // These early returns leave the timer running, so it ticks again every 500 ms until a
            // search is found.
            if (node == null)
                return;

            node.UpdateGuidedNavNodes();
            
            // Stopped only after an update, which makes each started timer fire its update once.
            guidedNavTimer.Stop();
        }

        public void StartGuidedNavUpdateTimer()
        {
            if (guidedNavTimer == null)
            {
	            guidedNavTimer = new DispatcherTimer();
	            guidedNavTimer.Tick += new EventHandler(UpdateGuidedNavNodes);
	            guidedNavTimer.Interval = TimeSpan.FromMilliseconds(500);
	        }
	        
	        // Restarting resets the interval: calls within 500 ms of each other push the update
	        // back, so a burst of calls yields one update.
	        guidedNavTimer.Stop();
	        guidedNavTimer.Start();
        }

        public bool IsFavoritesTree()
        {
            return handle == FAVORITES_TREE_HANDLE;
        }
        
        protected override void HandleSelectionChanged(
            object sender, 
            RoutedPropertyChangedEventArgs<Object> e)
        {
            // Ignores the change raised by this method's own reselection below.
            if (disableHandleSelectionChange)
                return;
            
            base.HandleSelectionChanged(sender, e);

            // This function won't allow nodes that can't be focused to be selected.
            // if the newly selected node can't be focused, re-select the last selected
            // node, whilst disabling this HandleSelectionChanged function.

            SearchTreeNode node = (SearchTreeNode)SelectedItem;
            bool isFavorites = handle == FAVORITES_TREE_HANDLE;

            if (node != null)
            {
                bool canFocus = true;
                // Category nodes are never accepted; for other nodes the logic layer decides.
                if (node.Type == SearchNodeTypes.Category)
                    canFocus = false;
                else
                    canFocus = ToLogic.CanFocusNode(node.Handle);

                if (!canFocus)
                {
                    // Puts the selection back on the last accepted node; the flag keeps this
                    // change from re-entering the handler.
                    if (selectedNode != null)
                    {
                        disableHandleSelectionChange = true;
                        selectedNode.IsSelected = true;
                        disableHandleSelectionChange = false;
                        return;
                    }
                    else
                    {
                        // With no earlier accepted node, the rejected node is simply deselected.
                        disableHandleSelectionChange = true;
                        node.IsSelected = false;
                        disableHandleSelectionChange = false;
                        return;
                    }
                }
            }
            
            // While the logic layer has selection events disabled, the change is not recorded, so
            // selectedNode and lastSelectedNode keep their values.
            if (ToLogic.SelectionEventsDisabled(isFavorites))
                return;
                
            if (node != null)
                PerfLog.LogEvent(PerfEvents.SEARCH_TREE_NODE_SELECTED, "Search tree node selected: " + node.Caption);
            
            // Shift the previous selection before storing the new one, so lastSelectedNode holds
            // the selection before the current one.
            lastSelectedNode = selectedNode; 
            selectedNode = (SearchTreeNode)SelectedItem;

            // Drops any pending selection and clears the move-focus flag before the visible search
            // is updated.
            ToLogic.CancelPendingSelection();
            ToLogic.SetMoveFocusToMainSearchAfterNextSelection(isFavorites, false);

            // Carry-over is set only when the selection did not come from the clear button;
            // ShouldCarryOver gets the Shift key state.
            if (!App.MainForm.clearButtonPressed)
                ToLogic.SetCarryOverNextSelection(isFavorites, ToLogic.ShouldCarryOver(Utils.ShiftKeyIsDown()));

            ToLogic.DoUpdateVisibleSearch(isFavorites);

            // Guided navigation category nodes are only built in the all-searches tree.
            if (node != null && !isFavorites)
                node.InitializeGuidedNavCategoryNodes();

            // Saving is allowed only for searches that are not factory searches; with no node the
            // flag keeps its value.
            if (node != null)
                App.MainForm.allowSaveSearch = !ToLogic.NodeDataSearchIsFactorySearch(node.Data);

            App.MainForm.DelayedAuditLog();
        }

        public IntPtr BeginTreeItemEnum(out int iter)
        {
            iter = 0;
            return GetNextTreeItem(ref iter);
        }

        public IntPtr GetNextTreeItem(ref int iter)
        {
            // Walks top-level Items only. Example with 2 items: the calls return item 0, then item
            // 1, then IntPtr.Zero.
            if (iter == Items.Count)
                return IntPtr.Zero;

            return ((SearchTreeNode)Items[iter++]).Handle;
        }

        public IntPtr BeginTreeNodeEnum(out int iter, bool reverse)
        {
            // A reverse walk starts at the last node. Example with 3 nodes: indexes 2, 1, 0, then
            // IntPtr.Zero once iter is -1.
            if (reverse)
                iter = allNodes.Count-1;
            else
                iter = 0;
            
            return GetNextTreeNode(ref iter, reverse);
        }

        public IntPtr GetNextTreeNode(ref int iter, bool reverse)
        {
            // Since && binds tighter than ||, this reads (reverse && iter < 0) || (!reverse &&
            // iter == allNodes.Count).
            if (reverse && iter < 0 || !reverse && iter == allNodes.Count)
                return IntPtr.Zero;
            
            SearchTreeNode temp = (SearchTreeNode)allNodes[iter];
            
            if (reverse)
                iter--;
            else
                iter++;
                
            return temp.Handle;
        }

        public IntPtr GetNextSearchNodeData(ref int iter)
        {
            // Non-search nodes are skipped. iter is left just past the returned node, so the next
            // call continues from there. It returns the node's Data, not its Handle.
            while (iter < allNodes.Count)
            {
                SearchTreeNode node = (SearchTreeNode)allNodes[iter++];
                if (node.IsSearch)
                    return node.Data;
            }

            return IntPtr.Zero;
        }

        public void SetAllowDrop(bool enabled)
        {
            foreach (SearchTreeNode node in allNodes)
                node.AllowDrop = enabled;
        }
        
        private void HandleContextMenuOpened(object sender, RoutedEventArgs args)
        {
            // A menu opened without ContextMenuNode being set acts on the current selection.
            if (contextMenuNode == null)
                contextMenuNode = (SearchTreeNode)SelectedNode;

            if (contextMenuNode != null)
            {
                // For guided navigation nodes the items are not rebuilt; the event is marked
                // handled and contextMenuIsOpening is left as it is.
                if (contextMenuNode.IsGuidedNav)
                {
                    args.Handled = true;
                    return;
                }
            }

            SearchTreeNode menuNode = contextMenuNode;
            bool nodeIsSearch = menuNode != null && menuNode.IsSearch;
            // Server status nodes, non-local server searches and server subfolders are treated as
            // read-only.
            bool nodeIsReadOnly = menuNode != null && (menuNode.IsServerStatus || menuNode.IsNonLocalServerSearch || menuNode.IsServerSubFolder);
            ContextMenu popup = ContextMenu;
            // Rebuilt from scratch on each open, so enabled states follow the current node.
            popup.Items.Clear();

            X1MenuItem item;
            item = new X1MenuItem("OpenButton");
            popup.Items.Add(item);

            if (menuNode == null)
            {
                item.IsEnabled = false;
            }
            else
            {
                item.Header = item.Header + " \"" + menuNode.Caption + "\"";
                item.Click += HandleOpenClick;
            }

            item = new X1MenuItem("SendSearchByEmailButton");
            item.IconResource = "SendFile";
            popup.Items.Add(item);
            if (!nodeIsSearch)
                item.IsEnabled = false;
            // Click handlers are attached only to enabled items, a pattern used through the rest
            // of the menu.
            if (item.IsEnabled)
                item.Click += HandleSendSearchByEmailClick;
                
            if (handle == SearchTree.SEARCHES_TREE_HANDLE)
            { 
                ToLogic.UpdateServerSearchButtons();

                item = new X1MenuItem("MakeFederatingSearchButton");
                // nodeIsSearch being true implies menuNode is not null, so the short circuit
                // guards the Data access.
                item.IsEnabled = nodeIsSearch && ToLogic.SearchCanFederate(menuNode.Data);
                if (item.IsEnabled)
                    item.Click += HandleFederateClick;
                popup.Items.Add(item);

                popup.Items.Add(new X1MenuItem(Commands.SelectSources));

                item = new X1MenuItem("EditSourceButton");
                item.Click += HandleEditSourceClick;
                item.IsEnabled = nodeIsSearch && ToLogic.SearchHasEditableSource(menuNode.Data);
                popup.Items.Add(item);

                // Modifiable means a node is present, the logic layer does not mark it read-only,
                // and no in-place edit is running.
                bool canModify = menuNode != null
                             && !ToLogic.IsReadOnlySearchNode(menuNode.Handle)
                             && !Editing;

                bool nodeIsFolder = menuNode != null && menuNode.IsFolder;
                bool nodeIsServerFolder = menuNode != null && menuNode.IsServerFolder;
                bool nodeIsServerItem = nodeIsServerFolder || nodeIsReadOnly;
                bool selectedIsSearch = menuNode != null && menuNode.IsSearch;
                bool nodeIsSearchTab = menuNode != null && selectedIsSearch && ToLogic.SearchNodeHasTabName(menuNode.Data);

                item = new X1MenuItem("LayoutButton");
                item.Click += HandleLayoutClick;
                item.IsEnabled = selectedIsSearch;
                popup.Items.Add(item);
                
                popup.Items.Add(new Separator());

                item = new X1MenuItem("Delete1");
                if (menuNode != null)
                    item.Header = item.Header + " \"" + menuNode.Caption + "\"";
                item.IconResource = "Delete";
                // Admin mode enables Delete even for read-only nodes or no node; HandleDeleteClick
                // still needs a context node to act.
                item.IsEnabled = (canModify && !nodeIsReadOnly) || ToLogic.ParamAdminMode();
                if (item.IsEnabled)
                    item.Click += HandleDeleteClick;
                popup.Items.Add(item);

                item = new X1MenuItem("Rename1");
                if (menuNode != null)
                    item.Header = item.Header + " \"" + menuNode.Caption + "\"";
                item.IconResource = "Rename";
                // Rename applies only to modifiable local folders or searches that have a tab
                // name.
                item.IsEnabled = canModify && !nodeIsServerItem && !nodeIsReadOnly && (nodeIsSearchTab || nodeIsFolder);
                if (item.IsEnabled)
                    item.Click += HandleRenameClick;
                popup.Items.Add(item);

                item = new X1MenuItem("Redesc1");
                item.IconResource = "Rename";
                // Parsed as (canModify && !nodeIsServerItem) ? nodeIsSearchTab : false.
                item.IsEnabled = canModify && !nodeIsServerItem ? nodeIsSearchTab : false;
                if (item.IsEnabled)
                    item.Click += HandleChangeDescriptionClick;
                popup.Items.Add(item);

                item = new X1MenuItem("NewFolder1");
                item.IconResource = "NewFolder";
                // New folder stays enabled with no node at all, unless the node is read-only.
                item.IsEnabled = !nodeIsReadOnly;
                if (item.IsEnabled)
                    item.Click += HandleNewFolderClick;
                popup.Items.Add(item);
            }
            else
            {
                item = new X1MenuItem("MoveFavoriteUpButton");
                // Up needs a node past absolute index 0; Down needs a following sibling.
                item.IsEnabled = menuNode != null && menuNode.AbsoluteIndex > 0;
                if (item.IsEnabled)
                    item.Click += HandleMoveFavoriteUpClick;
                popup.Items.Add(item);

                item = new X1MenuItem("MoveFavoriteDownButton");
                item.IsEnabled = menuNode != null && menuNode.GetNextSibling() != null;
                if (item.IsEnabled)
                    item.Click += HandleMoveFavoriteDownClick;
                popup.Items.Add(item);

                popup.Items.Add(new Separator());
            }
            
            X1Menu sortSubItem = new X1Menu("SortSubItem");
            // Sorting needs at least one node and a menu node that is not read-only; both
            // sub-items copy this state.
            sortSubItem.IsEnabled = allNodes.Count > 0 && !nodeIsReadOnly;
            popup.Items.Add(sortSubItem);

            item = sortSubItem.AddNewItem("FolderSortButton");
            item.IconResource = "Sort";
            item.IsEnabled = sortSubItem.IsEnabled;
            if (sortSubItem.IsEnabled)
                item.Click += HandleSortAscendingClick;

            item = sortSubItem.AddNewItem("FolderSortReverseButton");
            item.IsEnabled = sortSubItem.IsEnabled;
            if (sortSubItem.IsEnabled)
                item.Click += HandleSortDescendingClick;
            item.IconResource = "Sort";
            
            if (nodeIsSearch)
            {
                popup.Items.Add(new Separator());
                // The favorites tree always offers Remove; in the all-searches tree, Remove
                // appears only if the search is already a favorite, otherwise Add.
                if (handle == SearchTree.FAVORITES_TREE_HANDLE || ToLogic.IsInFavorites(menuNode.Handle))
                {
                    item = new X1MenuItem("RemoveFromFavoritesButton");
                    item.IconResource = "RemoveFromFavorites";
                    item.Click += HandleRemoveFromFavoritesClick;
                    popup.Items.Add(item);
                }
                else
                {
                    item = new X1MenuItem("AddToFavoritesButton");
                    item.IconResource = "AddToFavorites";
                    item.Click += HandleAddToFavoritesClick;
                    popup.Items.Add(item);
                }
            }

            contextMenuIsOpening = false;
        }

        private void HandleContextMenuClosed(object sender, RoutedEventArgs args)
        {
            contextMenuNode = null;
        }
        
        private void HandleOpenClick(object sender, RoutedEventArgs args)
        {
            if (contextMenuNode != null)
                contextMenuNode.IsSelected = true;
        }

        private void HandleSendSearchByEmailClick(object sender, RoutedEventArgs args)
        {
            if (contextMenuNode != null)
            {
                // The logic-layer handlers take no node argument, so the context node is focused
                // first so that they act on it.
                if (SelectedNode != contextMenuNode)
                    SetFocusedNode(contextMenuNode);

                ToLogic.HandleSendSearchByEmailButtonClick();
            }
        }

        private void HandleFederateClick(object sender, RoutedEventArgs args)
        {
            if (contextMenuNode != null)
            {
                if (SelectedNode != contextMenuNode)
                    SetFocusedNode(contextMenuNode);

                ToLogic.HandleFederatingSearchButtonClick();
            }
        }                
        
        private void HandleDeleteClick(object sender, RoutedEventArgs args)
        {
            if (contextMenuNode != null)
            {
                if (SelectedNode != contextMenuNode)
                    SetFocusedNode(contextMenuNode);

                ToLogic.HandleSearchTreeDeleteClick();

                // Search tabs are rebuilt to drop any tab for the deleted node.
                App.MainForm.searchTabs.Rebuild();
            }
        }

        private void HandleRenameClick(object sender, RoutedEventArgs args)
        {
            if (contextMenuNode != null)
            {
                if (SelectedNode != contextMenuNode)
                    SetFocusedNode(contextMenuNode);

                ToLogic.HandleRenameButtonClick(true);
            }
        }

        private void HandleChangeDescriptionClick(object sender, RoutedEventArgs args)
        {
            if (contextMenuNode != null)
            {
                if (SelectedNode != contextMenuNode)
                    SetFocusedNode(contextMenuNode);

                var dialog = new SearchDescriptionDialog(contextMenuNode);
                // After OK the tabs are checked for updates, and a showing search home page is
                // navigated to its current URL again so the new description appears.
                if (Utils.X1ShowDialog(dialog))
                {
                    App.MainForm.CheckSearchTabsForUpdates();
                    if (ToLogic.SearchHomePageIsShowing())
                        App.MainForm.previewPane.HTMLViewer.Navigate(App.MainForm.previewPane.HTMLViewer.CurrentURL, true);
                }
            }
        }

        private void HandleNewFolderClick(object sender, RoutedEventArgs args)
        {
            ToLogic.CreateNewSearchFolder();
        }

        private void HandleEditSourceClick(object sender, RoutedEventArgs args)
        {
            if (contextMenuNode != null)
            {
                if (SelectedNode != contextMenuNode)
                    SetFocusedNode(contextMenuNode);

                SelectSourceDialog.ShowEditSourceDialog(contextMenuNode.Data);
            }
        }
        
        private void HandleLayoutClick(object sender, RoutedEventArgs args)
        {
            if (contextMenuNode != null)
            {
                if (SelectedNode != contextMenuNode)
                    SetFocusedNode(contextMenuNode);

                ColumnChooserDialog.ShowColumnChooser();
            }
        }

        private void HandleSortAscendingClick(object sender, RoutedEventArgs args)
        {
            // The selection is saved and restored around the sort. A favorites sort also rebuilds
            // the search tabs.
            X1TreeViewNode saved = SelectedNode;

            if (handle == SEARCHES_TREE_HANDLE)
                ToLogic.SortSearchesTree(true);
            else
            {
                ToLogic.SortFavoritesTree(true);
                App.MainForm.searchTabs.Rebuild();
            }

            SetFocusedNode(saved);
        }

        private void HandleSortDescendingClick(object sender, RoutedEventArgs args)
        {
            X1TreeViewNode saved = SelectedNode;

            if (handle == SEARCHES_TREE_HANDLE)
                ToLogic.SortSearchesTree(false);
            else
            {
                ToLogic.SortFavoritesTree(false);
                App.MainForm.searchTabs.Rebuild();
            }

            SetFocusedNode(saved);
        }

        private void HandleRemoveFromFavoritesClick(object sender, RoutedEventArgs args)
        {
            if (contextMenuNode != null)
            {
                // Works from either tree: the favorites node matching the search's data is looked
                // up and deleted.
                SearchTreeNode node = SearchTreeNode.FromHandle(ToLogic.FindFavoritesNode(contextMenuNode.Data));
                DeleteFromFavorites(node);
            }
        }

        private void HandleAddToFavoritesClick(object sender, RoutedEventArgs args)
        {
            if (contextMenuNode != null)
            {
                if (SelectedNode != contextMenuNode)
                    SetFocusedNode(contextMenuNode);

                ToLogic.HandleAddToFavoritesButtonClick();
            }
        }
        
        private void HandleMoveFavoriteUpClick(object sender, RoutedEventArgs args)
        {
            if (contextMenuNode != null)
            {
                X1TreeViewNode saved = SelectedNode;

                // After the move the tabs are rebuilt and the favorites order is saved, then the
                // earlier selection is focused again.
                contextMenuNode.MoveUp();
                App.MainForm.searchTabs.Rebuild();
                ToLogic.SaveFavoritesTree();

                SetFocusedNode(saved);
            }
        }

        private void HandleMoveFavoriteDownClick(object sender, RoutedEventArgs args)
        {
            if (contextMenuNode != null)
            {
                X1TreeViewNode saved = SelectedNode;

                contextMenuNode.MoveDown();
                App.MainForm.searchTabs.Rebuild();
                ToLogic.SaveFavoritesTree();

                SetFocusedNode(saved);
            }
        }

        public void DeleteFromFavorites(SearchTreeNode node)
        {
            if (node != null)
            {
                // Clears the node's in-favorites flag in the logic layer before removing the node.
                // A null node does nothing.
                ToLogic.SetInFavorites(node.Handle, false);
                node.Delete();
                App.MainForm.searchTabs.Rebuild();
                ToLogic.SaveFavoritesTree();
            }
        }

        public void EditCurrentSelection()
        {
            SearchTreeNode node = (SearchTreeNode)SelectedNode;

            if (node != null)
                node.StartEdit();
        }

        public void UpdateEnabledStates()
        {
            BeginEnabledStatesUpdate();
        }

        public void BeginEnabledStatesUpdate()
        {
            currentUpdateNodeIndex = 0;
        }

        public void Update()
        {
            // Handles one node per call. Example with 3 nodes: calls update indexes 0, 1 and 2,
            // the fourth sets -1, and later calls do nothing until BeginEnabledStatesUpdate.
            if (currentUpdateNodeIndex >= 0)
            {
                if (currentUpdateNodeIndex >= allNodes.Count)
                {
                    currentUpdateNodeIndex = -1;
                    return;
                }

                SearchTreeNode node = (SearchTreeNode)allNodes[currentUpdateNodeIndex];
                node.UpdateEnabledState();

                currentUpdateNodeIndex++;
            }
        }

        public void CancelPendingSelectionWithCallback()
        {
            ToLogic.CancelPendingSelection();
        }

        public SearchTreeNode ContextMenuNode
        {
            get { return contextMenuNode; }
            // Lets other code choose the node before the menu opens; HandleContextMenuOpened falls
            // back to the selection only when this is null.
            set { contextMenuNode = value; }
        }

        public bool ContextMenuIsOpening
        {
            get { return contextMenuIsOpening; }
            set { contextMenuIsOpening = value; }
        }
    }
}
