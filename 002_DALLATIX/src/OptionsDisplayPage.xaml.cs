/*
 * Builds the display page of the options dialog. The constructor fills each caption with
 * translated text. The check box handlers pass their events to the shared OptionsDialog.dlg
 * instance, so that instance must be set before the page raises events. The reset button asks for
 * confirmation and then writes true to three ini flags.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace DALLATIX
{
	public partial class OptionsDisplayPage : Page
	{
		public OptionsDisplayPage()
		{
			// This must run first, because it creates the named controls that the lines below set.
			InitializeComponent();

			displayGroupBox.Header = ToLogic.GetTranslatedText("TOptionsForm2.GroupBox6");
			mediaCheckBox.Content = ToLogic.GetTranslatedText("TOptionsForm2.AutoPlayCheckBox");
			bannerCheckBox.Content = ToLogic.GetTranslatedText("TOptionsForm2.ShowBannerCheck");
			thumbnailCheckBox.Content = ToLogic.GetTranslatedText("TOptionsForm2.ThumbnailCheck");
			resetButton.Content = ToLogic.GetTranslatedText("TOptionsForm2.ResetDialogsButton");
			resetTextBlock.Text = ToLogic.GetTranslatedText("TOptionsForm2.ResetLabel");
		}
		
		private void HandleBannerCheckBoxChecked(object sender, RoutedEventArgs e)
		{
			// This forwards the original sender and args, so the dialog sees the real check box.
			OptionsDialog.dlg.HandleBannerCheckBoxChecked(sender, e);
		}
		
		private void HandleThumbnailCheckBoxChecked(object sender, RoutedEventArgs e)
		{
			OptionsDialog.dlg.HandleThumbnailCheckBoxChecked(sender, e);
		}
		
		private void HandleControlChanged(object sender, RoutedEventArgs e)
		{
			OptionsDialog.dlg.HandleControlChanged(sender, e);
		}

		private void HandleResetButtonClick(object sender, RoutedEventArgs e)
		{
			// Only IDOK writes the flags; Cancel or closing the box leaves the stored settings
			// unchanged.
			if (Utils.X1MessageDlg(ToLogic.GetTranslatedText("TOptionsForm2.ConfirmDialogsReset"),
				ToLogic.GetTranslatedText("IDS_3000"), Utils.MB_OKCANCEL | Utils.MB_ICONWARNING) == Utils.IDOK)
			{
				ToLogic.WriteIniBool("General", "ShowMinimizeAlert", true);
				ToLogic.WriteIniBool("General", "ShowLogUploadQuery", true);
				ToLogic.WriteIniBool("ShowDialogs", "ExchConnectInfo", true);
			}
		}
	}
}
