/*
 * Dialog that names a new saved search and chooses the folder it goes in. The constructor
 * localizes the labels and proposes an unused default name. It then builds a picker tree under an
 * "all searches" entry that mirrors only the folder nodes of the main form's all-searches tree. OK
 * passes the trimmed name, description, chosen folder handle and the source node's icon to the
 * logic layer. It closes the dialog only when creation succeeds; otherwise the name is selected
 * again for editing.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace DALLATIX 
{
    public partial class SaveSearchAsDialog : Window
    {
        private SearchTreeNode node;
        private X1TreeView createInTreeView;

        public SaveSearchAsDialog(SearchTreeNode n)
        {
            InitializeComponent();
            Title = ToLogic.GetTranslatedText("TSaveSearchAsForm.TSaveSearchAsForm");
            nameLabel.Content = ToLogic.GetTranslatedText("TSaveSearchAsForm.Label1");
            descLabel.Content = ToLogic.GetTranslatedText("TSaveSearchAsForm.Label3");
            createInLabel.Content = ToLogic.GetTranslatedText("TSaveSearchAsForm.Label2");
            okButton.Content = ToLogic.GetTranslatedText("TSaveSearchAsForm.OkayButton");
            cancelButton.Content = ToLogic.GetTranslatedText("TSaveSearchAsForm.Button2");
            
            node = n;

            // The logic layer turns the translated default into a name not yet used by another
            // search.
            nameTextBox.Text = ToLogic.GetNextAvailableSearchName(ToLogic.GetTranslatedText("MY_NEW_SEARCH"));
            descTextBox.Text = "";

            createInTreeView = new X1TreeView(false);
            createInGrid.Children.Add(createInTreeView);

            // This top entry gets no DataObject, so choosing it sends IntPtr.Zero as the folder
            // handle.
            X1TreeViewNode child = createInTreeView.RootNode.AddChild();
            child.Caption = ToLogic.GetTranslatedText("ALL_SEARCHES");
            child.ImageIndex = X1TreeView.FolderImageIndex;
            // A null node makes AddNodesChildren start from the main form's all-searches root.
            AddNodesChildren(null, child);
            child.Expand(true);
            child.IsSelected = true;

            nameTextBox.TabIndex = 0;
            descTextBox.TabIndex = 1;
            createInTreeView.TabIndex = 2;
            okButton.TabIndex = 3;
            cancelButton.TabIndex = 4;
            
            nameTextBox.Focus();
            nameTextBox.SelectAll();
            nameTextBox.MaxLength = SearchTreeNode.MAX_SEARCH_NAME_LENGTH;
        }
            
        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            Utils.RemoveMinMaxButtons(this);
        }

        private void HandleOkButtonClick(object sender, RoutedEventArgs e)
        {
            // Stays -1 when the dialog was opened without a source node.
            int iconIndex = -1;
            
            if (node != null)
            {
                iconIndex = ToLogic.GetNodeDataIconIndex(node.Data);
            }

            // Ensures a selection exists, so selectedNode below cannot be null.
            if (createInTreeView.SelectedNode == null)
                createInTreeView.RootNode.GetFirstChild().IsSelected = true;

            X1TreeViewNode selectedNode = createInTreeView.SelectedNode;

            // DataObject is a SearchTreeNode for folder entries and null for the top entry.
            SearchTreeNode n = (SearchTreeNode)selectedNode.DataObject;
            IntPtr folderHandle = IntPtr.Zero;

            if (n != null)
                folderHandle = n.Handle;

            // Setting DialogResult to true closes the dialog; on failure the dialog stays open.
            if (ToLogic.CreateNewSearchAs(nameTextBox.Text.Trim(), descTextBox.Text.Trim(), folderHandle, iconIndex))
                DialogResult = true;
            else
            {
                nameTextBox.Focus();
                nameTextBox.SelectAll();
            }
        }

        private void AddNodesChildren(SearchTreeNode n, X1TreeViewNode parentNode)
        {
            if (n == null)
                n = (SearchTreeNode)App.MainForm.AllSearchesTree.RootNode;

            // Only folders are copied and recursed into, so searches never appear and the picker
            // shows the folder hierarchy alone.
            for (SearchTreeNode node = (SearchTreeNode)n.GetFirstChild(); node != null; node = (SearchTreeNode)n.GetNextChild(node))
            {
                if (node.IsFolder)
                {
                    X1TreeViewNode child = parentNode.AddChild();
                    child.Caption = node.DisplayName;
                    child.ImageIndex = X1TreeView.FolderImageIndex;
                    child.DataObject = node;
                
                    AddNodesChildren(node, child);
                }
            }
        }

        private void HandleNameTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            // okButton can still be null if this event fires while the XAML is being loaded.
            if (okButton != null)
                okButton.IsEnabled = nameTextBox.Text.Trim() != "";
        }
    }
}
