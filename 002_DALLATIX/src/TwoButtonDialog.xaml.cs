/*
 * Shows a modal message with two buttons labelled by the caller and returns which one was clicked
 * as 0 or 1. Any other close returns -1. The result is kept in a static field, so it can still be
 * read after the window is gone.
 */
using System.Windows;
using System.Windows.Controls;

namespace DALLATIX
{
    /// <summary>
    /// Interaction logic for TwoButtonDialog.xaml
    /// </summary>
    public partial class TwoButtonDialog : Window
    {
        /// <summary>
        /// Static, so it outlives the window: 0 for left, 1 for right, -1 when the window is closed
        /// without either button.
        /// </summary>
        private static int buttonSelection;

        private TwoButtonDialog(string title, string msg, string leftBtnTxt, string rightBtnTxt)
        {
            InitializeComponent();

            Title = title;

            textBlock.Text = msg;
            leftButton.Content = leftBtnTxt;
            rightButton.Content = rightBtnTxt;
        }

        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            Utils.RemoveMinMaxButtons(this);
        }

        /// <summary>
        /// Resetting to -1 before showing keeps a result from an earlier call from leaking into
        /// this one.
        /// </summary>
        public static int ShowTwoButtonDialog(string title, string msg, string leftBtnTxt, string rightBtnTxt)
        {
            TwoButtonDialog dlg = new TwoButtonDialog(title, msg, leftBtnTxt, rightBtnTxt);
            TwoButtonDialog.buttonSelection = -1;
            Utils.X1ShowDialog(dlg);
            return TwoButtonDialog.buttonSelection;
        }

        /// <summary>
        /// Only records the choice and does not close the window.
        /// </summary>
        private void LeftButtonClick(object sender, RoutedEventArgs e)
        {
            TwoButtonDialog.buttonSelection = 0;
        }

        private void RightButtonClick(object sender, RoutedEventArgs e)
        {
            TwoButtonDialog.buttonSelection = 1;
        }
    }
}
