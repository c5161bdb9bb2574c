/*
 * Draws a clickable caption over a gray bar that fills from the left, kept current by polling
 * ToLogic. Update throttles itself and calls Refresh only once its deadline has passed. Refresh
 * reads visibility, hint, caption and progress from ToLogic, sets
 * App.MainForm.IndexProgressVisible, and widens the single grid column when the caption outgrows
 * the default width. Clicks on the underlined caption go to ToLogic.HandleProgressBarClick.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace DALLATIX {
    public class IndexProgress : Border {
        private const int CONTROL_WIDTH = 240;
        private ColumnDefinition column;
        private RowDefinition row;
        private Grid grid;
        private Underline underline;
        private TextBlock textBlock;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first Update refreshes at once.
        /// </summary>
        private DateTime nextRefresh;
        /// <summary>
        /// 200 ms after a true Refresh result, growing by 100 ms for each false result up to 1 s.
        /// </summary>
        private TimeSpan refreshInc;
        private Rectangle progressRect;
        /// <summary>
        /// Cached so that an unchanged caption or hint skips rebuilding the runs and the tooltip.
        /// </summary>
        private string lastCaption;
        private string lastHint;

        public IndexProgress() {
            grid = new Grid();
            Child = grid;
            column = new ColumnDefinition();
            column.Width = new GridLength(CONTROL_WIDTH, GridUnitType.Pixel);
            grid.ColumnDefinitions.Add(column);
            row = new RowDefinition();
            row.Height = new GridLength(15, GridUnitType.Pixel);
            grid.RowDefinitions.Add(row);
            BorderThickness = new Thickness(1, 1, 0, 0);
            Background = Brushes.White;
            BorderBrush = new SolidColorBrush(Color.FromArgb(255, 102, 102, 102));

            Margin = new Thickness(0, 0, 13, 0);
            SnapsToDevicePixels = true;

            // Added to the grid before the text block, so the caption draws on top of the bar;
            // left alignment makes its width grow from the left edge.
            progressRect = new Rectangle();
            SolidColorBrush progressBrush = new SolidColorBrush(
                Color.FromArgb(255, 153, 153, 153));
            progressRect.Fill = progressBrush;
            progressRect.Stroke = progressBrush;
            progressRect.HorizontalAlignment = HorizontalAlignment.Left;
            progressRect.Height = 15;
            progressRect.Width = 0;
            Grid.SetRow(progressRect, 0);
            Grid.SetColumn(progressRect, 0);
            grid.Children.Add(progressRect);

            textBlock = new TextBlock();
            Grid.SetColumn(textBlock, 0);
            Grid.SetRow(textBlock, 0);
            grid.Children.Add(textBlock);
            textBlock.HorizontalAlignment = HorizontalAlignment.Center;
            underline = new Underline();
            underline.Foreground = Brushes.Blue;
            underline.Cursor = Cursors.Hand;
            underline.MouseLeftButtonUp += HandleMouseUp;
            textBlock.Inlines.Add(underline);
            refreshInc = TimeSpan.FromMilliseconds(200);
        }

        public void Update() {
            if (nextRefresh > DateTime.Now) return;
            // Each false result adds 100 ms (200, 300, … 1000), and the check below stops growth
            // at 1000 ms; one true result drops the interval back to 200 ms.
            if (Refresh()) {
                refreshInc = TimeSpan.FromMilliseconds(200);
            }
            else {
                if (refreshInc < TimeSpan.FromSeconds(1)) {
                    refreshInc += TimeSpan.FromMilliseconds(100);
                }
            }
            nextRefresh = DateTime.Now + refreshInc;
        }

        private bool Refresh() {
            bool visible;
            string hint;
            string caption;
            bool result;
            result = ToLogic.RefreshProgressBarState(out visible, out hint, out caption);
            // While hidden, the caption, tooltip and bar keep their values for the next time the
            // control shows.
            if (!visible) {
                App.MainForm.IndexProgressVisible = false;
                return result;
            }
            App.MainForm.IndexProgressVisible = true;
            if (caption != lastCaption) {
                underline.Inlines.Clear();
                underline.Inlines.Add(new Run(caption));
                lastCaption = caption;
            }
            if (hint != lastHint) {
                underline.ToolTip = hint;
                lastHint = hint;
            }
            // layout control for new caption value
            if (textBlock.ActualWidth + 2 > CONTROL_WIDTH) {
                column.Width = new GridLength(textBlock.ActualWidth + 2);
            }
            else {
                if (column.Width.Value != CONTROL_WIDTH) {
                    column.Width = new GridLength(CONTROL_WIDTH);
                }
            }

            int progress;
            if (ToLogic.ShouldPaintProgessBar(out progress)) {
                // A progress of 100000 fills the column: 50000 in a 240-pixel column gives 1e-05 ×
                // 50000 × 240 = 120 pixels.
                progressRect.Width = 1e-05*progress*column.Width.Value;
            }
            else {
                progressRect.Width = 0;
            }
            return result;
        }

        private void HandleMouseUp(
                object sender, MouseButtonEventArgs e) {
            ToLogic.HandleProgressBarClick();
        }
    }
}
