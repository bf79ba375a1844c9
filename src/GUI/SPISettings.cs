/*
 * Edits the USRT settings: the clock edge, the number of data bits, the parity, the stop-bit
 * (frame) check and the bit order of each direction. The caller passes a callback to the
 * constructor, then calls ShowWindow with the current values. OK builds a new SPISettingsResults,
 * hands it to the callback and hides the form; Cancel and the title-bar close only hide it, so the
 * same dialog can be shown again.
 */
using System;
using System.Windows.Forms;

namespace GUI
{
    /// <summary>
    /// Controls keep their last values while the form is hidden; ShowWindow overwrites each of them
    /// before showing, so a choice left behind by an earlier Cancel does not reappear.
    /// </summary>
    public class SPISettings : Form
    {
        internal delegate void SaveResultsDelegate(SPISettingsResults res);

        /// <summary>
        /// True from ShowWindow until OK, Cancel or a user close hides the form; the owner reads it
        /// through WindowOn so it does not call ShowWindow on a window that is already showing.
        /// </summary>
        private bool p_WindowOn;

        internal event SaveResultsDelegate SaveResultsEvent;

        private System.Windows.Forms.GroupBox groupFrame;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.ComboBox comboRXEdge;
        private System.Windows.Forms.ComboBox comboEdge;
        private System.Windows.Forms.NumericUpDown numericDataBits;
        private System.Windows.Forms.ComboBox comboParity;
        private System.Windows.Forms.CheckBox checkFrame;
        private System.Windows.Forms.ComboBox comboTXBitFirst;
        private System.Windows.Forms.ComboBox comboRXBitFirst;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;

        internal SPISettings(SaveResultsDelegate SaveResultsProc)
        {
            InitializeComponent();
            // The constructor subscribes exactly this one handler, so SaveResultsEvent is non-null
            // when buttonOK_Click raises it.
            SaveResultsEvent += new SaveResultsDelegate(SaveResultsProc);
            p_WindowOn = false;
        }

        internal void ShowWindow(SPISettingsResults res)
        {
            // Index 1 is "Trailing" and stands for a falling edge; any other edge shows index 0,
            // "Leading". For example, the default DIedge of falling selects Trailing in the RX
            // combo.
            comboEdge.SelectedIndex = (res.DOedge == CableInterface.Serial.edge.falling) ? 1 : 0;
            comboRXEdge.SelectedIndex = (res.DIedge == CableInterface.Serial.edge.falling) ? 1 : 0;
            // The value must lie in the control's 4 to 16 range, or NumericUpDown throws
            // ArgumentOutOfRangeException; the default of 8 fits.
            numericDataBits.Value = res.dataBitNum;
            // The parity items follow the enum order: None, Odd, Even.
            comboParity.SelectedIndex = (int)res.dataParity;
            checkFrame.Checked = res.FrameCheck;
            comboTXBitFirst.SelectedIndex = (res.DOBitFirst == Serial.bitfirst.LSB) ? 1 : 0;
            comboRXBitFirst.SelectedIndex = (res.DIBitFirst == Serial.bitfirst.LSB) ? 1 : 0;
            p_WindowOn = true;
            this.Show();
        }

        internal bool WindowOn
        {
            get { return p_WindowOn; }
        }

        /// <summary>
        /// Reverses ShowWindow's mapping: combo index 1 gives falling or LSB, and index 0 gives
        /// rising or MSB.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            SPISettingsResults res = new SPISettingsResults();
            res.DOedge = (comboEdge.SelectedIndex == 1) ? CableInterface.Serial.edge.falling : CableInterface.Serial.edge.rising;
            res.DIedge = (comboRXEdge.SelectedIndex == 1) ? CableInterface.Serial.edge.falling : CableInterface.Serial.edge.rising;
            res.dataBitNum = (int)numericDataBits.Value;
            // Casting the index back to Serial.parity relies on the same item order that
            // ShowWindow uses.
            res.dataParity = (Serial.parity)comboParity.SelectedIndex;
            res.FrameCheck = checkFrame.Checked;
            res.DOBitFirst = (comboTXBitFirst.SelectedIndex == 1) ? Serial.bitfirst.LSB : Serial.bitfirst.MSB;
            res.DIBitFirst = (comboRXBitFirst.SelectedIndex == 1) ? Serial.bitfirst.LSB : Serial.bitfirst.MSB;

            // The callback runs before the form hides, so if it throws, the form stays visible and
            // WindowOn stays true.
            SaveResultsEvent(res);
            this.Hide();
            p_WindowOn = false;
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            this.Hide();
            p_WindowOn = false;
        }

        /// <summary>
        /// The title-bar close only hides the dialog, so it is not disposed.
        /// </summary>
        private void SPISettings_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Other close reasons, such as the application exiting, are left to proceed, so the
            // form can still be closed and disposed then.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                this.Hide();
                p_WindowOn = false;
            }
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// The combo item lists set here define the index mapping used in ShowWindow and
        /// buttonOK_Click, and the 4 to 16 range of numericDataBits limits what dataBitNum can
        /// hold.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupFrame = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.comboRXEdge = new System.Windows.Forms.ComboBox();
            this.comboEdge = new System.Windows.Forms.ComboBox();
            this.numericDataBits = new System.Windows.Forms.NumericUpDown();
            this.comboParity = new System.Windows.Forms.ComboBox();
            this.checkFrame = new System.Windows.Forms.CheckBox();
            this.comboTXBitFirst = new System.Windows.Forms.ComboBox();
            this.comboRXBitFirst = new System.Windows.Forms.ComboBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.groupFrame.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericDataBits)).BeginInit();
            this.SuspendLayout();
            // 
            // groupFrame
            // 
            this.groupFrame.Controls.Add(this.label1);
            this.groupFrame.Controls.Add(this.comboEdge);
            this.groupFrame.Controls.Add(this.label2);
            this.groupFrame.Controls.Add(this.numericDataBits);
            this.groupFrame.Controls.Add(this.label3);
            this.groupFrame.Controls.Add(this.comboParity);
            this.groupFrame.Controls.Add(this.checkFrame);
            this.groupFrame.Controls.Add(this.label4);
            this.groupFrame.Controls.Add(this.comboTXBitFirst);
            this.groupFrame.Controls.Add(this.label5);
            this.groupFrame.Controls.Add(this.comboRXBitFirst);
            this.groupFrame.Controls.Add(this.label6);
            this.groupFrame.Controls.Add(this.comboRXEdge);
            this.groupFrame.Location = new System.Drawing.Point(4, 4);
            this.groupFrame.Name = "groupFrame";
            this.groupFrame.Size = new System.Drawing.Size(306, 136);
            this.groupFrame.Text = "USRT frame";
            // 
            // label1, comboEdge
            // 
            this.label1.Location = new System.Drawing.Point(8, 20);
            this.label1.Size = new System.Drawing.Size(70, 16);
            this.label1.Text = "TX edge:";
            this.comboEdge.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboEdge.Items.AddRange(new object[] { "Leading", "Trailing" });
            this.comboEdge.Location = new System.Drawing.Point(80, 17);
            this.comboEdge.Name = "comboEdge";
            this.comboEdge.Size = new System.Drawing.Size(70, 21);
            // 
            // label6, comboRXEdge
            // 
            this.label6.Location = new System.Drawing.Point(158, 20);
            this.label6.Size = new System.Drawing.Size(64, 16);
            this.label6.Text = "RX edge:";
            this.comboRXEdge.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboRXEdge.Items.AddRange(new object[] { "Leading", "Trailing" });
            this.comboRXEdge.Location = new System.Drawing.Point(226, 17);
            this.comboRXEdge.Name = "comboRXEdge";
            this.comboRXEdge.Size = new System.Drawing.Size(70, 21);
            // 
            // label2, numericDataBits
            // 
            this.label2.Location = new System.Drawing.Point(8, 108);
            this.label2.Size = new System.Drawing.Size(70, 16);
            this.label2.Text = "Data bits:";
            this.numericDataBits.Location = new System.Drawing.Point(80, 105);
            this.numericDataBits.Maximum = new decimal(new int[] { 16, 0, 0, 0 });
            this.numericDataBits.Minimum = new decimal(new int[] { 4, 0, 0, 0 });
            this.numericDataBits.Name = "numericDataBits";
            this.numericDataBits.Size = new System.Drawing.Size(40, 20);
            this.numericDataBits.Value = new decimal(new int[] { 8, 0, 0, 0 });
            // 
            // label3, comboParity, checkFrame
            // 
            this.label3.Location = new System.Drawing.Point(8, 48);
            this.label3.Size = new System.Drawing.Size(70, 16);
            this.label3.Text = "Parity:";
            this.comboParity.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboParity.Items.AddRange(new object[] { "None", "Odd", "Even" });
            this.comboParity.Location = new System.Drawing.Point(80, 45);
            this.comboParity.Name = "comboParity";
            this.comboParity.Size = new System.Drawing.Size(70, 21);
            this.checkFrame.Location = new System.Drawing.Point(160, 46);
            this.checkFrame.Name = "checkFrame";
            this.checkFrame.Size = new System.Drawing.Size(140, 18);
            this.checkFrame.Text = "Check stop bit (frame)";
            // 
            // label4, comboTXBitFirst, label5, comboRXBitFirst
            // 
            this.label4.Location = new System.Drawing.Point(8, 80);
            this.label4.Size = new System.Drawing.Size(70, 16);
            this.label4.Text = "TX order:";
            this.comboTXBitFirst.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboTXBitFirst.Items.AddRange(new object[] { "MSB first", "LSB first" });
            this.comboTXBitFirst.Location = new System.Drawing.Point(80, 77);
            this.comboTXBitFirst.Name = "comboTXBitFirst";
            this.comboTXBitFirst.Size = new System.Drawing.Size(70, 21);
            this.label5.Location = new System.Drawing.Point(158, 80);
            this.label5.Size = new System.Drawing.Size(64, 16);
            this.label5.Text = "RX order:";
            this.comboRXBitFirst.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboRXBitFirst.Items.AddRange(new object[] { "MSB first", "LSB first" });
            this.comboRXBitFirst.Location = new System.Drawing.Point(226, 77);
            this.comboRXBitFirst.Name = "comboRXBitFirst";
            this.comboRXBitFirst.Size = new System.Drawing.Size(70, 21);
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new System.Drawing.Point(235, 146);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.Text = "OK";
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(154, 146);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // SPISettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(316, 174);
            this.Controls.Add(this.groupFrame);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SPISettings";
            this.ShowInTaskbar = false;
            this.Text = "USRT Settings";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SPISettings_FormClosing);
            this.groupFrame.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numericDataBits)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
