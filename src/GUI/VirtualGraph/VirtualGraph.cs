/*
 * Draws live waveforms of the cable lines into a panel from a lowest-priority thread started in
 * the constructor. Incoming data goes through refresh and extendTo into the TempBuff and the
 * per-line length labels. The thread repeatedly renders the waveforms into an off-screen bitmap
 * and copies it onto the panel. UI events change the view window, the grid flag and the enabled
 * flag under lock(this), and set flags that make the thread rebuild its surfaces or skip drawing.
 * The thread loops forever until shutDown aborts it.
 */
namespace GUI.VirtualGraph
{
	using System;
	using System.Windows.Forms;
	using System.Drawing;
	using CableInterface.Serial;
	using System.Threading;

	/// <summary>
	/// Graph implementation that draws the line waveforms into a panel from a background thread.
	/// </summary>
	internal class VirtualGraph : Graph //implements interface Graph
	{
		TempBuff tmpBuf;
		Waveform [] waveforms;
		int [] lengths;

		Panel thePanel;
		HScrollBar ZoomScrollBar;
		HScrollBar PositionScrollBar;
		CheckBox checkGrid;
		/// <summary>
		/// The view window passed to Waveform.Query: begin is the position scrollbar value and end
		/// adds the zoom value.
		/// </summary>
		int begin, end;
		bool enabled;
		bool grid;
		bool visible;
		Graphics g;
		Bitmap buffer;
		Graphics gBuf;

		Thread RedrawThread;
		/// <summary>
		/// Set by Resize and Paint so that the thread rebuilds its Graphics and bitmap before its
		/// next draw.
		/// </summary>
		bool regenerate;

		internal VirtualGraph(Panel thePanel, HScrollBar ZoomScrollBar, HScrollBar PositionScrollBar, CheckBox checkGrid)
		{
			this.thePanel = thePanel;
			this.ZoomScrollBar = ZoomScrollBar;
			this.PositionScrollBar = PositionScrollBar;
			this.checkGrid = checkGrid;
			checkGrid.CheckedChanged += new EventHandler(checkGrid_CheckedChanged);
			ZoomScrollBar.Scroll += new ScrollEventHandler(ZoomScrollBar_Scroll);
			PositionScrollBar.Scroll += new ScrollEventHandler(PositionScrollBar_Scroll);
			thePanel.Resize += new EventHandler(thePanel_Resize);
			thePanel.Paint += new PaintEventHandler(thePanel_Paint);
			thePanel.VisibleChanged += new EventHandler(thePanel_VisibleChanged);
			thePanel.HandleDestroyed += new EventHandler(thePanel_HandleDestroyed);
			thePanel.HandleCreated += new EventHandler(thePanel_HandleCreated);

			// Starts with a window 50 wide at position 50, so begin 50 and end 100 match the
			// scrollbars.
			ZoomScrollBar.Value = 50;
			PositionScrollBar.LargeChange = 50;
			PositionScrollBar.Value = 50;
			begin = 50;
			end = 100;
			enabled = true;

			waveforms = new Waveform[5];
			lengths = new int[5];

			for(int i = 0; i < 5; i++)
			{
				waveforms[i] = new Waveform((float)(i * 0.25 + 0.05), (float)((i+1) * 0.25 - 0.05));
			}

			tmpBuf = new TempBuff(5, waveforms);

			regenerate = true;
			RedrawThread = new Thread(new ThreadStart(RedrawThreadProc));
			RedrawThread.Priority = ThreadPriority.Lowest;
			RedrawThread.Start();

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

		private void checkGrid_CheckedChanged(object sender, EventArgs e)
		{
			lock(this)
			{
				grid = checkGrid.Checked;
			}
		}

		private void RedrawThreadProc()
		{
			while(true)
			{
				long startTime = DateTime.Now.Ticks;
				if (visible)
				{
					if (regenerate)
					{
						regenerateGraphics();
					}
					doRedraw();
	
				}
				// Aims for one frame every 50 ms. Ticks are 100 ns, so dividing by 10000 gives
				// milliseconds. A 15 ms frame sleeps 35 ms; with 10 ms or less left, there is no
				// sleep.
				startTime = DateTime.Now.Ticks - startTime;
				if ((50 - (int)(startTime/10000L)) > 10)
					Thread.Sleep((50 - (int)(startTime/10000L)));
			}
		}

		private void checkVisible()
		{
			// Also replaces g, the surface that doRedraw copies onto. A zero-size clip area stops
			// drawing.
			g = thePanel.CreateGraphics();
			if (g.VisibleClipBounds.Width > 0 && g.VisibleClipBounds.Height > 0)
			{
				visible = true;
			}
			else
			{
				visible = false;
			}
		}
		
		private void regenerateGraphics()
		{
			if (gBuf != null) gBuf.Dispose();
			if (buffer != null) buffer.Dispose();
			if (g != null) g.Dispose();
			g = thePanel.CreateGraphics();
			// The bitmap matches the panel's visible clip area at the moment it is rebuilt.
			buffer = new Bitmap((int) g.VisibleClipBounds.Width, (int) g.VisibleClipBounds.Height, g);
			gBuf = Graphics.FromImage(buffer);
			regenerate = false;
		}

		private void doRedraw()
		{
			gBuf.Clear(Color.White);

			Color clr;
			if (enabled)
				clr = Color.Black;
			else
				clr = Color.Gray;

			if (grid)
			{
				Pen gridPen = new Pen(Color.LightGray, 1);
				for (int i = 0; i <= (int) gBuf.VisibleClipBounds.Width; i += 20)
				{
					gBuf.DrawLine(gridPen, i, 0, i, (int) gBuf.VisibleClipBounds.Height);
				}
				gridPen.Dispose();
			}

			// Only the first four waveforms are drawn. Each gets a length label, with -1 shown as
			// inf, placed at 0.115 plus a quarter per line down the height.
			for (int i = 0; i < 4; i++)
			{
				Brush b = new SolidBrush(clr);
				string text;
				if (lengths[i] == -1)
					text = "inf";
				else
					text = lengths[i].ToString();
				int offs = (int)(gBuf.VisibleClipBounds.Height*(0.115+i*0.25));
				Font font = new Font(FontFamily.GenericMonospace, 10);
				gBuf.DrawString(text, font, b, new Point(5, offs));
				font.Dispose();
				b.Dispose();

				Fragment [] frags = waveforms[i].Query(begin, end);
				for (int j = 0; j < frags.Length; j++)
				{
					frags[j].Draw(gBuf, clr);
				}
			}

			// The copy runs under the same lock as the UI handlers. Any exception from it is
			// dropped, so the thread keeps looping.
			lock(this)
			{
				try
				{
					g.DrawImageUnscaled(buffer, 0, 0);
				}
				catch (Exception)
				{}
			}
		}

		int LineIndex(CableInterface.Serial.line whichLine)
		{
			switch(whichLine)
			{
				case CableInterface.Serial.line.clk:
					return 0;
				case CableInterface.Serial.line.rst:
					return 1;
				case CableInterface.Serial.line.ext:
					return 2;
				case CableInterface.Serial.line.di:
					return 3;
				case CableInterface.Serial.line.asy:
					return 4;
			}
			return -1;
		}

		#region Graph implementation
		public void enable()
		{
			lock (this)
			{
				enabled = true;
			}
		}


		public void extendTo(long time)
		{
			tmpBuf.AdvanceTo(time);
		}

		public void refresh(CableInterface.Serial.line theLine, int length)
		{
			// Updates are dropped while disabled, so the labels keep the last values received
			// while enabled.
			if (enabled)
			{
				lengths[LineIndex(theLine)] = length;
			}
		}

		public void refresh(CableInterface.Serial.line theLine, CableInterface.Serial.outputPair[] pattern)
		{
			if (enabled)
			{
				tmpBuf.Put(LineIndex(theLine), pattern);
			}
		}

		public void shutDown()
		{
			RedrawThread.Abort();
		}


		public void disable()
		{
			lock (this)
			{
				enabled = false;
			}
		}
		#endregion

		#region Event handlers

		private void ZoomScrollBar_Scroll(object sender, ScrollEventArgs e)
		{
			lock(this)
			{
				// LargeChange follows the zoom so that the position thumb spans the window. The
				// position is clamped to keep the window within 100: zoom 60 at position 50 moves
				// to 40, giving a window from 40 to 100.
				PositionScrollBar.LargeChange = ZoomScrollBar.Value;
				if (PositionScrollBar.Value + ZoomScrollBar.Value > 100)
					PositionScrollBar.Value = 100 - ZoomScrollBar.Value;
				begin = PositionScrollBar.Value;
				end = PositionScrollBar.Value+ZoomScrollBar.Value;
			}
		}

		private void PositionScrollBar_Scroll(object sender, ScrollEventArgs e)
		{
			lock(this)
			{
				begin = PositionScrollBar.Value;
				end = PositionScrollBar.Value+ZoomScrollBar.Value;
			}
		}

		private void thePanel_Resize(object sender, EventArgs e)
		{
			regenerate = true;
		}

		private void thePanel_Paint(object sender, PaintEventArgs e)
		{
			regenerate = true;
		}

		#endregion
	}
}
