/*
 * Builds the scanner options page: it fills captions from translated text, adds an interval box
 * and a daily time box in code, and creates three sub-pages that are shown one at a time in an
 * inner frame. Every user action on the page is passed straight on to a handler of
 * OptionsDialog.dlg, so that static instance must be set before any control here raises an event.
 * SetPage is the one place that switches the frame, and ActivePage reports the page it last
 * received.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DALLATIX {
	/// <summary>
	/// Interaction logic for OptionsScannerPage.xaml
	/// </summary>
	public partial class OptionsScannerPage : Page {

        /// <summary>
        /// Public field, created in the constructor and placed in intervalGrid; its text changes
        /// reach OptionsDialog.dlg through HandleIntervalRangeBoxTextChanged.
        /// </summary>
        public RangeTextBox intervalRangeTextBox;
        /// <summary>
        /// Created in the constructor and placed in dailyGrid; its text changes are forwarded
        /// through HandleDailyTimeBoxTextChanged.
        /// </summary>
        public TimeTextBox dailyTimeTextBox;
        
        //  These three pages are part of the 3-page "big" option set on the scanner page
        Page activePage;
        OptionsScannerFilesPage filesPage;
        OptionsScannerLotusPage lotusPage;
        OptionsScannerOutlookPage outlookPage;

		public OptionsScannerPage () {
			this.InitializeComponent();

            manualGroupBox.Header = ToLogic.GetTranslatedText("TOptionsForm2.GroupBox5");
            manualButton.Content = ToLogic.GetTranslatedText("TOptionsForm2.ManualIndexButton");
            scheduleGroupBox.Header = ToLogic.GetTranslatedText("TOptionsForm2.IndexScheduleGroup");
            prevLabel.Content = ToLogic.GetTranslatedText("TOptionsForm2.LastIndexLabel");
            nextLabel.Content = ToLogic.GetTranslatedText("TOptionsForm2.NextIndexLabel");
            intervalRadioButton.Content = ToLogic.GetTranslatedText("TOptionsForm2.ScanMinutesRadio");
            minutesLabel.Content = ToLogic.GetTranslatedText("TOptionsForm2.ScanMinutesLabel");
            dailyRadioButton.Content = ToLogic.GetTranslatedText("TOptionsForm2.ScanDailyRadio");
            manualRadioButton.Content = ToLogic.GetTranslatedText("TOptionsForm2.ScanManualRadio");
            foldersButton.Content = ToLogic.GetTranslatedText("TOptionsForm2.SelectFoldersButton");

            prevvalLabel.Content = "";
            nextvalLabel.Content = "";

            // The interval box accepts 1 to 1440 in steps of 1 and starts at 1. Value is set
            // before the TextChanged subscription below, so this initial value is not forwarded to
            // the dialog through that handler.
            intervalRangeTextBox = new RangeTextBox();
            intervalRangeTextBox.MinValue = 1;
            intervalRangeTextBox.MaxValue = 1440;
            intervalRangeTextBox.Increment = 1;
            intervalRangeTextBox.Value = 1;
            intervalRangeTextBox.TextBox.TextChanged += new System.Windows.Controls.TextChangedEventHandler(HandleIntervalRangeBoxTextChanged);
            intervalGrid.Children.Add(intervalRangeTextBox);

            dailyTimeTextBox = new TimeTextBox();
            dailyTimeTextBox.TextBox.TextChanged += new System.Windows.Controls.TextChangedEventHandler(HandleDailyTimeBoxTextChanged);
            dailyGrid.Children.Add(dailyTimeTextBox);

            SetupPages();
		}

        //  If a Page is passed in, set frame content to that page.
        //  If Page is null, hide the option pages without hiding the Frame.
        public void SetPage(Page page) {
            // Null clears the frame; otherwise the page becomes the frame content and is made
            // visible.
            optionsFrame.Content = page;

            if (page != null) {
                page.Visibility = Visibility.Visible;
            } else {
                // With null, all three sub-pages are collapsed, so a later SetPage must make its
                // page visible again, as the branch above does.
                filesPage.Visibility = Visibility.Collapsed;
                lotusPage.Visibility = Visibility.Collapsed;
                outlookPage.Visibility = Visibility.Collapsed;
            }

            // Recorded even when null, so ActivePage returns null once the frame is cleared.
            this.activePage = page;
        }

        private void SetupPages() {

            this.filesPage = new OptionsScannerFilesPage();
            this.lotusPage = new OptionsScannerLotusPage();
            this.outlookPage = new OptionsScannerOutlookPage();

            //  Put each in the page stack
            SetPage(this.filesPage);
            // Each call loads a page into the frame and marks it visible. The final SetPage(null)
            // then leaves the frame empty with all three pages collapsed.
            SetPage(this.lotusPage);
            SetPage(this.outlookPage);

            //  Reset back to the blank "default" page
            SetPage(null);
        }


        //  accessors for the various pages
        public OptionsScannerFilesPage FilesPage {
            get { return this.filesPage; }
        }

        public OptionsScannerLotusPage LotusPage {
            get { return this.lotusPage; }
        }

        public OptionsScannerOutlookPage OutlookPage {
            get { return this.outlookPage; }
        }

        //  accessor for the current "main" options page
        public Page ActivePage {
            get { return this.activePage; }
        }

        private void HandleManualButtonClick(object sender, RoutedEventArgs e) {
            // Like every handler on this page, this only forwards to OptionsDialog.dlg with the
            // same sender and args, so the sender is a control on this page.
            OptionsDialog.dlg.HandleManualButtonClick(sender, e);
        }

        private void HandleScanRadioButtonChecked(object sender, RoutedEventArgs e) {
            OptionsDialog.dlg.HandleScanRadioButtonChecked(sender, e);
        }

        private void HandleFoldersButtonClick(object sender, RoutedEventArgs e) {
            OptionsDialog.dlg.HandleFoldersButtonClick(sender, e);
        }

        public void HandleIntervalRangeBoxTextChanged(object sender, TextChangedEventArgs e) {
            OptionsDialog.dlg.HandleIntervalRangeBoxTextChanged(sender, e);
        }

        public void HandleDailyTimeBoxTextChanged(object sender, TextChangedEventArgs e) {
            OptionsDialog.dlg.HandleDailyTimeBoxTextChanged(sender, e);
        }
	}
}
