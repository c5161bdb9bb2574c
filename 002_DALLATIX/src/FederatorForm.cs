/*
 * Runs the page where the user picks which saved searches a federated search combines. On Loaded,
 * the page lists every eligible search in the search tree as a checkbox. It also greys out any
 * entry whose sources would overlap sources already chosen. The page publishes itself in a static
 * field, and the static OnCommit and HandleNameDescChanges act through that field. Reset must
 * therefore come before the page loads, and those methods only work after it has loaded. OnCommit
 * sends the UIDs of the checked entries to ToLogic to build the federated search.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using OUTSIDEXLib;

namespace DALLATIX
{
    public partial class FederationChooserPage : Page
    {

        /// <summary>
        /// Set in HandleLoaded and cleared by Reset; the static methods dereference it, so they
        /// depend on a loaded page.
        /// </summary>
        private static FederationChooserPage page = null;
        /// <summary>
        /// The UID and name passed to Reset; they are used when checking whether each search may be
        /// federated and when creating the federated search.
        /// </summary>
        private static long originalUID = 0;
        private static string originalSearchName = "";

        private long currentUID;
        private string searchDisplayName;
        private string searchDescription;
        /// <summary>
        /// Source names of the search being edited; they count as already used, so other searches
        /// sharing them stay disabled.
        /// </summary>
        private List<string> fedSrcNames;

        public FederationChooserPage()
        {
            InitializeComponent();
            this.searchLabel.Content = ToLogic.GetTranslatedText("TFederationChooserForm.Label1");
            this.nameLabel.Content = ToLogic.GetTranslatedText("TFederationChooserForm.NameLabel");
            this.descriptionLabel.Content = ToLogic.GetTranslatedText("TFederationChooserForm.DescLabel");
            this.disabledTextBlock.Text = ToLogic.GetTranslatedText("TFederationChooserForm.DisabledTextBlock");

            this.nameTextBox.Text = "";
            this.descriptionTextBox.Text = "";
            this.currentUID = 0;
            this.searchDisplayName = "";
            this.searchDescription = "";
            this.fedSrcNames = new List<string>();
        }

        private void HandleLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            page = this;
            string searchname = "", desc = "";
            long uid = -1;
            string sources = "";
            // If no search is selected, the name, description, UID and sources keep the empty
            // defaults set in the constructor.
            if (ToLogic.GetSelectedSearchInfo(ref searchname, ref desc, ref uid, ref sources) == true)
            {
                this.searchDisplayName = searchname;
                this.searchDescription = desc;
                this.currentUID = uid;
                // Sources arrive as one newline-separated string and are split into individual
                // names.
                string[] srcs = Utils.NewlineSplit(sources);
                for (int i = 0; i < srcs.Length; i++)
                {
                    this.fedSrcNames.Add(srcs[i]);
                }
                this.nameTextBox.Text = this.searchDisplayName;
                this.descriptionTextBox.Text = this.searchDescription;
            }
            // A null node makes AddSearch start from the root of the whole search tree.
            AddSearch(null, "");
            UpdateEnabledItems();
        }

        public static void Reset(long uid, string originalSearch)
        {
            page = null;
            originalUID = uid;
            originalSearchName = originalSearch;
        }

        /// <summary>
        /// Builds the source string from the checked entries, with each UID followed by "\r\n". For
        /// example, checked entries with UIDs 12 and 34 give "12\r\n34\r\n".
        /// </summary>
        public static void OnCommit()
        {
            StringBuilder fedSrcs = new StringBuilder();
            for (int i = 0; i < page.searchListBox.Items.Count; i++)
            {
                if (((CheckBox)((System.Windows.Controls.ListBoxItem)page.searchListBox.Items[i]).Content).IsChecked == true)
                {
                    fedSrcs.Append(((ItemData)((System.Windows.Controls.ListBoxItem)page.searchListBox.Items[i]).Tag).UID);
                    fedSrcs.Append("\r\n");
                }
            }
            ToLogic.CreateFederatedSearch(page.currentUID, fedSrcs.ToString(), originalSearchName);

        }

        /// <summary>
        /// Saves the search if the name or description changed, then tries a rename. If the rename
        /// is refused, the page switches to its disabled state: the list is hidden and disabled,
        /// every checkbox is cleared, and the method returns false. The description change is
        /// applied only once the name is accepted or unchanged. The name is compared after
        /// trimming; the description is compared as typed.
        /// </summary>
        public static bool HandleNameDescChanges()
        {
            string name = page.nameTextBox.Text.Trim();
            string desc = page.descriptionTextBox.Text;

            if (name != page.searchDisplayName || desc != page.searchDescription)
            {
                // This save runs before the rename attempt, so it still happens when the rename
                // later fails.
                ToLogic.HandleSaveSearchClick(true);
            }

            if (name != page.searchDisplayName && ToLogic.MaybeRenameSearchNode(System.IntPtr.Zero, "", name) == false)
            {
                page.nameTextBox.Text = name;
                page.nameTextBox.Focus();
                page.nameTextBox.SelectAll();
                page.disabledTextBlock.Visibility = System.Windows.Visibility.Visible;
                page.searchLabel.Visibility = System.Windows.Visibility.Hidden;
                page.searchListBox.Visibility = System.Windows.Visibility.Hidden;
                page.searchListBox.IsEnabled = false;
                //Reset all the checkboxes in the page.searchListBox to unchecked
                for (int i = 0; i < page.searchListBox.Items.Count; i++)
                {
                    ((CheckBox)((ListBoxItem)page.searchListBox.Items[i]).Content).IsChecked = false;
                }
                return false;
            }
            if (desc != page.searchDescription)
            {
                ToLogic.MaybeRedescSearchNode(desc);
            }
            return true;
        }

        /// <summary>
        /// Walks the tree depth first. The root, folders and server folders are recursed into, and
        /// each non-root folder adds "Caption: " to the prefix. A search B inside folder A is
        /// therefore listed as "A: B". A search is listed only if ToLogic accepts it as a
        /// federation source, and that call also supplies its UID and source names.
        /// </summary>
        private void AddSearch(SearchTreeNode n, string prefix)
        {
            long federationUid = 0;
            string federationSourceNames = "";
            if (n == null || n.IsFolder == true || n.IsServerFolder == true)
            {
                if (n == null)
                {
                    n = (SearchTreeNode)App.MainForm.AllSearchesTree.RootNode;
                }
                else
                {
                    prefix = prefix + n.Caption + ": ";
                }
                for (SearchTreeNode node = (SearchTreeNode)n.GetFirstChild(); node != null;
                    node = (SearchTreeNode)node.GetNextSibling())
                {
                    AddSearch(node, prefix);
                }
            }
            else if (n.IsSearch == true && ToLogic.GetFederationSourceInfo(n.Handle, currentUID, originalUID, ref federationUid, ref federationSourceNames) == true)
            {
                CheckBox innerCheckBox = new CheckBox();
                // Underscores are doubled so WPF shows them as text and does not read them as
                // access-key markers.
                innerCheckBox.Content = (prefix + n.Caption).Replace("_", "__");
                innerCheckBox.IsChecked = false;
                innerCheckBox.Checked += HandleSearchListCheckChange;
                innerCheckBox.Unchecked += HandleSearchListCheckChange;

                ListBoxItem searchListItem = new ListBoxItem();
                searchListItem.Content = innerCheckBox;
                // The Tag carries the UID for OnCommit and the source names for the overlap check.
                searchListItem.Tag = new ItemData(federationUid, federationSourceNames);
                searchListItem.Height = 15;
                searchListItem.Focusable = false;
                searchListBox.Items.Add(searchListItem);
            }
        }

        /// <summary>
        /// Collects the used source names: this search's own, plus those of every checked entry.
        /// Each entry is then enabled only if it is checked or shares no name with that set. For
        /// example, if the own sources are ["Mail"], an unchecked entry with ["mail","Files"] is
        /// disabled, because the match ignores case. Checked entries are exempt, since their own
        /// names are in the set and would otherwise disable them.
        /// </summary>
        private void UpdateEnabledItems()
        {
            List<string> srcNames = new List<string>();
            srcNames.AddRange(fedSrcNames);
            //For all checked items, put this item's srcNames on the srcNames list.
            for (int i = 0; i < searchListBox.Items.Count; i++)
            {
                if (((CheckBox)((System.Windows.Controls.ListBoxItem)page.searchListBox.Items[i]).Content).IsChecked == true)
                {
                    string[] childSrcs = ((ItemData)((ListBoxItem)searchListBox.Items[i]).Tag).List;
                    for (int j = 0; j < childSrcs.Length; j++)
                    {
                        srcNames.Add(childSrcs[j]);
                    }
                }
            }
            //For all unchecked items, if this item's srcNames intersect the srcNames list,
            // disable this item. Else, enable it.
            for (int i = 0; i < searchListBox.Items.Count; i++)
            {
                ListBoxItem container = (ListBoxItem)searchListBox.Items[i];
                container.IsEnabled =
                    ((CheckBox)((System.Windows.Controls.ListBoxItem)page.searchListBox.Items[i]).Content).IsChecked == true ||
                    !ListsIntersect(srcNames, ((ItemData)((ListBoxItem)searchListBox.Items[i]).Tag).List);
            }
        }

        //Returns whether a & b have a non-empty intersection, ignoring case.
        private bool ListsIntersect(List<string> a, string[] b)
        {
            // An empty b never intersects, so entries without source names stay enabled.
            if (b.Length > 0)
            {
                for (int i = 0; i < a.Count; i++)
                {
                    string aName = a[i].ToLower();
                    for (int j = 0; j < b.Length; j++)
                    {
                        if (aName == b[j].ToLower())
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        private void HandleSearchListCheckChange(object sender, System.Windows.RoutedEventArgs e)
        {
            UpdateEnabledItems();
        }

        private void HandleNameTextBoxTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // The wizard's buttons are enabled only while the trimmed name is non-empty.
            SavedSearchWizardDialog.EnableButtons(nameTextBox.Text.Trim() != "");
        }

    }

    //Puts together a search UID with the specified srcNames pertaining to the node.
    internal class ItemData
    {
        long uid;
        string[] list;

        public ItemData(long u, string text)
        {
            uid = u;
            // Splits the newline-separated source names once, so the overlap check can reuse the
            // array.
            list = Utils.NewlineSplit(text);
        }

        public long UID { get { return uid; } }
        public string[] List { get { return list; } }
    }

}
