using System.Windows;
using System.Windows.Controls;


namespace DALLATIX
{
    public partial class CheckBoxMessageDialog : Window
    {
        /// <summary>
        /// The flags argument is accepted but not read here; callers can pass any value.
        /// </summary>
        private CheckBoxMessageDialog(string msg, string caption, uint flags, string checkBoxCaption)
        {
            InitializeComponent();

            Title = caption;                                              // Set the caption
            textBlock.Text = msg;                                         // Set the message.
            checkBox.Content = checkBoxCaption;                           // Set the check box text
            okButton.Content = ToLogic.GetTranslatedText("btnOK");        // Translate the OK button.
        }

        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            // Options dialogs require normal window behavior, so remove the min/max buttons, after Loading
            Utils.RemoveMinMaxButtons(this);
        }

        /// <summary>
        /// Always returns 1; the only result the caller gets back is the checkbox state through
        /// isChecked.
        /// </summary>
        public static int ShowCheckBoxMessageDialog(string msg, string caption, uint flags, string checkBoxCaption, out bool isChecked)
        {
            CheckBoxMessageDialog dialog = new CheckBoxMessageDialog(msg, caption, flags, checkBoxCaption);
            Utils.X1ShowDialog(dialog);
            bool? checkBoxState = dialog.checkBox.IsChecked;
            // An indeterminate checkbox (null) counts as unchecked.
            isChecked = (checkBoxState.GetValueOrDefault() == true) && (checkBoxState.HasValue == true);
            return 1;
        }
    }
}
