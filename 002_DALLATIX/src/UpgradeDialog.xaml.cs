/*
 * Shows the upgrade prompt, with all its text taken from ToLogic translations, including an
 * underlined release-notes link built in code inside the second text block. The constructor is
 * private, so HandleUpgradeNowMessage creates and shows the dialog modally. It then stores the
 * checkbox state in the ini file and as a registry value. On a true result it either opens a web
 * page or starts the upgrade progress dialog, depending on the edition ToLogic reports.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Input;

namespace DALLATIX
{
    /// <summary>
    /// Interaction logic for UpgradeDialog.xaml
    /// </summary>
    public partial class UpgradeDialog : Window
    {
        private UpgradeDialog()
        {
            InitializeComponent();

            String relNotesStr = ToLogic.GetTranslatedText("TNewUpgradeForm.ReleaseNotesLabel");
            // An Underline inline with a hand cursor and a mouse-up handler acts as a link inside
            // textBlock2.
            Underline underline = new Underline();
            underline.Inlines.Add(new Run(relNotesStr));
            underline.Foreground = Brushes.Blue;
            underline.Cursor = Cursors.Hand;
            underline.MouseLeftButtonUp += new MouseButtonEventHandler(HandleClickUnderline);

            Title = ToLogic.GetTranslatedText("TNewUpgradeForm.TNewUpgradeForm");
            textBlock1.Text=ToLogic.GetTranslatedText("TNewUpgradeForm.Label1");
            // textBlock2 is cleared first, so its content becomes the two translated lines, the
            // link and the closing label, in that order.
            textBlock2.Inlines.Clear();
            textBlock2.Inlines.Add(ToLogic.GetTranslatedText("TNewUpgradeForm.Label2")+"\r\n");
            textBlock2.Inlines.Add(ToLogic.GetTranslatedText("TNewUpgradeForm.Label3")+" ");
            textBlock2.Inlines.Add(underline);
            textBlock2.Inlines.Add(" "+ToLogic.GetTranslatedText("TNewUpgradeForm.Label5"));
            textBlock3.Text=ToLogic.GetTranslatedText("TNewUpgradeForm.Label4");
            textBlock4.Text = ToLogic.GetTranslatedText("TNewUpgradeForm.Label7");
            textBlock5.Text = ToLogic.GetTranslatedText("TNewUpgradeForm.Label6");
            yesButton.Content=ToLogic.GetTranslatedText("TNewUpgradeForm.YesButton");
            noButton.Content=ToLogic.GetTranslatedText("TNewUpgradeForm.NoButton");
            ToLogic.WriteIniBool("Upgrades", "DisableCheck", checkBox.IsChecked == true ? true : false);
        }

        void HandleLoaded(object sender, RoutedEventArgs e)
        {
            Utils.RemoveMinMaxButtons(this);
        }

        void HandleYesButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        public static void HandleUpgradeNowMessage()
        {
            Boolean isChecked = false;
            UpgradeDialog upgradeDlg = new UpgradeDialog();
            // Yes sets DialogResult to true, which closes the modal window; res is taken from the
            // value that Utils.X1ShowDialog returns.
            Boolean res = Utils.X1ShowDialog(upgradeDlg);

            // IsChecked is a nullable bool, so comparing with true maps null to false.
            isChecked = upgradeDlg.checkBox.IsChecked == true ? true : false;
            ToLogic.WriteIniBool("Upgrades", "DisableCheck", isChecked);
            // The registry value is the inverse of the checkbox: checked stores 0, and unchecked
            // stores 1.
            if (isChecked)
              ToLogic.SaveIntInReg("VersionCheck", 0);
            else
              ToLogic.SaveIntInReg("VersionCheck", 1);
            if (res)
            {
                if (ToLogic.IsYahooEdition())
                    ToLogic.BrowseInNewWindow("http://partner-desktop.example");
                else
                    UpgradeProgressDialog.ShowUpgradeProgressDialog();
            }
            // Cleared whether or not the upgrade started, and skipped when no main form exists.
            if (App.MainForm != null)
                App.MainForm.canMinimizeToTrayOnClose = false;
        }

        void HandleClickUnderline(object sender, MouseButtonEventArgs e)
        {
            ToLogic.BrowseInNewWindow("http://www.vendor.example/support/release_notes.html");
        }
    }
}
