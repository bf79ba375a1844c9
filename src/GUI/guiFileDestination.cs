/*
 * A Windows Forms control that serves as a serial destination, writing received bits to a file as
 * raw bytes or as space-separated binary, hex or decimal words. open creates the file and locks
 * the settings. putBits queues the bits, and processQueue cuts the queue into words of the chosen
 * size, formats them and writes them. close flushes any partial word and closes the file.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using CableInterface.Serial;
using CableInterface;

namespace GUI
{
	public class guiFileDestination : System.Windows.Forms.UserControl,Serial.Destination
	{
		FileStream fs;
		/// <summary>
		/// Characters written on the current text line; printStr starts a new line once this passes
		/// 80.
		/// </summary>
		int filePos;
		/// <summary>
		/// Empty until the first text write, so the file does not begin with a space.
		/// </summary>
		string separator;
		/// <summary>
		/// wordQueue holds valid bits, and errorQueue holds one flag per valid bit (or one ahead,
		/// for the next bit); processQueue dequeues the flags in step with the bits.
		/// </summary>
		Queue wordQueue;
		Queue errorQueue;

		bool p_MsbFirst=true;
		/// <summary>
		/// Word size to restore when leaving Raw mode.
		/// </summary>
		decimal oldBitSize=8;

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox comboFileMode;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.SaveFileDialog saveDialog;
		internal System.Windows.Forms.NumericUpDown numericBitSize;
		private System.Windows.Forms.TextBox textFileName;
		private System.Windows.Forms.Button buttonTXFileBrowse;
		private System.Windows.Forms.Label label42;
		private System.Windows.Forms.Label label44;
		private System.Windows.Forms.TextBox textBox20;

		public guiFileDestination()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Selecting Raw fires the change handler, which saves the designer's 16 as oldBitSize
			// and forces 8, so a later switch to Bin restores 16.
			comboFileMode.SelectedIndex = 0;
			numericBitSize.Value = 8;
			
			numericBitSize.Enabled = false;

		}

		public void open()
		{
			try
			{
				// FileMode.Create truncates an existing file. On failure fs stays null, and then
				// putBits and close leave the file alone.
				fs = new FileStream(textFileName.Text, FileMode.Create,FileAccess.Write,FileShare.Read);
				comboFileMode.Enabled = false;
				numericBitSize.Enabled = false;
				textFileName.Enabled = false;
				filePos = 0;
				wordQueue = new Queue();
				errorQueue=new Queue();
				separator = "";
			}
			catch(Exception)
			{
				MessageBox.Show("Unable to open file \""+textFileName.Text+"\"!","Error!");
				fs = null;
			}
		}
		public void close()
		{
			comboFileMode.Enabled = true;
			// The size box is re-enabled only for text formats; Raw stays at 8 bits.
			if(comboFileMode.SelectedIndex != 0)
			{
				numericBitSize.Enabled = true;
			}
			textFileName.Enabled = true;

			if(fs==null)
			{
				return;
			}
			// Flushes leftover bits as one shorter word; with 3 bits left and a size of 8, a 3-bit
			// word is written.
			processQueue(true);
			fs.Close();
		}
		public void putBits(bit[] data)
		{
			if (fs == null)
				return;

			for(int i=0;i<data.Length;i++)
			{				
				// An error bit follows the bits of a bad frame and adds no bit to the word stream:
				// it sets the flag of the last queued bit, or, when that bit is already written,
				// the flag queued for the next bit.
				if(data[i] != bit.error)
				{
					wordQueue.Enqueue(data[i]);
					if(errorQueue.Count < wordQueue.Count)
						errorQueue.Enqueue(false);
				}
				else if(wordQueue.Count == 0)
				{
					if(errorQueue.Count == 0)
						errorQueue.Enqueue(true);
				}
				else
				{
					object[] flags = errorQueue.ToArray();
					flags[flags.Length - 1] = true;
					errorQueue = new Queue(flags);
				}
			}
			processQueue(false);
		}
		private void processQueue(bool finish)
		{
			int bitSize = (int)numericBitSize.Value;

			if(finish==true)
			{
				if(wordQueue.Count == 0)
					return;
				else
					bitSize = wordQueue.Count;
			}

			bit[] word;
			word = new bit[bitSize];

			bool hasError;
			//process the queue & print whenever enough bits in queue have been accumulated
			while(wordQueue.Count >= bitSize)
			{
				hasError=false;
				// With MSB first, the earliest bit becomes the leftmost, most significant digit;
				// otherwise the earliest bit lands at the right end.
				if(p_MsbFirst)
				{
					for(int i=0;i<bitSize;i++)
					{
						word[i] = (bit)wordQueue.Dequeue();
						if((bool)errorQueue.Dequeue()==true)
							hasError=true;
					}
				}
				else
				{
					for(int i=bitSize-1;i>=0;i--)
					{
						word[i] = (bit)wordQueue.Dequeue();
						if((bool)errorQueue.Dequeue()==true)
							hasError=true;
					}
				}

				// A word with any error flag is preceded by "!", which is written as text even in
				// Raw mode.
				if(hasError)
					printStr("!");


				//convert to raw bit string
				String rawInput="";
				for (int i = 0; i < bitSize; i++)
				{
					if (word[i]==bit.one)
					{
						rawInput += '1';
					}
					else if (word[i]==bit.zero)
					{
						rawInput+='0';
					}
				}
				// The bits are parsed as base 2, and a word of at most 16 bits fits in Int32.
				int rawNumericVal=Convert.ToInt32(rawInput,2);

				String rawFormattedVal;
				switch((string)comboFileMode.SelectedItem)
				{
					case "Bin":
						rawFormattedVal = Convert.ToString(rawNumericVal,2);
						rawFormattedVal = rawFormattedVal.PadLeft(bitSize,'0');
						printStr(separator+rawFormattedVal);
						break;
					case "Dec":
						rawFormattedVal = Convert.ToString(rawNumericVal,10);
						printStr(separator+rawFormattedVal);
						break;
					case "Hex":
						rawFormattedVal = Convert.ToString(rawNumericVal,16);
						// (bitSize+3)/4 rounds up to whole hex digits; 10 bits give 3 digits, so
						// 42 prints as 02a.
						rawFormattedVal = rawFormattedVal.PadLeft((bitSize+3)/4,'0');
						printStr(separator+rawFormattedVal);
						break;
					// Raw, the item at index 0, writes the value's low byte directly, with no
					// separator and no line counting.
					default:
						fs.WriteByte( (byte)rawNumericVal);
						break;
				}
			}
		}
		private void printStr(string s)
		{
			Char[] tempChar = s.ToCharArray();
			byte[] tempByte = new byte[tempChar.Length];
			for(int i=0;i<tempChar.Length;i++)
			{
				// Each char is narrowed to its low byte; the text written here holds only digits,
				// hex letters, spaces and "!".
				tempByte[i] = (byte)tempChar[i];
			}
			fs.Write(tempByte,0,tempByte.Length);
			filePos += tempChar.Length;

			// The break comes after the write that passes 80, so a line can run a few characters
			// past 80. Raw output gets no line breaks.
			if(filePos > 80 && comboFileMode.SelectedIndex != 0)
			{
				fs.WriteByte( (byte)13);
				fs.WriteByte( (byte)10);
				filePos = 0;
			}

			// Every later word gets a leading space, including the first word after a line break.
			separator=" ";
		}

		public void setBitFirst(Serial.bitfirst val)
		{
			if(val==Serial.bitfirst.MSB)
				p_MsbFirst=true;
			else
				p_MsbFirst=false;		
		}

		private void buttonTXFileBrowse_Click(object sender, System.EventArgs e)
		{
			saveDialog = new SaveFileDialog();
			DialogResult result = saveDialog.ShowDialog(this);
			if(result == DialogResult.OK)
			{
				this.textFileName.Text = saveDialog.FileName;
			}
		}

		private void comboFileMode_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(comboFileMode.SelectedIndex == 0)
			{
				// Switching to Raw saves the current size and forces 8-bit bytes; leaving Raw (the
				// size box is disabled only there) restores the saved size.
				oldBitSize = numericBitSize.Value;
				numericBitSize.Value = 8;
				numericBitSize.Enabled = false;
			}
			else
			{
				if(!numericBitSize.Enabled)
					numericBitSize.Value = oldBitSize;
				numericBitSize.Enabled = true;
			}
		}

		#region Component Designer generated code
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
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

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.label2 = new System.Windows.Forms.Label();
			this.comboFileMode = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.saveDialog = new System.Windows.Forms.SaveFileDialog();
			this.numericBitSize = new System.Windows.Forms.NumericUpDown();
			this.textFileName = new System.Windows.Forms.TextBox();
			this.buttonTXFileBrowse = new System.Windows.Forms.Button();
			this.label42 = new System.Windows.Forms.Label();
			this.label44 = new System.Windows.Forms.Label();
			this.textBox20 = new System.Windows.Forms.TextBox();
			((System.ComponentModel.ISupportInitialize)(this.numericBitSize)).BeginInit();
			this.SuspendLayout();
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(204, 26);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(32, 16);
			this.label2.TabIndex = 111;
			this.label2.Text = "bits";
			this.label2.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// comboFileMode
			// 
			this.comboFileMode.Items.AddRange(new object[] {
															   "Raw",
															   "Bin",
															   "Hex",
															   "Dec"});
			this.comboFileMode.Location = new System.Drawing.Point(44, 26);
			this.comboFileMode.Name = "comboFileMode";
			this.comboFileMode.Size = new System.Drawing.Size(48, 21);
			this.comboFileMode.TabIndex = 108;
			this.comboFileMode.SelectedIndexChanged += new System.EventHandler(this.comboFileMode_SelectedIndexChanged);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(92, 26);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(64, 16);
			this.label1.TabIndex = 110;
			this.label1.Text = "Word size:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			// 
			// numericBitSize
			// 
			this.numericBitSize.Location = new System.Drawing.Point(156, 26);
			this.numericBitSize.Maximum = new System.Decimal(new int[] {
																		   16,
																		   0,
																		   0,
																		   0});
			this.numericBitSize.Minimum = new System.Decimal(new int[] {
																		   4,
																		   0,
																		   0,
																		   0});
			this.numericBitSize.Name = "numericBitSize";
			this.numericBitSize.Size = new System.Drawing.Size(40, 20);
			this.numericBitSize.TabIndex = 109;
			this.numericBitSize.Value = new System.Decimal(new int[] {
																		 16,
																		 0,
																		 0,
																		 0});
			// 
			// textFileName
			// 
			this.textFileName.Location = new System.Drawing.Point(44, 2);
			this.textFileName.Name = "textFileName";
			this.textFileName.Size = new System.Drawing.Size(152, 20);
			this.textFileName.TabIndex = 107;
			// 
			// buttonTXFileBrowse
			// 
			this.buttonTXFileBrowse.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonTXFileBrowse.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.buttonTXFileBrowse.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.buttonTXFileBrowse.Location = new System.Drawing.Point(202, 2);
			this.buttonTXFileBrowse.Name = "buttonTXFileBrowse";
			this.buttonTXFileBrowse.Size = new System.Drawing.Size(64, 24);
			this.buttonTXFileBrowse.TabIndex = 106;
			this.buttonTXFileBrowse.Text = "Browse...";
			this.buttonTXFileBrowse.Click += new System.EventHandler(this.buttonTXFileBrowse_Click);
			// 
			// label42
			// 
			this.label42.Location = new System.Drawing.Point(4, 26);
			this.label42.Name = "label42";
			this.label42.Size = new System.Drawing.Size(48, 16);
			this.label42.TabIndex = 104;
			this.label42.Text = "Format:";
			this.label42.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// label44
			// 
			this.label44.Location = new System.Drawing.Point(4, 2);
			this.label44.Name = "label44";
			this.label44.Size = new System.Drawing.Size(40, 16);
			this.label44.TabIndex = 103;
			this.label44.Text = "Name:";
			this.label44.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			// 
			// textBox20
			// 
			this.textBox20.BackColor = System.Drawing.SystemColors.ControlLight;
			this.textBox20.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.textBox20.Location = new System.Drawing.Point(188, 18);
			this.textBox20.Name = "textBox20";
			this.textBox20.ReadOnly = true;
			this.textBox20.Size = new System.Drawing.Size(80, 13);
			this.textBox20.TabIndex = 105;
			// 
			// guiFileDestination
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.label2);
			this.Controls.Add(this.comboFileMode);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.numericBitSize);
			this.Controls.Add(this.textFileName);
			this.Controls.Add(this.buttonTXFileBrowse);
			this.Controls.Add(this.label42);
			this.Controls.Add(this.label44);
			this.Controls.Add(this.textBox20);
			this.Name = "guiFileDestination";
			this.Size = new System.Drawing.Size(276, 48);
			((System.ComponentModel.ISupportInitialize)(this.numericBitSize)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
