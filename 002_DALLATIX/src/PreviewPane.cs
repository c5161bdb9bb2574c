/*
 * Builds the right-hand preview pane: a bordered dock holding a locked toolbar tray, an optional
 * strip of header labels, and a root border. The root's single child is switched between the HTML
 * viewer, the main form's file viewer and a native window host for plugin views. Two dispatcher
 * timers drive it: a one-shot update timer that calls ToLogic.UpdatePreviewPane and then restores
 * its default interval, and a resize timer that keeps the active viewer hidden while a splitter is
 * dragged. Header labels are pooled PreviewPaneLabel objects handed out as GCHandle pointers by
 * TakeLabel and returned through GiveLabel.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using System.Collections.Generic;
using Microsoft.Win32;
using AxOUTSIDEXLib;

namespace DALLATIX
{
	public class PreviewPane : Border
	{
		//	Controls:
		ToolBarTray actionsBarTray;
		ToolBar actionsBar;
		Border   root;
		HTMLViewer    htmlViewer;
		/// <summary>
		/// One-shot: each tick disables it. Tag holds the default interval from the ini file, so a
		/// tick can undo a temporary interval set by SetUpdateInterval.
		/// </summary>
		DispatcherTimer updateTimer;
		DispatcherTimer resizeTimer;
		Border   previewHeaders;
		/// <summary>
		/// Tracks whether previewHeaders is currently in the dock, so SetupHeaders rebuilds only
		/// when this changes.
		/// </summary>
		bool     previewHeadersVisible;
		DockPanel previewPaneDock;
		PluginViewWindowHost pluginView;
        /// <summary>
        /// Pools of header labels, one per kind. Entries are never removed from these lists; Give
        /// marks them free and TakeLabel reuses them.
        /// </summary>
        List<PreviewPaneLabel> nameLabels;
        List<PreviewPaneLabel> contentLabels;

        public	Canvas previewHeadersCanvas;

		public PreviewPane()
		{
			this.BorderBrush = App.MainForm.panelBorderBrush;
            this.BorderThickness = new Thickness(1.0);
            SnapsToDevicePixels = true;
            Margin = new Thickness(0, 0, 4, 4);

            previewPaneDock = new DockPanel();
            Child = previewPaneDock;

            actionsBar = new ToolBar();
            actionsBar.Loaded += new RoutedEventHandler(delegate(object o, RoutedEventArgs args) {
                // The overflow panel exists only after the template is applied, which is why this
                // runs on Loaded. A WrapWidth of 10 makes overflowed buttons wrap onto separate
                // rows.
                ToolBarOverflowPanel overflowPanel = actionsBar.Template.FindName("PART_ToolBarOverflowPanel", actionsBar) as ToolBarOverflowPanel;
                if (overflowPanel != null)
                    overflowPanel.WrapWidth = 10;
            });

            LinearGradientBrush actionsBackground = new LinearGradientBrush(Theme.Office11ToolbarsColor1, Theme.Office11ToolbarsColor2, 90);
            // These points override the 90 degree angle. The gradient runs vertically from
            // mid-height to the bottom, so the top half is padded with the first color.
            actionsBackground.StartPoint = new System.Windows.Point(0, 0.5);
            actionsBackground.EndPoint = new System.Windows.Point(0, 1);
            actionsBar.Background = actionsBackground;

            actionsBar.ContextMenu = new ContextMenu();
            X1MenuItem customizeItem = new X1MenuItem("CustomizeBarsButton");
            customizeItem.Click += new RoutedEventHandler(HandleCustomizeActionsClick);
            actionsBar.ContextMenu.Items.Add(customizeItem);

			actionsBarTray = new ToolBarTray();
			actionsBarTray.ToolBars.Add(actionsBar);
            actionsBarTray.Background = new SolidColorBrush(Theme.Office11DockColor1);
            actionsBarTray.IsLocked = true;
			DockPanel.SetDock(actionsBarTray, Dock.Top);
            previewPaneDock.Children.Add(actionsBarTray);

            previewHeaders = new Border();
            DockPanel.SetDock(previewHeaders, Dock.Top);
            previewHeaders.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 243, 243, 247));

            previewHeadersCanvas = new Canvas();
            previewHeadersCanvas.ClipToBounds = true;
            previewHeaders.Child = previewHeadersCanvas;

            root = new Border();
           
			// root is added last so the DockPanel gives it the space left below the docked toolbar
			// tray.
			previewPaneDock.Children.Add(root);

			htmlViewer = new HTMLViewer();
			root.Child = htmlViewer;

			// Defaults to 1000 ms when the ini entry is missing; the same value is kept in Tag for
			// later restores.
			int delay = ToLogic.ReadIniInteger("General", "RightPaneUpdateDelay", 1000);

			updateTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(delay),
			                                  DispatcherPriority.Normal,
			                                  new EventHandler(UpdateTimerOnTick),
			                                  Dispatcher);
			updateTimer.Tag = delay;
			// Created stopped; EnableUpdateTimer or SetUpdateInterval starts it.
			updateTimer.IsEnabled = false;

			resizeTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(200),
			                                  DispatcherPriority.Normal,
			                                  new EventHandler(ResizeTimerOnTick),
			                                  Dispatcher);
			resizeTimer.IsEnabled = false;

			pluginView = new PluginViewWindowHost();
			pluginView.SizeChanged += new SizeChangedEventHandler(HandlePluginViewSizeChanged);
			// This replaces htmlViewer as root's child, so a new pane starts out showing the
			// plugin host.
			root.Child = pluginView;

            nameLabels = new List<PreviewPaneLabel>();
            contentLabels = new List<PreviewPaneLabel>();

            previewHeadersVisible = false;
		}

		public void Retranslate()
		{
            foreach (X1MenuItem contextItem in actionsBar.ContextMenu.Items)
            {
                // Captions are rebuilt from each item's InternalName. Every item in this context
                // menu must be an X1MenuItem, or the cast in the foreach throws.
                contextItem.Header = Utils.MakeMenuCaption(contextItem.InternalName);
            }
		}

		public void SetActiveViewer(FrameworkElement viewer)
		{
			// The child is assigned only when it changes, so the same viewer is not detached and
			// re-attached.
			if (root.Child != viewer)
				root.Child = viewer;
		}

		public void HideAllHeaderControls()
		{
            // Only taken labels are hidden. They stay taken, so their handles remain valid for a
            // later Visible = true.
            foreach (PreviewPaneLabel label in nameLabels) {
                if (label.Taken && label.Visible)
                    label.Visible = false;
            }

            foreach (PreviewPaneLabel label in contentLabels) {
                if (label.Taken && label.Visible)
                    label.Visible = false;
            }
		}

        public void SetFileViewerVisible(bool visible) {
            if (visible)
                SetActiveViewer(App.MainForm.fileViewer);
            else
                SetActiveViewer(htmlViewer);
        }

        /// <summary>
        /// Each drag step hides the active viewer and restarts the 200 ms countdown. The viewer
        /// reappears only after 200 ms pass with no further drag step.
        /// </summary>
        public void HandleSplitterDragDelta(object sender, DragDeltaEventArgs args) {
            HideControl();
            resizeTimer.Stop();
            resizeTimer.Start();
        }

        private void ResizeTimerOnTick(object sender, EventArgs e) {
            ShowControl();
            // Disabling makes the resize timer one-shot until the next drag step.
            resizeTimer.IsEnabled = false;
        }


        private void Rebuild(bool showHeaders) {
            // Clearing and re-adding in a fixed order keeps the toolbar tray above the headers,
            // with root last so it fills the remaining space.
            previewPaneDock.Children.Clear();
            
            previewPaneDock.Children.Add(actionsBarTray);
            if (showHeaders)
                previewPaneDock.Children.Add(previewHeaders);
            previewPaneDock.Children.Add(root);

            previewHeadersVisible = showHeaders;
        }

		private void UpdateTimerOnTick(object sender, EventArgs e)
		{
			// Disabling first makes this tick one-shot. Restoring the interval from Tag means a
			// short interval from SetUpdateInterval applies to one tick only. Example: with the
			// default 1000, SetUpdateInterval(50) fires once after 50 ms and leaves the stopped
			// timer at 1000.
			updateTimer.IsEnabled = false;
			updateTimer.Interval = TimeSpan.FromMilliseconds((int)updateTimer.Tag);
			ToLogic.UpdatePreviewPane(false, false);
		}

		private void HideControl()
		{
			// Any child other than htmlViewer, including the plugin host, is handled here as the
			// file viewer.
			if (root.Child == htmlViewer)
				htmlViewer.Visible = false;
			else
				App.MainForm.fileViewer.HideStellent();
		}

		private void ShowControl()
		{
			if (root.Child == htmlViewer)
				htmlViewer.Visible = true;
			else
				App.MainForm.fileViewer.ShowStellent();

		}

		public void EnableUpdateTimer(bool enabled)
		{
			// Turning the timer off and on again restarts the countdown from the full interval
			// instead of continuing the current one.
			updateTimer.IsEnabled = false;
			if (enabled)
				//	Enable with the interval its already on
				updateTimer.IsEnabled = true;
		}

		public void SetUpdateInterval(int ms)
		{
			updateTimer.Interval = TimeSpan.FromMilliseconds(ms);
			EnableUpdateTimer(true); //   flaw in .NET: updateTimer.Stop(); updateTimer.Start(); doesn't reset the timer
		}

		public bool IsUpdateTimerEnabled()
		{
			return updateTimer.IsEnabled;
		}

		public bool HTMLViewerIsVisible()
		{
			if (root.Child == htmlViewer)
				return true;
			else
				return false;
		}

		public void SetFocus()
		{
			bool fileViewerVisible;

			if (root.Child == App.MainForm.fileViewer)   //  used in ShowFile()
				fileViewerVisible = true;
			else
				fileViewerVisible = false;

			// Plugin view visibility is checked first, so it wins even when root holds the file
			// viewer; in that case no focus call is made.
			if (ToLogic.IsPluginViewCurrentlyVisible())
			{
				// do nothing
			}
			else if (fileViewerVisible)
			{
				App.MainForm.fileViewer.SetFocus();
			}
			else if (root.Child == htmlViewer)
			{
				htmlViewer.SetFocus();
			}
		}

		public void SetupHeaders(bool visible, int height)  //  Inform the pane about its headers
		{
			// A zero or negative height counts as hidden. Example: height 20 shows the strip at 25
			// px, and a later call with height 0 removes it from the dock.
			if (!visible || height <= 0) {
				if (previewHeadersVisible) Rebuild(false);
			} else {
				if (!previewHeadersVisible) Rebuild(true);
				previewHeaders.Height = height + 5;           //  5 px is a kludge, might not be the same on other versions of Windows
			}
		}

        /// <summary>
        /// nameNotContent picks the pool and also sets bold text on newly created labels. The first
        /// free label is reused; a new one is created and appended only when all are taken. In both
        /// cases Take marks the label taken, resets Tag to -1 and returns its handle.
        /// </summary>
        public IntPtr TakeLabel(bool nameNotContent) {
            List<PreviewPaneLabel> labelList;
            if (nameNotContent) {
                labelList = nameLabels;
            } else {
                labelList = contentLabels;
            }
            foreach (PreviewPaneLabel label in labelList) {
                if (!label.Taken) {
                    return label.Take();
                }
            }
            PreviewPaneLabel newLabel = new PreviewPaneLabel(previewHeadersCanvas, nameNotContent);
            labelList.Add(newLabel);
            return newLabel.Take();
        }

        public void GiveLabel(IntPtr handle) {
            // A zero handle yields null and is ignored.
            PreviewPaneLabel label = PreviewPaneLabel.FromHandle(handle);
            if (label != null)
                label.Give();
        }


        public void ShowPluginViewHostWindow() {
			if (root.Child != pluginView)
				root.Child = pluginView;
		}

        void HandlePluginViewSizeChanged(object sender, SizeChangedEventArgs args) {
            // The host's new size goes to every plugin view with a zero origin; the arguments pass
            // height before width.
            ToLogic.ResizeAllPluginViews(0, 0, (int)args.NewSize.Height, (int)args.NewSize.Width);
        }

		private void HandleCustomizeActionsClick(object sender, RoutedEventArgs args)
		{
		    CustomizeToolbarDialog dlg = new CustomizeToolbarDialog();
		    Utils.X1ShowDialog(dlg);
		}

		//	Properties:
		public HTMLViewer HTMLViewer
		{
			get { return htmlViewer; }
		}

        public ToolBar ActionsBar {
            get { return actionsBar; }
        }

		public IntPtr PluginViewHostHandle
		{
			get { return pluginView.Handle; }
		}

		public int ViewHeight
		{
			get {
                return (int)this.root.ActualHeight;
			}
		}

		public int ViewWidth
		{
			get {
                return (int)this.root.ActualWidth;
			}
		}
	}

    /// <summary>
    /// A read-only, borderless TextBox placed on the header canvas at a stored position. Its
    /// GCHandle lets other code refer to it by IntPtr.
    /// </summary>
    public class PreviewPaneLabel {

        //  If false, this label is not in use.
        bool taken;
        //  Use this to get ourself back from an IntPtr in listener callbacks
        GCHandle handle;

        /// <summary>
        /// left and top are applied only when the label turns visible, so changing them while it is
        /// visible does not move it.
        /// </summary>
        int left, top, tag;
        bool visible;

        TextBox text;
        Canvas parent;

        //  Retrieve a reference to a label by its opaque handle
        public static PreviewPaneLabel FromHandle(IntPtr handle) {

            if (IntPtr.Zero.Equals(handle))
                return null;
            
            // A non-zero value is expected to come from Take; the handle's Target is cast back to
            // PreviewPaneLabel.
            return (PreviewPaneLabel)GCHandle.FromIntPtr(handle).Target;
        }

        //  Construct a label.
        //  You could set the font weight to bold, allowing alternating headings.
        //  It starts out invisible.
        public PreviewPaneLabel (Canvas parent, bool bold) {

            this.taken = false;
            // Allocated once per label. Every Take returns this same handle, so a reused label
            // gets the same IntPtr.
            this.handle = GCHandle.Alloc(this);
            this.visible = false;

            this.text = new TextBox();

            //  Configuring the text this way makes it look nearly like a label, but
            //  things like drag-to-select still work.  Caller should set its width manually!
            this.text.Background = null;
            this.text.IsReadOnly = true;
            this.text.BorderThickness = new Thickness(0);
            if (bold) {
                this.text.FontWeight = FontWeights.Bold;
            }

            this.parent = parent;
        }

        //  Claim usage of a label.
        //  Updates "in use" flag, sets the tag, 
        public IntPtr Take() {
            this.taken = true;
            this.tag = -1;
            return GCHandle.ToIntPtr(this.handle);
        }

        public void Give() {
            
            // The TextBox is in the canvas only while visible, so removal is skipped otherwise.
            // Caption and position are kept for the next Take.
            if (visible)
                parent.Children.Remove(text);

            taken = false;
            visible = false;
        }

        public bool Taken {
            get { return taken; }
        }

        public int Left {
            get { return left; }
            set { left = value;  }
        }

        public int Top {
            // Top is stored one pixel lower than reported. Setting Top to 20 stores 19, which is
            // where Visible places the text, and reading it returns 20 again.
            get { return top + 1; }
            set { top = value - 1; }
        }

        //  Width is a kludge based on number of letters.
        //  This is passed back down to Win32 straight up, so its width and height need to line up to a real amount of pixels.
        public int Width {
            //  Issue: it takes 1 letter per 7 pixels, and multiplier scales with DPI
            get { return text.Text.Length * 7; }  
        }

        /// <summary>
        /// Fixed at 13 regardless of font. Width is derived from caption length instead; for
        /// example, 10 characters give 70.
        /// </summary>
        public int Height {
            get { return 13; }
        }

        public int Tag {
            get { return tag; }
            set { tag = value; }
        }

        public bool Visible {
            get { return visible; }
            set {
                // Position is copied to the Canvas attached properties only when a hidden label
                // turns visible; setting the same value again does nothing.
                if (value && !visible) {
                    text.SetValue(Canvas.LeftProperty, (double)left);
                    text.SetValue(Canvas.TopProperty, (double)top);
                    parent.Children.Add(text);
                }

                if (visible && !value) {
                    parent.Children.Remove(text);
                }

                visible = value;
            }
        }

        public string Caption {
            get { return text.Text; }
            set {
                text.Text = value;
            }
        }
    }


    public class PluginViewWindowHost : HwndHost {
        protected override HandleRef BuildWindowCore(System.Runtime.InteropServices.HandleRef hwndParent) {
            // ToLogic creates the native window as a child of the WPF parent hwnd. Its handle is
            // what PluginViewHostHandle exposes.
            return new HandleRef(this, ToLogic.CreatePluginViewParentWindow(hwndParent.Handle));
        }

        protected override void DestroyWindowCore(HandleRef hwnd) {

        }
    }
}
