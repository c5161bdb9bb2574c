/*
 * Modal dialog that asks where to export. The user picks either a folder in which a new NSF will
 * be created, or an existing NSF file plus a folder inside it, chosen through the Lotus folder
 * chooser. ShowExportToNSFOptionsDialog builds and shows the dialog, and copies the path, the
 * folder name and the new-folder flag out when the user accepts. Both radio buttons share one path
 * text box, so each mode keeps its last choice in backup fields and restores it when checked
 * again. The OK button is kept in step with the current mode: a folder is enough for a new NSF,
 * while an existing NSF also needs a database folder.
 */
using System;

namespace DALLATIX
{
    /// <summary>
    /// Interaction logic for ExportToNSFOptionsDialog.xaml
    /// </summary>
    public partial class ExportToNSFOptionsDialog : System.Windows.Window
    {
        /// <summary>
        /// Holds the instance being shown by ShowExportToNSFOptionsDialog; it is reset to null in a
        /// finally block, even if showing throws.
        /// </summary>
        static ExportToNSFOptionsDialog dlg;

        /// <summary>
        /// Copied from the Lotus folder chooser's newFolder output and handed back to the caller as
        /// createNewFolder.
        /// </summary>
        bool createNewFolder = false;

        /// <summary>
        /// Last choices for each mode, restored when its radio button is checked: backupNewFolder
        /// for a new NSF, and backupNSFFile and backupDbFolder for an existing one. An empty string
        /// means nothing has been chosen yet.
        /// </summary>
        string backupNewFolder = "";
        string backupNSFFile = "";
        string backupDbFolder = "";

        /// <summary>
        /// Starting location for the folder and file browsers until the user has picked something
        /// in that mode.
        /// </summary>
        string lotusDataDir;
        /// <summary>
        /// Full folder name as returned by the chooser; folderTextBox shows only the form produced
        /// by Utils.ParseLotusFolderName.
        /// </summary>
        public string dbFolderNm;

        public ExportToNSFOptionsDialog(string dataDir)
        {
            InitializeComponent();

            lotusDataDir = dataDir;

            Title = ToLogic.GetTranslatedText("TExportToNSFForm.Title");
            exportOptionsGroupBox.Header = ToLogic.GetTranslatedText("TExportToNSFForm.ExportOptionsGroupBox");
            exportToNewRadioButton.Content = ToLogic.GetTranslatedText("TExportToNSFForm.ExportToNewRadioButton");
            exportToExistingRadioButton.Content = ToLogic.GetTranslatedText("TExportToNSFForm.ExportToExistingRadioButton");
            // The browse button starts with the folder caption, the same one
            // exportToNewRadioButton_Checked sets for the new-NSF mode.
            browseButton.Content = ToLogic.GetTranslatedText("TExportToNSFForm.BrowseButtonFolder");
            okButton.Content = ToLogic.GetTranslatedText("TExportToNSFForm.OKButton");
            cancelButton.Content = ToLogic.GetTranslatedText("TExportToNSFForm.CancelButton");
            filepathTextBoxLabel.Content = ToLogic.GetTranslatedText("TExportToNSFForm.FilepathTextBoxLabel");
            folderTextBoxLabel.Content = ToLogic.GetTranslatedText("TExportToNSFForm.FolderTextBoxLabel");
            browseFolderButton.Content = ToLogic.GetTranslatedText("TExportToNSFForm.BrowseNSFButton");
        }

        private void HandleLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            Utils.RemoveMinMaxButtons(this);
        }

        private void HandleOKButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // Setting DialogResult closes the window; ShowExportToNSFOptionsDialog copies results
            // out only when the shown dialog reports true.
            DialogResult = true;
        }
        
        /// <summary>
        /// This sub-routine handles clicks on the 'Browse' button when the 'Export
        /// to Existing' option is set. It allows us to open a Lotus configuration
        /// port within the context of the NSF database selected by the user. This
        /// is required as all the lotusConfigPort.ExportTo___ functions expect to
        /// be called within the context of an NSF database, not prior to opening one.
        /// </summary>
        private void HandleBrowseFolderButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            string s;
            // newFolder and success are filled by the chooser; success is not consulted
            // afterwards, only s is.
            bool newFolder = false;
            bool success = false;

            // Attach to the lotus server
            IntPtr lotusDatabase = IntPtr.Zero;
            // The database handle is needed only while the chooser runs and is freed in finally,
            // so it is released even if the chooser throws.
            try
            {
                lotusDatabase = ToLogic.GetLotusDatabasePointer(filePathTextBox.Text);
                LotusChooseDialog.ShowLotusFolderChooser(lotusDatabase, out s, out success, out newFolder, false);
            }
            finally
            {
                if (lotusDatabase != IntPtr.Zero)
                {
                    ToLogic.FreeLotusDatabasePointer(lotusDatabase);
                }
            }

            // An empty result means no folder was picked; OK is disabled only when no folder was
            // chosen earlier, so an earlier choice survives a cancelled chooser.
            if (s == "")
            {
                if (folderTextBox.Text == "")
                {
                    okButton.IsEnabled = false;
                }
            }
            else
            {
                // The raw name is kept for the caller and for restoring this mode later, while the
                // text box shows the parsed form.
                dbFolderNm = s;
                backupDbFolder = s;
                folderTextBox.Text = Utils.ParseLotusFolderName(s);
                createNewFolder = newFolder;
                okButton.IsEnabled = true;
            }
        }

        private void HandleBrowseButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            string newLocation = "";

            // The selected mode decides which browser opens: a file browser for an existing NSF, a
            // folder browser for a new one. Each mode's pick goes to its own backup field, and an
            // empty result leaves it untouched.
            if (exportToExistingRadioButton.IsChecked == true)
            {
                newLocation = OpenFileBrowser();

                if (newLocation != "")
                {
                    backupNSFFile = newLocation;
                }
            }
            else if (exportToNewRadioButton.IsChecked == true)
            {
                newLocation = OpenFolderBrowser();

                if (newLocation != "")
                {
                    backupNewFolder = newLocation;
                }
            }

            if (newLocation != "")
            {
                // If the user selected a new file or folder, reset the database folder path.
                if (filePathTextBox.Text != newLocation)
                {
                    // A different path invalidates any folder chosen inside the previous file, so
                    // it is cleared in the visible, current and backup fields.
                    folderTextBox.Text = "";
                    dbFolderNm = "";
                    backupDbFolder = "";

                    // In existing mode the user must now choose a folder inside the new file
                    // before OK is allowed; in new mode the folder path alone is enough.
                    if (exportToExistingRadioButton.IsChecked == true)
                    {
                        folderTextBox.IsEnabled = true;
                        browseFolderButton.IsEnabled = true;
                        okButton.IsEnabled = false;
                    }
                    else if (exportToNewRadioButton.IsChecked == true)
                    {
                        okButton.IsEnabled = true;
                    }
                }

                filePathTextBox.Text = newLocation;
            }
        }

        #region Public Static Method To Show The Dialog
        /// <summary>
        /// Returns true when the user accepts. nsfPath then holds the path text box (a folder in
        /// new mode, an NSF file in existing mode), nsfFolder the full chooser name, and
        /// createNewFolder the chooser's flag. On cancel the outputs stay empty or false.
        /// </summary>
        public static bool ShowExportToNSFOptionsDialog(out string nsfPath, out string nsfFolder, out bool createNewFolder, string lotusDataDir)
        {
            nsfPath = "";
            nsfFolder = "";
            createNewFolder = false;
            bool success = false;

            dlg = new ExportToNSFOptionsDialog(lotusDataDir);
            try
            {
                if (Utils.X1ShowDialog (dlg) == true) 
                {			
                    nsfPath = dlg.filePathTextBox.Text;
                    nsfFolder = dlg.dbFolderNm;
                    createNewFolder = dlg.createNewFolder;
                    success = true;
                }
            }
            finally
            {
                dlg = null;
            }

            return success;
        }
        #endregion

        #region Private Helper Functions

        /// <summary>
        /// Open a folder browser. 
        /// </summary>
        /// <returns></returns>
        string OpenFolderBrowser()
        {
            System.Windows.Forms.FolderBrowserDialog fd = new System.Windows.Forms.FolderBrowserDialog();
            
            // Any exception from the folder browser is caught and turned into an empty string,
            // which HandleBrowseButtonClick treats as nothing chosen.
            try
            {
                // Starts in the last folder picked in this mode, falling back to the Lotus data
                // directory.
                if (backupNewFolder == "")
                {
                    fd.SelectedPath = lotusDataDir;
                }
                else
                {
                    fd.SelectedPath = backupNewFolder;
                }

                fd.Description = ToLogic.GetTranslatedText("TExportToNSFForm.FolderDialogDescription");

                if (Utils.X1ShowDialog(fd) == true)
                {
                    return fd.SelectedPath;
                }
            }
            catch
            {
            }

            return "";
        }

        /// <summary>
        /// Open a file browser.
        /// </summary>
        /// <returns></returns>
        string OpenFileBrowser()
        {
            string sFilter = ToLogic.GetTranslatedText("TExportToNSFForm.FileFilter");
            string defExt = "nsf";
            string dlgTitle = ToLogic.GetTranslatedText("TExportToNSFForm.FileDialogTitle");
            string filePath = "";
            string initialDir = "";

            // Opens in the directory of the last chosen NSF, or in the Lotus data directory if
            // none has been chosen yet.
            if (backupNSFFile == "")
            {
                initialDir = lotusDataDir;
            }
            else
            {
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(backupNSFFile);
                initialDir = fileInfo.DirectoryName;                    
            }

            Utils.ShowOpenDialog(dlgTitle, sFilter, defExt, initialDir, false, out filePath);

            return filePath;
        }

        private void exportToNewRadioButton_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Checked can fire during InitializeComponent when the XAML marks a radio button
            // checked; IsInitialized is still false then, and the guard skips that call.
            if (this.IsInitialized == true)
            {
                filePathTextBox.Text = backupNewFolder;
                browseButton.Content = ToLogic.GetTranslatedText("TExportToNSFForm.BrowseButtonFolder");
                folderTextBox.Text = "";
                // Only dbFolderNm is cleared here, not backupDbFolder, so switching back to
                // existing mode restores the chosen folder.
                dbFolderNm = "";
                folderTextBox.IsEnabled = false;
                browseFolderButton.IsEnabled = false;

                if (filePathTextBox.Text != "")
                {
                    okButton.IsEnabled = true;
                }
                else
                {
                    okButton.IsEnabled = false;
                }
            }
        }

        private void exportToExistingRadioButton_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.IsInitialized == true)
            {
                // Restores the saved NSF file and folder. The folder browse button is enabled only
                // with a file to open, and OK only when both a file and a folder are present.
                filePathTextBox.Text = backupNSFFile;
                browseButton.Content = ToLogic.GetTranslatedText("TExportToNSFForm.BrowseButtonNSF");
                folderTextBox.IsEnabled = true;
                folderTextBox.Text = Utils.ParseLotusFolderName (backupDbFolder);
                dbFolderNm = backupDbFolder;

                if (filePathTextBox.Text != "")
                {
                    browseFolderButton.IsEnabled = true;

                    if (folderTextBox.Text != "")
                    {
                        okButton.IsEnabled = true;
                    }
                    else
                    {
                        okButton.IsEnabled = false;
                    }  
                }
                else
                {
                    okButton.IsEnabled = false;
                }
            } 
        }

        #endregion

    }
}
