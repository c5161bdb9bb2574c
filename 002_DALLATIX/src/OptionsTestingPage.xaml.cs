using System.Windows;
using System.Windows.Controls;

namespace DALLATIX {
	/// <summary>
	///    For testing an idea for redesigning the options dialog
	/// </summary>
	public partial class OptionsTestingPage: Page {
		public OptionsTestingPage() {
			InitializeComponent();
		}

		/// <summary>
		/// Both handlers forward to the options dialog singleton, which must exist before this page
		/// raises events.
		/// </summary>
		private void HandleShowButtonClick(object sender, RoutedEventArgs e) {
			OptionsDialog.dlg.HandleShowButtonClick(sender, e);
		}

		private void HandleControlChanged(object sender, RoutedEventArgs e) {
			OptionsDialog.dlg.HandleControlChanged(sender, e);
		}
	}
}
