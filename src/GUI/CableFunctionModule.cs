using System;
using System.Windows.Forms;
using CableInterface.Cable;
using CableInterface.Control;
using WeifenLuo.WinFormsUI.Docking;
using CableInterface.JTAG;
using CableInterface.Serial;

namespace GUI
{
    public partial class CableFunctionModule : UserControl
    {
        DeviceDatabase.JTAGDeviceDatabase devDB;
        Cable theCable;
        bool ShuttingDown = false;        
        
        ControlChangedDelegate ccd;

        ControlInterface ci = null;

        DockContent downloadForm = null;
        DockContent serialForm = null;
        DockContent UARTForm = null;
        DockContent USRTForm = null;

        public event FormLaunchedDelegate FormLaunched;

        private void button1_Click(object sender, EventArgs e)
        {
            double Freq = 0;
            
            try 
            {
                Freq = Convert.ToDouble(textBox1.Text);
            }
            catch
            {
                Freq = 0.0;
            }

            // The accepted range is 0.2 Hz up to 8 MHz (8*1000*1000 = 8000000). Text that does not
            // parse becomes 0.0 and falls below the range, so bad input and out-of-range input
            // both get the same message.
            if (Freq < 0.2 || Freq > (8*1000*1000))
            {
                MessageBox.Show("Invalid frequency! Must be a real number between 0.2 and 8000000.", "Error!");
                return;
            }

            // ci is only set in Enable when Control is available. RefreshGUI disables
            // groupControl when it is not, which keeps this button out of reach.
            ci.SetCLKFreq(Freq);

            // The box shows the frequency the cable quantised the request to. The "##.##" format
            // rounds to two decimals and prints no leading zero, e.g. 0.25 shows as ".25".
            textBox1.Text = ci.GetCLKFreq().ToString("##.##");
        }        
        
        public CableFunctionModule()
        {
            InitializeComponent();
        }

        private void buttonJTAG_Click(object sender, EventArgs e)
        {

        }

        private void buttonUART_Click(object sender, EventArgs e)
        {

        }        

        private void buttonUSRT_Click(object sender, EventArgs e)
        {

        }

        private void buttonBitBang_Click(object sender, EventArgs e)
        {

        }       

        private void buttonCLK_Click(object sender, EventArgs e)
        {

        }

        private void buttonRST_Click(object sender, EventArgs e)
        {

        }

        private void buttonFreq_Click(object sender, EventArgs e)
        {

        }
     
        internal void Enable(Cable theCable, DeviceDatabase.JTAGDeviceDatabase devDB)
        {
            this.devDB = devDB;
            this.theCable = theCable;


            labelDescription.Text = theCable.getDescription();
            labelSerial.Text = theCable.getSerialNumber();

            CableModeStatus[] cms = theCable.getCableStatus();          

          
            // The control interface and its change event are wired up only when the cable offers
            // Control. Otherwise ci stays null, and RefreshGUI stops before the CLK and RST
            // boxes.
            if (cms[(int)CableInterface.Cable.Mode.Control] != CableModeStatus.Unavailable)
            {
                ci = theCable.getControlInterface();
                ccd = new ControlChangedDelegate(ci_ControlChanged);
                // This subscription is removed in Dispose. The handler must be kept in ccd so the
                // same delegate instance can be unsubscribed there.
                ci.ControlChanged += ccd;
                // The frequency box starts with the cable's current clock frequency, in plain
                // ToString form, before any Set click.
                textBox1.Text = ci.GetCLKFreq().ToString();
            }

            RefreshGUI();
        }        

        internal void ShutDown()
        {
            // The flag makes ShutDown run at most once. A second call does nothing, even if new
            // windows were opened after the first call.
            if (ShuttingDown == false)
            {
                ShuttingDown = true;
                if (downloadForm != null)
                {
                    downloadForm.Close();
                }
                if (serialForm != null)
                {
                    serialForm.Close();
                }
                if (UARTForm != null)
                {
                    UARTForm.Close();
                }
                if (USRTForm != null)
                {
                    USRTForm.Close();
                }
            }
        }
        
        void ci_ControlChanged()
        {
            RefreshGUI();
        }

        /// <summary>
        /// This rebuilds every box from the cable's reported mode states. A mode counts as checked
        /// only when it is Running. Busy and Unavailable show as unchecked and disabled. Setting
        /// Checked here fires the matching CheckedChanged handlers.
        /// </summary>
        internal void RefreshGUI()
        {
            // This does nothing before Enable has supplied a cable.
            if (theCable == null) return;

            CableModeStatus[] cms = theCable.getCableStatus();

            switch (cms[(int)CableInterface.Cable.Mode.JTAG])
            {
                case CableModeStatus.Unavailable:
                    checkJTAG.Checked = false;
                    checkJTAG.Enabled = false;
                    break;
                case CableModeStatus.Running:
                    checkJTAG.Checked = true;
                    checkJTAG.Enabled = true;
                    break;
                case CableModeStatus.Available:
                    checkJTAG.Checked = false;
                    checkJTAG.Enabled = true;
                    break;
                case CableModeStatus.Busy:
                    checkJTAG.Checked = false;
                    checkJTAG.Enabled = false;
                    break;
                default:
                    break;
            }

            switch (cms[(int)CableInterface.Cable.Mode.SPI])
            {
                case CableModeStatus.Unavailable:
                    checkBitBangIO.Checked = false;
                    checkBitBangIO.Enabled = false;
                    break;
                case CableModeStatus.Running:
                    checkBitBangIO.Checked = true;
                    checkBitBangIO.Enabled = true;
                    break;
                case CableModeStatus.Available:
                    checkBitBangIO.Checked = false;
                    checkBitBangIO.Enabled = true;
                    break;
                case CableModeStatus.Busy:
                    checkBitBangIO.Checked = false;
                    checkBitBangIO.Enabled = false;
                    break;
                default:
                    break;
            }

            switch (cms[(int)CableInterface.Cable.Mode.USRT_Cable2])
            {
                case CableModeStatus.Unavailable:
                    checkUART.Checked = false;
                    checkUART.Enabled = false;
                    break;
                case CableModeStatus.Running:
                    checkUART.Checked = true;
                    checkUART.Enabled = true;
                    break;
                case CableModeStatus.Available:
                    checkUART.Checked = false;
                    checkUART.Enabled = true;
                    break;
                case CableModeStatus.Busy:
                    checkUART.Checked = false;
                    checkUART.Enabled = false;
                    break;
                default:
                    break;
            }

            switch (cms[(int)CableInterface.Cable.Mode.USRT_Cable1])
            {
                case CableModeStatus.Unavailable:
                    checkUSRT.Checked = false;
                    checkUSRT.Enabled = false;
                    break;
                case CableModeStatus.Running:
                    checkUSRT.Checked = true;
                    checkUSRT.Enabled = true;
                    break;
                case CableModeStatus.Available:
                    checkUSRT.Checked = false;
                    checkUSRT.Enabled = true;
                    break;
                case CableModeStatus.Busy:
                    checkUSRT.Checked = false;
                    checkUSRT.Enabled = false;
                    break;
                default:
                    break;
            }

            // The control group stays usable while the mode is either Running or Available. It is
            // locked only when the mode is Unavailable or Busy.
            switch (cms[(int)CableInterface.Cable.Mode.Control])
            {
                case CableModeStatus.Unavailable:
                    groupControl.Enabled = false;
                    break;
                case CableModeStatus.Running:
                    groupControl.Enabled = true;
                    break;
                case CableModeStatus.Available:
                    groupControl.Enabled = true;
                    break;
                case CableModeStatus.Busy:
                    groupControl.Enabled = false;
                    break;
                default:
                    break;
            }

            // Clock and reset state can only be read through the control interface, so without it
            // those boxes keep their current state.
            if (ci == null) return;

            // Setting checkCLK.Checked fires checkCLK_CheckedChanged, which writes the same state
            // back to the cable through SetCLK.
            CLKState cs = ci.GetCLK();
            switch (cs)
            {
                case CLKState.Undefined:
                    checkCLK.Enabled = false;
                    checkCLK.Checked = false;
                    break;
                case CLKState.ON:
                    checkCLK.Enabled = true;
                    checkCLK.Checked = true;
                    break;
                case CLKState.OFF:
                    checkCLK.Enabled = true;
                    checkCLK.Checked = false;
                    break;
                default:
                    break;
            }

            // In the same way, setting checkRST.Checked here writes the state back through SetRST.
            RSTState rs = ci.GetRST();
            switch (rs)
            {
                case RSTState.Undefined:
                    checkRST.Enabled = false;
                    checkRST.Checked = false;

                    break;
                case RSTState.ON:
                    checkRST.Enabled = true;
                    checkRST.Checked = true;
                    break;
                case RSTState.OFF:
                    checkRST.Enabled = true;
                    checkRST.Checked = false;
                    break;
                default:
                    break;
            }
        }
        
        /// <summary>
        /// This sends the box state straight to the cable. It depends on ci being non-null, which
        /// the disabled control group ensures when the control mode is missing.
        /// </summary>
        private void checkCLK_CheckedChanged(object sender, EventArgs e)
        {
            if (checkCLK.Checked)
            {
                ci.SetCLK(CLKState.ON);
            }
            else
            {
                ci.SetCLK(CLKState.OFF);
            }
        }

        private void checkRST_CheckedChanged(object sender, EventArgs e)
        {
            if (checkRST.Checked)
            {
                ci.SetRST(RSTState.ON);
            }
            else
            {
                ci.SetRST(RSTState.OFF);
            }
        }

        private void checkJTAG_CheckedChanged(object sender, EventArgs e)
        {
            /* If JTAG is enabled, launch a JTAG download window */
            if (checkJTAG.Checked)
            {
                // The cable status is read again at click time instead of trusting the box state.
                // RefreshGUI also sets Checked, and that fires this handler too.
                CableModeStatus[] cms = theCable.getCableStatus();
                // A new window opens only while the mode reports Available. If the mode is Running,
                // Busy or Unavailable, checking the box does nothing. RefreshGUI resets the box on
                // the next control change.
                if (cms[(int)CableInterface.Cable.Mode.JTAG] == CableModeStatus.Available)
                {
                    /* We can enable this mode, so spawn a JTAG download window */
                    IJTAG JtagInterface = theCable.getJtagInterface(devDB);                    

                    downloadForm = new DownloadForm(JtagInterface);
                    downloadForm.FormClosing += new FormClosingEventHandler(downloadForm_FormClosing);
                    downloadForm.Text = downloadForm.Text + " (" + theCable.getSerialNumber() + ")";
                    downloadForm.TabText = downloadForm.Text;

                    if (FormLaunched != null)
                    {
                        FormLaunched(downloadForm, DockState.Document, false, DockAlignment.Bottom, 0.55);
                    }
                }
            }
            else
            {
                /* Close it if it exists */
                if (downloadForm != null)
                {
                    // Closing the form raises downloadForm_FormClosing, which sets
                    // checkJTAG.Checked to false. This handler therefore also runs when the user
                    // closes the docked window directly.
                    downloadForm.Close();
                }
            }
        }

        void downloadForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Clearing the box here re-enters checkJTAG_CheckedChanged, which calls
            // downloadForm.Close() again while this close is still running. downloadForm is never
            // set back to null, so later unchecks close the same old form again.
            checkJTAG.Checked = false;
        }

        private void checkBitBangIO_CheckedChanged(object sender, EventArgs e)
        {
            /* If bit-bang I/O is enabled, launch a serial GUI window */
            if (checkBitBangIO.Checked)
            {
                CableModeStatus[] cms = theCable.getCableStatus();
                // This follows the same rule as the JTAG handler: a serial window is spawned only
                // when the mode is Available. Closing the window clears the box through
                // serialForm_FormClosing.
                if (cms[(int)CableInterface.Cable.Mode.SPI] == CableModeStatus.Available)
                {
                    /* We can enable this mode, so spawn a serial GUI window */
                    SerialInterface SerialInterface = theCable.getSerialInterface();
                    serialForm = new SerialGUI(SerialInterface);
                    serialForm.Text = serialForm.Text + " (" + theCable.getSerialNumber() + ")";
                    serialForm.TabText = serialForm.Text;
                    serialForm.FormClosing += new FormClosingEventHandler(serialForm_FormClosing);
                    if (FormLaunched != null)
                    {
                        FormLaunched(serialForm, DockState.Document, false, DockAlignment.Top, 0.55);
                    }
                }
            }
            else
            {
                /* Close it if it exists */
                if (serialForm != null)
                {
                    serialForm.Close();
                }
            }
        }

        void serialForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            checkBitBangIO.Checked = false;
        }

        private void checkUART_CheckedChanged(object sender, EventArgs e)
        {
            /* If UART is enabled, launch a UART GUI window */
            if (checkUART.Checked)
            {
                CableModeStatus[] cms = theCable.getCableStatus();
                // The UART and USRT windows share getUxRTInterface(). The second constructor
                // argument picks the mode: false here for UART, true for USRT.
                if (cms[(int)CableInterface.Cable.Mode.USRT_Cable2] == CableModeStatus.Available)
                {
                    /* We can enable this mode, so spawn a UART GUI window */
                    UARTForm = new UxRTGUI(theCable.getUxRTInterface(), false);                    
                    UARTForm.Text = UARTForm.Text + " (" + theCable.getSerialNumber() + ")";
                    UARTForm.TabText = UARTForm.Text;
                    UARTForm.FormClosing += new FormClosingEventHandler(UARTForm_FormClosing);
                    if (FormLaunched != null)
                    {
                        FormLaunched(UARTForm, DockState.Document, false, DockAlignment.Top, 0.55);
                    }
                }
            }
            else
            {
                /* Close it if it exists */
                if (UARTForm != null)
                {
                    UARTForm.Close();
                }
            }
        }

        void UARTForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            checkUART.Checked = false;
        }

        private void checkUSRT_CheckedChanged(object sender, EventArgs e)
        {
            /* If USRT is enabled, launch a USRT GUI window */
            if (checkUSRT.Checked)
            {
                CableModeStatus[] cms = theCable.getCableStatus();
                // This is the USRT version of the UART handler above, with true as the mode flag
                // to UxRTGUI.
                if (cms[(int)CableInterface.Cable.Mode.USRT_Cable1] == CableModeStatus.Available)
                {
                    /* We can enable this mode, so spawn a USRT GUI window */
                    USRTForm = new UxRTGUI(theCable.getUxRTInterface(), true);                    
                    USRTForm.Text = USRTForm.Text + " (" + theCable.getSerialNumber() + ")";
                    USRTForm.TabText = USRTForm.Text;
                    USRTForm.FormClosing += new FormClosingEventHandler(USRTForm_FormClosing);
                    if (FormLaunched != null)
                    {
                        FormLaunched(USRTForm, DockState.Document, false, DockAlignment.Top, 0.55);
                    }
                }
            }
            else
            {
                /* Close it if it exists */
                if (USRTForm != null)
                {
                    USRTForm.Close();
                }
            }
        }

        void USRTForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            checkUSRT.Checked = false;
        }
    }
}
