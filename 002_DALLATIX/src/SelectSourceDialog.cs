/*
 * Shows a modal window listing data sources in a tree: a root "All" node, a "Remote" group filled
 * from the XES namespace, and one node per federator plugin with a child for each of its
 * connections. Each node's type is carried in its ImageIndex, which holds an icon index from
 * InitIconLists, and local and remote nodes carry their source index in DataObject. Checkbox
 * changes are written back to the source settings only when OK is pressed. Add, edit and remove go
 * through AddEditSourceDialog or ToLogic and then rebuild the tree with UpdateSourceTree, which
 * keeps expansion, checks and selection across the rebuild. The static Show methods keep the open
 * instance in a static field, so the static federator handlers can reach it and its add/edit
 * sub-dialog while it is showing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Threading;

namespace DALLATIX
{
    /// <summary>
    /// Interaction logic for SelectSourceDialog.xaml
    /// </summary>
    public partial class SelectSourceDialog : Window
    {
        /// <summary>
        /// Set only while a static Show method's modal call is running and cleared afterwards; the
        /// static federator handlers test it for null to decide whether an open dialog should
        /// receive a message.
        /// </summary>
        private static SelectSourceDialog selectSourceForm = null;
        /// <summary>
        /// Setting keys passed to GetSourceSetting and SetSourceSetting; NAMEID_LOC and NAMEID_USER
        /// are also passed to GetTranslatedText to get the labels in SetDetails.
        /// </summary>
        private const string NAMEID_LOC                  = "Location";
        private const string NAMEID_USER                 = "Username";
        private const string NAMEID_ENABLED              = "Enabled";
        private const string NAMEID_SRCNAME              = "Source Name";
        /// <summary>
        /// Namespace under which remote sources are stored and listed; it is also passed to
        /// GetSourceIDs to fill the Remote group.
        /// </summary>
        private const string NAMESPACE_XES               = "XES";
        /// <summary>
        /// Values that SaveNode writes to the Enabled setting.
        /// </summary>
        private const string CHECKBOX_VALUE_CHECKED      = "yes";
        private const string CHECKBOX_VALUE_UNCHECKED    = "no";

        private X1TreeView                      sourceTreeView;
        private X1TreeViewNode                  rootNode;
        /// <summary>
        /// Translated details text captured in the constructor, shown again whenever the selected
        /// node has no source-specific details.
        /// </summary>
        private string                          defaultDetails;
        /// <summary>
        /// Passed by ref to ShowForAdd and ShowForEdit; the static handlers compare its GetSrcIndex
        /// with an incoming source index to route status updates to it.
        /// </summary>
        private AddEditSourceDialog             addServerDlg;
        /// <summary>
        /// Makes HandleLoaded open the add flow after auto-selecting; when it is false and an edit
        /// id is set, the edit flow opens instead.
        /// </summary>
        private bool                            autoAddNotEdit;
        /// <summary>
        /// These icon indices double as node-type tags, because each node's ImageIndex is compared
        /// against them. They stay zero until InitIconLists runs, so it must run before any tree is
        /// built.
        /// </summary>
        private static int                      NODE_TYPE_ALL;
        private static int                      NODE_TYPE_LOCAL;
        private static int                      NODE_TYPE_REMOTE;
        private static int                      NODE_TYPE_COLLECTION;
        private static int                      NODE_TYPE_XES;
        private static int                      NODE_TYPE_FEDERATOR;

        /// <summary>
        /// Registers each bitmap with X1TreeView and stores the index it returns as that node
        /// type's tag.
        /// </summary>
        public static void InitIconLists()
        {
            NODE_TYPE_ALL        = X1TreeView.AddCustomIconToIconLists("srcall.bmp");
            NODE_TYPE_LOCAL      = X1TreeView.AddCustomIconToIconLists("srclocal.bmp");
            NODE_TYPE_REMOTE     = X1TreeView.AddCustomIconToIconLists("srcremote.bmp");
            NODE_TYPE_COLLECTION = X1TreeView.AddCustomIconToIconLists("srccollection.bmp");
            NODE_TYPE_XES        = X1TreeView.AddCustomIconToIconLists("srcxes.bmp");
            NODE_TYPE_FEDERATOR  = X1TreeView.AddCustomIconToIconLists("srcfederator.bmp");
        }

        /// <summary>
        /// UInt32.MaxValue means there is no source to auto-edit; only ShowEditSourceDialog sets a
        /// real id.
        /// </summary>
        uint autoEditSourceId    = UInt32.MaxValue;
        /// <summary>
        /// An empty string means there is no plugin to auto-select.
        /// </summary>
        string autoSelectPluginName = "";

        /// <summary>
        /// Private, so instances come only from the static Show methods; it translates the
        /// captions, creates the tree and fills it before the window is shown.
        /// </summary>
        private SelectSourceDialog()
        {
            InitializeComponent();

            Title                 = ToLogic.GetTranslatedText("TSelectSourceForm.TSelectSourceForm");
            sourceLabel.Content   = ToLogic.GetTranslatedText("TSelectSourceForm.Label1");
            // Every '&' is removed from the translated action and button captions before they are
            // shown.
            addButton.Content     = ToLogic.GetTranslatedText("TSelectSourceForm.AddAction").Replace("&", "");
            editButton.Content    = ToLogic.GetTranslatedText("TSelectSourceForm.EditAction").Replace("&", "");
            removeButton.Content  = ToLogic.GetTranslatedText("TSelectSourceForm.RemoveAction").Replace("&", "");
            createSearchButton.Content = ToLogic.GetTranslatedText("TSelectSourceForm.CreateSearchAction").Replace("&", "");
            detailsGroupBox.Header= ToLogic.GetTranslatedText("TSelectSourceForm.DetailsGroupBox");
            detailsTextBlock.Text = ToLogic.GetTranslatedText("TSelectSourceForm.DetailsLabel");
            okButton.Content      = ToLogic.GetTranslatedText("TSelectSourceForm.OkButton").Replace("&", "");
            cancelButton.Content  = ToLogic.GetTranslatedText("TSelectSourceForm.CancelButton").Replace("&", "");

            // The tree control is created in code and placed in sourceGrid. Its selection handler
            // is attached before the first fill.
            sourceTreeView = new X1TreeView(true);
            sourceTreeView.SelectedItemChanged += HandleSourceSelectionChanged;
            sourceGrid.Children.Add(sourceTreeView);

            // This must be read after DetailsLabel has been assigned above; otherwise the default
            // would be the text from the markup.
            defaultDetails  = detailsTextBlock.Text;

            sourceTreeView.TabIndex = 0;
            addButton.TabIndex      = 1;
            editButton.TabIndex     = 2;
            removeButton.TabIndex   = 3;
            createSearchButton.TabIndex= 4;
            okButton.TabIndex       = 5;
            cancelButton.TabIndex   = 6;

            // On this first call rootNode is null, so no earlier state is saved, and the tree is
            // shown with the root expanded and focused.
            UpdateSourceTree();
            sourceTreeView.Focus();
        }

        /// <summary>
        /// When an edit id is set, it takes precedence over a plugin name. The button handlers are
        /// called with null sender and args, which they do not read. If no node matches, the
        /// selection stays where UpdateSourceTree put it, and the handler acts on that node.
        /// </summary>
        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            Utils.RemoveMinMaxButtons(this);
            if (autoEditSourceId != UInt32.MaxValue)
            {
                AutoSelectSourceNode(rootNode);
                if (autoAddNotEdit)
                {
                    HandleAddButtonClick(null, null);
                }
                else
				{
					HandleEditButtonClick(null, null);
				}
            }
            else if (autoSelectPluginName != "")
            {
                // The plugin name is matched against federator node captions. This path can only
                // open add; it never opens edit.
                AutoSelectPluginNode(rootNode);
                if (autoAddNotEdit)
                {
                    HandleAddButtonClick(null, null);
                }
            }
        }

        /// <summary>
        /// SaveNode walks the whole tree from the root, so every checkbox is written back before
        /// the dialog closes with a true result.
        /// </summary>
        private void HandleOkButtonClick(object sender, RoutedEventArgs e)
        {
            SaveNode(rootNode);
            this.DialogResult = true;
        }

        /// <summary>
        /// Returns without showing anything when the feature is disabled. The instance stays in
        /// selectSourceForm only until X1ShowDialog returns.
        /// </summary>
        public static void ShowSelectSourceDialog(string autoPlugin, bool autoAdd)
        {
            if (!ToLogic.IsSelectSourceFeatureEnabled())
            {
                return;
            }

            selectSourceForm = new SelectSourceDialog();
            selectSourceForm.autoSelectPluginName = autoPlugin;
            selectSourceForm.autoAddNotEdit = autoAdd;
            Utils.X1ShowDialog(selectSourceForm);
            selectSourceForm = null;
        }

        /// <summary>
        /// Turns a native node handle into a source id and opens the dialog in edit mode.
        /// autoAddNotEdit keeps its default of false, so HandleLoaded opens the edit flow.
        /// </summary>
        public static void ShowEditSourceDialog(IntPtr nodeData)
        {
			uint sourceid = ToLogic.GetSourceIdForEdit(nodeData);

            selectSourceForm = new SelectSourceDialog();
            selectSourceForm.autoEditSourceId = sourceid;
            Utils.X1ShowDialog(selectSourceForm);
            selectSourceForm = null;
        }

        /// <summary>
        /// If an open add/edit dialog is working on the same source index, the message is shown
        /// there as an error. Otherwise, when the source has a non-empty namespace, a separate
        /// error dialog is shown. If the user confirms, the plugin is asked to edit the source and
        /// any open tree is rebuilt.
        /// </summary>
        public static void HandleFederatorStatusMessage(string s, int srcIndex, bool loginFailure)
        {
            if (selectSourceForm != null && selectSourceForm.addServerDlg != null &&
                selectSourceForm.addServerDlg.GetSrcIndex() == srcIndex)
            {
                selectSourceForm.addServerDlg.SetStatusToLogic(AddEditSourceStatus.Error);
                selectSourceForm.addServerDlg.SetStatusLabelCaption(s);
            }
            else
            {
                string namespc;
                if (ToLogic.GetNamespaces((uint)srcIndex, out namespc) && namespc != "")
                {
                    bool okToEdit = AddEditSourceDialog.ShowForError(srcIndex, loginFailure, s);
                    if (okToEdit)
                    {
                        ToLogic.PluginEditSource(namespc, srcIndex, loginFailure);
                        if (selectSourceForm != null)
                            selectSourceForm.UpdateSourceTree();
                    }
                }
            }
        }

        /// <summary>
        /// Called when a federator source has been added: the open tree is rebuilt, and a
        /// sub-dialog waiting on that id gets the parent folder node and is marked Done.
        /// </summary>
        public static void HandleAddFederatorSource(UInt32 sourceid, IntPtr parentNode)
        {
            if (selectSourceForm != null)
            {
                selectSourceForm.UpdateSourceTree();
                if (selectSourceForm.addServerDlg != null && selectSourceForm.addServerDlg.GetSrcIndex() == (int)sourceid)
                {
                    selectSourceForm.addServerDlg.SetFolderNode(parentNode);
                    selectSourceForm.addServerDlg.SetStatusToLogic(AddEditSourceStatus.Done);
                }
            }
        }

        /// <summary>
        /// Depth-first search. Local and remote nodes are compared by source id without descending,
        /// and all other nodes are searched through their children. It stops at the first match,
        /// which it brings into view and focuses.
        /// </summary>
        private bool AutoSelectSourceNode(X1TreeViewNode n)
        {
            if (n.ImageIndex == NODE_TYPE_LOCAL || n.ImageIndex == NODE_TYPE_REMOTE)
            {
                // Both sides are cast to int because DataObject holds a boxed int source index for
                // local and remote nodes.
                if ((int)autoEditSourceId == (int)n.DataObject)
                {
                    n.MakeVisible();
                    sourceTreeView.SetFocusedNode(n);
                    return true;
                }
            }
            else
            {
                for (int i = 0; i < n.NumChildren; i++)
                {
                    if (AutoSelectSourceNode(n.GetNode(i)))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same walk as AutoSelectSourceNode, but it matches federator nodes by caption and
        /// descends into every other node.
        /// </summary>
        private bool AutoSelectPluginNode(X1TreeViewNode n)
        {
            if (n.ImageIndex == NODE_TYPE_FEDERATOR)
            {
                if (autoSelectPluginName == n.Caption)
                {
                    n.MakeVisible();
                    sourceTreeView.SetFocusedNode(n);
                    return true;
                }
            }
            else
            {
                for (int i = 0; i < n.NumChildren; i++)
                {
                    if (AutoSelectPluginNode(n.GetNode(i)))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the whole tree from ToLogic. When a tree already exists, it first saves the
        /// captions of expanded nodes, each node's check state by caption, and the selection. The
        /// selection is saved as a source index, or as a caption for nodes without one. Because the
        /// node objects are new after clearing, these are reapplied by caption or id.
        /// </summary>
        private void UpdateSourceTree()
        {
            var expansion      = default(List<string>);
            var checks         = default(List<CheckObj>);
            var selectedSrcIdx = -1;
            var selectedTxt    = "";

            if (rootNode != null)
            {
                expansion = new List<string>();
                SaveExpansion(rootNode, expansion);
                checks = new List<CheckObj>();
                SaveChecks(rootNode, checks);
                var oldSel = sourceTreeView.SelectedNode;
                if (oldSel != null)
                {
                    // Nodes without a DataObject leave selectedSrcIdx at -1, so the caption is
                    // kept instead. For example, a selected Remote group saves -1 and "Remote".
                    if (oldSel.DataObject != null) selectedSrcIdx = (int)oldSel.DataObject;
                    if (selectedSrcIdx < 0) selectedTxt = oldSel.Caption;
                }
            }

            // Clears everything under the control's RootNode; the "All" node becomes its one
            // top-level child.
            sourceTreeView.RootNode.DeleteChildren();
            rootNode = sourceTreeView.RootNode.AddChild();
            rootNode.Caption        = ToLogic.GetTranslatedText("All");
            rootNode.CheckState     = X1TreeView.CHECK_STATE_EMPTY;
            rootNode.ImageIndex     = NODE_TYPE_ALL;
            rootNode.DataObject     = null;
            rootNode.CanCheckIfLeaf = false;

            // The Remote group is added even when there are no remote sources.
            var sourceIDs = new List<int>();
            ToLogic.GetSourceIDs(NAMESPACE_XES, sourceIDs);
            var xesParentNode = rootNode.AddChild();
            xesParentNode.Caption = ToLogic.GetTranslatedText("Remote");
            xesParentNode.ImageIndex = NODE_TYPE_XES;
            xesParentNode.DataObject = null;
            xesParentNode.CanCheckIfLeaf = false;

            // One remote node is added per returned id, and the loop position is passed as the
            // source index.
            for (int ix = 0; ix < sourceIDs.Count; ix++)
            {
                AddServerNode(xesParentNode, ix);
            }

            int idx;
            string pluginName;
            IntPtr namespacesHandle;

            // Walks the federator plugins with the idx cursor. Plugins with an empty name are
            // skipped, and each of the others gets a node holding its connections.
            if (ToLogic.BeginFederatorPluginStringEnum(out idx, out pluginName, out namespacesHandle))
            {
                do
                {
                    if (pluginName != "")
                    {
                        AddLocalFederatorNode(rootNode, pluginName);
                    }
                }
                while (ToLogic.GetNextFederatorPluginString(ref idx, out pluginName, out namespacesHandle));
            }

            // Adds a "None" placeholder under the root when it has no children.
            if (rootNode.NumChildren == 0)
            {
                AddNoneNode(rootNode);
            }

            if (checks != null)
            {
                // Checks are restored before rootNode.UpdateCheckState, so that call sees the
                // restored states.
                this.RestoreChecks(rootNode, checks);
            }

            rootNode.UpdateCheckState();

            // A non-null expansion list means there was a previous tree to copy from. Otherwise
            // this is the first build, so the root is expanded and focused.
            if (expansion != null)
            {
                RestoreExpansion(rootNode, expansion);
                // If the saved selection matches no node, focus falls back to the root.
                RestoreSelection(rootNode, ref selectedSrcIdx, ref selectedTxt);
                if (sourceTreeView.SelectedNode == null)
                {
                    sourceTreeView.SetFocusedNode(rootNode);
                }
            }
            else
            {
                rootNode.Expand(false);
                sourceTreeView.SetFocusedNode(rootNode);
            }
        }

        /// <summary>
        /// The caption is the source's "Source Name" setting, or empty if it is missing. The box is
        /// checked when the source is enabled.
        /// </summary>
        private void AddLocalFederatorConnectionNode(X1TreeViewNode p, string pluginName, int sourceid)
        {
            string s;
            if (!ToLogic.GetSourceSetting(pluginName, (uint)sourceid, NAMEID_SRCNAME, out s))
                s = "";
            X1TreeViewNode n        = p.AddChild();
            n.Caption               = s;
            n.ImageIndex            = NODE_TYPE_LOCAL;
            n.DataObject            = sourceid;
            if (ToLogic.IsSourceEnabled(pluginName, (uint)sourceid))
            {
                n.CheckState        = X1TreeView.CHECK_STATE_FULL;
            }
            else
            {
                n.CheckState        = X1TreeView.CHECK_STATE_EMPTY;
            }
        }

        /// <summary>
        /// The caption is the plugin name, which AutoSelectPluginNode, HandleAddButtonClick and
        /// HandleRemoveButtonClick read back as the plugin or namespace name. No DataObject is
        /// assigned here.
        /// </summary>
        private void AddLocalFederatorNode(X1TreeViewNode p, string pluginName)
        {
            X1TreeViewNode n        = p.AddChild();
            n.Caption               = pluginName;
            n.ImageIndex            = NODE_TYPE_FEDERATOR;
            n.CanCheckIfLeaf        = false;

            var sourceIDs = new List<int>();
            ToLogic.GetSourceIDs(pluginName, sourceIDs);

            for (int ix = 0; ix < sourceIDs.Count; ix++)
            {
                AddLocalFederatorConnectionNode(n, pluginName, sourceIDs[ix]);
            }
        }
        /// <summary>
        /// A remote node's caption is its Location setting, or empty if that is missing.
        /// </summary>
        private void AddServerNode(X1TreeViewNode p, int srcIndex)
        {
            string s;
            if (!ToLogic.GetSourceSetting(NAMESPACE_XES, (uint)srcIndex, NAMEID_LOC, out s))
                s = "";
            X1TreeViewNode n        = p.AddChild();
            n.Caption               = s;
            n.ImageIndex            = NODE_TYPE_REMOTE;
            n.DataObject            = srcIndex;
            if (ToLogic.IsSourceEnabled(NAMESPACE_XES, (uint)srcIndex))
            {
                n.CheckState        = X1TreeView.CHECK_STATE_FULL;
            }
            else
            {
                n.CheckState        = X1TreeView.CHECK_STATE_EMPTY;
            }
        }

        /// <summary>
        /// An ImageIndex of -1 matches no node type, so selecting this node falls to the last
        /// branch of the selection handler, which disables the action buttons.
        /// </summary>
        private void AddNoneNode(X1TreeViewNode p)
        {
            X1TreeViewNode n        = p.AddChild();
            n.Caption               = ToLogic.GetTranslatedText("None");
            n.ImageIndex            = -1;   // No icon.
            n.CheckState            = X1TreeView.CHECK_STATE_NONE;
            n.DataObject            = null;
            n.CanCheckIfLeaf        = false;
        }

        /// <summary>
        /// Only nodes that have children are recorded, and they are recorded by caption, so
        /// expanded nodes with the same caption share one entry.
        /// </summary>
        private void SaveExpansion(X1TreeViewNode n, List<string> expansion)
        {
            if (n.NumChildren > 0)
            {
                if (n.IsExpanded) expansion.Add(n.Caption);
                for (var ix = 0; ix < n.NumChildren; ix++)
                {
                    SaveExpansion(n.GetNode(ix), expansion);
                }
            }
        }

        /// <summary>
        /// Every node whose caption is in the list is expanded, including any other node with the
        /// same caption.
        /// </summary>
        private void RestoreExpansion(X1TreeViewNode n, List<string> expansion)
        {
            if (n.NumChildren > 0)
            {
                if (expansion.IndexOf(n.Caption) >= 0)
                {
                    n.Expand(false);
                }
                for (var ix = 0; ix < n.NumChildren; ix++)
                {
                    RestoreExpansion(n.GetNode(ix), expansion);
                }
            }
        }

        /// <summary>
        /// Records every node in pre-order, including the root and the group nodes.
        /// </summary>
        private void SaveChecks(X1TreeViewNode n, List<CheckObj> checks)
        {
            checks.Add(new CheckObj(n.Caption, n.CheckState));
            for (var ix = 0; ix < n.NumChildren; ix++)
            {
                this.SaveChecks(n.GetNode(ix), checks);
            }
        }

        /// <summary>
        /// The first saved entry with a matching caption wins. A node whose caption was not saved
        /// keeps the state its Add method gave it from IsSourceEnabled. For example, a source whose
        /// name changed keeps its stored enabled state rather than its old on-screen state.
        /// </summary>
        private void RestoreChecks(X1TreeViewNode n, List<CheckObj> checks)
        {
            foreach (CheckObj check in checks)
            {
                if (check.Caption == n.Caption)
                {
                    n.CheckState = check.State;
                    break;
                }
            }

            for (var ix = 0; ix < n.NumChildren; ix++)
            {
                this.RestoreChecks(n.GetNode(ix), checks);
            }
        }

        /// <summary>
        /// Leaves are matched by source id and other nodes by caption. After a match, the ref value
        /// is reset so no later node matches. A node matched by caption is not searched further.
        /// </summary>
        private void RestoreSelection(X1TreeViewNode n, ref int selectedSrcIndex, ref string selectedNodeText)
        {
            if (n.ImageIndex == NODE_TYPE_LOCAL || n.ImageIndex == NODE_TYPE_REMOTE)
            {
                if (selectedSrcIndex == (int)n.DataObject)
                {
                    sourceTreeView.SetFocusedNode(n);
                    selectedSrcIndex = -1;   // Don't use it again.
                }
            }
            else
            {
                if (selectedNodeText == n.Caption)
                {
                    sourceTreeView.SetFocusedNode(n);
                    selectedNodeText = "";   // Don't use it again.
                }
                else
                {
                    for (var ix = 0; ix < n.NumChildren; ix++)
                    {
                        RestoreSelection(n.GetNode(ix), ref selectedSrcIndex, ref selectedNodeText);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the selected node's ImageIndex as its type to set which buttons are enabled and
        /// what the details show. With no selection the type is -1, which falls to the last branch.
        /// </summary>
        private void HandleSourceSelectionChanged(object sender, RoutedPropertyChangedEventArgs<Object> e)
        {
            int nodeType;
            X1TreeViewNode n = sourceTreeView.SelectedNode;
            if (n == null)
                nodeType = -1;
            else
                nodeType = n.ImageIndex;

            if (nodeType == NODE_TYPE_ALL)
            {
                editButton.IsEnabled = false;
                removeButton.IsEnabled = false;
                createSearchButton.IsEnabled = false;
                SetDetails(n, -1, false);
            }
            else if (nodeType == NODE_TYPE_LOCAL)
            {
                // Edit and remove are enabled only when GetPluginDescriptionFromName succeeds for
                // this source's namespace; create-search is always enabled for local sources.
                string namespc;
                ToLogic.GetNamespaces((uint)(int)n.DataObject, out namespc);
                string pluginDescription;
                bool enabled = ToLogic.GetPluginDescriptionFromName(namespc, out pluginDescription);
                editButton.IsEnabled = enabled;
                removeButton.IsEnabled = enabled;
                createSearchButton.IsEnabled = true;
                SetDetails(n, (int)n.DataObject, true);
            }
            else if (nodeType == NODE_TYPE_REMOTE)
            {
                editButton.IsEnabled = true;
                removeButton.IsEnabled = true;
                createSearchButton.IsEnabled = false;
                SetDetails(n, (int)n.DataObject, false);
            }
            else if (nodeType == NODE_TYPE_COLLECTION)
            {
                editButton.IsEnabled = false;
                removeButton.IsEnabled = false;
                createSearchButton.IsEnabled = false;
                SetDetails(n, -1, false);
            }
            else if (nodeType == NODE_TYPE_XES)
            {
                editButton.IsEnabled = false;
                // Remove on the Remote group is enabled only when it has remote children, because
                // it removes all of them.
                removeButton.IsEnabled = n.NumChildren > 0;
                createSearchButton.IsEnabled = false;
                SetDetails(n, -1, false);
                // Replaces the default text that SetDetails has just set.
                detailsTextBlock.Text = ToLogic.GetTranslatedText("XESDetails");
            }
            else if (nodeType == NODE_TYPE_FEDERATOR)
            {
                // Uses the namespace of the first connection. With no connections, remove stays
                // disabled.
                bool enabled = false;
                if (n.NumChildren != 0)
                {
                    string namespc;
                    ToLogic.GetNamespaces((uint)(int)n.GetNode(0).DataObject, out namespc);
                    string pluginDescription;
                    enabled = ToLogic.GetPluginDescriptionFromName(namespc, out pluginDescription);
                }
                editButton.IsEnabled = false;
                removeButton.IsEnabled = enabled;
                createSearchButton.IsEnabled = false;
                SetDetails(n, -1, true);
            }
            else
            {
                editButton.IsEnabled = false;
                removeButton.IsEnabled = false;
                createSearchButton.IsEnabled = false;
                SetDetails(n, -1, false);
            }
        }

        /// <summary>
        /// A non-negative srcIndex shows the Location and Username settings, read from the source's
        /// own namespace for federator sources or from XES for remote ones. A negative srcIndex for
        /// a federator shows the plugin description found through its first child, or
        /// defaultDetails when that is empty. Any other case shows defaultDetails.
        /// </summary>
        private void SetDetails(X1TreeViewNode n, int srcIndex, bool federatorNotServer)
        {
            if (srcIndex >= 0)
            {
                string namespc;
                string loc;
                string user;
                if (federatorNotServer)
                {
                    ToLogic.GetNamespaces((uint)srcIndex, out namespc);
                }
                else
                {
                    namespc = NAMESPACE_XES;
                }
                if (!ToLogic.GetSourceSetting(namespc, (uint)srcIndex, NAMEID_LOC, out loc))
                    loc = "";
                if (!ToLogic.GetSourceSetting(namespc, (uint)srcIndex, NAMEID_USER, out user))
                    user = "";

                // The two-line source summary is shown without wrapping, while free-text
                // descriptions wrap.
                detailsTextBlock.TextWrapping = TextWrapping.NoWrap;
                detailsTextBlock.Text = ToLogic.GetTranslatedText(NAMEID_LOC) + loc + "\r\n" + ToLogic.GetTranslatedText(NAMEID_USER) + user;
            }
            else if (federatorNotServer)
            {
                string federatorPluginDetails = "";
                if (n != null && n.NumChildren != 0)
                {
                    string namespc;
                    ToLogic.GetNamespaces((uint)(int)n.GetNode(0).DataObject, out namespc);
                    ToLogic.GetPluginDescriptionFromName(namespc, out federatorPluginDetails);
                }
                detailsTextBlock.TextWrapping = TextWrapping.Wrap;
                if (federatorPluginDetails == "")
                {
                    detailsTextBlock.Text = defaultDetails;
                }
                else
                {
                    detailsTextBlock.Text = federatorPluginDetails;
                }
            }
            else
            {
                detailsTextBlock.TextWrapping = TextWrapping.Wrap;
                detailsTextBlock.Text = defaultDetails;
            }
        }

        /// <summary>
        /// Pre-order walk over the whole tree. Remote nodes always have their Enabled setting
        /// written. Local nodes are written only when the checkbox differs from the stored state,
        /// and then the plugin is told through PluginEditSource. Other nodes write nothing but are
        /// still descended into.
        /// </summary>
        private void SaveNode(X1TreeViewNode n)
        {
            string flag;
            int index;

            if (n.ImageIndex == NODE_TYPE_REMOTE)
            {
                index = (int)n.DataObject;
                if (n.IsChecked)
                {
                    flag = CHECKBOX_VALUE_CHECKED;
                }
                else
                {
                    flag = CHECKBOX_VALUE_UNCHECKED;
                }
                ToLogic.SetSourceSetting(NAMESPACE_XES, (uint)index, NAMEID_ENABLED, flag);
            }
            else if (n.ImageIndex == NODE_TYPE_LOCAL)
            {
                index = (int)n.DataObject;
                string namespc;
                if (ToLogic.GetNamespaces((uint)index, out namespc) && ToLogic.IsSourceEnabled(namespc, (uint)index) != n.IsChecked)
                {
                    if (n.IsChecked)
                    {
                        flag = CHECKBOX_VALUE_CHECKED;
                    }
                    else
                    {
                        flag = CHECKBOX_VALUE_UNCHECKED;
                    }
                    ToLogic.SetSourceSetting(namespc, (uint)index, NAMEID_ENABLED, flag);
                    ToLogic.PluginEditSource(namespc, index, false);
                }
            }

            for (int ix = 0; ix < n.NumChildren; ix++)
            {
                SaveNode(n.GetNode(ix));
            }
        }

        /// <summary>
        /// The namespace for the add dialog comes from the selection: a federator's caption, or the
        /// namespace of a selected local source; otherwise it is empty. The tree is rebuilt only
        /// when ShowForAdd reports a change.
        /// </summary>
        private void HandleAddButtonClick(object sender, RoutedEventArgs e)
        {
            var federatorNamespace = "";
            X1TreeViewNode n = sourceTreeView.SelectedNode;
            if (n != null)
            {
                if (n.ImageIndex == NODE_TYPE_FEDERATOR)
                {
                    federatorNamespace = n.Caption;
                }
                else if (n.ImageIndex == NODE_TYPE_LOCAL)
                {
                    if (n.DataObject != null)
                    {
                        ToLogic.GetNamespaces((uint)(int)n.DataObject, out federatorNamespace);
                    }
                }
            }
            bool changedSources = AddEditSourceDialog.ShowForAdd(federatorNamespace, ref addServerDlg);
            if (changedSources)
            {
                UpdateSourceTree();
            }
        }

        /// <summary>
        /// Works only for a node with a source index whose namespace is non-empty. It looks for a
        /// top-level folder in the main search tree whose caption equals the namespace, and passes
        /// its handle, or IntPtr.Zero when none matches, with the index and the source name, which
        /// falls back to the namespace.
        /// </summary>
        private void HandleCreateSearchButtonClick(object sender, RoutedEventArgs e)
        {
        	X1TreeViewNode n = sourceTreeView.SelectedNode;
        	if (n == null || n.DataObject == null)
               	return;
            string namespc;
            var index = (int)n.DataObject;
            ToLogic.GetNamespaces((uint)index, out namespc);
            if (namespc == "")
               	return;

            IntPtr node = IntPtr.Zero;
            SearchTreeNode searchNode = (SearchTreeNode)App.MainForm.AllSearchesTree.RootNode;
            int idx;
            // Walks the root's children with an enumeration cursor; a zero handle ends the walk.
            IntPtr n2 = searchNode.BeginChildEnum(out idx, false);
            while (n2 != IntPtr.Zero)
            {
                var n3 = SearchTreeNode.FromHandle(n2);
                if (n3.IsFolder && n3.Caption == namespc)
                {
                    node = n2;
                    break;
                }
                n2 = searchNode.GetNextChild(ref idx, false);
            }

            string s;
            if (!ToLogic.GetSourceSetting(namespc, (uint)index, NAMEID_SRCNAME, out s))
                s = namespc;
   			ToLogic.AddAndSelectNewSearchForCreate(node, index, s);
        }

        /// <summary>
        /// Acts only on local or remote nodes with a non-negative index. After a confirmed change
        /// to a local source, the plugin is notified before the tree is rebuilt.
        /// </summary>
        private void HandleEditButtonClick(object sender, RoutedEventArgs e)
        {
            X1TreeViewNode n = sourceTreeView.SelectedNode;
            if (n == null)
                return;

            bool local;
            if (n.ImageIndex == NODE_TYPE_LOCAL)
            {
                local = true;
            }
            else if (n.ImageIndex == NODE_TYPE_REMOTE)
            {
                local = false;
            }
            else
            {
                return;
            }

            int index = (int)n.DataObject;
            if (index < 0)
                return;

            bool changedSources = AddEditSourceDialog.ShowForEdit(index, local, ref addServerDlg);
            if (changedSources)
            {
                if (local)
                {
                    string namespc;
                    ToLogic.GetNamespaces((uint)index, out namespc);
                    ToLogic.PluginEditSource(namespc, index, false);
                }
                UpdateSourceTree();
            }
        }

        /// <summary>
        /// Chooses what to remove from the node type. The tree is rebuilt only if at least one
        /// removal reports success.
        /// </summary>
        private void HandleRemoveButtonClick(object sender, RoutedEventArgs e)
        {
            X1TreeViewNode n = sourceTreeView.SelectedNode;
            if (n == null)
                return;

            bool changedSources = false;
            if (n.ImageIndex == NODE_TYPE_XES)
            {
                // i advances only when a removal does not succeed, so after a removal the same
                // index is read again. The loop ends once no Location setting exists at i.
                for (var i = 0; ; )
                {
                    string s;
                    if (!ToLogic.GetSourceSetting(NAMESPACE_XES, (uint)i, NAMEID_LOC, out s))
                        break;
                    if (RemoveRemoteNode(i))
                    {
                        changedSources = true;
                    }
                    else
                    {
                        i++;
                    }
                }
            }
            else if (n.ImageIndex == NODE_TYPE_FEDERATOR)
            {
                // Each of the plugin's sources is removed separately, and RemoveLocalNode asks for
                // confirmation for each one.
                string federatorPluginName = n.Caption;
                var sourceIDs = new List<int>();
                ToLogic.GetSourceIDs(federatorPluginName, sourceIDs);
                for (int ix = 0; ix < sourceIDs.Count; ix++)
                {
                    if (RemoveLocalNode(sourceIDs[ix]))
                    {
                        changedSources = true;
                    }
                }
            }
            else if (n.ImageIndex == NODE_TYPE_REMOTE)
            {
                changedSources = RemoveRemoteNode((int)n.DataObject) ? true : changedSources;
            }
            else if (n.ImageIndex == NODE_TYPE_LOCAL)
            {
                changedSources = RemoveLocalNode((int)n.DataObject) ? true : changedSources;
            }

            if (changedSources)
            {
                UpdateSourceTree();
            }
        }

        /// <summary>
        /// Looks up the Location setting, or uses empty if it is missing, and has ToLogic delete
        /// the server folder with that location. No confirmation is asked here.
        /// </summary>
        private bool RemoveRemoteNode(int srcIndex)
        {
            string loc;
            if (!ToLogic.GetSourceSetting(NAMESPACE_XES, (uint)srcIndex, NAMEID_LOC, out loc))
                loc = "";
            return ToLogic.DeleteServerFolderNodeWithLocation(loc);
        }

        /// <summary>
        /// Negative indexes return false without asking. Otherwise "%s" in the translated query is
        /// replaced by the namespace plus " - name" when the source has a name; for example "Mail"
        /// and "Work" give "Mail - Work". The settings are removed only on Yes.
        /// </summary>
        private bool RemoveLocalNode(int srcIndex)
        {
            int index = srcIndex;
            if (index >= 0)
            {
                string namespc;
                string s;
                ToLogic.GetNamespaces((uint)index, out namespc);
                if (!ToLogic.GetSourceSetting(namespc, (uint)index, NAMEID_SRCNAME, out s))
                    s = "";
                if (s != "")
                    s = " - " + s;
                if (Utils.X1MessageDlg(ToLogic.GetTranslatedText("REMOVE_SERVER_FOLDER_QUERY").Replace("%s",
                                       namespc + s),
                                       ToLogic.GetTranslatedText("CONFIRM_DELETE"),
                                       Utils.MB_YESNO)
                    == Utils.IDYES)
                {
                    ToLogic.RemoveSourceSettings(srcIndex, true);
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// A caption and check state pair saved by SaveChecks so checkbox states survive a rebuild of
    /// the tree.
    /// </summary>
    internal class CheckObj
    {
        public string Caption;
        public int State;

        public CheckObj(string caption, int state)
        {
            this.Caption = caption;
            this.State = state;
        }
    }
}
