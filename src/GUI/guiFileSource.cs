/*
 * Supplies a bit stream for the serial interface by reading a file chosen in a small form control.
 * The control offers a format choice (Raw, Bin, Hex or Dec) and a word size from 4 to 16 bits; Raw
 * always uses 8. open() locks the controls and parses the whole file into words, then unpacks each
 * word into bitSize bits, MSB or LSB first as set by setBitFirst. getBits() returns the result,
 * and close() unlocks the controls for the next choice.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using CableInterface;
using CableInterface.Serial;

namespace GUI
{
	public class guiFileSource : System.Windows.Forms.UserControl, Serial.Source
	{
		private System.ComponentModel.IContainer components;
        private System.Windows.Forms.OpenFileDialog openDialog;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        internal System.Windows.Forms.NumericUpDown numericBitSize;
        private System.Windows.Forms.TextBox textFileName;
        private System.Windows.Forms.Button buttonFileBrowse;
        private System.Windows.Forms.ComboBox comboFileMode;
        private System.Windows.Forms.Label label42;
        private System.Windows.Forms.Label label44;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
            this.openDialog = new System.Windows.Forms.OpenFileDialog();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.numericBitSize = new System.Windows.Forms.NumericUpDown();
            this.textFileName = new System.Windows.Forms.TextBox();
            this.buttonFileBrowse = new System.Windows.Forms.Button();
            this.comboFileMode = new System.Windows.Forms.ComboBox();
            this.label42 = new System.Windows.Forms.Label();
            this.label44 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.numericBitSize)).BeginInit();
            this.SuspendLayout();
            // 
            // openDialog
            // 
            this.openDialog.Title = "Open Data Source File";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(204, 26);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(32, 16);
            this.label2.TabIndex = 107;
            this.label2.Text = "bits";
            this.label2.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(92, 26);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(64, 16);
            this.label1.TabIndex = 106;
            this.label1.Text = "Word size:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            // 
            // numericBitSize
            // 
            this.numericBitSize.Location = new System.Drawing.Point(156, 26);
            this.numericBitSize.Maximum = new decimal(new int[] {
            16,
            0,
            0,
            0});
            this.numericBitSize.Minimum = new decimal(new int[] {
            4,
            0,
            0,
            0});
            this.numericBitSize.Name = "numericBitSize";
            this.numericBitSize.Size = new System.Drawing.Size(40, 20);
            this.numericBitSize.TabIndex = 105;
            this.numericBitSize.Value = new decimal(new int[] {
            16,
            0,
            0,
            0});
            // 
            // textFileName
            // 
            this.textFileName.Location = new System.Drawing.Point(44, 2);
            this.textFileName.Name = "textFileName";
            this.textFileName.Size = new System.Drawing.Size(232, 20);
            this.textFileName.TabIndex = 104;
            // 
            // buttonFileBrowse
            // 
            this.buttonFileBrowse.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonFileBrowse.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.buttonFileBrowse.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.buttonFileBrowse.Location = new System.Drawing.Point(284, 2);
            this.buttonFileBrowse.Name = "buttonFileBrowse";
            this.buttonFileBrowse.Size = new System.Drawing.Size(64, 24);
            this.buttonFileBrowse.TabIndex = 103;
            this.buttonFileBrowse.Text = "Browse...";
            this.buttonFileBrowse.Click += new System.EventHandler(this.buttonFileBrowse_Click);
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
            this.comboFileMode.TabIndex = 102;
            this.comboFileMode.SelectedIndexChanged += new System.EventHandler(this.comboFileMode_SelectedIndexChanged);
            // 
            // label42
            // 
            this.label42.Location = new System.Drawing.Point(4, 26);
            this.label42.Name = "label42";
            this.label42.Size = new System.Drawing.Size(48, 16);
            this.label42.TabIndex = 101;
            this.label42.Text = "Format:";
            this.label42.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // label44
            // 
            this.label44.Location = new System.Drawing.Point(4, 2);
            this.label44.Name = "label44";
            this.label44.Size = new System.Drawing.Size(40, 16);
            this.label44.TabIndex = 100;
            this.label44.Text = "Name:";
            this.label44.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            // 
            // guiFileSource
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.numericBitSize);
            this.Controls.Add(this.textFileName);
            this.Controls.Add(this.buttonFileBrowse);
            this.Controls.Add(this.comboFileMode);
            this.Controls.Add(this.label42);
            this.Controls.Add(this.label44);
            this.Name = "guiFileSource";
            this.Size = new System.Drawing.Size(352, 48);
            ((System.ComponentModel.ISupportInitialize)(this.numericBitSize)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion


        private bool p_MsbFirst = true;
        /// <summary>
        /// Word size saved when switching to Raw, so it can be restored when a text format is
        /// chosen again.
        /// </summary>
        private decimal oldBitSize = 8;
        private byte[] buffer;
        private bit[] bits;

        public guiFileSource() {
            InitializeComponent();
            // Setting the index fires comboFileMode_SelectedIndexChanged. That handler saves the
            // designer's value of 16 into oldBitSize, so the first switch to a text format
            // restores 16.
            comboFileMode.SelectedIndex = 0;
            numericBitSize.Value = 8;
            numericBitSize.Enabled = false;
        }

        private bool isBinDigit(char c) {
            if (c>='0' && c<='1')
                return true;
            return false;
        }

        private bool isDecDigit(char c) {
            if (c>='0' && c<='9')
                return true;
            return false;
        }

        private bool isHexDigit(char c) {
            if ((c>='0' && c<='9') || (c>='a' && c<='f') || (c>='A' && c<='F'))
                return true;
            return false;
        }
        
        /// <summary>
        /// Reads the next whitespace-separated token, treating each byte as one character, and
        /// returns its value masked to bitSize bits. It returns -1 at the end of the buffer, when
        /// only whitespace remains, or when the token has a character outside the base. ParseFile
        /// stops at the first -1, so parsing ends at the first invalid token. pos is moved past the
        /// token either way.
        /// </summary>
        private int readWord(byte[] buffer, ref int pos, int fromBase, int bitSize, int mask) {
            if (pos >= buffer.Length)
                return -1;
            int start = pos;
            for (; start<buffer.Length && Char.IsWhiteSpace((char)buffer[start]); ++start);
            int end = start;
            for (; end<buffer.Length && !Char.IsWhiteSpace((char)buffer[end]); ++end);
            if (end == start)
                return -1;
            int ret = -1;
            switch (fromBase) {
                case 2: {
                    bool nonBin = false;
                    for (int i = start; i<end; ++i)
                        if (!isBinDigit((char)buffer[i])) {
                            nonBin = true;
                            break;
                        }
                    if (!nonBin) {
                        // Only the last bitSize binary digits are kept. With bitSize 8,
                        // "1100110011" is read as "00110011", which is 51.
                        start = end - Math.Min(end - start, bitSize);
                        string s = "";
                        for (int i = start; i<end; ++i)
                            s += (char)buffer[i];
                        try {
                            ret = Convert.ToInt32(s,2);
                        } catch {
                            MessageBox.Show("Unexpected error parsing binary file!", "Error!");
                        }
                        ret &= mask;
                    }
                    break;
                }
                // Decimal tokens keep every digit and are cut down only by the mask. With bitSize
                // 8, "300" gives 300 & 255 = 44. A token too large for an int gives -1.
                case 10: {
                    bool nonDec = false;
                    for (int i = start; i<end; ++i)
                        if (!isDecDigit((char)buffer[i])) {
                            nonDec = true;
                            break;
                        }
                    if (!nonDec) {
                        string s = "";
                        for (int i = start; i<end; ++i)
                            s += (char)buffer[i];
                        try {
                            ret = Convert.ToInt32(s,10) & mask;
                        } catch {
                            MessageBox.Show("Unexpected error parsing decimal file!", "Error!");
                        }
                    }
                    break;
                }
                case 16: {
                    bool nonHex = false;
                    for (int i = start; i<end; ++i)
                        if (!isHexDigit((char)buffer[i])) {
                            nonHex = true;
                            break;
                        }
                    if (!nonHex) {
                        // Only the last (bitSize + 3) / 4 hex digits are kept. With bitSize 10, that
                        // is 3 digits, and "3FF" is read as 0x3FF.
                        start = end - Math.Min(end - start, (bitSize + 3) / 4);
                        string s = "";
                        for (int i = start; i<end; ++i)
                            s += (char)buffer[i];
                        try {
                            ret = Convert.ToInt32(s,16);
                        } catch {
                            MessageBox.Show("Unexpected error parsing hexadecimal file!", "Error!");
                        }
                        ret &= mask;
                    }
                    break;
                }
                default:
                    break;
            }
            pos = end;
            return ret;
        }
        
        private void ParseFile(string filename) {
            //Read in the entire file
            FileStream file = null;
            // If the file cannot be opened, nothing is sent.
            try {
                file = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
            } catch (System.Exception) {
                MessageBox.Show($"Unable to open file \"{filename}\"!", "Error!");
                bits = new bit[0];
                return;
            }
            file.Seek(0, SeekOrigin.End);
            int length = (int)file.Position;
            file.Seek(0, SeekOrigin.Begin);
            buffer = new byte[length];
            file.Read(buffer, 0, length);
            file.Close();
            
            //Parse words
            Queue words = new Queue();
            int pos = 0;
            int fromBase;
            // Any entry not listed here, including "Raw", selects bit-level unpacking through
            // fromBase 0.
            switch ((string)comboFileMode.SelectedItem) {
                case "Bin":
                    fromBase = 2;
                    break;
                case "Dec":
                    fromBase = 10;
                    break;
                case "Hex":
                    fromBase = 16;
                    break;
                default:
                    fromBase = 0;
                    break;
            }
            int bitSize = Convert.ToInt32(numericBitSize.Value);
            // All-ones mask of bitSize bits; 8 gives 255.
            int bitmask = (int)Math.Pow(2, bitSize) - 1;
            if (fromBase!=0) {
                int word = readWord(buffer, ref pos, fromBase, bitSize, bitmask);
                while (word!=-1) {
                    words.Enqueue(word);
                    word = readWord(buffer, ref pos, fromBase, bitSize, bitmask);
                }
            } else { //Raw formatting
                // Raw mode takes each byte's bits from the top bit down and packs them MSB-first
                // into words of bitSize bits. Bits left over that do not fill a whole word are
                // dropped.
                int mask = 128;
                int wordmask = (int)Math.Pow(2, bitSize-1);
                int word_mask = wordmask;
                int file_pos = 0;
                int word = 0;
                while (file_pos<buffer.Length) {
                    word |= ((buffer[file_pos] & mask)/mask)*word_mask;
                    word_mask >>= 1;
                    if (word_mask<1) {
                        words.Enqueue(word);
                        word = 0;
                        word_mask = wordmask;
                    }
                    mask >>= 1;
                    if (mask<1) {
                        ++file_pos;
                        mask = 128;
                    }
                }
            }
            
            //Output bits
            bits = new bit[words.Count*bitSize];
            int wordpos = 0;
            // Test bit for the top position of a word; for bitSize 4 it is 8.
            int wordfullmask = (int)Math.Pow(2, bitSize-1);
            while (words.Count>0) {
                int word = (int)words.Dequeue();
                for (int i=0; i<bitSize; ++i) {
                    int bitval;
                    // A 4-bit word 1010 yields 1,0,1,0 MSB-first or 0,1,0,1 LSB-first. MSB-first
                    // shifts left and tests the top bit each time, while LSB-first shifts right
                    // and tests bit 0.
                    if (p_MsbFirst){ 
                        bitval = (word&wordfullmask)/wordfullmask;
                        word <<= 1;
                    } else {
                        bitval = word&1;
                        word >>= 1;
                    }
                    bits[wordpos*bitSize + i] = (bit)bitval;
                }
                ++wordpos;
            }
        }

        /// <summary>
        /// The controls are disabled before parsing so the format, size and name cannot change
        /// while the source is open.
        /// </summary>
        public void open() {
            comboFileMode.Enabled = false;
            numericBitSize.Enabled = false;
            textFileName.Enabled = false;
            ParseFile(textFileName.Text);
        }

        /// <summary>
        /// Returns null before the first open, and an empty array when the file could not be opened.
        /// </summary>
        public bit[] getBits() {
            return bits;
        }

        public void close() {
            comboFileMode.Enabled = true;
            // The word-size box is re-enabled only for text formats, because Raw is fixed at 8
            // bits.
            if (comboFileMode.SelectedIndex != 0)
                numericBitSize.Enabled = true;
            textFileName.Enabled = true;
        }

		/// <summary>
		/// Takes effect only at the next ParseFile, so it must be called before open.
		/// </summary>
		public void setBitFirst(Serial.bitfirst val) {
			if(val == Serial.bitfirst.MSB) {
				p_MsbFirst = true;
			} else {
				p_MsbFirst = false;
			}
		}

        private void buttonFileBrowse_Click(object sender, System.EventArgs e) {
            openDialog = new OpenFileDialog();
            DialogResult result = openDialog.ShowDialog(this);
            if (result == DialogResult.OK) 
                textFileName.Text = openDialog.FileName;
        }

        private void comboFileMode_SelectedIndexChanged(object sender, System.EventArgs e) {
            // Index 0 is Raw. Entering Raw saves the chosen size and forces 8; leaving Raw (the
            // size box is disabled only there) restores the saved size.
            if (comboFileMode.SelectedIndex==0) {
                oldBitSize = numericBitSize.Value;
                numericBitSize.Value = 8;
                numericBitSize.Enabled = false;
            } else {
                if (!numericBitSize.Enabled)
                    numericBitSize.Value = oldBitSize;
                numericBitSize.Enabled = true;
            }
        }

	}
}
