/*
 * Shares one USB device among serial (SPI), JTAG, two USRT cables, power and clock/reset control,
 * and drives it through vendor control requests plus two bulk endpoints. A seven-entry status
 * array records whether each mode is Available, Running, Busy or Unavailable. getSerialInterface,
 * getJtagInterface, getPowerInterface and getUxRT check and claim their mode, and the matching
 * release, close or finished callbacks give it back. Open creates the device on first need, and
 * Close releases it only when no mode is Running, so methods can pair Open with Close freely.
 * While measurement is enabled, a background thread polls readings every 250 ms and raises results
 * and alerts.
 */
using System;
using Microsoft.Win32;
using System.Text;
using ZalteFen;
using CableInterface;
using CableInterface.Control;
using CableInterface.Serial;
using CableInterface.Cable;
using CableInterface.JTAG;
using CableInterface.UxRT;
using CableInterface.Power;
using Utils.PnPMessage;
using System.Threading;
using DeviceDatabase;

namespace Teltarex
{
	/// <summary>
	/// One object implements the cable and its USRT, power and control interfaces, so
	/// getUxRTInterface, getPowerInterface and getControlInterface hand back this same instance;
	/// serial and JTAG are served by separate objects created per request.
	/// </summary>
	public class TeltarexCable: Cable, UxRTInterface, PowerInterface, ControlInterface
	{
		/************ ZalteFen specific members *********/

        internal ZalteFen.ZalteFenDeviceListItem theZalteFenDeviceListItem;

        /// <summary>
        /// Null while closed; Open creates it on demand and Close sets it back to null once no mode
        /// is Running.
        /// </summary>
        private ZalteFenDevice theUsbDevice = null;
        /// <summary>
        /// Set in Open from the current device; every vendor control request below goes through it,
        /// so Open must have run at least once before them.
        /// </summary>
        private ZalteFenControlEndpoint p_controlEndpoint;

		public ZalteFenControlEndpoint controlEndpoint
		{
			get{ return p_controlEndpoint; }
		}
        /// <summary>
        /// Bulk OUT and IN endpoints for the serial data path; they are looked up and reset only in
        /// EnableSerial, so the Begin/Wait transfer methods need EnableSerial first.
        /// </summary>
        private ZalteFenBulkEndpoint EP3 = null;
        private ZalteFenBulkEndpoint EP4 = null;
        private PnPMessageHandler thePnpMsgHandler = null;
 
        /*****************************************************/

		#region Properties
        private CableModeStatus[] status;
        /// <summary>
        /// Last power state passed to SetPower, or read by QueryPower in the constructor; GetPower
        /// returns it without asking the device.
        /// </summary>
        private PowerLineState[] powerstate;
        /// <summary>
        /// Serialises SetPower so that its Open, request and Close do not interleave with another
        /// SetPower call.
        /// </summary>
        private object powerLock = new object();
        /// <summary>
        /// Clock-control frequency in Hz, replaced by the nearest achievable value whenever
        /// CalculateCLKFreq runs on it; starts at 10.
        /// </summary>
        private double clkfreq;
        private string description;
        private string serial;
        private System.Threading.Thread MeasurementThread;
        /// <summary>
        /// Keeps EnableMeasurement from starting a second thread and tells DisableMeasurement
        /// whether there is a thread to stop.
        /// </summary>
        private bool measurementenabled;
        /// <summary>
        /// Five correction factors read from the device when measurement starts; the measurement
        /// loop multiplies each channel by its own factor.
        /// </summary>
        private double[] CFData;
        private string vid;
        private string pid;
        /// <summary>
        /// Device path copied from the list item; GetTeltarexCOMPortName derives the registry key
        /// of the COM port from it.
        /// </summary>
        private string symbolicLink;
		#endregion

        #region Delegates and related members
        private ChangedDelegate StatusChange;
        /// <summary>
        /// Add and remove use a compare-and-swap loop: each pass combines or removes against the
        /// snapshot it read, and retries if another thread replaced the delegate in the meantime,
        /// so concurrent subscriptions are not lost.
        /// </summary>
        public event ChangedDelegate StatusChanged
        {
            add
            {
                ChangedDelegate prevHandler;
                ChangedDelegate newHandler = StatusChange;
                do
                {
                    prevHandler = newHandler;
                    ChangedDelegate combinedHandler = (ChangedDelegate)Delegate.Combine(prevHandler, value);
                    // CompareExchange returns the value it found; if that differs from the
                    // snapshot, no write happened and the loop runs again with the fresh value.
                    newHandler = System.Threading.Interlocked.CompareExchange<ChangedDelegate>(ref StatusChange, combinedHandler, prevHandler);
                }
                while ((object)newHandler != (object)prevHandler);
            }
            remove
            {
                ChangedDelegate prevHandler;
                ChangedDelegate newHandler = StatusChange;
                do
                {
                    prevHandler = newHandler;
                    ChangedDelegate removedHandler = (ChangedDelegate)Delegate.Remove(prevHandler, value);
                    newHandler = System.Threading.Interlocked.CompareExchange<ChangedDelegate>(ref StatusChange, removedHandler, prevHandler);
                }
                while ((object)newHandler != (object)prevHandler);
            }
        }
        private ControlChangedDelegate ControlChange;
        /// <summary>
        /// Plain add and remove on the field, without the retry loop used by StatusChanged; SetRST
        /// and SetCLKFreq raise it.
        /// </summary>
        public event ControlChangedDelegate ControlChanged
        {
            add { ControlChange += value; }
            remove { ControlChange -= value; }
        }
        /// <summary>
        /// Static, so one flag silences StatusChange for every cable instance at once; every status
        /// raise below checks it.
        /// </summary>
        private static bool SuppressChange = false;
        #endregion

		#region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
		public TeltarexCable(ZalteFenDeviceListItem theZalteFenDeviceListItem, PnPMessageHandler thePnpMsgHandler)
		{
            // store parameters
            this.theZalteFenDeviceListItem = theZalteFenDeviceListItem;
            this.thePnpMsgHandler = thePnpMsgHandler;
            symbolicLink = theZalteFenDeviceListItem.SymbolicLink;
            // ProductName is split at the parentheses: text before '(' becomes the description,
            // text between '(' and ')' becomes the serial, and anything after ')' is ignored. For
            // "Cable X(00A1)" this gives "Cable X" and "00A1"; with no '(' the whole name is the
            // description and the serial stays empty.
            string name = theZalteFenDeviceListItem.ProductName;
            description = "";
            serial = "";
            int state = 0;
            for (int i = 0; i < name.Length; i++)
            {
                if (name[i] == '(')
                {
                    state = 1;
                }
                else if (name[i] == ')')
                {
                    break;
                }
                else if(state == 0)
                {
                    description += name[i];
                }
                else
                {
                    serial += name[i];
                }
            }
            // calculate vid, pid
            vid = theZalteFenDeviceListItem.DeviceDescriptor.idVendor.ToString("x4");
            pid = theZalteFenDeviceListItem.DeviceDescriptor.idProduct.ToString("x4");
            // setup initial cable status
            status = new CableModeStatus[7];
            status[(int)Mode.SPI] = CableModeStatus.Available;
            status[(int)Mode.JTAG] = CableModeStatus.Available;
            status[(int)Mode.USRT_Cable1] = CableModeStatus.Available;
            status[(int)Mode.USRT_Cable2] = CableModeStatus.Available;
            status[(int)Mode.TeltarexBlock] = CableModeStatus.Unavailable;
            status[(int)Mode.Power] = CableModeStatus.Available;
            status[(int)Mode.Control] = CableModeStatus.Available;

            // QueryPower opens the device to read the power bit; the following GetCLK closes it
            // again, because nothing is Running yet at that point.
            powerstate = QueryPower();
    		// set spi/usrt modes dependant to USRT mode setting.
    		if(GetCLK() == CLKState.ON)
    		{
    			status[(int)Mode.Control] = CableModeStatus.Running;
    			status[(int)Mode.SPI] = CableModeStatus.Busy;
    			status[(int)Mode.USRT_Cable1] = CableModeStatus.Busy;
    		}
            // Default frequency in Hz, used by SetCLK until SetCLKFreq changes it.
            clkfreq = 10.0;
		}
        #endregion

		#region ZalteFen open/close

		/// <summary>
		/// Creates the device only when none is open, so repeated calls from every interface method
		/// cost nothing; the removal handler ties unplugging to Close.
		/// </summary>
		private void Open()
		{
            if (theUsbDevice == null)
            {
                theUsbDevice = new ZalteFenDevice(theZalteFenDeviceListItem, thePnpMsgHandler);
                theUsbDevice.DeviceRemoved += new ZalteFenDeviceRemovedDelegate(theUsbDevice_DeviceRemoved);
                // create endpoint
                p_controlEndpoint = theUsbDevice.ControlEndpoint;
            }
		}

        /// <summary>
        /// On unplug this runs the normal Close, which keeps the device object while any mode is
        /// still Running.
        /// </summary>
        private void theUsbDevice_DeviceRemoved(object sender, System.EventArgs e)
        {
            // try to close
            Close();
        }

        /// <summary>
        /// All modes share the device, so it is closed only when no status entry is Running; Busy
        /// entries alone do not keep it open.
        /// </summary>
        private void Close()
        {
            // check if anyone else is using usb
            bool usbInuse = false;
            foreach (CableModeStatus s in status)
            {
                if (s == CableModeStatus.Running)
                {
                    usbInuse = true;
                    break;
                }
            }

            if ((usbInuse == false) && (theUsbDevice != null))
            {
                theUsbDevice.Close();
                theUsbDevice = null;
            }
        }
		
		/// <summary>
		/// Obtains the ComPort Name from a symbolic link of the ZalteFen.
		/// </summary>
		private static string GetTeltarexCOMPortName(string symbolicLink)
		{
			// The link is split on '#'. The second and third parts, each with its last character
			// replaced by '1', form the instance path under the registry's USB enumeration key,
			// and its Device Parameters subkey holds PortName. For parts "a0" and "b0" the key
			// ends in USB\a1\b1\Device Parameters. The link must have at least three parts, and
			// those parts must not be empty, because the indexing runs outside the try.
			string[] splittedPath = symbolicLink.Split(new Char[] { '#' });			
			StringBuilder registryBuilder = new StringBuilder();
			string comPortName = "";
			registryBuilder.Append(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\USB\");
            char[] chars = splittedPath[1].ToCharArray(); 
            chars[chars.Length -1] = '1';
            registryBuilder.Append(chars);
 		registryBuilder.Append(@"\");
            chars = splittedPath[2].ToCharArray();;
            chars[chars.Length -1] = '1';
            registryBuilder.Append(chars);
            registryBuilder.Append(@"\Device Parameters");
			try
			{
				// Registry.GetValue returns null when the key is missing, and the null default
				// comes back when PortName is absent; any exception also yields null, which
				// getCOMPortName turns into an error.
				comPortName = (string)Registry.GetValue(registryBuilder.ToString(), "PortName", null);
			}
			catch
			{
				comPortName = null;
			}
			return comPortName;
		}
		#endregion

		#region Cable/VirtualComPort/Jtag/UsRt Interface Implementations

		#region Query Information
		public string getDescription()
		{
			return description;
		}
		public string getSerialNumber()
		{
			return serial;
		}

        public CableInterface.Cable.CableType getCableType()
		{
            return CableInterface.Cable.CableType.STK500_2;
		}
        public CableInterface.Cable.CableModeStatus[] getCableStatus()
		{
			return status;
		}
		#endregion

		#region Query Interfaces
		/// <summary>
		/// Claims SPI and blocks both USRT cables and clock control; it throws unless SPI is
		/// Available, so a running clock or either USRT claim refuses it. EnableSerial runs before
		/// any status change, so if it throws, the statuses stay as they were.
		/// </summary>
		public CableInterface.Serial.SerialInterface getSerialInterface()
		{
			if(status[(int)Mode.SPI] != CableModeStatus.Available)
				throw new ApplicationException("Device unavailable!");
            // open device if not already open
            Open();
			// create serialport handle
            EnableSerial();

            status[(int)Mode.SPI] = CableModeStatus.Running;
            status[(int)Mode.USRT_Cable1] = CableModeStatus.Busy;
            status[(int)Mode.USRT_Cable2] = CableModeStatus.Busy;
            status[(int)Mode.Control] = CableModeStatus.Busy;
			if(StatusChange != null && !SuppressChange) StatusChange();

			TeltarexSerialCable newcable = new TeltarexSerialCable(this);
			newcable.SerialCableClosed += new SerialCableClosedDelegate(newcable_SerialCableClosed);
			return newcable;
		}
		/// <summary>
		/// Called when the serial object closes: frees the four modes claimed above, stops serial
		/// I/O on the device, and then Close can release the device if nothing else is Running.
		/// </summary>
		private void newcable_SerialCableClosed()
		{
            status[(int)Mode.SPI] = CableModeStatus.Available;
			status[(int)Mode.USRT_Cable1] = CableModeStatus.Available;
			status[(int)Mode.USRT_Cable2] = CableModeStatus.Available;
			status[(int)Mode.Control] = CableModeStatus.Available;
            DisableSerial();
            Close();
			// send status change
			if(StatusChange != null && !SuppressChange) StatusChange();
		}

		/// <summary>
		/// Claims only its own entry and leaves the others untouched, so JTAG can run alongside
		/// serial, USRT or the clock.
		/// </summary>
		public IJTAG getJtagInterface(JTAGDeviceDatabase devDB)
		{
			if(status[(int)Mode.JTAG] != CableModeStatus.Available)
				throw new ApplicationException("Device unavailable!");
			// open device if not already open
			Open();
			status[(int)Mode.JTAG] = CableModeStatus.Running;
			if(StatusChange != null && !SuppressChange) StatusChange();

			// The JTAG object receives the raw device rather than this cable, and reports
			// completion through Finished.
			AVRDevelopmentCable_JTAG jtagInterface = new AVRDevelopmentCable_JTAG(theUsbDevice);
			jtagInterface.Finished += new FinishedDelegate(jtagInterface_Finished);
			jtagInterface.DeviceDatabase = devDB;
            return jtagInterface;
		}
		/// <summary>
		/// Frees JTAG and lets Close release the device if JTAG was the last Running mode.
		/// </summary>
		private void jtagInterface_Finished()
		{
            status[(int)Mode.JTAG] = CableModeStatus.Available;
			// close if not needed any more
			Close();
			// send status change
			if(StatusChange != null && !SuppressChange) StatusChange();
		}

		/// <summary>
		/// Power stays Running until ClosePowerInterface or DisableMeasurement, which keeps the
		/// device open across the power calls below.
		/// </summary>
		public CableInterface.Power.PowerInterface getPowerInterface()
		{
			if(status[(int)Mode.Power] != CableModeStatus.Available)
				throw new ApplicationException("Device unavailable!");
			status[(int)Mode.Power] = CableModeStatus.Running;
			// open device if not already open
			Open();

            if (StatusChange != null && !SuppressChange) StatusChange();
			return this;
		}
		/// <summary>
		/// Returns this without claiming anything; claiming happens in getUxRT.
		/// </summary>
		public UxRTInterface getUxRTInterface()
		{
			return this;
		}
		/// <summary>
		/// Opens the device but claims no mode; SetCLK and SetRST check the Control entry
		/// themselves.
		/// </summary>
		public ControlInterface getControlInterface()
		{
			// open device if not already open
			Open();
			return this;
		}
		#endregion

		#region UxRT-Interface
		/// <summary>
		/// The USRT variant is the same port name with "\USRT" appended, so "COM5" becomes
		/// "COM5\USRT".
		/// </summary>
		public string getCOMPortName(bool USRT)
		{
			string name = GetTeltarexCOMPortName(symbolicLink);
			// throw exception if not available
			if(name == null)
				throw new ApplicationException("Error querying COM port name!");
			
			if(USRT)
				return name + @"\USRT";
			else
				return name;
		}
		/// <summary>
		/// Claiming the first USRT cable blocks the second cable, SPI and clock control. Claiming
		/// the second blocks the first and SPI but leaves Control alone, so the clock may keep
		/// running alongside it.
		/// </summary>
		public void getUxRT(bool USRT)
		{
            // check if the mode is available
            if (USRT)
            {
                if (status[(int)Mode.USRT_Cable1] != CableModeStatus.Available)
                    throw new ApplicationException("Device unavailable!");
                // open device if not already open
                Open();
                // set status
                // reserve cable
                status[(int)Mode.USRT_Cable1] = CableModeStatus.Running;
                // disable other modes
                status[(int)Mode.USRT_Cable2] = CableModeStatus.Busy;
                status[(int)Mode.SPI] = CableModeStatus.Busy;
                status[(int)Mode.Control] = CableModeStatus.Busy;
            }
            else
            {
                if (status[(int)Mode.USRT_Cable2] != CableModeStatus.Available)
                    throw new ApplicationException("Device unavailable!");
                // open device if not already open
                Open();
                // set status
                // reserve cable
                status[(int)Mode.USRT_Cable2] = CableModeStatus.Running;
                // disable other modes
                status[(int)Mode.USRT_Cable1] = CableModeStatus.Busy;
                status[(int)Mode.SPI] = CableModeStatus.Busy;
            }

            if ((StatusChange != null) && (!SuppressChange))
                StatusChange();
		}
        /// <summary>
        /// Takes no argument, so it frees the second cable in every case and frees the other three
        /// only when Control is not Running. After getUxRT(true) Control is Busy, so all four
        /// return to Available.
        /// </summary>
        public void releaseUxRT()
        {
            status[(int)Mode.USRT_Cable2] = CableModeStatus.Available;
            // the running clock still holds SPI and the first USRT cable
            if (status[(int)Mode.Control] != CableModeStatus.Running)
            {
                status[(int)Mode.USRT_Cable1] = CableModeStatus.Available;
                status[(int)Mode.SPI] = CableModeStatus.Available;
                status[(int)Mode.Control] = CableModeStatus.Available;
            }
            Close();
            if ((StatusChange != null) && (!SuppressChange)) StatusChange();
        }
		#endregion

		#region PowerInterface
        /// <summary>
        /// Returns early when Power is already Available, so a second call neither closes the
        /// device nor raises StatusChanged.
        /// </summary>
        public void ClosePowerInterface()
        {
            if (status[(int)Mode.Power] == CableModeStatus.Available) return;
            status[(int)Mode.Power] = CableModeStatus.Available;
			Close();
            if (StatusChange != null && !SuppressChange) StatusChange();
        }

		/// <summary>
		/// Only the first array entry is used: On sets bit 0 of the byte sent by PowerOn, and
		/// anything else sends 0. The array reference is stored as given, so GetPower hands back
		/// the caller's own array.
		/// </summary>
		public void SetPower(PowerLineState[] stat)
		{
			lock(powerLock)
			{
                Open();
				byte val = 0;
				if (stat[0] == CableInterface.Power.PowerLineState.On) val |= 0x01;
				PowerOn(val, 0);
                Close();
				powerstate = stat;
			}
			if(PowerChanged != null) PowerChanged();
		}
		public PowerLineState[] GetPower()
		{
			return powerstate;
		}
		/// <summary>
		/// Reads the live state from bit 0 of byte 10 of a Measure reply and returns a one-element
		/// array; it opens the device and leaves closing to later calls.
		/// </summary>
		public PowerLineState[] QueryPower()
		{
			Open();
			byte[] buffer = Measure();
			if ((buffer[10] & 0x01) != 0)
				return new PowerLineState[1]{PowerLineState.On};
			else
				return new PowerLineState[1]{PowerLineState.Off};
		}

		#region EnableMeasurement()
		/// <summary>
		/// Claims Power so that Close keeps the device open while the thread polls. Repeated calls
		/// only reassert the status; they neither start a second thread nor reread the factors.
		/// </summary>
		public void EnableMeasurement()
		{
			Open();
            status[(int)Mode.Power] = CableModeStatus.Running;
			if(!measurementenabled)
			{
				CFData = GetCorrectionFactors();
				// CFData is filled before Start, so the thread finds it set on its first pass.
				MeasurementThread = new System.Threading.Thread(new ThreadStart(MeasurementThreadProc));
				MeasurementThread.Start();
			}
			measurementenabled = true;
		}
	
		/// <summary>
		/// Reads 21 bytes with vendor request 0x02. Byte 0 is skipped, and bytes 1 to 20 hold five
		/// little-endian 32-bit values, each divided by 2^28. For bytes 00 00 00 10 the value is
		/// 0x10000000, which gives exactly 1.0. The starting 1.0 entries are all overwritten after
		/// the transfer.
		/// </summary>
		private double[] GetCorrectionFactors()
		{
			double[] factors = new double[5]{1.0, 1.0, 1.0, 1.0, 1.0};
			byte[] data = new byte[21];
            ZalteFenTransfer theZalteFenTransfer = new ZalteFenTransfer();
            theZalteFenTransfer.EndpointAddress = 0x00;
            theZalteFenTransfer.SetupPacket.Direction = USBTransferDirection.In;
            theZalteFenTransfer.SetupPacket.RequestType = USBRequestType.Vendor;
            theZalteFenTransfer.SetupPacket.Recipient = ZalteFen.Recipient.Device;
            theZalteFenTransfer.SetupPacket.bRequest = 0x02;
            // Request 0x02 also serves PowerOn and the power limit; the high byte of wValue (0 for
            // PowerOn, 1 for the limit, 2 here) tells them apart.
            theZalteFenTransfer.SetupPacket.wValue = 2 << 8;
            theZalteFenTransfer.SetupPacket.wIndex = 0;
            controlEndpoint.TransferData(   data, 
                                            0, 
                                            21,
                                            theZalteFenTransfer, 
                                            500);
			factors[0] = (uint)((data[1])
					+ (data[2] << 8)
					+ (data[3] << 16)
					+ (data[4] << 24));
			factors[0] /= (1 << 28);

			factors[1] = (uint)((data[5])
					+ (data[6] << 8)
					+ (data[7] << 16)
					+ (data[8] << 24));
			factors[1] /= (1 << 28);

			factors[2] = (uint)((data[9])
					+ (data[10] << 8)
					+ (data[11] << 16)
					+ (data[12] << 24));
			factors[2] /= (1 << 28);

		    factors[3] = (uint)((data[13])
					+ (data[14] << 8)
					+ (data[15] << 16)
					+ (data[16] << 24));
			factors[3] /= (1 << 28);

            factors[4] = (uint)((data[17])
                    + (data[18] << 8)
                    + (data[19] << 16)
                    + (data[20] << 24));
            factors[4] /= (1 << 28);
			return factors;
		}
		#endregion

		#region DisableMeasurement()
		/// <summary>
		/// Abort ends the endless polling loop, and the flag check avoids aborting a thread that
		/// was never started; Power is then freed so Close may release the device.
		/// </summary>
		public void DisableMeasurement()
		{
			if(measurementenabled) MeasurementThread.Abort();
			measurementenabled = false;
            status[(int)Mode.Power] = CableModeStatus.Available;
			Close();
		}
		#endregion

		public bool isMeasurementCapable()
		{
			return true;
		}
		public bool isPowerLimitCapable()
		{
			return true;
		}
		/// <summary>
		/// In mA; these are the only values SetPowerLimit maps to distinct codes.
		/// </summary>
		public int[] GetPowerLimits()
		{
			return new int[3]{450, 700, 950};
		}
		/// <summary>
		/// 450, 700 and 950 mA map to codes 0, 1 and 2, and any other value sends code 0. The code
		/// goes in the low byte of wValue with 1 in the high byte, so 700 mA sends 0x101.
		/// </summary>
		public void SetPowerLimit(int mA)
		{
			byte b = 0;
			if(mA == 450) b = 0;
			if(mA == 700) b = 1;
			if(mA == 950) b = 2;
            ZalteFenTransfer theZalteFenTransfer = new ZalteFenTransfer();
            theZalteFenTransfer.EndpointAddress = 0x00;
            theZalteFenTransfer.SetupPacket.Direction = USBTransferDirection.Out;
            theZalteFenTransfer.SetupPacket.RequestType = USBRequestType.Vendor;
            theZalteFenTransfer.SetupPacket.Recipient = ZalteFen.Recipient.Device;
            theZalteFenTransfer.SetupPacket.bRequest = 0x02;
            theZalteFenTransfer.SetupPacket.wValue = (ushort)(256+b);
            theZalteFenTransfer.SetupPacket.wIndex = 0;
            controlEndpoint.TransferData(   null,
                                            0,
                                            0,
                                            theZalteFenTransfer, 
                                            500);
		}
		/// <summary>
		/// Reads the code with wValue 256 (high byte 1, low byte 0) and maps 0, 1 and 2 back to mA;
		/// any other reply returns 0.
		/// </summary>
		public int GetPowerLimit()
		{
			byte[] data = new byte[1];
            ZalteFenTransfer theZalteFenTransfer = new ZalteFenTransfer();
            theZalteFenTransfer.EndpointAddress = 0x00;
            theZalteFenTransfer.SetupPacket.Direction = USBTransferDirection.In;
            theZalteFenTransfer.SetupPacket.RequestType = USBRequestType.Vendor;
            theZalteFenTransfer.SetupPacket.Recipient = ZalteFen.Recipient.Device;
            theZalteFenTransfer.SetupPacket.bRequest = 0x02;
            theZalteFenTransfer.SetupPacket.wValue = 256;
            theZalteFenTransfer.SetupPacket.wIndex = 0;
            controlEndpoint.TransferData(   data,
                                            0,
                                            1,
                                            theZalteFenTransfer, 
                                            500);
			if (data[0] == 0) return 450; else
			if (data[0] == 1) return 700; else
			if (data[0] == 2) return 950;
			return 0;
		}

		public event MeasurementDoneDelegate MeasurementDone;
		public event AlertDelegate Alert;
		public event PowerChangedDelegate PowerChanged;
		/// <summary>
		/// Returns a one-element array whose entry is left at its default.
		/// </summary>
		public PowerLine[] GetPrimaryPowerLines()
		{
			PowerLine[] powerline = new PowerLine[1];
			return powerline;
		}
		#endregion

		#region Internal methods
		//// low level  /////
		internal void EnableSerial()
		{
            // Endpoint 3 is bulk OUT and 0x84 is endpoint 4 with the USB IN bit set; both are
            // reset before the link is configured, and the device must already be open.
            EP3 = theUsbDevice[(byte)3, USBEndpointDirection.Out ] as ZalteFenBulkEndpoint;
            EP4 = theUsbDevice[(byte)0x84, USBEndpointDirection.In] as ZalteFenBulkEndpoint;
            EP3.Reset();
            EP4.Reset();
			byte[] data = new byte[1];
			double clkFreq = 10.0;
			int prescaler = 1, periodRegValue = 1;
			// The serial clock is fixed at 10.0 with divisor 4. The x1 prescaler would need a
			// period of 399999, which is over 0xffff, so x8 wins with period 49999; 16e6/8/50000/4
			// is exactly 10, and the search stops there.
			CalculateCLKFreq(ref clkFreq, ref prescaler, ref periodRegValue, 4.0);
            ZalteFenTransfer theZalteFenTransfer = new ZalteFenTransfer();
            theZalteFenTransfer.EndpointAddress = 0x00;
            theZalteFenTransfer.SetupPacket.Direction = USBTransferDirection.In;
            theZalteFenTransfer.SetupPacket.RequestType = USBRequestType.Vendor;
            theZalteFenTransfer.SetupPacket.Recipient = ZalteFen.Recipient.Device;
            theZalteFenTransfer.SetupPacket.bRequest = 0x60;
            theZalteFenTransfer.SetupPacket.wValue = (ushort)periodRegValue;
            theZalteFenTransfer.SetupPacket.wIndex = (ushort)prescaler;
            controlEndpoint.TransferData(   data,
                                            0,
                                            1,
                                            theZalteFenTransfer, 
                                            500);
			// Request 0x60 answers with one byte; zero means the device refused, and in that case
			// request 0x62 is never sent.
			if (data[0] == 0)
			{
				throw new Exception("Error opening Serial I/O.");
			}
            theZalteFenTransfer = new ZalteFenTransfer();
            theZalteFenTransfer.EndpointAddress = 0x00;
            theZalteFenTransfer.SetupPacket.Direction = USBTransferDirection.Out;
            theZalteFenTransfer.SetupPacket.RequestType = USBRequestType.Vendor;
            theZalteFenTransfer.SetupPacket.Recipient = ZalteFen.Recipient.Device;
            theZalteFenTransfer.SetupPacket.bRequest = 0x62;
            theZalteFenTransfer.SetupPacket.wValue = 0;
            theZalteFenTransfer.SetupPacket.wIndex = 0;
            controlEndpoint.TransferData(   null,
                                            0,
                                            0,
                                            theZalteFenTransfer, 
                                            500);
            return;
		}
		/// <summary>
		/// Begin and Wait are split so that the caller can start a write and a read before blocking
		/// on either.
		/// </summary>
		internal ZalteFenTransfer BeginWriteTransfer(byte[] dataout)
		{
            ZalteFenTransfer theZalteFenTransfer = new ZalteFenTransfer();
            theZalteFenTransfer.EndpointAddress = 0x03;
            EP3.BeginTransfer(dataout, 0, dataout.Length, theZalteFenTransfer);
			return theZalteFenTransfer;
		}

		/// <summary>
		/// Blocks with no timeout until the transfer's completion event fires, then finishes the
		/// transfer on EP3 and returns the number of bytes actually moved.
		/// </summary>
		internal UInt32 WaitForWriteTransfer(byte[] dataout, ZalteFenTransfer wrTransfer)
		{
            System.Threading.WaitHandle[] theWaitHandles = new System.Threading.WaitHandle[1];
            theWaitHandles[0] = wrTransfer.CompletionEvent;

            System.Threading.WaitHandle.WaitAny(theWaitHandles);

            EP3.FinishTransfer(wrTransfer);

            return (UInt32)(wrTransfer.TransferredBytes);
		}

		internal ZalteFenTransfer BeginReadTransfer(byte[] datain)
		{
            ZalteFenTransfer theZalteFenTransfer = new ZalteFenTransfer();
            theZalteFenTransfer.EndpointAddress = 0x84;
            EP4.BeginTransfer(datain, 0, datain.Length, theZalteFenTransfer);
            return theZalteFenTransfer;
		}

		/// <summary>
		/// Same as the write side, on EP4.
		/// </summary>
		internal UInt32 WaitForReadTransfer(byte[] datain, ZalteFenTransfer rdTransfer)
		{
            System.Threading.WaitHandle[] theWaitHandles = new System.Threading.WaitHandle[1];
            theWaitHandles[0] = rdTransfer.CompletionEvent;

            System.Threading.WaitHandle.WaitAny(theWaitHandles);

            EP4.FinishTransfer(rdTransfer);


            return (UInt32)(rdTransfer.TransferredBytes);
		}

		/// <summary>
		/// The local status is the USB status word, not the mode array. Divisor 4 matches
		/// EnableSerial, and the 1-based prescaler index (1 to 5) fits the three-bit mask; a
		/// nonzero USBDStatus throws.
		/// </summary>
		internal void setCLKFreq(double clkFreq)
		{
			UInt32 status;
			int prescaler = 1, periodRegValue = 1;
			CalculateCLKFreq(ref clkFreq, ref prescaler, ref periodRegValue, 4.0);
            ZalteFenTransfer theZalteFenTransfer = new ZalteFenTransfer();
            theZalteFenTransfer.EndpointAddress = 0x00;
            theZalteFenTransfer.SetupPacket.Direction = USBTransferDirection.Out;
            theZalteFenTransfer.SetupPacket.RequestType = USBRequestType.Vendor;
            theZalteFenTransfer.SetupPacket.Recipient = ZalteFen.Recipient.Device;
            theZalteFenTransfer.SetupPacket.bRequest = 0x63;
            theZalteFenTransfer.SetupPacket.wValue = (ushort)periodRegValue;
            theZalteFenTransfer.SetupPacket.wIndex = (ushort)(prescaler & 0x07);
            controlEndpoint.TransferData(   null,
                                            0,
                                            0,
                                            theZalteFenTransfer, 
                                            500);
            status = theZalteFenTransfer.USBDStatus;
			if (status != 0)
			{
				throw new Exception("Error setting clock frequency.");
			}
			return;
		}

		/// <summary>
		/// Searches the five prescalers of a 16e6 base for the period that gives the frequency
		/// nearest clkFreq, then overwrites clkFreq with the achieved value. prescalerValue is the
		/// 1-based index of the chosen prescaler. For 10 Hz with divisor 2: x1 needs 799999 and x8
		/// needs 99999, both over 0xffff; x64 gives 12499 and exactly 10 Hz, so it is kept and the
		/// loop stops.
		/// </summary>
		private void CalculateCLKFreq(ref double clkFreq, ref int prescalerValue, ref int periodRegValue, double divisor)
		{
			double XCK = 16e6;
			double[] prescaler = new double[5]{1.0, 8.0, 64.0, 256.0, 1024.0};

			double freqDiff = 0.0;
			// Because the best difference starts at clkFreq itself, a candidate is kept only if it
			// is nearer than that. If none qualifies, the defaults of 1 and 1 stay and clkFreq
			// becomes 16e6/2/divisor.
			double oldfreqDiff = clkFreq;

			prescalerValue = 1;
			periodRegValue = 1;

			for (int i = 0; i < prescaler.Length; i++)
			{
				int presc = i + 1;
				// The int cast rounds TOP down, so the achieved frequency is at or above the
				// request; values outside 0..0xffff are skipped, because wValue carries only 16
				// bits.
				int TOP = (int)((XCK / prescaler[i] / clkFreq / divisor) - 1);				
				if ((TOP >= 0) && (TOP <= 0xffff))
				{
					freqDiff = Math.Abs(clkFreq - XCK / prescaler[i] / (TOP + 1) / divisor);

					if (freqDiff < oldfreqDiff)
					{
						prescalerValue = presc;
						periodRegValue = TOP;
						oldfreqDiff = freqDiff;
					}
					if ((int)freqDiff == 0) break; // if the difference is lower than the precision the values are optimal
				}
			}
			clkFreq = XCK / prescaler[prescalerValue-1] / (periodRegValue + 1) / divisor;
		}

		/// <summary>
		/// Bit 0x01 selects writing on the rising edge and 0x02 reading on it; the device must
		/// report USB status zero and also reply with a nonzero byte, otherwise this throws.
		/// </summary>
		internal void setEdges(bool WriteOnRising, bool ReadOnRising)
		{
			UInt32 status;
			byte[] data = new byte[1];
			UInt16 wValue = 0;
			if (WriteOnRising) wValue |= 0x01;
			if (ReadOnRising) wValue |= 0x02;
            ZalteFenTransfer theZalteFenTransfer = new ZalteFenTransfer();
            theZalteFenTransfer.EndpointAddress = 0x00;
            theZalteFenTransfer.SetupPacket.Direction = USBTransferDirection.In;
            theZalteFenTransfer.SetupPacket.RequestType = USBRequestType.Vendor;
            theZalteFenTransfer.SetupPacket.Recipient = ZalteFen.Recipient.Device;
            theZalteFenTransfer.SetupPacket.bRequest = 0x46;
            theZalteFenTransfer.SetupPacket.wValue = wValue;
            theZalteFenTransfer.SetupPacket.wIndex = 0;
            controlEndpoint.TransferData(   data,
                                            0,
                                            1,
                                            theZalteFenTransfer, 
                                            500);
            status = theZalteFenTransfer.USBDStatus;
			if (status != 0 || data[0] == 0)
			{
				throw new Exception("Error setting write edge.");
			}
		}

		/// <summary>
		/// Bit 0x40 requests a high inactive clock level; success needs the same two conditions as
		/// setEdges.
		/// </summary>
		internal void setClkInactive(bool high)
		{
			UInt32 status;
			byte[] data = new byte[1];
			UInt16 wValue = 0;
			if (high) wValue |= 0x40;
            ZalteFenTransfer theZalteFenTransfer = new ZalteFenTransfer();
            theZalteFenTransfer.EndpointAddress = 0x00;
            theZalteFenTransfer.SetupPacket.Direction = USBTransferDirection.In;
            theZalteFenTransfer.SetupPacket.RequestType = USBRequestType.Vendor;
            theZalteFenTransfer.SetupPacket.Recipient = ZalteFen.Recipient.Device;
            theZalteFenTransfer.SetupPacket.bRequest = 0x44;
            theZalteFenTransfer.SetupPacket.wValue = wValue;
            theZalteFenTransfer.SetupPacket.wIndex = 0;
            controlEndpoint.TransferData(   data,
                                            0,
                                            1,
                                            theZalteFenTransfer, 
                                            500);
            status = theZalteFenTransfer.USBDStatus;
			if (status != 0 || data[0] == 0)
			{
				throw new Exception("Error setting clock active level.");
			}
		}
		/// <summary>
		/// DO maps to bit 0x08 and RST to bit 0x10 in request 0x45 with wIndex 0; GetBit reuses
		/// request 0x45 with wIndex 1 to read instead.
		/// </summary>
		internal void SetBits(bool DO, bool RST)
		{
			UInt32 status;
            byte[] data = new byte[1];
            UInt16 wValue = 0;
            if (DO) wValue |= 0x08;
            if (RST) wValue |= 0x10;
            ZalteFenTransfer theZalteFenTransfer = new ZalteFenTransfer();
            theZalteFenTransfer.EndpointAddress = 0x00;
            theZalteFenTransfer.SetupPacket.Direction = USBTransferDirection.In;
            theZalteFenTransfer.SetupPacket.RequestType = USBRequestType.Vendor;
            theZalteFenTransfer.SetupPacket.Recipient = ZalteFen.Recipient.Device;
            theZalteFenTransfer.SetupPacket.bRequest = 0x45;
            theZalteFenTransfer.SetupPacket.wValue = wValue;
            theZalteFenTransfer.SetupPacket.wIndex = 0;
            controlEndpoint.TransferData(   data,
                                            0,
                                            1,
                                            theZalteFenTransfer, 
                                            500);
            status = theZalteFenTransfer.USBDStatus;
			if (status != 0 || data[0]==0)
			{
				throw new Exception("Error setting output lines.");
			}
		}
		/// <summary>
		/// Reads one byte with request 0x45 and wIndex 1 and reports bit 0x04; only the USB status
		/// is checked here, not the reply value.
		/// </summary>
		internal bool GetBit()
		{
		UInt32 status;
		byte[] data = new byte[1];
		UInt16 wIndex = 1;
        ZalteFenTransfer theZalteFenTransfer = new ZalteFenTransfer();
        theZalteFenTransfer.EndpointAddress = 0x00;
        theZalteFenTransfer.SetupPacket.Direction = USBTransferDirection.In;
        theZalteFenTransfer.SetupPacket.RequestType = USBRequestType.Vendor;
        theZalteFenTransfer.SetupPacket.Recipient = ZalteFen.Recipient.Device;
        theZalteFenTransfer.SetupPacket.bRequest = 0x45;
        theZalteFenTransfer.SetupPacket.wValue = 0;
        theZalteFenTransfer.SetupPacket.wIndex = wIndex;
        controlEndpoint.TransferData(   data,
                                        0,
                                        1,
                                        theZalteFenTransfer, 
                                        500);
        status = theZalteFenTransfer.USBDStatus;
			if (status != 0)
			{
				throw new Exception("Error setting output lines.");
			}
			if ((data[0] & 0x04) == 0x04) return true;
			else return false;
		}
		/// <summary>
		/// Request 0x02 with the state byte as the low byte of wValue (high byte 0) and the delay
		/// in wIndex.
		/// </summary>
		internal void PowerOn(byte val, UInt16 delay)
		{
            ZalteFenTransfer theZalteFenTransfer = new ZalteFenTransfer();
            theZalteFenTransfer.EndpointAddress = 0x00;
            theZalteFenTransfer.SetupPacket.Direction = USBTransferDirection.Out;
            theZalteFenTransfer.SetupPacket.RequestType = USBRequestType.Vendor;
            theZalteFenTransfer.SetupPacket.Recipient = ZalteFen.Recipient.Device;
            theZalteFenTransfer.SetupPacket.bRequest = 0x02;
            theZalteFenTransfer.SetupPacket.wValue = (ushort)(val & 0xff);
            theZalteFenTransfer.SetupPacket.wIndex = delay;
            controlEndpoint.TransferData(   null,
                                            0,
                                            0,
                                            theZalteFenTransfer, 
                                            500);
		}

		/// <summary>
		/// Request 0x01 returns the 12-byte block: five 16-bit little-endian readings in bytes 0 to
		/// 9 and status flags in byte 10, as read by QueryPower and the measurement thread.
		/// </summary>
		internal byte[] Measure()
		{
			byte[] data = new byte[12];
            ZalteFenTransfer theZalteFenTransfer = new ZalteFenTransfer();
            theZalteFenTransfer.EndpointAddress = 0x00;
            theZalteFenTransfer.SetupPacket.Direction = USBTransferDirection.In;
            theZalteFenTransfer.SetupPacket.RequestType = USBRequestType.Vendor;
            theZalteFenTransfer.SetupPacket.Recipient = ZalteFen.Recipient.Device;
            theZalteFenTransfer.SetupPacket.bRequest = 0x01;
            theZalteFenTransfer.SetupPacket.wValue = 0;
            theZalteFenTransfer.SetupPacket.wIndex = 0;
            controlEndpoint.TransferData(   data,
                                            0,
                                            data.Length,
                                            theZalteFenTransfer, 
                                            500);
            return data;
		}

		/// <summary>
		/// Errors are swallowed, so the serial close path still reaches Close and the status event
		/// even if this request fails.
		/// </summary>
		internal void DisableSerial()
		{
			try
			{
                ZalteFenTransfer theZalteFenTransfer = new ZalteFenTransfer();
                theZalteFenTransfer.EndpointAddress = 0x00;
                theZalteFenTransfer.SetupPacket.Direction = USBTransferDirection.Out;
                theZalteFenTransfer.SetupPacket.RequestType = USBRequestType.Vendor;
                theZalteFenTransfer.SetupPacket.Recipient = ZalteFen.Recipient.Device;
                theZalteFenTransfer.SetupPacket.bRequest = 0x61;
                theZalteFenTransfer.SetupPacket.wValue = 0;
                theZalteFenTransfer.SetupPacket.wIndex = 0;
                controlEndpoint.TransferData(   null,
                                                0,
                                                0,
                                                theZalteFenTransfer, 
                                                500);
			}
			catch (Exception)
			{
			}
		}
		#endregion
		#region Measurement Thread
		/// <summary>
		/// Loops until DisableMeasurement aborts it, polling every 250 ms; MeasurementDone and
		/// Alert handlers run on this thread, not on the caller's.
		/// </summary>
		private void MeasurementThreadProc()
		{
			while(true)
			{
				MeasurementResult[] results = new MeasurementResult[5];
				for (int n = 0; n < 5; n++) results[n] = new MeasurementResult();
				UInt16 RawValue = 0;

				byte[] data = Measure();

				// Each reading is bytes n and n+1 little-endian, masked with 0x3fe to keep bits 1
				// to 9; for example, 0x34 0x02 gives 0x234, which is 564. The three voltages share
				// one scale constant, differ in their channel multiplier, and are then corrected
				// by their factor.
				RawValue = (UInt16)((data[0] + (data[1] << 8)) & 0x3fe);
				results[0].Name = "vccOut";
				results[0].Value = 0.0025024437927663734 * RawValue * 3.0 * CFData[0];

				RawValue = (UInt16)((data[2] + (data[3] << 8)) & 0x3fe);
				results[1].Name = "vccJtag";
				results[1].Value = 0.0025024437927663734 * RawValue * 5.0 * CFData[1];
				
				RawValue = (UInt16)((data[4] + (data[5] << 8)) & 0x3fe);
				results[2].Name = "vccIo";
				results[2].Value = 0.0025024437927663734 * RawValue * 5.0 * CFData[2];

				// This channel masks with 0x3fc, dropping bits 0 and 1, and a set bit 0x200 reads
				// as zero. For bytes 0x10 0x01 the raw value is 272, and 0.005 x 272 / 200 / 0.2 x
				// 1000 = 34 before correction, inside the 0 to 60 range.
				RawValue = (UInt16)((data[6] + (data[7] << 8)) & 0x3fC);
				if ((RawValue & 0x200) != 0) RawValue = 0;
				results[3].Name = "iOut_200";
				results[3].Value = 0.005 * RawValue / (1.0 * 200) / 0.2 * 1000.0 * CFData[3];
				results[3].Min = 0.0;
				results[3].Max = 60.0;

				// Divides by 10 instead of 200, so the same raw value reads twenty times higher;
				// its range is 0 to 1000.
				RawValue = (UInt16)((data[8] + (data[9] << 8)) & 0x3fe);
				if ((RawValue & 0x200) != 0) RawValue = 0;
				results[4].Name = "iOut_10";
				results[4].Value = 0.005 * RawValue / (1.0 * 10) / 0.2 * 1000.0 * CFData[4];
				results[4].Min = 0.0;
				results[4].Max = 1000.0;
				// Bits 0x2 and 0x4 of byte 10 raise overcurrent and overtemperature, both in one
				// cycle if both are set; with neither set, Alert(none) fires on every cycle.
				if (Alert != null)
				{
					if ((data[10] & 0x6) > 0)
					{
						if((data[10] & 0x2) > 0) Alert(AlertType.overcurrent);
						if((data[10] & 0x4) > 0) Alert(AlertType.overtemperature);
					}
					else Alert(AlertType.none);
				}
				if (MeasurementDone != null) MeasurementDone(results);
				System.Threading.Thread.Sleep(250);
			}
		}
		#endregion
		#region ControlInterface Member
		/// <summary>
		/// Allowed only while Control is Available or Running, so an active serial link or first
		/// USRT cable, which mark Control Busy, blocks it. ON claims Control and blocks SPI and the
		/// first cable, and announces this before the request is sent.
		/// </summary>
		public void SetCLK(CLKState stat)
		{
			if((status[(int)Mode.Control] != CableModeStatus.Available) && (status[(int)Mode.Control] != CableModeStatus.Running))
				throw new ApplicationException("Device unavailable!");
            Open();
			if(stat == CLKState.ON)
			{
				status[(int)Mode.Control] = CableModeStatus.Running;
				status[(int)Mode.SPI] = CableModeStatus.Busy;
				status[(int)Mode.USRT_Cable1] = CableModeStatus.Busy;
				if(StatusChange != null && !SuppressChange) StatusChange();

				int prescaler = 1, periodRegValue = 1;
				// Uses divisor 2 and replaces clkfreq with the achieved frequency. Request 0x04
				// carries the period in wValue and the prescaler index in the high byte of wIndex;
				// a low byte of 0 switches on, 1 switches off and 2 reads, as in the OFF branch
				// and GetCLK.
				CalculateCLKFreq(ref clkfreq, ref prescaler, ref periodRegValue, 2.0);
				Byte[] buf = new byte[1];
                ZalteFenTransfer theZalteFenTransfer = new ZalteFenTransfer();
                theZalteFenTransfer.EndpointAddress = 0x00;
                theZalteFenTransfer.SetupPacket.Direction = USBTransferDirection.In;
                theZalteFenTransfer.SetupPacket.RequestType = USBRequestType.Vendor;
                theZalteFenTransfer.SetupPacket.Recipient = ZalteFen.Recipient.Device;
                theZalteFenTransfer.SetupPacket.bRequest = 0x04;
                theZalteFenTransfer.SetupPacket.wValue = (ushort)(periodRegValue);
                theZalteFenTransfer.SetupPacket.wIndex = (ushort)((prescaler << 8));
                controlEndpoint.TransferData(   buf,
                                                0,
                                                1,
                                                theZalteFenTransfer, 
                                                500);
			}
			else if(stat == CLKState.OFF)
			{
                byte[] buf = new byte[1];
                ZalteFenTransfer theZalteFenTransfer = new ZalteFenTransfer();
                theZalteFenTransfer.EndpointAddress = 0x00;
                theZalteFenTransfer.SetupPacket.Direction = USBTransferDirection.In;
                theZalteFenTransfer.SetupPacket.RequestType = USBRequestType.Vendor;
                theZalteFenTransfer.SetupPacket.Recipient = ZalteFen.Recipient.Device;
                theZalteFenTransfer.SetupPacket.bRequest = 0x04;
                theZalteFenTransfer.SetupPacket.wValue = 0;
                theZalteFenTransfer.SetupPacket.wIndex = 1;
                controlEndpoint.TransferData(   buf,
                                                0,
                                                1,
                                                theZalteFenTransfer, 
                                                500);
                // when clock was disabled release the cables the second USRT cable does not hold
				status[(int)Mode.Control] = CableModeStatus.Available;
				if (status[(int)Mode.USRT_Cable2] != CableModeStatus.Running)
				{
					status[(int)Mode.SPI] = CableModeStatus.Available;
					status[(int)Mode.USRT_Cable1] = CableModeStatus.Available;
				}
			}
			// With the clock on, Control is Running, so Close keeps the device open; after OFF it
			// may close. A state other than ON or OFF sends nothing but still raises
			// StatusChanged.
			Close();
			if(StatusChange != null && !SuppressChange) StatusChange();
		}
		/// <summary>
		/// Request 0x05 with wIndex 1 for on and 0 for off; it claims no mode and raises
		/// ControlChanged rather than StatusChanged.
		/// </summary>
		public void SetRST(RSTState stat)
		{
			if((status[(int)Mode.Control] != CableModeStatus.Available) && (status[(int)Mode.Control] != CableModeStatus.Running))
				throw new ApplicationException("Device unavailable!");
			byte b = 0x00;
			if(stat == RSTState.ON) b |= 0x01;
		    Open();
			Byte[] buf = new byte[1];
            ZalteFenTransfer theZalteFenTransfer = new ZalteFenTransfer();
            theZalteFenTransfer.EndpointAddress = 0x00;
            theZalteFenTransfer.SetupPacket.Direction = USBTransferDirection.In;
            theZalteFenTransfer.SetupPacket.RequestType = USBRequestType.Vendor;
            theZalteFenTransfer.SetupPacket.Recipient = ZalteFen.Recipient.Device;
            theZalteFenTransfer.SetupPacket.bRequest = 0x05;
            theZalteFenTransfer.SetupPacket.wValue = 0;
            theZalteFenTransfer.SetupPacket.wIndex = (ushort)b;
            controlEndpoint.TransferData(   buf,
                                            0,
                                            1,
                                            theZalteFenTransfer, 
                                            500);
			Close();
			if(ControlChange != null) ControlChange();
		}
		/// <summary>
		/// Returns Undefined without touching the device while another mode holds Control Busy.
		/// Otherwise request 0x04 with wIndex 2 reads one byte, and any nonzero value means the
		/// clock is on.
		/// </summary>
		public CLKState GetCLK()
		{
			if((status[(int)Mode.Control] != CableModeStatus.Available) && (status[(int)Mode.Control] != CableModeStatus.Running))
                return CLKState.Undefined;
		    Open();
			byte[] b = new byte[4];
            ZalteFenTransfer theZalteFenTransfer = new ZalteFenTransfer();
            theZalteFenTransfer.EndpointAddress = 0x00;
            theZalteFenTransfer.SetupPacket.Direction = USBTransferDirection.In;
            theZalteFenTransfer.SetupPacket.RequestType = USBRequestType.Vendor;
            theZalteFenTransfer.SetupPacket.Recipient = ZalteFen.Recipient.Device;
            theZalteFenTransfer.SetupPacket.bRequest = 0x04;
            theZalteFenTransfer.SetupPacket.wValue = 0;
            theZalteFenTransfer.SetupPacket.wIndex = 2;
            controlEndpoint.TransferData(   b,
                                            0,
                                            1,
                                            theZalteFenTransfer, 
                                            500);
			Close();
			if(b[0] > 0) return CLKState.ON;
			return CLKState.OFF;
		}
		/// <summary>
		/// Same pattern as GetCLK using request 0x05; a nonzero reply means reset is on.
		/// </summary>
		public RSTState GetRST()
		{
			if((status[(int)Mode.Control] != CableModeStatus.Available) && (status[(int)Mode.Control] != CableModeStatus.Running))
                return RSTState.Undefined;
			Open();
			byte[] b = new byte[1];
            ZalteFenTransfer theZalteFenTransfer = new ZalteFenTransfer();
            theZalteFenTransfer.EndpointAddress = 0x00;
            theZalteFenTransfer.SetupPacket.Direction = USBTransferDirection.In;
            theZalteFenTransfer.SetupPacket.RequestType = USBRequestType.Vendor;
            theZalteFenTransfer.SetupPacket.Recipient = ZalteFen.Recipient.Device;
            theZalteFenTransfer.SetupPacket.bRequest = 0x05;
            theZalteFenTransfer.SetupPacket.wValue = 0;
            theZalteFenTransfer.SetupPacket.wIndex = 2;
            controlEndpoint.TransferData(   b,
                                            0,
                                            1,
                                            theZalteFenTransfer, 
                                            500);
			Close();
			if(b[0] > 0) return RSTState.ON;
			return RSTState.OFF;
		}
		/// <summary>
		/// Clamps the request to 0.2 Hz to 8 MHz and stores the achieved frequency; at 8 MHz, x1
		/// gives TOP 0 and exactly 8 MHz. A running clock is restarted with OFF then ON so the
		/// device gets the new divider, which raises StatusChanged twice; a stopped clock keeps the
		/// value for the next SetCLK(ON).
		/// </summary>
		public void SetCLKFreq(double freq) // freq in Hz
		{
			if(freq < 0.2) freq = 0.2;
			if(freq > 8000000) freq = 8000000;
			clkfreq = freq;
			int prescaler = 1, periodRegValue = 1;
			CalculateCLKFreq(ref clkfreq, ref prescaler, ref periodRegValue, 2.0);

			if((status[(int)Mode.Control] == CableModeStatus.Available) || (status[(int)Mode.Control] == CableModeStatus.Running))
			{
				if(GetCLK() == CLKState.ON)
				{
					SetCLK(CLKState.OFF);
					SetCLK(CLKState.ON);
				}
			}
			if(ControlChange != null) ControlChange();
		}
		public double GetCLKFreq() // freq in Hz
		{
			return clkfreq;
		}

        /// <summary>
        /// Only calls Close and changes no status, so a running clock still keeps the device open.
        /// </summary>
        public void CloseControlInterface()
        {
            Close();
        }
        #endregion
        #endregion
    }
}
