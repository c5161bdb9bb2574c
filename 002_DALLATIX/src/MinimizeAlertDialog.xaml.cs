/*
 * Shows a localized notice about minimizing to the system tray, with a tray image and a "don't
 * show again" box. MaybeShow opens it only when the stored ShowMinimizeAlert setting (default
 * true) and the tray preference both hold, and OK writes that setting back.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace DALLATIX {

	/// <summary>
	/// Interaction logic for MinimizeAlertDialog.xaml
	/// </summary>
	public partial class MinimizeAlertDialog : Window {
		public MinimizeAlertDialog() {
			InitializeComponent();
			Title = ToLogic.GetTranslatedText("TAlertMinForm.TAlertMinForm");
			textBlock1.Text = ToLogic.GetTranslatedText("TAlertMinForm.Label1");
			textBlock2.Text = ToLogic.GetTranslatedText("TAlertMinForm.Label2");
			dontShowAgainCheckBox.Content = ToLogic.GetTranslatedText("TAlertMinForm.NoShowAgainCheck");
			okButton.Content = ToLogic.GetTranslatedText("TAlertMinForm.OKButton");

			sysTrayImage.Source = new BitmapImage(new Uri(ToLogic.GetRequiredImageResPath("alertmin.bmp")));
		}

		private void HandleOkButtonClick(object sender, RoutedEventArgs e) {
			// The setting stays true only when the box is explicitly unchecked. A null
			// (indeterminate) state compares unequal to false, so it stores false, just as a
			// checked box does.
			ToLogic.WriteIniBool("General", "ShowMinimizeAlert", dontShowAgainCheckBox.IsChecked == false);
			DialogResult = true;
		}

		private void HandleLoaded(object sender, RoutedEventArgs e) {
			Utils.RemoveMinMaxButtons(this);
		}

		static public void MaybeShow() {
			if (ToLogic.ReadIniBool("General", "ShowMinimizeAlert", true)
				&& ToLogic.ShouldMinimizeToSysTray()) {
				MinimizeAlertDialog dlg = new MinimizeAlertDialog();
				Utils.X1ShowDialog(dlg);
			}
		}
	}
}
