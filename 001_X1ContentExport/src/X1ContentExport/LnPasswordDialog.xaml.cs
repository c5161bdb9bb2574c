using System.Windows;

namespace X1ContentExport
{
    /// <summary>
    /// Asks for the password of the Notes ID file before a Notes client export.
    /// </summary>
    public partial class LnPasswordDialog : Window
    {
        public LnPasswordDialog()
        {
            InitializeComponent();
        }

        // The window stays open while the password is empty: RunningExport asks again until it
        // gets one, and a closed window can't be shown again.
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if (Password.Password != "")
                DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
