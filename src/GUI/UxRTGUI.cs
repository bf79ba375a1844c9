/*
 * Terminal window for the UART or USRT port of a cable. It connects a UxRT to the cable's COM port
 * at once, shows what arrives, sends each typed line (Enter or "Send"), and writes errors,
 * connects and disconnects into the same text box. "IO settings..." opens IOSettingsForm, whose
 * results go to the port through UxRT. Closing the window shuts the UxRT down, which closes the
 * port and releases the cable's UART/USRT mode.
 */
using System;
using System.Text;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using CableInterface.UxRT;

namespace GUI
{
    public class UxRTGUI : DockContent
    {
        private delegate void MessageDelegate(string message);
        private delegate void ConnectionDelegate(bool connected);

        private UxRT.UxRT theUxRT;
        private UxRTInterface failedInterface;
        private IOSettingsForm theIOSettings;
        private int readThreshold = 1;

        private Panel panelTop;
        private Panel panelBottom;
        private Button buttonConnect;
        private Button buttonDisconnect;
        private Button buttonIOSettings;
        private Button buttonClear;
        private Button buttonSend;
        private TextBox textLog;
        private TextBox textSend;

        /// <summary>
        /// Reserves the cable's UART (USRT false) or USRT mode through UxRT and connects. If UxRT
        /// cannot be built, the error is shown and the mode is released when the window closes.
        /// </summary>
        internal UxRTGUI(UxRTInterface itf, bool USRT)
        {
            InitializeComponent();
            this.Text = USRT ? "USRT" : "UART";
            this.TabText = this.Text;
            theIOSettings = new IOSettingsForm(new IOSettingsForm.SaveResultsDelegate(IOSettingsSaveResults));

            try
            {
                theUxRT = new UxRT.UxRT(itf, USRT);
            }
            catch (Exception ex)
            {
                WriteMessage("Error: " + ex.Message + "\r\n");
                failedInterface = itf;
                UpdateControls(false);
                buttonConnect.Enabled = false;
                return;
            }
            theUxRT.Connected += new UxRT.UxRT.UARTConnectedDelegate(theUxRT_Connected);
            theUxRT.Disconnected += new UxRT.UxRT.UARTDisconnectedDelegate(theUxRT_Disconnected);
            theUxRT.Error += new UxRT.UxRT.UARTErrorDelegate(WriteError);
            theUxRT.DataReceived += new UxRT.UxRT.UARTDataReceivedDelegate(theUxRT_DataReceived);
            UpdateControls(false);
            theUxRT.Connect();
        }

        #region Wrappers for events

        /// <summary>
        /// UxRT may raise its events on the port's event thread; they are handed to the form's
        /// thread with BeginInvoke.
        /// </summary>
        private void WriteMessage(string message)
        {
            if (textLog.InvokeRequired)
            {
                BeginInvoke(new MessageDelegate(WriteMessage), new object[] { message });
                return;
            }
            textLog.AppendText(message);
        }

        private void WriteError(string message)
        {
            WriteMessage("\r\n*** " + message + " ***\r\n");
        }

        private void UpdateControls(bool connected)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new ConnectionDelegate(UpdateControls), new object[] { connected });
                return;
            }
            buttonConnect.Enabled = !connected;
            buttonDisconnect.Enabled = connected;
            buttonIOSettings.Enabled = connected;
            buttonSend.Enabled = connected;
        }

        private void theUxRT_Connected()
        {
            WriteMessage("*** Connected to " + theUxRT.DeviceName + " ***\r\n");
            UpdateControls(true);
        }

        private void theUxRT_Disconnected()
        {
            WriteMessage("\r\n*** Disconnected ***\r\n");
            UpdateControls(false);
        }

        /// <summary>
        /// UxRT reuses its buffer, so the text is made here, before the hop to the form's thread.
        /// </summary>
        private void theUxRT_DataReceived(byte[] data, int length)
        {
            WriteMessage(Encoding.Default.GetString(data, 0, length));
        }

        #endregion

        private void buttonConnect_Click(object sender, EventArgs e)
        {
            theUxRT.Connect();
        }

        private void buttonDisconnect_Click(object sender, EventArgs e)
        {
            theUxRT.Disconnect();
        }

        private void buttonClear_Click(object sender, EventArgs e)
        {
            textLog.Clear();
        }

        /// <summary>
        /// Sends the typed line with a CR, which UxRT's text mode turns into the chosen line end.
        /// </summary>
        private void buttonSend_Click(object sender, EventArgs e)
        {
            if (!buttonSend.Enabled)
                return;
            theUxRT.Send(Encoding.Default.GetBytes(textSend.Text + "\r"));
            textSend.Clear();
        }

        private void textSend_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                e.SuppressKeyPress = true;
                buttonSend_Click(sender, e);
            }
        }

        private void buttonIOSettings_Click(object sender, EventArgs e)
        {
            if (theIOSettings.WindowOn)
                return;
            IOSettingsResults res = new IOSettingsResults();
            res.ReadBuffer = theUxRT.ReadBuffer;
            res.WriteBuffer = theUxRT.WriteBuffer;
            res.ReadTimeout = theUxRT.ReadTimeout;
            res.WriteTimeout = theUxRT.WriteTimeout;
            res.ReadThreshold = readThreshold;
            theIOSettings.ShowWindow(res);
        }

        /// <summary>
        /// UxRT has no read threshold, so that value is only kept for the next ShowWindow. Any
        /// setting the port refuses comes back through UxRT's Error event.
        /// </summary>
        private void IOSettingsSaveResults(IOSettingsResults res)
        {
            theUxRT.ReadBuffer = res.ReadBuffer;
            theUxRT.WriteBuffer = res.WriteBuffer;
            theUxRT.ReadTimeout = res.ReadTimeout;
            theUxRT.WriteTimeout = res.WriteTimeout;
            readThreshold = res.ReadThreshold;
        }

        /// <summary>
        /// Runs once: the cable's FormClosing handler closes this form a second time.
        /// </summary>
        private void UxRTGUI_FormClosing(object sender, FormClosingEventArgs e)
        {
            theIOSettings.Dispose();
            if (theUxRT != null)
            {
                UxRT.UxRT uxrt = theUxRT;
                theUxRT = null;
                uxrt.ShutDown();
            }
            else if (failedInterface != null)
            {
                UxRTInterface itf = failedInterface;
                failedInterface = null;
                itf.releaseUxRT();
            }
        }

        private void InitializeComponent()
        {
            this.panelTop = new Panel();
            this.panelBottom = new Panel();
            this.buttonConnect = new Button();
            this.buttonDisconnect = new Button();
            this.buttonIOSettings = new Button();
            this.buttonClear = new Button();
            this.buttonSend = new Button();
            this.textLog = new TextBox();
            this.textSend = new TextBox();
            this.panelTop.SuspendLayout();
            this.panelBottom.SuspendLayout();
            this.SuspendLayout();

            this.buttonConnect.Location = new System.Drawing.Point(4, 4);
            this.buttonConnect.Size = new System.Drawing.Size(80, 23);
            this.buttonConnect.Text = "Connect";
            this.buttonConnect.Click += new EventHandler(this.buttonConnect_Click);
            this.buttonDisconnect.Location = new System.Drawing.Point(88, 4);
            this.buttonDisconnect.Size = new System.Drawing.Size(80, 23);
            this.buttonDisconnect.Text = "Disconnect";
            this.buttonDisconnect.Click += new EventHandler(this.buttonDisconnect_Click);
            this.buttonIOSettings.Location = new System.Drawing.Point(172, 4);
            this.buttonIOSettings.Size = new System.Drawing.Size(90, 23);
            this.buttonIOSettings.Text = "IO settings...";
            this.buttonIOSettings.Click += new EventHandler(this.buttonIOSettings_Click);
            this.buttonClear.Location = new System.Drawing.Point(266, 4);
            this.buttonClear.Size = new System.Drawing.Size(80, 23);
            this.buttonClear.Text = "Clear";
            this.buttonClear.Click += new EventHandler(this.buttonClear_Click);
            this.panelTop.Controls.Add(this.buttonConnect);
            this.panelTop.Controls.Add(this.buttonDisconnect);
            this.panelTop.Controls.Add(this.buttonIOSettings);
            this.panelTop.Controls.Add(this.buttonClear);
            this.panelTop.Dock = DockStyle.Top;
            this.panelTop.Height = 31;

            this.textSend.Location = new System.Drawing.Point(4, 5);
            this.textSend.Size = new System.Drawing.Size(472, 20);
            this.textSend.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.textSend.KeyDown += new KeyEventHandler(this.textSend_KeyDown);
            this.buttonSend.Location = new System.Drawing.Point(482, 4);
            this.buttonSend.Size = new System.Drawing.Size(75, 23);
            this.buttonSend.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonSend.Text = "Send";
            this.buttonSend.Click += new EventHandler(this.buttonSend_Click);
            this.panelBottom.Controls.Add(this.textSend);
            this.panelBottom.Controls.Add(this.buttonSend);
            this.panelBottom.Dock = DockStyle.Bottom;
            this.panelBottom.Size = new System.Drawing.Size(560, 31);

            this.textLog.Dock = DockStyle.Fill;
            this.textLog.Multiline = true;
            this.textLog.ReadOnly = true;
            this.textLog.ScrollBars = ScrollBars.Both;
            this.textLog.WordWrap = false;
            this.textLog.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 9F);

            this.ClientSize = new System.Drawing.Size(560, 360);
            this.Controls.Add(this.textLog);
            this.Controls.Add(this.panelTop);
            this.Controls.Add(this.panelBottom);
            this.FormClosing += new FormClosingEventHandler(this.UxRTGUI_FormClosing);
            this.panelTop.ResumeLayout(false);
            this.panelBottom.ResumeLayout(false);
            this.panelBottom.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
