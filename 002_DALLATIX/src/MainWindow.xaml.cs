/*
 * Builds and runs the application's main WPF window. The constructor assembles the menu, status
 * bar, searches pane, search bar, toolbar and results/preview grid in code, then drives a long,
 * ordered start-up sequence through ToLogic before restoring saved window state. Once loaded, the
 * window hooks its Win32 message loop, registers named window messages, and runs DuringIdle
 * whenever the dispatcher goes inactive. That idle loop services panes, pending focus requests and
 * one-time first-idle work, and switches the idle timer between 1 and 100 ms. Many public flags
 * set elsewhere are consumed on the next idle pass, and closing either minimizes to the tray or
 * saves state and tears down the logic layer in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Diagnostics;

namespace DALLATIX
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : System.Windows.Window {
		/// <summary>
		/// Returns before any UI is built when App.connectedToDLL is false; OnClosing and OnClosed
		/// test the same flag, so this half-built window closes without running the teardown
		/// sequence.
		/// </summary>
		public MainWindow() {
			if (!App.connectedToDLL) {
				this.Close();
				return;
			}

			ToLogic.LogStartupTime("begincreate", false);
			ToLogic.SetStartupMsg("Initializing interface...");

			InitializeComponent();

			App.MainForm = this;

			// Runs before any pane exists, which is why InitAllowLanguageChange passes startup
			// true and SetActiveLanguageUI then skips retranslating controls that are still null
			// at this point.
			InitLanguages();
			Commands.Initialize();

			Theme.InitializeColors();

			// These brushes are shared with child controls through public fields; the solid ones
			// are frozen so they become immutable and can be reused freely.
			gradientBrush = new LinearGradientBrush(
				Theme.Office11DockColor1, Theme.Office11DockColor2, 0.0);
			controlBrush = new SolidColorBrush(
				Theme.Office11OutlookControlColor);

			panelBorderBrush = new SolidColorBrush(
				System.Windows.Media.Color.FromArgb(255, 127, 127, 127));
			panelBorderBrush.Freeze();
			tabEdgeBrush = new SolidColorBrush(
				System.Windows.Media.Color.FromArgb(255, 180, 180, 180));
			tabEdgeBrush.Freeze();
			sarBrush = new SolidColorBrush(
				System.Windows.Media.Color.FromArgb(255, 249, 236, 219));
			sarBrush.Freeze();
			columnHeaderBrush = new SolidColorBrush(
				System.Windows.Media.Color.FromArgb(255, 241, 241, 241));
			columnHeaderBrush.Freeze();

			// DockPanel docks children in insertion order, so the status bar (bottom) goes in
			// first, then the menu dock (top), and the grid added last fills the remaining space.
			this.topLevelDock = new DockPanel();
			this.topLevelDock.Background = gradientBrush;
			this.Content = this.topLevelDock;

			#region Status Bar
			// Status bar items are positional: indexes 0 and 2 are the two fixed-width text
			// panels, 1 and 3 are separators, 4 holds statusBarTextBlock and 5 the index progress;
			// SetStatusBarText depends on this layout.
			this.statusBar = new StatusBar();
			DockPanel.SetDock(this.statusBar, Dock.Bottom);
			this.statusBar.Background = this.controlBrush;
			this.ResizeMode = ResizeMode.CanResizeWithGrip;

			StatusBarItem item;

			item = new StatusBarItem();
			item.HorizontalAlignment = HorizontalAlignment.Left;
			item.Width = 150;
			this.statusBar.Items.Add(item);

			this.statusBar.Items.Add(new Separator());

			item = new StatusBarItem();
			item.HorizontalAlignment = HorizontalAlignment.Left;
			item.Width = 150;
			this.statusBar.Items.Add(item);

			this.statusBar.Items.Add(new Separator());

			item = new StatusBarItem();
			item.HorizontalAlignment = HorizontalAlignment.Center;
			this.statusBar.Items.Add(item);

			this.statusBarTextBlock = new System.Windows.Controls.TextBlock();
			item.Content = this.statusBarTextBlock;

			this.indexProgressItem = new StatusBarItem();
			this.indexProgressItem.HorizontalAlignment = HorizontalAlignment.Right;
			this.indexProgress = new IndexProgress();
			this.indexProgressItem.Content = this.indexProgress;
			this.statusBar.Items.Add(this.indexProgressItem);

			// The status bar is always built but attached only when the ini flag is set;
			// HandleShowStatusBarClick later inserts or removes this same instance.
			if (ToLogic.ReadIniBool("General", "StatusBarVisible", true)) {
				this.topLevelDock.Children.Add(this.statusBar);
			}

			#endregion

			// Must run after the status bar is added so the menu dock is docked second and sits
			// above the main grid.
			CreateMainMenu();

			this.logoImage = new Banner();
			DockPanel.SetDock(this.logoImage, Dock.Right);
			// The banner shows only when BannerShouldBeVisible holds and either the banner is not
			// "enabled" or the ShowBanner registry value is "Yes" (defaulting to "Yes" when
			// absent).
			if (ToLogic.BannerShouldBeVisible()) {
				if (!ToLogic.BannerShouldBeEnabled() || ToLogic.GetStringFromReg("ShowBanner", "Yes") == "Yes") {
					this.mainMenuDock.Children.Add(this.logoImage);
				}
			}

			// Three columns: the searches pane, an auto-width splitter column, and the
			// results/preview area; a searches column width of 0 means the pane is hidden.
			Grid grid = new Grid();
			this.topLevelDock.Children.Add(grid);
			this.searchesColumn = new ColumnDefinition();
			grid.ColumnDefinitions.Add(this.searchesColumn);
			ColumnDefinition separatorColumn = new ColumnDefinition();
			separatorColumn.Width = GridLength.Auto;
			grid.ColumnDefinitions.Add(separatorColumn);
			this.resultsAndPreviewColumn = new ColumnDefinition();
			grid.ColumnDefinitions.Add(this.resultsAndPreviewColumn);

			InitIconLists();

			searchesPane = new SearchesPane();
			DockPanel.SetDock(searchesPane, Dock.Left);
			grid.Children.Add(searchesPane);
			Grid.SetRow(searchesPane, 0);
			Grid.SetColumn(searchesPane, 0);

			GridSplitter splitter = new GridSplitter();
			splitter.Width = 8.0;
			splitter.Background = controlBrush;
			splitter.HorizontalAlignment = HorizontalAlignment.Center;
			splitter.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
			// Once a drag ends the new width is saved, and a drag down to 0 switches the pane and
			// gripper to their hidden state.
			splitter.DragCompleted += HandleSearchTreeSplitterDragCompleted;
			grid.Children.Add(splitter);
			Grid.SetRow(splitter, 0);
			Grid.SetColumn(splitter, 1);

			searchTreeListPaneGripper = new Gripper(GripperType.LeftRightShow,
													splitter, 0, 1);
			searchTreeListPaneGripper.Click += HandleSearchTreeListPaneGripperClick;
			grid.Children.Add(searchTreeListPaneGripper);

			// Rows 0 and 1 size to the search tabs and search toolbar; row 2 takes the rest for
			// the results and preview grid.
			this.everythingElseGrid = new Grid();
			this.everythingElseGrid.RowDefinitions.Add(new RowDefinition());
			this.everythingElseGrid.RowDefinitions[0].Height = GridLength.Auto;
			this.everythingElseGrid.RowDefinitions.Add(new RowDefinition());
			this.everythingElseGrid.RowDefinitions[1].Height = GridLength.Auto;
			this.everythingElseGrid.RowDefinitions.Add(new RowDefinition());
			grid.Children.Add(this.everythingElseGrid);
			Grid.SetRow(this.everythingElseGrid, 0);
			Grid.SetColumn(this.everythingElseGrid, 2);

			this.searchTabs = new SearchBar();
			Grid.SetRow(this.searchTabs, 0);
			Grid.SetColumn(this.searchTabs, 0);
			this.everythingElseGrid.Children.Add(this.searchTabs);

			this.searchToolbar = new SearchToolbar();
			Grid.SetRow(this.searchToolbar, 1);
			Grid.SetColumn(this.searchToolbar, 0);
			this.everythingElseGrid.Children.Add(this.searchToolbar);

			// resultsPane has to exist before actionsToolbar below, because this.ListPane reads
			// resultsPane.ListPane.
			this.resultsPane = new ResultsPane();
			Grid.SetRow(this.resultsPane, 0);
			Grid.SetColumn(this.resultsPane, 0);
			// Kept hidden until UpdateFederatorButtons decides whether the search-and-refine
			// toolbar applies.
			this.resultsPane.ShowSarToolbar(false);
			// Splitter drags are forwarded to the status pane and the preview pane so they can
			// react while the searches column changes width.
			splitter.DragDelta += resultsPane.StatusPane.HandleSplitterDragDelta;

			this.previewPane = new PreviewPane();
			this.actionsToolbar = new PSAToolbar(this.previewPane.ActionsBar,
												 Menus.ActionsMenu,
												 this.ListPane.ContextMenu);
			splitter.DragDelta += this.previewPane.HandleSplitterDragDelta;

			this.resultsAndPreviewGrid = new ResultsAndPreviewGrid(this.resultsPane,
																   this.previewPane);
			Grid.SetRow(this.resultsAndPreviewGrid, 2);
			Grid.SetColumn(this.resultsAndPreviewGrid, 0);
			this.resultsAndPreviewGrid.Background = this.controlBrush;
			this.everythingElseGrid.Children.Add(this.resultsAndPreviewGrid);


			// Starting at now makes the first idle pass run the once-per-second checks
			// immediately, since the current time will already be later.
			this.timeNextSetting = System.DateTime.Now;

			ToLogic.LogStartupTime("previewer", false);
			// have to do this after the tool bar controls above are created
			this.fileViewer = new FileViewer();
			ToLogic.LogStartupTime("postviewer", false);

			// Only the field is set here; the AllowEmailImages property setter is what also pushes
			// the value to the HTML viewer.
			this.allowEmailImages = ToLogic.ReadIniBool("General", "AllowEmailImages", false);

			// A positive SearchKeyDelay enables debouncing: SearchKeyPressed restarts this timer
			// on each key and the search runs only when it fires; with 0 or less no timer exists
			// and each key searches at once.
			int keyDelayMS = ToLogic.ReadIniInteger("General", "SearchKeyDelay", 0);
			if (keyDelayMS > 0) {
				this.searchKeyTimer = new DispatcherTimer();
				this.searchKeyTimer.IsEnabled = false;
				this.searchKeyTimer.Tick += SearchKeyTimerElapsed;
				this.searchKeyTimer.Interval = TimeSpan.FromMilliseconds(keyDelayMS);
			}

			this.searchInterfaceMode = SearchInterfaceMode.STANDARD_REFINE;
			this.crashOnNextIdle = 0;

			ToLogic.SetStartupMsg("Creating search objects...");
			ToLogic.LogStartupTime("preheader", false);
			ToLogic.CreateHeaderObject();
			ToLogic.LogStartupTime("postheader", false);
			// Window handles in the registry are cleared here and set to the real handle only on
			// the first idle pass, once the window exists.
			ToLogic.SetMainWindowHandleInRegistry(System.IntPtr.Zero);
			ToLogic.SetApplicationWindowHandleInRegistry(System.IntPtr.Zero);
			ToLogic.ClearLastAllDbTabNum();
			ToLogic.FormCreateInit();
			ToLogic.CreateTestsDialog();
			ToLogic.CreateListPaneLogic();

			ToLogic.SetStartupMsg("Loading file viewers...");
			ToLogic.InitHeaders();
			ToLogic.SetLoadAtStartup();

			ToLogic.SetStartupMsg("Registering message handlers...");
			ToLogic.InitDeskbandMessage();
			ToLogic.SaveStringInReg("Ver", ToLogic.GetVersionString(), false);
			ToLogic.InitializeUsageCounters();
			ToLogic.InitAnonUsageStatLog();
			ToLogic.ForceUploadingIfBeta();
			ToLogic.SendLogIfNecessary(false, false);
			ToLogic.StartAnonUsageStatLogSession();

			Actions.Initialize();

			ToLogic.SetStartupMsg("Initializing UI controls...");
			ToLogic.InitPluginManager();
			ToLogic.UpdateServerSearchButtons();
			ToLogic.VerifyCorruptionProneFiles();

			ToLogic.MaybeMigrateSourceSettings();

			ToLogic.InitServerSearchSetManager();

			ToLogic.LoadFederationManager();

			ToLogic.SetStartupMsg("Organizing saved searches...");

			ToLogic.LogStartupTime("pretree", false);
			bool searchesUpdated;
			bool freshSearchesInstall;
			// Both results flow on: searchesUpdated feeds SetupFavoritesTree, and both decide how
			// OrganizeSearches below treats the trees.
			SetupSavedSearchesTree(out searchesUpdated, out freshSearchesInstall);
			ToLogic.LogStartupTime("posttree", false);
			ToLogic.AddOrphanedSearches();
			ToLogic.LogStartupTime("postorphaned", false);
			bool freshFavoritesInstall;
			SetupFavoritesTree(searchesUpdated, out freshFavoritesInstall);

			ToLogic.LogStartupTime("postfav", false);

			// Admin installs skip reorganizing; otherwise favorites count as changed when they are
			// freshly installed or the searches tree was updated.
			if (!ToLogic.IsAdminInstall()) {
				ToLogic.OrganizeSearches(freshSearchesInstall, freshFavoritesInstall || searchesUpdated);
			}

			ToLogic.FixLoadingServerNodes();

			// Both trees are saved after organizing and fixing server nodes so those changes are
			// persisted.
			ToLogic.SaveSearchesTree();
			ToLogic.SaveFavoritesTree();

			this.searchTabs.Setup(true);

			ToLogic.CreateHotKeyList();
			ToLogic.MaybeRetainIndexMinimizedFromStateIni();
			ToLogic.MaybeRetainStoreEmailBodiesFromStateIni();

			PSA.Initialize();

			Timer.Initialize();
		
			ToLogic.SetStartupMsg("Initializing scanners...");
			ToLogic.LogStartupTime("prestate", false);
			// Kept near the end because LoadState touches the searches column and gripper,
			// MainSearchEdit, resultsPane and several Commands, all of which must already exist.
			this.LoadState();
			ToLogic.LogStartupTime("poststate", false);

			Loaded += new RoutedEventHandler(this.OnLoad);

			// DuringIdle records 19 checkpoints into this array per pass, well inside its 100
			// slots.
			this.idleTimes = new long[100];

			ToLogic.LogStartupTime("endcreate", false);
		}

		private void OnLoad(object sender,
							System.Windows.RoutedEventArgs e)
		{
			// Work that needs a real window handle happens here rather than in the constructor:
			// registering messages, the interop helper, the HwndSource hook and registering the UI
			// with the service.
			ToLogic.EnableGroupPolicyTimer(true);
			ToLogic.EnableScanPriorityTimer(true);

			TranslateDynamicContent(true);
			// LoadState only records a saved maximized state (value 2); the window is maximized
			// here once it is loaded.
			if (maximizeOnLoad) {
				this.WindowState = WindowState.Maximized;
			}

			// RegisterWindowMessage returns the same id for the same string in every process, so
			// other programs using these names can reach this window; MessageProc compares against
			// the stored ids. WM_CLOSE_X1 is registered under the name WM_CLOSE_FIND.
			this.WM_X1_QUEUED_EVENT = Win32.RegisterWindowMessage("WM_X1_QUEUED_EVENT");
			this.WM_X1_DESKBAND	 = Win32.RegisterWindowMessage("WM_X1_DESKBAND");
			this.WM_X1_ACTIVATE	 = Win32.RegisterWindowMessage("WM_X1_ACTIVATE");
			this.WM_DOWNLOADNEW	 = Win32.RegisterWindowMessage("WM_DOWNLOADNEW");
			this.WM_CLOSE_X1	 = Win32.RegisterWindowMessage("WM_CLOSE_FIND");

			interopHelper = new WindowInteropHelper(this);

			// This DispatcherTimer constructor starts the timer at once. Each tick queues work, so
			// the dispatcher goes inactive again afterwards and DuringIdle runs; DuringIdle
			// shortens or lengthens this interval to speed up or slow down that loop.
			this.idleTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(100.0),
											 DispatcherPriority.Normal,
											 new EventHandler(IdleTimerOnTick),
											 this.Dispatcher);

			// Used by OnStateChanged to re-show the taskbar icon on several ticks after a restore
			// from the tray; restoreFromTrayAttempts counts the remaining ticks.
			this.restoreFromTrayAttempts = 0;
			this.restoreFromTrayTimer = new DispatcherTimer();
			this.restoreFromTrayTimer.IsEnabled = false;
			this.restoreFromTrayTimer.Interval = TimeSpan.FromMilliseconds(100.0);
			this.restoreFromTrayTimer.Tick += this.HandleRestoreFromTrayTimer;

			// Enabled on the first idle pass; every second it logs the current main search text.
			this.searchUsageLogTimer = new DispatcherTimer();
			this.searchUsageLogTimer.IsEnabled = false;
			this.searchUsageLogTimer.Interval = TimeSpan.FromMilliseconds(1000.0);
			this.searchUsageLogTimer.Tick += this.HandleSearchUsageLogTimer;

			MouseMove += new MouseEventHandler(HandleMouseMove);

			Dispatcher.Hooks.DispatcherInactive += DuringIdle;
			this.topLevelDock.SizeChanged += new SizeChangedEventHandler(this.HandleTopLevelDockSizeChanged);

			ToLogic.RegisterUIWithService(interopHelper.Handle);

			System.Windows.Interop.HwndSource presentationSource =
				System.Windows.Interop.HwndSource.FromHwnd(
					this.interopHelper.Handle);
			presentationSource.AddHook(new HwndSourceHook(MessageProc));

			ToLogic.ClosePreloadForm();
		}

		/// <summary>
		/// Returns IntPtr.Zero in every branch; only the handled flag decides whether WPF goes on
		/// to process the message.
		/// </summary>
		private IntPtr MessageProc(IntPtr hwnd,
								   int msg,
								   IntPtr wParam,
								   IntPtr lParam,
								   ref bool handled)
		{
			// These messages are passed to the logic layer as they arrive and are always marked
			// handled.
			if (msg == this.WM_X1_QUEUED_EVENT
					|| msg == WM_ICONMESSAGE
					|| msg == WM_REMOTE_SEARCH
					|| msg == WM_REMOTE_SEARCHW
					|| msg == WM_COPYDATA)
			{
				ToLogic.ProcessWindowsMessage(msg, wParam, lParam);
				handled = true;
			} else if (msg == WM_POWERBROADCAST) {
				handled = wParam == (IntPtr) 6; // PBT_APMRESUMECRITICAL
				if (handled) {
					ToLogic.HandlePowerBroadcast();
				}
			} else if (msg == WM_X1_DESKBAND
					   && wParam.ToInt32() == 1
					   && lParam.ToInt32() == 0)
			{
				DeskbandHelpDialog.MaybeShow();
				handled = true;
			} else if (msg == WM_X1_ACTIVATE) {
				this.RestoreFromTray();
				handled = true;
			} else if (msg == WM_DOWNLOADNEW) {
				UpgradeDialog.HandleUpgradeNowMessage();
				handled = true;
			} else if (msg == WM_OPENSAVEDSEARCH) {
				ToLogic.HandleOpenSavedSearchMessage();
			} else if (msg == WM_KEYUP && wParam.ToInt32() == VK_ESCAPE) {
				this.setFocusToMainSearchEdit = true;
			} else if (msg == this.WM_CLOSE_X1) {
				ToLogic.KillX1Systray(false);
				this.DoFileExit();
				handled = true;
			} else if (msg == WM_MOUSEWHEEL) {
				if (Win32.InSendMessage()) {
					Win32.PostMessage(new HandleRef(this, hwnd),
									 (uint) msg,
									 wParam,
									 lParam);
					handled = true;
				}
			} else {
				handled = false;
			}

			return IntPtr.Zero;
		}

		void IdleTimerOnTick(object sender, EventArgs e) {
			this.ListPane.Idle();
		}

		void HandleMouseMove(object sender, MouseEventArgs args) {
			if (this.mustSearchHint != null && this.mustSearchHint.IsOpen) {
				this.mustSearchHint.IsOpen = false;
			}
		}

		public bool PreviewPaneIsVisible() {
			return this.resultsAndPreviewGrid.PreviewPaneIsVisible;
		}

		/// <summary>
		/// Subtracts the list pane, searches column and a fixed 24 from the window width. Example:
		/// 935 wide, list 400, searches 110 gives 935-400-110-24 = 401; anything under 20 is raised
		/// to 20.
		/// </summary>
		public int CalcPreviewPaneWidth(int listPaneWidth) {
			int width = ((int)this.Width) -
						listPaneWidth -
						(int)this.searchesColumn.Width.Value -
						24;
			if (width < 20) { width = 20; }
			return width;
		}

		/// <summary>
		/// Navigating to about:blank empties the HTML viewer; the logic layer is then told the
		/// search home page is no longer showing.
		/// </summary>
		public void ClearEmailBrowser() {
			this.previewPane.HTMLViewer.Navigate("about:blank");
			ToLogic.ResetSearchHomePageShowing();
		}

		public void UpdatePreviewPaneFocus() {
		}

		/// <summary>
		/// Queued on the dispatcher rather than run directly, so the preview update happens after
		/// the current handler returns, with the two flags captured by the lambda.
		/// </summary>
		public void UpdateRightPane(bool forceHighlight, bool forceUpdate) {
			this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => ToLogic.UpdatePreviewPane(forceHighlight, forceUpdate)));
		}

		/// <summary>
		/// Ini writes are batched: SetIniDontUpdate(true) holds them back and the finally block
		/// releases the flag and flushes with UpdateIni even if a save step throws.
		/// </summary>
		public void SaveState(bool justOptions) {
			ToLogic.SetIniDontUpdate(true);
			try {
				if (!justOptions) {
					// Only Normal (0) and Maximized (2) are written; a minimized window leaves the
					// previously stored State value in place.
					switch (this.WindowState) {
					case WindowState.Normal:
						ToLogic.WriteIniInteger("Window", "State", 0);
						break;
					case WindowState.Maximized:
						ToLogic.WriteIniInteger("Window", "State", 2);
						break;
					}
					// In a normal window the live bounds are saved; otherwise the bounds captured
					// in lastRestoreBounds by OnStateChanged are used, so a maximized window still
					// stores its restored size.
					if (this.WindowState == WindowState.Normal) {
						ToLogic.WriteIniInteger("Window", "Left", (int) this.Left);
						ToLogic.WriteIniInteger("Window", "Top", (int) this.Top);
						ToLogic.WriteIniInteger("Window", "Width", (int) this.Width);
						ToLogic.WriteIniInteger("Window", "Height", (int) this.Height);
					} else {
						ToLogic.WriteIniInteger("Window",
												"Left",
												(int) this.lastRestoreBounds.Left);
						ToLogic.WriteIniInteger("Window",
												"Top",
												(int) this.lastRestoreBounds.Top);
						ToLogic.WriteIniInteger("Window",
												"Width",
												(int) this.lastRestoreBounds.Width);
						ToLogic.WriteIniInteger("Window",
												"Height",
												(int) this.lastRestoreBounds.Height);
					}
					// The preferred width is saved, not the current one, because
					// HandleTopLevelDockSizeChanged may have shrunk the edit to fit the window.
					ToLogic.WriteIniInteger("Window",
											"SearchFieldWidth",
											this.mainSearchEditPreferredWidth);
					ToLogic.WriteIniBool("General",
										 "m_showColumnSearchFields",
										 ColumnHeader.SearchEditFieldsVisible);
				}

				ToLogic.SaveUIState();
				ToLogic.SaveCurrentSearchSelectionInfo();
				ToLogic.SaveHotKeyList();
			}
			finally {
				ToLogic.SetIniDontUpdate(false);
				ToLogic.UpdateIni();
			}
		}

		/// <summary>
		/// Window bounds default to 100, 80, 935 by 558 when no ini values exist; lastRestoreBounds
		/// is seeded from them so SaveState has bounds even if the window never returns to Normal.
		/// </summary>
		public void LoadState() {
			ToLogic.LoadUIState();

			this.Left = ToLogic.ReadIniInteger("Window", "Left", 100);
			this.Top = ToLogic.ReadIniInteger("Window", "Top", 80);
			this.Width = ToLogic.ReadIniInteger("Window", "Width", 935);
			this.Height = ToLogic.ReadIniInteger("Window", "Height", 558);
			this.lastRestoreBounds = new Rect(this.Left,
											  this.Top,
											  this.Width,
											  this.Height);

			// State 0 restores normally, 1 minimizes, 2 (the default) defers maximizing to OnLoad;
			// other values, or start-minimized mode, leave WindowState unchanged.
			if (!ToLogic.ShouldStartMinimized()) {
				switch (ToLogic.ReadIniInteger("Window", "State", 2)) {
				case 0:
					this.WindowState = WindowState.Normal;
					break;
				case 1:
					this.WindowState = WindowState.Minimized;
					break;
				case 2:
					this.maximizeOnLoad = true;
					break;
				}
			}

			ShowSearchesPane(ToLogic.ReadIniBool("General", "SearchesPaneVisible", true));

			this.mainSearchEditPreferredWidth = ToLogic.ReadIniInteger("Window", "SearchFieldWidth", 225);
			// The edit starts at its preferred width (225 by default); resize handling clamps it
			// later when the results column is narrower.
			MainSearchEdit.mainSearchEdit.Width = this.mainSearchEditPreferredWidth;

			ColumnHeader.SearchEditFieldsVisible = ToLogic.ReadIniBool("General", "m_showColumnSearchFields", true);
			Commands.ShowRefineSearch.IsChecked = ColumnHeader.SearchEditFieldsVisible;

			resultsPane.ColumnHeaderHeightChanged();

			Commands.ShowStatusBar.IsChecked = ToLogic.ReadIniBool("General", "StatusBarVisible", true);

			// A first run installs default hot keys; later runs load the saved list, which
			// SaveState writes back.
			if (ToLogic.IsFirstRun()) {
				ToLogic.SetDefaultHotKeys();
			}
			else {
				ToLogic.LoadHotKeyList();
			}

			ToLogic.LoadLastSearchSelectionInfo();

			Commands.HighlightSearchTerms.IsChecked = ToLogic.ShouldHighlightResults();
		}

		/// <summary>
		/// Resetting the main edit background to SystemColors.WindowBrush is exactly what
		/// IsMainSearchComboRefining tests for, so this also ends the refining state.
		/// </summary>
		public void ResetSearchBoxColors() {
			this.ShowMustSearchHint(false, null);

			MainSearchEdit.mainSearchEdit.Background = SystemColors.WindowBrush;

			foreach (ColumnHeader header in ColumnHeaderPanel.visiblePanel.visibleHeaders) {
				header.ClearSearchBoxColor();
			}
		}

		/// <summary>
		/// Gives IntPtr.Zero when no search tab is selected.
		/// </summary>
		public IntPtr GetSelectedSearchTabData() {
			SearchTab tab = this.searchTabs.SelectedTab;
			return tab != null
				   ? tab.Data
				   : IntPtr.Zero;
		}

		/// <summary>
		/// The searches tree selection wins; only when it yields IntPtr.Zero does the selected
		/// search tab's data stand in, which may also be zero.
		/// </summary>
		public IntPtr GetSelectedNodeData() {
			IntPtr result = ToLogic.GetSearchesTreeSelectedNodeData();
			if (result.Equals(IntPtr.Zero)) {
				result = GetSelectedSearchTabData();
			}
			return result;
		}

		/// <summary>
		/// Returns false and clears nothing when no tab is selected.
		/// </summary>
		public bool ClearSearchTabCurrentSelectionSearchTerms() {
			SearchTab tab = this.searchTabs.SelectedTab;
			if (tab != null) {
				ToLogic.ClearCachedSearchTerms(tab.Data);
				return true;
			}

			return false;
		}

		/// <summary>
		/// After flipping the flag, the header height and list are refreshed because the column
		/// search fields change the header's height.
		/// </summary>
		public void ToggleRefineSearch() {
			ColumnHeader.SearchEditFieldsVisible = !ColumnHeader.SearchEditFieldsVisible;

			Commands.ShowRefineSearch.IsChecked = ColumnHeader.SearchEditFieldsVisible;
			resultsPane.ColumnHeaderHeightChanged();
			this.ListPane.Refresh();
		}

		/// <summary>
		/// The ini value is treated as the current visibility, so its inverse is the new state.
		/// Inserting at index 0 keeps the status bar docked before the menu and grid, since
		/// DockPanel docks children in order.
		/// </summary>
		public void HandleShowStatusBarClick() {
			bool show = !ToLogic.ReadIniBool("General", "StatusBarVisible", true);

			if (show) {
				this.topLevelDock.Children.Insert(0, this.statusBar);
			} else {
				this.topLevelDock.Children.Remove(this.statusBar);
			}

			Commands.ShowStatusBar.IsChecked = show;
			ToLogic.WriteIniBool("General", "StatusBarVisible", show);
		}


		/// <summary>
		/// Showing restores the saved width (110 if none) and asks the next idle pass to focus the
		/// favorites tree; hiding sets the column to 0, which other methods read as "hidden". The
		/// gripper's type and hint switch accordingly.
		/// </summary>
		public void ShowSearchesPane(bool show) {
			if (show) {
				this.searchesColumn.Width = new GridLength(
					ToLogic.ReadIniInteger("General", "SearchesPaneWidth", 110));
				this.searchTreeListPaneGripper.Type = GripperType.LeftRightShow;
				this.searchTreeListPaneGripper.Hint = ToLogic.GetTranslatedText("IDS_HIDE_SEARCHES");
				Commands.ShowSearchesPane.IsChecked = true;
				this.setFocusToFavoritesTree = true;
			} else {
				this.searchesColumn.Width = new GridLength(0);
				this.searchTreeListPaneGripper.Type = GripperType.LeftRightHide;
				this.searchTreeListPaneGripper.Hint = ToLogic.GetTranslatedText("IDS_SHOW_SEARCHES");
				Commands.ShowSearchesPane.IsChecked = false;
			}
		}

		/// <summary>
		/// Toggles without saving; ToggleSearchesPane is the variant that also persists the new
		/// state.
		/// </summary>
		private void HandleSearchTreeListPaneGripperClick(object sender,
														  EventArgs args)
		{
			ShowSearchesPane(this.searchesColumn.Width.Value == 0);
		}

		public void ToggleSearchesPane() {
			ShowSearchesPane(this.searchesColumn.Width.Value == 0);
			SaveSearchesPaneState();
		}

		private void HandleSearchTreeSplitterDragCompleted(object sender,
														   DragCompletedEventArgs args)
		{
			// The width is saved first, and then a 0 width hides the pane (flipping the gripper)
			// while any other width re-shows it at the saved width.
			int width = SaveSearchesPaneState();
			if (width == 0) {
				ShowSearchesPane(false);
			}
			else {
				ShowSearchesPane(true);
			}
		}

		/// <summary>
		/// The width is written only when non-zero, so hiding keeps the last visible width for the
		/// next show. Returns the width read from the column.
		/// </summary>
		private int SaveSearchesPaneState() {
			int treeListPaneWidth = (int)this.searchesColumn.Width.Value;
			if (treeListPaneWidth == 0)	{
				ToLogic.WriteIniBool("General", "SearchesPaneVisible", false);
			} else {
				ToLogic.WriteIniBool("General", "SearchesPaneVisible", true);
				ToLogic.WriteIniInteger("General", "SearchesPaneWidth", treeListPaneWidth);
			}
			return treeListPaneWidth;
		}

		/// <summary>
		/// Panels 0 and 1 map to status bar items 0 and 2 (separators sit in between); panel 2
		/// writes into the centre text block; other panel numbers do nothing.
		/// </summary>
		public void SetStatusBarText(int panel,
									 string text)
		{
			if (panel == 0) {
				StatusBarItem item = (StatusBarItem)this.statusBar.Items[0];
				item.Content = text;
			} else if (panel == 1) {
				StatusBarItem item = (StatusBarItem)this.statusBar.Items[2];
				item.Content = text;
			} else if (panel == 2) {
				// Expected form: text, one character, '$', a one-letter key, one separator, then
				// the link text. Example "Paused $A Resume": '$' at 7, key 'A', before =
				// Substring(0,6) + ' ' = "Paused ", link = Substring(10) = "Resume".
				int linkIndex = text.IndexOf('$');
				if (linkIndex > -1) {
					this.statusBarHyperLinkKey = text[linkIndex + 1];

					string before = text.Substring(0, linkIndex - 1) + ' ';
					string clickable = text.Substring(linkIndex + 2 + 1);

					this.statusBarTextBlock.Inlines.Clear();
					this.statusBarTextBlock.Inlines.Add(before);
					Underline underline = new Underline(new Run(clickable));
					underline.Foreground = System.Windows.Media.Brushes.Blue;
					underline.Cursor = System.Windows.Input.Cursors.Hand;
					underline.MouseLeftButtonUp += HandleStatusBarLeftMouseUp;
					this.statusBarTextBlock.Inlines.Add(underline);
				} else {
					this.statusBarTextBlock.Text = text;
				}
			}
		}

		/// <summary>
		/// Keys A and B open the options dialog with the same flags, C sets the second flag too;
		/// any other key does nothing.
		/// </summary>
		void HandleStatusBarLeftMouseUp(object sender,
										MouseButtonEventArgs e)
		{
			switch (this.statusBarHyperLinkKey) {
			case 'A':
			case 'B':
				OptionsDialog.ShowOptionsDialog(true, false, false);
				break;
			case 'C':
				OptionsDialog.ShowOptionsDialog(true, true, false);
				break;
			}
		}

		public void UpdateFederatorButtons(int federatorSeachPage,
										   bool someFederatorHasMorePages,
										   bool supportsGetAll,
										   bool serverSearchWithNoFederators)
		{
			// GENDOC mode disables federator search and hides the toolbar; other modes hide it
			// only for a server search with no federators. The toolbar's buttons are updated in
			// either case.
			if (this.searchInterfaceMode == SearchInterfaceMode.GENDOC) {
				Commands.FederatorSearch.Enabled = false;
				this.resultsPane.ShowSarToolbar(false);
			} else {
				Commands.FederatorSearch.Enabled = true;
				this.resultsPane.ShowSarToolbar(!serverSearchWithNoFederators);
			}

			this.resultsPane.SarToolbar.UpdateButtons(
				this.searchInterfaceMode,
				federatorSeachPage,
				this.searchInterfaceSearched,
				someFederatorHasMorePages,
				supportsGetAll);
		}

		/// <summary>
		/// An empty caption is passed when no search tab is selected.
		/// </summary>
		public void UpdateTitleBar() {
			string tabCaption;
			SearchTab searchTab = searchTabs.SelectedTab;
			if (searchTab != null) {
				tabCaption = searchTab.Caption;
			}
			else {
				tabCaption = "";
			}

			Title = ToLogic.GetTitleBarCaption(tabCaption);
		}

		public void CheckSearchTabsForUpdates() {
			App.MainForm.searchTabs.Rebuild();
		}

		public bool IsMainSplitterCollapsed() {
			return false;
		}

		public void SaveCurrentSearchLayout() {
			SaveSearchesPaneState();
			ToLogic.SaveCurrentSearchLayout();
		}

		/// <summary>
		/// Visibility is done by detaching or reattaching the progress control as the item's
		/// content, so the status bar keeps the same item positions.
		/// </summary>
		public bool IndexProgressVisible {
			set {
				if (value) {
					if (this.indexProgressItem.Content == null) {
						this.indexProgressItem.Content = this.indexProgress;
					}
				} else {
					if (this.indexProgressItem.Content != null) {
						this.indexProgressItem.Content = null;
					}
				}
			}
		}

		/// <summary>
		/// Shared tab-change steps: reset the logic layer, reload search terms from the main edit,
		/// blank the email preview, maybe clear the selection, and scroll the list back to the
		/// left.
		/// </summary>
		void CommonTabChangeCalls() {
			ToLogic.CommonTabChangeCalls();
			ToLogic.SetupSearchTerms(this.MainSearchText, true);
			this.ClearEmailBrowser();
			ToLogic.MaybeClearSelectionOnTabChange();
			this.resultsPane.ListPaneHScroll.ScrollToLeftEnd();
		}

		public void OnChangeTab() {
			// stop highlighting in preview panes...
			this.previewPane.HTMLViewer.StopHighlighting();

			// Column header info and the last selected item are reset before the common tab-change
			// calls; the cell grid is reset last, after the new search terms are set up.
			ToLogic.UpdateHeaderPanelVisibility();
			ToLogic.SetListPaneColumnHeadersInfo();
			ToLogic.ResetLastSelectedItemNum();
			CommonTabChangeCalls();

			resultsPane.ListPane.ResetCellGrid();
		}

		public SearchTree FavoritesTree {
			get {
				return this.searchesPane.FavoritesTree;
			}
		}

		public SearchTree AllSearchesTree {
			get {
				return this.searchesPane.AllSearchesTree;
			}
		}

		public ResultsPane ResultsPane {
			get { return this.resultsPane; }
		}

		public string MainSearchText {
			get {
				return MainSearchEdit.mainSearchEdit.Text;
			}

			set {
				MainSearchEdit.mainSearchEdit.SetText(value);
			}
		}

		public ListPane ListPane {
			get { return this.resultsPane.ListPane; }
		}

		public ResultsAndPreviewGrid ResultsAndPreviewGrid {
			get { return this.resultsAndPreviewGrid; }
		}

		public int ListPaneWidth {
			get { return this.resultsAndPreviewGrid.ResultsPaneWidth; }
		}

		public int ListPaneHeight {
			get { return (int) this.ListPane.ActualHeight; }
		}

		/// <summary>
		/// LastChildFill is false so the banner docked right keeps its own size instead of
		/// stretching; the menu is docked left and takes its style from the toolbar menu resource.
		/// </summary>
		void CreateMainMenu() {
			this.mainMenuDock = new DockPanel();
			this.mainMenuDock.Margin = new Thickness(1);
			this.mainMenuDock.LastChildFill = false;
			DockPanel.SetDock(this.mainMenuDock, Dock.Top);
			this.topLevelDock.Children.Add(this.mainMenuDock);

			this.mainMenu = new Menu();
			this.mainMenu.SetResourceReference(StyleProperty, ToolBar.MenuStyleKey);
			this.mainMenu.Background = null;
			DockPanel.SetDock(this.mainMenu, Dock.Left);
			this.mainMenuDock.Children.Add(this.mainMenu);

			Menus.Initialize(this.mainMenu);
		}

		public void HandleCustomizeMenuBarClick(object sender,
												RoutedEventArgs args)
		{
			Window dialog = new CustomizeMenuBarDialog(this.mainMenu);
			Utils.X1ShowDialog(dialog);
		}

		/// <summary>
		/// The tooltip is created once and reused; it never opens in GENDOC mode. With no edit
		/// given it anchors to the main search edit, and any mouse move over the window closes it
		/// again (HandleMouseMove).
		/// </summary>
		public void ShowMustSearchHint(bool show, TextBox edit) {
			if (!show || this.searchInterfaceMode == SearchInterfaceMode.GENDOC) {
				if (this.mustSearchHint != null) {
					this.mustSearchHint.IsOpen = false;
				}
				return;
			}

			if (this.mustSearchHint == null) {
				this.mustSearchHint = new ToolTip();
				this.mustSearchHint.Content =
					ToLogic.GetTranslatedText("IDS_MUST_SEARCH_HINT");
				this.mustSearchHint.Placement = PlacementMode.Bottom;
				this.mustSearchHint.HorizontalOffset = 8;
				this.mustSearchHint.VerticalOffset = -1;
			}

			if (edit == null) {
				this.mustSearchHint.PlacementTarget = MainSearchEdit.mainSearchEdit;
			}
			else {
				this.mustSearchHint.PlacementTarget = edit;
			}
			this.mustSearchHint.IsOpen = true;
		}

		/// <summary>
		/// Before layout the actual widths can be small or zero, so the result may be 0 or
		/// negative; HandleTopLevelDockSizeChanged ignores such values.
		/// </summary>
		public double MaxSearchEditWidth() {
			return this.resultsAndPreviewColumn.ActualWidth -
				   this.searchToolbar.SearchLabel.ActualWidth - 40;
		}

		void HandleTopLevelDockSizeChanged(object sender,
										   SizeChangedEventArgs args)
		{
			// Clamps the main edit to the room available and grows it back toward the preferred
			// width. Example: max 300, preferred 225, current 180 gives min(225,300) = 225;
			// current 350 gives 300.
			if (args.WidthChanged) {
				double max = MaxSearchEditWidth();
				if (max > 0) {
					if (MainSearchEdit.mainSearchEdit.Width > max) {
						MainSearchEdit.mainSearchEdit.Width = max;
					}
					else if (MainSearchEdit.mainSearchEdit.Width
							 < this.mainSearchEditPreferredWidth)
					{
						MainSearchEdit.mainSearchEdit.Width = Math.Min(
							this.mainSearchEditPreferredWidth,
							max);
					}
				}
				args.Handled = true;
			}
		}

		/// <summary>
		/// Debounce: stopping and restarting pushes the deadline back on each key. Example with a
		/// 300 ms delay and keys 100 ms apart: the search runs 300 ms after the last key.
		/// </summary>
		public void SearchKeyPressed() {
			if (this.searchKeyTimer != null) {
				this.searchKeyTimer.Stop();
				this.searchKeyTimer.Start();
			} else {
				HandleSearchChanged();
			}
		}

		void SearchKeyTimerElapsed(object sender, EventArgs args) {
			HandleSearchChanged();
			// Stopping after the tick makes the timer fire once per burst of keys.
			this.searchKeyTimer.Stop();
		}

		public void HandleSearchChanged() {
			// Home pages are shown in every mode except STANDARD_REFINE. The idle flag passed to
			// DoPeriodicSearchUpdate starts true, and whatever it returns is ignored here.
			ToLogic.ShowSearchHomePages(
				this.searchInterfaceMode != SearchInterfaceMode.STANDARD_REFINE);

			ToLogic.SetSearchChanged(true);
			ToLogic.SetupSearchTerms(this.MainSearchText, false);
			this.previewPane.EnableUpdateTimer(true);
			this.AllSearchesTree.StartGuidedNavUpdateTimer();

			MainSearchEdit.mainSearchEdit.UpdateLayout();

			UpdateTitleBar();

			bool doIdle = true;
			ToLogic.DoPeriodicSearchUpdate(ref doIdle);
		}

		public void ClearMainSearchEdit() {
			// clearButtonPressed is true only while HandleClearButtonClick runs, so code reached
			// from that call can tell the clear came from the button.
			this.clearButtonPressed = true;
			ToLogic.HandleClearButtonClick();
			this.clearButtonPressed = false;
		}

		public void HandleASDClick(object sender,
								   System.Windows.Input.MouseEventArgs args)
		{
			string searchString = "";
			bool refining = false;
			// Nothing changes when the dialog returns false; otherwise its text replaces the main
			// search, a search runs, and the toolbar image brightness reflects whether the dialog
			// ended in refining mode.
			if (AdvancedSearchDialog.ShowAdvancedSearchDialog(-1,
															  this.MainSearchText,
															  ref searchString,
															  ref refining))
			{
				MainSearchText = searchString;
				HandleSearchChanged();
				this.searchToolbar.ASDImage.Bright = refining;
			}
		}

		/// <summary>
		/// Clearing this flag stops OnClosing from turning the close into a minimize-to-tray.
		/// </summary>
		public void DoFileExit() {
			this.canMinimizeToTrayOnClose = false;
			Close();
		}

		void InitLanguages() {
			ToLogic.InstallLanguagesIfNecessary();
			ToLogic.InitProductStrings();
			ToLogic.LoadTranslations();
			InitAllowLanguageChange();
			ToLogic.TranslateGlobals();
		}

		/// <summary>
		/// A saved value that parses as an integer is ignored and "en" is used; anything else is
		/// taken as the language id. Example: "de" selects "de", "7" selects "en".
		/// </summary>
		void InitAllowLanguageChange() {
			string defaultLanguageId = "en";
			string savedLangId = ToLogic.ReadIniString("General",
													   "Language",
													   defaultLanguageId);
			try {
				// this is just to test whether it's a number
				int num = Int32.Parse(savedLangId);
			}
			// it's a language ID (ISO 639-1, ISO 639-2, or ISO 639-3), not a number
			catch {
				defaultLanguageId = savedLangId;
			}

			SetActiveLanguageUI(defaultLanguageId, true);
		}

		/// <summary>
		/// Matching is case-insensitive and langNum is one-based, with 0 meaning not found.
		/// Example: names ["en","de"] and "DE" give langNum 2. With no match the method returns and
		/// the active language stays unchanged.
		/// </summary>
		public void SetActiveLanguageUI(string langId, bool startup) {
			int langNum = 0;
			for (int i = 0, c = ToLogic.GetLanguageNameCount(); i < c; i++) {
				if (langId.ToLowerInvariant() ==
						ToLogic.GetLanguageName(i).ToLowerInvariant())
				{
					langNum = i + 1;
					break;
				}
			}
			if (langNum == 0) {
				return;
			}

			ToLogic.SetActiveLanguage(langNum);
			ToLogic.SetActiveLanguageID(langId);

			// Controls are retranslated only after start-up; during start-up most of them do not
			// exist yet.
			if (!startup) {
				Retranslate();
				Menus.Retranslate();
				Actions.Retranslate();
				this.searchToolbar.Retranslate();
				this.resultsPane.Retranslate();
				this.previewPane.Retranslate();
				this.resultsAndPreviewGrid.Retranslate();
			}
		}

		void Retranslate() {
			if (this.mustSearchHint != null) {
				this.mustSearchHint.Content =
					ToLogic.GetTranslatedText("IDS_MUST_SEARCH_HINT");
			}

			this.searchesPane.Retranslate();

			// The hint text follows the gripper's current type so it keeps matching the pane's
			// visibility after a language change.
			if (this.searchTreeListPaneGripper.Type == GripperType.LeftRightHide) {
				this.searchTreeListPaneGripper.Hint =
					ToLogic.GetTranslatedText("IDS_SHOW_SEARCHES");
			}
			else if (this.searchTreeListPaneGripper.Type == GripperType.LeftRightShow) {
				this.searchTreeListPaneGripper.Hint =
					ToLogic.GetTranslatedText("IDS_HIDE_SEARCHES");
			}
		}

		/// <summary>
		/// Called with true from OnLoad; on later language changes globals are retranslated first
		/// and the search tabs and range drop-downs are rebuilt.
		/// </summary>
		public void TranslateDynamicContent(bool startup) {
			if (!startup) {	ToLogic.TranslateGlobals(); }
			ToLogic.ChooseAppropriateSearches(startup);
			if (!startup) {
				this.searchTabs.Rebuild();
				ToLogic.SetupColumnHeaderRangeDropDowns();
			}
		}

		void InitIconLists() {
			X1TreeView.InitIconLists();
			SelectSourceDialog.InitIconLists();
			FolderSelectionDialog.InitIconLists();
			FileScannerOptionsDialog.InitIconLists();
			LotusBrowseDialog.InitIconLists();
			LotusChooseDialog.InitIconLists();
			OptionsDialog.InitIconLists();
			SearchSessionDialog.InitIconLists();
		}

		/// <summary>
		/// Available local and server searches have to be set up before the tree is created and
		/// loaded; the two out flags come straight from LoadSavedSearchesTree.
		/// </summary>
		void SetupSavedSearchesTree(out bool searchesUpdated,
									out bool freshSearchesInstall)
		{
			ToLogic.SetupAllAvailableSearches();
			ToLogic.SetupAllAvailableServerSearches();
			ToLogic.CreateSavedSearchesTree(SearchTree.SEARCHES_TREE_HANDLE);
			ToLogic.LoadSavedSearchesTree(out searchesUpdated,
										  out freshSearchesInstall);
		}

		void SetupFavoritesTree(bool searchesUpdated, out bool freshFavoritesInstall) {
			ToLogic.CreateFavoritesTree(SearchTree.FAVORITES_TREE_HANDLE);
			ToLogic.LoadFavoritesTree(searchesUpdated, out freshFavoritesInstall);
		}

		public void HandleSelectionChange(bool userMotivated) {
			if (userMotivated) {
				int delayMS;
				// While Up or Down is held, the preview waits longer between updates. Example:
				// repeat rate 31 gives 1000/(27.5*31/31+2.5) = 33, plus 200 = 233; rate 0 gives
				// 400+200 = 600. Results are clamped to 233..1000, with 233 as the fallback if the
				// calculation throws.
				if (((byte) (Keyboard.GetKeyStates(Key.Up) & KeyStates.Down) > 0)
						|| ((byte) (Keyboard.GetKeyStates(Key.Down) & KeyStates.Down) > 0))
				{
					int repeatRate = ToLogic.GetKeyboardRepeatRate();
					try {
						delayMS = (int) Math.Truncate(1000 /
														(((27.5 * repeatRate)
														  / 31.0) + 2.5));
						delayMS = Math.Min(Math.Max(delayMS + 200, 233), 1000);
					} catch {
						delayMS = 233;
					}
				} else {
					// A plain click or other user selection updates the preview after only 10 ms.
					delayMS = 10;
				}
				this.previewPane.SetUpdateInterval(delayMS);
			} else {
				this.previewPane.EnableUpdateTimer(true);
			}

			TagsPane.NeedsUpdate();
		}

		public void MaybeCloseAndRestart() {
		}

		/// <summary>
		/// Starts an enumeration: iter is reset to 0 and the first key returned; callers then pass
		/// the same iter to GetNextCtrlShiftHotKey for each following key.
		/// </summary>
		public int BeginCtrlShiftHotKeyEnum(out int iter) {
			iter = 0;
			return GetNextCtrlShiftHotKey(ref iter);
		}

		public int GetNextCtrlShiftHotKey(ref int iter) {
			return Commands.GetNextCtrlShiftKey(ref iter);
		}

		public void UpdateRemoteSearchesNodes() {
			if (this.searchesPane != null) {
				this.searchesPane.UpdateTreeNodeEnabledStates();
			}
		}

		/// <summary>
		/// Lookup order: all-searches selection, favorites selection, then the favorites node whose
		/// Data equals the selected tab's data. Returns null if none match.
		/// </summary>
		public SearchTreeNode GetActiveSearchTreeNode() {
			SearchTreeNode node = (SearchTreeNode) AllSearchesTree.SelectedNode;
			if (node == null) {
				node = (SearchTreeNode) FavoritesTree.SelectedNode;
			}
			if (node == null) {
				SearchTab searchTab = this.searchTabs.SelectedTab;
				if (searchTab != null) {
					foreach (SearchTreeNode searchTreeNode in
								FavoritesTree.AllNodesList)
					{
						if (searchTab.Data.Equals(searchTreeNode.Data)) {
							node = searchTreeNode;
							break;
						}
					}
				}
			}
			return node;
		}

		/// <summary>
		/// Clears the tab selection, the tree selections, the title and the stored selection info
		/// in one step.
		/// </summary>
		public void ClearAllSearchSelections() {
			this.searchTabs.SetSelectedToolbarTab(null, false);
			ToLogic.ClearSearchesSelection();
			this.UpdateTitleBar();
			ToLogic.ClearCurrentSearchSelectionInfo();
		}

		/// <summary>
		/// The children are rebuilt so the banner always comes after the menu, whatever was there
		/// before.
		/// </summary>
		public void SetShowBanner(bool show) {
			this.mainMenuDock.Children.Clear();
			this.mainMenuDock.Children.Add(this.mainMenu);
			if (show) {
				this.mainMenuDock.Children.Add(this.logoImage);
			}
		}

		/// <summary>
		/// The setter applies the value to the HTML viewer at once; the getter only returns the
		/// field.
		/// </summary>
		public bool AllowEmailImages {
			get { return this.allowEmailImages; }
			set {
				this.allowEmailImages = value;
				this.previewPane.HTMLViewer.AllowDownloads = this.allowEmailImages;
			}
		}

		/// <summary>
		/// Nestable: only the outermost enter saves the current directory and only the matching
		/// outermost leave restores it. DuringIdle does nothing while the depth is above 0, and a
		/// leave at depth 0 is ignored.
		/// </summary>
		public void EnterUnsafeCWDSection() {
			if (this.unsafeCWDDepth == 0) {
				this.savedCWD = Environment.CurrentDirectory;
			}
			++this.unsafeCWDDepth;
		}

		public void LeaveUnsafeCWDSection() {
			if (this.unsafeCWDDepth > 0) {
				--this.unsafeCWDDepth;
				if (this.unsafeCWDDepth == 0) {
					Environment.CurrentDirectory = this.savedCWD;
				}
			}
		}

		public bool IsMainSearchComboRefining() {
			// Refining is inferred from the edit's background: anything other than the default
			// WindowBrush counts, which ResetSearchBoxColors undoes.
			return MainSearchEdit.mainSearchEdit.Background != SystemColors.WindowBrush;
		}

		public void AdjustControlLocations() {
		}

		public void UpdateActionsAndRightClickMenus() {
		}

		/// <summary>
		/// Only sets a flag; the next DuringIdle pass runs the federator search and clears it.
		/// </summary>
		public void PostAutoSearchMessage() {
			this.federatorSearchOnNextIdle = true;
		}

		public void DisplayErrorMsg(string msg,
									bool inEmailBrowser)
		{
			// The error is rendered as HTML and shown in either the email browser or the file
			// viewer; any exception from showing it is swallowed.
			string html = ToLogic.GenerateErrorHTML(msg);
			try {
				if (inEmailBrowser) {
					this.previewPane.HTMLViewer.Navigate(html, true);
				} else {
					this.fileViewer.ShowFile(html);
				}
			} catch {}
		}

		/// <summary>
		/// Shows the window, restores the taskbar icon in tray mode, un-minimizes, and puts focus
		/// in the main search edit.
		/// </summary>
		public void RestoreFromTray() {
			this.Show();
			if (ToLogic.ShouldMinimizeToSysTray()) {
				ToLogic.ShowTaskbarIcon(true, 0);
			}
			if (this.WindowState == WindowState.Minimized) {
				this.WindowState = WindowState.Normal;
			}
			MainSearchEdit.mainSearchEdit.Focus();
		}

		// forced crash operations!!! ...

		void HandleForcedCrashes() {
			// 0 means no request. The flag is reset before acting so each request fires once: 1
			// throws a managed exception, 5 calls CrashNow, and any other value v sends event v-1
			// (for example 3 sends 2).
			if (this.crashOnNextIdle == 0) {
				return;
			} else if (this.crashOnNextIdle == 1) {
				this.crashOnNextIdle = 0;
				throw new Exception("FORCED CRASH: UI Main Thread (NON CRASH)");
			} else if (this.crashOnNextIdle == 5) {
				this.crashOnNextIdle = 0;
				ToLogic.CrashNow();
			} else {
				int which = this.crashOnNextIdle - 1;
				this.crashOnNextIdle = 0;
				ToLogic.SendCrashServiceEvent(which);
			}
		}

		////////////////////////////////////////////////////////////////

		public void DuringIdle(object sender, EventArgs e) {
			// The re-entrancy guard keeps a nested dispatcher loop from running a second pass
			// inside this one; passes are also skipped inside an unsafe current-directory section.
			if (this.inDuringIdle) {
				return;
			}
			if (this.unsafeCWDDepth > 0) {
				return;
			}

			++this.idleCount;
			this.inDuringIdle = true;
			try {
				if (App.appIsClosing) {
					return;
				}

				// The very first pass only prepares the logic layer for normal running and
				// returns, so first-idle work starts on the second pass.
				if (!App.appIsRunning) {
					ToLogic.PrepareForNormalRun(this.interopHelper.Handle);
					App.appIsRunning = true;
					return;
				}

				bool idleTimerSlowdown = true;
				int idleTimePoints = 0;
				// Each checkpoint stores elapsed milliseconds; at the end of the pass, the gaps
				// between neighbouring checkpoints are reported when the pass runs long.
				this.idleTimes[idleTimePoints++] = PerfLog.ElapsedMS;

				// this needs to be outside the "firstidle" stuff below
				// because it depends on the main window being "movable"
				// (which doesn't happen until it's raised)
				if (RestoreTagsDialog.Idle()) {
					this.idleTimer.Interval = TimeSpan.FromMilliseconds(1.0);
					return;
				}

				this.idleTimes[idleTimePoints++] = PerfLog.ElapsedMS;

				if (this.firstIdle) {
					ToLogic.LogStartupTime("beginidle", false);

					this.lastIdleTime = DateTime.Now;
				} else if (PerfLog.Enabled)	{
					DateTime now = DateTime.Now;
					if ((now - this.lastIdleTime).TotalSeconds > 1.0) {
						PerfLog.LogEvent(PerfEvents.NO_IDLE,
									 "Excessive time between idles: " +
									 (now - this.lastIdleTime).TotalSeconds +
									 " seconds");
					}
					this.lastIdleTime = now;
				}

				/// FORCED CRASH OPERATIONS...
				HandleForcedCrashes();

				this.idleTimes[idleTimePoints++] = PerfLog.ElapsedMS;

				// Consumes the request left by PostAutoSearchMessage.
				if (this.federatorSearchOnNextIdle) {
					ToLogic.HandleFederatorSearchButtonClick();
					this.federatorSearchOnNextIdle = false;
				}
				this.idleTimes[idleTimePoints++] = PerfLog.ElapsedMS;

				DateTime currentTime = DateTime.Now;
				// Throttled to once a second: the next deadline is set before the checks, so they
				// run at most once per 1000 ms.
				if (currentTime > this.timeNextSetting) {
					this.timeNextSetting = currentTime +
										   TimeSpan.FromMilliseconds(1000.0);
					ToLogic.DetectRegionalSettingsChange();
					ToLogic.HandleFederatorPluginFailures();
					ToLogic.UpdatePluginScanners();
					ToLogic.DoForegroundAndIconicChecks(
						Win32.GetForegroundWindow().Equals(
							this.interopHelper.Handle));
				}
				this.idleTimes[idleTimePoints++] = PerfLog.ElapsedMS;

				// Starts true, so the first pass refreshes the headers; the flag is cleared even
				// when no panel is visible.
				if (this.columnHeadersNeedRefresh) {
					if (ColumnHeaderPanel.visiblePanel != null) {
						ColumnHeaderPanel.visiblePanel.RefreshHeaders();
						ColumnHeaderPanel.visiblePanel.FixRangeDropDowns();
					}

					this.columnHeadersNeedRefresh = false;
				}
				this.idleTimes[idleTimePoints++] = PerfLog.ElapsedMS;

				ToLogic.EnsureLoaded();

				this.idleTimes[idleTimePoints++] = PerfLog.ElapsedMS;

				////////////////////////
				// SERVICE idle stuff...
				MainSearchEdit.mainSearchEdit.Update();
				ToLogic.DoPeriodicSearchUpdate(ref idleTimerSlowdown);

				this.idleTimes[idleTimePoints++] = PerfLog.ElapsedMS;

				this.indexProgress.Update();
				FederatorStatus.Update();

				this.idleTimes[idleTimePoints++] = PerfLog.ElapsedMS;

				this.resultsPane.StatusPane.Idle();

				this.idleTimes[idleTimePoints++] = PerfLog.ElapsedMS;

				this.resultsPane.ListPane.Idle();

				this.idleTimes[idleTimePoints++] = PerfLog.ElapsedMS;

				// At most one focus request is served per pass, in this priority order; the others
				// stay set and are served on later passes.
				if (this.setFocusToListPane) {
					this.resultsPane.SetFocusToListPane();
					this.setFocusToListPane = false;
				} else if (this.setFocusToFavoritesTree) {
					this.searchesPane.SetFocusToFavoritesTree();
					this.setFocusToFavoritesTree = false;
				} else if (this.setFocusToPreviewPane) {
					this.previewPane.SetFocus();
					this.setFocusToPreviewPane = false;
				} else if (this.setFocusToMainSearchEdit) {
					MainSearchEdit.mainSearchEdit.Focus();
					this.setFocusToMainSearchEdit = false;
				}

				this.idleTimes[idleTimePoints++] = PerfLog.ElapsedMS;

				// Only now does the registry get the real window handle, in place of the zero set
				// during construction.
				if (this.firstIdle) {
					ToLogic.SetMainWindowHandleInRegistry(
						this.interopHelper.Handle);
					ToLogic.SetApplicationWindowHandleInRegistry(
						this.interopHelper.Handle);
					ToLogic.SignalX1Systray();

					if (ToLogic.ParamOpenSaveSearch()) {
						ToLogic.HandleSavedSearchExecute();
					}

					if (ToLogic.ParamDeskbandHelp()) {
						DeskbandHelpDialog.MaybeShow();
					} else if (ToLogic.ParamDeskbandSearch()
							   || ToLogic.ParamMsSearch())
					{
						ToLogic.HandleDeskbandStartupParams();
					}

					// Search usage logging and its one-second timer start only when the app was
					// not launched by a deskband or MS search parameter.
					if (!ToLogic.ParamDeskbandSearch()
						&& !ToLogic.ParamMsSearch())
					{
						ToLogic.StartAnonUsageStatLogSearchLogging(this.MainSearchText);
						this.searchUsageLogTimer.IsEnabled = true;
					}
				}

				this.idleTimes[idleTimePoints++] = PerfLog.ElapsedMS;

				this.searchesPane.Update();
				this.searchTabs.Update();
				TagsPane.Update(ref idleTimerSlowdown);

				this.idleTimes[idleTimePoints++] = PerfLog.ElapsedMS;

				this.previewPane.HTMLViewer.Idle(ref idleTimerSlowdown);
				this.fileViewer.Idle(ref idleTimerSlowdown);

				this.idleTimes[idleTimePoints++] = PerfLog.ElapsedMS;

				// If the trial has expired on the first pass and the registration code did not
				// change, the window closes for good; otherwise the logic layer's idle work runs
				// and sets the next timer interval.
				if (this.firstIdle
					&& ToLogic.MaybeShowTrialExpired()
					&& !this.regcodeChanged)
				{
					this.canMinimizeToTrayOnClose = false;
					Close();
				} else {
					ToLogic.DuringIdle(ref idleTimerSlowdown);

					// Any step that cleared idleTimerSlowdown asks for another pass almost at once
					// (1 ms); otherwise passes slow to 100 ms.
					if (!idleTimerSlowdown) {
						this.idleTimer.Interval = TimeSpan.FromMilliseconds(1.0);
					} else {
						this.idleTimer.Interval = TimeSpan.FromMilliseconds(100.0);
					}
				}

				this.idleTimes[idleTimePoints++] = PerfLog.ElapsedMS;

				if (this.firstIdle) {
					ToLogic.MaybeShowLotusScannerPausedMsg();
				}

				if (this.firstIdle) {
					AuditLog.MaybeAutoStart();
				}

				if (this.firstIdle) {
					ToLogic.LogStartupTime("endidle", true);
				}

				this.idleTimes[idleTimePoints++] = PerfLog.ElapsedMS;
				
				if (this.firstIdle) {
					if (ToLogic.OptionsGetVersionCheck(1)) { // VERSION_CHECK_ONLY
						X1Updater.RunTrueUpdateClient("", true, true);
					}

					if (ToLogic.IsFirstRun()) {
						// turn on deskband (all supported OS's)
						OperatingSystem os = Environment.OSVersion;
						if (os.Platform == PlatformID.Win32NT
								&& os.Version.Major >= 6)
						{
							DeskbandControls.SetDeskbandVisibility(true);
						}
					}
				}

				this.idleTimes[idleTimePoints++] = PerfLog.ElapsedMS;

				// Cleared only here, so an early return above keeps the first-idle work pending
				// for the next pass.
				this.firstIdle = false;

				// A registration change waits until no modal dialog is up, then tells the user,
				// marks the app for restart and closes; restartApp also stops OnClosing from
				// minimizing to the tray.
				if (this.regcodeChanged && !Utils.IsAnyModalUp()) {
					Utils.X1MessageDlg(
						ToLogic.GetTranslatedText("RestartRequired"),
						ToLogic.GetTranslatedText("IDS_3002"),
						Utils.MB_OK);
					this.restartApp = true;
					Close();
				}

				this.idleTimes[idleTimePoints++] = PerfLog.ElapsedMS;

				if (PerfLog.Enabled) {
					DateTime now = DateTime.Now;
					// Checked against the start of this pass; each gap over 10 ms is appended as
					// "index:ms", where index i covers checkpoints i-1 to i. Example: "3:45" means
					// 45 ms between the second and third checkpoints after the first.
					if ((now - this.lastIdleTime).TotalSeconds > 1.0) {
						string evtdesc =
							"Excessive time during idle: " +
							(now - this.lastIdleTime).TotalSeconds +
							" sec ";
						for (int i = 1; i < idleTimePoints; i++) {
							long val = this.idleTimes[i] - this.idleTimes[i - 1];
							if (val > 10) {
								evtdesc += String.Format("{0}:{1} ", i, val);
							}
						}
						PerfLog.LogEvent(PerfEvents.NO_IDLE, evtdesc);
					}
					this.lastIdleTime = now;
				}
			}
			finally {
				// Always released, including on the early returns, so later passes can run.
				this.inDuringIdle = false;
			}
		}

		/// <summary>
		/// Debounce: each call restarts the one-second timer, so AuditLog.NewSearch sees the search
		/// text only after a second without further calls.
		/// </summary>
		public void DelayedAuditLog() {
			if (this.auditLogTimer == null) {
				this.auditLogTimer = new DispatcherTimer();
				this.auditLogTimer.IsEnabled = false;
				this.auditLogTimer.Interval = TimeSpan.FromSeconds(1.0);
				this.auditLogTimer.Tick += this.HandleAuditLogTimer;
			}
			this.auditLogTimer.Start();
		}

		void HandleAuditLogTimer(object sender, EventArgs args) {
			this.auditLogTimer.Stop();
			AuditLog.NewSearch(this.MainSearchText);
		}

		/// <summary>
		/// Re-shows the taskbar icon on each tick and stops once the attempt count drops to 0; with
		/// 10 attempts at 100 ms that is about one second.
		/// </summary>
		void HandleRestoreFromTrayTimer(object Sender, EventArgs args) {
			ToLogic.ShowTaskbarIcon(true, 0);
			if ((this.restoreFromTrayAttempts =
				 this.restoreFromTrayAttempts - 1) <= 0)
			{
				this.restoreFromTrayTimer.Stop();
			}
		}

		void HandleSearchUsageLogTimer(object Sender, EventArgs args) {
			ToLogic.LogSearch(this.MainSearchText);
		}

		protected override void OnActivated(EventArgs e) {
			base.OnActivated(e);

			// Activation puts the process priority back to Normal.
			Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.Normal;
		}

		protected override void OnStateChanged(EventArgs e) {
			base.OnStateChanged(e);
			// RestoreBounds holds the normal-state bounds while maximized or minimized, so
			// SaveState can store the size the window will restore to.
			if (this.WindowState != WindowState.Normal) {
				this.lastRestoreBounds = this.RestoreBounds;
			}
			// In tray mode, returning to Normal restores the window and starts ten follow-up ticks
			// that re-show the taskbar icon; minimizing hides the icon, passing the window handle.
			if (this.WindowState == WindowState.Normal
					&& ToLogic.ShouldMinimizeToSysTray()
					&& ToLogic.GetStringFromReg("IconInSystemTray", "No") == "Yes")
			{
				RestoreFromTray();
				this.restoreFromTrayAttempts = 10;
				this.restoreFromTrayTimer.Start();
			}
			if (this.WindowState == WindowState.Minimized
					&& ToLogic.ShouldMinimizeToSysTray()
					&& ToLogic.GetStringFromReg("IconInSystemTray", "No") == "Yes")
			{
				ToLogic.ShowTaskbarIcon(false,
										new WindowInteropHelper(this).Handle.ToInt32());
			}
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e) {
			try {
				base.OnClosing(e);
				if (!App.connectedToDLL) {
					return;
				}
				// Close becomes minimize-to-tray unless exiting was asked for (DoFileExit),
				// Windows is shutting down, a restart is pending, or the tray icon setting is off;
				// any exception here is swallowed.
				if (this.canMinimizeToTrayOnClose
						&& !this.windowsIsShuttingDown
						&& !this.restartApp
						&& ToLogic.GetStringFromReg("IconInSystemTray", "No") == "Yes")
				{
					MinimizeAlertDialog.MaybeShow();
					this.WindowState = WindowState.Minimized;
					e.Cancel = true;
				}
			} catch {}
		}

		protected override void OnClosed(EventArgs e) {
			try {

				base.OnClosed(e);
				if (!App.connectedToDLL) { return; }

				// Teardown order: stop background operations and scanners, mark the app as
				// closing, save window and search state, release trees, hot keys and the mutex,
				// wait for scanners, then free searches and shut down logging and the service.
				// Exceptions are swallowed so the remaining steps are simply skipped.
				AuditLog.Stop(false);

				ToLogic.WaitForLotusPSAOperations();
				ToLogic.StopAllPluginScanners();

				if (this.fileViewer != null) {
					this.fileViewer.ClearIfHeldOpen();
				}

				DALLATIX.ListPane.listPane.Cleanup();

				ToLogic.CreateX1IsClosingMutex();

				// The tray process is killed only when the tray icon setting is off and the close
				// is not for standby.
				if (ToLogic.GetStringFromReg("IconInSystemTray", "No") != "Yes"
						&& !this.closingForStandby)
				{
					ToLogic.KillX1Systray(this.windowsIsShuttingDown);
				}

				ToLogic.SetX1IsClosing();

				// Setting this makes every later DuringIdle call return immediately, so no idle
				// pass can run against objects being torn down.
				this.inDuringIdle = true;

				SaveState(false);

				ToLogic.HideTestsDialog(false);
				ToLogic.BackupSearchStates();
				ToLogic.SaveSearchesTree();
				ToLogic.DestroySavedSearchesTree();
				ToLogic.SaveFavoritesTree();
				ToLogic.DestroyFavoritesTree();
				ToLogic.SaveFederationManager();

				ToLogic.SetMainWindowHandleInRegistry(IntPtr.Zero);
				ToLogic.SetApplicationWindowHandleInRegistry(IntPtr.Zero);

				ToLogic.EnableGroupPolicyTimer(false);
				ToLogic.EnableScanPriorityTimer(false);

				ToLogic.FreeHotKeyList();

				ToLogic.DestroyX1IsClosingMutex();

				ToLogic.WaitForPluginScannersToStop();

				if (this.fileViewer != null) {
					this.fileViewer.SaveStellentSettings();
				}

				ToLogic.MaybeCreateShutdownBlockReason();

				ToLogic.TerminateTextExtractor();

				if (this.previewPane != null) {
					this.previewPane.HTMLViewer.StopHighlighting();
				}

				ToLogic.FreeAllAvailableLocalSearches();
				ToLogic.FreeAllAvailableServerSearches();
				ToLogic.ClearImposedSearches();
				ToLogic.FreeTabs();
				ToLogic.Cleanup();
				ToLogic.LogCurrentIndexCounts();
				if (this.interopHelper != null) {
					ToLogic.UnregisterUIWithService(this.interopHelper.Handle);
				}

				ToLogic.CleanUpCOMObjectsForShutdown();
				ToLogic.SendQuitToX1Service();
				ToLogic.MaybeDestroyShutdownBlockReason();
				ToLogic.ShutdownAnonUsageStatLog();
				ToLogic.EndLogSession();
			} catch {}
		}

		public int IdleCount {
			get { return this.idleCount; }
		}

		public bool InIdle {
			get { return this.inDuringIdle; }
		}

		/// <summary>
		/// Private message ids offset from WM_USER; they have to match what the sending side uses
		/// for MessageProc to recognize them.
		/// </summary>
		private const int WM_USER = 0x0400;
		private const int WM_ICONMESSAGE = WM_USER + 1;
		private const int WM_OPENSAVEDSEARCH = WM_USER + 500;
		private const int WM_REMOTE_SEARCH = WM_USER + 519;
		private const int WM_REMOTE_SEARCHW = WM_USER + 526;

		private const int WM_COPYDATA = 0x004A;
		private const int WM_POWERBROADCAST = 0x0218;
		private const int WM_MOUSEWHEEL = 0x020A;
		private const int WM_KEYDOWN = 0x0100;
		private const int WM_KEYUP = 0x0101;
		private const int VK_ESCAPE = 27;

		// child controls
		private DockPanel mainMenuDock;
		private DockPanel topLevelDock;
		private SearchesPane searchesPane;
		private StatusBar statusBar;
		private ResultsPane resultsPane;

		private SolidColorBrush tabEdgeBrush;

		private ColumnDefinition searchesColumn;

		private IndexProgress indexProgress;
		private StatusBarItem indexProgressItem;

		private TextBlock statusBarTextBlock;

		/// <summary>
		/// Set by SetStatusBarText from the character after '$'; HandleStatusBarLeftMouseUp picks
		/// the options dialog from it.
		/// </summary>
		private char statusBarHyperLinkKey;

		// idle stuff...
		private bool inDuringIdle;
		// for periodic stuff...
		public DispatcherTimer idleTimer;

		/// <summary>
		/// Created in OnLoad, so these timers are null until the window has loaded.
		/// </summary>
		private DispatcherTimer restoreFromTrayTimer;
		private DispatcherTimer searchUsageLogTimer;
		private DispatcherTimer auditLogTimer;
		/// <summary>
		/// Counts remaining restore-from-tray ticks; set to 10 by OnStateChanged and decremented on
		/// each tick.
		/// </summary>
		private int restoreFromTrayAttempts;

		private Banner logoImage;

		private bool closingForStandby;
		private bool windowsIsShuttingDown;
		private bool restartApp;

		/// <summary>
		/// True until the end of the first full DuringIdle pass; it gates the one-time start-up
		/// work done there.
		/// </summary>
		public bool firstIdle = true;
		/// <summary>
		/// When set, DuringIdle shows a restart-required message, sets restartApp and closes, and
		/// the trial-expired close is skipped.
		/// </summary>
		public bool regcodeChanged;
		/// <summary>
		/// Cleared by DoFileExit and the trial-expired path so OnClosing actually closes.
		/// </summary>
		public bool canMinimizeToTrayOnClose = true;

		private WindowInteropHelper interopHelper;

		// BELDAFEN window messages
		private int WM_X1_QUEUED_EVENT;
		private int WM_X1_DESKBAND;
		private int WM_X1_ACTIVATE;
		private int WM_DOWNLOADNEW;
		private int WM_CLOSE_X1;

		private ToolTip mustSearchHint;

		private Gripper searchTreeListPaneGripper;

		private ResultsAndPreviewGrid resultsAndPreviewGrid;
		private ColumnDefinition resultsAndPreviewColumn;

		// preview pane related...
		private bool allowEmailImages;

		/// <summary>
		/// Normal-state bounds kept while the window is maximized or minimized, for SaveState.
		/// </summary>
		private Rect lastRestoreBounds;
		/// <summary>
		/// Set by LoadState for a saved maximized state and applied in OnLoad.
		/// </summary>
		private bool maximizeOnLoad;

		/// <summary>
		/// The width the main search edit returns to when space allows; saved and loaded through
		/// the ini.
		/// </summary>
		public int mainSearchEditPreferredWidth;

		/// <summary>
		/// Deadline for the once-per-second checks in DuringIdle.
		/// </summary>
		private DateTime timeNextSetting;

		private string savedCWD;
		/// <summary>
		/// Nesting depth of unsafe current-directory sections; savedCWD is valid only while it is
		/// above 0.
		/// </summary>
		private int unsafeCWDDepth;

		/// <summary>
		/// Set by PostAutoSearchMessage and cleared by DuringIdle after running the federator
		/// search.
		/// </summary>
		private bool federatorSearchOnNextIdle;

		public Grid everythingElseGrid;

		private DispatcherTimer searchKeyTimer;

		// idle count test status...

		private DateTime lastIdleTime;

		/// <summary>
		/// Incremented on every DuringIdle call that gets past the guards, exposed as IdleCount.
		/// </summary>
		private int idleCount;

		private long[] idleTimes;

		/// <summary>
		/// Request for DuringIdle to refresh the visible column headers and their range drop-downs.
		/// </summary>
		public bool columnHeadersNeedRefresh = true;
		public bool allowSaveSearch;

		public Menu mainMenu;
		public PSAToolbar actionsToolbar;

		// mode changing...
		public SearchToolbar searchToolbar;

		public System.Windows.Media.SolidColorBrush columnHeaderBrush;
		public System.Windows.Media.SolidColorBrush controlBrush;

		public System.Windows.Media.SolidColorBrush sarBrush;
		public System.Windows.Media.SolidColorBrush editBackgroundBrush;

		public System.Windows.Media.LinearGradientBrush gradientBrush;

		public PreviewPane previewPane;
		public FileViewer fileViewer;

		public System.Windows.Media.SolidColorBrush panelBorderBrush;

		public SearchBar searchTabs;

		/// <summary>
		/// One-shot focus requests served by DuringIdle, one per pass, in declaration order of
		/// priority.
		/// </summary>
		public bool setFocusToListPane;
		public bool setFocusToFavoritesTree;
		public bool setFocusToPreviewPane;
		public bool setFocusToMainSearchEdit;

		public bool searchInterfaceSearched;

		public bool currentSearchMainSplitterCollapsed;

		public bool clearButtonPressed;

		public SearchInterfaceMode searchInterfaceMode;
		/// <summary>
		/// Forced-crash request read and reset by HandleForcedCrashes on the next idle pass; 0
		/// means none.
		/// </summary>
		public int crashOnNextIdle;
	}
}
