/*
 * Code-behind for an options page that fills its labels with translated text and forwards the
 * realtime checkbox's Checked event to the shared options dialog.
 */
using System.Windows;
namespace DALLATIX
{
	/// <summary>
	/// Interaction logic for OptionsScannerFilesPage.xaml
	/// </summary>
	public partial class OptionsScannerFilesPage : System.Windows.Controls.Page
	{
		public OptionsScannerFilesPage()
		{
			InitializeComponent();

			filesGroupBox.Header = ToLogic.GetTranslatedText("TOptionsForm2.FileOptionsGroup");
			realtimeCheckBox.Content = ToLogic.GetTranslatedText("TOptionsForm2.realTimeCheckBox");
			noteLabel.Text = ToLogic.GetTranslatedText("TOptionsForm2.realTimeLabel");
		}

		private void HandleRealtimeCheckBoxChecked(object sender, RoutedEventArgs e)
		{
			// Handled on the static OptionsDialog.dlg instance, which must already be set when the
			// checkbox is checked.
			OptionsDialog.dlg.HandleFilesRealtimeCheckBoxChecked(sender, e);
		}
	}
}
