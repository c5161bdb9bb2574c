/*
 * A WPF window that lists failed export items and lets the user save them to a text file or print
 * them as a table. Both button handlers read the list view's ItemsSource as an
 * ObservableCollection<ExportItem>, so whoever opens the window must set it to such a collection
 * first. Saving writes one tab-separated line per item. Printing builds a FlowDocument table from
 * the same items and sends it through a DocumentPaginatorWrapper.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Microsoft.Win32;
using X1Export;

namespace X1ContentExport
{
    public partial class FailedOperationsLog : System.Windows.Window
    {
        public FailedOperationsLog()
        {
            // Loads the XAML-defined controls, including failedOperationsLogListView, which both
            // handlers read.
            InitializeComponent();
        }

        private void SaveAsButton_Click(object sender, RoutedEventArgs e)
        {
            // The cast throws if ItemsSource is another collection type; if ItemsSource is null,
            // the foreach below throws inside the try and the message box reports it.
            ObservableCollection<ExportItem> failedOperationsLogListView_List = (ObservableCollection<ExportItem>)this.failedOperationsLogListView.ItemsSource;
            Microsoft.Win32.SaveFileDialog saveFileDlg = new Microsoft.Win32.SaveFileDialog();
            // The default name ends in a timestamp. "hh" is a 12-hour hour with no AM/PM marker,
            // so 2:05 PM and 2:05 AM both give "0205".
            saveFileDlg.FileName = "BELDAFEN Content Export - FailedOperations - " + DateTime.Now.ToString("yyyyMMdd-hhmm");
            saveFileDlg.DefaultExt = ".txt";
            saveFileDlg.Filter = "Text documents (.txt)|*.txt";
            Nullable<bool> result = saveFileDlg.ShowDialog();
            // ShowDialog returns a nullable bool, and only an explicit true (Save pressed)
            // continues.
            if (result == true)
            {
                string fileName = saveFileDlg.FileName;
                // An empty file is created when missing so that AppendText below always has a
                // target.
                if (!File.Exists(fileName))
                {
                    FileStream fs = File.Create(fileName);
                    fs.Close();
                }
                try
                {
                    // AppendText adds to the end, so choosing an existing file keeps its contents
                    // and adds these lines after them.
                    StreamWriter writer = File.AppendText(fileName);
                    // The fields are written in the order MetadataFile, Position, FailureDesc,
                    // Uri, Type. The left operand is a string, so each char '\t' is concatenated
                    // as text.
                    foreach (ExportItem obj in failedOperationsLogListView_List)
                        writer.WriteLine(obj.MetadataFile + '\t' + obj.Position + '\t' + obj.FailureDesc + '\t' + obj.Uri + '\t' + obj.Type);

                    writer.Flush();
                    writer.Close();
                }
                catch (Exception ex)
                {
                    // Any exception from writing is shown to the user and not rethrown.
                    MessageBox.Show(this, ex.Message, "BELDAFEN Content Export", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        private void PrintButton_Click(object sender, RoutedEventArgs e)
        {
            PrintDialog printDialog = new PrintDialog();
            printDialog.PageRangeSelection = System.Windows.Controls.PageRangeSelection.AllPages;
            Nullable<bool> result = printDialog.ShowDialog();
            if (result == true)
            {
                // Collect the items
                ObservableCollection<ExportItem> failedOperationsLogListView_List = (ObservableCollection<ExportItem>)this.failedOperationsLogListView.ItemsSource;

                // The document holds a single table: row 0 is the title, row 1 holds the column
                // headers, and one row per item follows from index 2.
                FlowDocument doc = new FlowDocument();
                Table printedTable = new Table();
                printedTable.BorderThickness = new Thickness(1);
                printedTable.BorderBrush = System.Windows.Media.Brushes.Blue;
                doc.Blocks.Add(printedTable);

                // One shared style gives every cell a thin blue border and 4 units of padding.
                Style style = new Style();
                style.TargetType = typeof(TableCell);
                Setter setter1 = new Setter(TableCell.BorderThicknessProperty, new Thickness(0.25, 0.25, 0.25, 0.25));
                Setter setter2 = new Setter(TableCell.BorderBrushProperty, System.Windows.Media.Brushes.Blue);
                Setter setter3 = new Setter(TableCell.PaddingProperty, new Thickness(4));

                style.Setters.Add(setter1);
                style.Setters.Add(setter2);
                style.Setters.Add(setter3);

                //set column widths
                printedTable.Background = System.Windows.Media.Brushes.White;
                printedTable.CellSpacing = 0;
                // Five fixed-width columns (110, 60, 250, 195 and 45 units, 660 in total) in the
                // same order as the cells added to every row.
                int columnNumber = 5;
                for (int i = 0; i < columnNumber; i++)
                {
                    TableColumn tc = new TableColumn();
                    if (i == 0) { tc.Width = new GridLength(110); }
                    if (i == 1) { tc.Width = new GridLength(60); }
                    if (i == 2) { tc.Width = new GridLength(250); }
                    if (i == 3) { tc.Width = new GridLength(195); }
                    if (i == 4) { tc.Width = new GridLength(45); }
                    printedTable.Columns.Add(tc);
                }

                printedTable.RowGroups.Add(new TableRowGroup());
                printedTable.RowGroups[0].Rows.Add(new TableRow());
                TableRow tr = printedTable.RowGroups[0].Rows[0];

                // Global formatting for the title row.
                tr.Background = System.Windows.Media.Brushes.Silver;
                tr.FontSize = 16;
                tr.FontWeight = FontWeights.Bold;
                tr.Cells.Add(new TableCell(new Paragraph(new Run("BELDAFEN Content Export Failed Items"))));
                // The title cell spans all five columns, so this row has only one cell.
                tr.Cells[0].ColumnSpan = columnNumber;
                tr.Cells[0].Style = style;

                printedTable.RowGroups[0].Rows.Add(new TableRow());
                tr = printedTable.RowGroups[0].Rows[1];
                // Global formatting for the header row.
                tr.FontSize = 12;
                tr.FontWeight = FontWeights.Bold;
                tr.Background = System.Windows.Media.Brushes.LightGray;

                // Three headers are centred, bottom-aligned TextBlocks inside BlockUIContainers;
                // "Item Position" and "Item Type" are plain paragraphs.
                TextBlock msgTextBlockMFBC = new TextBlock(new Run("Metadata File"));
                msgTextBlockMFBC.HorizontalAlignment = HorizontalAlignment.Center;
                msgTextBlockMFBC.VerticalAlignment = VerticalAlignment.Bottom;
                BlockUIContainer msgBlockMFBC = new BlockUIContainer(msgTextBlockMFBC);
                // Add cells with content to the second row.  
                tr.Cells.Add(new TableCell(msgBlockMFBC));

                tr.Cells.Add(new TableCell(new Paragraph(new Run("Item Position"))));

                TextBlock msgTextBlockFDBC = new TextBlock(new Run("Failure Description"));
                msgTextBlockFDBC.HorizontalAlignment = HorizontalAlignment.Center;
                msgTextBlockFDBC.VerticalAlignment = VerticalAlignment.Bottom;
                BlockUIContainer msgBlockFDBC = new BlockUIContainer(msgTextBlockFDBC);
                tr.Cells.Add(new TableCell(msgBlockFDBC));

                TextBlock msgTextBlockURIBC = new TextBlock(new Run("Uri"));
                msgTextBlockURIBC.HorizontalAlignment = HorizontalAlignment.Center;
                msgTextBlockURIBC.VerticalAlignment = VerticalAlignment.Bottom;
                BlockUIContainer msgBlockURIBC = new BlockUIContainer(msgTextBlockURIBC);
                tr.Cells.Add(new TableCell(msgBlockURIBC));

                tr.Cells.Add(new TableCell(new Paragraph(new Run("Item Type"))));

                // The style is applied only after all five header cells exist, because the loop
                // indexes cells 0 to 4.
                for (int j = 0; j < columnNumber; j++)
                    tr.Cells[j].Style = style;

                // rowOffset is both the index of the next row and its colour parity: the first
                // item lands at index 2 (even, Beige), the second at 3 (LightSteelBlue).
                int rowOffset = 2;
                foreach (ExportItem obj in failedOperationsLogListView_List)
                {
                    printedTable.RowGroups[0].Rows.Add(new TableRow());
                    tr = printedTable.RowGroups[0].Rows[rowOffset];

                    if (rowOffset % 2 == 0)
                        tr.Background = System.Windows.Media.Brushes.Beige;
                    else
                        tr.Background = System.Windows.Media.Brushes.LightSteelBlue;
                    tr.FontSize = 12;
                    tr.FontWeight = FontWeights.Normal;
                    tr.Cells.Add(new TableCell(new Paragraph(new Run(obj.MetadataFile))));
                    tr.Cells.Add(new TableCell(new Paragraph(new Run(Convert.ToString(obj.Position)))));
                    tr.Cells.Add(new TableCell(new Paragraph(new Run(obj.FailureDesc))));
                    tr.Cells.Add(new TableCell(new Paragraph(new Run(obj.Uri))));
                    tr.Cells.Add(new TableCell(new Paragraph(new Run(obj.Type))));
                    // Only the metadata-file cell of each data row is bold.
                    tr.Cells[0].FontWeight = FontWeights.Bold;

                    for (int j = 0; j < columnNumber; j++)
                        tr.Cells[j].Style = style;

                    rowOffset++;
                }

                // Setting ColumnWidth to the full printable width keeps the FlowDocument from
                // laying text out in several side-by-side columns.
                doc.ColumnWidth = printDialog.PrintableAreaWidth;
                // The page height is 90% of the printable height, e.g. 1056 gives 950.4; the width
                // keeps its full value because the factor is 0.00.
                doc.PageHeight = printDialog.PrintableAreaHeight - 0.10 * printDialog.PrintableAreaHeight;  // Try to make the last page more even.
                doc.PageWidth = printDialog.PrintableAreaWidth - 0.00 * printDialog.PrintableAreaWidth;
                doc.PagePadding = new Thickness(10);

                IDocumentPaginatorSource idpSource = doc as IDocumentPaginatorSource;

                // Create a paginator wrapper that will paginate according our specs.
                DocumentPaginator paginator = idpSource.DocumentPaginator;
                // The wrapper gets the full printable area and a 24 by 48 margin size, and
                // printing goes through it rather than the document's own paginator.
                paginator = new X1ContentExport.DocumentPaginatorWrapper(paginator,
                    new Size(printDialog.PrintableAreaWidth, printDialog.PrintableAreaHeight),
                    new Size(24, 48));      // Define page margins.

                // The second argument is the job description shown in the print queue.
                printDialog.PrintDocument(paginator, "BELDAFEN Content Export Failed Items");
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
