/*
 * The modal dialog that JTAGDeviceData.Edit opens. It shows the device name, which is changed
 * through the tree, and lets the user set the instruction register length, the ID code and the ID
 * mask, the last two as hexadecimal text. OK writes the values back only when both codes parse;
 * otherwise a message is shown, nothing changes and the dialog stays open. Cancel changes nothing.
 */
using System;
using System.Globalization;
using System.Windows.Forms;

namespace DeviceDatabase
{
    /// <summary>
    /// Defines the device data edit dialog box.
    /// </summary>
    internal class JTAGDeviceDataForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label labelName;
        private System.Windows.Forms.TextBox textBoxName;
        private System.Windows.Forms.Label labelIRLength;
        private System.Windows.Forms.NumericUpDown numericIRLength;
        private System.Windows.Forms.Label labelIDCode;
        private System.Windows.Forms.TextBox textBoxIDCode;
        private System.Windows.Forms.Label labelIDMask;
        private System.Windows.Forms.TextBox textBoxIDMask;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;

        /// <summary>
        /// The device being edited; only the OK handler writes to it, so closing the dialog any
        /// other way leaves it unchanged.
        /// </summary>
        private JTAGDeviceData deviceData;

        #region Windows Form Designer generated code

        /// <summary>
        /// Initializes the device data edit dialog box.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelName = new System.Windows.Forms.Label();
            this.textBoxName = new System.Windows.Forms.TextBox();
            this.labelIRLength = new System.Windows.Forms.Label();
            this.numericIRLength = new System.Windows.Forms.NumericUpDown();
            this.labelIDCode = new System.Windows.Forms.Label();
            this.textBoxIDCode = new System.Windows.Forms.TextBox();
            this.labelIDMask = new System.Windows.Forms.Label();
            this.textBoxIDMask = new System.Windows.Forms.TextBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.numericIRLength)).BeginInit();
            this.SuspendLayout();
            // 
            // labelName
            // 
            this.labelName.AutoSize = true;
            this.labelName.Location = new System.Drawing.Point(12, 15);
            this.labelName.Name = "labelName";
            this.labelName.Text = "Device name:";
            // 
            // textBoxName
            // 
            this.textBoxName.Location = new System.Drawing.Point(110, 12);
            this.textBoxName.Name = "textBoxName";
            this.textBoxName.ReadOnly = true;
            this.textBoxName.Size = new System.Drawing.Size(150, 20);
            this.textBoxName.TabIndex = 0;
            // 
            // labelIRLength
            // 
            this.labelIRLength.AutoSize = true;
            this.labelIRLength.Location = new System.Drawing.Point(12, 41);
            this.labelIRLength.Name = "labelIRLength";
            this.labelIRLength.Text = "IR length:";
            // 
            // numericIRLength
            // 
            this.numericIRLength.Location = new System.Drawing.Point(110, 38);
            this.numericIRLength.Maximum = new decimal(new int[] { 255, 0, 0, 0 });
            this.numericIRLength.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericIRLength.Name = "numericIRLength";
            this.numericIRLength.Size = new System.Drawing.Size(80, 20);
            this.numericIRLength.TabIndex = 1;
            this.numericIRLength.Value = new decimal(new int[] { 2, 0, 0, 0 });
            // 
            // labelIDCode
            // 
            this.labelIDCode.AutoSize = true;
            this.labelIDCode.Location = new System.Drawing.Point(12, 67);
            this.labelIDCode.Name = "labelIDCode";
            this.labelIDCode.Text = "IDCODE (hex):";
            // 
            // textBoxIDCode
            // 
            this.textBoxIDCode.Location = new System.Drawing.Point(110, 64);
            this.textBoxIDCode.MaxLength = 8;
            this.textBoxIDCode.Name = "textBoxIDCode";
            this.textBoxIDCode.Size = new System.Drawing.Size(80, 20);
            this.textBoxIDCode.TabIndex = 2;
            // 
            // labelIDMask
            // 
            this.labelIDMask.AutoSize = true;
            this.labelIDMask.Location = new System.Drawing.Point(12, 93);
            this.labelIDMask.Name = "labelIDMask";
            this.labelIDMask.Text = "ID mask (hex):";
            // 
            // textBoxIDMask
            // 
            this.textBoxIDMask.Location = new System.Drawing.Point(110, 90);
            this.textBoxIDMask.MaxLength = 8;
            this.textBoxIDMask.Name = "textBoxIDMask";
            this.textBoxIDMask.Size = new System.Drawing.Size(80, 20);
            this.textBoxIDMask.TabIndex = 3;
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new System.Drawing.Point(104, 124);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 4;
            this.buttonOK.Text = "OK";
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(185, 124);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 5;
            this.buttonCancel.Text = "Cancel";
            // 
            // JTAGDeviceDataForm
            // 
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(272, 159);
            this.Controls.Add(this.labelName);
            this.Controls.Add(this.textBoxName);
            this.Controls.Add(this.labelIRLength);
            this.Controls.Add(this.numericIRLength);
            this.Controls.Add(this.labelIDCode);
            this.Controls.Add(this.textBoxIDCode);
            this.Controls.Add(this.labelIDMask);
            this.Controls.Add(this.textBoxIDMask);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "JTAGDeviceDataForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Device properties";
            ((System.ComponentModel.ISupportInitialize)(this.numericIRLength)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        /// <summary>
        /// Creates a new instance of the dialog for the given device.
        /// </summary>
        /// <param name="deviceData"></param>
        public JTAGDeviceDataForm(JTAGDeviceData deviceData)
        {
            // Must run before the fields are filled, because the controls are null until
            // InitializeComponent creates them.
            InitializeComponent();
            this.deviceData = deviceData;
            textBoxName.Text = deviceData.DeviceName;
            // NumericUpDown throws ArgumentOutOfRangeException if the stored length lies outside
            // the 1..255 range set above.
            numericIRLength.Value = deviceData.InstructionRegisterLength;
            // X8 pads to eight uppercase hex digits, e.g. 0x1F shows as 0000001F, which fits the
            // text box's MaxLength of 8.
            textBoxIDCode.Text = deviceData.DeviceIDCode.ToString("X8");
            textBoxIDMask.Text = deviceData.DeviceIDMask.ToString("X8");
        }

        /// <summary>
        /// The OK button has no DialogResult of its own, so the dialog closes only when this
        /// handler sets one.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            // HexNumber takes bare hex digits and no 0x prefix: "1F" parses to 31, "0x1F" fails.
            uint idCode, idMask;
            // Both codes are parsed before anything is written, so a bad one changes nothing.
            if (!uint.TryParse(textBoxIDCode.Text, NumberStyles.HexNumber, null, out idCode) ||
                !uint.TryParse(textBoxIDMask.Text, NumberStyles.HexNumber, null, out idMask))
            {
                MessageBox.Show("Invalid IDCODE or ID mask! Must be a hexadecimal number of up to 8 digits.", "Error!");
                return;
            }
            // The up-down control has no decimal places, so this cast loses nothing.
            deviceData.InstructionRegisterLength = (int)numericIRLength.Value;
            deviceData.DeviceIDCode = idCode;
            deviceData.DeviceIDMask = idMask;
            // Setting DialogResult on the modal form closes it, and ShowDialog returns OK.
            this.DialogResult = DialogResult.OK;
        }
    }
}
