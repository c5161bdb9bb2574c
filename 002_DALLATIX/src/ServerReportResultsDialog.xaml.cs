/*
 * Shows a server report text in a read-only style dialog with a translated title, a banner image
 * and an OK button that closes it with a true result.
 */
using System;
using System.Windows;

namespace DALLATIX
{
    /// <summary>
    /// Interaction logic for ServerReportResultsDialog.xaml
    /// </summary>
    public partial class ServerReportResultsDialog : Window
    {
       public ServerReportResultsDialog(string results)
        {
            InitializeComponent();

            Title = ToLogic.GetTranslatedText("TServerReportResultsDialog.TServerReportResultsDialog");
            serverReportOKButton.Content = ToLogic.GetTranslatedText("IDS_270");
            resultsLabel.Content = ToLogic.GetTranslatedText("TServerReportResultsDialog.serverReportResultsLabel");
            resultsTextBox.Text = results;


            System.Windows.Media.Imaging.BitmapImage image = new System.Windows.Media.Imaging.BitmapImage(new Uri(ToLogic.GetRequiredImageResPath("options1.bmp")));
            // Freezing makes the bitmap immutable so WPF can share it without change tracking.
            image.Freeze();
            serverReportBannerImage.Source = image;

            resultsTextBox.Focus();
        }

        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            Utils.RemoveMinMaxButtons(this);
        }


        private void HandleOkButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void HandleClosed(object sender, EventArgs e)
        {
        }

    }
}
