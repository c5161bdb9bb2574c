using System.Windows;

namespace DALLATIX
{
    /// <summary>
    /// Shows the description of a saved search and saves the edited text back to it.
    /// </summary>
    public partial class SearchDescriptionDialog : Window
    {
        private SearchTreeNode node;

        public SearchDescriptionDialog(SearchTreeNode n)
        {
            InitializeComponent();

            // The dialog has no strings of its own: the title is the caption of the menu item
            // that opens it, the rest are the save-as dialog's description label and the shared
            // OK and Cancel captions.
            Title = Utils.MakeButtonCaption("Redesc1");
            descLabel.Content = ToLogic.GetTranslatedText("TSaveSearchAsForm.Label3");
            okButton.Content = ToLogic.GetTranslatedText("btnOK");
            cancelButton.Content = ToLogic.GetTranslatedText("btnCancel");

            node = n;
            descTextBox.Text = ToLogic.GetSearchDescription(node.Data);

            descTextBox.Focus();
            descTextBox.SelectAll();
        }

        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            Utils.RemoveMinMaxButtons(this);
        }

        private void HandleOkButtonClick(object sender, RoutedEventArgs e)
        {
            ToLogic.SetSearchDescription(node.Data, descTextBox.Text);
            DialogResult = true;
        }
    }
}
