/*
 * An options page that shows only an instruction label, whose text is looked up through ToLogic
 * translation when the page is built.
 */
using System.Windows;
using System.Windows.Controls;

namespace DALLATIX
{
    /// <summary>
    /// Interaction logic for OptionsBlankPage.xaml
    /// </summary>
    public partial class OptionsBlankPage : Page
    {
        public OptionsBlankPage()
        {
            InitializeComponent();
            instructionsLabel.Content = ToLogic.GetTranslatedText("TOptionsForm2.ContactsIndexingOptionsLabel");
        }
    }
}
