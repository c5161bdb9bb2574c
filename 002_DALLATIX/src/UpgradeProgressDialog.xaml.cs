/*
 * Modal progress window for an upgrade download driven by ToLogic, which starts the download from
 * the Loaded handler once the window exists. ShowUpgradeProgressDialog keeps the open window in
 * the static dlg. SetUpdateProgProgress and HideUpdateProgDialog can then update or close it, and
 * they do nothing when no dialog is open.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace DALLATIX
{
    /// <summary>
    /// Interaction logic for UpgradeProgressDialog.xaml
    /// </summary>
    public partial class UpgradeProgressDialog : Window
    {
        /// <summary>
        /// Non-null only while ShowUpgradeProgressDialog is inside its modal call; the finally
        /// block clears it even if showing the dialog throws.
        /// </summary>
        static UpgradeProgressDialog dlg = null;

        private UpgradeProgressDialog()
        {
            InitializeComponent();
            Title = ToLogic.GetTranslatedText("TUpdateProg.TUpdateProg");
            progressLabel.Content = ToLogic.GetTranslatedText("TUpdateProg.Label1");
            cancelButton.Content = ToLogic.GetTranslatedText("TUpdateProg.Button1");
        }

        void HandleLoaded(object sender, RoutedEventArgs e)
        {
            Utils.RemoveMinMaxButtons(this);
            ToLogic.UpdateProgDownload();
        }

        public static void ShowUpgradeProgressDialog()
        {
            dlg = new UpgradeProgressDialog();
            try
            {
                Utils.X1ShowDialog(dlg);
            }
            finally
            {
                dlg = null;
            }
        }

        /// <summary>
        /// Tells ToLogic to stop the download before closing the window with a false result.
        /// </summary>
        void HandleCancelButtonClick(object sender, RoutedEventArgs e)
        {
            ToLogic.UpdateProgCancelClick();
            DialogResult = false;
        }

        public static void SetUpdateProgProgress(int progress)
        {
            if (dlg != null)
            {
                dlg.progressBar.Value = progress;
            }

        }

        /// <summary>
        /// A cancel of true closes the window with DialogResult false, otherwise with true. Setting
        /// DialogResult closes a modal window.
        /// </summary>
        public static void HideUpdateProgDialog(Boolean cancel)
        {
            if (dlg != null)
            {
                if (cancel == true)
                    dlg.DialogResult = false;
                else
                    dlg.DialogResult = true;
            }
        }
    }
}
