using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using System.Windows.Threading;

namespace DALLATIX {
	/// <summary>
	/// Interaction logic for DeskbandHelpDialog.xaml
	/// </summary>
	public partial class DeskbandHelpDialog : Window {
		private static DeskbandHelpDialog dlg = null;

		// Associated text for the selected sequence of images shown
		string[] infos;

		// The 2d set of images we will show per each set
		BitmapSource[,] images;

		// Min time between images in ms
		TimeSpan[] imageDelay; // Milliseconds

		// The number of images in each instruction set
		int[] numImages;

		// Current image showing
		int curImage;

		// The instruction set number currently being used
		int curInstructionSet;

		// The last time the image was changed
		DateTime lastImageTime;

		// The timer that keeps us going
		DispatcherTimer timer;

		#region Constructors, etc..
		public DeskbandHelpDialog() {
			InitializeComponent();

			Title = ToLogic.GetTranslatedText("TDeskbandInstallForm.TDeskbandInstallForm");

			// Set up panel 1 txt
			textBlock1.Inlines.Clear();
			textBlock1.Inlines.Add(ToLogic.GetTranslatedText("TDeskbandInstallForm.Label5"));
			// And panel 2 text
			textBlock2.Inlines.Clear();
			textBlock2.Inlines.Add(ToLogic.GetTranslatedText("TDeskbandInstallForm.Label6"));
			// And panel 3
			textBlock3.Inlines.Clear();
			textBlock3.Inlines.Add(ToLogic.GetTranslatedText("TDeskbandInstallForm.Label7"));
			// And panel 4
			textBlock4.Inlines.Clear();
			textBlock4.Inlines.Add(ToLogic.GetTranslatedText("TDeskbandInstallForm.Label8"));
			// No text initially..
			infoTextBlock.Text = "";

			// OK button
			okButton.Content = ToLogic.GetTranslatedText("TDeskbandInstallForm.okButton");

			// Initialize instruction sets
			infos = new string[NUM_INSTRUCTION_SETS];
			infos[0] = ToLogic.GetTranslatedText("OPEN_HELP_TEXT");
			infos[1] = ToLogic.GetTranslatedText("MOVE_HELP_TEXT");
			infos[2] = ToLogic.GetTranslatedText("CLOSE_HELP_TEXT");
			infos[3] = ToLogic.GetTranslatedText("UNLOCK_HELP_TEXT");

			numImages = new int[NUM_INSTRUCTION_SETS];
			numImages[0] = 5;
			numImages[1] = 2;
			numImages[2] = 4;
			numImages[3] = 4;

			int imageNum = 0;
			// The second dimension, 5, is the largest entry in numImages. A set with more images
			// would overflow it.
			images = new BitmapSource[NUM_INSTRUCTION_SETS, 5];
			for (int set = 0; set < NUM_INSTRUCTION_SETS; set++)
				for (int image = 0; image < numImages[set]; image++) {
					// File numbers run on across sets: set 0 uses screen1-5, set 1 uses 6-7, set 2
					// uses 8-11, set 3 uses 12-15.
					images[set, image] = new BitmapImage(new Uri(ToLogic.GetRequiredImageResPath("screen" + ++imageNum + "a.bmp")));
					images[set, image].Freeze();
				}

			imageDelay = new TimeSpan[NUM_INSTRUCTION_SETS];
			imageDelay[0] = TimeSpan.FromMilliseconds(1000);
			imageDelay[1] = TimeSpan.FromMilliseconds(2000);
			imageDelay[2] = TimeSpan.FromMilliseconds(1000);
			imageDelay[3] = TimeSpan.FromMilliseconds(1000);

			curInstructionSet = 0;
			curImage = 0;

			timer = new DispatcherTimer();
			// A 200 ms poll, so each image changes within 200 ms after its 1000 or 2000 ms delay
			// has passed.
			timer.Interval = TimeSpan.FromMilliseconds(200);
			timer.Tick += HandleTimer;
			timer.IsEnabled = true;
			Closed += (s, e) => timer.Stop();

			// Checking the first button runs HandleRadioButtonChecked, which shows the first image
			// and sets lastImageTime.
			radioButton1.IsChecked = true;
		}
		#endregion

		private void HandleLoaded(object sender, RoutedEventArgs e) {
			Utils.RemoveMinMaxButtons(this);
		}

		/// <summary>
		/// Static factory method: Called to display the help dialog
		/// </summary>
		public static void MaybeShow() {
			// Only one instance allowed; if already shown, don't show another
			if (dlg != null) {
				dlg.Activate();
				return;
			}

			dlg = new DeskbandHelpDialog();
			try {
				Utils.X1ShowDialog(dlg);
			} finally {
				// Cleared whether the dialog closes normally or throws, so a later call can show
				// it again.
				dlg = null;
			}
		}

		private const int NUM_INSTRUCTION_SETS = 4;

		private void HandleRadioButtonChecked(Object sender, RoutedEventArgs e) {
			// Tag values 0-3 come from the XAML and index infos, numImages, imageDelay and images.
			curInstructionSet = Int32.Parse((string)((RadioButton)sender).Tag);
			curImage = 0;
			infoTextBlock.Text = infos[curInstructionSet];
			ShowImage();
		}

		private void HandleTimer(Object Sender, EventArgs args) {
			// See how long it has been since the last image was drawn; if enough
			// time has elapsed, draw the next one
			if (DateTime.Now - lastImageTime >= imageDelay[curInstructionSet]) {
				curImage++;
				// Wraps to the start, e.g. set 1 alternates between images 0 and 1.
				curImage %= numImages[curInstructionSet];
				ShowImage();
			}
		}

		private void ShowImage() {
			lastImageTime = DateTime.Now;
			demonstrationImage.Source = images[curInstructionSet, curImage];
		}
	}
}
