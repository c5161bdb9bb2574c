/*
 * Asks for a network path and passes the trimmed text to ToLogic.AddNetworkPathToFileTree; the
 * dialog closes with success only when that call accepts the path. A folder browser can fill the
 * text box, and the OK button stays disabled while the text is blank.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace DALLATIX
{
    /// <summary>
    /// Interaction logic for NetworkPathDialog.xaml
    /// </summary>
    public partial class NetworkPathDialog : Window
    {
        public NetworkPathDialog()
        {
            InitializeComponent();

            Title = ToLogic.GetTranslatedText("TFileTreeForm.NetworkPathLabel");
            exampleLabel.Content = ToLogic.GetTranslatedText("TFileTreeForm.Label4");
            browseButton.Content = ToLogic.GetTranslatedText("TFileTreeForm.NetworkPathBrowseButton");
            okButton.Content = ToLogic.GetTranslatedText("TFileTreeForm.OKButton");
            cancelButton.Content = ToLogic.GetTranslatedText("TFileTreeForm.CancelButton");

            pathTextBox.Text = "";
            pathTextBox.Focus();
        }

        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            Utils.RemoveMinMaxButtons(this);
        }

        private void HandleOkButtonClick(object sender, RoutedEventArgs e)
        {
            // A rejected path keeps the dialog open and selects the text for correction.
            if (ToLogic.AddNetworkPathToFileTree(pathTextBox.Text.Trim()))
            {
                DialogResult = true;
            }
            else
            {
                pathTextBox.SelectAll();
                pathTextBox.Focus();
            }
        }

        /// <summary>
        /// Returns whatever Utils.X1ShowDialog reports for the dialog.
        /// </summary>
        static public bool ShowNetworkPathDialog()
        {
            NetworkPathDialog dlg = new NetworkPathDialog();
            return Utils.X1ShowDialog(dlg);
        }

        private void HandleBrowseButtonClick(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            try
            {
                // Seeds the browser with the current text only when it isn't blank.
                if (pathTextBox.Text.Trim() != "")
                {
                    dlg.SelectedPath = pathTextBox.Text.Trim();
                }
                dlg.Description = ToLogic.GetTranslatedText("IDS_05");

                if (Utils.X1ShowDialog(dlg))
                {
                    pathTextBox.Text = dlg.SelectedPath;
                }
            }
            catch
            {
                // Any failure while setting up or showing the browser clears the path, which in
                // turn disables OK.
                pathTextBox.Text = "";
            }
        }

        private void HandlePathTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            // Null during InitializeComponent if text changes before the button exists.
            if (okButton != null)
            {
                okButton.IsEnabled = pathTextBox.Text.Trim() != "";
            }
        }
    }
}
