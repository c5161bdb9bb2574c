/*
 * Localizes the indexing options page and forwards each user event to the shared OptionsDialog.dlg
 * instance, so the page itself keeps no settings state. The constructor translates each label from
 * its resource key through ToLogic.GetTranslatedText and clears curTextBox. It also builds a
 * RangeTextBox in code and places it in maxWordBytesGrid; that box's text changes are passed on
 * like the page's other events.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace DALLATIX {
    public partial class OptionsIndexingPage : Page {
        public RangeTextBox maxWordBytesRangeTextBox;
        /// <summary>
        /// Read once in the constructor as the range box's maximum, so changing it afterwards does
        /// not move that limit.
        /// </summary>
        public uint MAX_TEXT_TO_EXTRACT_IN_MB = 500;

        public OptionsIndexingPage() {
            InitializeComponent();

            dirGroupBox.Header = ToLogic.GetTranslatedText("TOptionsForm2.GroupBox3");
            curLabel.Content = ToLogic.GetTranslatedText("TOptionsForm2.Label1");
            changeButton.Content = ToLogic.GetTranslatedText("TOptionsForm2.StoreLocationButton");
            clearButton.Content = ToLogic.GetTranslatedText("TOptionsForm2.ClearIndexesButton");
            optionsGroupBox.Header = ToLogic.GetTranslatedText("TOptionsForm2.GroupBox2");
            minimizeCheckBox.Content = ToLogic.GetTranslatedText("TOptionsForm2.IndexMinimizedCheck");
            batteryCheckBox.Content = ToLogic.GetTranslatedText("TOptionsForm2.IndexBatteryCheck");
            ignoreAccentsCheckBox.Content = ToLogic.GetTranslatedText("TOptionsForm2.IgnoreAccentsCheck");
            cjkCheckBox.Content = ToLogic.GetTranslatedText("TOptionsForm2.IndexCJKCheck");
            maxWordBytesLabel.Content = ToLogic.GetTranslatedText("TOptionsForm2.MaxWordBytes");
            priorityGroupBox.Header = ToLogic.GetTranslatedText("TOptionsForm2.PostponeGroupBox");
            neverRadioButton.Content = ToLogic.GetTranslatedText("TOptionsForm2.NeverDelayRadioButton");
            delayRadioButton.Content = ToLogic.GetTranslatedText("TOptionsForm2.DelayUntilRadioButton");
            delayLabel1.Content = ToLogic.GetTranslatedText("TOptionsForm2.ScanPostponeMinutesLabel");
            delayLabel2.Content = ToLogic.GetTranslatedText("TOptionsForm2.scanPostponeMinutes2Label");
            alwaysRadioButton.Content = ToLogic.GetTranslatedText("TOptionsForm2.AlwaysDelayRadioButton");

            curTextBox.Text = String.Empty;
            // The range runs from 1 to 500 in steps of 1 and starts at 1.
            maxWordBytesRangeTextBox = new RangeTextBox();
            maxWordBytesRangeTextBox.MinValue = 1;
            maxWordBytesRangeTextBox.MaxValue = MAX_TEXT_TO_EXTRACT_IN_MB;
            maxWordBytesRangeTextBox.Increment = 1;
            maxWordBytesRangeTextBox.Value = 1;
            // Subscribed after MinValue, MaxValue and Value are set, so any text change raised
            // while setting them up cannot reach the dialog handler.
            maxWordBytesRangeTextBox.TextBox.TextChanged +=
                new TextChangedEventHandler(HandleMaxWordBytesRangeBoxTextChanged);

            maxWordBytesGrid.Children.Add(maxWordBytesRangeTextBox);
        }

        /// <summary>
        /// Each handler below passes its sender and arguments unchanged to the method of the same
        /// name on OptionsDialog.dlg. That field must be set before the page raises any event, or
        /// the call throws a NullReferenceException.
        /// </summary>
        private void HandleClearButtonClick(object sender, RoutedEventArgs e) {
            OptionsDialog.dlg.HandleClearButtonClick(sender, e);
        }

        private void HandleDelayComboBoxSelectionChanged(
                object sender, SelectionChangedEventArgs e) {
            OptionsDialog.dlg.HandleDelayComboBoxSelectionChanged(sender, e);
        }

        private void HandleChangeButtonClick(object sender, RoutedEventArgs e) {
            OptionsDialog.dlg.HandleChangeButtonClick(sender, e);
        }

        private void HandlePostponeRadioButtonChecked(
                object sender, RoutedEventArgs e) {
            OptionsDialog.dlg.HandlePostponeRadioButtonChecked(sender, e);
        }

        private void HandleControlChanged(object sender, RoutedEventArgs e) {
            OptionsDialog.dlg.HandleControlChanged(sender, e);
        }

        private void HandleIgnoreAccentsCheckBoxChecked(
                object sender, RoutedEventArgs e) {
            OptionsDialog.dlg.HandleIgnoreAccentsCheckBoxChecked(sender, e);
        }

        private void HandleCjkCheckBoxChecked(
                object sender, RoutedEventArgs e) {
            OptionsDialog.dlg.HandleCjkCheckBoxChecked(sender, e);
        }

        /// <summary>
        /// Public, unlike the other handlers, and attached to the range box's inner TextBox rather
        /// than to a control of the page itself.
        /// </summary>
        public void HandleMaxWordBytesRangeBoxTextChanged(
                    object sender, TextChangedEventArgs e) {
            OptionsDialog.dlg.HandleMaxWordBytesRangeBoxTextChanged(sender, e);
        }
    }
}
