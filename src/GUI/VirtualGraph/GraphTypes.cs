/*
 * The small value types the graph passes between TempBuff, Waveform and the drawing thread:
 * timestamped points in linked lists, and fragments of normalised points ready to draw.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace GUI.VirtualGraph
{
    /// <summary>
    /// How a stretch of a waveform is drawn. Solid is the default.
    /// </summary>
    internal enum LineMode { Solid, Dashed };

    /// <summary>
    /// A point with both coordinates in 0..1 of the drawing area.
    /// </summary>
    internal struct FloatPoint
    {
        internal float x;
        internal float y;
    }

    /// <summary>
    /// A level (0 or 1) of a line at a time, in the units of the cable's line times.
    /// </summary>
    internal struct VirtualPoint
    {
        internal long time;
        internal int level;
        internal LineMode linemode;
    }

    /// <summary>
    /// One link of a singly linked point list.
    /// </summary>
    internal class ListElement
    {
        internal VirtualPoint p;
        internal ListElement next;
    }

    /// <summary>
    /// A span of time from start to end.
    /// </summary>
    internal struct Interval
    {
        internal long start;
        internal long end;
    }

    /// <summary>
    /// A run of connected points drawn in one line mode.
    /// </summary>
    internal class Fragment
    {
        internal FloatPoint[] points;
        internal LineMode linemode;

        /// <summary>
        /// Draws the points scaled to the visible area of g. A fragment of fewer than two points
        /// draws nothing.
        /// </summary>
        internal void Draw(Graphics g, Color c)
        {
            if (points.Length < 2)
                return;
            RectangleF area = g.VisibleClipBounds;
            PointF[] pts = new PointF[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                pts[i] = new PointF(points[i].x * area.Width, points[i].y * area.Height);
            }
            Pen pen = new Pen(c, 1);
            if (linemode == LineMode.Dashed)
                pen.DashStyle = DashStyle.Dash;
            g.DrawLines(pen, pts);
            pen.Dispose();
        }
    }
}
