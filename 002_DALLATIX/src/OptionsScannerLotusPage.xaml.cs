/*
 * Page with a button for setting the Lotus password; the click is forwarded to the shared
 * OptionsDialog instance, which handles it.
 */
using System.Windows.Controls;
using System.Windows;

namespace DALLATIX {
	//Lotus Notes options tab 2
	public partial class OptionsScannerLotusPage: Page {
		public OptionsScannerLotusPage() {
			InitializeComponent();
			passwordButton.Content = ToLogic.GetTranslatedText("TOptionsForm2.SetLotusPasswordButton");
			lotusTextBox.Text = "";
		}

		void HandlePasswordButtonClick(object sender, RoutedEventArgs e) {
			OptionsDialog.dlg.HandlePasswordButtonClick(sender, e);
		}
	}
}
