/*
 * Draws search results as a grid of rows and columns inside a single WPF Border, and turns
 * keyboard, mouse and scrollbar input into selection and scrolling calls on ToLogic. Refresh only
 * sets a flag and shortens the idle timer. Idle then calls Paint, which checks under the DB lock
 * that every shown item is cached, rebuilds text for dirty rows in PaintRow, and calls DrawCells.
 * DrawCells draws into whichever of the two VisualHost buffers is hidden and then swaps it in.
 * Scrolling is kept in pixels (scrollPos), snapped to row boundaries, and firstVisibleRow and
 * rowOffset are derived from it. The per-row arrays are sized by ResizeCellGrid and indexed by
 * visible row, so ResizeCellGrid must run before any painting.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using System.Text;

namespace DALLATIX {

	// Acts as one cell grid in the results pane.

	// If a row is selected, its background is highlight color and its foreground is
	// highlight text color. To help the user identify query highlights, if a term is
	// associated with a color, that term is rendered in one of NUM_HIGHLIGHT_COLORS colors.

	public class ListPane : Border {

		/// <summary>
		/// Size of highlightColors; entry i is filled from Utils.GetHighlightColor(i) in the
		/// constructor.
		/// </summary>
		public const int NUM_HIGHLIGHT_COLORS = 5;
		/// <summary>
		/// PaintRow cuts field text to this many characters before formatting it, and highlight
		/// color arrays are sized from the cut text.
		/// </summary>
		const int MAX_CELL_TEXT_LENGTH = 256;
		/// <summary>
		/// Pixel height of one row. Every conversion between pixels and rows divides or multiplies
		/// by rowHeight.
		/// </summary>
		const int DEFAULT_ROW_HEIGHT = 18;
		// Options for selecting list pane rows
		const int SET_LAST_SELECTED = 1;
		/// <summary>
		/// These flag values are distinct bits, so callers can OR them together, as the arrow key
		/// handlers do.
		/// </summary>
		const int SET_USER_SELECTED = 2;
		const int SET_USER_WITH_LAST = 16;

		/// <summary>
		/// One wheel notch in MouseWheelEventArgs.Delta units. HandleMouseWheel divides by it using
		/// integer division, so a delta smaller than 120 scrolls nothing.
		/// </summary>
		const int WHEEL_DELTA = 120;

		/// <summary>
		/// Becomes true the first time ClientWidth or ClientHeight is read, because each of them
		/// calls Initialize once.
		/// </summary>
		bool initialized;
		/// <summary>
		/// Starts true so that the first Idle call paints.
		/// </summary>
		bool needsRefresh;
		/// <summary>
		/// Shown as Child in place of the buffers when there are no rows.
		/// </summary>
		TextBlock emptyMessage;

		/// <summary>
		/// Returns 0 while the main form has no list pane. Reading ClientWidth can trigger
		/// Initialize.
		/// </summary>
		public static int GetListPaneClientWidth() {
			if (App.MainForm.ListPane != null) {
				return App.MainForm.ListPane.ClientWidth;
			}
			return 0;
		}

		public static int GetListPaneClientHeight() {
			if (App.MainForm.ListPane != null) {
				return App.MainForm.ListPane.ClientHeight;
			}
			return 0;
		}

		/// <summary>
		/// The static listPane field makes this a single instance; a second construction throws.
		/// </summary>
		public ListPane() {
			if (listPane != null) {
				throw new Exception("Attempt to create more than one list pane");
			}
			listPane = this;

			BorderThickness = new Thickness(0);
			Background = Brushes.White;
			clientHeight = 500; // when we get sized, don't assume we're zero-height
			initialized = false;
			needsRefresh = true;

			emptyMessage = new TextBlock();
			emptyMessage.Margin = new Thickness(10, 10, 0, 0);

			// Preview (tunnelling) events reach the pane before its VisualHost child. The
			// right-button handlers use bubbling events.
			PreviewMouseLeftButtonDown += HandleLeftMouseDown;
			PreviewMouseMove += HandleMouseMove;
			PreviewMouseLeftButtonUp += HandleLeftMouseUp;
			MouseLeave += HandleMouseLeave;
			MouseRightButtonDown += HandleRightMouseDown;
			MouseRightButtonUp += HandleRightMouseUp;

			rowSeparatorBrush = new SolidColorBrush(Color.FromArgb(255, 230, 230, 230));
			cellBorderThickness = new Thickness(0, 0, 0, 1);

			// Holds one icon per file extension, filled lazily by PaintRow.
			extIcons = new Dictionary<string, BitmapSource>();
			smallFolderIcon = IconHelper.LoadSmallFolderIcon();

			highlightColors = new SolidColorBrush[NUM_HIGHLIGHT_COLORS];
			for (int i = 0; i < NUM_HIGHLIGHT_COLORS; i++) {
				highlightColors[i] = new SolidColorBrush(Utils.GetHighlightColor(i));
			}

			ContextMenu = new ContextMenu();

			// start in known state
			newScrollPos = -1;

			// One buffer is shown as Child while DrawCells draws into the other; DrawCells then
			// swaps them.
			buffers	= new VisualHost[2];
			buffers[0] = new VisualHost();
			buffers[1] = new VisualHost();
			buffer = 0;
			this.Child = buffers[buffer];

			cellText = new List<FormattedText[]>();
			toolTipText = "";

			paintCalled = false;
			ClipToBounds = true;
			rowWidth = 0; // default
			rowHeight = DEFAULT_ROW_HEIGHT;

			// These objects own the handles that GetItemNums passes to ToLogic. Cleanup disposes
			// them.
			firstVisibleItemNum = new DataSourceItemNum();
			lastVisibleItemNum = new DataSourceItemNum();
			lastSelectedItemNum = new DataSourceItemNum();
			interestItemNum = new DataSourceItemNum();
			aboutToBeSelectedItemNum = new DataSourceItemNum();
			shiftAnchor = new DataSourceItemNum();
		}

		/// <summary>
		/// Called lazily from the ClientWidth and ClientHeight getters. It passes fixed numbers to
		/// ToLogic, not the current size.
		/// </summary>
		private void Initialize() {
			ToLogic.SetupListPaneSize(96, 500, 500);
			initialized = true;
		}

		/// <summary>
		/// The raw handles stay usable only until Cleanup disposes their owners.
		/// </summary>
		public void GetItemNums(out nint firstVisible, out nint lastVisible,
			out nint lastSelected, out nint interest, out nint aboutToBeSelected,
			out nint shiftAnchor) {
			firstVisible = firstVisibleItemNum.Handle;
			lastVisible = lastVisibleItemNum.Handle;
			lastSelected = lastSelectedItemNum.Handle;
			interest = interestItemNum.Handle;
			aboutToBeSelected = aboutToBeSelectedItemNum.Handle;
			shiftAnchor = this.shiftAnchor.Handle;
		}

		/// <summary>
		/// Handles obtained from GetItemNums must not be used after this call.
		/// </summary>
		public void Cleanup() {
			firstVisibleItemNum.Dispose();
			lastVisibleItemNum.Dispose();
			lastSelectedItemNum.Dispose();
			interestItemNum.Dispose();
			aboutToBeSelectedItemNum.Dispose();
			shiftAnchor.Dispose();
		}

		/// <summary>
		/// Runs deferred work. Headers are refreshed before Paint so the visible columns match what
		/// gets drawn. A stored thumb-drag position is applied here, so many ThumbTrack events
		/// collapse into one ScrollTo.
		/// </summary>
		public void Idle() {
			if (needsRefresh) {
				ColumnHeaderPanel headerPanel = ColumnHeaderPanel.visiblePanel;
				if (headerPanel != null) {
					headerPanel.RefreshHeaders();
				}
				Paint();
				needsRefresh = false;
			}
			if (newScrollPos != -1) {
				ScrollTo(newScrollPos);
				newScrollPos = -1;
			}
		}

		/// <summary>
		/// Only the first call after a paint logs and sets the idle timer to 1 ms so Idle runs
		/// soon. While a resize is in progress the timer is left alone, and that call clears
		/// resizing.
		/// </summary>
		public void Refresh() {
			if (!needsRefresh) {
				PerfLog.LogEvent(PerfEvents.REFRESH_LISTPANE, "List pane needs refresh");
				needsRefresh = true;
				if (!resizing && App.MainForm.idleTimer != null) {
					App.MainForm.idleTimer.Interval = TimeSpan.FromMilliseconds(1);
				}
				resizing = false;
			}
		}

		/// <summary>
		/// Rebuilds the grid when the height changed or force is set. If not forced and rows are
		/// aligned (rowOffset 0), it stops when the row count is unchanged. Example with rowHeight
		/// 18: 500 px gives (500+17)/18 = 28 rows and 495 px gives 512/18 = 28, so only
		/// clientHeight is updated.
		/// </summary>
		public void DoResize(int newHeight, bool force) {
			if (force || newHeight != clientHeight) {
				clientHeight = newHeight;
				if (!force && rowOffset == 0) {
					int newShownRowCount = Math.Max(1, (clientHeight + rowHeight - 1) / rowHeight);
					if (newShownRowCount == shownRowCount) {
						return; // No change
					}
				}
				resizing = true;
				ResizeCellGrid();
				int oldShownRowCount = shownRowCount;
				CalcNewShownRowCount();
				// Rows added by the resize get item number -2. Paint skips rows with negative item
				// numbers until the repeated search fills them in.
				ToLogic.EnsureListpaneItemnumsArrayLength(shownRowCount);
				for (int i = oldShownRowCount; i < shownRowCount; i++) {
					ToLogic.SetListpaneItemnum(i, -2);
				}
				ToLogic.ListpanePerformCurrentSearchAgain();
				FixScroll();
				UpdateScrollBar(true, true);
			}
		}

		/// <summary>
		/// Marks every row dirty and schedules a paint through Idle.
		/// </summary>
		public void ForceFullPaint() {
			AllItemsNeedPainting();
			Refresh();
		}

		/// <summary>
		/// Takes the ceiling of clientHeight/rowHeight with a minimum of 1. ShownRowCount is
		/// assigned only on change because its setter reallocates the paint flags.
		/// </summary>
		private void CalcNewShownRowCount() {
			int newShownRowCount = Math.Max(1, (clientHeight + rowHeight - 1) / rowHeight);
			if (newShownRowCount != shownRowCount) {
				ShownRowCount = newShownRowCount;
			}
		}

		/// <summary>
		/// All positions are in pixels; ScrollTo clamps them. ThumbTrack only stores the target,
		/// which Idle applies later.
		/// </summary>
		public void HandleVScroll(ScrollEventArgs args) {
			switch (args.ScrollEventType) {
			case ScrollEventType.First:
				ScrollTo(0);
				break;
			case ScrollEventType.Last:
				ScrollTo(totalRowCount * rowHeight);
				break;
			case ScrollEventType.SmallDecrement:
				ScrollTo(scrollPos - rowHeight);
				break;
			case ScrollEventType.SmallIncrement:
				ScrollTo(scrollPos + rowHeight);
				break;
			case ScrollEventType.LargeDecrement:
				ScrollTo(scrollPos - ClientHeight);
				break;
			case ScrollEventType.LargeIncrement:
				ScrollTo(scrollPos + ClientHeight);
				break;
			case ScrollEventType.ThumbPosition:
				ScrollTo((int)args.NewValue);
				break;
			case ScrollEventType.ThumbTrack:
				newScrollPos = (int)args.NewValue;
				break;
			}
		}

		// Does the necessary logical work to move the scrollbar, then marks the
		// list pane as needing a refresh so the UI actually moves.

		public void ScrollTo(int y) {
			ScrollTo(y, IntPtr.Zero);
		}

		/// <summary>
		/// Clamps y into 0..totalRowCount*rowHeight-clientHeight and snaps it down to a row
		/// boundary. At the bottom it adds back the partial row so the last row is fully visible.
		/// Example: 100 rows, rowHeight 18, clientHeight 500, 28 shown rows gives max 1300, snapped
		/// to 1296, plus 28*18-500 = 4, so 1300 and firstVisibleRow 72.
		/// </summary>
		public void ScrollTo(int y, nint itemList) {
			// No work if there's no position to change
			if (scrollPos != y) {
				bool scrollAPage = false;
				bool scrolledAboveTop = y <= 0;
				if (scrolledAboveTop) {
					scrollPos = 0;
				}
				else {
					scrollPos = y;
				}
				bool scrolledBelowBottom =
					scrollPos >= totalRowCount * rowHeight - clientHeight;
				if (scrolledBelowBottom) {
					scrollPos = totalRowCount * rowHeight - clientHeight;
					// If the content does not fill the window, the computed bottom is zero or
					// negative, so the position is pinned to the top instead.
					if (scrollPos > 0) {
						scrollAPage = true;
					}
					else {
						scrolledBelowBottom = false;
						scrolledAboveTop = true;
						scrollPos = 0;
						scrollAPage = false;
					}
				}
				if (!scrolledAboveTop && !scrolledBelowBottom &&
					(totalRowCount != shownRowCount)) {
					scrollAPage = false;
				}
				// When scrollAPage is set, the extra shownRowCount*rowHeight-clientHeight pixels
				// bring the last row's bottom edge to the window's bottom.
				scrollPos -= scrollPos % rowHeight;
				if (scrollAPage) {
					scrollPos += shownRowCount * rowHeight - clientHeight;
				}
				firstVisibleRow = scrollPos / rowHeight;
				// These cached item numbers are reset to -1 before ListPaneScrollHelper is called
				// with the item list.
				firstVisibleItemNum.Value = -1;
				lastVisibleItemNum.Value = -1;
				interestItemNum.Value = -1;
				ToLogic.ListPaneScrollHelper(itemList);
				UpdateScrollBar(true, true);
				AllItemsNeedPainting();
				Refresh();
			}
		}

		/// <summary>
		/// Scrolls to the top, then selects row 0 as visible row 0.
		/// </summary>
		public void SelectFirst(nint itemList) {
			SetScrollPos(0, itemList);
			ToLogic.SelectListPaneRow(0, itemList, true, SET_USER_SELECTED | SET_USER_WITH_LAST, 0, true);
		}

		/// <summary>
		/// TotalRowCount is updated first so that ScrollTo clamps against the current count. The
		/// oversized target itemListCount*rowHeight is clamped to the bottom.
		/// </summary>
		void SelectLast(nint itemList) {
			int itemListCount = ToLogic.GetItemListCount(itemList);
			if (itemListCount > 0) {
				TotalRowCount = itemListCount;
				ToLogic.SelectListPaneRow(itemListCount - 1, itemList, true,
					SET_USER_SELECTED | SET_USER_WITH_LAST, shownRowCount - 1, true);
				SetScrollPos(itemListCount * rowHeight, itemList);
			}
		}

		/// <summary>
		/// Each key handler gets the item list from PerformCurrentSearch and releases it in
		/// finally, including on early return. With no current selection GetListPaneRow gives -1,
		/// so the first row gets selected. Shift with an anchor selects the range from the anchor;
		/// Shift without an anchor adds the row without clearing the selection.
		/// </summary>
		public void HandleDownArrowKey() {
			nint itemList = ToLogic.PerformCurrentSearch();
			try {
				int itemListCount = ToLogic.GetItemListCount(itemList);
				if (itemListCount == 0) {
					return;
				}
				int currentRow = ToLogic.GetListPaneRow(lastSelectedItemNum.Value, itemList); // -1 if none
				if (currentRow < itemListCount - 1) {
					TotalRowCount = itemListCount;
					currentRow++;
					if (shiftAnchor.Value != -1 && Utils.ShiftKeyIsDown()) {
						int anchorRow = ToLogic.GetListPaneRow(shiftAnchor.Value, itemList);
						ToLogic.SetListPaneSelectedRange(true, anchorRow, currentRow, itemList,
							SET_USER_SELECTED | SET_USER_WITH_LAST, currentRow - firstVisibleRow);
						Refresh();
					} else {
						ToLogic.SelectListPaneRow(currentRow, itemList,
							!Utils.ShiftKeyIsDown(), SET_USER_SELECTED | SET_USER_WITH_LAST, currentRow - firstVisibleRow, true);
						UpdateShiftAnchor();
					}
					// clientHeight/rowHeight counts only fully visible rows. Example: 500/18 = 27,
					// so with firstVisibleRow 10, moving to row 37 scrolls down one row.
					if (currentRow >= firstVisibleRow + (clientHeight / rowHeight)) {
						ChangeScrollPos(rowHeight, itemList);
					}
				}
			}
			finally {
				ToLogic.ReleaseItemList();
			}
		}

		/// <summary>
		/// Scrolls before selecting when the new row is above the top, or is the top row but partly
		/// clipped. This way currentRow - firstVisibleRow uses the updated firstVisibleRow. Nothing
		/// happens at row 0 or when there is no selection.
		/// </summary>
		void HandleUpArrowKey() {
			nint itemList = ToLogic.PerformCurrentSearch();
			try {
				int itemListCount = ToLogic.GetItemListCount(itemList);
				if (itemListCount == 0) {
					return;
				}
				// -1 if the current row is not on the screen, which may happen if, e.g. results are cleared
				bool doShiftArrow = Utils.ShiftKeyIsDown();
				int currentRow = ToLogic.GetListPaneRow(lastSelectedItemNum.Value, itemList);
				if (currentRow > 0) { // indexing from zero, so > rather than >=
					currentRow--;
					if ((currentRow < firstVisibleRow) ||
						((currentRow == firstVisibleRow) &&
							(scrollPos > (firstVisibleRow * rowHeight)))) {
						ChangeScrollPos(-rowHeight, itemList);
					}
					if (shiftAnchor.Value != -1 && doShiftArrow) {
						int anchorRow = ToLogic.GetListPaneRow(shiftAnchor.Value, itemList);
						ToLogic.SetListPaneSelectedRange(true, anchorRow, currentRow,
							itemList, SET_USER_SELECTED | SET_USER_WITH_LAST, currentRow - firstVisibleRow);
						Refresh();
					} else {
						ToLogic.SelectListPaneRow(currentRow, itemList, !doShiftArrow /* don't clear if shifting */,
							SET_USER_SELECTED | SET_USER_WITH_LAST, currentRow - firstVisibleRow, true);
						UpdateShiftAnchor();
					}
				}
			}
			finally {
				ToLogic.ReleaseItemList();
			}
		}

		// Changes the scroll position
		// Doesn't change anything if already at that position
		void SetScrollPos(int y, nint itemList) {
			if (y != scrollPos) {
				ScrollTo(y, itemList);
			}
		}

		// Changes the scroll position by a relative amount
		void ChangeScrollPos(int deltaY, nint itemList) {
			// A negative delta scrolls up; ScrollTo clamps the result.
			SetScrollPos(scrollPos + deltaY, itemList);
		}

		/// <summary>
		/// Copies both the item number and its data source, so later Shift moves extend the
		/// selection from this item.
		/// </summary>
		public void UpdateShiftAnchor() {
			shiftAnchor.SetItemNum(lastSelectedItemNum.Value, lastSelectedItemNum.DataSource);
		}

		/// <summary>
		/// With Shift, selects from row 0 to the last selected row. Ctrl passes false as the first
		/// argument so the existing selection is kept. The anchor is not moved.
		/// </summary>
		void HandleHomeKey() {
			nint itemList = ToLogic.PerformCurrentSearch();
			try {
				if (ToLogic.GetItemListCount(itemList) == 0) {
					return;
				}
				if (Utils.ShiftKeyIsDown()) {
					ToLogic.SetListPaneSelectedRange(!Utils.CtrlKeyIsDown(), 0,
						ToLogic.GetListPaneRow(lastSelectedItemNum.Value, itemList), itemList);
					Refresh();
				} else {
					SelectFirst(itemList);
					UpdateShiftAnchor();
				}
			}
			finally {
				ToLogic.ReleaseItemList();
			}
		}

		/// <summary>
		/// Mirrors HandleHomeKey: with Shift, selects from the last selected row to the final row.
		/// </summary>
		void HandleEndKey() {
			nint itemList = ToLogic.PerformCurrentSearch();
			try {
				int itemListCount = ToLogic.GetItemListCount(itemList);
				if (itemListCount == 0) {
					return;
				}
				if (Utils.ShiftKeyIsDown()) {
					ToLogic.SetListPaneSelectedRange(!Utils.CtrlKeyIsDown(),
						ToLogic.GetListPaneRow(lastSelectedItemNum.Value, itemList),
						itemListCount - 1, itemList);
					Refresh();
				} else {
					SelectLast(itemList);
					UpdateShiftAnchor();
				}
			}
			finally {
				ToLogic.ReleaseItemList();
			}
		}

		/// <summary>
		/// Works in two steps. If the top fully visible row is not yet selected, it is selected. If
		/// it already is, the selection and view move up by shownRowCount-1 rows. Example:
		/// firstVisibleRow 40 with a clipped top gives row 41 and visible index 1; if that row is
		/// selected, 28 shown rows move it to 41-27 = 14 and scroll by -486 px.
		/// </summary>
		void HandlePageUpKey() {
			nint itemList = ToLogic.PerformCurrentSearch();
			try {
				if (ToLogic.GetItemListCount(itemList) == 0) {
					return;
				}
				int currentRow = firstVisibleRow;
				int oldSelectedRow = 0;
				if (rowOffset != 0) { // A bit of the first row is cut off
					currentRow++;
					oldSelectedRow++;
				}
				bool scrollAPage = IsRowSelected(oldSelectedRow);
				if (scrollAPage) {
					currentRow -= shownRowCount - 1;
					if (currentRow < 0) {
						currentRow = 0;
					}
				}
				if (Utils.ShiftKeyIsDown()) {
					ToLogic.SetListPaneSelectedRange(!Utils.CtrlKeyIsDown(), currentRow,
						ToLogic.GetListPaneRow(shiftAnchor.Value, itemList), itemList);
				} else {
					ToLogic.SelectListPaneRow(currentRow, itemList, true, SET_USER_SELECTED,
						oldSelectedRow, true);
					UpdateShiftAnchor();
				}
				if (scrollAPage) {
					ChangeScrollPos(-((shownRowCount - 1) * rowHeight), itemList);
				}
				Refresh();
			}
			finally {
				ToLogic.ReleaseItemList();
			}
		}

		/// <summary>
		/// Takes the visible offset of lastVisibleItemNum and steps back one when rows are aligned
		/// and that row's bottom passes clientHeight. Example: offset 27, 28*18 = 504 &gt; 500, so
		/// the result is firstVisibleRow+26.
		/// </summary>
		int LastFullyVisibleRow(nint itemList) {
			int n = ToLogic.GetListPaneRow(lastVisibleItemNum.Value, itemList) - firstVisibleRow;
			if (rowOffset == 0 && (n + 1) * rowHeight > clientHeight) {
				n--;
			}
			return n + firstVisibleRow;
		}

		/// <summary>
		/// selectedRows covers only visible rows; any index outside it counts as not selected.
		/// </summary>
		bool IsRowSelected(int row) {
			if ((row < 0) || (row >= selectedRows.Length)) {
				return false;
			}
			return selectedRows[row];
		}

		/// <summary>
		/// Mirrors HandlePageUpKey from the bottom fully visible row. The target is clamped to
		/// totalRowCount-1, and the scroll of clientHeight pixels is snapped and clamped by
		/// ScrollTo.
		/// </summary>
		void HandlePageDownKey() {
			nint itemList = ToLogic.PerformCurrentSearch();
			try {
				if (ToLogic.GetItemListCount(itemList) == 0) {
					return;
				}
				int currentRow = LastFullyVisibleRow(itemList);
				bool scrollAPage = IsRowSelected(currentRow - firstVisibleRow);
				if (scrollAPage) {
					currentRow += shownRowCount - 1;
					if (currentRow >= totalRowCount) {
						currentRow = totalRowCount - 1;
					}
				}
				if (Utils.ShiftKeyIsDown()) {
					ToLogic.SetListPaneSelectedRange(!Utils.CtrlKeyIsDown(),
						ToLogic.GetListPaneRow(shiftAnchor.Value, itemList), currentRow, itemList);
				} else {
					ToLogic.SelectListPaneRow(currentRow, itemList, true, SET_USER_SELECTED,
						currentRow - firstVisibleRow, true);
					UpdateShiftAnchor();
				}
				if (scrollAPage) {
					ChangeScrollPos(clientHeight, itemList);
				}
				Refresh();
			}
			finally {
				ToLogic.ReleaseItemList();
			}
		}

		/// <summary>
		/// Only sets focus-request flags on the main form. Ctrl+Tab does nothing, yet HandleKeyDown
		/// still marks it handled.
		/// </summary>
		void HandleTabKey() {
			if (!Utils.CtrlKeyIsDown()) {
				if (Utils.ShiftKeyIsDown()) {
					App.MainForm.setFocusToFavoritesTree = true;
				} else {
					App.MainForm.setFocusToPreviewPane = true;
				}
			}
		}

		/// <summary>
		/// Runs the delete button's handler only while that button is enabled.
		/// </summary>
		void HandleDeleteKey() {
			if (Actions.DeleteButton.IsEnabled) {
				Actions.DeleteButton.HandleButtonClick(this, null);
			}
		}

		/// <summary>
		/// The minus and plus keys act as up and down arrows. Only the listed keys are marked
		/// handled; all others continue routing.
		/// </summary>
		public void HandleKeyDown(object sender, KeyEventArgs args) {
			if (ColumnHeaderPanel.visiblePanel.AnyHeaderHasFocus()) {
				return; // column headers are currently being edited, but we'll get this event anyway
			}
			bool handled = true;
			switch (args.Key) {

			case (Key.Up):
			case (Key.OemMinus):
			case (Key.Subtract):
				HandleUpArrowKey();
				break;

			case (Key.Down):
			case (Key.OemPlus):
			case (Key.Add):
				HandleDownArrowKey();
				break;

			case (Key.Home):
				HandleHomeKey();
				break;

			case (Key.End):
				HandleEndKey();
				break;

			case (Key.Prior):
				HandlePageUpKey();
				break;

			case (Key.Next):
				HandlePageDownKey();
				break;

			case (Key.Tab):
			case (Key.F6):
				HandleTabKey();
				break;

			case (Key.Delete):
				HandleDeleteKey();
				break;

			case (Key.Return):
				OpenCurrentSelection();
				break;

			default:
				handled = false;
				break;
			}
			args.Handled = handled;
		}

		public void HandleMouseWheel(object sender, MouseWheelEventArgs e) {
			// Example: Delta 240, 3 wheel lines, rowHeight 18 gives 2*3*18 = 108 px. A positive
			// delta scrolls toward the top.
			int increment = SystemParameters.WheelScrollLines * rowHeight * (e.Delta / WHEEL_DELTA);
			ScrollTo(scrollPos - increment);
			e.Handled = true;
		}

		/// <summary>
		/// Return, double-click and the open button all go through the same handler.
		/// </summary>
		void OpenCurrentSelection() {
			Actions.OpenItemButton.HandleButtonClick(this, new RoutedEventArgs());
		}

		/// <summary>
		/// A double-click opens the selection without passing a button-down to ToLogic. Otherwise
		/// the press position is stored for the drag threshold and the mouse is captured, so move
		/// and up events arrive even outside the pane until HandleLeftMouseUp releases it.
		/// </summary>
		void HandleLeftMouseDown(object sender, MouseButtonEventArgs args) {
			if (args.ClickCount == 2) {
				OpenCurrentSelection();
				args.Handled = true;
				return;
			}
			mouseIsDown = true;
			Point position = args.GetPosition(this);
			mouseDownPosition = position;
			ToLogic.HandleListPaneWMLButtonDown((int)position.X, (int)position.Y,
				Utils.ShiftKeyIsDown(), Utils.CtrlKeyIsDown());
			Mouse.Capture(this);
			PerfLog.LogEvent(PerfEvents.LISTPANE_CLICK, "List pane click");
			args.Handled = true;
		}

		/// <summary>
		/// While the button is down, this only hands possible drags to ToLogic once the drag
		/// distance is passed. Otherwise it checks whether the hovered cell's text was trimmed. For
		/// that it left-aligns the text and widens MaxTextWidth by 1000; if the width grows, a 300
		/// ms tooltip timer starts.
		/// </summary>
		void HandleMouseMove(object sender, MouseEventArgs args) {
			if (mouseIsDown) {
				Point p = args.GetPosition(this);
				if (Utils.IsDragDistance(mouseDownPosition, p)) {
					ToLogic.HandlePossibleDragDrop();
				}
			}
			else {
				Point p = args.GetPosition(this);
				int row = (int)p.Y / rowHeight;
				int column;
				if (ColumnHeaderPanel.visiblePanel.ColumnFromX((int)p.X, out column) == null) {
					return;
				}
				// Skips the work if a tooltip is already pending or shown for this same cell.
				if (toolTipText != "" && toolTipRow == row && toolTipColumn == column) {
					return; // already calculated
				}
				HideToolTip();
				if (row < 0 || row >= cellText.Count || column < 0 || column >= cellText[row].Length) {
					return; // happens when the mouse is below the last populated row
				}
				FormattedText text = cellText[row][column];
				if (text != null) {
					TextAlignment currentAlignment = text.TextAlignment;
					text.TextAlignment = TextAlignment.Left;
					double width = text.Width;
					double maxTextWidth = text.MaxTextWidth;
					text.MaxTextWidth = text.MaxTextWidth + 1000;
					if (text.Width > width) {
						toolTipRow = row;
						toolTipColumn = column;
						toolTipText = text.Text;
						toolTipTimer = new DispatcherTimer();
						toolTipTimer.Tick += ShowToolTip;
						toolTipTimer.Interval = TimeSpan.FromMilliseconds(300);
						toolTipTimer.Start();
					}
					// Restores alignment and width because DrawCells draws these same
					// FormattedText objects.
					text.TextAlignment = currentAlignment;
					text.MaxTextWidth = maxTextWidth;
				}
			}
		}

		void ShowToolTip(object sender, EventArgs args) {
			// Stopping the timer makes it fire only once.
			toolTipTimer.Stop();
			toolTip = new ToolTip();
			toolTip.Content = toolTipText;
			toolTip.PlacementTarget = this;
			toolTip.IsOpen = true;
		}

		void HideToolTip() {
			if (toolTip != null) {
				toolTip.IsOpen = false; // hides it
				toolTip = null;
			}
			if (toolTipTimer != null) {
				toolTipTimer.Stop();
				toolTipTimer = null;
			}
			// Clearing the text makes the next mouse move measure the cell again.
			toolTipText = "";
		}

		void HandleMouseLeave(object sender, MouseEventArgs args) {
			HideToolTip();
		}

		/// <summary>
		/// Releases the capture taken on button-down and gives keyboard focus back to the list
		/// pane.
		/// </summary>
		void HandleLeftMouseUp(object sender, MouseButtonEventArgs args) {
			mouseIsDown = false;
			Point position = args.GetPosition(this);
			ToLogic.HandleListPaneWMLButtonUp((int)position.X, (int)position.Y);
			Mouse.Capture(null);
			App.MainForm.ResultsPane.SetFocusToListPane();
			args.Handled = true;
		}

		void HandleRightMouseDown(object sender, MouseButtonEventArgs args) {
			Point position = args.GetPosition(this);
			ToLogic.HandleListPaneWMRButtonDown((int)position.X, (int)position.Y,
				Utils.ShiftKeyIsDown(), Utils.CtrlKeyIsDown());
		}

		void HandleRightMouseUp(object sender, MouseButtonEventArgs args) {
			Point position = args.GetPosition(this);
			ToLogic.HandleListPaneWMRButtonUp((int)position.X, (int)position.Y);
			// The context menu opens after ToLogic has handled the button-up, and only if it is
			// not already open.
			if (!ContextMenu.IsOpen) {
				ContextMenu.IsOpen = true;
			}
		}

		/// <summary>
		/// The range is in pixels. Example: 100 rows*18 = 1800 with clientHeight 500 gives Maximum
		/// 1300. The bar is hidden when there are no rows or the content fits the window.
		/// </summary>
		public void UpdateScrollBar(bool vertical, bool redraw) {
			if (!vertical) {
				return;
			}
			int pageSize = totalRowCount * rowHeight;
			if (pageSize == 0) {
				App.MainForm.ResultsPane.ShowListPaneVerticalScrollbar(false);
			} else if (pageSize > ClientHeight) {
				App.MainForm.ResultsPane.ShowListPaneVerticalScrollbar(true);
				App.MainForm.ResultsPane.ListPaneVerticalScrollbar.Maximum = pageSize - ClientHeight;
				App.MainForm.ResultsPane.ListPaneVerticalScrollbar.Value = scrollPos;
				App.MainForm.ResultsPane.ListPaneVerticalScrollbar.ViewportSize = ClientHeight + 1;
			} else {
				App.MainForm.ResultsPane.ShowListPaneVerticalScrollbar(false);
			}
		}

		/// <summary>
		/// Redraws from the cached cell text without asking ToLogic for the rows again.
		/// </summary>
		public void HandleFocusChanged(object sender, RoutedEventArgs args) {
			DrawCells();
		}

		public void HandleHorizontalScroll(object sender, ScrollChangedEventArgs args) {
			if (args.HorizontalChange != 0 || args.ViewportWidthChange != 0) {
				DrawCells();
			}
		}

		/// <summary>
		/// Returns false without swapping buffers in two cases: before the first Paint
		/// (ResizeCellGrid also resets paintCalled), or while the search box has focus and
		/// keystrokes are queued. In the second case it sets UpdatePostponed. Paint clears row
		/// dirty flags only when this returns true.
		/// </summary>
		bool DrawCells() {
			if (!paintCalled) { // should only occur on startup
				return false;
			}
			if (MainSearchEdit.mainSearchEdit.HasFocus && ToLogic.KeyDownEventsAreQueued()) {
				// We'll get another paint message later, after the queued keydown events are proecesed
				MainSearchEdit.mainSearchEdit.UpdatePostponed = true;
				return false;
			}
			bool hasFocus = App.MainForm.ResultsPane.ListPaneHasFocus();
			double hScrollOffset = ResultsPane.resultsPane.ListPaneHScroll.HorizontalOffset;
			// Use the invisible buffer
			VisualHost vh;
			if (buffer == 0) {
				vh = buffers[1];
			} else {
				vh = buffers[0];
			}
			vh.BeginUpdate();

			// Draw the background
			int i;
			// Selected rows get a highlight fill when focused and the control color otherwise;
			// other rows get a separator line on their bottom pixel. The row brushes are changed
			// in place, and PaintRow's text uses those same brush objects, so text color follows
			// the selection without rebuilding the text.
			for (i = 0; i <= lastRow; i++) {
				if (selectedRows[i]) {
					Rect r = new Rect(0, i * rowHeight + rowOffset, ActualWidth, rowHeight - 1);
					if (hasFocus) {
						vh.DrawRectangle(SystemColors.HighlightBrush, r);
					}
					else {
						vh.DrawRectangle(SystemColors.ControlBrush, r);
					}
					rowForegroundBrushes[i].Color = hasFocus ?
						SystemColors.HighlightTextBrush.Color : Brushes.Black.Color;
				}
				else {
					vh.DrawHorizontalLine((i + 1) * rowHeight - 1 + rowOffset,
						(int)ActualWidth);
					rowForegroundBrushes[i].Color = Brushes.Black.Color;
				}
				// Records which rows were drawn as selected, for RedrawSelectedItems.
				itemWasPaintedSelected[i] = selectedRows[i];
			}
			// See if there are any events waiting in the message queue that we can process first
			if (MainSearchEdit.mainSearchEdit.HasFocus && ToLogic.KeyDownEventsAreQueued()) {
				// We'll get another paint message later, after the queued keydown events are proecesed
				MainSearchEdit.mainSearchEdit.UpdatePostponed = true;
				// The hidden buffer is closed without being swapped in, so the screen keeps the
				// previous frame.
				vh.EndUpdate();
				return false;
			}
			// Draw the icons
			if (hasRowIcons && hScrollOffset < 20) {
				for (i = 0; i <= lastRow; i++) {
					vh.DrawIcon(rowIcons[i], i * rowHeight + rowOffset);
				}
			}
			// Draw the other columns
			ColumnHeaderPanel visibleColumns = ColumnHeaderPanel.visiblePanel;
			int colIndex = 0;
			// colAccum is the x where the current column starts. It begins at 2 and grows by
			// width+1. Example: widths 100 and 150 place columns at 2, 103 and 254. Columns
			// entirely left of the viewport are skipped, and the loop stops at the first column
			// starting right of it.
			double colAccum = 2;
			double hScrollRight = hScrollOffset + ResultsPane.resultsPane.VisibleContentWidth;
			foreach (ColumnHeader col in visibleColumns.visibleHeaders) {
				if (colAccum > hScrollRight) {
					break;
				}
				if (colAccum + col.ColumnWidth > hScrollOffset) {
					for (int row = 0; row <= lastRow; row++) {
						if (cellText[row][colIndex] != null) {
							if (hasRowIcons && colIndex == 0) {
								// The first column's text moves 16 px right to leave room for the
								// row icon.
								vh.DrawTextAt(cellText[row][colIndex], (int)colAccum + 16,
									row * rowHeight + 2 + rowOffset, colorArrays[row, colIndex]);
							} else {
								vh.DrawTextAt(cellText[row][colIndex], (int)colAccum,
									row * rowHeight + 2 + rowOffset, colorArrays[row, colIndex]);
							}
						}
					}
				}
				colAccum += col.ColumnWidth + 1;
				colIndex++;
			}

			vh.EndUpdate();
			// The buffer just drawn becomes the shown one.
			buffer = (buffer == 0 ? 1 : 0);
			this.Child = buffers[buffer];
			return true;
		}

		/// <summary>
		/// Text is rebuilt only for dirty rows that have a valid item number. If any shown row
		/// within totalRowCount is not cached yet, it returns without drawing and the dirty flags
		/// stay set.
		/// </summary>
		void Paint() {
			if (!ToLogic.EnsureLoaded()) {
				return;
			}
			paintCalled = true;
			PrepareForPaint();
			if (totalRowCount == 0) {
				emptyMessage.Text = ToLogic.GetNoResultsMessage();
				this.Child = emptyMessage;
				return;
			}
			ToLogic.AcquireDBAccessLock();
			try {
				PerfLog.LogEvent(PerfEvents.BEGIN_LISTPANE_UPDATE,
					"Begin listpane update (rows=" + shownRowCount + ")");
				int[] itemNums = new int[shownRowCount];
				for (int i = 0; i < shownRowCount; i++) {
					int itemNum = ToLogic.GetListPaneItemnumValue(i);
					if (i < totalRowCount && !ToLogic.ItemnumIsCached(itemNum)) {
						return; // not ready to paint yet
					}
					itemNums[i] = itemNum;
				}
				ToLogic.PrepareForHighlighting();
				// The partly scrolled top row is shifted up. Example: scrollPos 1300, rowHeight 18
				// gives rowOffset -4.
				rowOffset = -(scrollPos % rowHeight);
				bool shouldHighlight = ToLogic.ShouldHighlightResults();
				for (int i = 0; i < shownRowCount; i++) {
					if (itemNeedsPainting[i] && itemNums[i] >= 0) {
						selectedRows[i] = ToLogic.ListPaneItemIsSelected(itemNums[i]);
						PaintRow(i, shouldHighlight);
					}
				}
				// Clears dirty flags only after a successful draw, so a postponed draw rebuilds
				// those rows next time.
				if (DrawCells()) {
					for (int i = 0; i < shownRowCount; i++) {
						if (itemNums[i] >= 0) {
							itemNeedsPainting[i] = false;
						}
					}
				}
				PerfLog.LogEvent(PerfEvents.END_LISTPANE_UPDATE, "End listpane update");
			}
			finally {
				ToLogic.ReleaseDBAccessLock();
			}
		}

		/// <summary>
		/// Puts the front buffer back as Child in case the empty message replaced it. lastRow is
		/// min(totalRowCount, shownRowCount)-1, which is -1 with no rows, so the draw loops then do
		/// nothing.
		/// </summary>
		void PrepareForPaint() {
			if (this.Child != buffers[buffer]) {
				this.Child = buffers[buffer];
			}
			int rowCount = totalRowCount < shownRowCount ? totalRowCount : shownRowCount;
			lastRow = rowCount - 1;
			// Clear the text of rows that won't be drawn
			for (int row = rowCount; row < cellText.Count; row++) {
				for (int col = 0; col < cellText[row].Length; col++) {
					cellText[row][col] = null;
				}
			}
		}

		void PaintRow(int row, bool shouldHighlight) {
			if (row >= cellText.Count) {
				return;
			}
			ColumnHeaderPanel columns = ColumnHeaderPanel.visiblePanel;
			int colIndex = 0;
			foreach (ColumnHeader header in columns.visibleHeaders) {
				string fieldText = ToLogic.GetFieldStringsToPaint(row, header.FieldIndex);
				if (fieldText != "") {
					if (fieldText.Length > MAX_CELL_TEXT_LENGTH) {
						fieldText = fieldText.Substring(0, MAX_CELL_TEXT_LENGTH);
					}
					FormattedText text = new FormattedText(fieldText, cultureInfo,
						FlowDirection.LeftToRight, typeFace, 11, rowForegroundBrushes[row],
						new NumberSubstitution(), TextFormattingMode.Display);
					text.MaxLineCount = 1;
					text.MaxTextWidth = header.ColumnWidth - 4;
					if (hasRowIcons && colIndex == 0) {
						double textWidth = text.MaxTextWidth - 16;
						if (textWidth < 0) {
							textWidth = 0;
						}
						text.MaxTextWidth = textWidth;
					}
					text.MaxTextHeight = rowHeight - 1;
					text.Trimming = TextTrimming.CharacterEllipsis;
					text.TextAlignment = header.IsRightAligned ? TextAlignment.Right : TextAlignment.Left;
					cellText[row][colIndex] = text;
				} else {
					cellText[row][colIndex] = null;
					colorArrays[row, colIndex] = null;
				}
				// For each term with a color of 0 or more, a start record sets startPos and an end
				// record colors characters from index startPos-1 onward. Example: start at 3, end
				// at 3 with length 4 colors indices 2 to 5. The array is created lazily, filled
				// with -1 meaning uncolored.
				if (fieldText != "" && shouldHighlight) {
					int[] colors = null;
					int termCount = ToLogic.PrepareListPanePositions(row, header.ID, fieldText);
					bool hasHighlights = false;
					for (int term = 0; term < termCount; term++) {
						int color = ToLogic.GetListPaneHighlightTermColor(term, header.ID, header.FieldIndex);
						if (color >= 0) {
							int startPos = 0;
							int positionCount = ToLogic.GetListPaneHighlightPositionsCount(term);
							for (int p = 0; p < positionCount; p++) {
								int position, length;
								bool isStart, isEnd;
								ToLogic.GetListPaneHighlightPositionsInfo(term, p, out position, out length,
									out isStart, out isEnd);
								if (isStart) {
									startPos = position;
								}
								if (isEnd) {
									if (!hasHighlights) {
										hasHighlights = true;
										colors = new int[fieldText.Length];
										for (int k = 0; k < fieldText.Length; k++) {
											colors[k] = -1;
										}
									}
									for (int k = 0; k < position - startPos + length; k++) {
										colors[k + startPos - 1] = color;
									}
								}
							}
						}
					}
					if (hasHighlights) {
						colorArrays[row, colIndex] = colors;
					} else {
						colorArrays[row, colIndex] = null;
					}
				} else {
					colorArrays[row, colIndex] = null;
				}
				colIndex++;
			}
			// Folders share one icon. File icons are cached by extension, and an extension that
			// cannot be read becomes the empty key. When path is not usable, altPath is used to
			// load the icon.
			if (hasRowIcons) {
				string path, altPath;
				bool hasIcon, isFolder;
				bool pathIsUsable = ToLogic.RowIconHelper(row, out path, out altPath, out hasIcon, out isFolder);
				if (hasIcon) {
					BitmapSource icon = null;
					if (isFolder) {
						icon = smallFolderIcon;
					} else {
						string ext;
						try {
							ext = Path.GetExtension(path);
						}
						catch {
							ext = "";
						}
						if (!extIcons.TryGetValue(ext, out icon)) {
							if (!pathIsUsable) {
								path = altPath;
							}
							icon = IconHelper.LoadSmallFileIconAsBitmap(path);
							extIcons.Add(ext, icon);
						}
					}
					rowIcons[row] = icon;
				}
			}
		}

		/// <summary>
		/// Updates the width of cached text for one column in place and redraws without asking
		/// ToLogic again. It does nothing if the header is not visible.
		/// </summary>
		public void UpdateColumnSize(ColumnHeader header) {
			ColumnHeaderPanel columns = ColumnHeaderPanel.visiblePanel;
			int index = columns.visibleHeaders.IndexOf(header);
			if (index < 0) {
				return;
			}
			int width = header.ColumnWidth;
			for (int i = 0; i <= lastRow; i++) {
				if (i < cellText.Count && index < cellText[i].Length && cellText[i][index] != null) {
					cellText[i][index].MaxTextWidth = width - 4;
					if (hasRowIcons && index == 0) {
						double textWidth = cellText[i][index].MaxTextWidth - 16;
						if (textWidth < 0) {
							textWidth = 0;
						}
						cellText[i][index].MaxTextWidth = textWidth;
					}
				}
			}
			DrawCells();
		}

		/// <summary>
		/// Rebuilds the grid and clears needsRefresh so a pending Idle does not paint.
		/// </summary>
		public void ResetCellGrid() {
			ResizeCellGrid();
			lastRow = 0;
			needsRefresh = false;
		}

		/// <summary>
		/// maxRows is floor(height/rowHeight)+1, so 500/18 gives 28. All per-row arrays are
		/// reallocated, which drops cached text, icons and selection. The column count is fixed at
		/// this point, so a change in visible columns needs a rebuild. Each row's brush is a clone,
		/// so rows can be recolored independently.
		/// </summary>
		void ResizeCellGrid() {
			ColumnHeaderPanel columns = ColumnHeaderPanel.visiblePanel;
			int maxRows = clientHeight / rowHeight + 1; // add one because there's often a bit of the previous row visible at the top
			int colCount = columns.visibleHeaders.Count;
			cellText.Clear();
			while (cellText.Count < maxRows) {
				cellText.Add(new FormattedText[colCount]);
			}
			colorArrays = new int[maxRows, colCount][];
			selectedRows = new bool[maxRows]; // Ignoring the header row
			rowForegroundBrushes = new SolidColorBrush[maxRows];
			for (int i = 0; i < maxRows; i++) {
				rowForegroundBrushes[i] = Brushes.Black.Clone();
			}
			hasRowIcons = ToLogic.CurTabHasRowIcons();
			rowIcons = new BitmapSource[maxRows];
			paintCalled = false;
		}

		/// <summary>
		/// Builds one CRLF-terminated line per visible column holding its FieldIndex. Example:
		/// fields 3 and 7 give "3\r\n7\r\n". ToLogic receives this string and does the copy.
		/// </summary>
		public static void CopySelectedRowsToClipboard() {
			StringBuilder sb = new StringBuilder();
			ColumnHeaderPanel columns = ColumnHeaderPanel.visiblePanel;
			for (int i = 0; i < columns.visibleHeaders.Count; i++) {
				ColumnHeader header = columns.visibleHeaders[i];
				sb.Append(header.FieldIndex.ToString() + "\r\n");
			}
			ToLogic.CopySelectedRowsToClipboard(sb.ToString());
		}

		/// <summary>
		/// When firstVisibleRow lies past the start of the last full page, it pulls back so the
		/// last page fills the window. The local clientHeight comes from ResultsPane and hides the
		/// field. Example: 100 rows in 500 px with 28 shown rows gives scrollPos 1300.
		/// </summary>
		public void FixScroll() {
			if (totalRowCount > 0 && firstVisibleRow >= totalRowCount - shownRowCount) {
				firstVisibleRow = totalRowCount - shownRowCount;
				if (firstVisibleRow < 0) {
					firstVisibleRow = 0;
				}
				int clientHeight = App.MainForm.ResultsPane.GetListPaneClientHeight();
				if (shownRowCount * rowHeight > clientHeight) {
					scrollPos = Math.Max(0, totalRowCount * rowHeight - clientHeight);
				} else {
					scrollPos = firstVisibleRow * rowHeight; // No scrolling to do
				}
			}
		}

		public void AllItemsNeedPainting() {
			// The array is null until ShownRowCount is first set.
			if (itemNeedsPainting != null) {
				for (int i = 0; i < itemNeedsPainting.Length; i++) {
					itemNeedsPainting[i] = true;
				}
			}
		}

		/// <summary>
		/// rowIndex is a visible row index; values out of range are ignored.
		/// </summary>
		public void InvalidateRow(int rowIndex) {
			if (rowIndex >= 0 && rowIndex < itemNeedsPainting.Length) {
				itemNeedsPainting[rowIndex] = true;
				itemWasPaintedSelected[rowIndex] = false; // Affects performance
				Refresh();
			}
		}

		/// <summary>
		/// Marks the rows last drawn as selected as dirty, so a change in selection or focus
		/// repaints them.
		/// </summary>
		public void RedrawSelectedItems() {
			for (int i = 0; i < shownRowCount; i++) {
				if (itemWasPaintedSelected[i]) {
					itemNeedsPainting[i] = true;
				}
			}
			Refresh();
		}

		/// <summary>
		/// The width is clamped to the pane's width. Passing false for vertical makes
		/// UpdateScrollBar return at once; then every row is repainted.
		/// </summary>
		public void SetRowWidth(int width) {
			int minWidth = GetListPaneClientWidth();
			if (width < minWidth) {
				width = minWidth;
			}
			UpdateScrollBar(false, width != rowWidth);
			AllItemsNeedPainting();
			Refresh();
		}

		/// <summary>
		/// Converts a pane y to an absolute row through ScrollPos, then to a visible index, or -1
		/// beyond the data. Example: y 40, scrollPos 1300 gives 1340/18 = 74, and with
		/// firstVisibleRow 72 the result is 2.
		/// </summary>
		public int GetItemFromY(int y) {
			int row = (y + ScrollPos) / rowHeight;
			if (row >= 0 && row < totalRowCount) {
				return row - firstVisibleRow;
			}
			return -1;
		}

		public int ClientWidth {
			get {
				if (!initialized) {
					Initialize();
				}
				return (int)ActualWidth;
			}
		}

		/// <summary>
		/// Returns the height stored by DoResize (500 at construction), not ActualHeight.
		/// </summary>
		public int ClientHeight {
			get {
				if (!initialized) {
					Initialize();
				}
				return clientHeight;
			}
		}

		public int RowWidth {
			get { return rowWidth; }
		}

		public int RowHeight {
			get { return rowHeight; }
		}

		/// <summary>
		/// Counts only visible rows, because selectedRows has one entry per visible row.
		/// </summary>
		public int SelectedRowCount {
			get {
				int count = 0;
				foreach (bool selected in selectedRows) {
					if (selected) {
						count++;
					}
				}
				return count;
			}
		}

		public int FirstVisibleRow {
			get { return firstVisibleRow; }
			set { firstVisibleRow = value < 0 ? 0 : value; }
		}

		public int TotalRowCount {
			get { return totalRowCount; }
			set { totalRowCount = value; }
		}

		public int ShownRowCount {
			get { return shownRowCount; }
			// Reallocating the two flag arrays discards their contents, so every row is marked
			// dirty.
			set {
				shownRowCount = value;
				itemNeedsPainting = new bool[shownRowCount];
				itemWasPaintedSelected = new bool[shownRowCount];
				AllItemsNeedPainting();
			}
		}

		public int ScrollPos {
			get { return scrollPos; }
			set { scrollPos = value; }
		}

		/// <summary>
		/// The single instance; the constructor throws if it is already set.
		/// </summary>
		public static ListPane listPane;
		private int clientHeight;
		int rowHeight;
		int firstVisibleRow;		// index relative to the current search, not the scroll position
		private int totalRowCount;	// how many rows of data we have available
		private int shownRowCount;	// how many rows will currently fit in the window
		private int scrollPos;		// where the scrollbar currently is
		int rowWidth;				// how wide the rows are to the right of the visible part
		Thickness cellBorderThickness;
		/// <summary>
		/// Shared by every FormattedText that PaintRow creates.
		/// </summary>
		static CultureInfo cultureInfo = CultureInfo.GetCultureInfo("en-us");
		static Typeface typeFace = new Typeface("Tahoma");
		public static SolidColorBrush rowSeparatorBrush;
		/// <summary>
		/// Indexed [visible row, visible column]. Each entry is a per-character color index with -1
		/// for none, or null when the cell has no highlights.
		/// </summary>
		int[,][]				colorArrays;
		bool[] selectedRows;
		/// <summary>
		/// One cloned brush per visible row, recolored by DrawCells.
		/// </summary>
		SolidColorBrush[] rowForegroundBrushes;

		/// <summary>
		/// Read from ToLogic each time the grid is rebuilt.
		/// </summary>
		bool hasRowIcons;
		BitmapSource smallFolderIcon;
		BitmapSource[] rowIcons;
		Dictionary<string, BitmapSource> extIcons;
		bool mouseIsDown;
		Point mouseDownPosition;

		// holds the last row we'll draw for this frame in DrawCells()
		int lastRow;

		// keeps track of new position to appear after this mouse move loop
		int newScrollPos;

		// keeps track of tooltip ownership
		string toolTipText;
		DispatcherTimer toolTipTimer;
		int toolTipRow;
		int toolTipColumn;
		ToolTip toolTip;
		VisualHost[] buffers;
		/// <summary>
		/// Index of the buffer currently shown as Child.
		/// </summary>
		int buffer;
		/// <summary>
		/// Indexed [visible row][visible column]. Null marks an empty cell.
		/// </summary>
		List<FormattedText[]> cellText;
		/// <summary>
		/// Zero or a negative pixel shift applied to every row when drawing.
		/// </summary>
		int rowOffset;
		bool paintCalled;
		public static SolidColorBrush[] highlightColors;
		/// <summary>
		/// Both arrays have one entry per shown row and are reallocated by ShownRowCount.
		/// </summary>
		bool[] itemNeedsPainting;
		bool[] itemWasPaintedSelected;
		bool resizing;
		/// <summary>
		/// Item numbers shared with ToLogic through the handles from GetItemNums.
		/// </summary>
		DataSourceItemNum firstVisibleItemNum;
		DataSourceItemNum lastVisibleItemNum;
		DataSourceItemNum lastSelectedItemNum;
		DataSourceItemNum interestItemNum;
		DataSourceItemNum aboutToBeSelectedItemNum;
		DataSourceItemNum shiftAnchor;
	}
}
