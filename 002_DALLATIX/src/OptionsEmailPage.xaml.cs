/*
 * Options page for email indexing. The constructor fills labels and check boxes from translation
 * keys, and the check box and text box events are forwarded unchanged to the dialog held in
 * OptionsDialog.dlg, which does the actual handling. These handlers use OptionsDialog.dlg without
 * a null check, so it has to be set before the page's events can fire.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace DALLATIX
{
    /// <summary>
    /// Interaction logic for OptionsEmailPage.xaml
    /// </summary>
    public partial class OptionsEmailPage : System.Windows.Controls.Page
    {

        public OptionsEmailPage()
        {
            InitializeComponent();

            instructionsLabel.Content = ToLogic.GetTranslatedText("TOptionsForm2.EmailIndexingOptionsLabel");
            emailGroupBox.Header = ToLogic.GetTranslatedText("TOptionsForm2.GroupBox10");
            emailCheckBox.Content = ToLogic.GetTranslatedText("TOptionsForm2.StoreEmailBodiesCheck");
            emailTextBlock.Text = ToLogic.GetTranslatedText("TOptionsForm2.StoreEmailBodiesWarningLabel");
            signatureCheckBox.Content = ToLogic.GetTranslatedText("TOptionsForm2.AddX1Signature");
        }

        //Event Handlers

        private void HandleEmailCheckBoxChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            OptionsDialog.dlg.HandleEmailCheckBoxChecked(sender, e);
        }

        private void HandleSignatureCheckboxChecked(object sender, RoutedEventArgs e)
        {
            OptionsDialog.dlg.HandleSignatureCheckboxChecked(sender, e);
        }

        private void signatureTextBoxFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            OptionsDialog.dlg.HandleSignatureTextBoxFocus(sender, e);
        }


    }
}
