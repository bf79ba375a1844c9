/*
 * The receive-side counterpart of guiInteractiveSource: shows the last 16 bits read from the
 * serial input in binary, hex, decimal and as characters. With MSB first the earliest of the bits
 * is the most significant, so a value sent MSB first and read back in full shows as the same
 * value. putBits runs on the cable's I/O thread; it only updates the bit string under a lock and
 * posts the redraw to the control's thread. A parity or frame error marker in a batch shows the
 * binary box in red.
 */
namespace GUI{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	using CableInterface.Serial;


public class guiInteractiveDestination : UserControl, Serial.Destination
	{
		private const int BitCount = 16;

		//this will be TRUE if the first bit read is the MSB, FALSE if it is the LSB
		private bool p_MsbFirst=true;
		/// <summary>
		/// The last bits read, most significant first, at most BitCount of them.
		/// </summary>
		private string p_Bits="";
		private bool p_Error;

		#region Designer Window code
		private System.Windows.Forms.TextBox textASCII;
		private System.Windows.Forms.TextBox textHex;
		private System.Windows.Forms.TextBox textDec;
		private System.Windows.Forms.TextBox textBin;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label26;

		private void InitializeComponent() {
			this.textASCII = new System.Windows.Forms.TextBox();
			this.textHex = new System.Windows.Forms.TextBox();
			this.textDec = new System.Windows.Forms.TextBox();
			this.textBin = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.label26 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// textBin, textHex, textDec, textASCII
			// 
			this.textBin.BackColor = System.Drawing.Color.White;
			this.textBin.Font = new System.Drawing.Font("Courier New", 8.25F);
			this.textBin.Location = new System.Drawing.Point(8, 0);
			this.textBin.Name = "textBin";
			this.textBin.ReadOnly = true;
			this.textBin.Size = new System.Drawing.Size(119, 20);
			this.textBin.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.textHex.BackColor = System.Drawing.Color.White;
			this.textHex.Location = new System.Drawing.Point(8, 24);
			this.textHex.Name = "textHex";
			this.textHex.ReadOnly = true;
			this.textHex.Size = new System.Drawing.Size(40, 20);
			this.textHex.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.textDec.BackColor = System.Drawing.Color.White;
			this.textDec.Location = new System.Drawing.Point(55, 24);
			this.textDec.Name = "textDec";
			this.textDec.ReadOnly = true;
			this.textDec.Size = new System.Drawing.Size(40, 20);
			this.textDec.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.textASCII.BackColor = System.Drawing.Color.White;
			this.textASCII.Location = new System.Drawing.Point(102, 24);
			this.textASCII.Name = "textASCII";
			this.textASCII.ReadOnly = true;
			this.textASCII.Size = new System.Drawing.Size(26, 20);
			// 
			// label6 (B), label26 (H), label8 (D), label9 (A)
			// 
			this.label6.Location = new System.Drawing.Point(0, 0);
			this.label6.Size = new System.Drawing.Size(8, 16);
			this.label6.Text = "B";
			this.label26.Location = new System.Drawing.Point(0, 24);
			this.label26.Size = new System.Drawing.Size(8, 16);
			this.label26.Text = "H";
			this.label8.Location = new System.Drawing.Point(48, 24);
			this.label8.Size = new System.Drawing.Size(8, 16);
			this.label8.Text = "D";
			this.label9.Location = new System.Drawing.Point(95, 24);
			this.label9.Size = new System.Drawing.Size(8, 16);
			this.label9.Text = "A";
			// 
			// guiInteractiveDestination
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.textASCII);
			this.Controls.Add(this.textHex);
			this.Controls.Add(this.textDec);
			this.Controls.Add(this.textBin);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.label9);
			this.Controls.Add(this.label8);
			this.Controls.Add(this.label26);
			this.Name = "guiInteractiveDestination";
			this.Size = new System.Drawing.Size(128, 45);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		public guiInteractiveDestination()
		{
			InitializeComponent();
		}

		#region Public Interface (Destination Implementation)
		public void open()
		{
			lock(this)
			{
				p_Bits="";
				p_Error=false;
			}
			postUpdate();
		}

		/// <summary>
		/// Called on the cable's I/O thread. Bits other than zero and one are error markers.
		/// </summary>
		public void putBits(bit[] data)
		{
			if (data.Length == 0)
				return;
			lock(this)
			{
				p_Error=false;
				for (int i=0; i<data.Length; i++)
				{
					if (data[i] != bit.one && data[i] != bit.zero)
					{
						p_Error=true;
						continue;
					}
					string b = (data[i] == bit.one) ? "1" : "0";
					// MSB first shifts in from the right, LSB first from the left.
					if (p_MsbFirst)
						p_Bits = p_Bits + b;
					else
						p_Bits = b + p_Bits;
					if (p_Bits.Length > BitCount)
						p_Bits = p_MsbFirst ? p_Bits.Substring(p_Bits.Length-BitCount) : p_Bits.Substring(0, BitCount);
				}
			}
			postUpdate();
		}

		public void close()
		{
		}

		public void setBitFirst(Serial.bitfirst val)
		{
			lock(this)
			{
				p_MsbFirst = (val == Serial.bitfirst.MSB);
			}
		}
		#endregion

		#region Private member methods
		/// <summary>
		/// Posts the redraw to the control's thread. Without a window handle there is nothing to
		/// draw yet, and the handle is checked again when the post runs.
		/// </summary>
		private void postUpdate()
		{
			if (!IsHandleCreated)
				return;
			try
			{
				BeginInvoke(new MethodInvoker(updateView));
			}
			catch (InvalidOperationException)
			{
			}
		}

		private void updateView()
		{
			string s;
			bool err;
			lock(this)
			{
				s=p_Bits;
				err=p_Error;
			}
			textBin.Text=s;
			textBin.ForeColor = err ? Color.Red : Color.Black;
			if (s.Length == 0)
			{
				textHex.Text="";
				textDec.Text="";
				textASCII.Text="";
				return;
			}
			int val = Convert.ToInt32(s, 2);
			textHex.Text = Convert.ToString(val,16);
			textDec.Text = Convert.ToString(val,10);
			// One character per started byte, '?' for a byte below 32.
			string chars = ((val & 0xFF) >= 32) ? ((char)(val & 0xFF)).ToString() : "?";
			if (s.Length > 8)
				chars = (((val >> 8) >= 32) ? ((char)(val >> 8)).ToString() : "?") + chars;
			textASCII.Text=chars;
		}
		#endregion
	}
}
