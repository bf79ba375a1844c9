using System;
using CableInterface.Cable;
using CableInterface.Control;
using CableInterface.JTAG;
using CableInterface.Power;
using CableInterface.Serial;
using CableInterface.UxRT;
using DeviceDatabase;
using Utils.PnPMessage;

namespace FTDI
{
    /// <summary>
    /// One dual-channel FTDI cable. Channel A (serial + "A") carries JTAG over MPSSE, channel B
    /// (serial + "B") the bit-bang serial IO, so the two modes can run at the same time. Power,
    /// clock/reset control and UART/USRT are not available on this cable.
    /// </summary>
    public class FTDICable : Cable
    {
        #region Properties
        internal string description;
        internal string serial;
        private CableModeStatus[] status;
        private FTDIDevice jtagDevice;
        private FTDIDevice serialDevice;
        #endregion

        #region Delegates and related members
        public event ChangedDelegate StatusChanged;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="description">Description of the driver nodes without the A/B suffix.</param>
        /// <param name="serial">Serial number of the driver nodes without the A/B suffix.</param>
        /// <param name="thePnpMsgHandler">The manager's plug and play handler. Not needed here: the
        /// manager rescans the driver list on every plug and play event.</param>
        public FTDICable(string description, string serial, PnPMessageHandler thePnpMsgHandler)
        {
            this.description = description;
            this.serial = serial;
            jtagDevice = new FTDIDevice(serial + "A");
            serialDevice = new FTDIDevice(serial + "B");
            serialDevice.Closed += new ClosedDelegate(serialDevice_Closed);
            // setup initial cable status
            status = new CableModeStatus[7];
            status[(int)Mode.SPI] = CableModeStatus.Available;
            status[(int)Mode.JTAG] = CableModeStatus.Available;
            status[(int)Mode.USRT_Cable1] = CableModeStatus.Unavailable;
            status[(int)Mode.USRT_Cable2] = CableModeStatus.Unavailable;
            status[(int)Mode.TeltarexBlock] = CableModeStatus.Unavailable;
            status[(int)Mode.Power] = CableModeStatus.Unavailable;
            status[(int)Mode.Control] = CableModeStatus.Unavailable;
        }
        #endregion

        #region Query Information
        public string getDescription()
        {
            return description;
        }
        public string getSerialNumber()
        {
            return serial;
        }
        public CableModeStatus[] getCableStatus()
        {
            return status;
        }
        #endregion

        #region Query Interfaces
        /// <summary>
        /// Opens channel B in synchronous bit-bang mode (one read byte for each written byte) and
        /// hands it out. Closing the device makes the mode available again.
        /// </summary>
        public SerialInterface getSerialInterface()
        {
            if (status[(int)Mode.SPI] != CableModeStatus.Available)
                throw new ApplicationException("Device unavailable!");
            serialDevice.openDevice();
            serialDevice.setBitMode(0x0d, (byte)FT_BitMode.SyncBitBang); // CLK, RST, DO out; DI in; synchronous bit-bang
            status[(int)Mode.SPI] = CableModeStatus.Running;
            if (StatusChanged != null) StatusChanged();
            return serialDevice;
        }
        private void serialDevice_Closed()
        {
            status[(int)Mode.SPI] = CableModeStatus.Available;
            if (StatusChanged != null) StatusChanged();
        }

        /// <summary>
        /// Hands out JTAG over channel A. FTDI_JTAG.Open opens the device; ShutDown (the Finished
        /// event) makes the mode available again.
        /// </summary>
        public IJTAG getJtagInterface(JTAGDeviceDatabase devDB)
        {
            if (status[(int)Mode.JTAG] != CableModeStatus.Available)
                throw new ApplicationException("Device unavailable!");
            FTDI_JTAG jtagInterface = new FTDI_JTAG(jtagDevice);
            jtagInterface.DeviceDatabase = devDB;
            jtagInterface.Finished += new FinishedDelegate(jtagInterface_Finished);
            status[(int)Mode.JTAG] = CableModeStatus.Running;
            if (StatusChanged != null) StatusChanged();
            return jtagInterface;
        }
        private void jtagInterface_Finished()
        {
            status[(int)Mode.JTAG] = CableModeStatus.Available;
            if (StatusChanged != null) StatusChanged();
        }

        public PowerInterface getPowerInterface()
        {
            return null;
        }
        public UxRTInterface getUxRTInterface()
        {
            return null;
        }
        public ControlInterface getControlInterface()
        {
            return null;
        }
        #endregion
    }
}
