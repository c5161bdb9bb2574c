using System;
using System.Windows;

namespace DALLATIX
{
    /// <summary>
    /// The window that turns the selected search into a federating search. It hosts
    /// FederationChooserPage, which lists the searches that can be federated and edits the
    /// search's name and description.
    /// </summary>
    public partial class SavedSearchWizardDialog : Window
    {
        /// <summary>
        /// The open wizard, so that the page's static EnableButtons call reaches its buttons; null
        /// while none is open.
        /// </summary>
        private static SavedSearchWizardDialog dialog = null;

        private SavedSearchWizardDialog()
        {
            InitializeComponent();

            Title = ToLogic.GetTranslatedText("TFederationChooserForm.TFederationChooserForm");
            okButton.Content = ToLogic.GetTranslatedText("btnOK");
            cancelButton.Content = ToLogic.GetTranslatedText("btnCancel");

            pageFrame.Content = new FederationChooserPage();
        }

        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            Utils.RemoveMinMaxButtons(this);
        }

        /// <summary>
        /// Called by the core (SHOW_SAVED_SEARCH_WIZARD) with the UID and search text of the
        /// search being federated, which the page needs, and the locator that goes back to the
        /// core when the wizard is cancelled.
        /// </summary>
        public static void ShowSavedSearchWizard(long uid, string originalSearch, string locator)
        {
            // The page must be reset before it is created and loaded.
            FederationChooserPage.Reset(uid, originalSearch);
            dialog = new SavedSearchWizardDialog();
            try
            {
                // Cancel and the close box both leave the dialog without a true result.
                if (!Utils.X1ShowDialog(dialog))
                    ToLogic.CancelSavedSearchWizard(locator);
            }
            finally
            {
                dialog = null;
            }
        }

        /// <summary>
        /// The page enables the buttons only while the search name is not blank.
        /// </summary>
        public static void EnableButtons(bool enable)
        {
            if (dialog != null)
                dialog.okButton.IsEnabled = enable;
        }

        private void HandleOkButtonClick(object sender, RoutedEventArgs e)
        {
            // A refused rename keeps the wizard open so that another name can be tried.
            if (!FederationChooserPage.HandleNameDescChanges())
                return;

            FederationChooserPage.OnCommit();

            // Tells the core that the selected search is now federating.
            SearchTreeNode node = App.MainForm.GetActiveSearchTreeNode();
            ToLogic.CreatedFederatedSearch(node != null ? node.Data : IntPtr.Zero);

            DialogResult = true;
        }
    }
}
