/*
 * Edits the MOSI-MISO (DODI) settings: the clock edge and bit order of the data output and of the
 * data input. The caller passes a callback to the constructor, then calls ShowWindow with the
 * current values. OK builds a new DODISettingsResults, hands it to the callback and hides the
 * form; Cancel and the title-bar close only hide it, so the same dialog can be shown again.
 */
using System;
using System.Windows.Forms;

namespace GUI
{
    /// <summary>
    /// Every way out of the dialog hides it and none disposes it, so one instance can be shown
    /// again and again through ShowWindow.
    /// </summary>
    public class DODISettings : Form
    {
        internal delegate void SaveResultsDelegate(DODISettingsResults res);

        /// <summary>
        /// True from ShowWindow until OK, Cancel or a user close hides the form; WindowOn exposes
        /// it.
        /// </summary>
        private bool p_WindowOn;

        /// <summary>
        /// The constructor subscribes the caller's callback, and OK raises the event without a null
        /// check.
        /// </summary>
        internal event SaveResultsDelegate SaveResultsEvent;

        private System.Windows.Forms.GroupBox groupDO;
        private System.Windows.Forms.GroupBox groupDI;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ComboBox comboDOEdge;
        private System.Windows.Forms.ComboBox comboDOBitFirst;
        private System.Windows.Forms.ComboBox comboDIEdge;
        private System.Windows.Forms.ComboBox comboDIBitFirst;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;

        internal DODISettings(SaveResultsDelegate SaveResultsProc)
        {
            InitializeComponent();
            SaveResultsEvent += new SaveResultsDelegate(SaveResultsProc);
            p_WindowOn = false;
        }

        /// <summary>
        /// Only falling and LSB map to index 1; any other enum value selects index 0, so every
        /// combo always has a selection before the form appears.
        /// </summary>
        internal void ShowWindow(DODISettingsResults res)
        {
            // Index 0 is the leading (rising) edge and MSB first; index 1 the trailing edge and
            // LSB first.
            comboDOEdge.SelectedIndex = (res.DOedge == CableInterface.Serial.edge.falling) ? 1 : 0;
            comboDIEdge.SelectedIndex = (res.DIedge == CableInterface.Serial.edge.falling) ? 1 : 0;
            comboDOBitFirst.SelectedIndex = (res.DOBitFirst == Serial.bitfirst.LSB) ? 1 : 0;
            comboDIBitFirst.SelectedIndex = (res.DIBitFirst == Serial.bitfirst.LSB) ? 1 : 0;
            p_WindowOn = true;
            this.Show();
        }

        internal bool WindowOn
        {
            get { return p_WindowOn; }
        }

        /// <summary>
        /// The reverse of ShowWindow's mapping: index 1 gives falling or LSB and index 0 gives
        /// rising or MSB, so values shown and then confirmed unchanged come back equal.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            DODISettingsResults res = new DODISettingsResults();
            res.DOedge = (comboDOEdge.SelectedIndex == 1) ? CableInterface.Serial.edge.falling : CableInterface.Serial.edge.rising;
            res.DIedge = (comboDIEdge.SelectedIndex == 1) ? CableInterface.Serial.edge.falling : CableInterface.Serial.edge.rising;
            res.DOBitFirst = (comboDOBitFirst.SelectedIndex == 1) ? Serial.bitfirst.LSB : Serial.bitfirst.MSB;
            res.DIBitFirst = (comboDIBitFirst.SelectedIndex == 1) ? Serial.bitfirst.LSB : Serial.bitfirst.MSB;

            // The callback runs before Hide, so if it throws, the form stays visible and WindowOn
            // stays true.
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
        private void DODISettings_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only a user close is cancelled; other close reasons, such as application exit or
            // Windows shutdown, let the form close normally so it never blocks exit.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                this.Hide();
                p_WindowOn = false;
            }
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.groupDO = new System.Windows.Forms.GroupBox();
            this.groupDI = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.comboDOEdge = new System.Windows.Forms.ComboBox();
            this.comboDOBitFirst = new System.Windows.Forms.ComboBox();
            this.comboDIEdge = new System.Windows.Forms.ComboBox();
            this.comboDIBitFirst = new System.Windows.Forms.ComboBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.groupDO.SuspendLayout();
            this.groupDI.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupDO
            // 
            this.groupDO.Controls.Add(this.label1);
            this.groupDO.Controls.Add(this.comboDOEdge);
            this.groupDO.Controls.Add(this.label2);
            this.groupDO.Controls.Add(this.comboDOBitFirst);
            this.groupDO.Location = new System.Drawing.Point(4, 4);
            this.groupDO.Name = "groupDO";
            this.groupDO.Size = new System.Drawing.Size(150, 96);
            this.groupDO.Text = "MOSI (DO)";
            // 
            // groupDI
            // 
            this.groupDI.Controls.Add(this.label3);
            this.groupDI.Controls.Add(this.comboDIEdge);
            this.groupDI.Controls.Add(this.label4);
            this.groupDI.Controls.Add(this.comboDIBitFirst);
            this.groupDI.Location = new System.Drawing.Point(160, 4);
            this.groupDI.Name = "groupDI";
            this.groupDI.Size = new System.Drawing.Size(150, 96);
            this.groupDI.Text = "MISO (DI)";
            // 
            // label1, label3
            // 
            this.label1.Location = new System.Drawing.Point(8, 16);
            this.label1.Size = new System.Drawing.Size(130, 14);
            this.label1.Text = "Clock edge:";
            this.label3.Location = new System.Drawing.Point(8, 16);
            this.label3.Size = new System.Drawing.Size(130, 14);
            this.label3.Text = "Clock edge:";
            // 
            // label2, label4
            // 
            this.label2.Location = new System.Drawing.Point(8, 54);
            this.label2.Size = new System.Drawing.Size(130, 14);
            this.label2.Text = "Bit order:";
            this.label4.Location = new System.Drawing.Point(8, 54);
            this.label4.Size = new System.Drawing.Size(130, 14);
            this.label4.Text = "Bit order:";
            // 
            // comboDOEdge, comboDIEdge
            // 
            this.comboDOEdge.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboDOEdge.Items.AddRange(new object[] { "Leading", "Trailing" });
            this.comboDOEdge.Location = new System.Drawing.Point(8, 30);
            this.comboDOEdge.Name = "comboDOEdge";
            this.comboDOEdge.Size = new System.Drawing.Size(134, 21);
            this.comboDIEdge.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboDIEdge.Items.AddRange(new object[] { "Leading", "Trailing" });
            this.comboDIEdge.Location = new System.Drawing.Point(8, 30);
            this.comboDIEdge.Name = "comboDIEdge";
            this.comboDIEdge.Size = new System.Drawing.Size(134, 21);
            // 
            // comboDOBitFirst, comboDIBitFirst
            // 
            this.comboDOBitFirst.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboDOBitFirst.Items.AddRange(new object[] { "MSB first", "LSB first" });
            this.comboDOBitFirst.Location = new System.Drawing.Point(8, 68);
            this.comboDOBitFirst.Name = "comboDOBitFirst";
            this.comboDOBitFirst.Size = new System.Drawing.Size(134, 21);
            this.comboDIBitFirst.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboDIBitFirst.Items.AddRange(new object[] { "MSB first", "LSB first" });
            this.comboDIBitFirst.Location = new System.Drawing.Point(8, 68);
            this.comboDIBitFirst.Name = "comboDIBitFirst";
            this.comboDIBitFirst.Size = new System.Drawing.Size(134, 21);
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new System.Drawing.Point(235, 106);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.Text = "OK";
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(154, 106);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // DODISettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(316, 134);
            this.Controls.Add(this.groupDO);
            this.Controls.Add(this.groupDI);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DODISettings";
            this.ShowInTaskbar = false;
            this.Text = "MOSI-MISO Settings";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DODISettings_FormClosing);
            this.groupDO.ResumeLayout(false);
            this.groupDI.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
