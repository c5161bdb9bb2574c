using System;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Automation.Peers;
using System.Windows.Threading;

namespace DALLATIX
{
    /// <summary>
    /// Image laid over a GridSplitter. It normally ignores hit testing and instead watches the
    /// splitter's mouse events, testing itself only while handling them.
    /// </summary>
    public class Gripper : Image
    {
        private const int TOOLTIP_DELAY_MS = 400;

        #region Static initializer

        // The gripper images, loaded the first time a gripper is created
        // so that they are only read once per running BELDAFEN.
        private static BitmapSource leftRightShow = null;
        private static BitmapSource leftRightHide = null;
        private static BitmapSource topBottomShow = null;
        private static BitmapSource topBottomHide = null;
        /// <summary>
        /// The bitmaps are static and shared by all grippers. The first constructor call loads
        /// them.
        /// </summary>
        private static bool loaded = false;

        private static void LoadImages()
        {
            leftRightShow = IconHelper.LoadTransparentBitmap(ToLogic.GetRequiredImageResPath("Splitter_LR_Show_Big.bmp"));
            leftRightHide = IconHelper.LoadTransparentBitmap(ToLogic.GetRequiredImageResPath("Splitter_LR_Hide_Big.bmp"));
            topBottomShow = IconHelper.LoadTransparentBitmap(ToLogic.GetRequiredImageResPath("Splitter_TB_Show_Big.bmp"));
            topBottomHide = IconHelper.LoadTransparentBitmap(ToLogic.GetRequiredImageResPath("Splitter_TB_HIde_Big.bmp"));
            loaded = true;
        }

        #endregion

        // The thing our image grips
        private GripperType type;

        // The splitter we are attached to
        private GridSplitter splitter;

        // Where the mouse was when the button went down on the splitter.
        // We don't treat a mouse-up as a click if the mouse has moved
        // since then.
        private Point lastMouseDown;

        // Tooltip stuff
        private ToolTip toolTip;
        private string hint;

        private DispatcherTimer toolTipTimer;
        private object splitterToolTip;

        public Gripper(GripperType type, GridSplitter splitter, int gridRow, int gridColumn)
            : base()
        {
            // Selectively load images only if needed the first time we are asked to
            if (!loaded)
                LoadImages();

            Stretch = Stretch.None;
            Type = type;

            Grid.SetRow(this, gridRow);
            Grid.SetColumn(this, gridColumn);

            //Disable seeing gripper clicks for now
            IsHitTestVisible = false;

            // And hook up to all the events we are interested in monitoring from the splitter
            this.splitter = splitter;
            splitter.Focusable = false;
            // Preview (tunnelling) events reach this handler before the splitter's own drag
            // handling can mark the button events handled.
            splitter.PreviewMouseLeftButtonDown += HandleSplitterMouseDown;
            splitter.PreviewMouseLeftButtonUp += HandleSplitterMouseUp;
            splitter.MouseMove += HandleSplitterMouseMove;
            splitter.MouseEnter += HandleSplitterMouseEnter;
            splitter.MouseLeave += HandleSplitterMouseLeave;
        }

        #region Handle splitter mouse events
        private void HandleSplitterMouseDown(Object sender, MouseEventArgs args)
        {
			// Remember where the mouse was when the button went down
            lastMouseDown = Mouse.GetPosition(null);
        }

        private void HandleSplitterMouseUp(Object sender, MouseButtonEventArgs args)
        {
            // And check to see if the splitter moved
            if (!Mouse.GetPosition(null).Equals(lastMouseDown)) return;

            // Temporarily make ourself hit-testable and
            // see if the mouse is on top of us
            IsHitTestVisible = true;
            // HitTest only finds this element while IsHitTestVisible is true, which is why the
            // flag is toggled around the test.
            Point point = args.GetPosition(this);
            HitTestResult result = VisualTreeHelper.HitTest(this, point);
            if (result != null && result.VisualHit == this && Click != null)
                Click(this, new EventArgs()); // Uh oh someone clicked on us!

            // Restore our hit-testability
            IsHitTestVisible = false;
        }

        private void HandleSplitterMouseMove(Object sender, MouseEventArgs args)
        {
            // No tooltip here; get out
            if (hint == null) return;

            IsHitTestVisible = true;
            Point point = args.GetPosition(this);
            HitTestResult result = VisualTreeHelper.HitTest(this, point);
            if (result != null && result.VisualHit == this)
            {
                // Start tooltip if it isn't running
                if (toolTipTimer == null)
                {
                    toolTipTimer = new DispatcherTimer();
                    toolTipTimer.Tick += ShowToolTip;
                    toolTipTimer.Interval = TimeSpan.FromMilliseconds(TOOLTIP_DELAY_MS);
                    toolTipTimer.Start();
                }

                // The splitter's own tooltip is stashed so it doesn't appear over the gripper. The
                // next MouseEnter puts it back.
                if (splitter.ToolTip != null)
                {
                    splitterToolTip = splitter.ToolTip;
                    splitter.ToolTip = null;
                }

                args.Handled = true;
            }
            else
                HideToolTip();

            // Restore our hit-testability
            IsHitTestVisible = false;
        }

        private void HandleSplitterMouseEnter(Object sender, MouseEventArgs args)
        {
            if (splitterToolTip != null)
            {
                splitter.ToolTip = splitterToolTip;
                splitterToolTip = null;
            }
        }

        private void HandleSplitterMouseLeave(Object sender, MouseEventArgs args)
        {
            HideToolTip();
        }
        #endregion

        private void ShowToolTip(Object sender, EventArgs args)
        {
            toolTip = new ToolTip();
            toolTip.Content = hint;
            toolTip.PlacementTarget = this;
            toolTip.IsOpen = true;
            toolTipTimer.Stop();
        }

        private void HideToolTip()
        {
            if (toolTipTimer != null)
            {
                toolTipTimer.Stop();
                toolTipTimer = null;
            }

            if (toolTip != null)
            {
                toolTip.IsOpen = false;
                toolTip = null;
            }
        }

        public event EventHandler Click;

        public GripperType Type
        {
            get { return type; }
            set
            {
                type = value;
                // A value not listed here leaves the previous image and cursor in place.
                switch (type)
                {
                    case GripperType.LeftRightHide:
                        Source = leftRightHide;
                        Cursor = Cursors.SizeWE;
                        break;

                    case GripperType.LeftRightShow:
                        Source = leftRightShow;
                        Cursor = Cursors.SizeWE;
                        break;

                    case GripperType.TopBottomHide:
                        Source = topBottomHide;
                        Cursor = Cursors.SizeNS;
                        break;

                    case GripperType.TopBottomShow:
                        Source = topBottomShow;
                        Cursor = Cursors.SizeNS;
                        break;
                }
            }
        }

        public string Hint
        {
            set { hint = value; }
        }
    }
}
