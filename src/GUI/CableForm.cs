/*
 * Dockable panel for one cable, with a function module above and a power meter below. The
 * constructor stores the cable and the device database and titles the panel with the serial
 * number. Enable must follow it to hand the cable to both modules and to pass their form-launch
 * requests upward. Closing the form or disposing it shuts the modules down.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using CableInterface;
using CableInterface.Cable;

namespace GUI
{
    public class CableForm : WeifenLuo.WinFormsUI.Docking.DockContent
    {
        private delegate void SetTextDelegate(Form form, String s);

        public event FormLaunchedDelegate FormLaunched;

        private CableInterface.Cable.Cable p_theCable;
        public CableInterface.Cable.Cable theCable
        {
            get { return p_theCable; }
        }

        private DeviceDatabase.JTAGDeviceDatabase devDB;

        /// <summary>
        /// This function is thread-safe.
        /// If called from another thread, it works through the message pump.
        /// </summary>
        private void SetText(Form form, String s)
        {
            // Invoke runs on this form's thread, so when the target form needs marshalling, the
            // call re-enters SetText there and takes the else branch.
            if (form.InvokeRequired)
            {
                SetTextDelegate d = new SetTextDelegate(SetText);
                Invoke(d, new object[] { form, s });
            }
            else
                form.Text = s;
        }

        internal CableForm(CableInterface.Cable.Cable theCable, DeviceDatabase.JTAGDeviceDatabase devDB)
        {
            InitializeComponent();

            p_theCable = theCable;
            this.devDB = devDB;

            // set the Cableform title to the cable serial number
            SetText(this, theCable.getSerialNumber());
            // set the Cableform tab to the cable serial number
            this.TabText = theCable.getSerialNumber();
        }

        internal void Enable()
        {
            powerMeterModule1.Enable(theCable.getPowerInterface());
            cableFunctionModule1.Enable(theCable, devDB);
            // Each call adds the handler again, so after two Enable calls every launch is relayed
            // twice.
            cableFunctionModule1.FormLaunched += new FormLaunchedDelegate(cableFunctionModule1_FormLaunched);
        }

        private void cableFunctionModule1_FormLaunched(WeifenLuo.WinFormsUI.Docking.DockContent theForm, WeifenLuo.WinFormsUI.Docking.DockState state, bool split, WeifenLuo.WinFormsUI.Docking.DockAlignment alignment, double proportion)
        {
            // With no subscriber, the request is dropped.
            if (FormLaunched != null)
                FormLaunched(theForm, state, split, alignment, proportion);
        }

        internal void RefreshGUI()
        {
            cableFunctionModule1.RefreshGUI();
        }

        internal void ShutDown()
        {
            // The power meter is disabled first and then shut down, while the function module is
            // only shut down.
            powerMeterModule1.Disable();
            powerMeterModule1.ShutDown();

            cableFunctionModule1.ShutDown();
        }

        private void CableForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            ShutDown();
        }

        protected override void Dispose(bool disposing)
        {
            // The power meter is shut down again here, so a form that is closed and then disposed
            // runs its shutdown twice.
            powerMeterModule1.ShutDown();

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CableForm));
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.cableFunctionModule1 = new GUI.CableFunctionModule();
            this.powerMeterModule1 = new GUI.PowerMeterModule();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.cableFunctionModule1);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.powerMeterModule1);
            this.splitContainer1.Size = new System.Drawing.Size(286, 466);
            this.splitContainer1.SplitterDistance = 142;
            this.splitContainer1.TabIndex = 1;
            // 
            // cableFunctionModule1
            // 
            this.cableFunctionModule1.Location = new System.Drawing.Point(0, 3);
            this.cableFunctionModule1.Name = "cableFunctionModule1";
            this.cableFunctionModule1.Size = new System.Drawing.Size(286, 139);
            this.cableFunctionModule1.TabIndex = 0;
            // 
            // powerMeterModule1
            // 
            this.powerMeterModule1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.powerMeterModule1.Location = new System.Drawing.Point(0, 0);
            this.powerMeterModule1.Name = "powerMeterModule1";
            this.powerMeterModule1.Size = new System.Drawing.Size(286, 320);
            this.powerMeterModule1.TabIndex = 0;
            // 
            // CableForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(286, 466);
            this.Controls.Add(this.splitContainer1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "CableForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CableForm_FormClosing);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        private System.ComponentModel.IContainer components;
        private SplitContainer splitContainer1;
        private PowerMeterModule powerMeterModule1;
        private CableFunctionModule cableFunctionModule1;
    }
}
