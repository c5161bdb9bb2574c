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

        //do not allow creation except by construction from togo
        private ColumnChooserDialog()
        {
            InitializeComponent();
            this.Title = ToLogic.GetTranslatedText("TColumnChooserForm.TColumnChooserForm");
            this.okButton.Content = ToLogic.GetTranslatedText("TColumnChooserForm.OKButton");
            String modeName = "", name = "", key = "";
            Int64 lastDate = -1;
            // The title gains " - " and the mode name only when a search is selected; otherwise it
            // stays the translated base title.
            if (ToLogic.GetSelectedSearchInfo(ref modeName, ref name, ref lastDate, ref key))
            {
                this.Title += " - " + modeName;
            }
        }

        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            Utils.RemoveMinMaxButtons(this);
        }


        /// <summary>
        /// Order matters: the search selection is corrected before the dialog is built, because the
        /// constructor reads the selected search for its title. The layout is saved only after the
        /// modal dialog returns.
        /// </summary>
        public static void ShowColumnChooser() {
            ToLogic.CorrectTreeSelection(false, true);
            ColumnChooserDialog o = new ColumnChooserDialog();
            Utils.X1ShowDialog(o);
            App.MainForm.SaveCurrentSearchLayout();
        }
    }
}
