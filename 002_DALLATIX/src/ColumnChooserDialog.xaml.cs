/*
 * A modal dialog lists every column of the current header panel as a checkbox, checked when the
 * column is shown, and on OK shows or hides columns to match the boxes. ShowColumnChooser is the
 * only way in: it adjusts the tree selection, builds and shows the dialog, then saves the search
 * layout however the dialog closed. Both steps read and change the shared
 * ColumnHeaderPanel.visiblePanel.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DALLATIX
{
    /// <summary>
    /// Interaction logic for ColumnChooserDialog.xaml
    /// </summary>
    public partial class ColumnChooserDialog : Window
    {
        private StackPanel columnsPanel;

        //do not allow creation except by construction from togo
        private ColumnChooserDialog()
        {
            InitializeComponent();
            this.Title = ToLogic.GetTranslatedText("TColumnChooserForm.TColumnChooserForm");
            this.okButton.Content = ToLogic.GetTranslatedText("TColumnChooserForm.OKButton");
            String modeName = "", name = "", key = "";
            Int64 lastDate = -1;
            // The mode name is appended to the title only when selected search info is found; the
            // other returned values are unused.
            if (ToLogic.GetSelectedSearchInfo(ref modeName, ref name, ref lastDate, ref key))
            {
                this.Title += " - " + modeName;
            }
            columnsPanel = new StackPanel();
            // Shown columns come first, then hidden ones, which sets the checkbox order; Tag keeps
            // each header for the OK handler.
            foreach (ColumnHeader header in ColumnHeaderPanel.visiblePanel.visibleHeaders.Concat(ColumnHeaderPanel.visiblePanel.invisibleHeaders))
            {
                CheckBox c = new CheckBox();
                c.Content = header.Text;
                c.IsChecked = ColumnHeaderPanel.visiblePanel.IsVisibleHeader(header);
                c.Tag = header;
                columnsPanel.Children.Add(c);
            }
            frame.Content = columnsPanel;
        }

        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            Utils.RemoveMinMaxButtons(this);
        }

        private void HandleOkButtonClick(object sender, RoutedEventArgs e)
        {
            ColumnHeaderPanel headerPanel = ColumnHeaderPanel.visiblePanel;
            foreach (CheckBox c in columnsPanel.Children)
            {
                ColumnHeader header = (ColumnHeader)c.Tag;
                // A call is made only when a box's state differs from the column's; a null
                // IsChecked matches neither branch.
                if (c.IsChecked == true && !headerPanel.IsVisibleHeader(header))
                    headerPanel.ShowHeader(header.ID, 0, headerPanel.visibleHeaders.Count);
                else if (c.IsChecked == false && headerPanel.IsVisibleHeader(header))
                    headerPanel.HideHeader(header.ID);
            }
            // Setting DialogResult closes the modal window.
            DialogResult = true;
        }


        public static void ShowColumnChooser() {
            ToLogic.CorrectTreeSelection(false, true);
            // The constructor is private, so this is the only place the dialog is created.
            ColumnChooserDialog o = new ColumnChooserDialog();
            Utils.X1ShowDialog(o);
            App.MainForm.SaveCurrentSearchLayout();
        }
    }
}
