/*
 * Represents one entry in a search tree: a saved search, a folder, a server folder, a server
 * status line, or a guided-navigation category, facet term or placeholder beneath a search. Each
 * node keeps its settings as "name=value" strings, and the NodeType value decides its type, which
 * in turn governs drag and drop, renaming, expansion callbacks and child enumeration.
 * InitializeGuidedNavCategoryNodes gives a search its category children, each holding a
 * placeholder. Expanding a category replaces that placeholder with facet or date-range terms
 * counted through ToLogic, and UpdateGuidedNavSearch pushes a chosen term into the matching column
 * header. Drag, delete and rename events are forwarded to ToLogic and then followed by rebuilding
 * the search tabs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Controls;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;
using DALLATIX;

namespace DALLATIX
{
    public class SearchTreeNode : X1TreeViewNode
    {
        /// <summary>
        /// Looks up the node registered for a native handle. The cast throws if that handle belongs
        /// to a tree node of another class, while a null result stays null, which HandleNodeDrop
        /// checks for.
        /// </summary>
        public static SearchTreeNode FromHandle(IntPtr handle)
        {
            return (SearchTreeNode)X1TreeViewNode.NodeFromHandle(handle);
        }

        #region Constants

        /// <summary>
        /// Short codes stored under the NodeType property. SetTypeFromTypeString maps them to
        /// SearchNodeTypes, and any other code, including a missing one, becomes Search.
        /// </summary>
        private const string SEARCH_NODE_TYPE = "s";
        private const string FOLDER_NODE_TYPE = "f";
        private const string SERVER_FOLDER_NODE_TYPE = "sf";
        private const string SERVER_STATUS_NODE_TYPE = "st";

        /// <summary>
        /// Property names used in the "name=value" strings. SetProperty and GetProperty route
        /// DisplayName to the label instead of the list.
        /// </summary>
        private const string NODE_DISPLAY_NAME = "DisplayName";
        private const string NODE_TYPE = "NodeType";
        private const string NODE_UID = "NodeUid";
        private const string NODE_SERVER_LOC = "ServerLoc";
        private const string NODE_SERVER_INLOCALSEARCHES = "InLocalSearches";

        /// <summary>
        /// IsInLocalSearches treats only NODE_PROP_TRUE as true, so a missing value or any other
        /// value means false.
        /// </summary>
        private const string NODE_PROP_TRUE = "t";
        private const string NODE_PROP_FALSE = "f";

        public const int MAX_SEARCH_NAME_LENGTH = 45;

        #endregion Constants
        
        /// <summary>
        /// Every node starts as Unknown with no properties. Its real type arrives later, either
        /// through PropertyText and SetProperty or from the guided-nav builders, which set the type
        /// field directly. Handlers are wired per node, so each node reacts to its own mouse, key,
        /// drag, expand, collapse and edit events.
        /// </summary>
        public SearchTreeNode(SearchTree tree, SearchTreeNode parent): base(tree, parent, false)
        {
            searchTree = tree;
            properties = new List<string>();

            vStack.Children.Add(bottomRect);
            // clear out the bottom top line on the search tree = hacky
            Margin = new Thickness(0, 0, 0, -2);

            MouseRightButtonUp += new MouseButtonEventHandler(HandleRightMouseButtonUp);
            MouseEnter += new MouseEventHandler(HandleMouseEnter);
            PreviewKeyUp += new KeyEventHandler(HandlePreviewKeyUp);
            BeginDrag += new EventHandler(HandleBeginDrag);
            EndDrag += new EventHandler(HandleEndDrag);

            rootSearchNode = null;
            type = SearchNodeTypes.Unknown;

            this.Expanded += new RoutedEventHandler(HandleExpanded);
            this.Collapsed += new RoutedEventHandler(HandleCollapsed);
            this.EditFinished += new EditFinishedHandler(HandleNodeEditFinished);
            
            maxNameLength = MAX_SEARCH_NAME_LENGTH;
        }

        /// <summary>
        /// Rebuilds the full query text: the main search box text, followed by " Column:(text)" for
        /// every column header with non-empty edit text, visible headers first and then hidden
        /// ones. Example: main text "budget" and an Author header holding "lee" give "budget
        /// Author:(lee)".
        /// </summary>
        static string BuildSearchTerms()
        {
            StringBuilder terms = new StringBuilder();
            terms.Append(App.MainForm.MainSearchText);
            
            foreach (ColumnHeader header in ColumnHeaderPanel.visiblePanel.visibleHeaders)
            {
                if (header.EditText != "")
                {
                    terms.Append(string.Format(" {0}:({1})", header.ColumnName, header.EditText));
                }
            }

            foreach (ColumnHeader header in ColumnHeaderPanel.visiblePanel.invisibleHeaders)
            {
                if (header.EditText != "")
                {
                    terms.Append(string.Format(" {0}:({1})", header.ColumnName, header.EditText));
                }
            }

            return terms.ToString();
        }

        /// <summary>
        /// Refreshes facet children only along expanded branches. A collapsed node is skipped
        /// entirely, an expanded search recurses into its children, and an expanded category
        /// regenerates its terms. Other node kinds do nothing and do not recurse.
        /// </summary>
        public void UpdateGuidedNavNodes()
        {
            if (!IsExpanded)
            {
                return;
            }

            if (IsSearch)
            {
                foreach (SearchTreeNode node in Items)
                {
                    node.UpdateGuidedNavNodes();
                }
                return;
            }
            
            if (type == SearchNodeTypes.Category)
            {
                GenerateFacetNodes();
            }
        }

        /// <summary>
        /// Replaces this category's children with one FacetTerm per available value. A non-negative
        /// guidedNavField asks ToLogic for that field's facet values in the parent search, and -1
        /// builds date ranges instead. Any other negative value leaves the children untouched. Each
        /// term records the column and the parent search, so selecting it can filter that column
        /// later.
        /// </summary>
        void GenerateFacetNodes()
        {
            if (type != SearchNodeTypes.Category)
            {
                return;
            }

            if (guidedNavField >= 0)
            {
                // Categories are created only by InitializeGuidedNavCategoryNodes on a search, so
                // the parent is that search, and its Data is the handle passed to ToLogic.
                IntPtr currentSearchHandle = ((SearchTreeNode)ParentNode).Data;
                string facetListStr = ToLogic.GetFacets(currentSearchHandle, "", guidedNavField);

                // spit and parse
                string[] facetList = facetListStr.Split('\n');
                // Clearing removes the placeholder added when the category was created and any
                // terms from an earlier expansion, so expanding again does not duplicate entries.
                Items.Clear();

                foreach (string facet in facetList)
                {
                    char[] delimiters = { '\t' };
                    // Each line must be exactly "value<tab>count". A line with no tab or with
                    // extra tabs, such as a trailing empty line, is skipped.
                    string[] parts = facet.Split(delimiters);
                    if (parts.Length != 2)
                    {
                        continue;
                    }
                    if (parts[0] == "")
                    {
                        // sometimes (but not often) if a value is empty it will be shown as an
                        // empty string, we dont want to show this option.
                        continue;
                    }

                    SearchTreeNode newChild = (SearchTreeNode)AddChild();
                    newChild.type = SearchNodeTypes.FacetTerm;
                    newChild.ImageIndex = -1;
                    newChild.guidedNavColumnName = guidedNavColumnName;
                    newChild.rootSearchNode = (SearchTreeNode) ParentNode;
                    // Shows the value with its count, so "pdf<tab>12" becomes "pdf (12)".
                    // Convert.ToInt32 throws a FormatException if the count is not an integer.
                    newChild.label.Text = string.Format("{0} ({1})", parts[0], Convert.ToInt32(parts[1]));
                    // Only the bare value is kept as the text to search for, without the count.
                    newChild.guidedNavSearch = parts[0];
                }

                return;
            }

            if (guidedNavField == -1)
            {
                IntPtr currentSearchHandle = ((SearchTreeNode)ParentNode).Data;
                // Ranges come one per line, with carriage returns stripped so that CRLF endings
                // split cleanly. Blank lines are skipped below.
                string dateRangesStr = ToLogic.GetDateRanges().Replace("\r", "");
                string[] dateRanges = dateRangesStr.Split('\n');
                Items.Clear();

                string colName = guidedNavColumnName;
                foreach (string range in dateRanges)
                {
                    if (range == "")
                    {
                        continue;
                    }

                    // Each range is counted against the whole current query plus a filter on this
                    // column. For example, "budget" with column Modified and range "this week"
                    // gives "budget Modified:(this week)". Ranges with zero hits get no node.
                    string fullSearchTerms = BuildSearchTerms() + string.Format(" {0}:({1})", colName, range);
                    int filteredCount = ToLogic.GetColumnSearchResultCount(currentSearchHandle, colName, fullSearchTerms);
                    if (filteredCount == 0)
                    {
                        continue;
                    }

                    SearchTreeNode newChild = (SearchTreeNode)AddChild();
                    newChild.type = SearchNodeTypes.FacetTerm;
                    newChild.ImageIndex = -1;
                    newChild.guidedNavColumnName = guidedNavColumnName;
                    newChild.rootSearchNode = (SearchTreeNode)ParentNode;
                    newChild.label.Text = string.Format("{0} ({1})", range, filteredCount);
                    newChild.guidedNavSearch = range;
                }
            }
        }

        /// <summary>
        /// Expanding a category builds its terms on demand. Expanding a server folder is reported
        /// to ToLogic, together with which tree the node is in and its handle.
        /// </summary>
        void HandleExpanded(object sender, RoutedEventArgs args)
        {
            if (type == SearchNodeTypes.Category)
            {
                GenerateFacetNodes();
            }
            if (IsServerFolder)
            {
                ToLogic.HandleTreeNodeExpanded(searchTree.IsFavoritesTree(), this.Handle);
            }
        }

        /// <summary>
        /// Only server folders report a collapse. The first child's handle is sent along, or
        /// IntPtr.Zero when the folder has no children.
        /// </summary>
        void HandleCollapsed(object sender, RoutedEventArgs args)
        {
            if (IsServerFolder)
            {
                X1TreeViewNode firstChild = GetFirstChild();
                
                ToLogic.HandleTreeNodeCollapsed(
                    searchTree.IsFavoritesTree(),
                    this.Handle, 
                    firstChild == null ? IntPtr.Zero : firstChild.Handle);
            }
        }

        /// <summary>
        /// Applies a chosen facet term. The first visible column header whose name matches this
        /// node's column receives the term as its edit text and runs its text-changed handling.
        /// Hidden headers are not searched, and nothing happens if no visible header matches.
        /// </summary>
        public void UpdateGuidedNavSearch()
        {
            foreach (ColumnHeader header in ColumnHeaderPanel.visiblePanel.visibleHeaders)
            {
                if (header.ColumnName == guidedNavColumnName)
                {
                    header.EditText = guidedNavSearch;
                    header.HandleTextChanged();
                    break;
                }
            }
        }

        /// <summary>
        /// Commits an inline rename. Text longer than 140 characters is cut to 140 before
        /// comparing, and an unchanged name does nothing. For searches, the rename goes through
        /// ToLogic: if it is refused, the edit is flagged invalid and the tabs are not rebuilt.
        /// </summary>
        void HandleNodeEditFinished(object sender, NodeEditFinishedArgs args)
        {
            string newName = EditText;

            // if we cant fit the title in the db we'll just clip it here
            if (newName.Length > 140)
            {
                newName = newName.Substring(0, 140);
            }

            if (newName != label.Text)
            {
                string oldName = label.Text;
                label.Text = newName;
                if (IsSearch)
                {
                    if (ToLogic.MaybeRenameSearchNode(Handle, oldName, newName) == false)
                    {
                        args.TextIsInvalid = true;
                        return;
                    }
                    App.MainForm.searchTabs.Rebuild();
                }
            }
        }

        /// <summary>
        /// Limits where a drag may land by switching off drops in the other tree. From All
        /// Searches, folders and items already in favorites cannot go to Favorites. From Favorites,
        /// nothing can go to All Searches. Server sub-folders cannot go to either tree. The checks
        /// read the shared dragNode, while the tree tested is the one this node belongs to.
        /// </summary>
        void HandleBeginDrag(object sender, EventArgs args)
        {
            if (this.tree == App.MainForm.AllSearchesTree)
            {
                if (X1TreeViewNode.dragNode.IsFolder ||
                    ToLogic.IsInFavorites(X1TreeViewNode.dragNode.Handle))
                {
                    App.MainForm.FavoritesTree.SetAllowDrop(false);
                }
            }
            if (this.tree == App.MainForm.FavoritesTree)
            {
                App.MainForm.AllSearchesTree.SetAllowDrop(false);
            }

            var sourceNode = X1TreeViewNode.dragNode as SearchTreeNode;
            // for now these cant go anywhere
            if (sourceNode != null && sourceNode.IsServerSubFolder)
            {
                App.MainForm.FavoritesTree.SetAllowDrop(false);
                App.MainForm.AllSearchesTree.SetAllowDrop(false);
            }
        }

        /// <summary>
        /// Only nodes of the Favorites tree rebuild the search tabs when a drag ends.
        /// </summary>
        void HandleEndDrag(object sender, EventArgs args)
        {
            if (this.tree == App.MainForm.FavoritesTree)
            {
                App.MainForm.searchTabs.Rebuild();
            }
        }

        /// <summary>
        /// Delete runs the tree's delete action and rebuilds the tabs, but not while a node name is
        /// being edited, where Delete must act on the text. Marking the key handled stops other
        /// handlers from acting on the same press.
        /// </summary>
        void HandlePreviewKeyUp(object sender, KeyEventArgs args)
        {
            if (args.Key == Key.Delete && !searchTree.Editing)
            {
                ToLogic.HandleSearchTreeDeleteClick();
                App.MainForm.searchTabs.Rebuild();
                args.Handled = true;
            }
        }

        /// <summary>
        /// Children are always SearchTreeNodes sharing this node's SearchTree, which the casts
        /// throughout this class rely on.
        /// </summary>
        public override X1TreeViewNode AddChild()
        {
            X1TreeViewNode child = new SearchTreeNode(searchTree, this);
            Nodes.Add(child);
            return child;
        }

        /// <summary>
        /// Starts an index-based walk over Nodes in either direction and returns the first
        /// non-guided-nav child handle, or IntPtr.Zero if there is none. The caller passes iter to
        /// GetNextChild for each further child.
        /// </summary>
        public IntPtr BeginChildEnum(out int iter, bool reverse)
        {
            if (reverse)
            {
                iter = Nodes.Count - 1;
            }
            else
            {
                iter = 0;
            }
            return GetNextChild(ref iter, reverse);
        }

        /// <summary>
        /// Returns the handle at iter, moves iter one step, and recurses past guided-navigation
        /// nodes. Example: with Nodes [searchA, category, searchB] going forward, successive calls
        /// return searchA, then searchB (iter moves from 1 to 3), then IntPtr.Zero because iter
        /// equals Count. An empty list returns IntPtr.Zero at once in both directions.
        /// </summary>
        public IntPtr GetNextChild(ref int iter, bool reverse)
        {
            if ((reverse && iter < 0) || (!reverse && iter == Nodes.Count))
            {
                return IntPtr.Zero;
            }

            SearchTreeNode node = (SearchTreeNode)Nodes[iter];
            if (reverse)
            {
                iter--;
            }
            else
            {
                iter++;
            }

            if (node.IsGuidedNav)
            {
                return GetNextChild(ref iter, reverse);
            }

            return node.Handle;
        }

        /// <summary>
        /// Maps a stored type code to SearchNodeTypes, with unknown codes falling back to Search.
        /// isFolder is true only for a plain Folder, so server folders do not set that flag.
        /// </summary>
        void SetTypeFromTypeString(string s)
        {
            switch (s)
            {
                case SEARCH_NODE_TYPE:
                    type = SearchNodeTypes.Search;
                    break;
                case FOLDER_NODE_TYPE:
                    type = SearchNodeTypes.Folder;
                    break;
                case SERVER_FOLDER_NODE_TYPE:
                    type = SearchNodeTypes.ServerFolder;
                    break;
                case SERVER_STATUS_NODE_TYPE:
                    type = SearchNodeTypes.ServerStatus;
                    break;
                default:
                    type = SearchNodeTypes.Search;
                    break;
            }

            isFolder = (type == SearchNodeTypes.Folder);
        }

        /// <summary>
        /// Stores "name=value", replacing the first entry for that name or appending a new one.
        /// DisplayName goes only to the label, and NodeType also updates the type before being
        /// stored. An entry matches only if it starts with "name=", so "ServerLoc" does not match
        /// "ServerLocX=...".
        /// </summary>
        public void SetProperty(string name, string value)
        {
            if (name == NODE_DISPLAY_NAME)
            {
                DisplayName = value;
                return;
            }

            if (name == NODE_TYPE)
            {
                SetTypeFromTypeString(value);
            }

            string match = name + "=";

            for (int i = 0; i < properties.Count; ++i)
            {
                int index = properties[i].IndexOf(match);
                if (index == 0)
                {
                    properties[i] = match + value;
                    return;
                }
            }

            properties.Add(match + value);
        }

        /// <summary>
        /// Returns the text after "name=" in the first entry that starts with it, or an empty
        /// string if there is none. The Is... properties treat that empty result as unset. Example:
        /// with entries NodeType=s and ServerLoc=x, GetProperty("ServerLoc") returns "x".
        /// </summary>
        public string GetProperty(string name)
        {
            if (name == NODE_DISPLAY_NAME)
            {
                return DisplayName;
            }

            string match = name + "=";
            foreach (string prop in properties)
            {
                int index = prop.IndexOf(match);
                if (index == 0)
                {
                    return prop.Substring(match.Length);
                }
            }

            return "";
        }

        public void UpdateEnabledState()
        {
            // Whether the node can be focused is decided by ToLogic for this handle, and the
            // answer is re-read on each call.
            IsEnabled = ToLogic.CanFocusNode(Handle);
        }

        /// <summary>
        /// Marks this node as the context-menu target only if no menu is already opening, so the
        /// first node to get the release wins. The shared mouseDownNode is cleared either way.
        /// </summary>
        void HandleRightMouseButtonUp(object sender, MouseEventArgs args)
        {
            if (!searchTree.ContextMenuIsOpening)
            {
                searchTree.ContextMenuNode = this;
                searchTree.ContextMenuIsOpening = true;
            }
            X1TreeViewNode.mouseDownNode = null;
        }

        /// <summary>
        /// The hint is fetched again on every mouse entry. An empty hint sets the tooltip to null,
        /// so no empty tooltip appears.
        /// </summary>
        void HandleMouseEnter(object sender, MouseEventArgs args)
        {
            string hintText = ToLogic.GetNodeHintText(Data);
            if (hintText != "")
            {
                ToolTip = hintText;
            }
            else
            {
                ToolTip = null;
            }
        }

        /// <summary>
        /// Moves the node with the given handle under the shared dropTarget. It does nothing if the
        /// node cannot be found or no drop target is set.
        /// </summary>
        public static void HandleNodeDrop(bool isFavorites, IntPtr nodeHandle)
        {
            SearchTreeNode node = FromHandle(nodeHandle);
            if (node == null || dropTarget == null)
            {
                return;
            }
            
            node.MoveTo(X1TreeViewNode.dropTarget);
        }

        /// <summary>
        /// Accepts only SearchTreeNode drags. A server search that is not in local searches may be
        /// dropped only into the Favorites tree.
        /// </summary>
        protected override bool CanDrop()
        {
            if (!(X1TreeViewNode.dragNode is SearchTreeNode))
            {
                return false;
            }
            
            if (((SearchTreeNode)X1TreeViewNode.dragNode).IsNonLocalServerSearch &&
                this.tree != App.MainForm.FavoritesTree)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs once per search. If the search already has children, nothing is added, so selecting
        /// it again does not duplicate the categories.
        /// </summary>
        public void InitializeGuidedNavCategoryNodes()
        {
            if (!IsSearch || Items.Count > 0)
            {
                return;
            }

            int field;
            string displayName;
            string colName;
            int index = 0;
            // GetNextSearchFacet advances index and reports each facet's display name, column and
            // field until it returns false. A field of -1 selects the date-range branch of
            // GenerateFacetNodes.
            while (ToLogic.GetNextSearchFacet(this.Data, ref index, out displayName, out colName, out field))
            {
                SearchTreeNode newChild = (SearchTreeNode)AddChild();
                newChild.type = SearchNodeTypes.Category;
                newChild.DisplayName = displayName;
                newChild.guidedNavColumnName = colName;
                newChild.guidedNavField = field;
                newChild.ImageIndex = -1;

                // Need a dummy child in order to show the expander arrow
                SearchTreeNode dummyChild = (SearchTreeNode)newChild.AddChild();
                dummyChild.ImageIndex = -1;
                dummyChild.type = SearchNodeTypes.Placeholder;
            }
        }
        
        /// <summary>
        /// Serializes the properties as one "name=value" per line, each ending in a newline. A
        /// DisplayName line appears only if one arrived through the setter, because SetProperty
        /// never stores it.
        /// </summary>
        public string PropertyText
        {
            get
            {
                StringBuilder buf = new StringBuilder();

                foreach (string s in properties)
                {
                    buf.Append(s);
                    buf.Append("\n");
                }

                return buf.ToString();
            }
            // Replaces all properties with the lines of the given text, keeping every line
            // including DisplayName lines. It then derives the type from NodeType.
            set
            {
                StringReader reader = new StringReader(value);
                properties.Clear();

                string line = reader.ReadLine();
                while (line != null)
                {
                    // When several DisplayName lines are present, the label ends up holding the
                    // last one, because the reassignment at the end reads the label back.
                    if (line.IndexOf(NODE_DISPLAY_NAME + "=") == 0)
                    {
                        DisplayName = line.Substring(NODE_DISPLAY_NAME.Length + 1);
                    }
                    properties.Add(line);
                    line = reader.ReadLine();
                }

                SetTypeFromTypeString(GetProperty(NODE_TYPE));
                DisplayName = GetProperty(NODE_DISPLAY_NAME);
            }
        }

        /// <summary>
        /// The display name exists only as the label text, so inline edits, SetProperty and
        /// PropertyText all change the same value.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return label.Text;
            }
            set
            {
                label.Text = value;
            }
        }

        public string NodeType
        {
            get
            {
                return GetProperty(NODE_TYPE);
            }
        }

        public SearchNodeTypes Type
        {
            get { return type; }
        }

        public bool IsSearch
        {
            get { return type == SearchNodeTypes.Search; }
        }

        public bool IsServerFolder
        {
            get { return type == SearchNodeTypes.ServerFolder; }
        }

        // is this folder 'in' a server? (i.e. a sub-folder under Local or Favorites or Search All)
        public bool IsServerSubFolder
        {
            // Any non-empty NodeUid marks a node this way, whatever its type.
            get { return GetProperty(NODE_UID) != ""; }
        }

        public bool IsServerStatus
        {
            get { return type == SearchNodeTypes.ServerStatus; }
        }

        public bool IsNonLocalServerSearch
        {
            // CanDrop uses this to keep such searches out of every tree except Favorites.
            get { return IsServerSearch && !IsInLocalSearches; }
        }

        public bool IsServerSearch
        {
            get { return IsSearch && GetProperty(NODE_SERVER_LOC) != ""; }
        }

        public bool IsInLocalSearches
        {
            get { return IsSearch && GetProperty(NODE_SERVER_INLOCALSEARCHES) == NODE_PROP_TRUE; }
        }

        public bool IsGuidedNav
        {
            // Relies on the declaration order of SearchNodeTypes: every value ordered at or after
            // Category counts as guided navigation and is skipped by GetNextChild. New members
            // must be placed with this in mind.
            get { return type >= SearchNodeTypes.Category; }
        }

        /// <summary>
        /// After the base stores the data, read-only search nodes are locked. This only ever sets
        /// IsReadOnly to true, never back to false.
        /// </summary>
        protected override void SetData(IntPtr value)
        {
            base.SetData(value);
            if (ToLogic.IsReadOnlySearchNode(Handle))
            {
                IsReadOnly = true;
            }
        }

        protected override bool IsDraggable
        {
            // Server status rows cannot be dragged, and every other type can.
            get { return !IsServerStatus; }
        }

        private SearchTree searchTree;
        private List<string> properties;
        private SearchNodeTypes type;
        /// <summary>
        /// Facet value that UpdateGuidedNavSearch writes into the column header.
        /// </summary>
        private string guidedNavSearch;
        /// <summary>
        /// Column that a category or term filters on; categories copy it to their terms.
        /// </summary>
        private string guidedNavColumnName;
        /// <summary>
        /// Field from GetNextSearchFacet: zero or more for value facets, -1 for date ranges.
        /// </summary>
        private int guidedNavField;

        /// <summary>
        /// For facet terms, the search they were generated under; null for every other node.
        /// </summary>
        public SearchTreeNode rootSearchNode;
    }
}
