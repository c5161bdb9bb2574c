/*
 * Window with a message label, a progress bar and a Cancel button; callers set Message,
 * ProgressMax and Progress while it is open.
 */
using System;
using System.Windows.Controls;
using System.Windows;

namespace DALLATIX {
	public partial class ProgressDialog: Window {
		public ProgressDialog(String title) {
			InitializeComponent();
			Title = title;
			label.Content = "";
			cancelButton.Content = ToLogic.GetTranslatedText("ProgressDialog.CancelButton");
		}

		void HandleLoaded(object sender, RoutedEventArgs e) {
			Utils.RemoveMinMaxButtons(this);
		}

		void HandleCancelButtonClick(object sender, RoutedEventArgs e) {
			if (ConfirmCancel()) {
				Close();
			}
		}

		/// <summary>
		/// Subclasses can override this to ask before closing; the base version always lets Cancel
		/// close the window.
		/// </summary>
		protected virtual Boolean ConfirmCancel() {
			return true;
		}

		public String Message {
			set {
				label.Content = value;
			}
		}

		public double Progress {
			get {
				return progressBar.Value;
			}
			set {
				progressBar.Value = value;
			}
		}

		public double ProgressMax {
			set {
				progressBar.Maximum = value;
			}
		}

		void HandleClosed(object sender, EventArgs e) {
		}
	}
}
