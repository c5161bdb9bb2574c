/*
 * Fills the captions of the basic options page (startup, email, logging, tab visibility and
 * tagging) with translated text. Every event handler on the page forwards to the matching handler
 * on the static OptionsDialog.dlg instance, which holds the behaviour. So the page relies on
 * OptionsDialog.dlg being set whenever its controls raise events.
 */
using System.Windows;
using System.Windows.Controls;


namespace DALLATIX
{
    /// <summary>
    /// Interaction logic for OptionsBasicPage.xaml
    /// </summary>
    public partial class OptionsBasicPage : Page
    {
        public OptionsBasicPage()
        {
            InitializeComponent();

            startupGroupBox.Header = ToLogic.GetTranslatedText("TOptionsForm2.GroupBox1");
            splashCheckBox.Content = ToLogic.GetTranslatedText("TOptionsForm2.ShowSplashScreenCheck");
            loadCheckBox.Content = ToLogic.GetTranslatedText("TOptionsForm2.LoadStartupCheck");
            systrayCheckBox.Content = ToLogic.GetTranslatedText("TOptionsForm2.IconInSystemTrayCheck");
            systrayLabel.Content = ToLogic.GetTranslatedText("TOptionsForm2.Label12");
            versionCheckBox.Content = ToLogic.GetTranslatedText("TOptionsForm2.VersionCheckCheck");
            betaCheckBox.Content = ToLogic.GetTranslatedText("TOptionsForm2.BetaCheckCheck");

            emailGroupBox.Header = ToLogic.GetTranslatedText("TOptionsForm2.GroupBox4");
            htmlCheckBox.Content = ToLogic.GetTranslatedText("TOptionsForm2.DisableHTMLImagesCheck");

            loggingGroupBox.Header = ToLogic.GetTranslatedText("TOptionsForm2.Logging");
            usageCheckBox.Content = ToLogic.GetTranslatedText("TOptionsForm2.UploadUsageCheck");
            crashCheckBox.Content = ToLogic.GetTranslatedText("TOptionsForm2.UploadCrashCheck");

            tabManageButton.Content = ToLogic.GetTranslatedText("TOptionsForm2.SetVisibleTabsButton");

            // When tags are disabled, the tagging captions are never set. Hidden still reserves
            // the group's space in the layout, unlike Collapsed.
            if (Tags.Enabled)
            {
                taggingGroupBox.Header = ToLogic.GetTranslatedText("TOptionsForm2.Tags");
                selectNextCheckBox.Content = ToLogic.GetTranslatedText("TOptionsForm2.SelectNextResultCheck");
            }
            else
            {
                taggingGroupBox.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Passes the original sender and arguments on, so the dialog sees which control raised the
        /// event.
        /// </summary>
        private void HandleTabManageButtonClick(object sender, RoutedEventArgs e)
        {
            OptionsDialog.dlg.HandleTabManageButtonClick(sender, e);
        }

        private void HandleVersionCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            OptionsDialog.dlg.HandleVersionCheckBoxChecked(sender, e);
        }

        private void HandleBetaCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            OptionsDialog.dlg.HandleBetaCheckBoxChecked(sender, e);
        }

        private void HandleCrashCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            OptionsDialog.dlg.HandleCrashCheckBoxChecked(sender, e);
        }

        private void HandleUsageCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            OptionsDialog.dlg.HandleUsageCheckBoxChecked(sender, e);
        }

        /// <summary>
        /// A shared change handler wired to several controls, which lets OptionsDialog react to any
        /// edit on this page.
        /// </summary>
        private void HandleControlChanged(object sender, RoutedEventArgs e)
        {
            OptionsDialog.dlg.HandleControlChanged(sender, e);
        }
    }
}
