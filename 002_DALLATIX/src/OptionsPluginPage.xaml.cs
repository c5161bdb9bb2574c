/*
 * The plugin section of the options dialog, with a plugin list, a detail area and action buttons.
 * The constructor translates every caption and clears the detail values. Every list and button
 * event is forwarded to the shared OptionsDialog.dlg instance, so the page works only while that
 * instance exists. UpdateButtons selects the first plugin when none is selected and enables the
 * three per-plugin buttons only when a plugin is selected.
 */
using System.Windows;
using System.Windows.Controls;

namespace DALLATIX
{
    /// <summary>
    /// Interaction logic for OptionsPluginPage.xaml
    /// </summary>
    public partial class OptionsPluginPage : Page
    {
        public OptionsPluginPage()
        {
            InitializeComponent();

            titleLabel.Content      = ToLogic.GetTranslatedText("TOptionsForm2.InstallPluginLabel");
            installButton.Content   = ToLogic.GetTranslatedText("TOptionsForm2.InstallNewPluginButton");
            pluginGroupBox.Header   = ToLogic.GetTranslatedText("TOptionsForm2.PluginDetailsGroupBox");
            // This caption reuses a translation key from the save-search form.
            nameLabel.Content       = ToLogic.GetTranslatedText("TSaveSearchAsForm.Label1");
            descLabel.Content       = ToLogic.GetTranslatedText("TOptionsForm2.PluginDescriptionLabel");
            verLabel.Content        = ToLogic.GetTranslatedText("TOptionsForm2.PluginVersionLabel");
            urlLabel.Content        = ToLogic.GetTranslatedText("TOptionsForm2.PluginUpdateLabel");
            optionsButton.Content   = ToLogic.GetTranslatedText("TOptionsForm2.OptionsButton");
            sourceButton.Content    = ToLogic.GetTranslatedText("TOptionsForm2.SelectSourcesButton");
            uninstallButton.Content = ToLogic.GetTranslatedText("TOptionsForm2.UninstallButton");

            // The detail values start empty until a plugin is selected.
            namevalLabel.Content = "";
            descvalTextBlock.Text = "";
            vervalLabel.Content  = "";
            urlvalLabel.Content  = "";
        }

        /// <summary>
        /// With an empty list, Options, Sources and Uninstall are all disabled. Install is never
        /// changed here.
        /// </summary>
        public void UpdateButtons()
        {
            if (pluginListBox.SelectedItem == null && pluginListBox.Items.Count > 0)
                pluginListBox.SelectedItem = pluginListBox.Items[0];

            bool state = (pluginListBox.SelectedItem != null);

            optionsButton.IsEnabled   = state;
            sourceButton.IsEnabled    = state;
            uninstallButton.IsEnabled = state;
        }

        /// <summary>
        /// The page keeps no plugin state of its own, so selection handling belongs to
        /// OptionsDialog.dlg, which must be set.
        /// </summary>
        private void HandlePluginListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OptionsDialog.dlg.HandlePluginListBoxSelectionChanged(sender, e);
        }

        private void HandleInstallButtonClick(object sender, RoutedEventArgs e)
        {
            OptionsDialog.dlg.HandlePluginInstallButtonClick(sender, e);
        }

        private void HandleUninstallButtonClick(object sender, RoutedEventArgs e)
        {
            OptionsDialog.dlg.HandlePluginUninstallButtonClick(sender, e);
        }

        private void HandleOptionsButtonClick(object sender, RoutedEventArgs e)
        {
            OptionsDialog.dlg.HandlePluginOptionsButtonClick(sender, e);
        }

        private void HandleSourceButtonClick(object sender, RoutedEventArgs e)
        {
            OptionsDialog.dlg.HandlePluginSourceButtonClick(sender, e);
        }
    }
}
