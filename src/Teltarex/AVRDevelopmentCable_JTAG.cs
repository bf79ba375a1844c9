using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Collections.Generic;

using ZalteFen;
using DeviceDatabase;
using CableInterface.JTAG;

namespace Teltarex
{
    #region PUBLIC_CLASSES
    /// <summary>
    /// Provides support for accessing the JTAG system for Teltarex AVR microcontrollers using the
    /// AVR Development Cable J interface.
    /// </summary>
    public class AVRDevelopmentCable_JTAG : IJTAG, IDisposable
    {
        #region PUBLIC_EVENTS
        /// <summary>
        /// Event to be raised when the cable has performed some action.
        /// </summary>
        public event FinishedDelegate Finished;
        #endregion

        #region PUBLIC_PROPERTIES
        /// <summary>
        /// Sets the JTAG instruction set database object.
        /// </summary>
        public JTAGDeviceDatabase DeviceDatabase
        {
            set
            {
                if (isDisposed != 0)
                {
                    throw new ObjectDisposedException(this.ToString());
                }
                if (isOpened)
                {
                    throw new InvalidOperationException("JTAG chain is opened.");
                }
                if (value == null)
                {
                    throw new ArgumentNullException();
                }

                deviceDatabase = value;
            }
        }

        /// <summary>
        /// Gets or sets the flag that indicates whether the JTAG chain is to be identified upon <see cref="Open"/>. 
        /// The flag cannot be changed when the JTAG chain is opened.
        /// </summary>
        public bool DetectJTAGChain
        {
            get
            {
                if (isDisposed != 0)
                {
                    throw new ObjectDisposedException(this.ToString());
                }

                return detectJTAGChain;
            }
            set
            {
                if (isDisposed != 0)
                {
                    throw new ObjectDisposedException(this.ToString());
                }
                if (isOpened)
                {
                    throw new InvalidOperationException("JTAG chain is opened.");
                }

                detectJTAGChain = value;
            }
        }

        /// <summary>
        /// Gets or sets the flag indicating whether TAP controller state transition is to be 
        /// performed before changing the contents of the instruction or data register.
        /// </summary>
        public bool StateTransitionBeforeShift
        {
            get
            {
                if (isDisposed != 0)
                {
                    throw new ObjectDisposedException(this.ToString());
                }

                return stateTransitionBeforeShift;
            }
            set
            {
                if (isDisposed != 0)
                {
                    throw new ObjectDisposedException(this.ToString());
                }
                if (isOpened)
                {
                    throw new InvalidOperationException("JTAG chain is opened.");
                }

                stateTransitionBeforeShift = value;
            }
        }
        /// <summary>
        /// Gets or sets the flag that indicates whether TAP controller state is to be changed to IRExitPauseState/DRExitPauseState
        /// after changing the contents of the instruction register / data register.
        /// </summary>
        public bool StateTransitionAfterShift
        {
            get
            {
                if (isDisposed != 0)
                {
                    throw new ObjectDisposedException(this.ToString());
                }

                return stateTransitionAfterShift;
            }
            set
            {
                if (isDisposed != 0)
                {
                    throw new ObjectDisposedException(this.ToString());
                }
                if (isOpened)
                {
                    throw new InvalidOperationException("JTAG chain is opened.");
                }
                
                stateTransitionAfterShift = value;
            }
        }

        /// <summary>
        /// Gets or sets the flag that indicates whether custom HDRs or TDRs / HIRs or TIRs are 
        /// to be used, when the JTAG chain is identified.
        /// </summary>
        public bool UseCustomHeadersAndTrailers
        {
            get
            {
                if (isDisposed != 0)
                {
                    throw new ObjectDisposedException(this.ToString());
                }

                return useCustomHeadersAndTrailers;
            }
            set
            {
                if (isDisposed != 0)
                {
                    throw new ObjectDisposedException(this.ToString());
                }

                useCustomHeadersAndTrailers = value;
            }
        }

        /// <summary>
        /// Gets or sets the flag that indicates whether the length of the instruction data to be loaded
        /// will be checked against the length of the instruction register for the device being programmed,
        /// when the JTAG chain is identified.
        /// </summary>
        public bool InstructionLengthCheck
        {
            get
            {
                if (isDisposed != 0)
                {
                    throw new ObjectDisposedException(this.ToString());
                }

                return instructionLengthCheck;
            }
            set
            {
                if (isDisposed != 0)
                {
                    throw new ObjectDisposedException(this.ToString());
                }

                instructionLengthCheck = value;
            }
        }

        /// <summary>
        /// Gets or sets the flag that indicates whether TAP controller state is to be 
        /// only to a stable states, when the JTAG chain is identified.
        /// </summary>
        public bool StableStateCheck
        {
            get
            {
                if (isDisposed != 0)
                {
                    throw new ObjectDisposedException(this.ToString());
                }

                return stableStateCheck;
            }
            set
            {
                if (isDisposed != 0)
                {
                    throw new ObjectDisposedException(this.ToString());
                }

                stableStateCheck = value;
            }
        }

        /// <summary>
        /// Gets or sets the TDO acquisition mode.
        /// </summary>
        public TDOMode TDOMode
        {
            get
            {
                if (isDisposed != 0)
                {
                    throw new ObjectDisposedException(this.ToString());
                }

                return tdoMode;
            }
            set
            {
                if (isDisposed != 0)
                {
                    throw new ObjectDisposedException(this.ToString());
                }

                tdoMode = value;
            }
        }

        /// <summary>
        /// Gets or sets the TCK frequency in Hz, at most one million (1000000 Hz), which is the maximum frequency
        /// the cable supports.
        /// </summary>
        public double TCKFrequency
        {
            get
            {
                if (isDisposed != 0)
                {
                    throw new ObjectDisposedException(this.ToString());
                }
                if (!isOpened)
                {
                    throw new InvalidOperationException("JTAG chain is not opened.");
                }

                return tckFrequency;
            }
            set
            {
                if (isDisposed != 0)
                {
                    throw new ObjectDisposedException(this.ToString());
                }
                if (!isOpened)
                {
                    throw new InvalidOperationException("JTAG chain is not opened.");
                }
                if (value <= 0)
                {
                    throw new ArgumentException("TCK frequency must be positive.");
                }

                tckFrequency = Math.Min(value, 1e6);
            }
        }

        /// <summary>
        /// Gets the current TAP controller state.
        /// </summary>
        public TAPControllerState CurrentState
        {
            get
            {
                if (isDisposed != 0)
                {
                    throw new ObjectDisposedException(this.ToString());
                }

                if (!isOpened)
                {
                    throw new InvalidOperationException("JTAG chain is not opened.");
                }

                return currentState;
            }
        }
        
        /// <summary>
        /// Gets or sets the TAP controller state to which Shift-IR state transitions to.
        /// A legal value is one of the following four states: Reset, Idle, IRPause or DRPause. 
        /// </summary>
        public TAPControllerState IREndState
        {
            get
            {
                if (isDisposed != 0)
                {
                    throw new ObjectDisposedException(this.ToString());
                }
                if (!isOpened)
                {
                    throw new InvalidOperationException("JTAG chain is not opened.");
                }

                return irEndState;
            }
            set
            {
                if (isDisposed != 0)
                {
                    throw new ObjectDisposedException(this.ToString());
                }
                if (!isOpened)
                {
                    throw new InvalidOperationException("JTAG chain is not opened.");
                }

                switch (value)
                {
                    case TAPControllerState.TestLogicReset:
                    case TAPControllerState.RunTestIdle:
                    case TAPControllerState.IRPause:
                    case TAPControllerState.DRPause:
                        irEndState = value;
                        break;
                    default:
                        throw new ArgumentException("Invalid end state.");
                }
            }
        }

        /// <summary>
        /// Gets or sets the TAP controller state to which Shift-DR state transitions to.
        /// A legal value is one of the following four states: Reset, Idle, IRPause or DRPause. 
        /// </summary>
        public TAPControllerState DREndState
        {
            get
            {
                if (isDisposed != 0)
                {
                    throw new ObjectDisposedException(this.ToString());
                }
                if (!isOpened)
                {
                    throw new InvalidOperationException("JTAG chain is not opened.");
                }

                return drEndState;
            }
            set
            {
                if (isDisposed != 0)
                {
                    throw new ObjectDisposedException(this.ToString());
                }
                if (!isOpened)
                {
                    throw new InvalidOperationException("JTAG chain is not opened.");
                }

                switch (value)
                {
                    case TAPControllerState.TestLogicReset:
                    case TAPControllerState.RunTestIdle:
                    case TAPControllerState.IRPause:
                    case TAPControllerState.DRPause:
                        drEndState = value;
                        break;
                    default:
                        throw new ArgumentException("Invalid end state.");
                }
            }
        }

        /// <summary>
        /// Gets whether the cable interface is opened or not.
        /// </summary>
        public bool IsOpened
        {
            get
            {
                if (isDisposed != 0)
                {
                    throw new ObjectDisposedException(this.ToString());
                }

                return isOpened;
            }
        }

        /// <summary>
        /// Gets or sets the timeout value.
        /// </summary>
        public int TimeOut
        {
            get
            {
                if (isDisposed != 0)
                {
                    throw new ObjectDisposedException(this.ToString());
                }

                return timeOut;
            }
            set
            {
                if (isDisposed != 0)
                {
                    throw new ObjectDisposedException(this.ToString());
                }
                if (value < Timeout.Infinite)
                {
                    throw new ArgumentOutOfRangeException("Invalit timeout value.");
                }

                timeOut = value;
            }
        }

        /// <summary>
        /// Gets or sets the value representing maximum number of devices the cable 
        /// can detect in the JTAG chain.
        /// </summary>
        public int MaxJTAGDeviceNumber
        {
            get
            {
                if (isDisposed != 0)
                {
                    throw new ObjectDisposedException(this.ToString());
                }

                return maxJTAGDeviceNumber;
            }
            set
            {
                if (isDisposed != 0)
                {
                    throw new ObjectDisposedException(this.ToString());
                }
                if (value <= 0)
                {
                    throw new ArgumentException("Number of devices must be positive.");
                }
                maxJTAGDeviceNumber = value;
            }
        }

        /// <summary>
        /// Gets the number of devices in the JTAG chain.
        /// </summary>
        public int DeviceCount
        {
            get
            {
                if (isDisposed != 0)
                {
                    throw new ObjectDisposedException(this.ToString());
                }
                if (!isOpened)
                {
                    throw new InvalidOperationException("JTAG chain is not opened.");
                }
                if (!detectJTAGChain)
                {
                    throw new InvalidOperationException("Devices in the JTAG chain are not identified.");
                }

                return deviceList.Count;
            }
        }

        /// <summary>
        /// Gets or sets the index for the device that will be technically accessed by the operation methods.
        /// </summary>
        public int SelectedDevice
        {
            get
            {
                if (isDisposed != 0)
                {
                    throw new ObjectDisposedException(this.ToString());
                }
                if (!isOpened)
                {
                    throw new InvalidOperationException("JTAG chain is not opened.");
                }
                if (!detectJTAGChain)
                {
                    throw new InvalidOperationException("JTAG chain detection is not enabled.");
                }

                return selectedDevice;
            }
            set
            {
                if (isDisposed != 0)
                {
                    throw new ObjectDisposedException(this.ToString());
                }
                if (!isOpened)
                {
                    throw new InvalidOperationException("JTAG chain is not opened.");
                }
                if (!detectJTAGChain)
                {
                    throw new InvalidOperationException("JTAG chain detection is not enabled.");
                }
                if (value < 0 || value >= deviceList.Count)
                {
                    throw new ArgumentException("Invalid device index.");
                }

                if (value != selectedDevice)
                {
                    // Changes the selected device and resets the TAP controller.
                    SelectJTAGDevice(value);
                    ResetTAPController();
                }
            }
        }

        /// <summary>
        /// Gets the data collected for the device currently selected.
        /// </summary>
        public JTAGDeviceData SelectedDeviceData
        {
            get
            {
                if (isDisposed != 0)
                {
                    throw new ObjectDisposedException(this.ToString());
                }
                if (!isOpened)
                {
                    throw new InvalidOperationException("JTAG chain is not opened.");
                }
                if (!detectJTAGChain)
                {
                    throw new InvalidOperationException("Devices in the JTAG chain are not identified.");
                }
                
                return selectedDeviceData;
            }
        }

        /// <summary>
        /// Get the data of the specified device.
        /// </summary>
        /// <param name="i">Device index of the queried device.</param>
        /// <returns>Device data for the queried device.</returns>
        public JTAGDeviceData this[int i]
        {
            get
            {
                if (isDisposed != 0)
                {
                    throw new ObjectDisposedException(this.ToString());
                }
                if (!isOpened)
                {
                    throw new InvalidOperationException("JTAG chain is not opened.");
                }
                if (!detectJTAGChain)
                {
                    throw new InvalidOperationException("Devices in the JTAG chain are not identified.");
                }
                if (i < 0 || i >= deviceList.Count)
                {
                    throw new IndexOutOfRangeException();
                }

                return deviceList[i];
            }
        }
        #endregion

        #region VARIABLES_AND_PROPERTIES
        // Instructions for using the JTAG interface specific to AVR development cable.
        enum JTAGFunction:int
        {
            ReadWrite = 1,   // Performs reading and writing simultaneously. 
            Verify = 2,      // Performs verifying.
        }

        private ZalteFenDevice usbDevice;                                  // USB device object of the cable.
        private JTAGDeviceDatabase deviceDatabase;                          // JTAG device database object.
        private TDOMode tdoMode;                                            // TDO acquisition mode.
        private TAPControllerState currentState;                            // Current TAP controller state.
        private bool isOpened;                                              // Flag that indicates whether the JTAG chain is opened.
        private int selectedDevice;                                         // Index of the device currently selected.
        private JTAGDeviceData selectedDeviceData;                          // Data of the device currently selected.
        private ZalteFenControlEndpoint ep0;                               // Control endpoint.
        private ZalteFenBulkEndpoint epOut;                                // Bulk OUT endpoint.
        private ZalteFenBulkEndpoint epIn;                                 // Bulk IN endpoint.
        private byte[] readData;                                            // Read buffer.
        private byte[] writeData;                                           // Write buffer.
        private int isDisposed;                                             // Non-zero when the object has been disposed of.

        // Header and trailer data calculated for the selected device.
        private int HIRLength;
        private byte[] HIRTdi;
        private byte[] HIRTdo;
        private byte[] HIRMask;
        private byte[] HIRSmask;
        private int HDRLength;
        private byte[] HDRTdi;
        private byte[] HDRTdo;
        private byte[] HDRMask;
        private byte[] HDRSmask;
        private int TIRLength;
        private byte[] TIRTdi;
        private byte[] TIRTdo;
        private byte[] TIRMask;
        private byte[] TIRSmask;
        private int TDRLength;
        private byte[] TDRTdi;
        private byte[] TDRTdo;
        private byte[] TDRMask;
        private byte[] TDRSmask;

        // Custom header and trailer data.
        private int customHIRLength;
        private byte[] customHIRTdi;
        private byte[] customHIRTdo;
        private byte[] customHIRMask;
        private byte[] customHIRSmask;
        private int customHDRLength;
        private byte[] customHDRTdi;
        private byte[] customHDRTdo;
        private byte[] customHDRMask;
        private byte[] customHDRSmask;
        private int customTIRLength;
        private byte[] customTIRTdi;
        private byte[] customTIRTdo;
        private byte[] customTIRMask;
        private byte[] customTIRSmask;
        private int customTDRLength;
        private byte[] customTDRTdi;
        private byte[] customTDRTdo;
        private byte[] customTDRMask;
        private byte[] customTDRSmask;
        private bool customHDRSet;
        private bool customHIRSet;
        private bool customTDRSet;
        private bool customTIRSet;

        // Precalculated cable-specific data for the TAP controller state transitions.
        private byte[] resetToDRShift;
        private byte[] resetToIRShift;
        private byte[] idleToDRShift;
        private byte[] idleToIRShift;
        private byte[] DRPauseToDRShift;
        private byte[] DRPauseToIRShift;
        private byte[] IRPauseToDRShift;
        private byte[] IRPauseToIRShift;
        private byte[] DRExit1ToReset;
        private byte[] DRExit1ToIdle;
        private byte[] DRExit1ToDRPause;
        private byte[] DRExit1ToIRPause;
        private byte[] IRExit1ToReset;
        private byte[] IRExit1ToIdle;
        private byte[] IRExit1ToDRPause;
        private byte[] IRExit1ToIRPause;
       
        private bool detectJTAGChain = true;                                // Flag that indicates whether the JTAG chain is to be identified
                                                                            // upon opening.
        private bool stateTransitionBeforeShift = true;                     // Flag that indicates whether the TAP controller state is to be 
                                                                            // changed to ShiftIR/ShiftDR state in ScanIR / ScanDR method.
        private bool stateTransitionAfterShift = true;                      // Flag that indicates whether the TAP controller state is to be 
                                                                            // changed to IRExitPause/DRExitPause state in ScanIR / ScanDR method.
        private bool useCustomHeadersAndTrailers = false;                   // Flag that indicates whether the custom headers and/or trailers are to be
                                                                            // used instead of HIR, TIR, HDR or TDR of the device, when the JTAG chain 
                                                                            // is identified.
        private bool instructionLengthCheck = false;                        // Flag that indicates whether the length of the instruction data to be 
                                                                            // loaded is to be checked against the length of the instruction register 
                                                                            // of the device being programmed, when the JTAG chain is identified.
        private bool stableStateCheck = true;                               // Flag that indicates whether the state to which the TAP controller state 
                                                                            // goes must be a stable state or not, when the JTAG chain is identified.
        private double tckFrequency = 1e6;                                  // TCK frequency
        private TAPControllerState irEndState = TAPControllerState.RunTestIdle;    // TAP controller state to which Shift-IR state transitions to.
        private TAPControllerState drEndState = TAPControllerState.RunTestIdle;    // TAP controller state to which Shift-DR state transitions to.
        private int timeOut = Timeout.Infinite;                             // Timeout value.
        private int maxJTAGDeviceNumber = 16;                               // Value representing maximum number of devices
                                                                            // the cable can detect in the JTAG chain.
        private List<JTAGDeviceData> deviceList = new List<JTAGDeviceData>();            // List that stores data of devices found in the JTAG chain.
        
        private ZalteFenTransfer ep0Transfer = new ZalteFenTransfer();                  // USB transfer object for performing control transfers.
        private WaitHandle[] epOutEvents = new WaitHandle[2];                             // Wait handles for synchronisation.
        private ZalteFenTransfer epOutTransfer = new ZalteFenTransfer();                // USB transfer object for performing write-only data transfer.
        private WaitHandle[] epInEvents = new WaitHandle[2];                              // Wait handles for synchronisation.
        private ZalteFenTransfer epInTransfer = new ZalteFenTransfer();                 // USB transfer object for performing data transfer to receive inputs.
        private ManualResetEvent abortEvent = new ManualResetEvent(false);                // Manual reset event to be used to abort the operations.
        private byte[] verifyErrorBit = new byte[1];                                      // Buffer received from the EP0.
        private JTAGFunction currentJTAGFunction = JTAGFunction.ReadWrite;                // Variable representing current JTAG function.
        #endregion

        #region PUBLIC_METHODS
        /// <summary>
        /// Constructs the control program object.
        /// </summary>
        /// <param name="usbDevice">Object representing the USB device of the cable.</param>
        /// <exception cref="ArgumentNullException">Thrown when an argument is null.</exception> 
        public AVRDevelopmentCable_JTAG(ZalteFenDevice usbDevice)
        {
            if (usbDevice == null)
            {
                throw new ArgumentNullException("usbDevice");
            }

            // Retains the cable object and other parts.
            this.usbDevice = usbDevice;

            // Precalculates the data for the TAP controller state transitions.
            CreateStatePathData(TAPControllerState.TestLogicReset, TAPControllerState.ShiftDR, out resetToDRShift);
            CreateStatePathData(TAPControllerState.TestLogicReset, TAPControllerState.ShiftIR, out resetToIRShift);
            CreateStatePathData(TAPControllerState.RunTestIdle, TAPControllerState.ShiftDR, out idleToDRShift);
            CreateStatePathData(TAPControllerState.RunTestIdle, TAPControllerState.ShiftIR, out idleToIRShift);
            CreateStatePathData(TAPControllerState.DRPause, TAPControllerState.ShiftDR, out DRPauseToDRShift);
            CreateStatePathData(TAPControllerState.DRPause, TAPControllerState.ShiftIR, out DRPauseToIRShift);
            CreateStatePathData(TAPControllerState.IRPause, TAPControllerState.ShiftDR, out IRPauseToDRShift);
            CreateStatePathData(TAPControllerState.IRPause, TAPControllerState.ShiftIR, out IRPauseToIRShift);
            CreateStatePathData(TAPControllerState.DRExit1, TAPControllerState.TestLogicReset, out DRExit1ToReset);
            CreateStatePathData(TAPControllerState.DRExit1, TAPControllerState.RunTestIdle, out DRExit1ToIdle);
            CreateStatePathData(TAPControllerState.DRExit1, TAPControllerState.DRPause, out DRExit1ToDRPause);
            CreateStatePathData(TAPControllerState.DRExit1, TAPControllerState.IRPause, out DRExit1ToIRPause);
            CreateStatePathData(TAPControllerState.IRExit1, TAPControllerState.TestLogicReset, out IRExit1ToReset);
            CreateStatePathData(TAPControllerState.IRExit1, TAPControllerState.RunTestIdle, out IRExit1ToIdle);
            CreateStatePathData(TAPControllerState.IRExit1, TAPControllerState.DRPause, out IRExit1ToDRPause);
            CreateStatePathData(TAPControllerState.IRExit1, TAPControllerState.IRPause, out IRExit1ToIRPause);
        }

        /// <summary>
        /// Opens the cable and if so set, determines the device structure of the JTAG chain.
        /// After opening the chain, the TAP controller state is to be reset.
        /// </summary>
        /// <exception cref="ObjectDisposedException">Thrown when the object has been disposed of.</exception>
        /// <exception cref="InvalidOperationException">Thrown when the JTAG chain has been opened.</exception>
        /// <exception cref="JTAGException">Thrown when there was a communication failure during the operation.</exception>
        public void Open()
        {
            if (isDisposed != 0)
            {
                throw new ObjectDisposedException(this.ToString());
            }
            if (isOpened)
            {
                throw new InvalidOperationException("JTAG chain is already opened.");
            }
            if (detectJTAGChain && deviceDatabase == null)
            {
                throw new InvalidOperationException("JTAG device database object is not set.");
            }

            isOpened = false;

            // Gets the control endpoint as well as the bulk endpoints.
            this.ep0 = this.usbDevice.ControlEndpoint;
            this.epOut = (ZalteFenBulkEndpoint)this.usbDevice[1, USBEndpointDirection.Out];
            this.epIn = (ZalteFenBulkEndpoint)this.usbDevice[130, USBEndpointDirection.In];
           
            // Enables and sets the JTAG interface for read/write.
            if (!EnableJTAGInterface(JTAGFunction.ReadWrite))
            {
                // Unable to enable the interface.
                throw new JTAGException("Failed to enable the JTAG interface.");
            }
            currentJTAGFunction = JTAGFunction.ReadWrite;

            // Bytes of HIR, TIR, HDR and TDR commands will be sent.
            byte[] values = new byte[]{0x87, 0xFF, 0x83, 0x02};
            readData = new byte[8];
            
            // Scans the chain to detects the number of devices.
            if (detectJTAGChain)
            {
                // IDCODE instranction for each device is preceded by a data scanning operation
                // in order to keep the result of the last identification instruction persistent 
                // when it is not the first identification instraction loaded in the row.
                writeData = new byte[] { 0x07, 0xFF, 0x07, 0xFF, 0x07, 0xFF, 0x07, 0xFF };
                
                try
                {
                    ZalteFenReadWrite(values, readData, 1000);
                }
                catch (JTAGException)
                {
                    Close(false);
                    throw;
                }

                int count = 0;
                uint identifier = 0;
                JTAGDeviceData data = null;

                // Clears the device list;
                deviceList.Clear();

                // Loads the IDCODE instruction and identifies the device.
                while (true)
                {
                    count++;

                    // The read after the last device sees the terminator.
                    if (count > maxJTAGDeviceNumber + 1)
                    {
                        Close(false);
                        throw new JTAGException("JTAG chain contains too many devices.");
                    }

                    try
                    {
                        ZalteFenReadWrite(writeData, readData, 1000);
                    }
                    catch (JTAGException)
                    {
                        Close(false);
                        throw;
                    }

                    identifier = (uint)readData[0] + ((uint)readData[2] << 8) + ((uint)readData[4] << 16) + ((uint)readData[6] << 24);

                    // Breaks if the bypass register is connected.
                    if (identifier == 0xFFFFFFFF || identifier == 0)
                    {
                        break;
                    }

                    // Adds the device to the list.
                    data = deviceDatabase[identifier];
                    if (data == null)
                    {
                        // Cannot find data for this device in the device database.
                        Close(false);
                        throw new JTAGException("Unknown device found in the JTAG chain.");
                    }
                    deviceList.Add(data);
                }

                if (deviceList.Count == 0)
                {
                    // No device in the device chain.
                    Close(false);
                    throw new JTAGException("No device found in the JTAG chain.");
                }

                // Reverses the device list so that the list is ordered in the order 
                // in which JTAG commands come out of this cable.
                deviceList.Reverse();

                // Sets the first device to be accessed by default.
                SelectJTAGDevice(0);
            }

            // Resets the TAP controller.
            values = new byte[] { 0x87, 0xFF };
            try
            {
                ZalteFenReadWrite(values, readData, 1000);
            }
            catch (JTAGException)
            {
                Close(false);
                throw;
            }
            currentState = TAPControllerState.TestLogicReset;

            isOpened = true;
        }

        /// <summary>
        /// Closes the cable.
        /// </summary>
        /// <exception cref="ObjectDisposedException">Thrown when the object has been disposed of.</exception>
        /// <exception cref="JTAGException">Thrown when there was a communication failure during the operation.</exception>
        public void Close()
        {
            if (isDisposed != 0)
            {
                throw new ObjectDisposedException(this.ToString());
            }

            Close(true);
        }

        /// <summary>
        /// Scans the JTAG instruction register of the device currently selected.
        /// </summary>
        /// <param name="tdi">Byte sequence to be serialized from the TDI pin.</param>
        /// <param name="tdiOffset">Offset value for the <paramref name="tdi"/> array.</param>
        /// <param name="tdo">Byte sequence to be compared against the TDO pin data.</param>
        /// <param name="tdoOffset">Offset value for the <paramref name="tdo"/> array.</param>
        /// <param name="mask">Byte sequence to be used as a mask against the TDO pin data and the byte sequence specified.</param>
        /// <param name="maskOffset">Offset value for the <paramref name="mask"/> array.</param>
        /// <param name="smask">Byte sequence to be used as a mask against the <paramref name="tdi"/> byte sequence.</param>
        /// <param name="smaskOffset">Offset value for the <paramref name="smask"/> array.</param>
        /// <param name="bitSize">Number of bits in the bit sequences specified. 
        /// (<paramref name="tdi"/>, <paramref name="tdo"/>, <paramref name="mask"/> or <paramref name="smask"/>)</param>
        /// <exception cref="ObjectDisposedException">Thrown when the object has been disposed of.</exception>
        /// <exception cref="InvalidOperationException">Thrown when the JTAG chain has not been opened.</exception>
        /// <exception cref="ArgumentNullException">Thrown when an argument is null.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when indices are negative or out of range for some of the arrays given.</exception>
        /// <exception cref="ArgumentException">Thrown when the array size is not sufficient to make the operation,</exception>
        /// <exception cref="JTAGException">Thrown when the method failed to change the TAP controller state.</exception>
        public void ScanIR(byte[] tdi, int tdiOffset, byte[] tdo, int tdoOffset, byte[] mask, int maskOffset, byte[] smask, int smaskOffset, int bitSize)
        {
            int byteSize = (bitSize + 7) / 8;

            if (isDisposed != 0)
            {
                throw new ObjectDisposedException(this.ToString());
            }
            if (!isOpened)
            {
                throw new InvalidOperationException("JTAG chain is not opened.");
            }
            if (tdi == null)
            {
                throw new ArgumentNullException("tdi");
            }
            if (bitSize <= 0)
            {
                throw new ArgumentOutOfRangeException("bitSize", "Length must be positive.");
            }
            if (tdiOffset < 0)
            {
                throw new ArgumentOutOfRangeException("tdiOffset", "Offset must be non-negative.");
            }
            if (tdoOffset < 0)
            {
                throw new ArgumentOutOfRangeException("tdoOffset", "Offset must be non-negative.");
            }
            if (maskOffset < 0)
            {
                throw new ArgumentOutOfRangeException("maskOffset", "Offset must be non-negative.");
            }
            if (smaskOffset < 0)
            {
                throw new ArgumentOutOfRangeException("smaskOffset", "Offset must be non-negative.");
            }
            if (tdi.Length < tdiOffset + byteSize)
            {
                throw new ArgumentException("Invalid TDI array size.", "tdi");
            }
            if (tdo != null)
            {
                if (tdo.Length < tdoOffset + byteSize)
                {
                    throw new ArgumentException("Invalid TDO array size.", "tdo");
                }
            }
            if (mask != null)
            {
                if (mask.Length < maskOffset + byteSize)
                {
                    throw new ArgumentException("Invalid MASK array size.", "mask");
                }
            }
            if (smask != null)
            {
                if (smask.Length < smaskOffset + byteSize)
                {
                    throw new ArgumentException("Invalid SMASK array size.", "smask");
                }
            }
            if (detectJTAGChain && instructionLengthCheck && bitSize != selectedDeviceData.InstructionRegisterLength)
            {
                throw new JTAGException("Invalid instruction length.");
            }

            byte[] startValues = null;      // Values to be sent to the device in order to change 
            // the TAP controller to a Shift-IR state.
            byte[] endValues = null;        // Values to be sent to the device in order to further 
            // change the TAP controller to one of the four stable states.
            int hirLength, tirLength;       // Temporary storages for HIR and TIR lengths.
            byte[] hirTdi, tirTdi;          // Temporary storages for HIR and TIR values.
            byte[] hirTdo, tirTdo;          // Temporary storages for HIR and TIR expected data.
            byte[] hirMask, tirMask;        // Temporary storages for HIR and TIR masks.
            byte[] hirSmask, tirSmask;      // Temporary storages for HIR and TIR special masks.

            TAPControllerState currentRegisterTransferState = currentState;    // The current TAP controller state.
            int writeSize = 0;              // Size of data to be transferred.
            int readOffset = 0;             // Read offset.
            int writeOffset = 0;            // Write offset.

            // Gets headers and trailers, transition times to be added to the actual instruction
            // to be scanned for instruction registers.
            if (stateTransitionBeforeShift)
            {
                switch (currentRegisterTransferState)
                {
                    case TAPControllerState.TestLogicReset:
                        startValues = resetToIRShift;
                        break;
                    case TAPControllerState.RunTestIdle:
                        startValues = idleToIRShift;
                        break;
                    case TAPControllerState.DRPause:
                        startValues = DRPauseToIRShift;
                        break;
                    case TAPControllerState.IRPause:
                        startValues = IRPauseToIRShift;
                        break;
                    default:
                        throw new JTAGException("Invalid TAP controller state: " + currentRegisterTransferState.ToString());
                }
                writeSize += startValues.Length;
            }
            else
            {
                // In order to shift in the IR, the TAP controller must be in a state with the 
                // register selected for shift.
                if (currentRegisterTransferState != TAPControllerState.ShiftIR)
                {
                    throw new JTAGException("Invalid TAP controller state: " + currentRegisterTransferState.ToString());
                }
            }

            currentRegisterTransferState = irEndState;
            if (stateTransitionAfterShift)
            {
                switch (currentRegisterTransferState)
                {
                    case TAPControllerState.TestLogicReset:
                        endValues = IRExit1ToReset;
                        break;
                    case TAPControllerState.RunTestIdle:
                        endValues = IRExit1ToIdle;
                        break;
                    case TAPControllerState.DRPause:
                        endValues = IRExit1ToDRPause;
                        break;
                    case TAPControllerState.IRPause:
                        endValues = IRExit1ToIRPause;
                        break;
                }
                writeSize += endValues.Length;
            }

            // Sets HIR and TIR header/trailers.
            hirLength = HIRLength;
            hirTdi = HIRTdi;
            hirTdo = HIRTdo;
            hirMask = HIRMask;
            hirSmask = HIRSmask;
            tirLength = TIRLength;
            tirTdi = TIRTdi;
            tirTdo = TIRTdo;
            tirMask = TIRMask;
            tirSmask = TIRSmask;
            if (useCustomHeadersAndTrailers || !detectJTAGChain)
            {
                if (customHIRSet && customTIRSet)
                {
                    hirLength = customHIRLength;
                    hirTdi = customHIRTdi;
                    hirTdo = customHIRTdo;
                    hirMask = customHIRMask;
                    hirSmask = customHIRSmask;
                    tirLength = customTIRLength;
                    tirTdi = customTIRTdi;
                    tirTdo = customTIRTdo;
                    tirMask = customTIRMask;
                    tirSmask = customTIRSmask;
                }
                else
                {
                    throw new JTAGException("Custom instruction header/trailer is not set.");
                }
            }

            writeSize += 2 * ((hirLength + 7) / 8 + byteSize + (tirLength + 7) / 8);
            if (tdoMode == TDOMode.Verify)
            {
                // Twice the size is needed for verification.
                writeSize *= 2;
            }

            // Prepares the write buffer.
            writeData = new byte[writeSize];

            // Puts bytes that are sent to the device in order to change the TAP controller state 
            // to a shift state.
            if (stateTransitionBeforeShift)
            {
                for (int i = 0; i < startValues.Length / 2; i++)
                {
                    writeData[writeOffset++] = startValues[2 * i];
                    writeData[writeOffset++] = startValues[2 * i + 1];

                    // Adds buffer for transition state check.
                    if (tdoMode == TDOMode.Verify)
                    {
                        writeData[writeOffset++] = 0x00;
                        writeData[writeOffset++] = 0x00;
                    }
                }
                readOffset += startValues.Length;
            }

            /////////////////////////////////////////////////////
            // Loads/Checks data related to HIR if HIR is set
            /////////////////////////////////////////////////////
            if (hirLength > 0)
            {
                // Puts bytes that are sent to the device in order to bypass certain instruction registers in the JTAG chain.
                CopyToArray(hirTdi, 0, hirTdo, 0, hirMask, 0, hirSmask, 0, hirLength, false, writeData, writeOffset);

                if (tdoMode == TDOMode.ReadWrite)
                {
                    writeOffset += 2 * ((hirLength + 7) / 8);
                    readOffset += 2 * ((hirLength + 7) / 8);
                }
                else
                {
                    writeOffset += 4 * ((hirLength + 7) / 8);
                }
            }

            /////////////////////////////////////////////////////
            // Loads/Checks data associated with the device
            /////////////////////////////////////////////////////

            // Puts bytes that are sent to the device.
            CopyToArray(tdi, tdiOffset, tdo, tdoOffset, mask, maskOffset, smask, smaskOffset, bitSize,
                tirLength == 0, writeData, writeOffset);

            if (tdoMode == TDOMode.ReadWrite)
            {
                writeOffset += 2 * byteSize;
            }
            else
            {
                writeOffset += 4 * byteSize;
            }

            /////////////////////////////////////////////////////
            // Loads/Checks data related to TIR if TIR is set
            /////////////////////////////////////////////////////
            if (tirLength > 0)
            {
                // Puts bytes that are sent to the device in order to bypass certain instruction registers in the JTAG chain.
                CopyToArray(tirTdi, 0, tirTdo, 0, tirMask, 0, tirSmask, 0, tirLength, true, writeData, writeOffset);
                if (tdoMode == TDOMode.ReadWrite)
                {
                    writeOffset += 2 * ((tirLength + 7) / 8);
                }
                else
                {
                    writeOffset += 4 * ((tirLength + 7) / 8);
                }
            }

            // Puts bytes that are sent to the device in order to change the TAP controller.
            if (stateTransitionAfterShift)
            {
                for (int i = 0; i < endValues.Length / 2; i++)
                {
                    writeData[writeOffset++] = endValues[2 * i];
                    writeData[writeOffset++] = endValues[2 * i + 1];

                    // Adds buffer for transition state check.
                    if (tdoMode == TDOMode.Verify)
                    {
                        writeData[writeOffset++] = 0x00;
                        writeData[writeOffset++] = 0x00;
                    }
                }
            }

            // Writes the values. 
            writeOffset = 0;
            if (tdoMode == TDOMode.ReadWrite)
            {
                // Prepares the read buffer.
                readData = new byte[writeSize];

                if (!SetJTAGMode(JTAGFunction.ReadWrite))
                {
                    throw new JTAGException("Failed to set the JTAG mode.");
                }
                ZalteFenReadWrite(writeData, readData, this.timeOut);

                if (tdo != null)
                {
                    // Gets array with bits connected with the device.
                    for (int i = 0; i < byteSize; i++)
                    {
                        tdo[tdoOffset + i] = readData[readOffset + 2 * i];
                    }
                    if (bitSize % 8 != 0)    // Aligns the last partial byte.
                    {
                        tdo[tdoOffset + byteSize - 1] = (byte) (tdo[tdoOffset + byteSize - 1] >> 8 - bitSize % 8);
                    }
                }
            }
            else
            {
                if (!SetJTAGMode(JTAGFunction.Verify))
                {
                    throw new JTAGException("Failed to set the JTAG mode.");
                }
                ZalteFenWrite(writeData, this.timeOut);

                // Gets the verification result.
                if (WasVerifyError() == true)
                {
                    // The verification resulted in an error.
                    throw new JTAGException("Verify error.");
                }
            }

            if (stateTransitionAfterShift)
            {
                currentState = irEndState;
            }
            else
            {
                currentState = TAPControllerState.IRExit1;
            }
        }

        /// <summary>
        /// Scans the JTAG data register of the device currently selected.
        /// </summary>
        /// <param name="tdi">Byte sequence to be serialized from the TDI pin.</param>
        /// <param name="tdiOffset">Offset value for the <paramref name="tdi"/> array.</param>
        /// <param name="tdo">Byte sequence to be compared against the TDO pin data.</param>
        /// <param name="tdoOffset">Offset value for the <paramref name="tdo"/> array.</param>
        /// <param name="mask">Byte sequence to be used as a mask against the TDO pin data and the byte sequence specified.</param>
        /// <param name="maskOffset">Offset value for the <paramref name="mask"/> array.</param>
        /// <param name="smask">Byte sequence to be used as a mask against the <paramref name="tdi"/> byte sequence.</param>
        /// <param name="smaskOffset">Offset value for the <paramref name="smask"/> array.</param>
        /// <param name="bitSize">Number of bits in the bit sequences specified. 
        /// (<paramref name="tdi"/>, <paramref name="tdo"/>, <paramref name="mask"/> or <paramref name="smask"/>)</param>
        /// <exception cref="ObjectDisposedException">Thrown when the object has been disposed of.</exception>
        /// <exception cref="InvalidOperationException">Thrown when the JTAG chain is not opened.</exception>
        /// <exception cref="ArgumentNullException">Thrown when an argument is null.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when indices are negative or out of range for some of the arrays given.</exception>
        /// <exception cref="ArgumentException">Thrown when the array size is not sufficient to make the operation,</exception>
        /// <exception cref="JTAGException">Thrown when the method failed to scan the DR.</exception>
        public void ScanDR(byte[] tdi, int tdiOffset, byte[] tdo, int tdoOffset, byte[] mask, int maskOffset, byte[] smask, int smaskOffset, int bitSize,
            ScanDRMode mode)
        {
            int byteSize = (bitSize + 7) / 8;

            if (isDisposed != 0)
            {
                throw new ObjectDisposedException(this.ToString());
            }
            if (!isOpened)
            {
                throw new InvalidOperationException("JTAG chain is not opened.");
            }
            if (tdi == null)
            {
                throw new ArgumentNullException("tdi");
            }
            if (bitSize <= 0)
            {
                throw new ArgumentOutOfRangeException("bitSize", "Length must be positive.");
            }
            if (tdiOffset < 0)
            {
                throw new ArgumentOutOfRangeException("tdiOffset", "Offset must be non-negative.");
            }
            if (tdoOffset < 0)
            {
                throw new ArgumentOutOfRangeException("tdoOffset", "Offset must be non-negative.");
            }
            if (maskOffset < 0)
            {
                throw new ArgumentOutOfRangeException("maskOffset", "Offset must be non-negative.");
            }
            if (smaskOffset < 0)
            {
                throw new ArgumentOutOfRangeException("smaskOffset", "Offset must be non-negative.");
            }
            if (tdi.Length < tdiOffset + byteSize)
            {
                throw new ArgumentException("Invalid TDI array size.", "tdi");
            }
            if (tdo != null)
            {
                if (tdo.Length < tdoOffset + byteSize)
                {
                    throw new ArgumentException("Invalid TDO array size.", "tdo");
                }
            }
            if (mask != null)
            {
                if (mask.Length < maskOffset + byteSize)
                {
                    throw new ArgumentException("Invalid MASK array size.", "mask");
                }
            }
            if (smask != null)
            {
                if (smask.Length < smaskOffset + byteSize)
                {
                    throw new ArgumentException("Invalid SMASK array size.", "smask");
                }
            }

            byte[] startValues = null;      // Values to be sent to the device in order to change 
                                            // the TAP controller to a Shift-DR state.
            byte[] endValues = null;        // Values to be sent to the device in order to further 
                                            // change the TAP controller to one of the four stable states.
            int hdrLength, tdrLength;       // Temporary storages for HDR and TDR lengths.
            byte[] hdrTdi, tdrTdi;          // Temporary storages for HDR and TDR values.
            byte[] hdrTdo, tdrTdo;          // Temporary storages for HDR and TDR expected data.
            byte[] hdrMask, tdrMask;        // Temporary storages for HDR and TDR masks.
            byte[] hdrSmask, tdrSmask;      // Temporary storages for HDR and TDR special masks.

            TAPControllerState currentStateCopy = currentState;    // The current TAP controller state.
            int writeSize = 0;              // Size of data to be transferred.
            int readOffset = 0;             // Read offset.
            int writeOffset = 0;            // Write offset.
            bool exitFromShift;             // Flag that indicates if this shift holds the last bit in the section.

            // Checks the TAP controller state.
            switch (mode)
            {
                case ScanDRMode.Header:     // Continues the scanning.
                case ScanDRMode.DataRegister:
                    if (stateTransitionBeforeShift)
                    {
                        // If scanning is to start with a state transition, the current TAP 
                        // controller must be in a stable state.
                        if (currentStateCopy != TAPControllerState.TestLogicReset &&
                            currentStateCopy != TAPControllerState.RunTestIdle &&
                            currentStateCopy != TAPControllerState.DRPause &&
                            currentStateCopy != TAPControllerState.IRPause)
                        {
                            throw new JTAGException("Invalid TAP controller state: " + currentStateCopy.ToString());
                        }
                    }
                    else
                    {
                        // In order to shift in the DR, the TAP controller must be in a state with the 
                        // register selected for shift.
                        if (currentStateCopy != TAPControllerState.ShiftDR)
                        {
                            throw new JTAGException("Invalid TAP controller state: " + currentStateCopy.ToString());
                        }
                    }
                    break;

                case ScanDRMode.ExitHeaderNoDataRegisterTrailerNoSubsequentDataRegister:
                case ScanDRMode.DataRegisterTrailer:
                    // Scanning continues an earlier one, so the state must be ShiftDR.
                    if (currentStateCopy != TAPControllerState.ShiftDR)
                    {
                        throw new JTAGException("Invalid TAP controller state: " + currentStateCopy.ToString());
                    }
                    break;
            }

            if (stateTransitionBeforeShift)
            {
                // Gets the transition data to be added before the actual data
                // to be scanned for data registers.
                if (mode == ScanDRMode.Header || mode == ScanDRMode.DataRegister)
                {
                    switch (currentStateCopy)
                    {
                        case TAPControllerState.TestLogicReset:
                            startValues = resetToDRShift;
                            break;
                        case TAPControllerState.RunTestIdle:
                            startValues = idleToDRShift;
                            break;
                        case TAPControllerState.DRPause:
                            startValues = DRPauseToDRShift;
                            break;
                        case TAPControllerState.IRPause:
                            startValues = IRPauseToDRShift;
                            break;
                    }
                    writeSize += startValues.Length;
                }
            }
            currentStateCopy = drEndState;
            if (stateTransitionAfterShift)
            {
                if (mode == ScanDRMode.Header || mode == ScanDRMode.DataRegisterTrailer)
                {
                    switch (currentStateCopy)
                    {
                        case TAPControllerState.TestLogicReset:
                            endValues = DRExit1ToReset;
                            break;
                        case TAPControllerState.RunTestIdle:
                            endValues = DRExit1ToIdle;
                            break;
                        case TAPControllerState.DRPause:
                            endValues = DRExit1ToDRPause;
                            break;
                        case TAPControllerState.IRPause:
                            endValues = DRExit1ToIRPause;
                            break;
                    }
                    writeSize += endValues.Length;
                }
            }

            // Sets HDR and TDR header/trailers.
            hdrLength = HDRLength;
            hdrTdi = HDRTdi;
            hdrTdo = HDRTdo;
            hdrMask = HDRMask;
            hdrSmask = HDRSmask;
            tdrLength = TDRLength;
            tdrTdi = TDRTdi;
            tdrTdo = TDRTdo;
            tdrMask = TDRMask;
            tdrSmask = TDRSmask;
            if (useCustomHeadersAndTrailers || !detectJTAGChain)
            {
                if (customHDRSet && customTDRSet)
                {
                    hdrLength = customHDRLength;
                    hdrTdi = customHDRTdi;
                    hdrTdo = customHDRTdo;
                    hdrMask = customHDRMask;
                    hdrSmask = customHDRSmask;
                    tdrLength = customTDRLength;
                    tdrTdi = customTDRTdi;
                    tdrTdo = customTDRTdo;
                    tdrMask = customTDRMask;
                    tdrSmask = customTDRSmask;
                }
                else
                {
                    throw new JTAGException("Custom data header/trailer is not set.");
                }
            }

            exitFromShift = (tdrLength == 0 && (mode == ScanDRMode.Header || mode == ScanDRMode.DataRegisterTrailer));

            // Evaluates the expected write size.
            switch (mode)
            {
                case ScanDRMode.Header:
                    writeSize += 2 * ((hdrLength + 7) / 8 + byteSize + (tdrLength + 7) / 8);
                    break;
                case ScanDRMode.DataRegister:
                    writeSize += 2 * ((hdrLength + 7) / 8 + byteSize);
                    break;
                case ScanDRMode.ExitHeaderNoDataRegisterTrailerNoSubsequentDataRegister:
                    writeSize += 2 * byteSize;
                    break;
                case ScanDRMode.DataRegisterTrailer:
                    writeSize += 2 * (byteSize + (tdrLength + 7) / 8);
                    break;
            }

            if (tdoMode == TDOMode.Verify)
            {
                // Twice the size is needed for verification.
                writeSize *= 2;
            }

            // Prepares the write buffer.
            writeData = new byte[writeSize];

            // Puts bytes that are sent to the device in order to change the TAP controller state 
            // to a shift state.
            if (startValues != null)
            {
                for (int i = 0; i < startValues.Length / 2; i++)
                {
                    writeData[writeOffset++] = startValues[2 * i];
                    writeData[writeOffset++] = startValues[2 * i + 1];

                    // Adds buffer for transition state check.
                    if (tdoMode == TDOMode.Verify)
                    {
                        writeData[writeOffset++] = 0x00;
                        writeData[writeOffset++] = 0x00;
                    }
                }
                readOffset += startValues.Length;
            }

            /////////////////////////////////////////////////////
            // Loads/Checks data related to HDR if HDR is set
            /////////////////////////////////////////////////////
            if (hdrLength > 0)
            {
                if (mode == ScanDRMode.Header || mode == ScanDRMode.DataRegister)
                {
                    // Puts bytes that are sent to the device in order to bypass certain data registers in the JTAG chain.
                    CopyToArray(hdrTdi, 0, hdrTdo, 0, hdrMask, 0, hdrSmask, 0, hdrLength, false, writeData, writeOffset);
                    if (tdoMode == TDOMode.ReadWrite)
                    {
                        writeOffset += 2 * ((hdrLength + 7) / 8);
                        readOffset += 2 * ((hdrLength + 7) / 8);
                    }
                    else
                    {
                        writeOffset += 4 * ((hdrLength + 7) / 8);
                    }
                }
            }

            /////////////////////////////////////////////////////
            // Loads/Checks data associated with the device
            /////////////////////////////////////////////////////

            // Puts bytes that are sent to the device.
            CopyToArray(tdi, tdiOffset, tdo, tdoOffset, mask, maskOffset, smask, smaskOffset, bitSize, exitFromShift,
                writeData, writeOffset);

            if (tdoMode == TDOMode.ReadWrite)
            {
                writeOffset += 2 * byteSize;
            }
            else
            {
                writeOffset += 4 * byteSize;
            }

            /////////////////////////////////////////////////////
            // Loads/Checks data related to TDR if TDR is set
            /////////////////////////////////////////////////////
            if (tdrLength > 0)
            {
                if (mode == ScanDRMode.Header || mode == ScanDRMode.DataRegisterTrailer)
                {
                    // Puts bytes that are sent to the device in order to bypass certain data registers in the JTAG chain.
                    CopyToArray(tdrTdi, 0, tdrTdo, 0, tdrMask, 0, tdrSmask, 0, tdrLength, true, writeData, writeOffset);
                    if (tdoMode == TDOMode.ReadWrite)
                    {
                        writeOffset += 2 * ((tdrLength + 7) / 8);
                    }
                    else
                    {
                        writeOffset += 4 * ((tdrLength + 7) / 8);
                    }
                }
            }

            // Puts bytes that are sent to the device in order to change the TAP controller.
            if (endValues != null)
            {
                for (int i = 0; i < endValues.Length / 2; i++)
                {
                    writeData[writeOffset++] = endValues[2 * i];
                    writeData[writeOffset++] = endValues[2 * i + 1];

                    // Adds buffer for transition state check.
                    if (tdoMode == TDOMode.Verify)
                    {
                        writeData[writeOffset++] = 0x00;
                        writeData[writeOffset++] = 0x00;
                    }
                }
            }

            // Writes the values. 
            writeOffset = 0;
            if (tdoMode == TDOMode.ReadWrite)
            {
                // Prepares the read buffer.
                readData = new byte[writeSize];

                if (!SetJTAGMode(JTAGFunction.ReadWrite))
                {
                    throw new JTAGException("Failed to set the JTAG mode.");
                }
                ZalteFenReadWrite(writeData, readData, this.timeOut);

                if (tdo != null)
                {
                    // Gets array with bits connected with the device.
                    for (int i = 0; i < byteSize; i++)
                    {
                       tdo[tdoOffset + i] = readData[readOffset + 2 * i];
                    }
                    if (bitSize % 8 != 0)    // Aligns the last partial byte.
                    {
                        tdo[tdoOffset + byteSize - 1] = (byte)(tdo[tdoOffset + byteSize - 1] >> 8 - bitSize % 8);
                    }
                }
            }
            else
            {
                if (!SetJTAGMode(JTAGFunction.Verify))
                {
                    throw new JTAGException("Failed to set the JTAG mode.");
                }
                ZalteFenWrite(writeData, this.timeOut);

                // Gets the verification result.
                if (WasVerifyError() == true)
                {
                    // The verification resulted in an error.
                    throw new JTAGException("Verify error.");
                }
            }

            if (mode == ScanDRMode.Header || mode == ScanDRMode.DataRegisterTrailer)
            {
                if (stateTransitionAfterShift)
                {
                    currentState = drEndState;
                }
                else
                {
                    currentState = TAPControllerState.DRExit1;
                }
            }
            else
            {
                currentState = TAPControllerState.ShiftDR;
            }
        }

        
        /// <summary>
        /// Sets the header data register, i.e. the number of devices in the JTAG chain that are placed in 
        /// front of the device to be accessed by DR commands.
        /// </summary>
        /// <param name="tdi">Bit sequence to be serialized from the TDI pin.</param>
        /// <param name="tdo">Bit sequence to be compared against the TDO pin data.</param>
        /// <param name="mask">Bit sequence to be used as a mask against the TDO pin data and TDI data.</param>
        /// <param name="smask">Bit sequence to be used as a mask against the TDI data.</param>
        /// <param name="bitSize">Number of bits in the bit sequences specified. 
        /// (<paramref name="tdi"/>, <paramref name="tdo"/>, <paramref name="mask"/> or <paramref name="smask"/>)</param>
        /// <exception cref="ObjectDisposedException">Thrown when the object has been disposed of.</exception>
        /// <exception cref="InvalidOperationException">Thrown when the JTAG chain is not opened.</exception>
        /// <exception cref="ArgumentNullException">Thrown when an argument is null.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when indices are negative.</exception>
        /// <exception cref="ArgumentException">Thrown when arrays size is invalid.</exception>
        public void SetHDR(byte[] tdi, byte[] tdo, byte[] mask, byte[] smask, int bitSize)
        {
            if (isDisposed != 0)
            {
                throw new ObjectDisposedException(this.ToString());
            }
            if (!isOpened)
            {
                throw new InvalidOperationException("JTAG chain is not opened.");
            }
            if (bitSize < 0)
            {
                throw new ArgumentOutOfRangeException("bitSize", "Length must be non-negative.");
            }

            int byteSize = (bitSize + 7) / 8;

            if (byteSize == 0)
            {
                customHDRTdi = null;
                customHDRTdo = null;
                customHDRMask = null;
                customHDRSmask = null;
            }
            else
            {
                if (tdi == null)
                {
                    throw new ArgumentNullException("tdi");
                }
                if (tdi.Length != byteSize)
                {
                    throw new ArgumentException("Invalid TDI array size.", "tdi");
                }
                this.customHDRTdi = new byte[byteSize];
                Array.Copy(tdi, this.customHDRTdi, tdi.Length);

                if (tdo != null)
                {
                    if (tdo.Length != byteSize)
                    {
                        throw new ArgumentException("Invalid TDO array size.", "tdo");
                    }
                    this.customHDRTdo = new byte[byteSize];
                    Array.Copy(tdo, this.customHDRTdo, tdo.Length);
                }
                else
                {
                    this.customHDRTdo = null;
                }

                if (mask != null)
                {
                    if (mask.Length != byteSize)
                    {
                        throw new ArgumentException("Invalid MASK array size.", "mask");
                    }
                    this.customHDRMask = new byte[byteSize];
                    Array.Copy(mask, customHDRMask, mask.Length);
                }
                else
                {
                    this.customHDRMask = null;
                }

                if (smask != null)
                {
                    if (smask.Length != byteSize)
                    {
                        throw new ArgumentException("Invalid SMASK array size.", "smask");
                    }
                    this.customHDRSmask = new byte[byteSize];
                    Array.Copy(smask, customHDRSmask, smask.Length);
                }
                else
                {
                    this.customHDRSmask = null;
                }
            }

            customHDRLength = bitSize;
            customHDRSet = true;
        }

        /// <summary>
        /// Sets the header instruction register, i.e. the number of devices in the JTAG chain that are 
        /// placed in front of the device to be accessed by IR commands.
        /// </summary>
        /// <param name="tdi">Bit sequence to be serialized from the TDI pin.</param>
        /// <param name="tdo">Bit sequence to be compared against the TDO pin data.</param>
        /// <param name="mask">Bit sequence to be used as a mask against the TDO pin data and TDI data.</param>
        /// <param name="smask">Bit sequence to be used as a mask against the TDI data.</param>
        /// <param name="bitSize">Number of bits in the bit sequences specified. 
        /// (<paramref name="tdi"/>, <paramref name="tdo"/>, <paramref name="mask"/> or <paramref name="smask"/>)</param>
        /// <exception cref="ObjectDisposedException">Thrown when the object has been disposed of.</exception>
        /// <exception cref="InvalidOperationException">Thrown when the JTAG chain is not opened.</exception>
        /// <exception cref="ArgumentNullException">Thrown when an argument is null.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when indices are negative.</exception>
        /// <exception cref="ArgumentException">Thrown when arrays size is invalid.</exception>
        public void SetHIR(byte[] tdi, byte[] tdo, byte[] mask, byte[] smask, int bitSize)
        {
            if (isDisposed != 0)
            {
                throw new ObjectDisposedException(this.ToString());
            }
            if (!isOpened)
            {
                throw new InvalidOperationException("JTAG chain is not opened.");
            }
            if (bitSize < 0)
            {
                throw new ArgumentOutOfRangeException("bitSize", "Length must be non-negative.");
            }

            int byteSize = (bitSize + 7) / 8;

            if (byteSize == 0)
            {
                customHIRTdi = null;
                customHIRTdo = null;
                customHIRMask = null;
                customHIRSmask = null;
            }
            else
            {
                if (tdi == null)
                {
                    throw new ArgumentNullException("tdi");
                }
                if (tdi.Length != byteSize)
                {
                    throw new ArgumentException("Invalid TDI array size.", "tdi");
                }
                this.customHIRTdi = new byte[byteSize];
                Array.Copy(tdi, this.customHIRTdi, tdi.Length);

                if (tdo != null)
                {
                    if (tdo.Length != byteSize)
                    {
                        throw new ArgumentException("Invalid TDO array size.", "tdo");
                    }
                    this.customHIRTdo = new byte[byteSize];
                    Array.Copy(tdo, this.customHIRTdo, tdo.Length);
                }
                else
                {
                    this.customHIRTdo = null;
                }

                if (mask != null)
                {
                    if (mask.Length != byteSize)
                    {
                        throw new ArgumentException("Invalid MASK array size.", "mask");
                    }
                    this.customHIRMask = new byte[byteSize];
                    Array.Copy(mask, customHIRMask, mask.Length);
                }
                else
                {
                    this.customHIRMask = null;
                }

                if (smask != null)
                {
                    if (smask.Length != byteSize)
                    {
                        throw new ArgumentException("Invalid SMASK array size.", "smask");
                    }
                    this.customHIRSmask = new byte[byteSize];
                    Array.Copy(smask, customHIRSmask, smask.Length);
                }
                else
                {
                    this.customHIRSmask = null;
                }
            }

            customHIRLength = bitSize;
            customHIRSet = true;
        }

        /// <summary>
        /// Sets the trailer data register, i.e. the number of devices in the JTAG chain that are placed  
        /// after the device to be accessed by DR commands.
        /// </summary>
        /// <param name="tdi">Bit sequence to be serialized from the TDI pin.</param>
        /// <param name="tdo">Bit sequence to be compared against the TDO pin data.</param>
        /// <param name="mask">Bit sequence to be used as a mask against the TDO pin data and TDI data.</param>
        /// <param name="smask">Bit sequence to be used as a mask against the TDI data.</param>
        /// <param name="bitSize">Number of bits in the bit sequences specified. 
        /// (<paramref name="tdi"/>, <paramref name="tdo"/>, <paramref name="mask"/> or <paramref name="smask"/>)</param>
        /// <exception cref="ObjectDisposedException">Thrown when the object has been disposed of.</exception>
        /// <exception cref="InvalidOperationException">Thrown when the JTAG chain is not opened.</exception>
        /// <exception cref="ArgumentNullException">Thrown when an argument is null.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when indices are negative.</exception>
        /// <exception cref="ArgumentException">Thrown when arrays size is invalid.</exception>
        public void SetTDR(byte[] tdi, byte[] tdo, byte[] mask, byte[] smask, int bitSize)
        {
            if (isDisposed != 0)
            {
                throw new ObjectDisposedException(this.ToString());
            }
            if (!isOpened)
            {
                throw new InvalidOperationException("JTAG chain is not opened.");
            }
            if (bitSize < 0)
            {
                throw new ArgumentOutOfRangeException("bitSize", "Length must be non-negative.");
            }

            int byteSize = (bitSize + 7) / 8;

            if (byteSize == 0)
            {
                customTDRTdi = null;
                customTDRTdo = null;
                customTDRMask = null;
                customTDRSmask = null;
            }
            else
            {
                if (tdi == null)
                {
                    throw new ArgumentNullException("tdi");
                }
                if (tdi.Length != byteSize)
                {
                    throw new ArgumentException("Invalid TDI array size.", "tdi");
                }
                this.customTDRTdi = new byte[byteSize];
                Array.Copy(tdi, this.customTDRTdi, tdi.Length);

                if (tdo != null)
                {
                    if (tdo.Length != byteSize)
                    {
                        throw new ArgumentException("Invalid TDO array size.", "tdo");
                    }
                    this.customTDRTdo = new byte[byteSize];
                    Array.Copy(tdo, this.customTDRTdo, tdo.Length);
                }
                else
                {
                    this.customTDRTdo = null;
                }

                if (mask != null)
                {
                    if (mask.Length != byteSize)
                    {
                        throw new ArgumentException("Invalid MASK array size.", "mask");
                    }
                    this.customTDRMask = new byte[byteSize];
                    Array.Copy(mask, customTDRMask, mask.Length);
                }
                else
                {
                    this.customTDRMask = null;
                }

                if (smask != null)
                {
                    if (smask.Length != byteSize)
                    {
                        throw new ArgumentException("Invalid SMASK array size.", "smask");
                    }
                    this.customTDRSmask = new byte[byteSize];
                    Array.Copy(smask, customTDRSmask, smask.Length);
                }
                else
                {
                    this.customTDRSmask = null;
                }
            }

            customTDRLength = bitSize;
            customTDRSet = true;
        }

        /// <summary>
        /// Sets the trailer instruction register, i.e. the number of devices in the JTAG chain that are placed  
        /// after the device to be accessed by IR commands.
        /// </summary>
        /// <param name="tdi">Bit sequence to be serialized from the TDI pin.</param>
        /// <param name="tdo">Bit sequence to be compared against the TDO pin data.</param>
        /// <param name="mask">Bit sequence to be used as a mask against the TDO pin data and TDI data.</param>
        /// <param name="smask">Bit sequence to be used as a mask against the TDI data.</param>
        /// <param name="bitSize">Number of bits in the bit sequences specified. 
        /// (<paramref name="tdi"/>, <paramref name="tdo"/>, <paramref name="mask"/> or <paramref name="smask"/>)</param>
        /// <exception cref="ObjectDisposedException">Thrown when the object has been disposed of.</exception>
        /// <exception cref="InvalidOperationException">Thrown when the JTAG chain is not opened.</exception>
        /// <exception cref="ArgumentNullException">Thrown when an argument is null.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when indices are negative.</exception>
        /// <exception cref="ArgumentException">Thrown when arrays size is invalid.</exception>
        public void SetTIR(byte[] tdi, byte[] tdo, byte[] mask, byte[] smask, int bitSize)
        {
            if (isDisposed != 0)
            {
                throw new ObjectDisposedException(this.ToString());
            }
            if (!isOpened)
            {
                throw new InvalidOperationException("JTAG chain is not opened.");
            }
            if (bitSize < 0)
            {
                throw new ArgumentOutOfRangeException("bitSize", "Length must be non-negative.");
            }

            int byteSize = (bitSize + 7) / 8;

            if (byteSize == 0)
            {
                customTIRTdi = null;
                customTIRTdo = null;
                customTIRMask = null;
                customTIRSmask = null;
            }
            else
            {
                if (tdi == null)
                {
                    throw new ArgumentNullException("tdi");
                }
                if (tdi.Length != byteSize)
                {
                    throw new ArgumentException("Invalid TDI array size.", "tdi");
                }
                this.customTIRTdi = new byte[byteSize];
                Array.Copy(tdi, this.customTIRTdi, tdi.Length);

                if (tdo != null)
                {
                    if (tdo.Length != byteSize)
                    {
                        throw new ArgumentException("Invalid TDO array size.", "tdo");
                    }
                    this.customTIRTdo = new byte[byteSize];
                    Array.Copy(tdo, this.customTIRTdo, tdo.Length);
                }
                else
                {
                    this.customTIRTdo = null;
                }

                if (mask != null)
                {
                    if (mask.Length != byteSize)
                    {
                        throw new ArgumentException("Invalid MASK array size.", "mask");
                    }
                    this.customTIRMask = new byte[byteSize];
                    Array.Copy(mask, customTIRMask, mask.Length);
                }
                else
                {
                    this.customTIRMask = null;
                }

                if (smask != null)
                {
                    if (smask.Length != byteSize)
                    {
                        throw new ArgumentException("Invalid SMASK array size.", "smask");
                    }
                    this.customTIRSmask = new byte[byteSize];
                    Array.Copy(smask, customTIRSmask, smask.Length);
                }
                else
                {
                    this.customTIRSmask = null;
                }
            }

            customTIRLength = bitSize;
            customTIRSet = true;
        }

        /// <summary>
        /// Changes the TAP controller state along the specified transition path.
        /// </summary>
        /// <param name="statePath">Array that stores the transition path from the current TAP controller state to
        /// the final state. The first item of the array is the state one TCK after the current state, and all of
        /// the state values must be present in the array. The final state must be one of the stable states.</param>
        /// <exception cref="ObjectDisposedException">Thrown when the object has been disposed of.</exception>
        /// <exception cref="InvalidOperationException">Thrown when the JTAG chain has not been opened.</exception>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="statePath"/> is null.</exception>
        /// <exception cref="ArgumentException">Thrown when the specified transition path is invalid, or
        /// when it contains an invalid state transition.</exception>
        /// <exception cref="JTAGException">Thrown when the method failed to change the TAP controller state.</exception>
        public void SetTAPControllerState(int[] statePath)
        {
            if (isDisposed != 0)
            {
                throw new ObjectDisposedException(this.ToString());
            }
            if (!isOpened)
            {
                throw new InvalidOperationException("JTAG chain is not opened.");
            }
            if (statePath == null)
            {
                throw new ArgumentNullException("statePath");
            }
            if (statePath.Length == 0)
            {
                throw new ArgumentException("Invalid state path length.", "statePath");
            }

            SetTAPControllerState(statePath, 0);
        }

        private void SetTAPControllerState(int[] statePath, int offset)
        {
            if (offset >= statePath.Length)
            {
                throw new ArgumentException("Invalid state path length.", "statePath");
            }

            // The final destination must be one of the four stable states.
            if (stableStateCheck)
            {
                switch ((TAPControllerState)statePath[statePath.Length - 1])
                {
                    case TAPControllerState.TestLogicReset:
                    case TAPControllerState.RunTestIdle:
                    case TAPControllerState.DRPause:
                    case TAPControllerState.IRPause:
                        break;
                    default:
                        throw new ArgumentException("Last state must be a stable state.", "statePath");
                }
            }

            // Calculates the size of the write buffer.
            int writeSize = (statePath.Length - offset + 7) / 8;

            // Compensates the size including the TDO acquisition code.
            switch (currentJTAGFunction)
            {
                case JTAGFunction.ReadWrite:
                    writeSize *= 2;
                    break;
                case JTAGFunction.Verify:
                    writeSize *= 4;
                    break;
                default:
                    throw new JTAGException("Invalid JTAG mode.");
            }

            // Stores the TAP controller state transition data compatible to the 
            // STAPL. Each piece of the data has the lengh to the 8's multiple and
            // the 8-bit TDI data and some occasional 16-bit TDO check data are 
            // sent in one call of the JTAD command. After the transmission, the 
            // read buffer status is evaluated.
            byte[] writeData = new byte[writeSize];     // Array of bytes to be send.

            int bitCount = 1;                           // Number of state transition at which the buffer is getting flushed.
            int data = 0;                               // Temporary storage for buffer data.
            int bitIndex = 0;                           // Variable representing byte count at which buffer is to be flushed.
            int bitData;                                // Storage for current state matrix.
            int writeOffset = 0;                        // Write offset.

            // Sets data.
            for (int i = offset; i < statePath.Length; i++)
            {
                bitIndex++;

                // Checks the source state and the destination state.
                if (i == offset)
                {
                    // For the first state, the current state must be the source state.
                    bitData = TAPController.GetStateMatrixElement((int)currentState, statePath[i]);
                }
                else
                {
                    bitData = TAPController.GetStateMatrixElement(statePath[i - 1], statePath[i]);
                }
                if (bitData == 0xFF)
                {
                    throw new JTAGException("Invalid state transition.");
                }

                // Calculates the TDI byte.
                data |= bitCount * bitData;
                bitCount <<= 1;

                // Flushes the buffer.        
                if (bitIndex == 8)
                {
                    writeData[writeOffset++] = 0x87;
                    writeData[writeOffset++] = (byte)data;
                    if (currentJTAGFunction == JTAGFunction.Verify)
                    {
                        writeData[writeOffset++] = 0x00;
                        writeData[writeOffset++] = 0x00;
                    }
                    bitIndex = 0;  // Resets counter and data.
                    bitCount = 1;
                    data = 0;
                }
            }

            // Flushes the remaining data in the buffer.
            if (bitIndex > 0)
            {
                writeData[writeOffset++] = (byte)(((bitIndex - 1) & 0x07) | 0x80);
                writeData[writeOffset++] = (byte)data;
                if (currentJTAGFunction == JTAGFunction.Verify)
                {
                    writeData[writeOffset++] = 0x00;
                    writeData[writeOffset++] = 0x00;
                }
            }

            // Writes the values. 
            if (currentJTAGFunction == JTAGFunction.ReadWrite)
            {
                byte[] readData = new byte[writeData.Length];        // Read buffer.
                ZalteFenReadWrite(writeData, readData, this.timeOut);
            }
            else
            {
                ZalteFenWrite(writeData, this.timeOut);
            }

            currentState = (TAPControllerState)statePath[statePath.Length - 1];
        }

        /// <summary>
        /// Sets the TAP controller to the specified state.
        /// </summary>
        /// <param name="state">State to which the TAP controller will be changed.</param>
        /// <exception cref="ObjectDisposedException">Thrown when the object has been disposed of.</exception>
        /// <exception cref="InvalidOperationException">Thrown when the JTAG chain has not been opened.</exception> 
        /// <exception cref="JTAGException">Thrown when the method failed to execute the JTAG command.</exception>
        public void SetTAPControllerState(TAPControllerState state)
        {
            if (isDisposed != 0)
            {
                throw new ObjectDisposedException(this.ToString());
            }
            if (!isOpened)
            {
                throw new InvalidOperationException("JTAG chain is not opened.");
            }

            if (state == currentState)
            {
                // No need for changing state.
                return;
            }
            else
            {
                // Transitions state according to the state transition path.
                int[] path = TAPController.GetDefaultStatePath(currentState, state);
                SetTAPControllerState(path, 1);
            }
        }

        /// <summary>
        /// Sets the TAP controller to the specified state.
        /// </summary>
        /// <param name="state">State to which the TAP controller will be changed.</param>
        /// <exception cref="ObjectDisposedException">Thrown when the object has been disposed of.</exception>
        /// <exception cref="InvalidOperationException">Thrown when the JTAG chain has not been opened.</exception> 
        /// <exception cref="JTAGException">Thrown when the method failed to execute the JTAG command.</exception>
        public void SetTAPControllerState(int state)
        {
            if (isDisposed != 0)
            {
                throw new ObjectDisposedException(this.ToString());
            }
            if (!isOpened)
            {
                throw new InvalidOperationException("JTAG chain is not opened.");
            }

            if (state == (int)currentState)
            {
                // No need for changing state.
                return;
            }
            else
            {
                // Transitions state according to the state transition path.
                int[] path = TAPController.GetDefaultStatePath(currentState, (TAPControllerState)state);
                SetTAPControllerState(path, 1);
            }
        }

        /// <summary>
        /// Resets the JTAG built-in TAP controller.
        /// </summary>
        /// <exception cref="ObjectDisposedException">Thrown when the object has been disposed of.</exception>
        /// <exception cref="InvalidOperationException">Thrown when the JTAG chain has not been opened.</exception>
        /// <exception cref="JTAGException">Thrown when the method failed to execute the JTAG command.</exception>
        public void ResetTAPController()
        {
            if (isDisposed != 0)
            {
                throw new ObjectDisposedException(this.ToString());
            }
            if (!isOpened)
            {
                throw new InvalidOperationException("JTAG chain is not opened.");
            }

            switch (currentJTAGFunction)
            {
                case JTAGFunction.ReadWrite:
                    this.writeData = new byte[] { 0x87, 0xFF };
                    readData = new byte[2];
                    ZalteFenReadWrite(writeData, readData, 1000);
                    break;
                case JTAGFunction.Verify:
                    this.writeData = new byte[] { 0x87, 0xFF, 0x00, 0x00 };
                    ZalteFenWrite(writeData, 1000);
                    break;
                default:
                    throw new JTAGException("Invalid JTAG mode.");
            }
            currentState = TAPControllerState.TestLogicReset;
        }

        /// <summary>
        /// Generates the specified number of TCK pulses in the specified state.
        /// </summary>
        /// <param name="runState">Stable TAP controller state within which TCK pulses will be generated.</param>
        /// <param name="clkCount">Number of TCK pulses to be generated.</param>
        /// <param name="endState">Stable TAP controller state to which the TAP controller will change after the method call.</param>
        /// <exception cref="ObjectDisposedException">Thrown when the object has been disposed of.</exception>
        /// <exception cref="InvalidOperationException">Thrown when the JTAG chain has not been opened.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when the number of TCK pulse specified is not positive.</exception>
        /// <exception cref="ArgumentException">Thrown when the specified <paramref name="runState"/> or <paramref name="endState"/>
        /// is invalid.</exception>
        public void RunTest(TAPControllerState runState, long clkCount, TAPControllerState endState)
        {
            if (isDisposed != 0)
            {
                throw new ObjectDisposedException(this.ToString());
            }
            if (!isOpened)
            {
                throw new InvalidOperationException("JTAG chain is not opened.");
            }
            if (clkCount <= 0)
            {
                throw new ArgumentOutOfRangeException("clkCount", "Number of TCK pulses must be positive.");
            }
            if (runState != TAPControllerState.TestLogicReset &&
                runState != TAPControllerState.RunTestIdle &&
                runState != TAPControllerState.DRPause &&
                runState != TAPControllerState.IRPause)
            {
                throw new ArgumentException("Invalid RUN state.", "runState");
            }
            if (endState != TAPControllerState.TestLogicReset &&
                endState != TAPControllerState.RunTestIdle &&
                endState != TAPControllerState.DRPause &&
                endState != TAPControllerState.IRPause)
            {
                throw new ArgumentException("Invalid END state.", "endState");
            }

            // Changes state into the specified state if the current state is different 
            // from the specified one.
            if (currentState != runState)
            {
                this.SetTAPControllerState(runState);
            }

            int header = 0;
            int hold = 0x10000;
            int writeOffset = 0;
            int timeOut = -1;

            if (this.timeOut > Timeout.Infinite)
            {
                // Calcualtes timeout.
                timeOut += this.timeOut + (int)(((double)clkCount / this.tckFrequency) * 1000.0);
            }

            if (currentState == TAPControllerState.TestLogicReset)
            {
                // Sets reset bit. 
                header = 0x40;
            }

            switch (currentJTAGFunction)
            {
                // Prepares buffers.
                case JTAGFunction.ReadWrite:
                    hold = 0x2000;
                    this.writeData = new byte[2 * ((clkCount + hold - 1) / hold)];
                    this.readData = new byte[2 * ((clkCount + hold - 1) / hold)];
                    break;
                case JTAGFunction.Verify:
                    this.writeData = new byte[4 * ((clkCount + hold - 1) / hold)];
                    break;
                default:
                    throw new JTAGException("Invalid JTAG mode.");
            }

            // Sets the command code in accordance with STAPL.
            while (clkCount > 0)
            {
                int temp;

                if (clkCount > hold)
                {
                    temp = hold - 1;
                    clkCount -= hold;
                }
                else
                {
                    temp = (int)(clkCount - 1);
                    clkCount = 0;
                }

                if (currentJTAGFunction == JTAGFunction.ReadWrite)
                {
                    writeData[writeOffset++] = (byte)(((temp >> 8) & 0x1F) | (0x20) | header);
                    writeData[writeOffset++] = (byte)(temp & 0xFF);
                }
                else
                {
                    writeData[writeOffset++] = (byte)(0x20 | header);
                    writeData[writeOffset++] = 0x00;
                    writeData[writeOffset++] = (byte)((temp >> 8) & 0xFF);
                    writeData[writeOffset++] = (byte)(temp & 0xFF);
                }
            }

            // Executes it.
            if (currentJTAGFunction == JTAGFunction.ReadWrite)
            {
                ZalteFenReadWrite(writeData, readData, timeOut);
            }
            else
            {
                ZalteFenWrite(writeData, timeOut);
            }

            // Sets the end state.
            if (currentState != endState)
            {
                this.SetTAPControllerState(endState);
            }
        }

        /// <summary>
        /// Generates the specified number of TCK pulses while maintaining the current TAP controller.
        /// </summary>
        /// <param name="clkCount">Number of TCK pulses to be generated.</param>
        /// <exception cref="ObjectDisposedException">Thrown when the object has been disposed of.</exception>
        /// <exception cref="InvalidOperationException">Thrown when the JTAG chain has not been opened.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when the number of TCK pulse specified is not positive.</exception>
        public void RunTest(long clkCount)
        {
            this.RunTest(currentState, clkCount, currentState);
        }

        /// <summary>
        /// Sets the default frequency of the clock signal.
        /// </summary>
        /// <exception cref="ObjectDisposedException">Thrown when the object has been disposed of.</exception>
        /// <exception cref="InvalidOperationException">Thrown when the JTAG chain has not been opened.</exception>
        public double SetDefaultTCKFrequency()
        {
            if (isDisposed != 0)
            {
                throw new ObjectDisposedException(this.ToString());
            }
            if (!isOpened)
            {
                throw new InvalidOperationException("JTAG chain is not opened.");
            }

            return 1e6;
        }

        /// <summary>
        /// Stops the current JTAG operation.
        /// </summary>
        /// <exception cref="ObjectDisposedException">Thrown when the object has been disposed of.</exception>
        /// <exception cref="InvalidOperationException">Thrown when the JTAG chain has not been opened.</exception>
        public void Abort()
        {
            if (isDisposed != 0)
            {
                throw new ObjectDisposedException(this.ToString());
            }
            if (!isOpened)
            {
                throw new InvalidOperationException("JTAG chain is not opened.");
            }

            // Enables JTAG abort event.
            abortEvent.Set();
        }

        /// <summary>
        /// Disposes the object, after which the object cannot be used any further.
        /// </summary>
        public void Dispose()
        {
            if (Interlocked.Exchange(ref isDisposed, 1) == 0)
            {
                Close(true);

                // Closes the resources.
                epOutTransfer.Dispose();
                epInTransfer.Dispose();
                ep0Transfer.Dispose();
                abortEvent.Close();
            }
        }
        #endregion

        #region PRIVATE_METHODS
        /// <summary>
        /// Transmits data in the write buffer through the cable and 
        /// receives data the device is to return.
        /// </summary>
        /// <param name="wrData">Buffer to be sent to the device.</param>
        /// <param name="rdData">Buffer to receive data from the device.</param>
        /// <param name="timeOut">Timeout value in milli seconds.</param>
        /// <exception cref="JTAGException">Thrown when the method failed to execute the JTAG command.</exception>
        private void ZalteFenReadWrite(byte[] wrData, byte[] rdData, int timeOut)
        {
            // Sets events for synchronisation.
            epOutEvents[0] = this.abortEvent;
            epOutEvents[1] = this.epOutTransfer.CompletionEvent;
            epInEvents[0] = this.abortEvent;
            epInEvents[1] = this.epInTransfer.CompletionEvent;

            this.epOutTransfer.EndpointAddress = 0x01;
            this.epInTransfer.EndpointAddress = 0x82;

            bool succeeded = this.epOut.BeginTransfer(wrData, 0, wrData.Length, epOutTransfer);

            // Cheks the state of the process.
            if (!succeeded)
            {
                // An error occurred while sending data.
                throw new JTAGException("USB transfer failed.");
            }

            // All data to be sent were sent. Now sends another USB request to receive the received data.
            succeeded = this.epIn.BeginTransfer(rdData, 0, wrData.Length, epInTransfer);

            // Checks the state of the process.
            if (!succeeded)
            {
                // An error occurred while receiving data.
                throw new JTAGException("USB transfer failed.");
            }

            // Block and waits for the transfer of data in the async mode to be finished.
            int index = WaitHandle.WaitAny(epOutEvents, timeOut, false);

            // Checks why the thread unblocked.
            if (index == 0 || index == WaitHandle.WaitTimeout)
            {
                // Abort event or timeout event.
                abortEvent.Reset();
                throw new JTAGException("USB transfer failed.");
            }

            index = WaitHandle.WaitAny(epInEvents, timeOut, false);

            // Checks why the thread unblocked.
            if (index == 0 || index == WaitHandle.WaitTimeout)
            {
                // Abort event or timeout event.
                abortEvent.Reset();
                throw new JTAGException("USB transfer failed.");
            }

            this.epOut.FinishTransfer(epOutTransfer);
            this.epIn.FinishTransfer(epInTransfer);

            // Checks the transfer status.
            if (this.epOutTransfer.TransferState != USBTransferState.TransferCompleted ||
                this.epInTransfer.TransferState != USBTransferState.TransferCompleted)
            {
                throw new JTAGException("USB transfer failed.");
            }
        }

        /// <summary>
        /// Transmits data in the write buffer thru the cable without receiving any data.
        /// </summary>
        /// <param name="wrData">Buffer to be sent to the device.</param>
        /// <param name="timeOut">Timeout value in milli seconds.</param>
        /// <exception cref="JTAGException">Thrown when the method failed to execute the JTAG command.</exception>
        private void ZalteFenWrite(byte[] wrData, int timeOut)
        {
            // Sets events for synchronisation.
            epOutEvents[0] = this.abortEvent;
            epOutEvents[1] = this.epOutTransfer.CompletionEvent;

            this.epOutTransfer.EndpointAddress = 0x01;

            bool succeeded = this.epOut.BeginTransfer(wrData, 0, wrData.Length, epOutTransfer);

            // Checks the state of the process.
            if (!succeeded)
            {
                // An error occurred while sending data.
                throw new JTAGException("USB transfer failed.");
            }

            // Block and waits for the transfer of data in the async mode to be finished.
            int index = WaitHandle.WaitAny(epOutEvents, timeOut, false);

            // Checks why the thread unblocked.
            if (index == 0 || index == WaitHandle.WaitTimeout)
            {
                // Abort event or timeout event.
                abortEvent.Reset();
                throw new JTAGException("USB transfer failed.");
            }

            this.epOut.FinishTransfer(epOutTransfer);

            // Checks the transfer status.
            if (this.epOutTransfer.TransferState != USBTransferState.TransferCompleted)
            {
                throw new JTAGException("USB transfer failed.");
            }
        }        

        /// <summary>
        /// Checks the USB device to see if the verification error has been detected in the latest verification operation.
        /// </summary>
        /// <returns>True if the device detects the verification error in the latest verification operation.</returns>
        /// <exception cref="JTAGException">Thrown when the method failed to receive verification status.</exception>
        private bool WasVerifyError()
        {
            this.ep0Transfer.EndpointAddress = 0x00;
            this.ep0Transfer.SetupPacket.Direction = USBTransferDirection.In;
            this.ep0Transfer.SetupPacket.RequestType = USBRequestType.Vendor;
            this.ep0Transfer.SetupPacket.Recipient = Recipient.Device;
            this.ep0Transfer.SetupPacket.bRequest = 20;
            this.ep0Transfer.SetupPacket.wValue = 0;
            this.ep0Transfer.SetupPacket.wIndex = 0;
            ep0.TransferData(verifyErrorBit, 0, verifyErrorBit.Length, ep0Transfer, 1000);

            if (this.ep0Transfer.TransferState != USBTransferState.TransferCompleted)
            {
                throw new JTAGException("USB transfer failed.");
            }

            if (verifyErrorBit[0] != 0)
            {
                // Verification state is asserted.
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Enables the specified mode of the JTAG interface on the cable.
        /// </summary>
        /// <param name="mode">Mode to be enabled.</param>
        /// <returns>True if the function succeeded.</returns>
        private bool EnableJTAGInterface(JTAGFunction mode)
        {
            byte[] byteBuffer = new byte[2];

            // Sends USB request to open the JTAG interface for read/write operation.
            this.ep0Transfer.EndpointAddress = 0x00;
            this.ep0Transfer.SetupPacket.Direction = USBTransferDirection.In;
            this.ep0Transfer.SetupPacket.RequestType = USBRequestType.Vendor;
            this.ep0Transfer.SetupPacket.Recipient = Recipient.Device;
            this.ep0Transfer.SetupPacket.bRequest = 16;
            this.ep0Transfer.SetupPacket.wValue = (ushort)mode;
            this.ep0Transfer.SetupPacket.wIndex = 0;
            ep0.TransferData(byteBuffer, 0, 1, ep0Transfer, 1000);

            // Checks the result.
            if (this.ep0Transfer.USBDStatus != 0 || byteBuffer[0] == 0)
            {
                // Unable to open the interface.
                return false;
            }

            // Purge the OUT/IN endpoint to prepare for JTAG data transfer.
            System.Threading.Thread.Sleep(1);
            this.epOut.Reset();
            this.epIn.Reset();

            // Sends USB request to prepare the JTAG interface for data transfer.
            this.ep0Transfer.EndpointAddress = 0x00;
            this.ep0Transfer.SetupPacket.Direction = USBTransferDirection.Out;
            this.ep0Transfer.SetupPacket.RequestType = USBRequestType.Vendor;
            this.ep0Transfer.SetupPacket.Recipient = Recipient.Device;
            this.ep0Transfer.SetupPacket.bRequest = 18;
            this.ep0Transfer.SetupPacket.wValue = 0;
            this.ep0Transfer.SetupPacket.wIndex = 0;
            ep0.TransferData(null, 0, 0, ep0Transfer, 1000);

            // Checks the result.
            if (this.ep0Transfer.USBDStatus != 0)
            {
                // Unable to open the interface.
                return false;
            }

            // Sends USB request to check the status of the mode set.
            this.ep0Transfer.EndpointAddress = 0x00;
            this.ep0Transfer.SetupPacket.Direction = USBTransferDirection.In;
            this.ep0Transfer.SetupPacket.RequestType = USBRequestType.Vendor;
            this.ep0Transfer.SetupPacket.Recipient = Recipient.Device;
            this.ep0Transfer.SetupPacket.bRequest = 3;
            this.ep0Transfer.SetupPacket.wValue = 0;
            this.ep0Transfer.SetupPacket.wIndex = 0;
            ep0.TransferData(byteBuffer, 0, byteBuffer.Length, ep0Transfer, 1000);

            // Checks the result.
            if (this.ep0Transfer.USBDStatus != 0 ||
                byteBuffer[0] != 1 || byteBuffer[1] == 0)
            {
                // Unable to open the interface.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Disables the JTAG interface on the cable.
        /// </summary>
        private void DisableJTAGInterface()
        {
            // Sends USB request to close the JTAG interface.
            this.ep0Transfer.EndpointAddress = 0x00;
            this.ep0Transfer.SetupPacket.Direction = USBTransferDirection.Out;
            this.ep0Transfer.SetupPacket.RequestType = USBRequestType.Vendor;
            this.ep0Transfer.SetupPacket.Recipient = Recipient.Device;
            this.ep0Transfer.SetupPacket.bRequest = 17;
            this.ep0Transfer.SetupPacket.wValue = 0;
            this.ep0Transfer.SetupPacket.wIndex = 0;
            ep0.TransferData(null, 0, 0, ep0Transfer, 1000);

            // Sets delay.
            System.Threading.Thread.Sleep(1);
        }

        /// <summary>
        /// Sets the JTAG operation mode.
        /// </summary>
        /// <param name="function">Function mode to be set.</param>
        /// <returns>True if successful.</returns>
        private bool SetJTAGMode(JTAGFunction function)
        {
            if (function != currentJTAGFunction)
            {
                byte[] ep0Buffer = new byte[1];

                // Sends USB request to set the JTAG mode.
                this.ep0Transfer.EndpointAddress = 0x00;
                this.ep0Transfer.SetupPacket.Direction = USBTransferDirection.Out;
                this.ep0Transfer.SetupPacket.RequestType = USBRequestType.Vendor;
                this.ep0Transfer.SetupPacket.Recipient = Recipient.Device;
                this.ep0Transfer.SetupPacket.bRequest = 19;
                this.ep0Transfer.SetupPacket.wValue = (ushort)function;
                this.ep0Transfer.SetupPacket.wIndex = 0;
                ep0.TransferData(null, 0, 0, ep0Transfer, 1000);

                if (ep0Transfer.TransferState != USBTransferState.TransferCompleted)
                {
                    return false;
                }

                // Waits for the mode change.
                System.Threading.Thread.Sleep(1);
                
                // Sends USB request to check the status of the mode set.
                this.ep0Transfer.EndpointAddress = 0x00;
                this.ep0Transfer.SetupPacket.Direction = USBTransferDirection.In;
                this.ep0Transfer.SetupPacket.RequestType = USBRequestType.Vendor;
                this.ep0Transfer.SetupPacket.Recipient = Recipient.Device;
                this.ep0Transfer.SetupPacket.bRequest = 19;
                this.ep0Transfer.SetupPacket.wValue = 0;
                this.ep0Transfer.SetupPacket.wIndex = 0;
                ep0.TransferData(ep0Buffer, 0, ep0Buffer.Length, ep0Transfer, 1000);

                // Checks the result.
                if (ep0Transfer.TransferState != USBTransferState.TransferCompleted)
                {
                    return false;
                }
                if (ep0Buffer[0] != (byte)function)
                {
                    // Unable to change the mode. 
                    return false;
                }

                currentJTAGFunction = function;
            }

            return true;
        }

        /// <summary>
        /// Sets the header/trailer for instruction and data register.
        /// </summary>
        /// <param name="index">Device index of the device to be accessed.</param>
        /// <exception cref="JTAGException">Thrown when the method failed to execute the JTAG command.</exception>
        private void SelectJTAGDevice(int index)
        {
            this.HDRLength = deviceList.Count - index - 1;
            this.TDRLength = index;
            this.HIRLength = 0;
            this.TIRLength = 0;

            for (int i = index + 1; i < deviceList.Count; i++)
            {
                this.HIRLength += deviceList[i].InstructionRegisterLength;
            }

            for (int i = 0; i != index; i++)
            {
                this.TIRLength += deviceList[i].InstructionRegisterLength;
            }

            int bytes = 0;
            if (HDRLength > 0)
            {
                bytes = (HDRLength + 7) / 8;
                this.HDRTdi = new byte[bytes];
                this.HDRTdo = new byte[bytes];
                this.HDRMask = new byte[bytes];
                this.HDRSmask = new byte[bytes];

                FillMaskWithAllCares(this.HDRSmask, 0, HDRLength);

                for (int i = 0; i < bytes; i++)
                {
                    HDRTdi[i] = 0;
                    HDRTdo[i] = 0;
                    HDRMask[i] = 0;
                }
            }

            if (TDRLength > 0)
            {
                bytes = (TDRLength + 7) / 8;
                this.TDRTdi = new byte[bytes];
                this.TDRTdo = new byte[bytes];
                this.TDRMask = new byte[bytes];
                this.TDRSmask = new byte[bytes];

                FillMaskWithAllCares(this.TDRSmask, 0, TDRLength);

                for (int i = 0; i < bytes; i++)
                {
                    TDRTdi[i] = 0;
                    TDRTdo[i] = 0;
                    TDRMask[i] = 0;
                }
            }

            if (HIRLength > 0)
            {
                bytes = (HIRLength + 7) / 8;
                this.HIRTdi = new byte[bytes];
                this.HIRTdo = new byte[bytes];
                this.HIRMask = new byte[bytes];
                this.HIRSmask = new byte[bytes];

                FillMaskWithAllCares(this.HIRTdi, 0, HIRLength);
                FillMaskWithAllCares(this.HIRSmask, 0, HIRLength);

                for (int i = 0; i < bytes; i++)
                {
                    HIRTdo[i] = 0;
                    HIRMask[i] = 0;
                }
            }

            if (TIRLength > 0)
            {
                bytes = (TIRLength + 7) / 8;
                this.TIRTdi = new byte[bytes];
                this.TIRTdo = new byte[bytes];
                this.TIRMask = new byte[bytes];
                this.TIRSmask = new byte[bytes];

                FillMaskWithAllCares(this.TIRTdi, 0, TIRLength);
                FillMaskWithAllCares(this.TIRSmask, 0, TIRLength);

                for (int i = 0; i < bytes; i++)
                {
                    TIRTdo[i] = 0;
                    TIRMask[i] = 0;
                }
            }

            this.selectedDevice = index;
            this.selectedDeviceData = deviceList[index];
        }

        /// <summary>
        /// Fills the specified array with the data representing all-care mask.
        /// </summary>
        /// <param name="data">Byte array to be filled with the all-care data.</param>
        /// <param name="offset">Offset value to indicate from the beginning of the byte sequence.</param>
        /// <param name="bitLength">Number of bits to be considered.</param>
        /// <exception cref="ArgumentNullException">Thrown when the array argument is null.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when <paramref name="bitLength"/> is not positive.</exception>
        /// <exception cref="ArgumentException">Thrown when the array size is insufficient.</exception>
        private void FillMaskWithAllCares(byte[] data, int offset, int bitLength)
        {
            int byteSize = (bitLength + 7) / 8;

            if (bitLength <= 0)
            {
                throw new ArgumentOutOfRangeException("bitLength", "Length must be positive.");
            }
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            if (data.Length < offset + byteSize)
            {
                throw new ArgumentException("Invalid array size.", "data");
            }

            for (int i = 0; i < bitLength / 8; i++)
            {
                data[offset + i] = 0xFF;
            }
            if (bitLength % 8 != 0)
            {
                int temp = 0;
                for (int i = 0; i < bitLength % 8; i++)
                {
                    temp = temp << 1;
                    temp |= 1;
                }

                data[offset + byteSize - 1] = (byte)temp;
            }
        }

        /// <summary>
        /// Copies byte strings to the byte array with code for this cable inserted.
        /// </summary>
        /// <param name="tdi">Bit sequence to be serialized from the TDI pin.</param>
        /// <param name="tdiOffset">Offset value for the <paramref name="tdi"/> array.</param>
        /// <param name="tdo">Bit sequence to be compared against the TDO pin data.</param>
        /// <param name="tdoOffset">Offset value for the <paramref name="tdo"/> array.</param>
        /// <param name="mask">Bit sequence to be used as a mask against the TDO pin data and the bit sequence specified.</param>
        /// <param name="maskOffset">Offset value for the <paramref name="mask"/> array.</param>
        /// <param name="smask">Bit sequence to be used as a mask against the <paramref name="tdi"/> bit sequence.</param>
        /// <param name="smaskOffset">Offset value for the <paramref name="smask"/> array.</param>
        /// <param name="bitSize">Number of bits in the bit sequences. 
        /// (<paramref name="tdi"/>, <paramref name="tdo"/>, <paramref name="mask"/> or <paramref name="smask"/>)</param>
        /// <param name="exitFromShift">Flag that indicates whether this shifting is the last bit in the shift section.</param>
        /// <param name="dest">Array into which source data will be copied.</param>
        /// <param name="destOffset">Offset value for the array.</param>
        /// <exception cref="ArgumentNullException">Thrown when the array argument is null.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when the offset argument is negative.</exception>
        /// <exception cref="ArgumentException">Thrown when the size of the destination array is insufficient.</exception>
        private void CopyToArray(byte[] tdi, int tdiOffset, byte[] tdo, int tdoOffset, byte[] mask, int maskOffset,
            byte[] smask, int smaskOffset, int bitSize, bool exitFromShift, byte[] dest, int destOffset)
        {
            int byteSize = (bitSize + 7) / 8;

            if (dest == null)
            {
                throw new ArgumentNullException("dest");
            }
            if (tdi == null)
            {
                throw new ArgumentNullException("tdi");
            }
            if (bitSize <= 0)
            {
                throw new ArgumentOutOfRangeException("bitSize", "Size must be greater than zero.");
            }
            if (destOffset < 0)
            {
                throw new ArgumentOutOfRangeException("destOffset", "Offset value must be non-negative.");
            }
            if (tdiOffset < 0)
            {
                throw new ArgumentOutOfRangeException("tdiOffset", "Offset value must be non-negative.");
            }
            if (tdoOffset < 0)
            {
                throw new ArgumentOutOfRangeException("tdoOffset", "Offset value must be non-negative.");
            }
            if (maskOffset < 0)
            {
                throw new ArgumentOutOfRangeException("maskOffset", "Offset value must be non-negative.");
            }
            if (smaskOffset < 0)
            {
                throw new ArgumentOutOfRangeException("smaskOffset", "Offset value must be non-negative.");
            }
            if (dest.Length < destOffset + byteSize)
            {
                throw new ArgumentException("Invalid destination array size.");
            }
            if (tdi.Length < tdiOffset + byteSize)
            {
                throw new ArgumentException("Invalid TDI array size.");
            }
            if (tdo != null)
            {
                if (tdo.Length < tdoOffset + byteSize)
                {
                    throw new ArgumentException("Invalid TDO array size.");
                }
            }
            if (mask != null)
            {
                if (mask.Length < maskOffset + byteSize)
                {
                    throw new ArgumentException("Invalid MASK array size.");
                }
            }
            if (smask != null)
            {
                if (smask.Length < smaskOffset + byteSize)
                {
                    throw new ArgumentException("Invalid SMASK array size.");
                }
            }

            // Temporary storage for the byte's mask.
            byte currentMask = 0xFF;
            byte currentSmask = 0xFF;
            int temp = 0;

            // Fills the destination array with the compatible code.
            // If there is a remaining unused bit area at the end of the buffer,
            // there is some differences in checking and copying values between
            // the values for certain instruction shift and those for certain
            // data shift.
            if (tdo != null)    // IR / DR
            {
                for (int i = 0; i < byteSize - 1; i++)
                {
                    if (mask != null)
                    {
                        currentMask = mask[maskOffset++];
                    }
                    if (smask != null)
                    {
                        currentSmask = smask[smaskOffset++];
                    }

                    dest[destOffset++] = 0x07;
                    dest[destOffset++] = (byte)(tdi[tdiOffset++] & currentSmask);

                    // Adds buffer for transition state check.
                    if (tdoMode == TDOMode.Verify)
                    {
                        dest[destOffset++] = (byte)(tdo[tdoOffset++] & currentMask);
                        dest[destOffset++] = currentMask;
                    }
                    bitSize -= 8;
                }

                // Fills the last byte to be sent in accordance with the format described in the guide.
                for (int i = 0; i < bitSize; i++)
                {
                    temp = temp << 1;
                    temp |= 1;
                }
                currentMask = (byte)temp;
                currentSmask = (byte)temp;
                if (mask != null)
                {
                    currentMask = mask[maskOffset];
                }
                if (smask != null)
                {
                    currentSmask = smask[smaskOffset];
                }

                if (exitFromShift)
                {
                    dest[destOffset++] = (byte)((bitSize - 1) | 0x40);
                }
                else
                {
                    dest[destOffset++] = (byte)(bitSize - 1);
                }

                dest[destOffset++] = (byte)(tdi[tdiOffset] & currentSmask);

                // Adds buffer for transition state check.
                if (tdoMode == TDOMode.Verify)
                {
                    dest[destOffset++] = (byte)((tdo[tdoOffset] & currentMask) << (8 - bitSize));
                    dest[destOffset++] = (byte)(currentMask << (8 - bitSize));
                }
            } 
            else  // HDR/TDR Read Only
            {
                for (int i = 0; i < byteSize - 1; i++)
                {
                    if (smask != null)
                    {
                        currentSmask = smask[smaskOffset++];
                    }

                    dest[destOffset++] = 0x07;
                    dest[destOffset++] = (byte)(tdi[tdiOffset++] & currentSmask);

                    // Adds buffer for transition state check.
                    if (tdoMode == TDOMode.Verify)
                    {
                        dest[destOffset++] = 0x00;
                        dest[destOffset++] = 0x00;
                    }
                    bitSize -= 8;
                }

                // Fills the last byte to be sent in accordance with the format described in the guide.
                for (int i = 0; i < bitSize; i++)
                {
                    temp = temp << 1;
                    temp |= 1;
                }
                currentSmask = (byte)temp;
                if (smask != null)
                {
                    currentSmask = smask[smaskOffset];
                }

                if (exitFromShift)
                {
                    dest[destOffset++] = (byte)((bitSize - 1) | 0x40);
                }
                else
                {
                    dest[destOffset++] = (byte)(bitSize - 1);
                }

                dest[destOffset++] = (byte)(tdi[tdiOffset] & currentSmask);

                // Adds buffer for transition state check.
                if (tdoMode == TDOMode.Verify)
                {
                    dest[destOffset++] = 0x00;
                    dest[destOffset++] = 0x00;
                }
            }
        }

        /// <summary>
        /// Creates data for the device-specific packet to change the state from 
        /// first state to the second state.
        /// </summary>
        /// <param name="first">Source state of the TAP controller.</param>
        /// <param name="last">Destination state of the TAP controller.</param>
        /// <param name="data">Byte array contains the 
        /// device-specific packet data to change the state.</param>
        private void CreateStatePathData(TAPControllerState first, TAPControllerState last, out byte[] data)
        {
            // Gets the state path.
            int[] statePath = TAPController.GetDefaultStatePath(first, last);

            // Calculates the number of required bytes.
            int byteSize = (statePath.Length - 1 + 7) / 8;

            // Prepares the buffer big enough to hold the data.
            data = new byte[2 * byteSize];

            // Temporary storage for the state.
            int bitCount = 1;                    // Number of state transition at which the buffer is getting flushed.
            int temp = 0;                        // Temporary storage for buffer data.
            int bitIndex = 0;                    // Variable representing byte count at which buffer is to be flushed.
            int bitData;                         // Storage for current state matrix.
            int index = 0;                       // Data index.

            // Sets data.
            for (int i = 0; i < statePath.Length - 1; i++)
            {
                bitIndex++;

                bitData = TAPController.GetStateMatrixElement(statePath[i], statePath[i + 1]);
                if (bitData == 0xFF)
                {
                    throw new JTAGException("Invalid state transition.");
                }

                // Calculates the TDI byte.
                temp |= bitCount * bitData;
                bitCount <<= 1;

                // Flushes the buffer.        
                if (bitIndex == 8)
                {
                    data[index++] = 0x87;
                    data[index++] = (byte)temp;
                    bitIndex = 0;  // Resets counter and data.
                    bitCount = 1;
                    temp = 0;
                }
            }

            // Flushes the remaining data in the buffer.
            if (bitIndex > 0)
            {
                data[index++] = (byte)(((bitIndex - 1) & 0x07) | 0x80);
                data[index++] = (byte)temp;
            }
        }
        
        /// <summary>
        /// Closes the cable.
        /// </summary>
        /// <param name="checkOpened">Flag indicating whether the opened flag is to be checked.</param>
        /// <exception cref="JTAGException">Thrown when the method failed to execute the JTAG command.</exception>
        private void Close(bool checkOpened)
        {
            if (checkOpened)
            {
                if (!isOpened)
                {
                    // The cable is not opened. Does nothing.
                    return;
                }
            }

            // Aborts pending IO on the endpoints.
            epOut.AbortAndFinishPendingTransfers();
            epIn.AbortAndFinishPendingTransfers();
            ep0.AbortAndFinishPendingTransfers();
            // Releases a buffer left locked by a thread aborted before its transfer was pending.
            epOutTransfer.Unlock();
            epInTransfer.Unlock();
            ep0Transfer.Unlock();

            // Disables the JTAG interface.
            DisableJTAGInterface();

            // Sets the flag.
            isOpened = false;
        }
        #endregion

        /// <summary>
        /// This method is called when shutting down the cable.
        /// </summary>
        public void ShutDown()
        {
            if (Finished != null)
            {
                Finished();
            }
        }
    }
    #endregion
}
