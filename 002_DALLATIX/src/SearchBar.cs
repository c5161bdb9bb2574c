/*
 * Shows a row of search tabs, one for each favorites-tree node that has node data, and shows as
 * many as fit the main grid's width; the rest go into an overflow context menu. SearchTab draws
 * its normal, hover and selected looks from static brushes and thicknesses that SearchBar's
 * constructor assigns, so a SearchBar has to be constructed before any SearchTab. Selecting a tab
 * caches the previous tab's search state through ToLogic and then loads the new tab's search. Tabs
 * and toolbar items expose IntPtr handles backed by GCHandles, so callers can walk them with a ref
 * index and turn a handle back into its object. PSAToolbar keeps one ordered item list and
 * rebuilds the toolbar, the actions menu and the list-pane context menu from it, and it holds back
 * those rebuilds while locked.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Shapes;


namespace DALLATIX
{
    /// <summary>
    /// A Border that draws only a bottom line and holds one horizontal panel. The tab layout is
    /// recomputed only when checkforOverflow is set.
    /// </summary>
    public class SearchBar : Border
    {
        /// <summary>
        /// These brushes are shared by every SearchTab and are reassigned each time a SearchBar is
        /// constructed.
        /// </summary>
        public static SolidColorBrush tabEdgeBrush;
        public static SolidColorBrush highlightTabEdgeBrush;
        public static SolidColorBrush orangeBrush;
        /// <summary>
        /// The normal and highlight settings take the same horizontal room: normal is margin 2+0
        /// plus border 1+1, which is 4, and highlight is margin 2-1 plus border 1+2, which is also
        /// 4. A hovered tab therefore does not push its neighbours aside.
        /// </summary>
        public static Thickness tabBorderThickness;
        public static Thickness highlightTabBorderThickness;
        public static Thickness selectedTabBorderThickness;
        public static Thickness tabBorderMargin;
        public static Thickness highlightTabBorderMargin;
        public static Thickness selectedTabBorderMargin;
        public static Thickness tabPanelMargin;
        /// <summary>
        /// The top margin drops from 2 to 0 when the 2-pixel orange top rectangle appears, so the
        /// icon and caption stay at the same height.
        /// </summary>
        public static Thickness highlightTabPanelMargin;
        public static Thickness tabTextPadding;
        public static CornerRadius tabCornerRadius;

        /// <summary>
        /// Holds only the visible tabs, followed by the overflow button when some tabs are hidden.
        /// </summary>
        private StackPanel panel;
        private Image overflowButton;
        private BitmapImage overflowImage;
        private BitmapImage overflowImageHighlight;
        /// <summary>
        /// The full ordered tab list, hidden tabs included. Overflow-menu order and handle
        /// iteration both follow this list.
        /// </summary>
        private List<SearchTab> tabs;
        private ContextMenu overflowMenu;
        /// <summary>
        /// Dirty flag. Update does nothing unless it is set.
        /// </summary>
        private bool checkforOverflow;

        public SearchBar()
        {
            Color borderColor = Theme.Office11OutlookControlColor;
            Color edgeColor = Theme.Office11OutlookBorderColor;
            // Averages each channel of the two theme colours; for example, 200 and 100 give 150.
            Color centerColor = Color.FromArgb(255, (byte)((borderColor.R + edgeColor.R) / 2), (byte)((borderColor.G + edgeColor.G) / 2), (byte)((borderColor.B + edgeColor.B) / 2));
            tabEdgeBrush = new SolidColorBrush(centerColor);
            // Makes the hover and selected edge 50 darker per channel, so 150 becomes 100.
            centerColor.R -= 50;
            centerColor.G -= 50;
            centerColor.B -= 50;
            highlightTabEdgeBrush = new SolidColorBrush(centerColor);
            orangeBrush = new SolidColorBrush(Colors.Orange);

            SnapsToDevicePixels = true;
            // Needs App.MainForm to exist already; the constructor also reads its grid below.
            BorderBrush = App.MainForm.panelBorderBrush;
            BorderThickness = new Thickness(0, 0, 0, 1);
        
            tabBorderThickness = new Thickness(1, 1, 1, 0);
            highlightTabBorderThickness = new Thickness(1, 1, 2, 0);
            tabCornerRadius = new CornerRadius(3, 3, 0, 0);
                   
            tabBorderMargin = new Thickness(2, 2, 0, 0);
            highlightTabBorderMargin = new Thickness(2, 2, -1, 0);
            selectedTabBorderMargin = new Thickness(0, 0, -2, -2);
            tabPanelMargin = new Thickness(4, 2, 4, 0);
            highlightTabPanelMargin = new Thickness(4, 0, 4, 0);
            tabTextPadding = new Thickness(5, 5, 0, 0);

            panel = new StackPanel();
            panel.Height = 30;
            panel.Orientation = Orientation.Horizontal;
            // The left margin of 9 is the same 9 that Update uses as its starting width.
            panel.Margin = new Thickness(9, 1, 0, 0);
            Child = panel;

            overflowButton = new Image();
            overflowButton.Stretch = Stretch.None;
        
            string path;
            ToLogic.GetResourcePath("images\\sboverflow.bmp", out path);
            overflowImage = new BitmapImage(new Uri(path, UriKind.Absolute));
            // Freezing makes the bitmaps read-only, so the normal and highlight images can be
            // swapped freely.
            overflowImage.Freeze();
            overflowButton.Source = overflowImage;

            ToLogic.GetResourcePath("images\\sboverflowh.bmp", out path);
            overflowImageHighlight = new BitmapImage(new Uri(path, UriKind.Absolute));
            overflowImageHighlight.Freeze();

            overflowButton.MouseEnter += HandleOverflowMouseEnter;
            overflowButton.MouseLeave += HandleOverflowMouseLeave;
            overflowButton.MouseDown += HandleOverflowMouseDown;

            // The menu is attached as the button's ContextMenu but is refilled on every mouse
            // down.
            overflowMenu = new ContextMenu();
            overflowButton.ContextMenu = overflowMenu;

            tabs = new List<SearchTab>();
            // The width of this grid is the space that Update fits tabs into.
            App.MainForm.everythingElseGrid.SizeChanged += HandleSizeChanged;
        }

        /// <summary>
        /// A resize marks the layout dirty and recomputes it right away.
        /// </summary>
        private void HandleSizeChanged(object sender, SizeChangedEventArgs e)
        {
            checkforOverflow = true;
            Update();
        }

        private void HandleOverflowMouseEnter(object sender, MouseEventArgs args)
        {
            overflowButton.Source = overflowImageHighlight;
        }

        private void HandleOverflowMouseLeave(object sender, MouseEventArgs args)
        {
            overflowButton.Source = overflowImage;
        }

        /// <summary>
        /// Lists the hidden tabs in tab order. Each item is wired to the tab's own click handler,
        /// so choosing it selects that tab just as a click on the tab would.
        /// </summary>
        private void HandleOverflowMouseDown(object sender, MouseEventArgs args)
        {
            overflowMenu.Items.Clear();
            foreach (SearchTab tab in tabs)
            {
                if (!tab.Visible)
                {
                    X1MenuItem item = new X1MenuItem(tab.Caption, tab.Caption, null);
                    item.PreviewMouseLeftButtonDown += tab.HandleLeftMouseDown;
                    item.IconBitmap = X1TreeView.GetSmallImageSource(tab.IconIndex);
                    overflowMenu.Items.Add(item);
                }
            }
            overflowMenu.IsOpen = true;
        }

        /// <summary>
        /// Rebuilds the tab objects from the favorites tree; CreateTab skips nodes whose data is
        /// zero. The panel is laid out again only on the first run; otherwise that waits for the
        /// next Update or resize.
        /// </summary>
        public void Setup(bool firstRun)
        {
            tabs.Clear();

            foreach (SearchTreeNode node in App.MainForm.FavoritesTree.Items)
            {
                CreateTab(node, -1);
            }

            checkforOverflow = true;
            if (firstRun)
            {
                Update();
            }
        }

        /// <summary>
        /// Shows tabs while the running width fits. For example, with a grid 500 wide and an
        /// overflow image 20 wide the limit is 480; starting at 9, tabs of 150, 150 and 150 reach
        /// 161, 313 and 465 and are shown, and a further tab of 100 reaches 567 and is hidden. Tab
        /// widths are never negative, so every tab after the first hidden one is hidden too.
        /// </summary>
        public void Update()
        {
            if (checkforOverflow)
            {
                double maximumWidth = App.MainForm.everythingElseGrid.ActualWidth - overflowImage.Width;

                double totalSize = 9;
                bool seenInvisible = false;
                bool seenZeroSizedTab = false;
                foreach (SearchTab tab in tabs)
                {
                    // A tab not yet measured has ActualWidth 0 and counts as fitting. The flag
                    // keeps the layout dirty so a later call can redo it with real widths.
                    if (tab.ActualWidth < 1)
                    {
                        seenZeroSizedTab = true;
                    }
                    // The extra 2 is each tab's left margin.
                    totalSize += tab.ActualWidth + 2;
                    if (totalSize < maximumWidth)
                    {
                        tab.Visible = true;
                    }
                    else
                    {
                        tab.Visible = false;
                        seenInvisible = true;
                    }
                }

                // The panel is refilled from scratch in list order.
                panel.Children.Clear();

                foreach (SearchTab tab in tabs)
                {
                    if (tab.Visible)
                    {
                        panel.Children.Add(tab);
                    }
                }

                if (seenInvisible)
                {
                    panel.Children.Add(overflowButton);
                }

                if (!seenZeroSizedTab)
                {
                    checkforOverflow = false;  // Only do this when we go ahead and compute the layout, otherwise we lose track.
                }
            }
        }

        /// <summary>
        /// An index of -1 appends; any other index must lie between 0 and the tab count, or
        /// List.Insert throws. This method only marks the layout dirty and does not lay it out.
        /// </summary>
        public void CreateTab(SearchTreeNode node, int index)
        {
            if (IntPtr.Zero.Equals(node.Data))
            {
                return;
            }
            string caption = ToLogic.NodeDataConstructFavoritesDisplayName(node.Data);
            int imageIndex = ToLogic.GetNodeDataImageIndex(node.Data);

            SearchTab tab = new SearchTab(caption, imageIndex, node.Data);

            if (index == -1)
            {
                tabs.Add(tab);
            }
            else
            {
                tabs.Insert(index, tab);
            }
            checkforOverflow = true;
        }

        /// <summary>
        /// The caller starts iter at 0 and calls repeatedly; each hit returns a tab handle and
        /// advances iter, and IntPtr.Zero marks the end.
        /// </summary>
        public IntPtr GetNextSearchTab(ref int iter)
        {
            if (iter < tabs.Count)
            {
                return tabs[iter++].Handle;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// A reduced selection path. It caches the old tab's state, deselects it and loads the new
        /// tab's search. Unlike SetSelectedTab, it leaves carry-over unadjusted, keeps the tree
        /// selection and does not update allowSaveSearch or notify. A null tab or a tab with zero
        /// data leaves nothing selected.
        /// </summary>
        public void SetSelectedToolbarTab(SearchTab tab, bool carryOver)
        {
            SearchTab oldTab = SelectedTab;

            if (oldTab != null)
            {
                if (!IntPtr.Zero.Equals(oldTab.Data))
                {
                    // The old state is cached before the new search loads, so the previous tab
                    // keeps its edits.
                    ToLogic.CacheSearchStateForNode(oldTab.Data);
                }
                oldTab.Selected = false;
            }

            if (tab == null)
            {
                return;
            }

            if (IntPtr.Zero.Equals(tab.Data))
            {
                return;
            }

            SearchTab newTab = tab;
            newTab.Selected = true;
            ToLogic.SetNodeDataCarryOver(newTab.Data, carryOver);
            ToLogic.LoadSearch(newTab.Data);
            MainSearchEdit.mainSearchEdit.Focus();
        }

        /// <summary>
        /// The order matters: clear the tree selection, settle carry-over, cache and deselect the
        /// old tab, then mark the new tab and load its search.
        /// </summary>
        public void SetSelectedTab(SearchTab tab, bool carryOver)
        {
            ToLogic.ClearCurrentSearchTreeSelection();

            // If carryOver is set, we don't actually need to carry it over.  The only time we need to
            // carry a search text over is if the user has never seen the search rule before.
            carryOver = ToLogic.ShouldCarryOver(carryOver);

            // Get the currently selected search tab
            SearchTab prevTab = SelectedTab;

            // Save off the current data items
            if (prevTab != null)
            {
                if (!IntPtr.Zero.Equals(prevTab.Data))
                {
                    ToLogic.CacheSearchStateForNode(prevTab.Data);
                }
                prevTab.Selected = false;
            }

            if (tab != null)
            {
                if (!IntPtr.Zero.Equals(tab.Data))
                {
                    tab.Selected = true;

                    // Saving is allowed only for searches that are not factory searches.
                    App.MainForm.allowSaveSearch = ! ToLogic.NodeDataSearchIsFactorySearch(tab.Data);
                    ToLogic.SetNodeDataCarryOver(tab.Data, carryOver);
                    ToLogic.LoadSearch(tab.Data);
                    MainSearchEdit.mainSearchEdit.Focus();
                    ToLogic.SavedSearchChanged();
                    App.MainForm.DelayedAuditLog();
                }
            }
        }

        /// <summary>
        /// Changes only the selected flags and their look; nothing is cached or loaded. The handle
        /// must belong to a live tab, because a zero handle gives null here.
        /// </summary>
        public void SetSelectedTab(IntPtr handle)
        {
            SearchTab tab = SearchTab.FromHandle(handle);
            tab.Selected = true;
            foreach (SearchTab otherTab in tabs)
            {
                if (Object.ReferenceEquals(otherTab, tab) == false)
                {
                    otherTab.Selected = false;
                }
            }
        }

        // A complete rebuild. Used when user has changed language, or a new favorite has been added
        public void Rebuild()
        {
            // Setup replaces every tab object, so the old selection is matched again below by its
            // Data pointer. Only the selected look is restored; no search is reloaded.
            SearchTab oldSelectedTab = SelectedTab;

            panel.Children.Clear();
            Setup(false);

            if (oldSelectedTab != null)
            {
                // There was a previously selected tab, reselect that one
                foreach (SearchTab tab in tabs)
                {
                    if (tab.Data == oldSelectedTab.Data)
                    {
                        tab.Selected = true;
                        break;
                    }
                }
                // If we couldn't find it, that's fine.  Perhaps it was deleted.
            }

            // Called after the rebuild so that outside listeners see the new favorites.
            ToLogic.SendExternalUpdateFavoriteMessage();
        }

        /// <summary>
        /// Returns the first selected tab in list order, or null when none is selected.
        /// </summary>
        public SearchTab SelectedTab
        {
            get
            {
                foreach (SearchTab tab in tabs)
                {
                    if (tab.Selected)
                    {
                        return tab;
                    }
                }
                return null;
            }
        }
    }
   
    /// <summary>
    /// A tab laid out as a vertical stack: an orange top strip, an icon and caption row, and a
    /// bottom strip in the control brush. Both strips are 0 high until the tab is hovered or
    /// selected.
    /// </summary>
    public class SearchTab : Border
    {
        /// <summary>
        /// A GCHandle to this tab, allocated in the constructor. Handle turns it into an IntPtr,
        /// and FromHandle turns such an IntPtr back into the tab.
        /// </summary>
        private GCHandle handle;
        private StackPanel outerPanel;
        private StackPanel innerPanel;
        private Image image;
        private TextBlock textBlock;
        /// <summary>
        /// An opaque node-data pointer passed to ToLogic; zero means the tab has no node.
        /// </summary>
        private IntPtr data;
        private string description;
        /// <summary>
        /// The description is fetched from ToLogic on first use and then kept.
        /// </summary>
        private bool descriptionAssigned;
        private bool selected;
        private int iconIndex;
        /// <summary>
        /// Positions of the two strips in outerPanel.Children, taken from the return values of Add.
        /// </summary>
        private int topRectangleIndex;
        private int bottomRectangleIndex;
        private ToolTip toolTip;
        /// <summary>
        /// Set by SearchBar.Update to decide panel membership; it is separate from WPF's
        /// Visibility.
        /// </summary>
        private bool visible;
   
        public static SearchTab FromHandle(IntPtr handle)
        {
            // A zero handle gives null. The target is cast to SearchTab, so a handle to any other
            // type throws.
            return IntPtr.Zero.Equals(handle) ? null : (SearchTab)GCHandle.FromIntPtr(handle).Target;
        }

        public SearchTab(string caption, int iconIndex, IntPtr nodeDataHandle)
        {
            data = nodeDataHandle;
            description = "";
            descriptionAssigned = false;
            handle = GCHandle.Alloc(this);

            selected = false;
            this.iconIndex = iconIndex;

            // Reads the static values that SearchBar's constructor assigns.
            BorderBrush = SearchBar.tabEdgeBrush;
            BorderThickness = SearchBar.tabBorderThickness;
            CornerRadius = SearchBar.tabCornerRadius;
            Margin = SearchBar.tabBorderMargin;

            MouseEnter += HandleMouseEnter;
            MouseLeave += HandleMouseLeave;
            MouseLeftButtonDown += HandleLeftMouseDown;
        
            outerPanel = new StackPanel();
            outerPanel.Orientation = Orientation.Vertical;
            Child = outerPanel;

            Rectangle topRectangle = new Rectangle();
            topRectangle.Width = 50;  // No scaling - this is not strictly size-based
            topRectangle.Height = 0;
            topRectangle.Fill = SearchBar.orangeBrush;
            topRectangleIndex = outerPanel.Children.Add(topRectangle);
            
            innerPanel = new StackPanel();
            innerPanel.Orientation = Orientation.Horizontal;
            innerPanel.Margin = SearchBar.tabPanelMargin;
            outerPanel.Children.Add(innerPanel);

            image = new Image();
            image.Height = 24;  // No scaling - this is not strictly size-based
            image.Width = 24;
            image.Source = X1TreeView.GetLargeImageSource(iconIndex);
            innerPanel.Children.Add(image);

            textBlock = new TextBlock();
            textBlock.Text = caption;
            textBlock.HorizontalAlignment = HorizontalAlignment.Center;
            textBlock.Padding = SearchBar.tabTextPadding;
            innerPanel.Children.Add(textBlock);

            Rectangle bottomRectangle = new Rectangle();
            bottomRectangle.Width = 50;  // No scaling - this is not strictly size-based
            bottomRectangle.Height = 0;
            // Uses the same brush as the selected Background.
            bottomRectangle.Fill = App.MainForm.controlBrush;
            bottomRectangle.VerticalAlignment = VerticalAlignment.Bottom;
            bottomRectangleIndex = outerPanel.Children.Add(bottomRectangle);

            // The tooltip text is built each time it opens, so it reflects the current hotkey.
            toolTip = new ToolTip();
            toolTip.Opened += HandleTooltipOpened;
            ToolTip = toolTip;
        }

        /// <summary>
        /// After the first call the result is kept even if it is empty, so ToLogic is asked only
        /// once.
        /// </summary>
        private void EnsureDescription()
        {
            if (!descriptionAssigned)
            {
                description = ToLogic.GetNodeDataSearchUTF8Description(data);
                descriptionAssigned = true;
            }
        }

        /// <summary>
        /// Builds "caption - description hotkey"; for example, "Inbox - unread Ctrl+1". Either part
        /// is left out when its string is empty.
        /// </summary>
        private void HandleTooltipOpened(object sender, RoutedEventArgs args)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(textBlock.Text);
            EnsureDescription();
            if (description != "")
            {
                sb.Append(" - ");
                sb.Append(description);
            }
            string hotKeyString = ToLogic.GetNodeDataHotKeyString(data);
            if (hotKeyString != "")
            {
                sb.Append(" ");
                sb.Append(hotKeyString);
            }
            toolTip.Content = sb.ToString();
        }

        /// <summary>
        /// Resets the border, the margins and the top strip. The Selected setter also resets
        /// Background and the bottom strip.
        /// </summary>
        private void RestoreNormalBorder()
        {
            BorderBrush = SearchBar.tabEdgeBrush;
            BorderThickness = SearchBar.tabBorderThickness;
            Margin = SearchBar.tabBorderMargin;
            ((Rectangle)outerPanel.Children[topRectangleIndex]).Height = 0;
            innerPanel.Margin = SearchBar.tabPanelMargin;
        }

        /// <summary>
        /// The hover look applies only to unselected tabs; a selected tab already has the highlight
        /// edge.
        /// </summary>
        private void HandleMouseEnter(object sender, MouseEventArgs e)
        {
            if (!selected)
            {
                BorderBrush = SearchBar.highlightTabEdgeBrush;
                BorderThickness = SearchBar.highlightTabBorderThickness;
                Margin = SearchBar.highlightTabBorderMargin;
                innerPanel.Margin = SearchBar.highlightTabPanelMargin;
                ((Rectangle)outerPanel.Children[topRectangleIndex]).Height = 2;
                ((Rectangle)outerPanel.Children[topRectangleIndex]).Width = Width;
            }
        }

        /// <summary>
        /// Leaving a selected tab keeps its selected look.
        /// </summary>
        private void HandleMouseLeave(object sender, MouseEventArgs args)
        {
            if (!selected)
            {
                RestoreNormalBorder();
            }
        }

        /// <summary>
        /// Public because the overflow menu items use it as well. Holding Shift requests
        /// carry-over, and marking the event handled stops further processing.
        /// </summary>
        public void HandleLeftMouseDown(object sender, MouseButtonEventArgs args)
        {
            PerfLog.LogEvent(PerfEvents.TAB_CLICK, "Tab click: " + Caption);
            App.MainForm.searchTabs.SetSelectedTab(this, Utils.ShiftKeyIsDown());
            args.Handled = true;
        }

        public IntPtr Handle { get { return GCHandle.ToIntPtr(handle); } }
        public IntPtr Data { get { return data; } }
        /// <summary>
        /// Setting the value applies the look at once. Setting false also clears any hover look,
        /// because it calls RestoreNormalBorder.
        /// </summary>
        public bool Selected 
        { 
            get
            {
                return selected;
            }
            set
            {
                selected = value;
                if (selected)
                {
                    Background = App.MainForm.controlBrush;
                    BorderBrush = SearchBar.highlightTabEdgeBrush;
                    BorderThickness = SearchBar.highlightTabBorderThickness;
                    Margin = SearchBar.selectedTabBorderMargin;
                    ((Rectangle)outerPanel.Children[topRectangleIndex]).Height = 2;
                    ((Rectangle)outerPanel.Children[topRectangleIndex]).Width = Width;
                    ((Rectangle)outerPanel.Children[bottomRectangleIndex]).Height = 2;
                    ((Rectangle)outerPanel.Children[bottomRectangleIndex]).Width = Width;
                }
                else
                {
                    Background = null;
                    RestoreNormalBorder();
                    ((Rectangle)outerPanel.Children[topRectangleIndex]).Height = 0;
                    ((Rectangle)outerPanel.Children[bottomRectangleIndex]).Height = 0;
                }
            } 
        }

        public string Caption { get { return textBlock.Text; } }
        public int IconIndex { get { return iconIndex; } }
        public bool Visible { get { return visible; } set { visible = value; } }
    }

    // ****************************************************************************
    //
    //     P S A   T O O L B A R
    //
    // ****************************************************************************

    public class PSAToolbar
    {
        /// <summary>
        /// The ordered list that the toolbar, the actions menu and the context menu are all rebuilt
        /// from.
        /// </summary>
        private List<PSAItem> items;
        private ToolBar toolbar;
        private X1Menu actionsMenu;
        private ContextMenu contextMenu;
        /// <summary>
        /// While true, changes to the list do not rebuild; switching from true to false triggers
        /// one rebuild.
        /// </summary>
        private bool locked;

        public PSAToolbar(ToolBar toolbar, X1Menu actionsMenu, ContextMenu contextMenu)
        {
            items = new List<PSAItem>();
            locked = false; // Initially unlocked
            this.toolbar = toolbar;
            this.actionsMenu = actionsMenu;
            this.contextMenu = contextMenu;
        }

        /// <summary>
        /// Empties the list and rebuilds immediately, even while locked.
        /// </summary>
        public void Clear() // Removes ALL toolbar items
        {
            items.Clear();
            Rebuild();
        }

        /// <summary>
        /// Clears all three views and walks the list. A separator goes before every item marked
        /// BeginGroup except the first. Buttons go to the toolbar, the actions menu and a new
        /// context item. Menus get a submenu in the actions menu and a new menu in the context
        /// menu, each child button getting its own item there.
        /// </summary>
        public void Rebuild()
        {
            toolbar.Items.Clear();
            actionsMenu.Clear();
            contextMenu.Items.Clear();
            for (int i = 0; i < items.Count; ++i)
            {
                PSAItem item = items[i];
                if (item.BeginGroup && i > 0)
                {
                    toolbar.Items.Add(new Separator());
                    actionsMenu.AddSeparator();
                    contextMenu.Items.Add(new Separator());
                }
                if (item is PSAButton)
                {
                    PSAButton b = item as PSAButton;
                    toolbar.Items.Add(b.Control);
                    b.AddToActionsMenu(actionsMenu);
                    X1MenuItem menuItem = new X1MenuItem(b.Name);
                    menuItem.Caption = b.Caption;
                    menuItem.EnsureInputGestureText(b.Command);
                    menuItem.Click += Actions.HandleMenuClick;
                    menuItem.IconBitmap = b.Button.Icon;
                    menuItem.IsEnabled = false;
                    contextMenu.Items.Add(menuItem);
                    // Keeps the new context item on the button, replacing any item left from an
                    // earlier rebuild.
                    b.ContextMenuItem = menuItem;
                }
                else if (item is PSAMenu)
                {
                    PSAMenu m = item as PSAMenu;

                    m.AddToToolbar(toolbar);

                    m.ActionsMenu = actionsMenu.AddNewSubMenu(m.Name);
                    m.ActionsMenu.Header = m.Caption;
                    m.ActionsMenu.IconBitmap = m.Icon;
                    m.ActionsMenu.IsEnabled = false; // Later, PSA will tell us if it is enabled
                    foreach (PSAButton b in m.Buttons)
                    {
                        b.AddToActionsMenu(m.ActionsMenu);
                    }

                    m.ListPaneMenu = new X1Menu(m.Name);
                    m.ListPaneMenu.Header = m.Caption;
                    m.ListPaneMenu.IconBitmap = m.Icon;
                    m.ListPaneMenu.IsEnabled = false; // Later, PSA will tell us if it is enabled
                    contextMenu.Items.Add(m.ListPaneMenu);
                    foreach (PSAButton b in m.Buttons)
                    {
                        b.ContextMenuItem = m.ListPaneMenu.AddNewItem(b.Name, b.Caption);
                        b.ContextMenuItem.IconBitmap = b.Icon;
                        b.ContextMenuItem.IsEnabled = false; // Later, PSA will tell us if it is enabled
                        b.ContextMenuItem.EnsureInputGestureText(b.Command);
                        b.ContextMenuItem.Click += Actions.HandleMenuClick;
                    }
                }
            }
        }

        /// <summary>
        /// The name is looked up as a button first and then as a menu; an unknown name is ignored.
        /// The item is always removed first and put back only when visible. An index at or past the
        /// end appends, and a negative index makes Insert throw.
        /// </summary>
        public void ModifyButton(string name, int desiredIndex, bool beginGroup, string userCaption, bool visible, int userDefine)
        {
            PSAItem button = Actions.GetButtonByName(name);
            if (button == null)
            {
                button = Actions.GetMenuByName(name);
                if (button == null)
                {
                    return;
                }
            }
            button.BeginGroup = beginGroup;
            items.Remove(button);
            if (visible)
            {
                if (desiredIndex >= items.Count)
                {
                    items.Add(button);
                }
                else
                {
                    items.Insert(desiredIndex, button);
                }
            }
            if (!locked)
            {
                Rebuild();
            }
        }

        /// <summary>
        /// Removes the item without rebuilding, even when unlocked, so the views stay stale until
        /// the next rebuild.
        /// </summary>
        public void RemoveButton(IntPtr handle)
        {
            PSAItem item = PSAItem.FromHandle(handle);
            if (item != null)
            {
                Items.Remove(item);
            }
        }

        public bool ContainsTag(int tag)
        {
            // A tag of 0 never matches.
            if (tag != 0)
            {
                foreach (PSAItem item in items)
                {
                    if (item.Tag == tag)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public bool ContainsButton(string name)
        {
            PSAItem button = Actions.GetButtonByName(name);
            if (button == null)
            {
                button = Actions.GetMenuByName(name);
                if (button == null)
                {
                    return false;
                }
            }
            return items.Contains(button);
        }

        // Appends the button at the end of the toolbar.
        public void AddButton(string name, bool beginGroup)
        {
            AddButton(name, beginGroup, -1);
        }

        // Adds the button (or menu) at the given index, or at the end if the index is out of range.
        public void AddButton(string name, bool beginGroup, int index)
        {
            PSAButton psaButton = Actions.GetButtonByName(name);
            if (psaButton == null)
            {
                PSAMenu psaMenu = Actions.GetMenuByName(name);
                if (psaMenu != null)
                {
                    AddMenu(psaMenu, index);
                }
            }
            else
            {
                // Don't add it if it's already in the toolbar.
                if (items.Contains(psaButton) == false)
                {
                    if (psaButton.ParentMenu == null)	// Only if the button doesn't belong to a menu
                    {
                        psaButton.IsEnabled = false; // Later, PSA will tell us if it is enabled
                        psaButton.BeginGroup = beginGroup;
                        if ((index >= 0) && (index < items.Count))
                        {
                            items.Insert(index, psaButton);
                        }
                        else
                        {
                            items.Add(psaButton);
                        }
                        if (!locked)
                        {
                            Rebuild();
                        }
                    }
                }
            }
        }

        // Only visible buttons are added; the caption and userDefine values are not used here.
        public void AddButton(string name, int desiredIndex, bool beginGroup, string userCaption, bool visible, int userDefine)
        {
            if (visible)
            {
                AddButton(name, beginGroup, desiredIndex);
            }
        }

        // Add buttons or menus from their handle
        public void AddButton(IntPtr handle)
        {
            PSAButton psaButton = PSAButton.FromHandle(handle);
            if (psaButton != null)
            {
                AddButton(psaButton.Name, psaButton.BeginGroup);
                return;
            }
            PSAMenu psaMenu = PSAMenu.FromHandle(handle);
            if (psaMenu != null)
            {
                AddMenu(psaMenu);
            }
        }

        public void AddMenu(PSAMenu m)
        {
            AddMenu(m, -1);
        }

        /// <summary>
        /// The item is removed before the index is checked, so the index counts positions in the
        /// shortened list. For example, moving M to index 2 in [A, M, B] leaves [A, B], where 2 is
        /// not below the count of 2, so M is appended as [A, B, M].
        /// </summary>
        public void AddMenu(PSAMenu m, int desiredIndex)
        {
            if (m != null)
            {
                // If it's already in the toolbar, move it
                if (items.Contains(m))
                {
                    items.Remove(m);
                }
                if ((desiredIndex >= 0) && (desiredIndex < items.Count))
                {
                    items.Insert(desiredIndex, m);
                }
                else
                {
                    items.Add(m);
                }
                if (!locked)
                {
                    Rebuild();
                }
            }
        }

        /// <summary>
        /// Returns -1 for a zero or unknown handle, or for an item that is not in the list.
        /// </summary>
        public int GetItemIndex(IntPtr handle)
        {
            PSAItem item = PSAItem.FromHandle(handle);
            if (item == null)
            {
                return -1;
            }
            return items.IndexOf(item);
        }

        /// <summary>
        /// The same walk as the tab handles: start index at 0 and stop when IntPtr.Zero comes back.
        /// </summary>
        public IntPtr GetNextItem(ref int index)
        {
            if (index >= items.Count)
            {
                return IntPtr.Zero;
            }
            IntPtr handle = items[index].Handle;
            index = index + 1;
            return handle;
        }

        public bool Locked
        {
            get
            {
                return locked;
            }
            set
            {
                // The rebuild runs only on a change from locked to unlocked; setting the same
                // value twice does nothing.
                if (locked && !value)
                {
                    Rebuild();
                }
                locked = value;
            }
        }

        /// <summary>
        /// Exposes the live list, so changes made through it skip the rebuild.
        /// </summary>
        public List<PSAItem> Items { get { return items; } }
    }
}
