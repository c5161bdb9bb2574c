/*
 * Supplies the Outlook scanner section of the options window. The constructor fills the group box
 * header and four checkbox labels with translated text looked up by key. Each checkbox handler
 * passes its event straight on to the shared OptionsDialog.dlg instance, so that instance must
 * exist before any of these boxes can be toggled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace DALLATIX
{
    /// <summary>
    /// Interaction logic for OptionsScannerOutlookPage.xaml
    /// </summary>
    public partial class OptionsScannerOutlookPage : Page
    {
        public OptionsScannerOutlookPage()
        {
            InitializeComponent();
            this.outlookGroupBox.Header =
                ToLogic.GetTranslatedText("TOptionsForm2.OutlookOptionsGroup");
            this.ignorePublicCheckBox.Content =
                ToLogic.GetTranslatedText("TOptionsForm2.IgnorePublicCheckBox");
            this.ignoreAdditionalCheckBox.Content =
                ToLogic.GetTranslatedText("TOptionsForm2.IgnoreOtherMailboxesCheckBox");
            this.realtimeCheckBox.Content =
                ToLogic.GetTranslatedText("TOptionsForm2.OutlookRTICheck");
            this.sevCheckBox.Content =
                ToLogic.GetTranslatedText("TOptionsForm2.IndexVaultCheckbox");
        }

        private void HandleIgnorePublicCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            OptionsDialog.dlg.HandleIgnorePublicCheckBoxChecked(sender, e);
        }

        private void HandleIgnoreAdditionalCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            OptionsDialog.dlg.HandleIgnoreAdditionalCheckBoxChecked(sender, e);
        }

        private void HandleSevCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            OptionsDialog.dlg.HandleSevCheckBoxChecked(sender, e);
        }

        /// <summary>
        /// The realtime box forwards to HandleOutlookRealtimeCheckBoxChecked, whose name differs
        /// from this handler's.
        /// </summary>
        private void HandleRealtimeCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            OptionsDialog.dlg.HandleOutlookRealtimeCheckBoxChecked(sender, e);
        }
    }
}
