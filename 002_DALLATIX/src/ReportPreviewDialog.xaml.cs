/*
 * Shows a preview grid of search-term report figures and, on OK, exports them to two tab-separated
 * files. The constructor reads totals and per-term values from ToLogic with a "0"-prefixed term
 * string and builds the grid through FillGrid. FillGrid's helpers NewRowDefinition, NewCell,
 * AddRowBorder and AddColBorder all add to the shared cellGrid, so they must run after FillGrid
 * creates it. OK reads the values again with a "1" prefix, writes the summary and document-type
 * reports into reportsDir and sets DialogResult. Back only sets the GoBack flag, and any close
 * that leaves DialogResult false or null calls HandleChangedTerms with the original and current
 * terms.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using System.IO;

namespace DALLATIX
{
    /// <summary>
    /// Interaction logic for ReportPreviewDialog.xaml
    /// </summary>
    public partial class ReportPreviewDialog : Window
    {
        private const int NUM_COLUMNS = 2;
        /// <summary>
        /// Pixel height of every grid row except the 1-pixel top edge row.
        /// </summary>
        private const int ROW_HEIGHT = 18;
        /// <summary>
        /// Width of each text column; the separator columns between them are 1 pixel wide.
        /// </summary>
        private const int COL_WIDTH = 240;
        private const char delim = '\t';
        /// <summary>
        /// Also used as the name of the shortcut created the first time the folder is made.
        /// </summary>
        public const string REPORTS_FOLDER_NAME = "X1 Reports";
        private string reportsDir;

        /// <summary>
        /// The caller's terms are kept only to pass to HandleChangedTerms together with curTerms.
        /// </summary>
        private string origTerms;
        private string curTerms;

        private Grid cellGrid;
        private SolidColorBrush cellSeparatorBrush;

        /// <summary>
        /// Captured once in the constructor, so the grid, both file names and the date rows in both
        /// files all share one timestamp.
        /// </summary>
        private DateTime reportDate;
        private int reportIndexed;
        private int reportCount;
        private Int64 reportSize;
        /// <summary>
        /// reportTerms and reportValues are matched by index: each value line holds a document
        /// count and a byte size separated by a tab.
        /// </summary>
        private string[] reportTerms;
        private string[] reportValues;

        private bool backButtonClicked;

        public ReportPreviewDialog(string orig, string cur)
        {
            InitializeComponent();
            Title   = ToLogic.GetTranslatedText("TReportPreviewDialog.TReportPreviewDialog");
            previewLabel.Content = ToLogic.GetTranslatedText("TReportPreviewDialog.PreviewLabel");
            backButton.Content   = ToLogic.GetTranslatedText("TReportPreviewDialog.BackButton");
            okButton.Content     = ToLogic.GetTranslatedText("TReportPreviewDialog.OKButton");
            cancelButton.Content = ToLogic.GetTranslatedText("TReportPreviewDialog.CancelButton");

            // Freeze makes the bitmap immutable, which WPF requires before it can be shared across
            // threads.
            BitmapImage img = new BitmapImage(new Uri(ToLogic.GetRequiredImageResPath("options1.bmp")));
            img.Freeze();
            bannerImage.Source = img;
 
            // The trailing backslash lets file names be appended directly when exporting.
            reportsDir = ToLogic.GetDataPath()+"\\"+REPORTS_FOLDER_NAME+"\\";

            origTerms   = orig;
            curTerms    = cur;
            reportTerms = Utils.NewlineSplit(curTerms);

            string rawValues;
            // This "0"-prefixed call fills the preview totals; the OK handler repeats it with a
            // "1" prefix and overwrites these fields.
            ToLogic.GetReportPreviewValues("0" + curTerms, out reportIndexed, out reportCount, out reportSize, out rawValues);
            reportValues = Utils.NewlineSplit(rawValues);
            reportDate   = System.DateTime.Now;

            backButtonClicked = false;
            FillGrid();
        }

        /// <summary>
        /// Back and OK both set DialogResult to true, so the caller reads this flag to tell them
        /// apart.
        /// </summary>
        public bool GoBack
        {
            get { return backButtonClicked; }
        }

        // fill the grid with labels and texts with the table information
        private void FillGrid()
        {
            // A new grid replaces the scroll viewer's content each time; every helper below adds
            // to this field.
            cellGrid            = new Grid();
            cellGrid.Background = Brushes.Transparent;
            previewScrollViewer.Content = cellGrid;
            cellSeparatorBrush = new SolidColorBrush(Color.FromArgb(255, 230, 230, 230));

            // Seven columns alternate 1-pixel separators (indices 0, 2, 4, 6) with 240-pixel text
            // columns (1, 3, 5). Logical cell columns 1 and 2 map to grid columns 1 and 3, so
            // column 5 stays empty.
            NewColDefinition(1);
            NewColDefinition(COL_WIDTH);
            NewColDefinition(1);
            NewColDefinition(COL_WIDTH);
            NewColDefinition(1);
            NewColDefinition(COL_WIDTH);
            NewColDefinition(1);

            // i is the current row index and must equal the number of row definitions added so
            // far, because each row's elements are placed by that index.
            int i = 0;
            // Row 0 is a 1-pixel row whose bottom border draws the top edge of the table.
            NewRowDefinition(1);
            AddRowBorder(i++);
            NewHeaderRow(i++, "ReportTotalIndexedItems",    reportIndexed.ToString("#,##0"));
            NewHeaderRow(i++, "ReportTotalMatches",         reportCount.ToString("#,##0"));
            NewHeaderRow(i++, "ReportDate",                 reportDate.ToString());
            // Row 4 is a blank spacer; the empty id skips translation.
            NewHeaderRow(i++, "", "");

            // Row 5 holds the bold, centred column titles.
            NewRowDefinition(ROW_HEIGHT);
            AddRowBorder(i);
            AddColBorder(i, 0);
            NewCell(i, 1, ToLogic.GetTranslatedText("ReportSearchTerms"),    true, HorizontalAlignment.Center);
            NewCell(i, 2, ToLogic.GetTranslatedText("ReportDocumentCount"),  true, HorizontalAlignment.Center);
            i++;

            // One row per term, starting at row 6, reading reportValues at the same index k.
            for (int k = 0; k < reportTerms.Length; k++)
            {
                int docCount;
                Int64 sizeBytes;
                // For example "12\t34567" gives pos 2, a count of 12 and a size of 34567; the size
                // is parsed here but shown only in the exported file.
                int pos = reportValues[k].IndexOf('\t');

                // Text that does not parse becomes 0 instead of throwing.
                if (!Int32.TryParse(reportValues[k].Substring(0, pos), out docCount))
                    docCount=0;

                if (!Int64.TryParse(reportValues[k].Substring(pos + 1), out sizeBytes))
                    sizeBytes=0;

                NewRowDefinition(ROW_HEIGHT);
                AddRowBorder(i);
                AddColBorder(i,0);
                NewCell(i, 1, reportTerms[k], false, HorizontalAlignment.Left);
                // "#,##0" adds the current culture's group separators, for example 1234567 becomes
                // "1,234,567" in en-US.
                NewCell(i, 2, docCount.ToString("#,##0"), false, HorizontalAlignment.Center);
                i++;
            }
        }

        // fill the header row
        private void NewHeaderRow(int rowOffset, string labelTextId, string value)
        {
            // An empty id gives an empty label, which produces the blank spacer row.
            string txt = (labelTextId == "") ? "" : ToLogic.GetTranslatedText(labelTextId);
            NewRowDefinition(ROW_HEIGHT);
            AddRowBorder(rowOffset);
            AddColBorder(rowOffset, 0);
            NewCell(rowOffset, 1, txt, true, HorizontalAlignment.Left);
            NewCell(rowOffset, 2, value, false, HorizontalAlignment.Right);
        }

        // create a new entry in the grid with content and layout
        private void NewCell(int row, int col, string text, bool isBold, HorizontalAlignment align)
        {
            TextBlock newCell = new TextBlock();
            newCell.HorizontalAlignment = align;
            newCell.VerticalAlignment   = VerticalAlignment.Center;
            newCell.Margin              = new Thickness(3, 0, 4, 1);

            // Text longer than the 240-pixel column is cut with an ellipsis.
            newCell.TextTrimming        = TextTrimming.CharacterEllipsis;
            // Bold text is wrapped in a Bold inline, because TextBlock.Text carries no formatting.
            if (!isBold)
                newCell.Text = text;
            else
            {
                Bold boldPiece = new Bold();
                boldPiece.Inlines.Add(new Run(text));
                newCell.Inlines.Add(boldPiece);
            }
            Grid.SetRow(newCell, row);
            // Logical column col goes to grid column 2*col-1 and its right separator to 2*col, for
            // example col 2 maps to columns 3 and 4.
            Grid.SetColumn(newCell, 2 * col - 1);
            cellGrid.Children.Add(newCell);
            AddColBorder(row, 2 * col);
        }

        private void NewRowDefinition(int height)
        {
            RowDefinition rowDef = new RowDefinition();
            rowDef.Height = new GridLength(height);
            cellGrid.RowDefinitions.Add(rowDef);
        }

        private void NewColDefinition(int width)
        {
            ColumnDefinition colDef = new ColumnDefinition();
            colDef.Width = new GridLength(width);
            cellGrid.ColumnDefinitions.Add(colDef);
        }

        private void AddRowBorder(int i)
        {
            Border b        = new Border();
            // Only the bottom edge is drawn, as a 1-pixel horizontal line.
            b.BorderThickness = new Thickness(0, 0, 0, 1);
            b.BorderBrush   = cellSeparatorBrush;

            Grid.SetRow(b, i);
            Grid.SetColumn(b, 0);
            // Spanning five columns covers indices 0 to 4: the left edge, both used text columns
            // and their separators.
            Grid.SetColumnSpan(b, 5);
            cellGrid.Children.Add(b);
        }

        private void AddColBorder(int i, int j)
        {
            Border b        = new Border();
            // Only the right edge is drawn, so in a 1-pixel column this gives a vertical separator
            // line.
            b.BorderThickness = new Thickness(0, 0, 1, 0);
            b.BorderBrush   = cellSeparatorBrush;

            Grid.SetRow(b, i);
            Grid.SetColumn(b, j);
            Grid.SetColumnSpan(b, 1);
            cellGrid.Children.Add(b);
        }

        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            Utils.RemoveMinMaxButtons(this);
        }

        private void HandleBackButtonClick(object sender, RoutedEventArgs e)
        {
            backButtonClicked = true;
            DialogResult = true;
        }

        private void HandleOkButtonClick(object sender, RoutedEventArgs e)
        {
            // This is the same call HandleClosed makes when the dialog is cancelled; here it runs
            // before the export.
            ReportTermsDialog.HandleChangedTerms(origTerms, curTerms);

            // The folder, and with it the shortcut, is created only when the folder is missing.
            if (!System.IO.Directory.Exists(reportsDir))
            {
                System.IO.Directory.CreateDirectory(reportsDir);
                Utils.CreateMyDocumentsShortcutTo(REPORTS_FOLDER_NAME, reportsDir);
            }

            string rawValues;
            // The "1"-prefixed read overwrites the preview totals and values, so the files use
            // these figures; reportDate stays unchanged.
            ToLogic.GetReportPreviewValues("1" + curTerms, out reportIndexed, out reportCount, out reportSize, out rawValues);
            reportValues        = Utils.NewlineSplit(rawValues);

            // Both names carry the same reportDate stamp. Despite the .csv extension, the contents
            // are tab-delimited.
            WriteSummaryReport(reportsDir+"summary_report_"+reportDate.ToString("yyyy_MM_dd_hh_mm_ss")+".csv");
            WriteDocumentTypeReport(reportsDir + "document_type_report_" + reportDate.ToString("yyyy_MM_dd_hh_mm_ss") + ".csv");

            Utils.X1MessageDlg(ToLogic.GetTranslatedText("ReportExportCompleted"), ToLogic.GetTranslatedText("IDS_3002"), Utils.MB_OK|Utils.MB_ICONINFORMATION);
            DialogResult = true;
        }

        private void HandleClosed(object sender, EventArgs e)
        {
            //if this dialog was closed unnormally (via pressing X to cancel) then we undo/roll back everything we did in this dialog
            bool? TF = DialogResult;
            // Back and OK set DialogResult to true, so this branch runs only for other closes,
            // such as the window's X button.
            if (TF == false || TF == null) //null should not happen, but this covers us in case it does
                ReportTermsDialog.HandleChangedTerms(origTerms, curTerms); //roll back
            return;
        }

        // create the summery report file (called when clicking OK button)
        private void WriteSummaryReport(string fn)
        {
            // Encoding.Unicode writes UTF-16 little-endian text with a byte-order mark; false
            // overwrites any existing file.
            StreamWriter F = new StreamWriter(fn, false,Encoding.Unicode);
            try
            {
                // Each total row is a label, a tab, the value and a trailing tab.
                F.WriteLine(ToLogic.GetTranslatedText("ReportTotalIndexedItems")+"\t"+reportIndexed.ToString()+"\t");
                F.WriteLine(ToLogic.GetTranslatedText("ReportTotalMatches")+"\t"+reportCount.ToString()+"\t");
                F.WriteLine(ToLogic.GetTranslatedText("ReportTotalMatchesSizeBytes")+"\t"+reportSize.ToString()+"\t");
                F.WriteLine(ToLogic.GetTranslatedText("ReportDate")+"\t"+reportDate.ToString()+"\t");
                // A line of two tabs separates the totals from the per-term table.
                F.WriteLine('\t' + "\t");
                F.WriteLine(ToLogic.GetTranslatedText("ReportSearchTerms")+"\t"+
                            ToLogic.GetTranslatedText("ReportDocumentCount")+"\t"+
                            ToLogic.GetTranslatedText("ReportResultsSizeBytes"));
                for (int i = 0; i < reportTerms.Length; i++)
                {
                    int docCount;
                    Int64 sizeBytes;
                    int pos = reportValues[i].IndexOf('\t');

                    if (!Int32.TryParse(reportValues[i].Substring(0, pos), out docCount))
                        docCount = 0;

                    if (!Int64.TryParse(reportValues[i].Substring(pos + 1), out sizeBytes))
                        sizeBytes = 0;

                    // Each term row has three columns; the count and size use the same
                    // parse-or-zero rule as the grid.
                    F.WriteLine(" " + reportTerms[i] + '\t' + docCount.ToString() + '\t' + sizeBytes.ToString());
                }
            }
            finally
            {
                // Closing in finally releases the file even if a write throws.
                F.Close();
            }
        }

        // create the document type report file (called when clicking OK button)
        private void WriteDocumentTypeReport(string fn)
        {
            string rawValues;
            // These lines are written unchanged under the four-column heading below.
            ToLogic.GetReportDocumentTypeValues(curTerms, out rawValues);
            string[] dts = Utils.NewlineSplit(rawValues);

            StreamWriter F = new StreamWriter(fn, false, Encoding.Unicode);
            try
            {
                // Header rows are padded with tabs to the four columns of the table.
                F.WriteLine(ToLogic.GetTranslatedText("ReportTotalIndexedItems") + "\t" + reportIndexed.ToString() + "\t" + "\t");
                F.WriteLine(ToLogic.GetTranslatedText("ReportTotalMatches") + "\t" + reportCount.ToString() + "\t" + "\t");
                F.WriteLine(ToLogic.GetTranslatedText("ReportTotalMatchesSizeBytes") + "\t" + reportSize.ToString() + "\t" + "\t");
                F.WriteLine(ToLogic.GetTranslatedText("ReportDate") + "\t" + reportDate.ToString() + "\t" + "\t");
                F.WriteLine(ToLogic.GetTranslatedText("ReportFilters") + "\t\t\t");
                // Filters are listed from the visible headers and then the invisible ones, only
                // where EditText is non-empty, as "name:", a tab and the text.
                foreach (ColumnHeader hv in ColumnHeaderPanel.visiblePanel.visibleHeaders)
                {
                    if (hv.EditText != "")
                    {
                        F.WriteLine(hv.ColumnName + ":" + '\t' + " " + hv.EditText + '\t' + "\t");
                    }
                }
                foreach (ColumnHeader hv in ColumnHeaderPanel.visiblePanel.invisibleHeaders)
                {
                    if (hv.EditText != "")
                    {
                        F.WriteLine(hv.ColumnName + ":" + '\t' + " " + hv.EditText + '\t' + "\t");
                    }
                }
                F.WriteLine('\t' + "\t" + "\t");
                F.WriteLine(ToLogic.GetTranslatedText("ReportSearchTerms") + "\t"
                          + ToLogic.GetTranslatedText("ReportDocumentType") + "\t"
                          + ToLogic.GetTranslatedText("ReportDocumentCount") + "\t"
                          + ToLogic.GetTranslatedText("ReportDocumentFamily"));
                for (int i = 0; i < dts.Length; i++)
                {
                    F.WriteLine(dts[i]);
                }
            }
            finally
            {
                F.Close();
            }
        }
    }
}
