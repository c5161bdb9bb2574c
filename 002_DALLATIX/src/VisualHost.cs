/*
 * A WPF element hosting one DrawingVisual that callers redraw between BeginUpdate and EndUpdate.
 * BeginUpdate opens a new drawing context that replaces the previous content. The draw methods add
 * text with per-character highlight backgrounds, separator lines, rectangles and 16-pixel icons.
 * EndUpdate closes the context so the drawing takes effect. Draw calls made outside that pair find
 * context null.
 */
using System;
using System.Windows;
using System.Windows.Media;
using BitmapSource = System.Windows.Media.Imaging.BitmapSource;

namespace DALLATIX
{
    public class VisualHost : FrameworkElement
    {
        VisualCollection children;
        DrawingVisual drawingVisual;
        DrawingContext context;
        Pen pen;
        double offset;

        public VisualHost()
        {
            drawingVisual = new DrawingVisual();
            children = new VisualCollection(this);
            children.Add(drawingVisual);
            Visibility = Visibility.Visible;
            pen = new Pen(ListPane.rowSeparatorBrush, 1);
        }

        public void BeginUpdate()
        {
            context = drawingVisual.RenderOpen();
            offset = 0;
        }

        public void EndUpdate()
        {
            if (context != null)
            {
                context.Close();
                context = null;
            }
        }

        /// <summary>
        /// colors has one entry per character, and -1 means no highlight. Each run of equal values
        /// becomes one geometry, so [-1,2,2,-1,5] fills characters 1–2 with color 2 and character 4
        /// with color 5. The text is drawn last so it sits above its backgrounds.
        /// </summary>
        public void DrawTextAt(FormattedText text, int x, int y, int[] colors)
        {
            if (text.MaxTextWidth == 0)
                return;
            
            Point p = new Point(x, y);

            if (colors != null)
            {
                int idx = 0;
                int color;
                int startIndex;
                while (idx < colors.Length)
                {
                    color = colors[idx];
                    // skip over -1, not highlighted
                    if (color == -1)
                    {
                        idx++;
                        continue;
                    }
                    startIndex = idx;

                    // find end
                    for ( ; idx < colors.Length && color == colors[idx]; idx++)
                    {}
                    
                    // make the highlight geometry and draw it
                    Geometry g = text.BuildHighlightGeometry(p, startIndex, idx - startIndex);
                    context.DrawGeometry(ListPane.highlightColors[color%ListPane.NUM_HIGHLIGHT_COLORS], null, g);
                }
            }
            context.DrawText(text, p);
        }

        /// <summary>
        /// The line sits 0.6 below y. offset advances by 0.1 per line and wraps to 0 at 1.0, and
        /// BeginUpdate resets it.
        /// </summary>
        public void DrawHorizontalLine(int y, int width)
        {
            double dy = y + 0.6;
            Point p1 = new Point(0, dy);
            Point p2 = new Point(width, dy);
            context.DrawLine(pen, p1, p2);
            offset += 0.1;
            if (offset >= 1.0)
                offset = 0;
        }

        public void DrawRectangle(Brush brush, Rect r)
        {
            // The rectangle is outlined with the separator pen as well as filled.
            context.DrawRectangle(brush, pen, r);
        }

        public void DrawIcon(BitmapSource icon, int y)
        {
            Rect rect = new Rect(0, y, 16, 16);
            context.DrawImage(icon, rect);
        }
        
        // Provide a required override for the VisualChildrenCount property.
        protected override int VisualChildrenCount
        {
            // Always 1, the single DrawingVisual added in the constructor.
            get { return children.Count; }
        }

        // Provide a required override for the GetVisualChild method.
        protected override Visual GetVisualChild(int index)
        {
            if (index < 0 || index > children.Count)
                throw new ArgumentOutOfRangeException();

            return children[index];
        }
    }
}
