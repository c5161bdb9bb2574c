/*
 * Builds one column header of a list view: a caption row showing the sort arrow and sort level,
 * with a search edit field and an optional advanced-search button below it. It also carries the
 * grid column definition, splitter and divider line that the owning panel places in its grid. Text
 * typed in the edit field is passed to the main form's search logic. Mouse presses either start a
 * column drag through the owning panel or, on release without a drag, sort by this column. The
 * sort indicators are read back from ToLogic in Refresh. A GCHandle lets the header be passed as
 * an IntPtr and recovered with FromHandle.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DALLATIX
{
    public class ColumnHeader : StackPanel
    {
        /// <summary>
        /// Only the first this many sort levels get an arrow and level number in UpdateSortArrow;
        /// deeper levels show nothing.
        /// </summary>
        private const int MAX_SORT_LEVELS = 3;

        /// <summary>
        /// Allocated lazily by the Handle getter. While allocated it keeps this header alive until
        /// Free is called.
        /// </summary>
        private GCHandle handle;
        private ColumnHeaderPanel panel;
        private string columnName;
        private int id;
        private int internalID;
        private int left;
        private int top;
        private int height;
        private TextBlock label;
        private TextBlock sortLevel;
        private StackPanel editPanel;
        private TextBox edit;
        private ComboBox editCombo;
        private Image upDownImage;
        private ColumnDefinition columnDefinition;
        private ColumnDefinition splitterColumnDef;
        private GridSplitter splitter;
        private Border splitterLine;
        public static BitmapImage sortUpImage = null;
        public static BitmapImage sortDownImage = null;
        /// <summary>
        /// Shared by every header's divider line. The constructor creates it once, before the first
        /// CreateSplitter call reads it.
        /// </summary>
        public static SolidColorBrush splitterLineBrush = null;
        /// <summary>
        /// Re-entrancy guard: while set, the TextChanged wrapper returns at once. It is also set
        /// around programmatic EditText writes so those do not run a search.
        /// </summary>
        private bool inHandleTextChanged = false;
        private ASDButton ASDImage = null;
        /// <summary>
        /// Set when the combo box's editable text box could not be found on Loaded, so that
        /// FixRangeDropDown retries later.
        /// </summary>
        private bool dropDownFixNeeded;
        private X1MenuItem sortAscendingItem;
        private X1MenuItem sortDescendingItem;
        private static bool searchEditFieldsVisible;
        private int fieldIndex;
        private bool isRightAligned;
        /// <summary>
        /// Static, so press, move and release are tracked across all headers. A press on one header
        /// can start a drag or a sort click that is finished by another header's handler.
        /// </summary>
        private static Point mouseDownPosition;
        private static ColumnHeader mouseDownHeader;
        
        /// <summary>
        /// Reverses the Handle getter. The IntPtr must come from a handle that has not been freed.
        /// </summary>
        public static ColumnHeader FromHandle(IntPtr handle)
        {
            return (ColumnHeader)GCHandle.FromIntPtr(handle).Target;
        }

        /// <summary>
        /// The splitter gets its own 5-pixel grid column. The divider line is a separate 1-pixel,
        /// 37-high border. Both are put in row 0, and the owning panel reads them through
        /// SplitterColumnDef, Splitter and SplitterLine.
        /// </summary>
        private void CreateSplitter()
        {
            this.splitterColumnDef = new ColumnDefinition();
            this.splitterColumnDef.Width = new GridLength(5);

            this.splitter = new GridSplitter();
            this.splitter.HorizontalAlignment = HorizontalAlignment.Center;
            this.splitter.VerticalAlignment = VerticalAlignment.Stretch;
            this.splitter.Background = Brushes.Transparent;
            this.splitter.Margin = new Thickness(0, 0, 0, 2);
            this.splitter.Width = 5.0;
            this.splitter.Focusable = false;
            Grid.SetRow(this.splitter, 0);

            this.splitterLine = new Border();
            this.splitterLine.BorderBrush = splitterLineBrush;
            this.splitterLine.VerticalAlignment = VerticalAlignment.Top;
            this.splitterLine.Margin = new Thickness(0, 3, 0, 0);
            this.splitterLine.Width = 1;
            this.splitterLine.Height = 37;
            this.splitterLine.BorderThickness = new Thickness(1);
            this.splitterLine.SnapsToDevicePixels = true;
            // Turning off hit testing lets mouse input over the divider pass through to the
            // splitter beneath it.
            this.splitterLine.IsHitTestVisible = false;

            Grid.SetRow(this.splitterLine, 0);
        }

        public ColumnHeader()
        {
            this.Orientation = Orientation.Vertical;
            this.Background = App.MainForm.columnHeaderBrush;
            this.Margin = new Thickness(0, 0, 0, 2);
            this.SizeChanged += new SizeChangedEventHandler(this.HandleResize);
            this.MouseLeftButtonUp += new MouseButtonEventHandler(this.HandleLeftMouseUp);
            
            StackPanel upperStackPanel = new StackPanel();
            upperStackPanel.Orientation = Orientation.Horizontal;
            upperStackPanel.Margin = new Thickness(2, 0, 2, 3);

            this.label = new TextBlock();
            this.label.Margin = new Thickness(0, 0, 20, 0);
            upperStackPanel.Children.Add(this.label);

            this.sortLevel = new TextBlock();
            upperStackPanel.Children.Add(this.sortLevel);

            this.upDownImage = new Image();
            this.upDownImage.Height = 8;
            this.upDownImage.Margin = new Thickness(0, 2, 0, 0);
            this.upDownImage.SnapsToDevicePixels = true;
            upperStackPanel.Children.Add(this.upDownImage);

            this.Children.Add(upperStackPanel);

            // Create an edit panel to hold the edit field and a possible ASD box
            this.editPanel = new StackPanel();
            this.editPanel.Orientation = Orientation.Horizontal;
            this.editPanel.Margin = new Thickness(2, 0, 2, 1);

            this.edit = new TextBox();
            this.edit.Height = 22;
            this.edit.TextChanged += new TextChangedEventHandler(this.HandleTextChanged);
            this.edit.PreviewKeyUp += new KeyEventHandler(this.HandleEditKeyUp);
            this.edit.LostFocus += new RoutedEventHandler(this.HandleLostFocus);
            this.edit.KeyUp += new KeyEventHandler(this.HandleKeyUp);
            this.editPanel.Children.Add(this.edit);

            this.Children.Add(this.editPanel);
            
            this.columnDefinition = new ColumnDefinition();
            this.columnDefinition.MinWidth = 4;

            if (ColumnHeader.splitterLineBrush == null)
            {
                // A single brush is shared by all headers and is built only the first time any
                // header is constructed.
                ColumnHeader.splitterLineBrush = new SolidColorBrush(Color.FromArgb(255, 159, 159, 159));
            }
            this.CreateSplitter();

            this.ContextMenu = new System.Windows.Controls.ContextMenu();

            this.ContextMenu.Opened += new RoutedEventHandler(this.HandleContextMenuOpened);

            // Goes through the ColumnWidth setter, so the grid column starts at 96 pixels.
            this.ColumnWidth = 100;

            this.dropDownFixNeeded = false;
            
            // Preview events are used so the press position is recorded before child controls or
            // the splitter handle the mouse.
            this.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(this.HandlePreviewMouseLeftButtonDown);
            this.PreviewMouseMove += new MouseEventHandler(this.HandlePreviewMouseMove);
        }

        /// <summary>
        /// Must be called once the header is discarded if Handle was ever read. Otherwise the
        /// GCHandle keeps the object from being collected.
        /// </summary>
        public void Free()
        {
            if (this.handle.IsAllocated)
            {
                this.handle.Free();
            }
        }

        /// <summary>
        /// Must run before any mouse or refresh handling that uses the panel. When asd is true, the
        /// advanced-search button is added after the edit field in the edit panel.
        /// </summary>
        public void Init(IntPtr ownerHandle, string colName, bool asd)
        {
            this.panel = ColumnHeaderPanel.FromHandle(ownerHandle);
            this.columnName = colName;

            if (asd)
            {
                ASDImage = new ASDButton(0);
                ASDImage.MouseLeftButtonUp += new MouseButtonEventHandler(this.HandleASDClick);
                this.editPanel.Children.Add(ASDImage);
            }
        }

        public void ClearSearchBoxColor()
        {
            this.edit.Background = SystemColors.WindowBrush;
        }

        private void HandleASDClick(object sender, MouseEventArgs args)
        {
            // don't let the click propagate up to the splitter
            args.Handled = true;

            // The index among the visible panel's headers, not this.id, tells the dialog which
            // column is being edited.
            int clickedIndex = ColumnHeaderPanel.visiblePanel.visibleHeaders.IndexOf(this);

            string newText = "";
            bool hasFederatedExpressions = false;

            if (AdvancedSearchDialog.ShowAdvancedSearchDialog(clickedIndex, this.edit.Text, ref newText, ref hasFederatedExpressions))
            {
                // Assigning identical text would not raise TextChanged. The search handling is
                // therefore called directly so the dialog's result is still applied.
                if (this.edit.Text == newText)
                {
                    this.HandleTextChanged(sender, args);
                }
                else
                {
                    this.edit.Text = newText;
                }
                ASDImage.Bright = hasFederatedExpressions;
            }
        }

        /// <summary>
        /// Looks up this field's position in the sort spec. Example: with two sort levels and this
        /// field second, i is 1, so the arrow shows its direction and the label reads "2". With a
        /// single sort level the number is blank. An index of 3 or more, or -1, clears both.
        /// </summary>
        private void UpdateSortArrow()
        {
            int i = ToLogic.GetListPaneSortSpecSortInfoIndexByField(this.fieldIndex);
            if (i > -1 && i < ColumnHeader.MAX_SORT_LEVELS)
            {
                if (ToLogic.GetListPaneSortSpecDirection(i))
                {
                    this.upDownImage.Source = ColumnHeader.sortUpImage;
                }
                else
                {
                    this.upDownImage.Source = ColumnHeader.sortDownImage;
                }

                if (ToLogic.GetListPaneSortSpecNumSortLevels() > 1)
                {
                    this.sortLevel.Text = (i + 1).ToString();
                }
                else
                {
                    this.sortLevel.Text = "";
                }
            }
            else
            {
                this.upDownImage.Source = null;
                this.sortLevel.Text = "";
            }
        }

        public void Refresh()
        {
            // fieldIndex must be set before UpdateSortArrow, which looks up the sort spec by it.
            this.fieldIndex = ToLogic.CurTabColIndexToFieldIndex(this.id);
            this.isRightAligned = ToLogic.CurTabColumnIsRightAligned(this.id);

            this.UpdateSortArrow();
            
            return;
        }

        public void SetEditVisible(bool visible)
        {
            return;
        }

        public void SetASDImage(bool bright)
        {
            if (ASDImage != null)
            {
                ASDImage.Visible = true;
                ASDImage.Bright = bright;
            }
        }

        /// <summary>
        /// Fits the edit control into the grid column, leaving more room when the advanced-search
        /// button is present. Example: ColumnWidth 100 gives a column width of 96, so the edit is
        /// 86 wide with the button or 92 without. Negative results are clamped to 0.
        /// </summary>
        public void UpdateEditWidth()
        {
            double width;
            if (ASDImage != null)
            {
                width = this.columnDefinition.Width.Value - 10;
            }
            else
            {
                width = this.columnDefinition.Width.Value - 4;
            }
            if (width < 0)
            {
                width = 0;
            }
            if (this.editCombo != null)
            {
                this.editCombo.Width = width;
            }
            else
            {
                this.edit.Width = width;
            }
        }

        /// <summary>
        /// Returns false without changing anything when the combo already exists and refresh is
        /// false. Otherwise it creates the combo on the first call and reloads its items, then
        /// returns true.
        /// </summary>
        public bool SetupRangeDropDown(bool refresh, string itemsText)
        {
            if (!refresh && this.editCombo != null)
            {
                return false;
            }

            if (this.editCombo == null)
            {
                this.editCombo = new ComboBox();
                this.editCombo.Width = this.edit.Width;
                this.editCombo.Height = this.edit.Height;
                this.editCombo.IsEditable = true;
                this.editCombo.IsReadOnly = false;
                // The combo replaces the text box in the edit panel. The advanced-search button is
                // added again so it stays after the combo.
                this.editPanel.Children.Clear();
                this.editPanel.Children.Add(this.editCombo);
                if (ASDImage != null)
                {
                    this.editPanel.Children.Add(ASDImage);
                }
                // The template part can only be found after the combo has loaded. If the lookup
                // fails, the retry is flagged and the main form is asked to refresh its headers.
                this.editCombo.Loaded += (a, b) =>
                {
                    if (!this.TryToFixRangeDropDown())
                    {
                        this.dropDownFixNeeded = true;
                        App.MainForm.columnHeadersNeedRefresh = true;
                    }
                };
            }
            // Items are separated by CRLF, and blank entries are dropped: "a\r\n\r\nb" gives the
            // items "a" and "b".
            string[] items = { "\r\n" };
            string[] splitItems = itemsText.Split(items, StringSplitOptions.RemoveEmptyEntries);

            this.editCombo.Items.Clear();

            foreach (string item in splitItems)
            {
                this.editCombo.Items.Add(item);
            }

            return true;
        }

        /// <summary>
        /// Makes this.edit point to the combo's editable text box and carries the current text
        /// over. EditText, HasFocus, Refining and the search handling then work on the combo's
        /// text. Returns false if the template has no such part yet.
        /// </summary>
        private bool TryToFixRangeDropDown()
        {
            TextBox textBox = this.editCombo.Template.FindName("PART_EditableTextBox", this.editCombo) as TextBox;
            if (textBox == null)
            {
                return false;
            }
            string text = this.edit.Text;
            this.edit = textBox;
            this.edit.Text = text;
            this.edit.TextChanged += new TextChangedEventHandler(this.HandleTextChanged);
            return true;
        }

        /// <summary>
        /// Called on a later refresh to finish the switch that failed in the combo's Loaded
        /// handler. The flag stays set until the switch succeeds.
        /// </summary>
        public void FixRangeDropDown()
        {
            if (this.dropDownFixNeeded)
            {
                if (this.TryToFixRangeDropDown())
                {
                    this.dropDownFixNeeded = false;
                }
            }
        }

        // can't respond to left mouse button down because it interferes with splitter
        private void HandlePreviewMouseLeftButtonDown(object sender, MouseEventArgs args)
        {
            // Presses inside the edit panel, including the search box and button, start neither a
            // drag nor a sort click.
            Point p = args.GetPosition(this.editPanel);
            if (p.X > 0 && p.X < this.editPanel.ActualWidth &&
                p.Y > 0 && p.Y < this.editPanel.ActualHeight)
            {
                ColumnHeader.mouseDownHeader = null;
                return;
            }
            ColumnHeader.mouseDownPosition = args.GetPosition(null);
            ColumnHeader.mouseDownHeader = this;
        }

        private void HandlePreviewMouseMove(object sender, MouseEventArgs args)
        {
            // A drag starts only when the owning panel is not already dragging, a press was
            // recorded and the left button is still held.
            if (!this.panel.Dragging && ColumnHeader.mouseDownHeader != null &&
                 args.LeftButton == MouseButtonState.Pressed)
            {
                Point p = args.GetPosition(null);
                if (Utils.IsDragDistance(ColumnHeader.mouseDownPosition, p))
                {
                    Point q = args.GetPosition(this);
                    // The position inside the header is adjusted by the list's horizontal scroll
                    // offset before it is passed to the panel.
                    q.X -= App.MainForm.ResultsPane.ListPaneHScroll.HorizontalOffset;
                    this.panel.BeginDrag(ColumnHeader.mouseDownHeader, q);
                    // Clearing this stops the release after the drag from also being treated as a
                    // sort click.
                    ColumnHeader.mouseDownHeader = null;
                }
            }
        }

        private void HandleResize(object sender, SizeChangedEventArgs args)
        {
            // The list pane is told about the new size first, then the edit field is refitted to
            // the column definition's width.
            App.MainForm.ListPane.UpdateColumnSize(this);
            this.UpdateEditWidth();
        }

        private void HandleLeftMouseUp(object sender, MouseButtonEventArgs args)
        {
            // A sort click happens only if the press was on this header and no drag took it over.
            // Shift adds this column to the sort instead of replacing the sort.
            if (ColumnHeader.mouseDownHeader == this)
            {
                ToLogic.HandleColumnClick(this.id, Utils.ShiftKeyIsDown(), false, false);
                App.MainForm.ListPane.Refresh();
                args.Handled = true;
            }
            ColumnHeader.mouseDownHeader = null;
        }
        
        private void HandleEditKeyUp(object sender, KeyEventArgs args)
        {
            if (args.Key == Key.Down)
            {
                App.MainForm.ResultsPane.SetFocusToListPane();
                args.Handled = true;
            }
        }

        /// <summary>
        /// Called after each change to the search text. It may rewrite the text to fix quotes, then
        /// updates the home pages and hint for the search mode before notifying the main form.
        /// </summary>
        public void HandleTextChanged()
        {
            string initial = this.edit.Text;
            // Writing the fixed text raises TextChanged again. When this runs through the guarded
            // wrapper, that nested call returns at once.
            if (Utils.MaybeFixQuotes(ref initial))
            {
                this.edit.Text = initial;
            }
            ToLogic.ShowSearchHomePages(App.MainForm.searchInterfaceMode != SearchInterfaceMode.STANDARD_REFINE);
            // Outside STANDARD_REFINE mode the box is tinted with the sar brush, which is what the
            // Refining property checks. ClearSearchBoxColor removes the tint.
            if (App.MainForm.searchInterfaceMode != SearchInterfaceMode.STANDARD_REFINE)
            {
                App.MainForm.ShowMustSearchHint(true, this.edit);
                this.edit.Background = App.MainForm.sarBrush;
            }
            
            App.MainForm.SearchKeyPressed();
            return;
        }

        private void HandleLostFocus(Object sender, RoutedEventArgs args)
        {
            AuditLog.NewSearch(App.MainForm.MainSearchText);
        }

        private void HandleKeyUp(Object sender, KeyEventArgs args)
        {
            if (args.Key == Key.Return)
            {
                AuditLog.NewSearch(App.MainForm.MainSearchText);
            }
        }

        /// <summary>
        /// Wraps the search handling with the re-entrancy flag, so changes made while it runs do
        /// not trigger another pass.
        /// </summary>
        private void HandleTextChanged(Object sender, EventArgs e)
        {
            if (this.inHandleTextChanged)
            {
                return;
            }
            this.inHandleTextChanged = true;
            this.HandleTextChanged();
            this.inHandleTextChanged = false;
        }

        private void HandleContextMenuOpened(object sender, RoutedEventArgs args)
        {
            // The menu items are built on the first opening only. Their check marks are reset on
            // every opening.
            if (this.ContextMenu.Items.Count == 0)
            {
                this.sortAscendingItem = new X1MenuItem("SortColumnsAscendingButton");
                this.sortAscendingItem.IsCheckable = true;
                this.sortAscendingItem.Click += new RoutedEventHandler(this.HandleSortAscendingClick);
                this.ContextMenu.Items.Add(sortAscendingItem);

                this.sortDescendingItem = new X1MenuItem("SortColumnsDescendingButton");
                this.sortDescendingItem.IsCheckable = true;
                this.sortDescendingItem.Click += new RoutedEventHandler(this.HandleSortDescendingClick);
                this.ContextMenu.Items.Add(sortDescendingItem);

                this.ContextMenu.Items.Add(new Separator());
                this.ContextMenu.Items.Add(new X1MenuItem(Commands.ShowColumnChooser));
            }

            this.sortAscendingItem.IsChecked = false;
            this.sortDescendingItem.IsChecked = false;

            // The check marks come from the arrow image currently shown, so they match the last
            // UpdateSortArrow.
            if (this.upDownImage.Source == ColumnHeader.sortUpImage)
            {
                this.sortAscendingItem.IsChecked = true;
            }
            else if (this.upDownImage.Source == ColumnHeader.sortDownImage)
            {
                this.sortDescendingItem.IsChecked = true;
            }
        }

        private void DoMenuSortClick(bool ascending)
        {
            bool isSortedAscending; int totalSortLevels;
            bool addField = false;
            // addField is true when GetColumnSortInfo returns true and reports more than one sort
            // level. It goes in the same argument slot as the Shift state of a left click.
            if (ToLogic.GetColumnSortInfo(this.id, out isSortedAscending, out totalSortLevels) &&
                totalSortLevels > 1)
            {
                addField = true;
            }

            ToLogic.HandleColumnClick(this.id, addField, true, ascending);
            App.MainForm.ListPane.Refresh();
        }

        private void HandleSortAscendingClick(object sender, RoutedEventArgs args)
        {
            this.DoMenuSortClick(true);
        }

        private void HandleSortDescendingClick(object sender, RoutedEventArgs args)
        {
            this.DoMenuSortClick(false);
        }

        /// <summary>
        /// Allocates the GCHandle on first read and returns the same pointer afterwards until Free
        /// is called.
        /// </summary>
        public IntPtr Handle
        {
            get
            {
                if (!this.handle.IsAllocated)
                {
                    this.handle = GCHandle.Alloc(this);
                }
                return GCHandle.ToIntPtr(this.handle);
            }
        }

        public int ID
        {
            get
            {
                return this.id;
            }
            set
            {
                this.id = value;
            }
        }

        public int InternalID
        {
            get
            {
                return this.internalID;
            }
            set
            {
                this.internalID = value;
            }
        }

        public int Left
        {
            get
            {
                return this.left;
            }
            set
            {
                this.left = value;
            }
        }

        /// <summary>
        /// The grid column is kept 4 pixels narrower than the reported width. Example: setting 100
        /// stores 96, and the getter returns 100. Values below 4 become 4, which stores 0.
        /// </summary>
        public int ColumnWidth
        {
            get
            {
                return (int)(this.columnDefinition.Width.Value + 4.0);
            }
            set
            {
                if (value < 4)
                {
                    value = 4;
                }
                this.columnDefinition.Width = new GridLength(value - 4);
            }
        }

        public int Top
        {
            get
            {
                return this.top;
            }
            set
            {
                this.top = value;
            }
        }

        public int PanelHeight
        {
            get
            {
                return this.height;
            }
            set
            {
                this.height = value;
            }
        }

        public bool PanelVisible
        {
            get
            {
                return this.panel.Visible;
            }
        }

        public string Text
        {
            get
            {
                return this.label.Text;
            }
            set
            {
                this.label.Text = value;
            }
        }

        public string EditText
        {
            get
            {
                return this.edit.Text;
            }
            set
            {
                // The guard keeps this programmatic write from running the search handling.
                this.inHandleTextChanged = true;
                this.edit.Text = value;
                this.inHandleTextChanged = false;
            }
        }

        public bool HasFocus
        {
            get
            {
                return this.edit.IsFocused;
            }
        }

        public int FieldIndex
        {
            get
            {
                return this.fieldIndex;
            }
        }

        public bool IsSortedAscending
        {
            get
            {
                return this.upDownImage.Source == ColumnHeader.sortUpImage;
            }
        }

        public bool IsSortedDescending
        {
            get
            {
                return this.upDownImage.Source == ColumnHeader.sortDownImage;
            }
        }

        public static int MaxSortLevels
        {
            get
            {
                return ColumnHeader.MAX_SORT_LEVELS;
            }
        }

        public string SortLevelText
        {
            get
            {
                return this.sortLevel.Text;
            }
        }

        public bool IsRightAligned
        {
            get
            {
                return this.isRightAligned;
            }
        }

        public ColumnDefinition ColumnDef
        {
            get
            {
                return this.columnDefinition;
            }
        }

        public ColumnDefinition SplitterColumnDef
        {
            get
            {
                return this.splitterColumnDef;
            }
        }

        public GridSplitter Splitter
        {
            get
            {
                return this.splitter;
            }
        }

        public Border SplitterLine
        {
            get
            {
                return this.splitterLine;
            }
        }

        /// <summary>
        /// True only while the edit field carries the sar brush set by the search handling outside
        /// STANDARD_REFINE mode.
        /// </summary>
        public bool Refining
        {
            get
            {
                return (this.edit.Background == App.MainForm.sarBrush);
            }
        }

        public string ColumnName
        {
            get
            {
                return this.columnName;
            }
        }

        /// <summary>
        /// Static, so one value is shared by all headers.
        /// </summary>
        public static bool SearchEditFieldsVisible 
        { 
            get { return searchEditFieldsVisible; }
            set { searchEditFieldsVisible = value;}
        }
    }
}
