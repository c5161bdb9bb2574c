/*
 * Shows a modal dialog where the user picks an empty, writable folder and starts a metadata export
 * into it. While the dialog is shown, the static dlg field holds it. This lets the static progress
 * and cancel callbacks reach its controls during the export. When a negative item count is
 * reported, the dialog fills its bar, sends a client export request to a local HTTP listener, and
 * closes itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Web;

namespace DALLATIX
{
    /// <summary>
    /// Interaction logic for ContentExportClientDialog.xaml
    /// </summary>
    public partial class ContentExportClientDialog : Window
    {
        /// <summary>
        /// Non-null only during the X1ShowDialog call in ShowContentExportClientDialog. While it is
        /// null, the static callbacks do nothing, or report the export as canceled.
        /// </summary>
        static ContentExportClientDialog dlg = null;
        private ContentExportClientDialog()
        {
            InitializeComponent();

            Title = ToLogic.GetTranslatedText("ContentExportClientDialog.ContentExportClientDialog");
            this.optionsLabel.Content = ToLogic.GetTranslatedText("ContentExportClientDialog.ExportOptionsLabel");
            this.okButton.Content = ToLogic.GetTranslatedText("ContentExportClientDialog.ExportButton");
            this.cancelButton.Content = ToLogic.GetTranslatedText("ContentExportClientDialog.CancelButton");
            this.browseButton.Content = ToLogic.GetTranslatedText("ContentExportClientDialog.BrowseButton");
        }
        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            Utils.RemoveMinMaxButtons(this);
        }
        public static void ShowContentExportClientDialog()
        {
            // A second request while a dialog is already open returns at once, so only one dialog
            // exists at a time.
            if (dlg != null)
                return;
            if (!Utils.MaybeLaunchContentExportTool())
                return;
            dlg = new ContentExportClientDialog();
            Utils.X1ShowDialog(dlg);
            dlg = null;
        }
        private void DisableControls()
        {
            this.okButton.IsEnabled = false;
            this.metaDataPathTextbox.IsEnabled = false;
            this.browseButton.IsEnabled = false;
        }

        /// <summary>
        /// Checks run in order: path not empty, then writable, then folder has no files or
        /// subfolders. Any failure shows a message and returns before the export starts.
        /// </summary>
        private void HandleOkButtonClick(object sender, RoutedEventArgs e)
        {
            string metaData = metaDataPathTextbox.Text.Trim();
            if (metaData == "")
            {
                Utils.X1MessageDlg(ToLogic.GetTranslatedText("ContentExportClientDialog.CheckPath"),
                    ToLogic.GetTranslatedText("IDS_3002"),
                    Utils.MB_ICONINFORMATION);
                return;
            }
            string error = "";
            bool pathWriteable = Utils.CheckPathWritable(metaData, out error);
            if (!pathWriteable)
            {
                string msg = ToLogic.GetTranslatedText("ContentExportClientDialog.noAccessToFolder") + metaData
                    + "\r\n" + ToLogic.GetTranslatedText("ContentExportClientDialog.errorMessage") + error;
                Utils.X1MessageDlg(msg,
                    ToLogic.GetTranslatedText("IDS_3001"),
                    Utils.MB_ICONERROR);
                return;
            }

            bool isEmpty = (Directory.GetFiles(metaData).Length == 0 && Directory.GetDirectories(metaData).Length == 0);
            if (!isEmpty)
            {
                string msg = ToLogic.GetTranslatedText("ContentExportClientDialog.exportPathNotEmpty") + metaData;
                Utils.X1MessageDlg(msg,
                    ToLogic.GetTranslatedText("IDS_3001"),
                    Utils.MB_ICONERROR);
                return;
            }

            // Controls are disabled only after a successful start, so the export can't be launched
            // twice. The cancel button stays enabled.
            if (ToLogic.ExportMetadata(metaDataPathTextbox.Text, "\t"))
            {
                DisableControls();
            } 
        }
        /// <summary>
        /// Each call moves the bar by LargeChange. Maximum comes from
        /// SetExportMetadataProgressBarMax.
        /// </summary>
        public static void StepExportMetadataProgressBar()
        {
            if (dlg != null)
                dlg.progressBar.Value += dlg.progressBar.LargeChange;
        }
        /// <summary>
        /// DialogResult is null while the dialog is open and false once it is canceled, so only an
        /// explicit false counts. With no dialog open, it returns true, which tells the export to
        /// stop.
        /// </summary>
        public static bool ExportMetadataCanceled(bool pump)
        {
            if (dlg != null)
                return dlg.DialogResult == false;
            return true;
        }
        public static void SetExportMetadataProgressBarMax(int value)
        {
            if (dlg == null)
                return;
            // Example: a count of 250 sets Maximum to 250, and each step then adds LargeChange
            // toward it.
            if (value >= 0)
            {
                dlg.progressBar.Maximum = value;
            }
            else
            {
                //Count failed, so fill the progress bar, send the export request instead and close
                dlg.progressBar.Value = dlg.progressBar.Maximum;
                SendContentExportRequest();
                dlg.DialogResult = true;
            }
        }
        private static void SendContentExportRequest()
        {
            // With no selected node, no request is sent and nothing is reported.
            IntPtr dataToExport = App.MainForm.GetSelectedNodeData();
            if (dataToExport.Equals(IntPtr.Zero))
                return;
            string metadataPath = dlg.metaDataPathTextbox.Text.Trim();
            // This test is the reverse of the OK handler's. Here an empty folder means the export
            // produced nothing, so no request is sent.
            bool isEmpty = (Directory.GetFiles(metadataPath).Length == 0 && Directory.GetDirectories(metadataPath).Length == 0);
            if (isEmpty)
            {
                string noFilesMsg = ToLogic.GetTranslatedText("ContentExportClientDialog.noMetaDataFiles");
                Utils.X1MessageDlg(noFilesMsg,
                    ToLogic.GetTranslatedText("IDS_3001"),
                    Utils.MB_ICONERROR);
                return;
            }
            int port = Utils.GetIntFromRegKey(ToLogic.GetBaseRegName() + "\\ContentExport", "ListenerPort", 7777, false);
            string cmd = "http://localhost:" + Convert.ToString(port)
                + "/x1?cmd=clientexport&metadata_path=" + HttpUtility.UrlEncode(metadataPath) + "&export_path=" + HttpUtility.UrlEncode(metadataPath)
                + "&connectorUID=" + ToLogic.GetConnectorsForSearch(dataToExport);
            ServerRequest sr = new ServerRequest();
            string msg; string s;
            // Only failure is reported. The response text returned in msg and s is ignored.
            if (!sr.SendServerRequest(cmd, out msg, out s))
            {
                Utils.X1MessageDlg(ToLogic.GetTranslatedText("TContentExportDialog.exportLocalServerError"),
                    ToLogic.GetTranslatedText("IDS_3001"),
                    Utils.MB_ICONERROR);
            }
        }
        private void browseButton_Click(object sender, RoutedEventArgs e)
        {
            // This local dlg hides the static field of the same name inside this method.
            var dlg = new System.Windows.Forms.FolderBrowserDialog();
            try
            {
                // The folder picker opens at the data path. Any exception is swallowed, leaving
                // the textbox as it was.
                dlg.SelectedPath = ToLogic.GetDataPath();
                dlg.Description = ToLogic.GetTranslatedText("IDS_66"); // Select folder
                if (!Utils.X1ShowDialog(dlg))
                    return;

                metaDataPathTextbox.Text = dlg.SelectedPath;
            }
            catch
            {
            }
        }
    }
}
