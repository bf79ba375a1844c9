/*
 * Draws a live analog power gauge and a scrolling history chart onto a WinForms panel from a
 * background thread. Callers set Max, Critical and Samples and push readings through Value; the
 * setter scales each reading to a 0..1 fraction of Max and tracks the highest and lowest fraction
 * since the last history sample. A lowest-priority thread redraws about every 50 ms into an
 * offscreen bitmap, copies it onto the panel, and once per 1/Samples seconds shifts the three
 * 200-entry history arrays left. Panel events only set the visible and regenerate flags, which the
 * thread reads before drawing. The thread runs until ShutDown is called.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Drawing;
using System.Windows.Forms;


namespace GUI {
    class PowerMeter {
        Panel thePanel;
        /// <summary>
        /// One slot per pixel column of the 200-pixel-wide chart; index 199 holds the newest
        /// sample. The max and min arrays hold the extremes seen during each sample window.
        /// </summary>
        double[] data = new double[200];
        double[] maxdata = new double[200];
        double[] mindata = new double[200];
        /// <summary>
        /// Elapsed time in 100 ns ticks since the last history shift.
        /// </summary>
        long graphTime = 0;
        bool visible;
        Graphics g;
        Bitmap buffer;
        Graphics gBuf;
        Thread RedrawThread;
        /// <summary>
        /// Set by Resize and Paint; the redraw thread then rebuilds the offscreen bitmap at the
        /// panel's current size before its next draw.
        /// </summary>
        bool regenerate;
        double p_max=1;
        double realval;
        /// <summary>
        /// Reading as a fraction of p_max. It is capped at 1 but not floored at 0.
        /// </summary>
        double val;
        double max;
        double min;
        /// <summary>
        /// Threshold as a fraction of full scale, so 0.9 marks 90% of Max.
        /// </summary>
        double critical = 0.9;
        /// <summary>
        /// History samples taken per second; zero or less stops the chart from scrolling.
        /// </summary>
        int samples = 1;
        public double Value {
            set {
                realval = value;
                // With Max 2, a reading of 1.5 gives 0.75 and a reading of 3 gives 1. realval
                // keeps the unscaled number for the text readout.
                this.val = Math.Min(value/this.p_max, 1);
                if (val > max) max = val;
                if (val < min) min = val;
            }
            get {
                return val;
            }
        }
        public double Max {
            set {
                p_max = value;
            }
            get {
                return this.p_max;
            }
        }
        public double Critical {
            set {
                critical = value;
            }
            get {
                return critical;
            }
        }
        public int Samples {
            set {
                samples = value;
            }
            get {
                return samples;
            }
        }
        internal PowerMeter(Panel thePanel) {
            this.thePanel = thePanel;
            thePanel.Resize += new System.EventHandler(this.thePanel_Resize);
            thePanel.Paint += new System.Windows.Forms.PaintEventHandler(this.thePanel_Paint);
            thePanel.VisibleChanged += new System.EventHandler(this.thePanel_VisibleChanged);
            thePanel.HandleDestroyed += new System.EventHandler(this.thePanel_HandleDestroyed);
            thePanel.HandleCreated += new System.EventHandler(this.thePanel_HandleCreated);
            thePanel.ClientSizeChanged += new System.EventHandler(this.thePanel_ClientSizeChanged);
            regenerate = true;
            // The thread starts at once and keeps running even while the panel is hidden. It only
            // skips drawing until checkVisible sets visible.
            RedrawThread = new Thread(new ThreadStart(this.RedrawThreadProc));
            RedrawThread.Priority = ThreadPriority.Lowest;
            RedrawThread.Start();
            checkVisible();
        }

        private void thePanel_ClientSizeChanged(object sender, EventArgs e)
        {
            checkVisible();
        }

        private void thePanel_HandleCreated(object sender, EventArgs e)
        {
            checkVisible();
        }

        private void thePanel_VisibleChanged(object sender, EventArgs e)
        {
            checkVisible();
        }

        private void thePanel_HandleDestroyed(object sender, EventArgs e)
        {
            visible = false;
        }

        private void thePanel_Resize(object sender, EventArgs e) {
            regenerate = true;
        }
        private void thePanel_Paint(object sender, PaintEventArgs e) {
            regenerate = true;
        }

        private void RedrawThreadProc() {
            // Each pass takes delay ms to draw and then sleeps 50 - delay ms, but only when that
            // is more than 10. Ticks are 100 ns, so ticks / 10000 gives ms.
            while (true) {
                long startTime = DateTime.Now.Ticks;
                long time = startTime;
                if(visible){
                    if (regenerate) regenerateGraphics();
                    doRedraw();
                }
                long endTime = DateTime.Now.Ticks;
                long delay = endTime - startTime;
                if (50 - (int)(delay / 10000) > 10) Thread.Sleep(50 - (int)(delay / 10000));
                time = DateTime.Now.Ticks - time;
                graphTime += time;
                if (samples > 0) {
                    // 10,000,000 ticks is one second. With samples = 4, a new point is added every
                    // 250 ms.
                    if (graphTime > 10000000 / samples) {
                        graphTime = 0;
                        for (int n = 0; n < data.Length - 1; n++) {
                            data[n] = data[n + 1];
                            maxdata[n] = maxdata[n + 1];
                            mindata[n] = mindata[n + 1];
                        }
                        data[data.Length - 1] = val;
                        // max and min are reset to the type's extremes after each shift. If no
                        // Value arrived during the window, they are still at those extremes, and
                        // the current val is stored instead.
                        if (max > double.MinValue) maxdata[data.Length - 1] = max; else maxdata[data.Length - 1] = val;
                        if (min < double.MaxValue) mindata[data.Length - 1] = min; else mindata[data.Length - 1] = val;
                        max = double.MinValue;
                        min = double.MaxValue;
                    }
                }
            }
        }

        private void checkVisible() {
            // The panel is visible for drawing only when its visible clip area has a nonzero width
            // and height.
            g = thePanel.CreateGraphics();
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            if (g.VisibleClipBounds.Width > 0 && g.VisibleClipBounds.Height > 0)
                visible = true;
            else visible = false;
        }

        private void regenerateGraphics() {
            if (gBuf != null) gBuf.Dispose();
            if (buffer != null) buffer.Dispose();
            if (g != null) g.Dispose();
            g = thePanel.CreateGraphics();
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            // The bitmap takes the clip size at this moment, so a resize must set regenerate
            // before the next draw, or the copied image keeps the old size.
            buffer = new Bitmap((int)g.VisibleClipBounds.Width, (int)g.VisibleClipBounds.Height, g);
            gBuf = Graphics.FromImage(buffer);
            gBuf.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            regenerate = false;
        }
        private void doRedraw() {
            gBuf.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            Brush darkGray = new SolidBrush(Color.Gray);
            Brush White = new SolidBrush(Color.White);
            gBuf.FillRectangle(darkGray, 0, 0, gBuf.VisibleClipBounds.Width, gBuf.VisibleClipBounds.Height);
            gBuf.FillRectangle(White, 1, 1, gBuf.VisibleClipBounds.Width-2, gBuf.VisibleClipBounds.Height-2);
            // The gauge pivot sits at the horizontal centre, 20 px above the bottom edge. The
            // fixed radii below are pixel distances from that point.
            int cx = (int)(gBuf.VisibleClipBounds.Width / 2);
            int cy = (int)gBuf.VisibleClipBounds.Height - 20;
            int big = 100;
            int small = 80;
            int Nbig = 108;
            int Nsmall = 103;
            int Mbig = 95;
            int Msmall = 98;
            int pbig = 50;
            int offset = -60;
            int pad = 5;
            Point[] pts = new Point[51];
            Color[] colors = new Color[51];
            // Maps critical onto the 25 arc steps i = 6..30. With critical 0.9: 0.9 * 24 + 6 =
            // 27.6, truncated to 27.
            int criticalPoint = (int)(critical * 24) + 6;
            // Step i lies at i * 5 degrees, so the arc runs from 30 to 150 degrees. Because the
            // cosine is taken of the angle minus 180, the x offset is mirrored, and step 6 sits
            // lower-left while step 30 sits lower-right.
            for (int i = 6; i <= 30; i++) {
                double red, green;
                if (i <= criticalPoint) {
                    // Below the critical step the colour fades from green to yellow over the last
                    // 8 steps. With criticalPoint 27, red is 0 up to i = 19, 0.5 at i = 23 and 1
                    // at i = 27. Past the critical step the colour is pure red.
                    red = Math.Max(0, ((i - criticalPoint + 8) / 8.0));
                    green = 1;
                }
                else { red = 1; green = 0; }
                int blue = 0;
                int alpha;
                // Steps up to the current reading are opaque and the rest are faint. With val 0.5,
                // steps with i - 6 <= 12 are lit.
                if ((i-6) <= val * 24) alpha = 255; else alpha = 25;
                Point ptNBig = new Point(cx + (int)(Mbig * Math.Cos(((i * 5.0) - 180) / 180 * Math.PI)), cy - (int)(Mbig * Math.Sin((i * 5.0) / 180 * Math.PI)));
                Point ptNSmall;
                // The tick marks at 0, half and full scale reach out to radius Nbig; all other
                // ticks stop at Nsmall.
                if (i == 6 || i == 18 || i == 30) {
                    ptNSmall = new Point(cx + (int)(Nbig * Math.Cos(((i * 5.0) - 180) / 180 * Math.PI)), cy - (int)(Nbig * Math.Sin((i * 5.0) / 180 * Math.PI)));
                }
                else ptNSmall = new Point(cx + (int)(Nsmall * Math.Cos(((i * 5.0) - 180) / 180 * Math.PI)), cy - (int)(Nsmall * Math.Sin((i * 5.0) / 180 * Math.PI)));

                // Outer-radius points fill pts[0..24] in order, and inner-radius points fill
                // pts[49..25] in reverse. Together they trace one closed ring outline that the
                // gradient brush fills.
                pts[i - 6] = new Point(cx + (int)(big * Math.Cos(((i * 5) - 180) / 180.0 * Math.PI)), cy - (int)(big * Math.Sin((i * 5) / 180.0 * Math.PI)));
                pts[49 - (i - 6)] = new Point(cx + (int)(small * Math.Cos(((i * 5) - 180) / 180.0 * Math.PI)), cy - (int)(small * Math.Sin((i * 5) / 180.0 * Math.PI)));
                colors[i - 6] = Color.FromArgb(alpha, (int)(red * 255), (int)(green * 255), blue);
                colors[49 - (i - 6)] = colors[i - 6];
                Pen dashPen = new Pen(Color.Gray);

                gBuf.DrawLine(dashPen, ptNBig, ptNSmall);
                dashPen.Dispose();
            }
            // The extra 51st point closes the outline back onto the first outer point and needs a
            // matching colour entry.
            pts[50] = pts[0];
            colors[50] = colors[0];
            System.Drawing.Drawing2D.PathGradientBrush colorBrush = new System.Drawing.Drawing2D.PathGradientBrush(pts);
            colorBrush.SurroundColors = colors;
            colorBrush.CenterPoint = new PointF(cx, cy);
            gBuf.FillPolygon(colorBrush, pts);
            Pen blackPen = new Pen(Color.Black, 2);
            // The needle angle uses the same mapping as the arc: val 0 gives pi/6 (30 degrees) and
            // val 1 gives 5pi/6 (150 degrees). It is drawn from radius pbig out to Msmall.
            double theta = (val * 2.0 / 3 + 1.0 / 6) * Math.PI;
            gBuf.DrawLine(blackPen, cx + (int)(pbig * Math.Cos(theta - Math.PI)), cy - (int)(pbig * Math.Sin(theta)), cx + (int)(Msmall * Math.Cos(theta - Math.PI)), cy - (int)(Msmall * Math.Sin(theta)));
            Pen criticalPen = new Pen(Color.Red);
            gBuf.DrawLine(criticalPen, cx + (int)(Mbig * Math.Cos(Math.PI * (1.0 / 6 + 2.0 / 3 * critical) - Math.PI)), cy - (int)(Mbig * Math.Sin(Math.PI * (1.0 / 6 + 2.0 / 3 * critical))), cx + (int)(Nbig * Math.Cos(Math.PI * (1.0 / 6 + 2.0 / 3 * critical) - Math.PI)), cy - (int)(Nbig * Math.Sin(Math.PI * (1.0 / 6 + 2.0 / 3 * critical))));
            SolidBrush valBrush = new SolidBrush(Color.OrangeRed);
            SolidBrush critBrush = new SolidBrush(Color.Red);
            SolidBrush grayBrush = new SolidBrush(Color.Gray);
            int crit = 0;
            // When critical is below 0.4, the red threshold label is moved 20 px left of its tick.
            if (critical < 0.4) crit = -20;
            Font font8 = new Font(FontFamily.GenericMonospace, 8);
            Font font10 = new Font(FontFamily.GenericMonospace, 10);
            gBuf.DrawString("0", font8, grayBrush, cx + (int)(Nbig * Math.Cos(Math.PI * (1.0 / 6 + 2.0 / 3 * 0) - Math.PI)), cy - (int)(Nbig * Math.Sin(Math.PI * (1.0 / 6 + 2.0 / 3 * 0))));
            gBuf.DrawString((critical*p_max).ToString("0.00"), font8, critBrush, cx + crit + (int)(Nbig * Math.Cos(Math.PI * (1.0 / 6 + 2.0 / 3 * critical) - Math.PI)), cy - 10 - (int)(Nbig * Math.Sin(Math.PI * (1.0 / 6 + 2.0 / 3 * critical))));
            gBuf.DrawString(p_max.ToString("0.00"), font8, grayBrush, cx + (int)(Nbig * Math.Cos(Math.PI * (1.0 / 6 + 2.0 / 3 * 1) - Math.PI)), cy - (int)(Nbig * Math.Sin(Math.PI * (1.0 / 6 + 2.0 / 3 * 1))));
            SolidBrush GraphBGbrush = new SolidBrush(Color.FromArgb(30, Color.LightGray));
            SolidBrush GraphBrushBelowCritical = new SolidBrush(Color.FromArgb(30, Color.Green));
            SolidBrush GraphBrushAboveCritical = new SolidBrush(Color.FromArgb(30, Color.Red));
            
            gBuf.FillRectangle(darkGray, cx - 31, cy + offset - 1, 55, 22);
            gBuf.FillRectangle(White, cx - 30, cy + offset, 53, 20);
            // The readout shows the unscaled realval, not the capped fraction.
            gBuf.DrawString(realval.ToString("000.00"), font10, valBrush, cx - 30, cy + offset + 3);

            gBuf.FillRectangle(darkGray, cx - 100 - 1, gBuf.VisibleClipBounds.Height - 50 - pad - 1, 202, 52);
            gBuf.FillRectangle(White, cx - 100, gBuf.VisibleClipBounds.Height - 50 - pad, 200, 50);
            gBuf.FillRectangle(GraphBGbrush, cx - 100, gBuf.VisibleClipBounds.Height - 50 - pad, 200, 50);
            // The chart box is 50 px tall, with a green band from the bottom up to the critical
            // height and a red band above it. With critical 0.9, the green band is 45 px and the
            // red band is 5 px.
            gBuf.FillRectangle(GraphBrushBelowCritical, cx - 100, gBuf.VisibleClipBounds.Height - pad - (float)critical * 50, 200, (float)critical * 50);
            gBuf.FillRectangle(GraphBrushAboveCritical, cx - 100, gBuf.VisibleClipBounds.Height - 50 - pad, 200, (float)((1 - critical) * 50));
            drawChart(data, gBuf, cx - 100, (int)(gBuf.VisibleClipBounds.Height - pad), 1.0);
            drawChart(mindata, gBuf, cx - 100, (int)(gBuf.VisibleClipBounds.Height - pad), 0.5);
            drawChart(maxdata, gBuf, cx - 100, (int)(gBuf.VisibleClipBounds.Height - pad), 0.5);
            foreach (IDisposable d in new IDisposable[] { darkGray, White, colorBrush, blackPen, criticalPen, valBrush, critBrush, grayBrush, font8, font10, GraphBGbrush, GraphBrushBelowCritical, GraphBrushAboveCritical })
                d.Dispose();
            // Copies the finished bitmap to the panel in one call. Any exception from that copy is
            // dropped, so the redraw loop keeps running.
            lock (this) {
                try {
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                    g.DrawImageUnscaled(buffer, 0, 0);
                }
                catch (System.Exception) {
                }
            }
            
        }

        /// <summary>
        /// Draws a 200-point series as a polyline, one pixel per sample, with y = bottom - value *
        /// 50. The line is green below the critical level and red above it.
        /// </summary>
        private void drawChart(double[] data, Graphics gBuf, int left, int bottom, double alpha) {
            List<Point> line = new List<Point>();
            bool plottingCritical = false;
            Pen greenPen = new Pen(Color.FromArgb((int)(alpha * 255),Color.Green));
            Pen redPen = new Pen(Color.FromArgb((int)(alpha * 255), Color.Red));

            for (int n = 0; n < 200; n++) {
                if (n == 0) {
                    // The starting colour comes from the first sample; a value exactly equal to
                    // critical starts in red.
                    if (data[n] < critical) plottingCritical = false; else plottingCritical=true;
                }
                // On an upward crossing, the segment is ended at the critical height in the same
                // column and drawn green. A new red segment then starts from that point. With
                // bottom 100 and critical 0.9, the joint is at y = 55.
                if (data[n] > critical && !plottingCritical) {
                    
                    line.Add(new Point(left + n, (int)(bottom - critical * 50)));
                    Point[] lineArray = line.ToArray();
                    gBuf.DrawLines(greenPen, lineArray);
                    line.Clear();
                    line.Add(new Point(left + n, (int)(bottom - critical * 50)));
                    plottingCritical = true;
                }
                else if (data[n] < critical) {
                    // A downward crossing does the reverse: the red segment is closed at the
                    // critical height and a green one begins. Samples equal to critical change
                    // neither state.
                    if (plottingCritical) {
                        line.Add(new Point(left + n, (int)(bottom - critical*50)));
                        Point[] lineArray = line.ToArray();
                        gBuf.DrawLines(redPen, lineArray);
                        line.Clear();
                        line.Add(new Point(left + n, (int)(bottom - critical * 50)));
                        plottingCritical = false;
                    }
                }
                line.Add(new Point(left + n, (int)(bottom - (data[n] * 50))));
            }
            if (plottingCritical) {
                // DrawLines needs at least two points, so a lone point is doubled before the final
                // segment is drawn in its current colour.
                if (line.Count == 1) line.Add(line[0]);
                Point[] lineArray = line.ToArray();
                gBuf.DrawLines(redPen, lineArray);
            }
            else {
                if (line.Count == 1) line.Add(line[0]);
                Point[] lineArray = line.ToArray();
                gBuf.DrawLines(greenPen, lineArray);
            }
            greenPen.Dispose();
            redPen.Dispose();
        }
        /// <summary>
        /// The redraw loop never ends on its own, so this must be called to stop the thread when
        /// the meter is no longer needed.
        /// </summary>
        public void ShutDown() {
            RedrawThread.Abort();
        }
    }
}
