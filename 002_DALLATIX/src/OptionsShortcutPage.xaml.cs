/*
 * Builds the shortcut page of the options dialog. Captions come from translated resources, and a
 * tree view is created in code and placed in the grid. Selection changes from the tree and from
 * both combo boxes are handed to the shared options dialog instance.
 */
using System.Windows;
using System.Windows.Controls;
namespace DALLATIX
{
    /// <summary>
    /// Interaction logic for OptionsShortcutPage.xaml
    /// </summary>
    public partial class OptionsShortcutPage : Page
    {
        public X1TreeView treeView;

        public OptionsShortcutPage()
        {
            InitializeComponent();
            //Strings
            launchGroupBox.Header = ToLogic.GetTranslatedText("TOptionsForm2.GroupBox9");
            launchLabel.Content = ToLogic.GetTranslatedText("TOptionsForm2.Label4");
            searchGroupBox.Header = ToLogic.GetTranslatedText("TOptionsForm2.GroupBox8");
            availableLabel.Content = ToLogic.GetTranslatedText("TOptionsForm2.Label5");
            searchLabel.Content = ToLogic.GetTranslatedText("TOptionsForm2.Label6");
            selectedLabel.Content = "";

            // The treeView
            treeView = new X1TreeView(false);
            // OptionsDialog.dlg must already be assigned when this page is constructed, because
            // its handler is bound here.
            treeView.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(OptionsDialog.dlg.HandleSearchesTreeSelectionChanged);
            treeGrid.Children.Add(treeView);
            // The right margin of 16 keeps the tree away from the grid's right edge.
            treeView.Margin= new Thickness(0, 0, 16, 0);
        }


        private void HandleLaunchComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OptionsDialog.dlg.HandleLaunchComboBoxSelectionChanged(sender, e);
        }

        private void HandleSearchComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OptionsDialog.dlg.HandleSearchComboBoxSelectionChanged(sender, e);
        }
    }
}
