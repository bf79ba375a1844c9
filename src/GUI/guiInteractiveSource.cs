/*
 * Lets the user type one value of up to 16 bits in binary, hex, decimal or as characters, and
 * keeps the other three boxes in step. Each box's KeyPress handler filters keystrokes. Its KeyUp
 * handler parses the new text to an int and rewrites the other views through the update helpers,
 * blanking them when parsing fails. MaxLength sets the bit width and decides which views can be
 * edited, and getBits turns the binary box into a bit array in the order chosen by setBitFirst.
 */
namespace GUI{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;

	using CableInterface;
	using Serial;
	

public class guiInteractiveSource : UserControl, Source
	{
		//this will be TRUE if MSB is transmitted first, FALSE if LSB is tx'd first
		private bool p_MsbFirst=true;

		#region Designer Window code
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.TextBox textASCII;
		private System.Windows.Forms.TextBox textHex;
		private System.Windows.Forms.TextBox textDec;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label26;
		private System.Windows.Forms.TextBox textBin;

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(guiInteractiveSource));
			this.textASCII = new System.Windows.Forms.TextBox();
			this.textHex = new System.Windows.Forms.TextBox();
			this.textDec = new System.Windows.Forms.TextBox();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.label6 = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.label26 = new System.Windows.Forms.Label();
			this.textBin = new System.Windows.Forms.TextBox();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// textASCII
			// 
			this.textASCII.BackColor = System.Drawing.Color.White;
			this.textASCII.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.textASCII.Location = new System.Drawing.Point(102, 24);
			this.textASCII.MaxLength = 2;
			this.textASCII.Name = "textASCII";
			this.textASCII.Size = new System.Drawing.Size(26, 20);
			this.textASCII.TabIndex = 29;
			this.textASCII.KeyUp += new System.Windows.Forms.KeyEventHandler(this.textASCII_KeyUp);
			// 
			// textHex
			// 
			this.textHex.BackColor = System.Drawing.Color.White;
			this.textHex.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.textHex.Location = new System.Drawing.Point(8, 24);
			this.textHex.MaxLength = 4;
			this.textHex.Name = "textHex";
			this.textHex.Size = new System.Drawing.Size(40, 20);
			this.textHex.TabIndex = 25;
			this.textHex.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.textHex.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textHex_KeyPress);
			this.textHex.KeyUp += new System.Windows.Forms.KeyEventHandler(this.textHex_KeyUp);
			// 
			// textDec
			// 
			this.textDec.BackColor = System.Drawing.Color.White;
			this.textDec.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.textDec.Location = new System.Drawing.Point(55, 24);
			this.textDec.MaxLength = 5;
			this.textDec.Name = "textDec";
			this.textDec.Size = new System.Drawing.Size(40, 20);
			this.textDec.TabIndex = 27;
			this.textDec.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.textDec.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textDec_KeyPress);
			this.textDec.KeyUp += new System.Windows.Forms.KeyEventHandler(this.textDec_KeyUp);
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(8, 16);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(118, 1);
			this.pictureBox1.TabIndex = 33;
			this.pictureBox1.TabStop = false;
			// 
			// label6
			// 
			this.label6.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label6.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.label6.Location = new System.Drawing.Point(0, 0);
			this.label6.Name = "label6";
			this.label6.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.label6.Size = new System.Drawing.Size(8, 16);
			this.label6.TabIndex = 32;
			this.label6.Text = "B";
			this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label9
			// 
			this.label9.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label9.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.label9.Location = new System.Drawing.Point(95, 24);
			this.label9.Name = "label9";
			this.label9.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.label9.Size = new System.Drawing.Size(8, 16);
			this.label9.TabIndex = 31;
			this.label9.Text = "A";
			this.label9.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label8
			// 
			this.label8.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label8.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.label8.Location = new System.Drawing.Point(48, 24);
			this.label8.Name = "label8";
			this.label8.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.label8.Size = new System.Drawing.Size(8, 16);
			this.label8.TabIndex = 30;
			this.label8.Text = "D";
			this.label8.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label26
			// 
			this.label26.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label26.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.label26.Location = new System.Drawing.Point(0, 24);
			this.label26.Name = "label26";
			this.label26.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.label26.Size = new System.Drawing.Size(8, 16);
			this.label26.TabIndex = 26;
			this.label26.Text = "H";
			this.label26.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// textBin
			// 
			this.textBin.BackColor = System.Drawing.Color.White;
			this.textBin.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.textBin.Location = new System.Drawing.Point(8, 0);
			this.textBin.MaxLength = 16;
			this.textBin.Name = "textBin";
			this.textBin.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.textBin.Size = new System.Drawing.Size(119, 20);
			this.textBin.TabIndex = 28;
			this.textBin.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBin_KeyPress);
			this.textBin.KeyUp += new System.Windows.Forms.KeyEventHandler(this.textBin_KeyUp);
			// 
			// guiInteractiveSource
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.textASCII);
			this.Controls.Add(this.textHex);
			this.Controls.Add(this.textDec);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.label9);
			this.Controls.Add(this.label8);
			this.Controls.Add(this.label26);
			this.Controls.Add(this.textBin);
			this.Name = "guiInteractiveSource";
			this.Size = new System.Drawing.Size(128, 45);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		#region Public Interface (Source Implementation)
		public int MaxLength
		{
			// Widths outside 0 to 16 are ignored, leaving text and limits as they were. Any
			// accepted width clears every box. Only 4, 8 and 16 enable the other views, with
			// limits that fit the largest value: 4 bits allows 1 hex digit, 2 decimal digits (up
			// to 15) and no characters.
			set
			{
				if (value >= 0 && value <= 16)
				{
					textBin.Text="";
					textHex.Text="";
					textDec.Text="";
					textASCII.Text="";
					textBin.MaxLength = value;

					if (value == 4)
					{
						textHex.ReadOnly = false;
						textDec.ReadOnly = false;
						textASCII.ReadOnly = true;
						textHex.MaxLength = 1;
						textDec.MaxLength = 2;
						textASCII.MaxLength = 0;
					}
					else if (value == 8)
					{
						textHex.ReadOnly = false;
						textDec.ReadOnly = false;
						textASCII.ReadOnly = false;
						textHex.MaxLength = 2;
						textDec.MaxLength = 3;
						textASCII.MaxLength = 1;
					}
					else if (value == 16)
					{
						textHex.ReadOnly = false;
						textDec.ReadOnly = false;
						textASCII.ReadOnly = false;
						textHex.MaxLength = 4;
						textDec.MaxLength = 5;
						textASCII.MaxLength = 2;
					}
					else
					{
						// Any other width, such as 12, leaves only the binary box editable.
						textHex.ReadOnly = true;
						textDec.ReadOnly = true;
						textASCII.ReadOnly = true;
						textHex.MaxLength = 0;
						textDec.MaxLength = 0;
						textASCII.MaxLength = 0;
					}
				}

			}

			get
			{
				return textBin.MaxLength;
			}
		}

		public guiInteractiveSource()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			textBin.Text="";
			textHex.Text="";
			textDec.Text="";
			textASCII.Text="";

		}
		public void open()
		{
		}

		/// <summary>
		/// Each character of the binary box becomes one bit. An empty box gives an empty array. Any
		/// character other than 0 or 1 shows an error and returns the array unfilled, though it is
		/// still sized to the text.
		/// </summary>
		public CableInterface.Serial.bit[] getBits()
		{
			string s = textBin.Text;
			CableInterface.Serial.bit[] ret = new CableInterface.Serial.bit[s.Length];

			if (s.Length == 0)
				return ret;

			//make sure the string contains only valid characters
			for (int i=0; i<s.Length; i++)
			{
				if ((s[i] != '0') && (s[i] != '1'))
				{
					System.Windows.Forms.MessageBox.Show("Invalid binary number!", "Error!");
					return ret;
				}
			}

			// MSB first keeps the text order and LSB first reverses it: "0011" gives 0,0,1,1 or
			// 1,1,0,0.
			if (p_MsbFirst)
			{
				for (int i=0; i<s.Length; i++)
				{
					if (s[i] == '1')
					{
						ret[i] = CableInterface.Serial.bit.one;
					}
					else
					{
						ret[i] = CableInterface.Serial.bit.zero;
					}
				}
			}
			else
			{
				for (int i=0; i<s.Length; i++)
				{
					if (s[s.Length-i-1] == '1')
					{
						ret[i] = CableInterface.Serial.bit.one;
					}
					else
					{
						ret[i] = CableInterface.Serial.bit.zero;
					}

				}
			}

			return ret;
		}

		public void close()
		{
			
		}

		public void setBitFirst(bitfirst val)
		{
			if (val == bitfirst.MSB)
				p_MsbFirst=true;
			else
				p_MsbFirst=false;
		}

		#endregion

		#region Private member methods

		private void updateHex(int val)
		{
			textHex.Text = Convert.ToString(val,16);
		}
		
		private void updateDec(int val)
		{
			textDec.Text = Convert.ToString(val,10);
		}

		private void updateBin(int val)
		{
			string binString = Convert.ToString(val,2);
			string newText="";
			// Left-pads to whole nibbles. For 5 the text is "101", and 4 minus 3 mod 4 gives
			// padding 1, so the result is "0101". A length that is already a multiple of 4 yields
			// 4, which is reset to 0.
			int paddingRequired = 4-binString.Length%4;
			if (paddingRequired == 4)
				paddingRequired = 0;
			
			for (int i=0; i < paddingRequired; i++)
			{
				newText+="0";
			}
			newText+=binString;
				
			textBin.Text=newText;
		}

		/// <summary>
		/// Writes two characters, high byte then low byte, with '?' for any byte below 32, so 65
		/// shows as "?A". A box that takes one character (width 8) gets the low byte only, "A".
		/// </summary>
		private void updateASCII(int val)
		{
			char left='?';
			char right='?';

			if ((val>>8) >= 32)
				left=Convert.ToChar(val >> 8);

			if ((val & 0xFF) >= 32)
				right=Convert.ToChar(val & 0xFF);
			textASCII.Text=(textASCII.MaxLength == 1) ? right.ToString() : left.ToString()+right.ToString();
		}


		//correct any weirdness in the input string
		private void correctBin(ref string s)
		{
			string tmp="";

			for (int i=0; i<s.Length; i++)
			{
				if (s[i] >= '0' && s[i] <= '1')
				{
					tmp+=s[i];
				}
			}
			s=tmp;
			
		}
		#endregion

		#region Event Handlers (KeyUp, KeyPress)

		/// <summary>
		/// KeyUp runs after the keystroke has changed the text, so the parse sees the new value.
		/// Any parse failure lands in the catch, which blanks the other views instead of leaving
		/// stale values.
		/// </summary>
		private void textBin_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			try
			{
				int val=0;
				string s = textBin.Text;

				val = Convert.ToInt32(s, 2);

				updateDec(val);
				updateHex(val);
				updateASCII(val);

			}
			catch 
			{
				textDec.Text="";
				textHex.Text="";
				textASCII.Text="";
			}
		}

		private void textHex_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
				int val=0;

			
			
			try
			{
				val = Convert.ToInt32(textHex.Text, 16);
				
				updateBin(val);
				updateDec(val);
				updateASCII(val);
			}
			catch
			{
				textBin.Text="";
				textDec.Text="";
				textASCII.Text="";
			}
		}

		private void textDec_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			int val=0;


			
			try
			{
				val = Convert.ToInt32(textDec.Text, 10);
				
				updateBin(val);
				updateHex(val);
				updateASCII(val);

			}
			catch 
			{
				textBin.Text="";
				textHex.Text="";
				textASCII.Text="";
			}
		}

		/// <summary>
		/// When a second character follows, the first one becomes the high byte: "AB" gives 0x41
		/// shifted left 8 plus 0x42, which is 16706. An empty box throws on index 0, and a
		/// character above 255 throws in Convert.ToByte; the catch blanks the other views.
		/// </summary>
		private void textASCII_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			int val=0;


			
			try
			{
				char c = textASCII.Text[0];
				val = Convert.ToByte(c);

				if (textASCII.Text.Length > 1)
				{
					c=textASCII.Text[1];
					val <<= 8;
					val += Convert.ToByte(c);
				}

				updateBin(val);
				updateHex(val);
				updateDec(val);

			}
			catch 
			{
				textBin.Text="";
				textHex.Text="";
				textDec.Text="";
			}
		}

		/// <summary>
		/// Setting Handled drops the keystroke. Character 8, backspace, is let through so that
		/// digits can still be deleted.
		/// </summary>
		private void textBin_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if (e.KeyChar < '0' || e.KeyChar > '1' )
				if (e.KeyChar != 8)
					e.Handled=true;
		}

		private void textHex_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if (!((e.KeyChar >= '0' && e.KeyChar <= '9') ||
				(e.KeyChar >= 'a' && e.KeyChar <= 'f') ||
				(e.KeyChar >= 'A' && e.KeyChar <= 'F')))
				if (e.KeyChar != 8)
					e.Handled=true;
		}

		/// <summary>
		/// Rejects a digit that would push the value past the width's maximum, which is picked by
		/// the decimal MaxLength set through the MaxLength property. Backspace or a non-digit makes
		/// the joined string unparsable, so the conversion throws and the empty catch keeps
		/// whatever Handled already holds.
		/// </summary>
		private void textDec_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			try
			{
				if (e.KeyChar < '0' || e.KeyChar > '9' )
					if (e.KeyChar != 8)
						e.Handled=true;

				// The key replaces the selection, at the caret.
				string s = textDec.Text.Remove(textDec.SelectionStart, textDec.SelectionLength).Insert(textDec.SelectionStart, e.KeyChar.ToString());
				switch (textDec.MaxLength)
				{
					case 2 :if (Convert.ToInt32(s) > 15)
								e.Handled=true;
						break;
			
					case 3 :if (Convert.ToInt32(s) > 255)
								e.Handled=true;
						break;

					case 5 :if (Convert.ToInt32(s) > 65535)
								e.Handled=true;
						break;
				}
			}
			catch
			{
			}
		}
		#endregion
	}
}
