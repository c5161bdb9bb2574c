using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace DALLATIX
{
	/// <summary>
	/// Grid of three rows: list pane (row 0), splitter (row 1) and status pane (row 2). Only one
	/// instance may exist, because the static resultsPane field is set in the constructor.
	/// </summary>
	public class ResultsPane: Grid
	{
		RowDefinition listPaneRow;
		RowDefinition splitterRow;
		RowDefinition statusPaneRow;
		Grid listPaneScrollerGrid; // only used to supplement ScrollViewer behavior when the vscroll bar is present
		ScrollViewer listPaneHScroll;
		ScrollBar listPaneVerticalScrollbar;
		bool listPaneHScrollBarIsVisible;
		DockPanel listPaneDock;
		Border listPaneBorder;
		SarToolbar sarToolbar;
		ToolBarTray sarToolbarTray;
		Grid columnHeaders;
		ListPane listPane;
		GridSplitter splitter;
		Gripper gripper;
		StatusPane statusPane;

		// there should only be one results pane, but this is required for the DLL singleton
		public static ResultsPane resultsPane;

		public ResultsPane()
		{
			// A second construction throws, and resultsPane keeps pointing at the first instance.
			if (resultsPane != null)
			{
				throw new Exception("Attempt to create more than one results pane");
			}

			resultsPane = this;

			listPaneRow = new RowDefinition();
			// Keeps at least 40 pixels for the list when the splitter is dragged down;
			// HandleSizeChanged also subtracts this when capping the status pane.
			listPaneRow.MinHeight = 40;

			splitterRow = new RowDefinition();
			splitterRow.Height = GridLength.Auto;

			statusPaneRow = new RowDefinition();

			Margin = new Thickness(0, 0, 0, 4);

			RowDefinitions.Add(listPaneRow);
			RowDefinitions.Add(splitterRow);
			RowDefinitions.Add(statusPaneRow);

			listPaneBorder = new Border();
			listPaneBorder.BorderBrush = App.MainForm.panelBorderBrush;
			listPaneBorder.BorderThickness = new Thickness(1);
			listPaneBorder.SnapsToDevicePixels = true;
			listPaneBorder.SizeChanged += HandleListPaneSizeChanged;
			SetRow(listPaneBorder, 0);
			SetColumn(listPaneBorder, 0);
			Children.Add(listPaneBorder);

			listPaneScrollerGrid = new Grid();
			listPaneHScroll = new ScrollViewer();
			listPaneHScroll.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
			// The ScrollViewer only scrolls horizontally. Vertical scrolling goes through
			// listPaneVerticalScrollbar, which sits beside it in listPaneScrollerGrid.
			listPaneHScroll.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
			listPaneScrollerGrid.Children.Add(listPaneHScroll);
			listPaneBorder.Child = listPaneScrollerGrid;

			// the default style of this control puts a ugly dotted border around the contents, so I'm just getting rid of it.
			listPaneHScroll.FocusVisualStyle = null;

			listPaneVerticalScrollbar = new ScrollBar();
			// Right alignment overlays the scrollbar on the right edge of the ScrollViewer in the
			// same grid cell instead of taking its own column.
			listPaneVerticalScrollbar.HorizontalAlignment = HorizontalAlignment.Right;
			listPaneVerticalScrollbar.Orientation = Orientation.Vertical;
			listPaneVerticalScrollbar.Scroll += HandleListPaneVScroll;

			listPaneDock = new DockPanel();
			listPaneHScroll.Content = listPaneDock;

			sarToolbar = new SarToolbar();

			sarToolbarTray = new ToolBarTray();
			sarToolbarTray.ToolBars.Add(sarToolbar);
			sarToolbarTray.IsLocked = true;
			sarToolbarTray.Background = new SolidColorBrush(Theme.Office11DockColor1);
			DockPanel.SetDock(sarToolbarTray, Dock.Top);

			columnHeaders = new Grid();
			DockPanel.SetDock(columnHeaders, Dock.Top);
			columnHeaders.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 194, 194, 194));

			listPane = new ListPane();
			listPaneDock.Children.Add(listPane);

			// Key, wheel and focus events are taken from the ScrollViewer (in the preview phase
			// for keys and wheel), so the ListPane handles them before the ScrollViewer scrolls on
			// its own.
			listPaneHScroll.PreviewKeyDown += listPane.HandleKeyDown;
			listPaneHScroll.PreviewMouseWheel += listPane.HandleMouseWheel;
			listPaneHScroll.GotFocus += listPane.HandleFocusChanged;
			listPaneHScroll.LostFocus += listPane.HandleFocusChanged;
			listPaneHScroll.ScrollChanged += listPane.HandleHorizontalScroll;

			CommandBinding selectAllCommandBinding = new CommandBinding(ApplicationCommands.SelectAll);
			selectAllCommandBinding.CanExecute += HandleSelectAllCanExecute;
			selectAllCommandBinding.Executed += HandleSelectAllExecuted;
			// The binding sits on the ScrollViewer, so Select All only routes here while focus is
			// inside the list area.
			listPaneHScroll.CommandBindings.Add(selectAllCommandBinding);

			// create splitter between list and status panes
			splitter = new GridSplitter();
			splitter.Height = 8;
			splitter.Background = App.MainForm.controlBrush;
			splitter.HorizontalAlignment = HorizontalAlignment.Stretch;
			splitter.VerticalAlignment = VerticalAlignment.Center;
			splitter.DragCompleted += HandleSplitterDragCompleted;
			SetRow(splitter, 1);
			SetColumn(splitter, 0);
			Children.Add(splitter);

			// The gripper starts as "hide", which matches a visible status pane; ShowStatusPane
			// switches it between hide and show.
			gripper = new Gripper(GripperType.TopBottomHide, splitter, 1, 0);
			gripper.Click += HandleGripperClick;
			Children.Add(gripper);

			// create status pane
			statusPane = new StatusPane();
			SetRow(statusPane, 2);
			SetColumn(statusPane, 0);
			Children.Add(statusPane);
			// The status pane receives splitter drag deltas directly; the final height is stored
			// in HandleSplitterDragCompleted.
			splitter.DragDelta += statusPane.HandleSplitterDragDelta;

			SizeChanged += HandleSizeChanged;
		}

		/// <summary>
		/// Only X1Button items on the toolbar are retranslated; other item types keep their text.
		/// </summary>
		public void Retranslate()
		{
			foreach (object item in sarToolbar.Items)
			{
				if (item is X1Button)
				{
					((X1Button)item).Retranslate();
				}
			}

			if (gripper.Type == GripperType.TopBottomHide)
			{
				gripper.Hint = ToLogic.GetTranslatedText("IDS_HIDE_STATUS");
			}
			else if (gripper.Type == GripperType.TopBottomShow)
			{
				gripper.Hint = ToLogic.GetTranslatedText("IDS_SHOW_STATUS");
			}
		}

		// this can get called at arbitrary times, so it can't assume that the status
		// pane is in a particular state
		public void ShowStatusPane(bool show)
		{
			IntPtr nodeData = App.MainForm.GetSelectedNodeData();

			string statusPaneFile = "";
			// If the status page resource can't be found, the pane is hidden instead of navigating
			// to an empty path.
			if (show && !ToLogic.GetResourcePath("status_pane.html", out statusPaneFile))
			{
				show = false;
			}

			if (show)
			{
				int paneHeight = 0;
				// With no selected node there is no stored height, so the default size rules below
				// apply.
				if (!nodeData.Equals(IntPtr.Zero))
				{
					paneHeight = ToLogic.GetNodeDataStatusPaneHeight(nodeData);
				}
				if (paneHeight == 0)
				{
					// if there's no results pane size stored (i.e. this is an empty result pane,
					// or one that's brand new) choose a default status pane size
					if (ActualHeight > 0)
					{
						// the pane hasn't been shown yet, so it doesn't have a size.
						// default to a quarter of the result panel's height
						paneHeight = (int)ActualHeight / 4;
					}
					else
					{
						// The result pane doesn't have a size yet, because this code is running when the
						// app is still coming up.
						// For now just guess a size that it should be.
						paneHeight = 200;
					}
				}
				statusPaneRow.Height = new GridLength(paneHeight);
				statusPane.Navigate(statusPaneFile);
				gripper.Type = GripperType.TopBottomHide;
				gripper.Hint = ToLogic.GetTranslatedText("IDS_HIDE_STATUS");
				Commands.ShowStatusPane.IsChecked = true;
			}
			else
			{
				statusPaneRow.Height = new GridLength(0);
				gripper.Type = GripperType.TopBottomShow;
				gripper.Hint = ToLogic.GetTranslatedText("IDS_SHOW_STATUS");
				Commands.ShowStatusPane.IsChecked = false;
			}

			// The visible state is saved even when show was forced to false, so the node records
			// the pane as hidden.
			statusPane.SaveMode(nodeData, show);
		}

		public void ShowSarToolbar(bool show)
		{
			// The dock is rebuilt in order because DockPanel docks children in sequence. The
			// toolbar must come before the column headers, and the list pane is last so it fills
			// the remaining space.
			listPaneDock.Children.Clear();
			if (show)
			{
				listPaneDock.Children.Add(sarToolbarTray);
			}
			listPaneDock.Children.Add(columnHeaders);
			listPaneDock.Children.Add(listPane);

			UpdateListPaneVScrollbar();
		}

		public void ToggleStatusPane()
		{
			// A height of 0 means the pane is hidden, so this shows it; any other height hides it.
			ShowStatusPane(statusPaneRow.Height.Value == 0);
		}

		public bool ListPaneHScrollIsVisible()
		{
			if (listPaneHScroll.ComputedHorizontalScrollBarVisibility == Visibility.Visible)
			{
				return true;
			}

			return false;
		}

		bool ListPaneVerticalScrollbarIsVisible
		{
			// The scroller grid holds the ScrollViewer alone, or the ScrollViewer plus the
			// vertical scrollbar. Two children means the scrollbar is shown.
			get { return listPaneScrollerGrid.Children.Count == 2; }
		}

		public void ShowListPaneVerticalScrollbar(bool visible)
		{
			if (visible)
			{
				// The child count checks make repeated calls harmless, since the scrollbar is
				// never added twice.
				if (listPaneScrollerGrid.Children.Count == 1)
				{
					listPaneScrollerGrid.Children.Add(listPaneVerticalScrollbar);
				}
			}
			else
			{
				if (listPaneScrollerGrid.Children.Count == 2)
				{
					listPaneScrollerGrid.Children.Remove(listPaneVerticalScrollbar);
				}
			}
		}

		public double VisibleContentWidth
		{
			get
			{
				double width = ListPaneHScroll.ViewportWidth;
				if (ListPaneVerticalScrollbarIsVisible)
				{
					// The vertical scrollbar overlays the viewport, so its width is subtracted to
					// get the usable content width.
					width -= listPaneVerticalScrollbar.ActualWidth;
				}
				return width;
			}
		}

		public ScrollViewer ListPaneHScroll
		{
			get { return listPaneHScroll; }
		}

		public ScrollBar ListPaneVerticalScrollbar
		{
			get { return listPaneVerticalScrollbar; }
		}

		public void SetFocusToListPane()
		{
			listPaneHScroll.Focus();
		}

		public bool ListPaneHasFocus()
		{
			return listPaneHScroll.IsFocused;
		}

		public Grid ColumnHeaders
		{
			get { return columnHeaders; }
		}

		public void ColumnHeaderHeightChanged()
		{
			columnHeaders.Height = ColumnHeaderPanel.PanelHeight + 1;
			
			if (listPaneBorder.ActualHeight > 0)
			{
				HandleListPaneSizeChanged(listPaneBorder.ActualHeight);
			}

			// Each call flips the cached flag, and a flip runs UpdateListPaneVScrollbar. Two calls
			// recompute the scrollbar margins for the new header height and leave the flag where
			// it started.
			UpdateListPaneHScrollbar(!listPaneHScrollBarIsVisible);
			UpdateListPaneHScrollbar(!listPaneHScrollBarIsVisible);
		}

		void HandleSizeChanged(object sender, SizeChangedEventArgs args)
		{
			// shrink status pane to fit as window is sized
			if (statusPaneRow.Height.Value > 0)
			{
				// For example, at ActualHeight 300: 300 - 40 - 20 = 240 is the tallest the status
				// pane may be.
				double maxHeight = this.ActualHeight - listPaneRow.MinHeight;
				maxHeight -= 20; // allow some extra room for the ListPane hscroll
				// Clamped to at least 1 so that a very small window never gives a zero or negative
				// row height.
				if (maxHeight < 1)
				{
					maxHeight = 1;
				}
				if (statusPaneRow.Height.Value > maxHeight)
				{
					statusPaneRow.Height = new GridLength(maxHeight);
				}
				else
				{
					IntPtr nodeData = App.MainForm.GetSelectedNodeData();
					if (!nodeData.Equals(IntPtr.Zero))
					{
						// grow it if there's room back to its preferred height
						int paneHeight = ToLogic.GetNodeDataStatusPaneHeight(nodeData);
						// The pane grows back toward the height stored for the node, but never
						// past maxHeight.
						paneHeight = (int)Math.Min(maxHeight, paneHeight);
						if (statusPaneRow.Height.Value < paneHeight)
						{
							statusPaneRow.Height = new GridLength(paneHeight);
						}
					}
				}
			}

			// this is necessary to force the layout code to run
			statusPane.StartResize();
		}

		/// <summary>
		/// The scrollbar margins are only recomputed when the horizontal scrollbar visibility
		/// actually changes.
		/// </summary>
		void UpdateListPaneHScrollbar(bool visible)
		{
			if (visible != listPaneHScrollBarIsVisible)
			{
				listPaneHScrollBarIsVisible = visible;
				UpdateListPaneVScrollbar();
			}
		}

		void UpdateListPaneVScrollbar()
		{
			// make the ListPane scrollbar take up the same space as the column headers and the hscroll bar
			double bottomMargin = listPaneHScrollBarIsVisible ? 16 : 0;
			double topMargin = ColumnHeaderPanel.PanelHeight;
			if (listPaneDock.Children.Contains(sarToolbarTray))
			{
				topMargin += (int)sarToolbarTray.ActualHeight;
			}
			listPaneVerticalScrollbar.Margin = new Thickness(0, topMargin, 0, bottomMargin);
		}

		public int GetListPaneClientHeight()
		{
			if (listPane != null)
			{
				return listPane.ClientHeight;
			}
			else
			{
				return 0;
			}
		}

		void HandleListPaneSizeChanged(object sender, SizeChangedEventArgs args)
		{
			HandleListPaneSizeChanged(args.NewSize.Height);
		}

		void HandleListPaneSizeChanged(double height)
		{
			bool hvis = ListPaneHScrollIsVisible();

			// resize list contents
			int h = (int)height - ColumnHeaderPanel.PanelHeight;

			if (hvis)
				h -= 16;

			if (listPaneDock.Children.Contains(sarToolbarTray))
			{
				h -= (int)sarToolbarTray.ActualHeight;
			}

			// Clamped to 1 so that DoResize never gets a zero or negative height.
			if (h < 1)
				h = 1;

			// Keeps the splitter from pushing the status pane to the full pane height.
			statusPaneRow.MaxHeight = this.ActualHeight - 1;
			listPane.DoResize(h, false);

			// show or hide horizontal scrollbar
			UpdateListPaneHScrollbar(hvis);
		}

		void HandleSplitterDragCompleted(object sender, DragCompletedEventArgs args)
		{
			int height = (int)statusPaneRow.Height.Value;
			// A drag that squeezed the pane to 0 hides it. That path leaves the stored node height
			// unchanged, so the next show uses the last saved height.
			if (height == 0)
			{
				// the pane was squished down to 0, so hide it.
				ShowStatusPane(false);
			}
			else
			{
				IntPtr nodeData = App.MainForm.GetSelectedNodeData();
				if (!nodeData.Equals(IntPtr.Zero))
				{
					ToLogic.SetNodeDataStatusPaneHeight(nodeData, height);
				}

				// Need to show the pane again, because dragging it down past the minimum evidently hides the pane
				// completely, where even the html doesn't render.
				ShowStatusPane(true);
			}
		}

		void HandleGripperClick(object sender, EventArgs args)
		{
			ToggleStatusPane();
		}

		// ListPane scrolling is driven by the external scrollbar, which is a sibling tree to the ScrollViewer,
		// rather than a child the way you'd think it'd have to be to coordinate with the top-level content which
		// uses the client height as its viewport rather than an actual viewport. So, the scrollbar and toplevel
		// content are coordinated by the following Scroll handler and a sprinkle of logic in ListPane.
		void HandleListPaneVScroll(object sender, ScrollEventArgs args)
		{
			listPane.HandleVScroll(args);
		}

		void HandleSelectAllCanExecute(object sender, CanExecuteRoutedEventArgs args)
		{
			args.CanExecute = true;
		}

		void HandleSelectAllExecuted(object sender, ExecutedRoutedEventArgs args)
		{
			ToLogic.ListPaneSelectAll();
		}

		public ListPane ListPane
		{
			get { return listPane; }
		}

		public StatusPane StatusPane
		{
			get { return statusPane; }
		}

		public SarToolbar SarToolbar
		{
			get { return sarToolbar; }
		}
	}
}
