/*
 * Builds the searches side pane as a three-row grid: tags, favorites and all searches, each a
 * collapsible SearchesPanePanel. Row heights and minimized states are restored from stored
 * settings at construction. They are written back by SaveLayoutState after each splitter drag or
 * min/max click. The single pane is kept in a static field so any panel can reach SaveLayoutState.
 * Each panel's min/max image is placed in the same grid cell as the panel rather than inside it,
 * so it sits over the header strip. Transparent splitters over the headers let the header be
 * dragged to resize rows.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;


namespace DALLATIX {
	internal class SearchesPane: System.Windows.Controls.Border {
		public SearchesPane() {
			// The static field is set before any child is built, so constructing a second pane
			// throws.
			if (searchesPane != null) {
				throw new Exception("Attempt to create more than one searches pane");
			}
			searchesPane = this;
			BorderThickness = new Thickness(4, 4, 0, 4);
			
			// This is window in the windows app to which we should match our colors
			BorderBrush = App.MainForm.controlBrush;
			Background = App.MainForm.controlBrush;
			
			grid = new Grid();
			Child = grid;

			// the tags panel
			tagsRow = new RowDefinition();
			if (Tags.Enabled) {
				tagsRow.Height = new GridLength(ToLogic.ReadIniInteger("General", "TagsPanelHeight", DEFAULT_TAGS_HEIGHT));
				tagsRow.MinHeight = MIN_PANEL_HEIGHT;
			} else {
				// The tags row is still added, at zero height, so favorites and all searches stay
				// at rows 1 and 2 whether or not tags exist.
				tagsRow.MinHeight = tagsRow.MaxHeight = 0;
				tagsRow.Height = new GridLength(0);
			}
			grid.RowDefinitions.Add(tagsRow);

			// the favorites panel
			favoritesRow = new RowDefinition();
			favoritesRow.Height = new GridLength(ToLogic.ReadIniInteger("General", "SearchesPaneTopSectionHeight", DEFAULT_FAVORITES_HEIGHT));
			favoritesRow.MinHeight = MIN_PANEL_HEIGHT;
			grid.RowDefinitions.Add(favoritesRow);

			// all searches panel
			allSearchesRow = new RowDefinition();
			// With no explicit Height this row keeps WPF's default star sizing, so it takes
			// whatever height the two rows above leave.
			allSearchesRow.MinHeight = MIN_PANEL_HEIGHT;
			grid.RowDefinitions.Add(allSearchesRow);

			// tags tree and apply button
			if (Tags.Enabled) {
				tagsTree = new TagsPane();
				tagsPanel = new SearchesPanePanel("Tags", tagsTree, tagsRow);
				Grid.SetRow(tagsPanel, 0);
				grid.Children.Add(tagsPanel);
				// The button shares row 0 with the panel and aligns itself to the top-right of
				// that cell, over the panel's header.
				Grid.SetRow(tagsPanel.MinMaxButton, 0);
				grid.Children.Add(tagsPanel.MinMaxButton);
				
				// tags apply button
				applyTagsButton = new X1Button(Commands.ApplyTags);
				applyTagsButton.HorizontalAlignment = HorizontalAlignment.Center;
				applyTagsButton.VerticalAlignment = VerticalAlignment.Top;
				applyTagsButton.IsEnabled = true;
				applyTagsButton.ToolTip = ToLogic.GetTranslatedText("TDesktopMainForm.ApplyTagsTooltip"); ;
				Grid.SetRow(applyTagsButton, 0);
				grid.Children.Add(applyTagsButton);
			}

			// favorites tree
			favoritesTree = new SearchTree(SearchTree.FAVORITES_TREE_HANDLE);
			favoritesPanel = new SearchesPanePanel(
				ToLogic.GetTranslatedText("TDesktopMainForm.dxBarStatic1"),
				favoritesTree,
				favoritesRow);
			Grid.SetRow(favoritesPanel, 1);
			grid.Children.Add(favoritesPanel);

			// top grid splitter
			GridSplitter splitter;
			// A top-aligned splitter in row 1 resizes rows 0 and 1. Without tags there is nothing
			// above favorites to trade height with, so none is made.
			if (Tags.Enabled) {
				splitter = new GridSplitter();
				// The transparent splitter covers the header strip, so the header serves as the
				// drag handle.
				splitter.Height = PANEL_HEADER_HEIGHT;
				splitter.Background = Brushes.Transparent;
				splitter.HorizontalAlignment = HorizontalAlignment.Stretch;
				splitter.VerticalAlignment = VerticalAlignment.Top;
				splitter.DragStarted += new System.Windows.Controls.Primitives.DragStartedEventHandler(HandleFavoritesDragStart);
				splitter.DragCompleted += new System.Windows.Controls.Primitives.DragCompletedEventHandler(HandleDragCompleted);
				Grid.SetRow(splitter, 1);
				grid.Children.Add(splitter);
			}

			// Adding the button after the splitter puts it above the splitter, so clicks on the
			// image reach the button instead of starting a drag.
			Grid.SetRow(favoritesPanel.MinMaxButton, 1);
			grid.Children.Add(favoritesPanel.MinMaxButton);
			
			// all searches tree
			searchesTree = new SearchTree(SearchTree.SEARCHES_TREE_HANDLE);
			allSearchesPanel = new SearchesPanePanel(
				ToLogic.GetTranslatedText("TDesktopMainForm.dxBarStatic2"),
				searchesTree,
				allSearchesRow);
			Grid.SetRow(allSearchesPanel, 2);
			grid.Children.Add(allSearchesPanel);
			
			// bottom grid splitter
			splitter = new GridSplitter();
			splitter.Height = PANEL_HEADER_HEIGHT;
			splitter.Background = Brushes.Transparent;
			splitter.HorizontalAlignment = HorizontalAlignment.Stretch;
			splitter.VerticalAlignment = VerticalAlignment.Top;
			splitter.DragStarted += new System.Windows.Controls.Primitives.DragStartedEventHandler(HandleAllSearchesDragStart);
			splitter.DragCompleted += new System.Windows.Controls.Primitives.DragCompletedEventHandler(HandleDragCompleted);
			Grid.SetRow(splitter, 2);
			grid.Children.Add(splitter);
			
			Grid.SetRow(allSearchesPanel.MinMaxButton, 2);
			grid.Children.Add(allSearchesPanel.MinMaxButton);

			// now restore all the min/max states
			if (Tags.Enabled && ToLogic.ReadIniBool("General", "TagsPanelMinimized", false)) {
				tagsPanel.Minimize();
			}
			if (ToLogic.ReadIniBool("General", "FavoritesPanelMinimized", false)) {
				favoritesPanel.Minimize();
			}
			if (ToLogic.ReadIniBool("General", "AllSearchesPanelMinimized", false)) {
				allSearchesPanel.Minimize();
			}
		}

		private void HandleFavoritesDragStart(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs args) {
			// Caps the tags row while the top splitter drags, so favorites cannot be squeezed out.
			// Example: ActualHeight 600 and favorites 140 give 600-44-140+24-11 = 429. The handler
			// runs only when tags are enabled, because only then does its splitter exist.
			if (!tagsPanel.Minimized) {
				// 44 is height of two HSVT panel header heights
				tagsRow.MaxHeight = ActualHeight - 44 - favoritesRow.Height.Value + MIN_PANEL_HEIGHT - 11;
			}
		}

		private void HandleAllSearchesDragStart(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs args) {
			// Same cap for the bottom splitter, applied to favorites. With tags disabled tagsRow
			// is 0, so 600 gives 600-44-0+24-11 = 569.
			if (!favoritesPanel.Minimized) {
				// 44 is height of two HSVT panel header heights
				favoritesRow.MaxHeight = ActualHeight - 44 - tagsRow.Height.Value + MIN_PANEL_HEIGHT - 11;
			}
		}

		/// <summary>
		/// Shared by both splitters, so every finished drag persists the layout.
		/// </summary>
		private void HandleDragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs args) {
			SaveLayoutState();
		}

		/// <summary>
		/// Heights come from UnminimizedHeight, so a minimized panel saves its pre-minimize height
		/// rather than the header-only 23. The all-searches height is not stored because its row
		/// fills the remainder.
		/// </summary>
		public void SaveLayoutState() {
			if (Tags.Enabled) {
				ToLogic.WriteIniBool("General", "TagsPanelMinimized", tagsPanel.Minimized);
				ToLogic.WriteIniInteger("General", "TagsPanelHeight", tagsPanel.UnminimizedHeight);
			}
			ToLogic.WriteIniBool("General", "FavoritesPanelMinimized", favoritesPanel.Minimized);
			ToLogic.WriteIniInteger("General", "SearchesPaneTopSectionHeight", favoritesPanel.UnminimizedHeight);
			ToLogic.WriteIniBool("General", "AllSearchesPanelMinimized", allSearchesPanel.Minimized);
		}

		public void Retranslate() {
			favoritesPanel.Title = ToLogic.GetTranslatedText("TDesktopMainForm.dxBarStatic1");
			allSearchesPanel.Title = ToLogic.GetTranslatedText("TDesktopMainForm.dxBarStatic2");
		}

		public void UpdateTreeNodeEnabledStates() {
			favoritesTree.UpdateEnabledStates();
			searchesTree.UpdateEnabledStates();
		}

		public void SetFocusToFavoritesTree() {
			favoritesTree.Focus();
		}

		public void Update() {
			favoritesTree.Update();
			searchesTree.Update();
		}

		public SearchTree FavoritesTree {
			get { return favoritesTree; }
		}

		public SearchTree AllSearchesTree {
			get { return searchesTree; }
		}

		/// <summary>
		/// Used for both the panel header strip and the splitter that covers it.
		/// </summary>
		public const int PANEL_HEADER_HEIGHT = 22;

		private const int MIN_PANEL_HEIGHT = 24;
		private const int DEFAULT_FAVORITES_HEIGHT = 140;
		private const int DEFAULT_TAGS_HEIGHT = 150;

		private Grid grid;
		private RowDefinition tagsRow;
		private RowDefinition favoritesRow;
		private RowDefinition allSearchesRow;
		private SearchesPanePanel tagsPanel;
		private SearchesPanePanel favoritesPanel;
		private SearchesPanePanel allSearchesPanel;
		private SearchTree favoritesTree;
		private SearchTree searchesTree;
		private TagsPane tagsTree;
		private X1Button applyTagsButton;
		/// <summary>
		/// Set by the constructor; panels call SaveLayoutState through it.
		/// </summary>
		public static SearchesPane searchesPane;
	}

	// The contents for the HSVT panels is a little complex for XAML, and we just have to do it for three panels.
	// So I just wrote it here in C# as a common class for the three panels.
	public class SearchesPanePanel: DockPanel {
		/// <summary>
		/// Holds the grid row so that minimizing can resize the row itself, not just this panel.
		/// </summary>
		public SearchesPanePanel(string title, UIElement child, RowDefinition row) {
			this.row = row;
			this.child = child;
			minimized = false;

			// header stuff
			header = new DockPanel();
			DockPanel.SetDock(header, Dock.Top);
			header.Background = App.MainForm.gradientBrush;
			header.Height = SearchesPane.PANEL_HEADER_HEIGHT;
			this.Children.Add(header);

			label = new TextBlock();
			label.Text = title;
			label.Padding = new Thickness(3, 4, 0, 0);
			DockPanel.SetDock(label, Dock.Left);
			header.Children.Add(label);

			// Loaded once and shared by every panel. A null resource path leaves the image null.
			if (minImage == null) {
				string path = ToLogic.GetRequiredImageResPath("paneMin.bmp");
				if (path != null) {
					minImage = IconHelper.LoadTransparentBitmap(path);
				}
				path = ToLogic.GetRequiredImageResPath("paneMax.bmp");
				if (path != null) {
					maxImage = IconHelper.LoadTransparentBitmap(path);
				}
			}
			// Not added to this panel. The owning pane places it in the grid so it overlays the
			// header.
			minMaxButton = new Image();
			minMaxButton.Source = minImage;
			minMaxButton.Stretch = Stretch.None;
			minMaxButton.VerticalAlignment = VerticalAlignment.Top;
			minMaxButton.HorizontalAlignment = HorizontalAlignment.Right;
			minMaxButton.Margin = new Thickness(0, 6, 4, 0);
			minMaxButton.MouseLeftButtonUp += new MouseButtonEventHandler(HandleMinMaxClick);
			// As the last DockPanel child, the content fills the space below the header.
			this.Children.Add(child);
		}

		/// <summary>
		/// Toggles the panel, then persists the layout through the single SearchesPane.
		/// </summary>
		private void HandleMinMaxClick(object sender, MouseButtonEventArgs args) {
			if (!minimized) {
				Minimize();
			} else {
				Unminimize();
			}
			SearchesPane.searchesPane.SaveLayoutState();
		}

		private void Unminimize() {
			if (minimized) {
				// Restores the height and max height saved by Minimize, then re-adds the content
				// removed there.
				row.Height = rememberedHeight;
				row.MaxHeight = rememberedMaxHeight;
				minMaxButton.Source = minImage;
				minimized = false;
				this.Children.Add(child);
			}
		}

		public void Minimize() {
			if (!minimized) {
				// Shrinks the row to 23, one more than the 22-pixel header, and pins MaxHeight
				// there. This keeps a splitter drag from reopening it. The old MaxHeight is saved
				// so a cap set at drag start survives.
				rememberedHeight = row.Height;
				row.Height = new GridLength(23);
				rememberedMaxHeight = row.MaxHeight;
				row.MaxHeight = 23;
				minimized = true;
				minMaxButton.Source = maxImage;
				this.Children.Remove(child);
			}
		}

		public Image MinMaxButton { get { return minMaxButton; } }
		public string Title { set { label.Text = value; } }
		public bool Minimized { get { return minimized; } }
		public int UnminimizedHeight {
			get {
				// A minimized row reports its remembered height, so a saved layout reopens at the
				// size the user had before minimizing.
				return minimized ? (int)rememberedHeight.Value : (int)row.Height.Value;
			}
		}

		DockPanel header;
		TextBlock label;
		Image minMaxButton;
		RowDefinition row;
		bool minimized;
		GridLength rememberedHeight;
		double rememberedMaxHeight;
		UIElement child;
		static System.Windows.Media.Imaging.BitmapSource minImage;
		static System.Windows.Media.Imaging.BitmapSource maxImage;
	}
}
