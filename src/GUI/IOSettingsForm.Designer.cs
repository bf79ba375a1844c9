namespace GUI
{
    partial class IOSettingsForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(IOSettingsForm));
            this.groupIO = new System.Windows.Forms.GroupBox();
            this.textWriteBuffer = new System.Windows.Forms.TextBox();
            this.textReadTimeout = new System.Windows.Forms.TextBox();
            this.textWriteTimeout = new System.Windows.Forms.TextBox();
            this.textReadThreshold = new System.Windows.Forms.TextBox();
            this.textReadBuffer = new System.Windows.Forms.TextBox();
            this.buttonIOSet = new System.Windows.Forms.Button();
            this.label12 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.checkReadTimeout = new System.Windows.Forms.CheckBox();
            this.checkWriteTimeout = new System.Windows.Forms.CheckBox();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.groupIO.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupIO
            // 
            this.groupIO.Controls.Add(this.textWriteBuffer);
            this.groupIO.Controls.Add(this.textReadTimeout);
            this.groupIO.Controls.Add(this.textWriteTimeout);
            this.groupIO.Controls.Add(this.textReadThreshold);
            this.groupIO.Controls.Add(this.textReadBuffer);
            this.groupIO.Controls.Add(this.label12);
            this.groupIO.Controls.Add(this.label8);
            this.groupIO.Controls.Add(this.label7);
            this.groupIO.Controls.Add(this.label13);
            this.groupIO.Controls.Add(this.label9);
            this.groupIO.Controls.Add(this.label10);
            this.groupIO.Controls.Add(this.label6);
            this.groupIO.Controls.Add(this.label5);
            this.groupIO.Controls.Add(this.checkReadTimeout);
            this.groupIO.Controls.Add(this.checkWriteTimeout);
            this.groupIO.Location = new System.Drawing.Point(2, 2);
            this.groupIO.Name = "groupIO";
            this.groupIO.Size = new System.Drawing.Size(316, 96);
            this.groupIO.TabIndex = 2;
            this.groupIO.TabStop = false;
            this.groupIO.Text = "IO settings";
            // 
            // textWriteBuffer
            // 
            this.textWriteBuffer.Location = new System.Drawing.Point(10, 68);
            this.textWriteBuffer.MaxLength = 5;
            this.textWriteBuffer.Name = "textWriteBuffer";
            this.textWriteBuffer.Size = new System.Drawing.Size(44, 20);
            this.textWriteBuffer.TabIndex = 6;
            this.textWriteBuffer.Text = "4096";
            // 
            // textReadTimeout
            // 
            this.textReadTimeout.Location = new System.Drawing.Point(236, 28);
            this.textReadTimeout.MaxLength = 5;
            this.textReadTimeout.Name = "textReadTimeout";
            this.textReadTimeout.Size = new System.Drawing.Size(44, 20);
            this.textReadTimeout.TabIndex = 15;
            this.textReadTimeout.Text = "500";
            // 
            // textWriteTimeout
            // 
            this.textWriteTimeout.Location = new System.Drawing.Point(236, 67);
            this.textWriteTimeout.MaxLength = 5;
            this.textWriteTimeout.Name = "textWriteTimeout";
            this.textWriteTimeout.Size = new System.Drawing.Size(44, 20);
            this.textWriteTimeout.TabIndex = 12;
            this.textWriteTimeout.Text = "500";
            // 
            // textReadThreshold
            // 
            this.textReadThreshold.Location = new System.Drawing.Point(103, 30);
            this.textReadThreshold.MaxLength = 5;
            this.textReadThreshold.Name = "textReadThreshold";
            this.textReadThreshold.Size = new System.Drawing.Size(44, 20);
            this.textReadThreshold.TabIndex = 9;
            this.textReadThreshold.Text = "1";
            // 
            // textReadBuffer
            // 
            this.textReadBuffer.Location = new System.Drawing.Point(10, 30);
            this.textReadBuffer.MaxLength = 5;
            this.textReadBuffer.Name = "textReadBuffer";
            this.textReadBuffer.Size = new System.Drawing.Size(44, 20);
            this.textReadBuffer.TabIndex = 3;
            this.textReadBuffer.Text = "4096";
            // 
            // buttonIOSet
            // 
            this.buttonIOSet.Location = new System.Drawing.Point(235, 104);
            this.buttonIOSet.Name = "buttonIOSet";
            this.buttonIOSet.Size = new System.Drawing.Size(75, 23);
            this.buttonIOSet.TabIndex = 20;
            this.buttonIOSet.Text = "OK";
            this.buttonIOSet.UseVisualStyleBackColor = true;
            this.buttonIOSet.Click += new System.EventHandler(this.buttonIOSet_Click);
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(283, 32);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(32, 13);
            this.label12.TabIndex = 17;
            this.label12.Text = "msec";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(7, 52);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(86, 13);
            this.label8.TabIndex = 7;
            this.label8.Text = "Write buffer size:";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(57, 72);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(32, 13);
            this.label7.TabIndex = 8;
            this.label7.Text = "bytes";
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(282, 72);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(32, 13);
            this.label13.TabIndex = 14;
            this.label13.Text = "msec";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(153, 35);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(32, 13);
            this.label9.TabIndex = 11;
            this.label9.Text = "bytes";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(100, 14);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(82, 13);
            this.label10.TabIndex = 10;
            this.label10.Text = "Read threshold:";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(57, 34);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(32, 13);
            this.label6.TabIndex = 5;
            this.label6.Text = "bytes";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(7, 14);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(87, 13);
            this.label5.TabIndex = 4;
            this.label5.Text = "Read buffer size:";
            // 
            // checkReadTimeout
            // 
            this.checkReadTimeout.AutoSize = true;
            this.checkReadTimeout.Checked = true;
            this.checkReadTimeout.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkReadTimeout.Location = new System.Drawing.Point(217, 11);
            this.checkReadTimeout.Name = "checkReadTimeout";
            this.checkReadTimeout.Size = new System.Drawing.Size(92, 17);
            this.checkReadTimeout.TabIndex = 18;
            this.checkReadTimeout.Text = "Read timeout:";
            this.checkReadTimeout.UseVisualStyleBackColor = true;
            // 
            // checkWriteTimeout
            // 
            this.checkWriteTimeout.AutoSize = true;
            this.checkWriteTimeout.Checked = true;
            this.checkWriteTimeout.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkWriteTimeout.Location = new System.Drawing.Point(217, 51);
            this.checkWriteTimeout.Name = "checkWriteTimeout";
            this.checkWriteTimeout.Size = new System.Drawing.Size(91, 17);
            this.checkWriteTimeout.TabIndex = 19;
            this.checkWriteTimeout.Text = "Write timeout:";
            this.checkWriteTimeout.UseVisualStyleBackColor = true;
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(154, 104);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 21;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click_1);
            // 
            // IOSettingsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(322, 131);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.groupIO);
            this.Controls.Add(this.buttonIOSet);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "IOSettingsForm";
            this.Text = "IO Settings";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.IOSettingsForm_FormClosing);
            this.groupIO.ResumeLayout(false);
            this.groupIO.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.GroupBox groupIO;
        private System.Windows.Forms.TextBox textWriteBuffer;
        private System.Windows.Forms.TextBox textReadTimeout;
        private System.Windows.Forms.TextBox textWriteTimeout;
        private System.Windows.Forms.TextBox textReadThreshold;
        private System.Windows.Forms.TextBox textReadBuffer;
        private System.Windows.Forms.Button buttonIOSet;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.CheckBox checkReadTimeout;
        private System.Windows.Forms.CheckBox checkWriteTimeout;
        private System.Windows.Forms.Button buttonCancel;
    }
}
