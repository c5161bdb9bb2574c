using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace DALLATIX
{
    /// <summary>
    /// Interaction logic for LotusPasswordDialog.xaml
    /// </summary>
    public partial class LotusPasswordDialog : Window
    {
        /// <summary>
        /// Starts as true so that setting the password and checkbox while loading does not fire the
        /// auto-sign-in rules. It is cleared in HandleLoaded.
        /// </summary>
        private bool ignoreChanges;
        /// <summary>
        /// Makes sure LotusPasswordClosed is reported at most once, whether the dialog closes
        /// through OK, Cancel or the X button.
        /// </summary>
        private bool closed;

        private LotusPasswordDialog()
        {
            ignoreChanges = true;
            closed = false;
            InitializeComponent();
            Title              = ToLogic.GetTranslatedText("TLotusPasswordForm.TLotusPasswordForm");
            // The "&" markers are removed from these translated strings because WPF labels would
            // otherwise show them as literal characters.
            label.Content      = ToLogic.GetTranslatedText("TLotusPasswordForm.LotusPasswordLabel").Replace("&", "");
            checkBox.Content   = ToLogic.GetTranslatedText("TLotusPasswordForm.LotusAutoSignInCheck").Replace("&", "");
            okButton.Content   = ToLogic.GetTranslatedText("TLotusPasswordForm.OK");
            cancelButton.Content = ToLogic.GetTranslatedText("TLotusPasswordForm.CancelButton");
            passwordBox.Password = "";
            passwordBox.Focus();
        }

        // load form settings to the dialog max/min removed
        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            Utils.RemoveMinMaxButtons(this);

            String password;
            bool chkBoxChecked;

            ToLogic.LotusPasswordCreated(out password, out chkBoxChecked);

            passwordBox.Password = password;
            checkBox.IsChecked = chkBoxChecked;

            ignoreChanges = false;
            // When auto sign-in is disabled, the checkbox is hidden and unchecked. ignoreChanges
            // then stays true, so the handlers below never change it again.
            if (ToLogic.DoDisableLotusAutoSignIn())
            {
                checkBox.Visibility = Visibility.Hidden;
                checkBox.IsChecked = false;
                ignoreChanges = true;
            }
            // Runs the password rules once on the loaded values, so an empty stored password
            // unchecks and disables the checkbox.
            HandlePasswordBoxPasswordChanged(null, null);
        }

        // creates this dialog window and opens it modally and returns an indicator of whether or not it was ok
        // whoever called this needs to check the indicator and respond to it accordingly.
        public static bool ShowLotusPasswordForm()
        {
            LotusPasswordDialog dialog = new LotusPasswordDialog();
            return Utils.X1ShowDialog(dialog);
        }

        // forces the auto sign-in setting when the admin settings require it
        private void ForceAdminModeSetting()
        {
            if (ToLogic.GetLotusAutoSignInBoolFromAdminIni())
            {
                // Setting IsChecked raises the Checked handler, and suppressing changes here keeps
                // that handler from running this method again.
                ignoreChanges = true;
                try
                {
                    checkBox.IsEnabled = false;
                    checkBox.IsChecked = true;
                }
                finally
                {
                    ignoreChanges = false;
                }
            }
        }

        private void Cancel()
        {
            if (!closed)
            {
                ToLogic.LotusPasswordClosed(false, "", false);
                closed = true;
            }
        }

        // handle the effects of hitting the cancel button
        private void HandleCancelButtonClick(object sender, RoutedEventArgs e)
        {
            Cancel();
            DialogResult = false;
        }

        // handle hitting OK, save the data entered to LotusPasswordForm
        private void HandleOkButtonClick(object sender, RoutedEventArgs e)
        {
            // Characters that cannot be written in ASCII are dropped. If the result differs from
            // the password, the password contained non-ASCII characters. This only triggers a
            // warning, and the password is still submitted unchanged.
            String s = Encoding.ASCII.GetString(                                         // double-converting to/from ASCII needed to produce the correct encoding
                Encoding.Convert(                                                        // does the actual encoding conversion
                    Encoding.UTF8,                                                       // from UTF-8 to
                    Encoding.GetEncoding(Encoding.ASCII.EncodingName,                    // an ASCII encoding instance created with
                        new EncoderReplacementFallback(string.Empty),                    // an encoder fallback which drops any unconvertible characters (string.Empty)
                        new DecoderExceptionFallback()),                                 // and a decoder fallback which throws on invalid input
                    Encoding.UTF8.GetBytes(passwordBox.Password)));                      // applied to the UTF-8 bytes of the password

            if (s != passwordBox.Password)                                               // if so, then yell
                Utils.X1MessageDlg("" +
                    "Unicode characters were found in your password. Unfortunately the API that " +
                    "Lotus provides only allows ASCII characters (A-Z, a-z, 0-9, and common symbols). " +
                    "If this login fails we suggest you change your Lotus password to something with only ASCII characters (no accented characters or letters not found in the English alphabet).", 
                    "Unicode Characters Not Allowed in Password", Utils.MB_ICONERROR);
                                                                                         
            // The dialog stays open if the login reports failure, so the user can try again.
            if (ToLogic.LotusPasswordClosed(true, passwordBox.Password, checkBox.IsChecked == true))
            {
                closed = true;
                DialogResult = true;
            }
        }

        // help ensure that if the password box is empty the auto sign-in is false
        private void HandlePasswordBoxPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (ignoreChanges)
            {
                return;
            }

            if (passwordBox.Password == "")
            {
                checkBox.IsEnabled = false;
                checkBox.IsChecked = false;
            }
            else
            {
                // A non-empty password only enables the checkbox; its checked state stays the
                // loaded or the user's choice.
                checkBox.IsEnabled = true;
            }

            ForceAdminModeSetting();
        }

        // if the checkbox is checked without a password entered then ...
        private void HandleCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            if (ignoreChanges)
            {
                return;
            }

            // Auto sign-in needs a stored password, so checking the box with an empty password is
            // undone.
            if (checkBox.IsChecked == true && passwordBox.Password == "")
                checkBox.IsChecked = false;

            ForceAdminModeSetting();
        }

        // OnClosed - called by: Cancel Button, Enter Button and 'X' button on the form
        private void HandleClosed(object sender, EventArgs e)
        {
            // After OK has succeeded, closed is already true, so this does nothing. Any other way
            // of closing reports a cancel.
            Cancel();
        }
    }
}
