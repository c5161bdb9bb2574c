/*
 * Collects result-export options (columns, rows, target, delimiter, append file) and hands them to
 * ToLogic.ExportToFile, then acts as the progress display for that export. Only one dialog exists
 * at a time; it is kept in the static dlg field from creation until Utils.X1ShowDialog returns.
 * The static methods reach the open dialog through that field to show the Excel wait message, move
 * the progress bar, report cancellation and end the dialog. ExportXLSLogicActivate is called with
 * true when the window loads and with false once the dialog has been cleared.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using OUTSIDEXLib;

namespace DALLATIX
{
    /// <summary>
    /// Interaction logic for ExportResultsDialog.xaml
    /// </summary>
    public partial class ExportResultsDialog : Window
    {
        /// <summary>
        /// The single open dialog; null whenever none is shown, which is what the static progress
        /// methods test before touching controls.
        /// </summary>
        private static ExportResultsDialog dlg = null;

        /// <summary>
        /// Built in code rather than XAML and placed into countGrid; its Value becomes the
        /// row-count argument of the export.
        /// </summary>
        private RangeTextBox countRangeTextBox;

        private ExportResultsDialog()
        {
            InitializeComponent();

            Title = ToLogic.GetTranslatedText("TExportXlsForm.TExportXlsForm");
            optionsLabel.Content = ToLogic.GetTranslatedText("TExportXlsForm.ExportOptionsLabel");
            columnsGroupBox.Header = ToLogic.GetTranslatedText("TExportXlsForm.GroupBox3");
            visibleColumnsRadioButton.Content = ToLogic.GetTranslatedText("TExportXlsForm.VisibleRadioButton");
            allColumnsRadioButton.Content = ToLogic.GetTranslatedText("TExportXlsForm.AllColumnsRadioButton");
            rowsGroupBox.Header = ToLogic.GetTranslatedText("TExportXlsForm.GroupBox2");
            allRowsRadioButton.Content = ToLogic.GetTranslatedText("TExportXlsForm.AllRadioButton");
            selectedRowsRadioButton.Content = ToLogic.GetTranslatedText("TExportXlsForm.SelectedRowsRadioButton");
            countRadioButton.Content = ToLogic.GetTranslatedText("TExportXlsForm.CountRadioButton");
            countLabel.Content = ToLogic.GetTranslatedText("TExportXlsForm.MaxRowsLabel");
            toGroupBox.Header = ToLogic.GetTranslatedText("TExportXlsForm.ExportToGroupbox");
            excelRadioButton.Content = ToLogic.GetTranslatedText("TExportXlsForm.ExportToExcelRadiobutton");
            fileRadioButton.Content = ToLogic.GetTranslatedText("TExportXlsForm.ExportToFileRadiobutton");
            fileGroupBox.Header = ToLogic.GetTranslatedText("TExportXlsForm.FileExportOptionsGroupBox");
            delimiterLabel.Content = ToLogic.GetTranslatedText("TExportXlsForm.SeperatedResultsLabel");
            tabRadioButton.Content = ToLogic.GetTranslatedText("TExportXlsForm.TabRadioButton");
            spaceRadioButton.Content = ToLogic.GetTranslatedText("TExportXlsForm.SpaceRadioButton");
            commaRadioButton.Content = ToLogic.GetTranslatedText("TExportXlsForm.CommaRadioButton");
            semiRadioButton.Content = ToLogic.GetTranslatedText("TExportXlsForm.SemicolonRadioButton");
            otherRadioButton.Content = ToLogic.GetTranslatedText("TExportXlsForm.OtherRadioButton");
            appendCheckBox.Content = ToLogic.GetTranslatedText("TExportXlsForm.AppendToFileCheckbox");
            browseButton.Content = ToLogic.GetTranslatedText("TExportXlsForm.AppendToFileBrowseButton");
            waitLabel.Content = ToLogic.GetTranslatedText("TExportXlsForm.ExcelWaitLabel");
            okButton.Content = ToLogic.GetTranslatedText("TExportXlsForm.ExportButton");
            cancelButton.Content = ToLogic.GetTranslatedText("TExportXlsForm.CancelButton");

            otherTextBox.Text = "";
            appendTextBox.Text = "";

            // Row count is limited to 1..65535, steps by 100 and starts at 10.
            countRangeTextBox = new RangeTextBox();
            countRangeTextBox.MinValue = 1;
            countRangeTextBox.MaxValue = ushort.MaxValue;
            countRangeTextBox.Increment = 100;
            countRangeTextBox.Value = 10;

            // Focusing the count box or typing in it checks the Count radio button, so an entered
            // number always comes with the matching row mode.
            countRangeTextBox.GotFocus += new RoutedEventHandler(HandleCountRangeTextBoxGotFocus);
            countRangeTextBox.TextBox.TextChanged += new TextChangedEventHandler(HandleCountRangeTextBoxGotFocus);

            countGrid.Children.Add(countRangeTextBox);

            // Tab order runs top to bottom through the option groups, 0 through 18, ending on the
            // Export and Cancel buttons.
            visibleColumnsRadioButton.TabIndex = 0;
            allColumnsRadioButton.TabIndex = 1;
            allRowsRadioButton.TabIndex = 2;
            selectedRowsRadioButton.TabIndex = 3;
            countRadioButton.TabIndex = 4;
            countRangeTextBox.TextBox.TabIndex = 5;
            excelRadioButton.TabIndex = 6;
            fileRadioButton.TabIndex = 7;
            tabRadioButton.TabIndex = 8;
            spaceRadioButton.TabIndex = 9;
            commaRadioButton.TabIndex = 10;
            semiRadioButton.TabIndex = 11;
            otherRadioButton.TabIndex = 12;
            otherTextBox.TabIndex = 13;
            appendCheckBox.TabIndex = 14;
            appendTextBox.TabIndex = 15;
            browseButton.TabIndex = 16;
            okButton.TabIndex = 17;
            cancelButton.TabIndex = 18;
        }

        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            Utils.RemoveMinMaxButtons(this);
            // Paired with ExportXLSLogicActivate(false) in ShowExportResultsDialog after the
            // dialog has closed.
            ToLogic.ExportXLSLogicActivate(true);
        }

        static public void ShowExportResultsDialog()
        {
            // A second call while a dialog is open returns without showing anything.
            if (dlg != null)
            {
                // only 1 instance allowed - for now
                return;
            }

            dlg = new ExportResultsDialog();
            Utils.X1ShowDialog(dlg);
            // Cleared before deactivating the logic so the static progress methods no-op from then
            // on.
            dlg = null;
            ToLogic.ExportXLSLogicActivate(false);
        }

        /// <summary>
        /// Returns false when no dialog is open; true shows the Excel wait label in place of the
        /// progress bar, false restores the bar.
        /// </summary>
        static public bool WaitForExcelMsg(bool visible)
        {

            if (dlg == null)
            {
                return false;
            }

            if (visible)
            {
                dlg.progressBar.Visibility = Visibility.Hidden;
                dlg.waitLabel.Visibility = Visibility.Visible;
            }
            else
            {
                dlg.progressBar.Visibility = Visibility.Visible;
                dlg.waitLabel.Visibility = Visibility.Hidden;
            }
            
            return true;
        }

        /// <summary>
        /// Reports canceled when no dialog is open or its DialogResult is false; a null or true
        /// result counts as still running.
        /// </summary>
        static public bool ExportXLSCanceled(bool pump)
        {
            if (dlg != null)
            {
                return dlg.DialogResult == false;
            }

            return true;
        }

        /// <summary>
        /// A non-negative value becomes the bar maximum; a negative value marks completion by
        /// filling the bar and setting DialogResult to true.
        /// </summary>
        static public void SetExportXLSProgressBarMax(int value)
        {
            if (dlg != null)
            {
                if (value >= 0)
                {
                    dlg.progressBar.Maximum = value;
                }
                else
                {
                    dlg.progressBar.Value = dlg.progressBar.Maximum;
                    dlg.DialogResult = true;
                }
            }

        }

        static public void StepExportXLSProgressBar()
        {
            if (dlg != null)
            {
                // Each step advances by LargeChange, so the bar maximum must be given in those
                // units to end full.
                dlg.progressBar.Value +=  dlg.progressBar.LargeChange;
            }

        }

        /// <summary>
        /// Called once an export starts so the options and the Export button can't be changed
        /// mid-run; Cancel stays enabled.
        /// </summary>
        private void DisableControls()
        {
            optionsLabel.IsEnabled = false;
            okButton.IsEnabled = false;
            columnsGroupBox.IsEnabled = false;
            rowsGroupBox.IsEnabled = false;
            toGroupBox.IsEnabled = false;
            fileGroupBox.IsEnabled = false;
        }

        /// <summary>
        /// Builds the bit mask passed to ExportToFile: 1 visible columns only, 2 selected rows, 4
        /// append (file target only), 8 row count limit. Example: visible columns with Count
        /// checked gives 0x1 | 0x8 = 0x9.
        /// </summary>
        private uint MakeExportFlags()
        {
            uint flags = 0;

            if (visibleColumnsRadioButton.IsChecked == true)
            {
                flags |= 0x00000001;
            }

            if (selectedRowsRadioButton.IsChecked == true)
            {
                flags |= 0x00000002;
            }

            if (appendCheckBox.IsChecked == true && fileRadioButton.IsChecked == true)
            {
                flags |= 0x00000004;
            }

            if (countRadioButton.IsChecked == true)
            {
                flags |= 0x00000008;
            }

            return flags;
        }

        private void HandleOkButtonClick(object sender, RoutedEventArgs e)
        {
            string fileName = "";
            string delimiter = "";

            // Excel export skips all file handling and sends an empty file name and delimiter.
            if (excelRadioButton.IsChecked != true)
            {
                int filterIndex;
                string initialDir;
                string filter;

                string title = ToLogic.GetTranslatedText("SaveAsCaption");

                // The CSV filter entry is offered only for comma-separated output, making it entry
                // 2 of three.
                if (commaRadioButton.IsChecked == true)
                {
                    filter = ToLogic.GetTranslatedText("FILTER_TXT") + "|*.txt|" +
                             ToLogic.GetTranslatedText("FILTER_CSV") + "|*.csv|" +
                             ToLogic.GetTranslatedText("FILTER_ALL") + "|*.*";
                }
                else
                {
                    filter = ToLogic.GetTranslatedText("FILTER_TXT") + "|*.txt|" +
                             ToLogic.GetTranslatedText("FILTER_ALL") + "|*.*";
                }

                // Append mode uses the typed path instead of a save dialog, so it must already
                // exist and end in .txt or .csv.
                if (appendCheckBox.IsChecked == true)
                {
                    string extension;
                    string errorMessage;

                    fileName = appendTextBox.Text.Trim();
                    extension = System.IO.Path.GetExtension(fileName).ToLowerInvariant();

                    if (!System.IO.File.Exists(fileName))
                    {
                        errorMessage = ToLogic.GetTranslatedText("IDS_946") + " " + ToLogic.GetTranslatedText("EnterFile");
                        // The translated message carries a %s slot that receives the quoted file
                        // name.
                        errorMessage = errorMessage.Replace("%s", "'" + fileName + "'");
                        Utils.X1MessageDlg(errorMessage, ToLogic.GetTranslatedText("IDS_3001"), Utils.MB_OK | Utils.MB_ICONERROR);
                        return;
                    }

                    if (extension != ".txt" && extension != ".csv")
                    {
                        Utils.X1MessageDlg(ToLogic.GetTranslatedText("EnterFile"), ToLogic.GetTranslatedText("IDS_3001"),
                                     Utils.MB_OK | Utils.MB_ICONERROR);
                        return;
                    }

                    if (extension == ".csv")
                    {
                        // Appending to a .csv without a comma delimiter (Comma, or Other set to
                        // exactly ",") asks for confirmation; answering No aborts.
                        if (commaRadioButton.IsChecked != true &&
                            (otherRadioButton.IsChecked != true || otherTextBox.Text != ","))
                        {
                            if (Utils.X1MessageDlg(ToLogic.GetTranslatedText("ExportToCSVError"), ToLogic.GetTranslatedText("IDS_3000"),
                                Utils.MB_YESNO | Utils.MB_ICONWARNING) ==
                                Utils.IDNO)
                            {
                                return;
                            }
                        }
                    }
                }

                else if (Utils.ShowSaveDialog(title, filter, out fileName, out filterIndex) == true)
                {
                    // With no extension, a .csv suffix is added only when Comma is selected and
                    // the second filter entry (CSV) is chosen; every other case gets .txt.
                    if (System.IO.Path.GetExtension(fileName) == "")
                    {

                        if (commaRadioButton.IsChecked == true && filterIndex == 2)
                        {
                            fileName = fileName + ".csv";
                        }

                        else
                        {
                            fileName = fileName + ".txt";
                        }
                    }
                }
                else
                {
                    // The save dialog was cancelled, so nothing is exported.
                    return;
                }

                // The Space button sets no delimiter here; it, and an empty Other text, both end
                // at the single-space default below.
                if (tabRadioButton.IsChecked == true)
                {
                    delimiter = "\t";
                }

                else if (semiRadioButton.IsChecked == true)
                {
                    delimiter = ";";
                }

                else if (commaRadioButton.IsChecked == true)
                {
                    delimiter = ",";
                }

                else if (otherRadioButton.IsChecked == true)
                {
                    delimiter = otherTextBox.Text;
                }

                if (delimiter == "")
                {
                    delimiter = " ";
                }
            }

            // Controls are disabled only when ExportToFile reports that the export started; on
            // false the dialog stays editable for another try.
            if (ToLogic.ExportToFile(excelRadioButton.IsChecked == true, fileName, delimiter, MakeExportFlags(), (int)countRangeTextBox.Value))
            {
                DisableControls();
            }
        }

        /// <summary>
        /// Picks an existing file to append to; the CSV filter appears only when Comma is selected,
        /// matching the append checks in the OK handler.
        /// </summary>
        private void HandleBrowseButtonClick(object sender, RoutedEventArgs e)
        {
            string fileName;
            string filter;

            if (commaRadioButton.IsChecked == true)
            {
                filter = ToLogic.GetTranslatedText("FILTER_TXT") + "|*.txt|" + ToLogic.GetTranslatedText("FILTER_CSV") + "|*.csv";
            }
            else
            {
                filter = ToLogic.GetTranslatedText("FILTER_TXT") + "|*.txt";
            }

            if (Utils.ShowOpenDialog("", filter, "", "", false, out fileName) == true)
            {
                appendTextBox.Text = fileName;
            }
        }

        private void HandleCountRangeTextBoxGotFocus(object sender, RoutedEventArgs e)
        {
            // The null check covers events raised while InitializeComponent is still creating
            // named controls.
            if (countRadioButton != null && countRadioButton.IsChecked != true)
            {
                countRadioButton.IsChecked = true;
            }
        }

        private void HandleOtherTextBoxGotFocus(object sender, RoutedEventArgs e)
        {
            if (otherRadioButton != null && otherRadioButton.IsChecked != true)
            {
                otherRadioButton.IsChecked = true;
            }
        }

        /// <summary>
        /// Enabling the file group re-applies the append checkbox state so the append path and
        /// Browse button follow it.
        /// </summary>
        private void HandleFileRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            if (fileGroupBox != null)
            {
                fileGroupBox.IsEnabled = true;
                HandleAppendCheckBoxChecked(null, null);
            }
        }

        private void HandleExcelRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            if (fileGroupBox != null)
            {
                fileGroupBox.IsEnabled = false;
            }

        }

        /// <summary>
        /// Shared by the checkbox events and the File radio handler, which passes null arguments.
        /// </summary>
        private void HandleAppendCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            if (appendCheckBox != null)
            {
                bool enabled = appendCheckBox.IsChecked == true;
                appendTextBox.IsEnabled = enabled;
                browseButton.IsEnabled = enabled;
            }
        }
    }
}
