/*
 * Lists the drives returned by GetHiddenExternalDrives as unchecked checkboxes when the dialog
 * loads. When OK is clicked, each checked drive's root is added to the file tree. Each list item
 * keeps the drive letter in its Tag, so the OK handler needs no second lookup.
 */
using System.Windows;
using System.Windows.Controls;


namespace DALLATIX
{
    /// <summary>
    /// Interaction logic for ExternalDrivesDialog.xaml
    /// </summary>
    public partial class ExternalDrivesDialog : Window
    {
        public ExternalDrivesDialog()
        {
            InitializeComponent();

            Title = ToLogic.GetTranslatedText("TExternalDrivesForm.TExternalDrivesForm");
            foundLabel.Content = ToLogic.GetTranslatedText("TExternalDrivesForm.Label1");
            okButton.Content = ToLogic.GetTranslatedText("TExternalDrivesForm.OkButton");
            cancelButton.Content = ToLogic.GetTranslatedText("TExternalDrivesForm.CancelButton");
        }

        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            Utils.RemoveMinMaxButtons(this);

            // Empty lines from the newline split are skipped below.
            string[] drives = Utils.NewlineSplit(ToLogic.GetHiddenExternalDrives());
            foreach (string found in drives)
            {
                if (found != "")
                {
                    // Each entry is a drive letter followed by a display name, for example
                    // "EBackup" becomes letter E and name "Backup".
                    char letter = found[0];
                    string driveName = found.Substring(1, found.Length - 1);

                    CheckBox cb = new CheckBox();
                    cb.Content = driveName;
                    cb.IsChecked = false;

                    ListBoxItem lbi = new ListBoxItem();
                    lbi.Content = cb;
                    lbi.Tag = letter;
                    lbi.Height = 15;
                    lbi.Focusable = false;
                    foundListBox.Items.Add(lbi);
                }
            }
        }

        private void HandleOkButtonClick(object sender, RoutedEventArgs e)
        {
            foreach (ListBoxItem lbi in foundListBox.Items)
            {
                CheckBox cb = (CheckBox)lbi.Content;
                if (cb.IsChecked == true)
                {
                    // Builds a root path such as "|E:\" from the stored letter. Unchecked drives
                    // are not added.
                    ToLogic.AddNetworkPathToFileTree("|" + lbi.Tag + ":\\");
                }
            }
            DialogResult = true;
        }

        /// <summary>
        /// Returns the result of X1ShowDialog for the dialog.
        /// </summary>
        public static bool ShowExternalDrivesDialog()
        {
            ExternalDrivesDialog dlg = new ExternalDrivesDialog();
            return Utils.X1ShowDialog(dlg);
        }

    }
}
