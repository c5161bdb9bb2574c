/*
 * Manages the row of column headers for a results tab. ColumnHeader objects are kept in two lists:
 * an ordered visible list and a separate invisible list. Rebuild lays the visible headers into a
 * WPF Grid, giving each header its own splitter column. Each panel is tied to a tab through a
 * GCHandle pointer stored by ToLogic, so InitPanel and FromHandle convert between a tab's IntPtr
 * and the managed panel. ToLogic fills the lists through SetVisibleRowLength, SetInvisibleLength
 * and SetHeader, while ShowHeader, HideHeader and mouse dragging reorder them, then rebuild the
 * grid and reset the list pane's cell grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices;

namespace DALLATIX
{
    public class ColumnHeaderPanel
    {
        /// <summary>
        /// Height of the label strip alone. PanelHeight adds FIELD_HEIGHT when search edit fields
        /// are shown, giving 16 + 28 = 44; otherwise it is 16.
        /// </summary>
        private const int LABEL_HEIGHT = 16;
        private const int FIELD_HEIGHT = 28;

        /// <summary>
        /// Makes this panel reachable from the pointer handed to ToLogic. It is allocated in the
        /// constructor and released only by Free, so the panel stays alive until Free is called.
        /// </summary>
        private GCHandle handle;
        
        /// <summary>
        /// Incremented by AddHeader to hand out keys and never decremented, so keys are not reused
        /// after headers are hidden.
        /// </summary>
        private int headerCount;
        private int height;
        private Boolean visible;

        private Grid grid;
        private DragAdorner dragAdorner;
        private AdornerLayer dragLayer;
        /// <summary>
        /// Non-null only between BeginDrag and HandleMouseUp; the Dragging property tests it.
        /// </summary>
        private ColumnHeader dragHeader;
        /// <summary>
        /// The point inside the dragged header where it was grabbed. It is used to place the
        /// adorner and to find the header's right edge while dragging.
        /// </summary>
        private Point dragOffset;

        /// <summary>
        /// The order of this list is the on-screen column order; Rebuild puts entry i in grid
        /// column i * 2.
        /// </summary>
        public List<ColumnHeader> visibleHeaders;
        public List<ColumnHeader> invisibleHeaders;
        /// <summary>
        /// The panel whose grid was last put on screen by setting Visible to true.
        /// </summary>
        public static ColumnHeaderPanel visiblePanel;

        /// <summary>
        /// Turns a pointer made by GCHandle.ToIntPtr, as stored by InitPanel, back into the panel.
        /// The handle must not have been freed by Free.
        /// </summary>
        public static ColumnHeaderPanel FromHandle(IntPtr handle)
        {
            return (ColumnHeaderPanel)GCHandle.FromIntPtr(handle).Target;
        }
        
        public static int PanelHeight {
            get 
            {
                if (ColumnHeader.SearchEditFieldsVisible)
                    return LABEL_HEIGHT + FIELD_HEIGHT;
                else
                    return LABEL_HEIGHT;
            }
        }

        /// <summary>
        /// Loads the shared sort images on any call where sortUpImage is still null, and freezes
        /// them so they are read-only and usable from any thread. It then reuses the tab's existing
        /// panel, or creates one and stores its handle with ToLogic, before asking ToLogic to set
        /// up the tab's header panels.
        /// </summary>
        public static void InitPanel(Int32 tabid)
        {
            IntPtr pHandle = ToLogic.GetTabHeaderPanel(tabid);
            String imagePath;
            // If the up-image resource is not found, sortUpImage stays null, so both images are
            // looked up again on the next call.
            if (ColumnHeader.sortUpImage == null)
            {
                if (ToLogic.GetResourcePath("images\\SortUpImg.bmp", out imagePath))
                {
                    ColumnHeader.sortUpImage = new BitmapImage(new Uri(imagePath, UriKind.Absolute));
                    ColumnHeader.sortUpImage.Freeze();
                }
                if (ToLogic.GetResourcePath("images\\SortDownImg.bmp", out imagePath))
                {
                    ColumnHeader.sortDownImage = new BitmapImage(new Uri(imagePath, UriKind.Absolute));
                    ColumnHeader.sortDownImage.Freeze();
                }
            }
            ColumnHeaderPanel cPanel;
            // A zero pointer means ToLogic holds no panel for this tab yet.
            if (IntPtr.Zero.Equals(pHandle))
            {
                // No panel yet.  Create one
                cPanel = new ColumnHeaderPanel();
                ToLogic.SetTabHeaderPanel(tabid, GCHandle.ToIntPtr(cPanel.handle));
            }
            else
            {
                // already have one, use it
                cPanel = ColumnHeaderPanel.FromHandle(pHandle);
            }

            ToLogic.SetTabHeaderPaintBox(tabid, 1);
            ToLogic.InitColumnHeaderPanels(tabid);
        }

        // Set the width of the header panel and width of the entire list at once.
        // The two widths are separated since the header panel should be the width
        // of the list pane as a whole (not based on the columns in the search layout).
        public static void FixHeaderWidths()
        {
            // Reads the current tab's panel and sets the list row width to the summed widths of
            // its visible columns. GetCurTabHeaderPanel must return a handle that has not been
            // freed.
            ColumnHeaderPanel headerPanel = FromHandle(ToLogic.GetCurTabHeaderPanel());
            ListPane.listPane.SetRowWidth(headerPanel.GetLongestRowWidth());
        }        
        
        // In the case where a logical range is being used with a dropdown box, need
        // to fix the dropdown after an item disappears/appears
        public void FixRangeDropDowns()
        {
            foreach (ColumnHeader header in visibleHeaders)
            {
                header.FixRangeDropDown();
            }
        }

        /// <summary>
        /// Starts with both lists empty and the panel hidden; the grid has one row that all headers
        /// and splitters share. The GCHandle is allocated last, so FromHandle works for this panel
        /// until Free is called.
        /// </summary>
        public ColumnHeaderPanel()
        {
            visibleHeaders = new List<ColumnHeader>();
            invisibleHeaders = new List<ColumnHeader>();

            headerCount = 0;
            visible = false;

            grid = new Grid();
            grid.Height = 45;

            grid.RowDefinitions.Add(new RowDefinition());

            grid.Background = App.MainForm.columnHeaderBrush;
            grid.Margin = new Thickness(0, 0, 0, 2);
            handle = GCHandle.Alloc(this);
        }

        public int AddHeader(ColumnHeader header, Boolean updateSize)
        {
            // Returns the count before incrementing, so the first header gets 0, the second gets
            // 1, and so on. The header is always appended to the visible list, and the grid is not
            // rebuilt here.
            int headerKey = headerCount++;

            visibleHeaders.Add(header);

            return headerKey;
        }

        /// <summary>
        /// Rebuilds the grid from scratch to match visibleHeaders. With three headers the columns
        /// are header0, splitter0, header1, splitter1, header2, splitter2, then one extra column
        /// that takes the remaining width. Every entry must be non-null, because its column
        /// definitions and splitter parts are read.
        /// </summary>
        public void Rebuild()
        {
            // Everything is removed first, so each header, splitter and column definition can be
            // added back in its new position.
            grid.Children.Clear();
            grid.ColumnDefinitions.Clear();

            for (int i = 0; i < visibleHeaders.Count; ++i)
            {
                ColumnHeader header = visibleHeaders[i];

                Grid.SetRow(header, 0);
                Grid.SetColumn(header, i * 2);

                grid.ColumnDefinitions.Add(header.ColumnDef);

                grid.Children.Add(header);

                // Need a seperate column for the splitter
                grid.ColumnDefinitions.Add(header.SplitterColumnDef);

                Grid.SetColumn(header.Splitter, i * 2 + 1);
                Grid.SetColumn(header.SplitterLine, i * 2 + 1);

                grid.Children.Add(header.Splitter);
                grid.Children.Add(header.SplitterLine);
            }

            grid.ColumnDefinitions.Add(new ColumnDefinition());
        }

        /// <summary>
        /// Moves the invisible header with this ID into the visible list at index column; row is
        /// not used. The loop returns right after changing the list, so enumeration never continues
        /// over a modified list. An unknown ID does nothing, and column must lie between 0 and
        /// visibleHeaders.Count or Insert throws.
        /// </summary>
        public void ShowHeader(int id, int row, int column)
        {
            foreach (ColumnHeader header in invisibleHeaders)
            {
                if (header.ID == id)
                {
                    invisibleHeaders.Remove(header);

                    visibleHeaders.Insert(column, header);
                    Rebuild();
                    App.MainForm.ListPane.ResetCellGrid();

                    return;
                }
            }
        }

        /// <summary>
        /// Returns true when a visible header with this ID was moved to the end of the invisible
        /// list, and false when none matched. Before the main window has loaded, only the lists
        /// change; the grid and cell grid are left as they are.
        /// </summary>
        public Boolean HideHeader(int id)
        {
            foreach (ColumnHeader header in visibleHeaders)
            {
                if (header.ID == id)
                {
                    visibleHeaders.Remove(header);
                    invisibleHeaders.Add(header);
                    if (App.MainForm.IsLoaded)
                    {
                        Rebuild();
                        App.MainForm.ListPane.ResetCellGrid();
                    }
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Searches the visible headers first, then the invisible ones, and returns the first
        /// exact, case-sensitive name match, or null.
        /// </summary>
        public ColumnHeader FindHeaderByColumnName(String name)
        {
            foreach (ColumnHeader header in visibleHeaders)
            {
                if (header.ColumnName == name)
                    return header;
            }
            foreach (ColumnHeader header in invisibleHeaders)
            {
                if (header.ColumnName == name)
                    return header;
            }

            return null;
        }
        
        /// <summary>
        /// Grows the visible list with null slots up to length, so SetHeader can fill them by
        /// index; row is ignored. A length of 0 empties the list, and a smaller non-zero length
        /// leaves it unchanged.
        /// </summary>
        public void SetVisibleRowLength(int row, int length)
        {
            if (length == 0)
                visibleHeaders.Clear();

            while (visibleHeaders.Count < length)
                visibleHeaders.Add(null);
        }

        /// <summary>
        /// Follows the same rule as SetVisibleRowLength, applied to the invisible list.
        /// </summary>
        public void SetInvisibleLength(int length)
        {
            if (length == 0)
                invisibleHeaders.Clear();

            while (invisibleHeaders.Count < length)
                invisibleHeaders.Add(null);
        }

		/// <summary>
		/// A negative row selects the invisible list and any other row the visible one;
		/// GetNumHeaders gives the same answer.
		/// </summary>
		public int RowLength(int row) {
			if(row < 0)
				return invisibleHeaders.Count;

			return visibleHeaders.Count;
		}

        /// <summary>
        /// Returns each visible header ID followed by a newline, in column order. An empty list
        /// gives an empty string, and a null slot throws.
        /// </summary>
        public String GetVisibleHeaders()
        {
            StringBuilder res = new StringBuilder();

            foreach (ColumnHeader header in visibleHeaders)
            {
                res.Append(header.ID);
                res.Append("\n");
            }

            return res.ToString();
        }

        public String GetInvisibleHeaders()
        {
            StringBuilder res = new StringBuilder();

            foreach (ColumnHeader header in invisibleHeaders)
            {
                res.Append(header.ID);
                res.Append("\n");
            }

            return res.ToString();
        }

        /// <summary>
        /// j selects the list: a negative j reads invisibleHeaders[i], otherwise visibleHeaders[j],
        /// so i is used only for invisible headers.
        /// </summary>
        public ColumnHeader GetHeader(int i, int j)
        {
            if (j < 0)
                return invisibleHeaders[i];
            else
                return visibleHeaders[j];
        }

        /// <summary>
        /// Uses the same index rule as GetHeader. A visible slot must already exist, and the grid
        /// is rebuilt only once no null slot remains, so filling the slots one by one rebuilds
        /// after the last. The invisible list grows with nulls as needed; for example, i = 3 on an
        /// empty list adds four slots.
        /// </summary>
        public void SetHeader(ColumnHeader header, int i, int j)
        {
            if (j >= 0)
            {
                visibleHeaders[j] = header;

                if (!visibleHeaders.Contains(null))
                    Rebuild();
            }
            else
            {
                while (i >= invisibleHeaders.Count)
                    invisibleHeaders.Add(null);

                invisibleHeaders[i] = header;
            }
        }

        /// <summary>
        /// Checks only the visible headers.
        /// </summary>
        public Boolean AnyHeaderHasFocus()
        {
            foreach (ColumnHeader header in visibleHeaders)
            {
                if (header.HasFocus)
                    return true;
            }

            return false;
        }

        public int GetNumHeaders(int row)
        {
            if (row < 0)
                return invisibleHeaders.Count;
            else
                return visibleHeaders.Count;
        }

        /// <summary>
        /// Always returns row 0, matching the single grid row and RowCount.
        /// </summary>
        public int GetHeaderRow(int ID)
        {
            return 0;
        }

        /// <summary>
        /// Returns the position in visible order, or 0 when no visible header has this ID, which is
        /// the same value as for the first column.
        /// </summary>
        public int GetHeaderColumn(int ID)
        {
            for(int i = 0; i < visibleHeaders.Count; ++ i) {
		if(visibleHeaders[i].ID == ID)
		    return i;
            }
            return 0;
        }

        // tracking for mouse-based header dragging

        public Boolean Dragging { get { return dragHeader != null; } }

        /// <summary>
        /// Shows a copy of the header under the mouse through an adorner on the grid's adorner
        /// layer. It then captures the mouse to the grid, so moves and the release reach these
        /// handlers even outside the grid.
        /// </summary>
        public void BeginDrag(ColumnHeader header, Point offset)
        {
            dragHeader = header;
            dragOffset = offset;

            dragLayer = AdornerLayer.GetAdornerLayer(grid);
            dragAdorner = new DragAdorner(grid, header, dragLayer, offset);

            dragLayer.Add(dragAdorner);
            grid.PreviewMouseMove += HandlePreviewMouseMove;
            grid.MouseUp += HandleMouseUp;
            Mouse.Capture(grid);
        }

        /// <summary>
        /// Swaps the dragged header with a neighbour when it crosses that neighbour's midpoint, at
        /// most once per move event. To move left, the mouse must be left of the left header's half
        /// width. To move right, the dragged header's right edge (mouse X plus its width minus the
        /// grab offset) must pass the right header's midpoint. For example, mouse X 10 in a
        /// 100-wide right header, with width 80 and offset 30, gives 60 &gt; 50, so the header
        /// moves right.
        /// </summary>
        private void HandlePreviewMouseMove(Object sender, MouseEventArgs args)
        {
            // Redraws the adorner so the copy follows the mouse.
            dragLayer.Update();
            args.Handled = true;

            int headerIndex = visibleHeaders.IndexOf(dragHeader);
            if (headerIndex > 0)
            {
                // we aren't the left-most column, so check the column to our left
                ColumnHeader leftHeader = visibleHeaders[headerIndex - 1];
                Point localPos = args.GetPosition(leftHeader);
                if (localPos.X < leftHeader.ActualWidth/2)
                {
                    // over half into the left-hand column; move over
                    MoveHeader(dragHeader, headerIndex - 1);
                    // Returning here stops the right-hand check from using headerIndex, which is
                    // stale after the move.
                    return;
                }
            }

            if (headerIndex < visibleHeaders.Count - 1)
            {
                // we aren't the right-most column, so check the column to our right
                ColumnHeader rightHeader = visibleHeaders[headerIndex + 1];
                Point localPos = args.GetPosition(rightHeader);
                if (localPos.X + dragHeader.ActualWidth - dragOffset.X > rightHeader.ActualWidth/2)
                {
                    MoveHeader(dragHeader, headerIndex + 1);
                }
            }
        }

        /// <summary>
        /// Ends the drag: releases capture, removes the adorner, and unhooks both handlers so the
        /// next BeginDrag does not attach them twice. It then repaints the list and saves the
        /// search layout with the new order.
        /// </summary>
        private void HandleMouseUp(Object sender, MouseEventArgs args)
        {
            Mouse.Capture(null);
            dragLayer.Remove(dragAdorner);
            dragAdorner = null;
            grid.PreviewMouseMove -= HandlePreviewMouseMove;
            grid.MouseUp -= HandleMouseUp;
            dragHeader = null;
            ListPane.listPane.ForceFullPaint();
            App.MainForm.SaveCurrentSearchLayout();
        }

        /// <summary>
        /// Remove followed by Insert places the header at index in the shortened list, which is the
        /// neighbour's old slot when index is one step away.
        /// </summary>
        private void MoveHeader(ColumnHeader header, int index)
        {
            visibleHeaders.Remove(header);
            visibleHeaders.Insert(index, header);

            Rebuild();
        }
        
        /// <summary>
        /// Only true does more than store the flag: it empties the results pane's header area and
        /// puts this grid in it. Setting false leaves the grid where it is.
        /// </summary>
        public Boolean Visible
        {
            get
            {
                return visible;
            }
            set
            {
                visible = value;

                if (visible == true)
                {
                    App.MainForm.ResultsPane.ColumnHeaders.Children.Clear();
                    App.MainForm.ResultsPane.ColumnHeaders.Children.Add(grid);
                    visiblePanel = this;
                    App.MainForm.columnHeadersNeedRefresh = true;
                }
            }
        }

        public int RowCount
        {
            get
            {
                return 1;
            }
        }

        public int Height
        {
            get
            {
                return height;
            }
            set
            {
                height = value;
            }
        }

        public void RefreshHeaders()
        {
            foreach (ColumnHeader header in visibleHeaders)
            {
                header.Refresh();
            }
        }
        
        public Boolean IsVisibleHeader(ColumnHeader header)
        {
            return visibleHeaders.Contains(header);
        }

        /// <summary>
        /// Walks the visible headers left to right, subtracting each width plus one for the
        /// divider, and returns the header that contains x along with its index. For widths 100 and
        /// 50, x = 120 leaves 120 - 101 = 19 &lt;= 50, giving the second header with index 1. Past
        /// the last column it returns null, with index equal to the visible count.
        /// </summary>
        public ColumnHeader ColumnFromX(int x, out int index)
        {
            index = 0;

            foreach (ColumnHeader header in visibleHeaders)
            {
                if (x <= header.ColumnWidth)
                    return header;

                x -= header.ColumnWidth + 1;    // one for divider
                index++;
            }

            return null;
        }

        /// <summary>
        /// Sums the visible widths without the one-pixel dividers that ColumnFromX counts.
        /// </summary>
        private int GetLongestRowWidth()
        {
            int longestRow = 0;

            foreach (ColumnHeader header in visibleHeaders)
            {
                longestRow += header.ColumnWidth;
            }

            return longestRow;
        }

        /// <summary>
        /// Releases the handle, after which the pointer stored for the tab no longer works with
        /// FromHandle. Freeing an already freed GCHandle throws, so call this at most once.
        /// </summary>
        public void Free()
        {
            handle.Free();
        }
    }

    /// <summary>
    /// Adorner created by BeginDrag that paints a VisualBrush of the dragged header at the mouse,
    /// shifted by the grab offset so the same point stays under the cursor. It is excluded from hit
    /// testing so it does not cover the elements beneath it.
    /// </summary>
    class DragAdorner : Adorner
    {
        private VisualBrush brush;
        private UIElement visual;
        private AdornerLayer layer;
        private Point offset;

        public DragAdorner(UIElement owner, UIElement visual, AdornerLayer layer, Point offset)
            : base(owner)
        {
            brush = new VisualBrush(visual);
            this.visual = visual;
            this.layer = layer;
            this.offset = offset;
            this.IsHitTestVisible = false;
        }

        /// <summary>
        /// Reads the mouse position in layer coordinates on each render. For example, the mouse at
        /// (200, 10) with offset (30, 8) draws the copy from (170, 2), at the header's desired
        /// size.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            Point mousePos = Mouse.GetPosition(layer);

            mousePos.X -= offset.X;
            mousePos.Y -= offset.Y;

            Rect mouseRect = new Rect(mousePos, new Size(visual.DesiredSize.Width, visual.DesiredSize.Height));
            drawingContext.DrawRectangle(brush, null, mouseRect);
        }
    }
}
