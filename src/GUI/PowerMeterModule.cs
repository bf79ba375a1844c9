/*
 * Lower half of a cable panel. Enable hands it the cable's power interface: it then starts the
 * measurement, lists each result as it arrives, shows the one picked in the combo box on a
 * PowerMeter gauge with its history, shows the alerts raised since the last result, and switches
 * the power line with the check box. Without a power interface it stays disabled. The cable raises
 * Alert and MeasurementDone on its measurement thread; the results go to the UI thread through
 * BeginInvoke.
 */
using System;
using System.Text;
using System.Windows.Forms;
using CableInterface.Power;

namespace GUI
{
    public class PowerMeterModule : UserControl
    {
        private delegate void ShowResultsDelegate(MeasurementResult[] results, string raised);

        /// <summary>
        /// Gauge full scale for a result with no range of its own (the voltages), in volts.
        /// </summary>
        private const double VoltageFullScale = 6.0;

        private PowerInterface power = null;
        private PowerMeter meter = null;
        private MeasurementDoneDelegate mdd;
        private AlertDelegate ad;
        /// <summary>
        /// Alerts raised since the last MeasurementDone. Only the measurement thread touches it.
        /// </summary>
        private string alerts = "";

        public PowerMeterModule()
        {
            InitializeComponent();
            this.Enabled = false;
        }

        /// <summary>
        /// Starts the measurement. A null interface (a cable without power control) leaves the
        /// module disabled.
        /// </summary>
        internal void Enable(PowerInterface power)
        {
            if (power == null)
                return;
            this.power = power;
            if (meter == null)
            {
                meter = new PowerMeter(panelMeter);
                meter.Samples = 4;
            }
            // The box follows the cable's state; its handler sends nothing when they agree.
            checkPower.Checked = (power.GetPower()[0] == PowerLineState.On);
            mdd = new MeasurementDoneDelegate(power_MeasurementDone);
            ad = new AlertDelegate(power_Alert);
            power.MeasurementDone += mdd;
            power.Alert += ad;
            power.EnableMeasurement();
            this.Enabled = true;
        }

        /// <summary>
        /// Stops the measurement and frees the power interface. Does nothing when not enabled.
        /// </summary>
        internal void Disable()
        {
            if (power == null)
                return;
            power.MeasurementDone -= mdd;
            power.Alert -= ad;
            power.DisableMeasurement();
            power.ClosePowerInterface();
            power = null;
            this.Enabled = false;
        }

        /// <summary>
        /// Stops the gauge's redraw thread. It may be called more than once.
        /// </summary>
        internal void ShutDown()
        {
            if (meter != null)
            {
                meter.ShutDown();
                meter = null;
            }
        }

        private void power_Alert(AlertType alert)
        {
            if (alert != AlertType.none)
                alerts += (alerts.Length > 0 ? ", " : "") + alert.ToString();
        }

        private void power_MeasurementDone(MeasurementResult[] results)
        {
            string raised = alerts;
            alerts = "";
            if (IsHandleCreated)
                BeginInvoke(new ShowResultsDelegate(ShowResults), new object[] { results, raised });
        }

        private void ShowResults(MeasurementResult[] results, string raised)
        {
            if (power == null || meter == null)
                return;
            if (comboMeasurement.Items.Count != results.Length)
            {
                comboMeasurement.Items.Clear();
                foreach (MeasurementResult r in results)
                    comboMeasurement.Items.Add(r.Name);
                comboMeasurement.SelectedIndex = 0;
            }
            StringBuilder text = new StringBuilder();
            foreach (MeasurementResult r in results)
                text.Append(r.Name + ": " + r.Value.ToString("0.00") + "\r\n");
            labelValues.Text = text.ToString();
            labelAlert.Text = (raised.Length > 0) ? "Alert: " + raised : "";

            MeasurementResult shown = results[comboMeasurement.SelectedIndex];
            meter.Max = (shown.Max > shown.Min) ? shown.Max : VoltageFullScale;
            meter.Value = shown.Value;
        }

        private void checkPower_CheckedChanged(object sender, EventArgs e)
        {
            if (power == null)
                return;
            PowerLineState state = checkPower.Checked ? PowerLineState.On : PowerLineState.Off;
            if (power.GetPower()[0] != state)
                power.SetPower(new PowerLineState[] { state });
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.checkPower = new System.Windows.Forms.CheckBox();
            this.comboMeasurement = new System.Windows.Forms.ComboBox();
            this.labelValues = new System.Windows.Forms.Label();
            this.labelAlert = new System.Windows.Forms.Label();
            this.panelMeter = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // checkPower
            // 
            this.checkPower.AutoSize = true;
            this.checkPower.Location = new System.Drawing.Point(8, 6);
            this.checkPower.Name = "checkPower";
            this.checkPower.Size = new System.Drawing.Size(72, 17);
            this.checkPower.TabIndex = 0;
            this.checkPower.Text = "Power on";
            this.checkPower.UseVisualStyleBackColor = true;
            this.checkPower.CheckedChanged += new System.EventHandler(this.checkPower_CheckedChanged);
            // 
            // comboMeasurement
            // 
            this.comboMeasurement.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboMeasurement.Location = new System.Drawing.Point(150, 4);
            this.comboMeasurement.Name = "comboMeasurement";
            this.comboMeasurement.Size = new System.Drawing.Size(130, 21);
            this.comboMeasurement.TabIndex = 1;
            // 
            // labelValues
            // 
            this.labelValues.Location = new System.Drawing.Point(8, 30);
            this.labelValues.Name = "labelValues";
            this.labelValues.Size = new System.Drawing.Size(272, 70);
            this.labelValues.TabIndex = 2;
            // 
            // labelAlert
            // 
            this.labelAlert.ForeColor = System.Drawing.Color.Red;
            this.labelAlert.Location = new System.Drawing.Point(8, 102);
            this.labelAlert.Name = "labelAlert";
            this.labelAlert.Size = new System.Drawing.Size(272, 16);
            this.labelAlert.TabIndex = 3;
            // 
            // panelMeter
            // 
            this.panelMeter.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.panelMeter.Location = new System.Drawing.Point(0, 122);
            this.panelMeter.Name = "panelMeter";
            this.panelMeter.Size = new System.Drawing.Size(286, 198);
            this.panelMeter.TabIndex = 4;
            // 
            // PowerMeterModule
            // 
            this.Controls.Add(this.checkPower);
            this.Controls.Add(this.comboMeasurement);
            this.Controls.Add(this.labelValues);
            this.Controls.Add(this.labelAlert);
            this.Controls.Add(this.panelMeter);
            this.Name = "PowerMeterModule";
            this.Size = new System.Drawing.Size(286, 320);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.CheckBox checkPower;
        private System.Windows.Forms.ComboBox comboMeasurement;
        private System.Windows.Forms.Label labelValues;
        private System.Windows.Forms.Label labelAlert;
        private System.Windows.Forms.Panel panelMeter;
    }
}
