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

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
