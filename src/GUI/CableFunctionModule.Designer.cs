namespace GUI
{
    partial class CableFunctionModule
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            //Remove the event handler

            if(ci != null && ccd!=null)
            {
                ci.ControlChanged -= ccd;
            }

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupConfiguration = new System.Windows.Forms.GroupBox();
            this.checkJTAG = new System.Windows.Forms.CheckBox();
            this.groupCommunication = new System.Windows.Forms.GroupBox();
            this.checkUSRT = new System.Windows.Forms.CheckBox();
            this.checkUART = new System.Windows.Forms.CheckBox();
            this.checkBitBangIO = new System.Windows.Forms.CheckBox();
            this.groupControl = new System.Windows.Forms.GroupBox();
            this.button1 = new System.Windows.Forms.Button();
            this.checkCLK = new System.Windows.Forms.CheckBox();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.checkRST = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.groupInfo = new System.Windows.Forms.GroupBox();
            this.labelSerial = new System.Windows.Forms.Label();
            this.labelDescription = new System.Windows.Forms.Label();
            this.groupConfiguration.SuspendLayout();
            this.groupCommunication.SuspendLayout();
            this.groupControl.SuspendLayout();
            this.groupInfo.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupConfiguration
            // 
            this.groupConfiguration.Controls.Add(this.checkJTAG);
            this.groupConfiguration.Location = new System.Drawing.Point(170, 3);
            this.groupConfiguration.Name = "groupConfiguration";
            this.groupConfiguration.Size = new System.Drawing.Size(114, 47);
            this.groupConfiguration.TabIndex = 0;
            this.groupConfiguration.TabStop = false;
            this.groupConfiguration.Text = "Configuration";
            // 
            // checkJTAG
            // 
            this.checkJTAG.AutoSize = true;
            this.checkJTAG.Location = new System.Drawing.Point(6, 19);
            this.checkJTAG.Name = "checkJTAG";
            this.checkJTAG.Size = new System.Drawing.Size(104, 17);
            this.checkJTAG.TabIndex = 0;
            this.checkJTAG.Text = "JTAG Download";
            this.checkJTAG.UseVisualStyleBackColor = true;
            this.checkJTAG.CheckedChanged += new System.EventHandler(this.checkJTAG_CheckedChanged);
            // 
            // groupCommunication
            // 
            this.groupCommunication.Controls.Add(this.checkUSRT);
            this.groupCommunication.Controls.Add(this.checkUART);
            this.groupCommunication.Controls.Add(this.checkBitBangIO);
            this.groupCommunication.Location = new System.Drawing.Point(170, 50);
            this.groupCommunication.Name = "groupCommunication";
            this.groupCommunication.Size = new System.Drawing.Size(114, 89);
            this.groupCommunication.TabIndex = 1;
            this.groupCommunication.TabStop = false;
            this.groupCommunication.Text = "Communication";
            // 
            // checkUSRT
            // 
            this.checkUSRT.AutoSize = true;
            this.checkUSRT.Location = new System.Drawing.Point(6, 65);
            this.checkUSRT.Name = "checkUSRT";
            this.checkUSRT.Size = new System.Drawing.Size(56, 17);
            this.checkUSRT.TabIndex = 2;
            this.checkUSRT.Text = "USRT";
            this.checkUSRT.UseVisualStyleBackColor = true;
            this.checkUSRT.CheckedChanged += new System.EventHandler(this.checkUSRT_CheckedChanged);
            // 
            // checkUART
            // 
            this.checkUART.AutoSize = true;
            this.checkUART.Location = new System.Drawing.Point(6, 42);
            this.checkUART.Name = "checkUART";
            this.checkUART.Size = new System.Drawing.Size(56, 17);
            this.checkUART.TabIndex = 1;
            this.checkUART.Text = "UART";
            this.checkUART.UseVisualStyleBackColor = true;
            this.checkUART.CheckedChanged += new System.EventHandler(this.checkUART_CheckedChanged);
            // 
            // checkBitBangIO
            // 
            this.checkBitBangIO.AutoSize = true;
            this.checkBitBangIO.Location = new System.Drawing.Point(6, 19);
            this.checkBitBangIO.Name = "checkBitBangIO";
            this.checkBitBangIO.Size = new System.Drawing.Size(82, 17);
            this.checkBitBangIO.TabIndex = 0;
            this.checkBitBangIO.Text = "BitBang I/O";
            this.checkBitBangIO.UseVisualStyleBackColor = true;
            this.checkBitBangIO.CheckedChanged += new System.EventHandler(this.checkBitBangIO_CheckedChanged);
            // 
            // groupControl
            // 
            this.groupControl.Controls.Add(this.button1);
            this.groupControl.Controls.Add(this.checkCLK);
            this.groupControl.Controls.Add(this.textBox1);
            this.groupControl.Controls.Add(this.checkRST);
            this.groupControl.Controls.Add(this.label1);
            this.groupControl.Location = new System.Drawing.Point(3, 50);
            this.groupControl.Name = "groupControl";
            this.groupControl.Size = new System.Drawing.Size(161, 89);
            this.groupControl.TabIndex = 2;
            this.groupControl.TabStop = false;
            this.groupControl.Text = "Control";
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(95, 62);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(46, 22);
            this.button1.TabIndex = 5;
            this.button1.Text = "Set";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // checkCLK
            // 
            this.checkCLK.AutoSize = true;
            this.checkCLK.Location = new System.Drawing.Point(6, 43);
            this.checkCLK.Name = "checkCLK";
            this.checkCLK.Size = new System.Drawing.Size(46, 17);
            this.checkCLK.TabIndex = 0;
            this.checkCLK.Text = "CLK";
            this.checkCLK.UseVisualStyleBackColor = true;
            this.checkCLK.CheckedChanged += new System.EventHandler(this.checkCLK_CheckedChanged);
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(24, 62);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(50, 20);
            this.textBox1.TabIndex = 3;
            // 
            // checkRST
            // 
            this.checkRST.AutoSize = true;
            this.checkRST.Location = new System.Drawing.Point(6, 19);
            this.checkRST.Name = "checkRST";
            this.checkRST.Size = new System.Drawing.Size(48, 17);
            this.checkRST.TabIndex = 1;
            this.checkRST.Text = "RST";
            this.checkRST.UseVisualStyleBackColor = true;
            this.checkRST.CheckedChanged += new System.EventHandler(this.checkRST_CheckedChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(72, 68);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(20, 13);
            this.label1.TabIndex = 4;
            this.label1.Text = "Hz";
            // 
            // groupInfo
            // 
            this.groupInfo.Controls.Add(this.labelSerial);
            this.groupInfo.Controls.Add(this.labelDescription);
            this.groupInfo.Location = new System.Drawing.Point(3, 3);
            this.groupInfo.Name = "groupInfo";
            this.groupInfo.Size = new System.Drawing.Size(161, 47);
            this.groupInfo.TabIndex = 3;
            this.groupInfo.TabStop = false;
            this.groupInfo.Text = "Info";
            // 
            // labelSerial
            // 
            this.labelSerial.AutoSize = true;
            this.labelSerial.Location = new System.Drawing.Point(6, 29);
            this.labelSerial.Name = "labelSerial";
            this.labelSerial.Size = new System.Drawing.Size(0, 13);
            this.labelSerial.TabIndex = 4;
            // 
            // labelDescription
            // 
            this.labelDescription.AutoSize = true;
            this.labelDescription.Location = new System.Drawing.Point(6, 14);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Size = new System.Drawing.Size(0, 13);
            this.labelDescription.TabIndex = 3;
            // 
            // CableFunctionModule
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupInfo);
            this.Controls.Add(this.groupControl);
            this.Controls.Add(this.groupCommunication);
            this.Controls.Add(this.groupConfiguration);
            this.Name = "CableFunctionModule";
            this.Size = new System.Drawing.Size(292, 145);
            this.groupConfiguration.ResumeLayout(false);
            this.groupConfiguration.PerformLayout();
            this.groupCommunication.ResumeLayout(false);
            this.groupCommunication.PerformLayout();
            this.groupControl.ResumeLayout(false);
            this.groupControl.PerformLayout();
            this.groupInfo.ResumeLayout(false);
            this.groupInfo.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox groupConfiguration;
        private System.Windows.Forms.CheckBox checkJTAG;
        private System.Windows.Forms.GroupBox groupCommunication;
        private System.Windows.Forms.CheckBox checkUSRT;
        private System.Windows.Forms.CheckBox checkUART;
        private System.Windows.Forms.CheckBox checkBitBangIO;
        private System.Windows.Forms.GroupBox groupControl;
        private System.Windows.Forms.CheckBox checkRST;
        private System.Windows.Forms.CheckBox checkCLK;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox groupInfo;
        private System.Windows.Forms.Label labelSerial;
        private System.Windows.Forms.Label labelDescription;
    }
}
