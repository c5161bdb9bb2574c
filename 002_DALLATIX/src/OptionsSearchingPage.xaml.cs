/*
 * Fills the captions of the searching and carry-over options page with translated text. It
 * forwards each control event to the static OptionsDialog.dlg instance, which must be set while
 * the page is in use.
 */
using System.Windows;
using System.Windows.Controls;


namespace DALLATIX
{
    /// <summary>
    /// Interaction logic for OptionsSearchingPage.xaml
    /// </summary>
    public partial class OptionsSearchingPage : Page
    {
        public OptionsSearchingPage()
        {
            InitializeComponent();

            searchingGroupBox.Header = ToLogic.GetTranslatedText("TOptionsForm2.Searching");
            highlightCheckBox.Content = ToLogic.GetTranslatedText("TOptionsForm2.HighlightCheck");
            scrollCheckBox.Content = ToLogic.GetTranslatedText("TOptionsForm2.AutoScrollCheck");

            carryoverGroupBox.Header = ToLogic.GetTranslatedText("TOptionsForm2.CarryOverGroup");
            carryoverCheckBox.Content = ToLogic.GetTranslatedText("TOptionsForm2.CarryOverCheck");
            whenLabel.Content = ToLogic.GetTranslatedText("TOptionsForm2.CarryOverLabel1");
            clickingLabel.Content = ToLogic.GetTranslatedText("TOptionsForm2.CarryOverLabel2");
            noteTextBlock.Text = ToLogic.GetTranslatedText("TOptionsForm2.CarryOverLabel3");
        }

        /// <summary>
        /// The carry-over checkbox has its own handler on the dialog, separate from the generic
        /// change handler.
        /// </summary>
        private void HandleCarryoverCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            OptionsDialog.dlg.HandleCarryoverCheckBoxChecked(sender, e);
        }

        private void HandleControlChanged(object sender, RoutedEventArgs e)
        {
            OptionsDialog.dlg.HandleControlChanged(sender, e);
        }

        /// <summary>
        /// SelectionChangedEventArgs derives from RoutedEventArgs, so combo box selection changes
        /// can use the same generic change handler as the other controls.
        /// </summary>
        private void HandleCarryoverComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OptionsDialog.dlg.HandleControlChanged(sender, e);
        }
    }
}
