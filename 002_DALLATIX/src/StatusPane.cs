/*
 * Hosts a WinForms WebBrowser inside a bordered WPF element and pushes search status into its
 * page. It calls the page's X1SetSearchStatus once for each command that ToLogic enumerates.
 * Updates come from Idle at most once a second, from status text mentioning GETSEARCHSTATUS before
 * the first update after a navigation, and 200 ms after resizing stops. While resizing, the
 * browser is hidden.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Threading;


namespace DALLATIX {
	public class StatusPane: Border {
		/// <summary>
		/// These are stored per tree node by SaveMode, which writes only SHOW or HIDE.
		/// </summary>
		private enum StatusPaneMode {
			AUTO = 0, // based on pref only
			SHOW = 1,
			HIDE = 2
		};

		public StatusPane() {
			BorderBrush = App.MainForm.panelBorderBrush;
			BorderThickness = new Thickness(1);
			SnapsToDevicePixels = true;

			host = new WindowsFormsHost();
			browser = new System.Windows.Forms.WebBrowser();
			browser.StatusTextChanged += new EventHandler(HandleStatusTextChanged);
			host.Child = browser;
			Child = host;
			visible = true;
			updated = false;
			// Start updating one second in the future, to avoid grabbing
			// the very first GETSEARCHSTATUS, which is sometimes wrong.
			nextUpdate = DateTime.Now + TimeSpan.FromSeconds(1);

			resizeTimer = new DispatcherTimer(
				TimeSpan.FromMilliseconds(200),
				DispatcherPriority.Normal,
				ResizeTimerOnTick,
				Dispatcher);
			// Created stopped; StartResize is what arms it.
			resizeTimer.IsEnabled = false;
		}

		public void Idle() {
			if (!visible) {
				return;
			}
			if (DateTime.Now > nextUpdate) {
				Update();
			}
		}

		public void Navigate(string url) {
			// Clearing the flag lets the page's GETSEARCHSTATUS status text trigger an immediate
			// update.
			updated = false;
			browser.Navigate(url);
		}

		public void SaveMode(IntPtr nodeData, bool show) {
			// A zero node pointer means there is no node to record the mode on, so the call does
			// nothing.
			if (!nodeData.Equals(IntPtr.Zero)) {
				ToLogic.SetNodeDataStatusPaneMode(nodeData,
					show ? (int)StatusPaneMode.SHOW : (int)StatusPaneMode.HIDE);
			}
		}

		public void StartResize() {
			browser.Visible = false;
			// Stopping and then starting restarts the 200 ms countdown. The browser therefore
			// stays hidden until drag deltas pause for that long.
			resizeTimer.Stop();
			resizeTimer.Start();

		}

		public void HandleSplitterDragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs args) {
			StartResize();
		}

		private void ResizeTimerOnTick(Object sender, EventArgs e) {
			browser.Visible = true;
			// One-shot: shows the browser, disarms and refreshes the status.
			resizeTimer.IsEnabled = false;
			Update();
		}

		// assumes that current tree selection is consistent with status urls.
		private void Update() {
			// With no document yet, no commands are read, but the next poll is still pushed a
			// second later.
			if (browser.Document != null) {
				Utils.SetFAYT(browser.Document);
				int cmdEnum;
				string cmd = ToLogic.BeginStatusPaneCommandEnum(out cmdEnum);
				// An empty command ends the enumeration.
				while (cmd != "") {
					object[] args = Utils.ParseJavascriptArgs(cmd);
					browser.Document.InvokeScript("X1SetSearchStatus", args);
					cmd = ToLogic.GetNextStatusPaneCommand(ref cmdEnum);
				} 
				updated = true;
			}
			nextUpdate = DateTime.Now + TimeSpan.FromSeconds(1);
		}

		private void HandleStatusTextChanged(object sender, EventArgs args) {
			// Upper-casing makes the match case-insensitive. After the first update, status text
			// no longer triggers updates until the next Navigate.
			if (!updated && browser.StatusText.ToUpper().Contains("GETSEARCHSTATUS")) {
				Update();
			}
		}

		private WindowsFormsHost host;
		private System.Windows.Forms.WebBrowser browser;
		private DateTime nextUpdate;
		private DispatcherTimer resizeTimer;
		private bool visible;
		private bool updated;
	}
}
