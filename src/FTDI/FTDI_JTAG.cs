using System;
using System.Collections.Generic;

using DeviceDatabase;

using CableInterface.JTAG;

namespace FTDI
{
	/// <summary>
	/// A MPSSE-based JTAG cable (FTDI chip).
	/// </summary>
	internal class FTDI_JTAG : IJTAG
	{

		/// <summary>
		/// Occurs when the ShutDown method is called.
		/// </summary>
		public event FinishedDelegate Finished;

		/// <summary>
		/// The JTAGDeviceDatabase object that is used to construct a valid JTAG chain.
		/// </summary>
		/// <remarks>
		/// This object must be set if DetectJTAGChain is enabled.
		/// </remarks>
		public JTAGDeviceDatabase DeviceDatabase
		{
			set
			{
				if (isDisposed != 0)
				{
					throw new System.ObjectDisposedException(this.ToString());
				}
				if (isOpened)
				{
					throw new System.InvalidOperationException("JTAG chain is opened.");
				}
				if (value == null)
				{
					throw new System.ArgumentNullException();
				}
				deviceDatabase = value;
			}
		}

		/// <summary>
		/// Attribute for automatically detecting a JTAG chain.
		/// </summary>
		public bool DetectJTAGChain
		{
			get
			{
				if (isDisposed != 0)
				{
					throw new System.ObjectDisposedException(this.ToString());
				}
				return detectJTAGChain;
			}
			set
			{
				if (isDisposed != 0)
				{
					throw new System.ObjectDisposedException(this.ToString());
				}
				if (isOpened)
				{
					throw new System.InvalidOperationException("JTAG chain is opened.");
				}
				detectJTAGChain = value;
			}
		}

		/// <summary>
		/// Attribute for entering the data/instruction register before the shift phase.
		/// </summary>
		public bool StateTransitionBeforeShift
		{
			get
			{
				if (isDisposed != 0)
				{
					throw new System.ObjectDisposedException(this.ToString());
				}
				return stateTransitionBeforeShift;
			}
			set
			{
				if (isDisposed != 0)
				{
					throw new System.ObjectDisposedException(this.ToString());
				}
				if (isOpened)
				{
					throw new System.InvalidOperationException("JTAG chain is opened.");
				}
				stateTransitionBeforeShift = value;
			}
		}

		/// <summary>
		/// Attribute for entering another state after the shift phase.
		/// </summary>
		public bool StateTransitionAfterShift
		{
			get
			{
				if (isDisposed != 0)
				{
					throw new System.ObjectDisposedException(this.ToString());
				}
				return stateTransitionAfterShift;
			}
			set
			{
				if (isDisposed != 0)
				{
					throw new System.ObjectDisposedException(this.ToString());
				}
				if (isOpened)
				{
					throw new System.InvalidOperationException("JTAG chain is opened.");
				}
				stateTransitionAfterShift = value;
			}
		}

		/// <summary>
		/// Attribute for scanning headers and trailers in ScanIR and ScanDR methods.
		/// </summary>
		/// <remarks>
		/// The TDI, TDO, MASK, SMASK values and the bit length of the custom headers and trailers must be set before
		/// scanning headers and trailers.
		/// </remarks>
		public bool UseCustomHeadersAndTrailers
		{
			get
			{
				if (isDisposed != 0)
				{
					throw new System.ObjectDisposedException(this.ToString());
				}
				// Disabling the use of custom headers and trailers is allowed in any time and any state.
				return useCustomHeadersAndTrailers;
			}
			set
			{
				if (isDisposed != 0)
				{
					throw new System.ObjectDisposedException(this.ToString());
				}
				// Setting the use of custom headers and trailers is allowed in any time and any state.
				// However, if the header/trailer values are not set, a JTAGException is thrown
				// in ScanIR or ScanDR method.
				useCustomHeadersAndTrailers = value;
			}
		}

		/// <summary>
		/// Attribute for checking if the number of bits in the data stream written by ScanIR method
		/// is equal to the instruction register length of the selected device.
		/// </summary>
		public bool InstructionLengthCheck
		{
			get
			{
				if (isDisposed != 0)
				{
					throw new System.ObjectDisposedException(this.ToString());
				}
				// Disabling instruction length check is allowed in any time and any state.
				return instructionLengthCheck;
			}
			set
			{
				if (isDisposed != 0)
				{
					throw new System.ObjectDisposedException(this.ToString());
				}
				// Setting instruction length check is allowed in any time and any state.
				instructionLengthCheck = value;
			}
		}

		/// <summary>
		/// Attribute for checking if outputs of JTAG device are at a stable state when waiting
		/// in Pause-DR or Pause-IR state.
		/// </summary>
		public bool StableStateCheck
		{
			get
			{
				if (isDisposed != 0)
				{
					throw new System.ObjectDisposedException(this.ToString());
				}
				// Disabling stable state check is allowed in any time and any state.
				return stableStateCheck;
			}
			set
			{
				if (isDisposed != 0)
				{
					throw new System.ObjectDisposedException(this.ToString());
				}
				// Setting stable state check is allowed in any time and any state.
				stableStateCheck = value;
			}
		}

		/// <summary>
		/// Gets or sets the TDO mode for ScanIR and ScanDR methods.
		/// </summary>
		public TDOMode TDOMode
		{
			get
			{
				if (isDisposed != 0)
				{
					throw new System.ObjectDisposedException(this.ToString());
				}
				return tdoMode;
			}
			set
			{
				if (isDisposed != 0)
				{
					throw new System.ObjectDisposedException(this.ToString());
				}
				tdoMode = value;
			}
		}

		/// <summary>
		/// Gets or sets the TCK frequency (in number of pulses per second).
		/// </summary>
		/// <remarks>
		/// The default frequency is 1MHz.
		/// </remarks>
		public double TCKFrequency
		{
			get
			{
				if (isDisposed != 0)
				{
					throw new System.ObjectDisposedException(this.ToString());
				}
				if (!isOpened)
				{
					throw new System.InvalidOperationException("JTAG chain is not opened.");
				}
				return tckFrequency;
			}
			set
			{
				if (isDisposed != 0)
				{
					throw new System.ObjectDisposedException(this.ToString());
				}
				if (!isOpened)
				{
					throw new System.InvalidOperationException("JTAG chain is not opened.");
				}
				if (value <= 0)
				{
					throw new System.ArgumentException("TCK frequency must be positive.");
				}
				theDevice.MPSSE_SetTCKFreq((int)value);
				tckFrequency = value;
			}
		}

		/// <summary>
		/// Gets the current state of the TAP controller.
		/// </summary>
		/// <remarks>
		/// The initial state is TAPControllerState.TestLogicReset.
		/// </remarks>
		public TAPControllerState CurrentState
		{
			get
			{
				if (isDisposed != 0)
				{
					throw new System.ObjectDisposedException(this.ToString());
				}
				if (!isOpened)
				{
					throw new System.InvalidOperationException("JTAG chain is not opened.");
				}
				return currentState;
			}
		}

		/// <summary>
		/// Gets or sets the state that the TAP controller enters after an IR shift operation.
		/// </summary>
		/// <remarks>
		/// The default state is TAPControllerState.RunTestIdle.
		///
		/// The available values are the following states:
		///     TestLogicReset
		///     RunTestIdle
		///     DRPause
		///     IRPause
		/// </remarks>
		public TAPControllerState IREndState
		{
			get
			{
				if (isDisposed != 0)
				{
					throw new System.ObjectDisposedException(this.ToString());
				}
				if (!isOpened)
				{
					throw new System.InvalidOperationException("JTAG chain is not opened.");
				}
				return irEndState;
			}
			set
			{
				if (isDisposed != 0)
				{
					throw new System.ObjectDisposedException(this.ToString());
				}
				if (!isOpened)
				{
					throw new System.InvalidOperationException("JTAG chain is not opened.");
				}
				switch (value)
				{
					case TAPControllerState.TestLogicReset:
					case TAPControllerState.RunTestIdle:
					case TAPControllerState.DRPause:
					case TAPControllerState.IRPause:
						irEndState = value;
						break;
					default:
						throw new System.ArgumentException("Invalid end state.");
				}
			}
		}

		/// <summary>
		/// Gets or sets the state that the TAP controller enters after a DR shift operation.
		/// </summary>
		/// <remarks>
		/// The default state is TAPControllerState.RunTestIdle.
		///
		/// The available values are the following states:
		///     TestLogicReset
		///     RunTestIdle
		///     DRPause
		///     IRPause
		/// </remarks>
		public TAPControllerState DREndState
		{
			get
			{
				if (isDisposed != 0)
				{
					throw new System.ObjectDisposedException(this.ToString());
				}
				if (!isOpened)
				{
					throw new System.InvalidOperationException("JTAG chain is not opened.");
				}
				return drEndState;
			}
			set
			{
				if (isDisposed != 0)
				{
					throw new System.ObjectDisposedException(this.ToString());
				}
				if (!isOpened)
				{
					throw new System.InvalidOperationException("JTAG chain is not opened.");
				}
				switch (value)
				{
					case TAPControllerState.TestLogicReset:
					case TAPControllerState.RunTestIdle:
					case TAPControllerState.DRPause:
					case TAPControllerState.IRPause:
						drEndState = value;
						break;
					default:
						throw new System.ArgumentException("Invalid end state.");
				}
			}
		}

		/// <summary>
		/// Gets a value indicating if the JTAG chain is opened.
		/// </summary>
		public bool IsOpened
		{
			get
			{
				if (isDisposed != 0)
				{
					throw new System.ObjectDisposedException(this.ToString());
				}
				return isOpened;
			}
		}

		/// <summary>
		/// Attribute for the timeout and maximum time allowed for scanning data in ScanIR and ScanDR methods.
		/// </summary>
		/// <remarks>
		/// If the timeout value is equal to -1, no timeout occurs.
		/// </remarks>
		public int TimeOut
		{
			get
			{
				if (isDisposed != 0)
				{
					throw new System.ObjectDisposedException(this.ToString());
				}
				return timeOut;
			}
			set
			{
				if (isDisposed != 0)
				{
					throw new System.ObjectDisposedException(this.ToString());
				}
				if (value < -1)
				{
					throw new System.ArgumentOutOfRangeException("Invalit timeout value.");
				}
				timeOut = value;
			}
		}

		/// <summary>
		/// A maximum number of devices in a JTAG chain.
		/// </summary>
		/// <remarks>
		/// The default number is 16.
		/// </remarks>
		public int MaxJTAGDeviceNumber
		{
			get
			{
				if (isDisposed != 0)
				{
					throw new System.ObjectDisposedException(this.ToString());
				}
				return maxJTAGDeviceNumber;
			}
			set
			{
				if (isDisposed != 0)
				{
					throw new System.ObjectDisposedException(this.ToString());
				}
				// This caps the number of words read during chain detection in Open.
				if (value <= 0)
				{
					throw new System.ArgumentException("Number of devices must be positive.");
				}
				maxJTAGDeviceNumber = value;
			}
		}

		/// <summary>
		/// Gets the number of devices in the JTAG chain.
		/// </summary>
		/// <remarks>
		/// The number of devices is actualized after the Open and SelectedDevice methods are invoked.
		/// The return values correspond to the number of devices in the JTAG chain.
		///
		/// If chain detection is not enabled, the InvalidOperationException is thrown.
		/// </remarks>
		public int DeviceCount
		{
			get
			{
				if (isDisposed != 0)
				{
					throw new System.ObjectDisposedException(this.ToString());
				}
				if (!isOpened)
				{
					throw new System.InvalidOperationException("JTAG chain is not opened.");
				}
				if (!detectJTAGChain)
				{
					throw new System.InvalidOperationException("Devices in the JTAG chain are not identified.");
				}
				return deviceList.Count;
			}
		}

		/// <summary>
		/// Gets or sets the selected device in the JTAG chain (the selected device can be the only one device in the chain).
		/// </summary>
		/// <remarks>
		/// By selecting a device, the setting of header and trailer data corresponding to this selected device is automatically performed
		/// and the TAP controller is reset.
		///
		/// The first device enters the JTAG chain is index 0, and
		/// the last device enters the JTAG chain is index (DeviceCount - 1).
		///
		/// If chain detection is not enabled, the InvalidOperationException is thrown.
		/// </remarks>
		public int SelectedDevice
		{
			get
			{
				if (isDisposed != 0)
				{
					throw new System.ObjectDisposedException(this.ToString());
				}
				if (!isOpened)
				{
					throw new System.InvalidOperationException("JTAG chain is not opened.");
				}
				if (!detectJTAGChain)
				{
					throw new System.InvalidOperationException("JTAG chain detection is not enabled.");
				}
				return selectedDevice;
			}
			set
			{
				if (isDisposed != 0)
				{
					throw new System.ObjectDisposedException(this.ToString());
				}
				if (!isOpened)
				{
					throw new System.InvalidOperationException("JTAG chain is not opened.");
				}
				if (!detectJTAGChain)
				{
					throw new System.InvalidOperationException("JTAG chain detection is not enabled.");
				}
				// The index is checked against the list built by the last Open.
				if (value < 0 || value >= deviceList.Count)
				{
					throw new System.ArgumentException("Invalid device index.");
				}
				// Selecting the index that is already selected returns at once, without rebuilding
				// buffers or resetting the TAP controller.
				if (value == selectedDevice)
				{
					return;
				}
				// A new selection changes header and trailer lengths, so the controller is reset
				// to start from a known state with the new framing.
				SelectJTAGDevice(value);
				ResetTAPController();
			}
		}

		/// <summary>
		/// Gets the information about the selected device in the JTAG chain.
		/// </summary>
		/// <remarks>
		/// The return value corresponds to the information about the currently selected device in the JTAG chain.
		///
		/// If chain detection is not enabled, the InvalidOperationException is thrown.
		/// </remarks>
		public JTAGDeviceData SelectedDeviceData
		{
			get
			{
				if (isDisposed != 0)
				{
					throw new System.ObjectDisposedException(this.ToString());
				}
				if (!isOpened)
				{
					throw new System.InvalidOperationException("JTAG chain is not opened.");
				}
				if (!detectJTAGChain)
				{
					throw new System.InvalidOperationException("Devices in the JTAG chain are not identified.");
				}
				return selectedDeviceData;
			}
		}

		/// <summary>
		/// Gets the information about i-th (index) device in the JTAG chain.
		/// </summary>
		/// <remarks>
		/// The return value corresponds to the information about i-th (index) device in the JTAG chain.
		/// The first device enters the JTAG chain is index 0, and
		/// the last device enters the JTAG chain is index (DeviceCount - 1).
		///
		/// If chain detection is not enabled, the InvalidOperationException is thrown.
		/// </remarks>
		public JTAGDeviceData this[int i]
		{
			get
			{
				if (isDisposed != 0)
				{
					throw new System.ObjectDisposedException(this.ToString());
				}
				if (!isOpened)
				{
					throw new System.InvalidOperationException("JTAG chain is not opened.");
				}
				if (!detectJTAGChain)
				{
					throw new System.InvalidOperationException("Devices in the JTAG chain are not identified.");
				}
				if (i < 0 || i >= deviceList.Count)
				{
					throw new System.IndexOutOfRangeException();
				}
				return deviceList[i];
			}
		}

		private bool detectJTAGChain = true;
		private bool stateTransitionBeforeShift = true;
		private bool stateTransitionAfterShift = true;
		private bool stableStateCheck = true;
		private double tckFrequency = 1e6; /* 1 MHz */
		private TAPControllerState irEndState = TAPControllerState.RunTestIdle;
		private TAPControllerState drEndState = TAPControllerState.RunTestIdle;
		private int timeOut = -1;
		private int maxJTAGDeviceNumber = 16;
		private List<JTAGDeviceData> deviceList = new List<JTAGDeviceData>();
		private byte[] verifyErrorBit = new byte[1];

		/// <summary>
		/// Constructor of a MPSSE-based JTAG cable (FTDI chip).
		/// </summary>
		/// <param name="theDevice">FTDI device.</param>
		public FTDI_JTAG(FTDIDevice theDevice)
		{
			if (theDevice == null)
			{
				throw new ArgumentNullException("theDevice");
			}

			// The device object is held for the whole lifetime of this instance. Open opens it and
			// Close closes it.
			this.theDevice = theDevice;

			// Create state path transition data.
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
		/// Opens the JTAG chain.
		///
		/// If the JTAG chain is detected, the chain is constructed and the first device is selected.
		/// </summary>
		/// <remarks>
		/// Since all scanning methods work in the JTAG mode, no actual setting of the JTAG mode
		/// is performed by this method.
		/// </remarks>
		public void Open()
		{
			if (isDisposed != 0)
			{
				throw new System.ObjectDisposedException(this.ToString());
			}
			if (isOpened)
			{
				throw new System.InvalidOperationException("JTAG chain is already opened.");
			}
			if (detectJTAGChain && deviceDatabase == null)
			{
				throw new System.InvalidOperationException("JTAG device database object is not set.");
			}

			// Five TCK pulses with TMS high reach Test-Logic-Reset from any TAP state. Only the
			// low five bits of 0xFF are sent.
			const byte resetTMSBuffer = 0xFF;
			const int resetTMSLength = 5;
			byte[] resetTMS = { resetTMSBuffer };

			// The TMS bits are sent least-significant bit first: 0, 1, 0, 0. From Test-Logic-Reset
			// they go to Run-Test/Idle, Select-DR-Scan, Capture-DR and then Shift-DR. After a
			// reset every device has its identification or bypass register selected, so the next
			// DR shift reads out the identifiers.
			const byte shiftDRTMSBuffer = 0x02;
			const int shiftDRTMSLength = 4;
			byte[] shiftDRTMS = { shiftDRTMSBuffer };

			// (5 + 7) / 8 = 1 byte is enough to receive the five TDO bits read back during the
			// reset.
			byte[] dummyBuffer = new byte[(resetTMSLength + 7) / 8];

			// isOpened stays false until the very end, so every failure path below must call
			// Close(false). Close(true) would see the chain as not opened and return without
			// closing the FTDI device.
			isOpened = false;

			// Configure FTDI chip for MPSSE mode.
			if (!EnableJTAGInterface())
			{
				throw new JTAGException("Failed to enable the JTAG interface.");
			}

			// Set up TCK frequency.
			theDevice.MPSSE_SetTCKFreq((int) tckFrequency);

			#region Check JTAG Chain Stage

			// Reset the TAP controller, enter the SHIFT_DR stage and
			// read the IDCODEs of devices from the JTAG chain.
			if (detectJTAGChain)
			{
				// Clear device list.
				deviceList.Clear();

				// Set up JTAG for detection.
				byte[] TDI = { 0xFF, 0xFF, 0xFF, 0xFF }; // Bypass next device.
				const int detectionLength = 32; // 32-bit size (JTAG IDCODE size) detection.
				byte[] TDO = new byte[4];

				// Reset the TAP controller.
				try
				{
					theDevice.MPSSE_WriteTMSReadTDO(resetTMS, ref dummyBuffer, resetTMSLength, 1); // Reset TAP controller.
					theDevice.MPSSE_WriteTMSReadTDO(shiftDRTMS, ref dummyBuffer, shiftDRTMSLength, 1); // Entering the SHIFT-DR stage.
				}
				catch (Exception)
				{
					// The device was opened by EnableJTAGInterface, so it is closed before the
					// exception is passed on to the caller.
					Close(false);

					// Exception is thrown.
					throw;
				}

				// Detect until reaching the last device.
				int count = 0;
				uint ID = 0;
				JTAGDeviceData theDeviceData = null;
				while (true)
				{
					// The counter also counts the read that ends the scan, so each pass through
					// the loop, terminating or not, uses up one of the maxJTAGDeviceNumber reads.
					if (++count > maxJTAGDeviceNumber)
					{
						Close(false);

						// Exception is thrown.
						throw new JTAGException("JTAG chain contains too many devices.");
					}

					try
					{
						theDevice.MPSSE_WriteTDIReadTDO(TDI, ref TDO, detectionLength);
					}
					catch (Exception)
					{
						Close(false);

						// Exception is thrown.
						throw;
					}
					// The four TDO bytes arrive least-significant byte first, so bytes {0x01,
					// 0x02, 0x03, 0x04} form the 32-bit word 0x04030201.
					ID = TDO[0] + ((uint)TDO[1] << 8) + ((uint)TDO[2] << 16) + ((uint)TDO[3] << 24);

					// Found the last device from JTAG chain or no device connected.
					if (ID == 0xFFFFFFFF || ID == 0x00000000)
					{
						break;
					}
					else
					{
						// An identifier that the database does not resolve stops Open. No partial
						// chain is kept, so header and trailer lengths are never built from a
						// chain with an unknown instruction length.
						theDeviceData = deviceDatabase[ID];

						// Found unknown device in the JTAG chain.
						if (theDeviceData == null)
						{
							Close(false);

							// Exception is thrown.
							throw new JTAGException("Unknown device found in the JTAG chain.");
						}

						// The device is registered in the device database and
						// can be identified by the data contained in the TDO value.
						deviceList.Add(theDeviceData);
					}
				}

				// Exception is thrown if there is no device was found in the JTAG chain.
				if (deviceList.Count == 0)
				{
					Close(false);

					// Close connection with driver and jtag device.
					throw new JTAGException("No device found in the JTAG chain.");
				}

				// The first device enters the JTAG chain is index 0, and
				// the last device enters the JTAG chain is index (DeviceCount - 1).
				deviceList.Reverse();

				// The TAP controller should be in the DR-Shift state at this time.
				// Select the first device in the JTAG chain and set up
				// the header and trailer information.
				SelectJTAGDevice(0);
			}

			// Return to the Test-Logic-Reset stage.
			try
			{
				// Open always leaves the hardware in Test-Logic-Reset, and currentState follows it.
				theDevice.MPSSE_WriteTMSReadTDO(resetTMS, ref dummyBuffer, resetTMSLength, 1); // Reset TAP controller.
				currentState = TAPControllerState.TestLogicReset;
			}
			catch (Exception)
			{
				Close(false);

				// Exception is thrown.
				throw;
			}

			#endregion

			// This is reached only when every step has succeeded, so IsOpened never reports true
			// for a half-configured cable.
			isOpened = true;
		}

		/// <summary>
		/// Closes the JTAG chain.
		/// </summary>
		/// <remarks>
		/// Since all scanning methods work in the JTAG mode, no actual re-setting of the JTAG mode
		/// is performed by this method.
		/// </remarks>
		public void Close()
		{
			if (isDisposed != 0)
			{
				throw new System.ObjectDisposedException(this.ToString());
			}

			Close(true);
		}

		/// <summary>
		/// Closes the JTAG chain.
		/// </summary>
		/// <remarks>
		/// Since all scanning methods work in the JTAG mode, no actual re-setting of the JTAG mode
		/// is performed by this method.
		/// </remarks>
		private void Close(bool checkOpened)
		{
			// The public Close passes true, so closing a chain that is not opened does nothing.
			// Open's failure paths pass false to force the device closed.
			if (checkOpened && !isOpened)
			{
				return;
			}

			// Set FTDI chip to normal mode.
			DisableJTAGInterface();

			isOpened = false;
		}

		// Configure TDI/TDO data if detectJTAGChain == true.
		//
		/// <summary>
		/// Scans and changes instruction register of the JTAG chain.
		/// </summary>
		/// <param name="tdi">A byte array used to represent TDI data bit-stream. This array is least-significant bit first.</param>
		/// <param name="tdiOffset">An offset (in bytes) in TDI array.</param>
		/// <param name="tdo">A byte array used to represent expected TDO data or readback TDO data bit-stream. This array is least-significant bit first.</param>
		/// <param name="tdoOffset">An offset (in bytes) in TDO array.</param>
		/// <param name="mask">A byte array used to represent the MASK data. This array is least-significant bit first.</param>
		/// <param name="maskOffset">An offset (in bytes) in MASK array.</param>
		/// <param name="smask">A byte array used to represent the SMASK data (for serial data reading). This array is least-significant bit first.</param>
		/// <param name="smaskOffset">An offset (in bytes) in SMASK array.</param>
		/// <param name="bitSize">Number of bits of the data stream without the header and the trailer.</param>
		public void ScanIR(byte[] tdi, int tdiOffset, byte[] tdo, int tdoOffset, byte[] mask, int maskOffset, byte[] smask, int smaskOffset, int bitSize)
		{
			// inputLength is the number of bytes bitSize bits need. For 10 bits that is 2 bytes
			// past each offset.
			int inputLength = (bitSize + 7) / 8;

			if (isDisposed != 0)
			{
				throw new System.ObjectDisposedException(this.ToString());
			}

			if (!isOpened)
			{
				throw new System.InvalidOperationException("JTAG chain is not opened.");
			}

			// Check the validity of TDI, MASK, SMASK and BitSize arguments.
			if (tdi == null)
			{
				throw new System.ArgumentNullException("tdi");
			}
			if (bitSize <= 0)
			{
				throw new System.ArgumentOutOfRangeException("bitSize", "Length must be positive.");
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
			if (tdi.Length < tdiOffset + inputLength)
			{
				throw new System.ArgumentException("Invalid TDI array size.", "tdi");
			}
			if (tdo != null && tdo.Length < tdoOffset + inputLength)
			{
				throw new System.ArgumentException("Invalid TDO array size.", "tdo");
			}
			if (mask != null && mask.Length < maskOffset + inputLength)
			{
				throw new System.ArgumentException("Invalid MASK array size.", "mask");
			}
			if (smask != null && smask.Length < smaskOffset + inputLength)
			{
				throw new System.ArgumentException("Invalid SMASK array size.", "smask");
			}

			// Check if bitSize equals to instruction length in JTAG device database
			// when detectJTAGChain == true.
			if (detectJTAGChain && instructionLengthCheck && bitSize != selectedDeviceData.InstructionRegisterLength)
			{
				throw new JTAGException("Invalid instruction length.");
			}

			int HeaderLength = HIRLength;
			byte[] HeaderTdi = HIRTdi;
			byte[] HeaderTdo = HIRTdo;
			byte[] HeaderMask = HIRMask;
			byte[] HeaderSmask = HIRSmask;
			int TrailerLength = TIRLength;
			byte[] TrailerTdi = TIRTdi;
			byte[] TrailerTdo = TIRTdo;
			byte[] TrailerMask = TIRMask;
			byte[] TrailerSmask = TIRSmask;
			TAPControllerState theState = currentState;

			#region Check JTAG Chain Stage

			// When the move is enabled, any start state with a default path to Shift-IR is
			// accepted. Otherwise the caller must already be in Shift-IR.
			if (stateTransitionBeforeShift)
			{
				// Shift in specific instruction data.
				SetTAPControllerState(TAPControllerState.ShiftIR);
			}
			else
			{
				if (theState != TAPControllerState.ShiftIR)
				{
					throw new JTAGException("Invalid TAP controller state: " + theState.ToString());
				}
			}

			// Without chain detection no built-in header or trailer exists, so custom ones are
			// required no matter what UseCustomHeadersAndTrailers is set to.
			if (useCustomHeadersAndTrailers || !detectJTAGChain)
			{
				// Both header and trailer must have been set at least once. SetHIR or SetTIR with
				// bitSize 0 counts as set, with an empty length.
				if (customHIRSet && customTIRSet)
				{
					HeaderLength = customHIRLength;
					HeaderTdi = customHIRTdi;
					HeaderTdo = customHIRTdo;
					HeaderMask = customHIRMask;
					HeaderSmask = customHIRSmask;
					TrailerLength = customTIRLength;
					TrailerTdi = customTIRTdi;
					TrailerTdo = customTIRTdo;
					TrailerMask = customTIRMask;
					TrailerSmask = customTIRSmask;
				}
				else
				{
					throw new JTAGException("Custom instruction header/trailer is not set.");
				}
			}

			byte[] Data = new byte[0];
			int DataLength = 0;
			int TDIVal = 0;
			int lastBitIndex = 0;
			byte lastBitMask = 0;

			// The copies start at byte 0, so ComposeData can read from index 0 without knowing
			// about offsets. A null SMASK becomes an empty array.
			byte[] modifiedTdi = new byte[tdi.Length - tdiOffset];
			byte[] modifiedSmask = new byte[smask == null ? 0 : smask.Length - smaskOffset];
			for (int i = tdiOffset; i < tdi.Length; ++i)
			{
				modifiedTdi[i - tdiOffset] = tdi[i];
			}
			for (int i = smaskOffset; smask != null && i < smask.Length; ++i)
			{
				modifiedSmask[i - smaskOffset] = smask[i];
			}

			ComposeData(HeaderLength, HeaderTdi, HeaderSmask, bitSize, modifiedTdi, modifiedSmask, TrailerLength, TrailerTdi, TrailerSmask,
				ref DataLength, ref Data, ref TDIVal, ref lastBitIndex, ref lastBitMask);

			// Write TDI and TMS, read TDO.
			byte[] thisTDO = new byte[(DataLength + 1 + 7) / 8];

			theDevice.MPSSE_WriteTDIReadTDO(Data, ref thisTDO, DataLength);

			byte[] lastTDO = new byte[1];

			// A single TMS=1 pulse moves Shift-IR to Exit1-IR while TDIVal is driven on TDI. This
			// shifts in the last bit and leaves the shift state in one clock.
			theDevice.MPSSE_WriteTMSReadTDO(new byte[1] { 0x01 }, ref lastTDO, 1, TDIVal);

			// Merge the last bit into the array.
			thisTDO[lastBitIndex] |= (byte)((lastTDO[0] & 0x01) * lastBitMask);
			// The length is restored here so that DecomposeData and VerifyData walk all the bits,
			// including the last one.
			DataLength += 1;

			// This is set before SetTAPControllerState, because path lookup starts from
			// currentState. The exit pulse leaves the hardware in Exit1-IR.
			currentState = TAPControllerState.IRExit1;

			theState = irEndState;
			if (stateTransitionAfterShift)
			{
				SetTAPControllerState(theState);
			}

			// In ReadWrite mode a null tdo means the captured bits are discarded. In the other mode
			// tdo and mask hold the expected values and the bits to compare.
			bool verified = true;
			if (tdoMode == TDOMode.ReadWrite)
			{
				if (tdo != null)
				{
					// Readback TDO.
					byte[] readTdo = SkipBytes(tdo, tdoOffset);
					DecomposeData(HeaderLength, ref HeaderTdo, HeaderMask, bitSize, ref readTdo, SkipBytes(mask, maskOffset), TrailerLength, ref TrailerTdo, TrailerMask, DataLength, thisTDO);
					Array.Copy(readTdo, 0, tdo, tdoOffset, readTdo.Length);
				}
			}
			else
			{
				// Verify TDO.
				verified = VerifyData(HeaderLength, HeaderTdo, HeaderMask, bitSize, SkipBytes(tdo, tdoOffset), SkipBytes(mask, maskOffset), TrailerLength, TrailerTdo, TrailerMask, DataLength, thisTDO);
			}
			// If the controller is not moved after the shift, it stays in Exit1-IR. That is
			// recorded so the next state change starts from the right place.
			if (stateTransitionAfterShift)
			{
				currentState = irEndState;
			}
			else
			{
				currentState = TAPControllerState.IRExit1;
			}
			if (!verified)
			{
				throw new JTAGException("Verify error.");
			}

			#endregion
		}

		// Configure TDI/TDO data if detectJTAGChain == true.
		//
		/// <summary>
		/// Scans and changes data register of the JTAG chain.
		/// </summary>
		/// <param name="tdi">A byte array used to represent TDI data bit-stream. This array is least-significant bit first.</param>
		/// <param name="tdiOffset">A number of bytes to skip in TDI array.</param>
		/// <param name="tdo">A byte array used to represent expected TDO data or readback TDO data bit-stream. This array is least-significant bit first.</param>
		/// <param name="tdoOffset">A number of bytes to skip in TDO array.</param>
		/// <param name="mask">A byte array used to represent the MASK data. This array is least-significant bit first.</param>
		/// <param name="maskOffset">A number of bytes to skip in MASK array.</param>
		/// <param name="smask">A byte array used to represent the SMASK data (for serial data reading). This array is least-significant bit first.</param>
		/// <param name="smaskOffset">A number of bytes to skip in SMASK array.</param>
		/// <param name="bitSize">Number of bits of the data stream without the header and the trailer.</param>
		public void ScanDR(byte[] tdi, int tdiOffset, byte[] tdo, int tdoOffset, byte[] mask, int maskOffset, byte[] smask, int smaskOffset, int bitSize, ScanDRMode mode)
		{
			int inputLength = (bitSize + 7) / 8;

			if (isDisposed != 0)
			{
				throw new System.ObjectDisposedException(this.ToString());
			}

			if (!isOpened)
			{
				throw new System.InvalidOperationException("JTAG chain is not opened.");
			}

			// Check the validity of TDI, MASK, SMASK and BitSize arguments.
			if (tdi == null)
			{
				throw new System.ArgumentNullException("tdi");
			}
			if (bitSize <= 0)
			{
				throw new System.ArgumentOutOfRangeException("bitSize", "Length must be positive.");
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
			if (tdi.Length < tdiOffset + inputLength)
			{
				throw new System.ArgumentException("Invalid TDI array size.", "tdi");
			}
			if (tdo != null && tdo.Length < tdoOffset + inputLength)
			{
				throw new System.ArgumentException("Invalid TDO array size.", "tdo");
			}
			if (mask != null && mask.Length < maskOffset + inputLength)
			{
				throw new System.ArgumentException("Invalid MASK array size.", "mask");
			}
			if (smask != null && smask.Length < smaskOffset + inputLength)
			{
				throw new System.ArgumentException("Invalid SMASK array size.", "smask");
			}

			int HeaderLength = HDRLength;
			byte[] HeaderTdi = HDRTdi;
			byte[] HeaderTdo = HDRTdo;
			byte[] HeaderMask = HDRMask;
			byte[] HeaderSmask = HDRSmask;
			int TrailerLength = TDRLength;
			byte[] TrailerTdi = TDRTdi;
			byte[] TrailerTdo = TDRTdo;
			byte[] TrailerMask = TDRMask;
			byte[] TrailerSmask = TDRSmask;
			TAPControllerState theState = currentState;

			#region Check JTAG Chain Stage

			// Full and Head scans may start in a stable state and are moved into Shift-DR. Other
			// modes continue a scan in progress and must start in Shift-DR.
			if ((mode == ScanDRMode.Header) || (mode == ScanDRMode.DataRegister))
			{
				// Check start state.
				if (stateTransitionBeforeShift)
				{
					switch (theState)
					{
						case TAPControllerState.TestLogicReset:
						case TAPControllerState.RunTestIdle:
						case TAPControllerState.DRPause:
						case TAPControllerState.IRPause:
							break;
						default:
							throw new JTAGException("Invalid TAP controller state: " + theState.ToString());
					}
				}
				else
				{
					if (theState != TAPControllerState.ShiftDR)
					{
						throw new JTAGException("Invalid TAP controller state: " + theState.ToString());
					}
				}
			}
			else
			{
				if (theState != TAPControllerState.ShiftDR)
				{
					throw new JTAGException("Invalid TAP controller state: " + theState.ToString());
				}
			}

			if ((mode == ScanDRMode.Header) || (mode == ScanDRMode.DataRegister))
			{
				if (stateTransitionBeforeShift)
				{
					// Shift in specific data.
					SetTAPControllerState(TAPControllerState.ShiftDR);
				}
			}

			if (useCustomHeadersAndTrailers || !detectJTAGChain)
			{
				if (customHDRSet && customTDRSet)
				{
					HeaderLength = customHDRLength;
					HeaderTdi = customHDRTdi;
					HeaderTdo = customHDRTdo;
					HeaderMask = customHDRMask;
					HeaderSmask = customHDRSmask;
					TrailerLength = customTDRLength;
					TrailerTdi = customTDRTdi;
					TrailerTdo = customTDRTdo;
					TrailerMask = customTDRMask;
					TrailerSmask = customTDRSmask;
				}
				else
				{
					throw new JTAGException("Custom data header/trailer is not set.");
				}
			}

			byte[] Data = new byte[0];
			int DataLength = 0;
			int TDIVal = 0;
			int lastBitIndex = 0;
			byte lastBitMask = 0;

			byte[] modifiedTdi = new byte[tdi.Length - tdiOffset];
			byte[] modifiedSmask = new byte[smask == null ? 0 : smask.Length - smaskOffset];
			for (int i = tdiOffset; i < tdi.Length; ++i)
			{
				modifiedTdi[i - tdiOffset] = tdi[i];
			}
			for (int i = smaskOffset; smask != null && i < smask.Length; ++i)
			{
				modifiedSmask[i - smaskOffset] = smask[i];
			}

			// The header goes with the first segment and the trailer with the last one.
			if ((mode != ScanDRMode.Header) && (mode != ScanDRMode.DataRegister))
			{
				HeaderLength = 0;
			}
			if ((mode != ScanDRMode.Header) && (mode != ScanDRMode.DataRegisterTrailer))
			{
				TrailerLength = 0;
			}

			ComposeData(HeaderLength, HeaderTdi, HeaderSmask, bitSize, modifiedTdi, modifiedSmask, TrailerLength, TrailerTdi, TrailerSmask,
				ref DataLength, ref Data, ref TDIVal, ref lastBitIndex, ref lastBitMask);

			// Write TDI and TMS, read TDO.
			byte[] thisTDO = new byte[(DataLength + 1 + 7) / 8];

			theDevice.MPSSE_WriteTDIReadTDO(Data, ref thisTDO, DataLength);

			byte[] lastTDO = new byte[1];

			theDevice.MPSSE_WriteTMSReadTDO(new byte[1] { 0x01 }, ref lastTDO, 1, TDIVal);

			// Merge the last bit into the array.
			thisTDO[lastBitIndex] |= (byte)((lastTDO[0] & 0x01) * lastBitMask);
			DataLength += 1;

			// As in ScanIR, the exit pulse is a TMS=1 clock from Shift-DR, so the state becomes
			// Exit1-DR before any end-state move.
			currentState = TAPControllerState.DRExit1;

			theState = drEndState;
			if (stateTransitionAfterShift)
			{
				// Only Full and Tail scans move on to the DR end state. Head and middle segments
				// do not.
				if ((mode == ScanDRMode.Header) || (mode == ScanDRMode.DataRegisterTrailer))
				{
					SetTAPControllerState(theState);
				}
			}

			bool verified = true;
			if (tdoMode == TDOMode.ReadWrite)
			{
				if (tdo != null)
				{
					// Readback TDO.
					byte[] readTdo = SkipBytes(tdo, tdoOffset);
					DecomposeData(HeaderLength, ref HeaderTdo, HeaderMask, bitSize, ref readTdo, SkipBytes(mask, maskOffset), TrailerLength, ref TrailerTdo, TrailerMask, DataLength, thisTDO);
					Array.Copy(readTdo, 0, tdo, tdoOffset, readTdo.Length);
				}
			}
			else
			{
				// Verify TDO.
				verified = VerifyData(HeaderLength, HeaderTdo, HeaderMask, bitSize, SkipBytes(tdo, tdoOffset), SkipBytes(mask, maskOffset), TrailerLength, TrailerTdo, TrailerMask, DataLength, thisTDO);
			}
			// Head and middle segments go back from Exit1-DR to Shift-DR through Pause-DR and
			// Exit2-DR (TMS 0, 1, 0), which shifts nothing, so the next segment goes on.
			if ((mode == ScanDRMode.Header) || (mode == ScanDRMode.DataRegisterTrailer))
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
				theDevice.MPSSE_WriteTMSReadTDO(new byte[1] { 0x02 }, ref lastTDO, 3, 0);
				currentState = TAPControllerState.ShiftDR;
			}
			if (!verified)
			{
				throw new JTAGException("Verify error.");
			}

			#endregion
		}

		/// <summary>
		/// Sets the header in data register scans (pre-data data).
		/// </summary>
		/// <param name="tdi">A byte array used to represent TDI data bit-stream. This array is least-significant bit first.</param>
		/// <param name="tdo">A byte array used to represent expected TDO data or readback TDO data bit-stream. This array is least-significant bit first.</param>
		/// <param name="mask">A byte array used to represent the MASK data. This array is least-significant bit first.</param>
		/// <param name="smask">A byte array used to represent the SMASK data (for serial data reading). This array is least-significant bit first.</param>
		/// <param name="bitSize">Number of bits of the data stream.</param>
		/// <exception cref="System.ArgumentException">
		/// Throws an ArgumentException object if the length of array does not equal (bitSize + 7) / 8 (bits).
		/// </exception>
		public void SetHDR(byte[] tdi, byte[] tdo, byte[] mask, byte[] smask, int bitSize)
		{
			if (isDisposed != 0)
			{
				throw new System.ObjectDisposedException(this.ToString());
			}

			if (!isOpened)
			{
				throw new System.InvalidOperationException("JTAG chain is not opened.");
			}
			// Zero is allowed here, unlike in scans, and means an empty header.
			if (bitSize < 0)
			{
				throw new System.ArgumentOutOfRangeException("bitSize", "Length must be non-negative.");
			}

			int len = (bitSize + 7) / 8;

			// Zero length clears the stored arrays but still marks the header as set. ScanDR then
			// frames scans with an empty header rather than throwing.
			if (bitSize == 0)
			{
				// Clear settings.
				customHDRTdi = null;
				customHDRTdo = null;
				customHDRMask = null;
				customHDRSmask = null;
			}
			else if (tdi == null)
			{
				throw new System.ArgumentNullException("tdi");
			}
			else if (tdi.Length != len)
			{
				throw new System.ArgumentException("Invalid TDI array size.", "tdi");
			}
			else
			{
				// The caller's arrays are copied, so later changes to them do not affect the
				// scans.
				customHDRTdi = new byte[len];
				Array.Copy(tdi, customHDRTdi, tdi.Length);

				// Optional TDO, MASK and SMASK arrays must also be exactly (bitSize + 7) / 8 bytes
				// long. A null array clears any value stored before.
				if (tdo != null)
				{
					if (tdo.Length != len)
					{
						throw new System.ArgumentException("Invalid TDO array size.", "tdo");
					}
					else
					{
						customHDRTdo = new byte[len];
						Array.Copy(tdo, customHDRTdo, tdo.Length);
					}
				}
				else
				{
					customHDRTdo = null;
				}

				if (mask != null)
				{
					if (mask.Length != len)
					{
						throw new System.ArgumentException("Invalid MASK array size.", "mask");
					}
					else
					{
						customHDRMask = new byte[len];
						Array.Copy(mask, customHDRMask, mask.Length);
					}
				}
				else
				{
					customHDRMask = null;
				}

				if (smask != null)
				{
					if (smask.Length != len)
					{
						throw new System.ArgumentException("Invalid SMASK array size.", "smask");
					}
					else
					{
						customHDRSmask = new byte[len];
						Array.Copy(smask, customHDRSmask, smask.Length);
					}
				}
				else
				{
					customHDRSmask = null;
				}
			}

			// Length and flag are written last. An exception above leaves the length and the set
			// flag unchanged, but array fields already assigned in this call keep their new
			// values.
			customHDRLength = bitSize;
			customHDRSet = true;
		}

		/// <summary>
		/// Sets the header in instruction register scans (pre-instruction data).
		/// </summary>
		/// <param name="tdi">A byte array used to represent TDI data bit-stream. This array is least-significant bit first.</param>
		/// <param name="tdo">A byte array used to represent expected TDO data or readback TDO data bit-stream. This array is least-significant bit first.</param>
		/// <param name="mask">A byte array used to represent the MASK data. This array is least-significant bit first.</param>
		/// <param name="smask">A byte array used to represent the SMASK data (for serial data reading). This array is least-significant bit first.</param>
		/// <param name="bitSize">Number of bits of the data stream.</param>
		/// <exception cref="System.ArgumentException">
		/// Throws an ArgumentException object if the length of array does not equal (bitSize + 7) / 8 (bits).
		/// </exception>
		public void SetHIR(byte[] tdi, byte[] tdo, byte[] mask, byte[] smask, int bitSize)
		{
			if (isDisposed != 0)
			{
				throw new System.ObjectDisposedException(this.ToString());
			}

			if (!isOpened)
			{
				throw new System.InvalidOperationException("JTAG chain is not opened.");
			}
			// Zero is allowed and means an empty IR header.
			if (bitSize < 0)
			{
				throw new System.ArgumentOutOfRangeException("bitSize", "Length must be non-negative.");
			}

			int len = (bitSize + 7) / 8;

			if (bitSize == 0)
			{
				// Clear settings.
				customHIRTdi = null;
				customHIRTdo = null;
				customHIRMask = null;
				customHIRSmask = null;
			}
			else if (tdi == null)
			{
				throw new System.ArgumentNullException("tdi");
			}
			else if (tdi.Length != len)
			{
				throw new System.ArgumentException("Invalid TDI array size.", "tdi");
			}
			else
			{
				customHIRTdi = new byte[len];
				Array.Copy(tdi, customHIRTdi, tdi.Length);

				if (tdo != null)
				{
					if (tdo.Length != len)
					{
						throw new System.ArgumentException("Invalid TDO array size.", "tdo");
					}
					else
					{
						customHIRTdo = new byte[len];
						Array.Copy(tdo, customHIRTdo, tdo.Length);
					}
				}
				else
				{
					customHIRTdo = null;
				}

				if (mask != null)
				{
					if (mask.Length != len)
					{
						throw new System.ArgumentException("Invalid MASK array size.", "mask");
					}
					else
					{
						customHIRMask = new byte[len];
						Array.Copy(mask, customHIRMask, mask.Length);
					}
				}
				else
				{
					customHIRMask = null;
				}

				if (smask != null)
				{
					if (smask.Length != len)
					{
						throw new System.ArgumentException("Invalid SMASK array size.", "smask");
					}
					else
					{
						customHIRSmask = new byte[len];
						Array.Copy(smask, customHIRSmask, smask.Length);
					}
				}
				else
				{
					customHIRSmask = null;
				}
			}

			customHIRLength = bitSize;
			customHIRSet = true;
		}

		/// <summary>
		/// Sets the trailer in data register scans (post-data data).
		/// </summary>
		/// <param name="tdi">A byte array used to represent TDI data bit-stream. This array is least-significant bit first.</param>
		/// <param name="tdo">A byte array used to represent expected TDO data or readback TDO data bit-stream. This array is least-significant bit first.</param>
		/// <param name="mask">A byte array used to represent the MASK data. This array is least-significant bit first.</param>
		/// <param name="smask">A byte array used to represent the SMASK data (for serial data reading). This array is least-significant bit first.</param>
		/// <param name="bitSize">Number of bits of the data stream.</param>
		/// <exception cref="System.ArgumentException">
		/// Throws an ArgumentException object if the length of array does not equal (bitSize + 7) / 8 (bits).
		/// </exception>
		public void SetTDR(byte[] tdi, byte[] tdo, byte[] mask, byte[] smask, int bitSize)
		{
			if (isDisposed != 0)
			{
				throw new System.ObjectDisposedException(this.ToString());
			}

			if (!isOpened)
			{
				throw new System.InvalidOperationException("JTAG chain is not opened.");
			}
			// Zero is allowed and means an empty DR trailer.
			if (bitSize < 0)
			{
				throw new System.ArgumentOutOfRangeException("bitSize", "Length must be non-negative.");
			}

			int len = (bitSize + 7) / 8;

			if (bitSize == 0)
			{
				// Clear settings.
				customTDRTdi = null;
				customTDRTdo = null;
				customTDRMask = null;
				customTDRSmask = null;
			}
			else if (tdi == null)
			{
				throw new System.ArgumentNullException("tdi");
			}
			else if (tdi.Length != len)
			{
				throw new System.ArgumentException("Invalid TDI array size.", "tdi");
			}
			else
			{
				customTDRTdi = new byte[len];
				Array.Copy(tdi, customTDRTdi, tdi.Length);

				if (tdo != null)
				{
					if (tdo.Length != len)
					{
						throw new System.ArgumentException("Invalid TDO array size.", "tdo");
					}
					else
					{
						customTDRTdo = new byte[len];
						Array.Copy(tdo, customTDRTdo, tdo.Length);
					}
				}
				else
				{
					customTDRTdo = null;
				}

				if (mask != null)
				{
					if (mask.Length != len)
					{
						throw new System.ArgumentException("Invalid MASK array size.", "mask");
					}
					else
					{
						customTDRMask = new byte[len];
						Array.Copy(mask, customTDRMask, mask.Length);
					}
				}
				else
				{
					customTDRMask = null;
				}

				if (smask != null)
				{
					if (smask.Length != len)
					{
						throw new System.ArgumentException("Invalid SMASK array size.", "smask");
					}
					else
					{
						customTDRSmask = new byte[len];
						Array.Copy(smask, customTDRSmask, smask.Length);
					}
				}
				else
				{
					customTDRSmask = null;
				}
			}

			customTDRLength = bitSize;
			customTDRSet = true;
		}

		/// <summary>
		/// Sets the trailer in instruction register scans (post-instruction data).
		/// </summary>
		/// <param name="tdi">A byte array used to represent TDI data bit-stream. This array is least-significant bit first.</param>
		/// <param name="tdo">A byte array used to represent expected TDO data or readback TDO data bit-stream. This array is least-significant bit first.</param>
		/// <param name="mask">A byte array used to represent the MASK data. This array is least-significant bit first.</param>
		/// <param name="smask">A byte array used to represent the SMASK data (for serial data reading). This array is least-significant bit first.</param>
		/// <param name="bitSize">Number of bits of the data stream.</param>
		/// <exception cref="System.ArgumentException">
		/// Throws an ArgumentException object if the length of array does not equal (bitSize + 7) / 8 (bits).
		/// </exception>
		public void SetTIR(byte[] tdi, byte[] tdo, byte[] mask, byte[] smask, int bitSize)
		{
			if (isDisposed != 0)
			{
				throw new System.ObjectDisposedException(this.ToString());
			}

			if (!isOpened)
			{
				throw new System.InvalidOperationException("JTAG chain is not opened.");
			}
			// Zero is allowed and means an empty IR trailer.
			if (bitSize < 0)
			{
				throw new System.ArgumentOutOfRangeException("bitSize", "Length must be non-negative.");
			}

			int len = (bitSize + 7) / 8;

			if (bitSize == 0)
			{
				// Clear settings.
				customTIRTdi = null;
				customTIRTdo = null;
				customTIRMask = null;
				customTIRSmask = null;
			}
			else if (tdi == null)
			{
				throw new System.ArgumentNullException("tdi");
			}
			else if (tdi.Length != len)
			{
				throw new System.ArgumentException("Invalid TDI array size.", "tdi");
			}
			else
			{
				customTIRTdi = new byte[len];
				Array.Copy(tdi, customTIRTdi, tdi.Length);

				if (tdo != null)
				{
					if (tdo.Length != len)
					{
						throw new System.ArgumentException("Invalid TDO array size.", "tdo");
					}
					else
					{
						customTIRTdo = new byte[len];
						Array.Copy(tdo, customTIRTdo, tdo.Length);
					}
				}
				else
				{
					customTIRTdo = null;
				}

				if (mask != null)
				{
					if (mask.Length != len)
					{
						throw new System.ArgumentException("Invalid MASK array size.", "mask");
					}
					else
					{
						customTIRMask = new byte[len];
						Array.Copy(mask, customTIRMask, mask.Length);
					}
				}
				else
				{
					customTIRMask = null;
				}

				if (smask != null)
				{
					if (smask.Length != len)
					{
						throw new System.ArgumentException("Invalid SMASK array size.", "smask");
					}
					else
					{
						customTIRSmask = new byte[len];
						Array.Copy(smask, customTIRSmask, smask.Length);
					}
				}
				else
				{
					customTIRSmask = null;
				}
			}

			customTIRLength = bitSize;
			customTIRSet = true;
		}

		/// <summary>
		/// Sets the TAP controller into a specified stage.
		/// </summary>
		/// <param name="statePath">The state path in which the TAP controller goes through (valid values are 0,1,2,...,15).</param>
		/// <exception cref="System.InvalidOperationException">
		/// Throws an InvalidOperationException object if the current or any state transition is not allowed.
		/// </exception>
		public void SetTAPControllerState(int[] statePath)
		{
			if (isDisposed != 0)
			{
				throw new System.ObjectDisposedException(this.ToString());
			}

			if (!isOpened)
			{
				throw new System.InvalidOperationException("JTAG chain is not opened.");
			}
			if (statePath == null)
			{
				throw new System.ArgumentNullException("statePath");
			}
			// A path must hold at least one state, because its first element is checked against
			// the current state.
			if (statePath.Length == 0)
			{
				throw new System.ArgumentException("Invalid state path length.", "statePath");
			}

			SetTAPControllerState(statePath, 0);
		}

		/// <summary>
		/// Sets the TAP controller into a specified stage.
		/// </summary>
		/// <param name="statePath">The state path in which the TAP controller goes through.</param>
		/// <param name="offset">An offest of the state path in which the TAP controller starts.</param>
		/// <exception cref="System.ArgumentException">
		/// Throws an ArgumentException object if state path is null.
		/// This method does not check if the parameters are valid.
		/// </exception>
		/// <exception cref="System.InvalidOperationException">
		/// Throws an InvalidOperationException object if the current or any state transition is not allowed.
		/// </exception>
		private void SetTAPControllerState(int[] statePath, int offset)
		{
			if (statePath == null)
			{
				throw new System.ArgumentException("State path cannot be null.");
			}
			/*
			index: TCK
			->
			0:5		6:11	12:15	TCK	(TCKNumber(0), TCKNumber(1), TCKNumber(2))

			*/
			int tckBufferCount = (statePath.Length - offset + 5) / 6;
			// The TMS bits are packed six to a buffer, and tckBufferCount covers the transitions
			// from offset onward. For 13 transitions that is (13 + 5) / 6 = 3 buffers holding 6, 6
			// and 1 bits.
			byte[][] tckBuffer = new byte[tckBufferCount][];
			for (int i = 0; i < tckBuffer.Length; i++)
			{
				tckBuffer[i] = new byte[1];
			}
			int[] tckBitCount = new int[tckBufferCount];
			TAPControllerState currentState;
			for (int i = 0; i < tckBuffer.Length; i++)
			{
				tckBuffer[i][0] = 0x00;
			}
			int tckIndex = 0;
			byte tckBitMask = 0x01;
			for (int i = offset; i < statePath.Length; ++i)
			{
				currentState = this.currentState;

				byte TNext;
				// The first step is checked against the controller's current state, and each later
				// step against the state before it. So a path must begin with a state reachable
				// from currentState in one clock.
				if (i == offset)
				{
					TNext = TAPController.GetStateMatrixElement((int)currentState, statePath[i]);
				}
				else
				{
					TNext = TAPController.GetStateMatrixElement(statePath[i - 1], statePath[i]);
				}

				// GetStateMatrixElement gives the TMS value for a single-clock transition, or 0xFF
				// when no single clock joins the two states.
				if (TNext == 0xFF) // Invalid state transition.
				{
					throw new JTAGException("Invalid state transition.");
				}

				// The field is updated as each step is validated, before any TMS bits are sent.
				// The bits go out only after the whole path has passed validation.
				this.currentState = (TAPControllerState)statePath[i];

				if (TNext == 0x01)
				{
					tckBuffer[tckIndex][0] |= tckBitMask;
				}
				tckBitMask <<= 1;
				tckBitCount[tckIndex]++;
				// A buffer is closed once six bits have been written to it, when the mask reaches
				// 0x40.
				if (tckBitMask == 0x40)
				{
					tckIndex++;
					tckBitMask = 0x01;
				}
			}

			byte[] dummyBuffer = new byte[1];
			// Each buffer is a separate TMS write with TDI held at 1. The buffers go out in path
			// order.
			for (int i = 0; i < tckBuffer.Length; i++)
			{
				theDevice.MPSSE_WriteTMSReadTDO(tckBuffer[i], ref dummyBuffer, tckBitCount[i], 1);
			}
		}

		/// <summary>
		/// Sets the TAP controller into a specified stage.
		/// </summary>
		/// <param name="state">The state in which the TAP controller goes through (valid values are TAPController.TestLogicReset,
		/// TAPController.RunTestIdle, TAPController.DRPause, or TAPController.IRPause).</param>
		/// <exception cref="System.InvalidOperationException">
		/// Throws an InvalidOperationException object if the current or any state transition is not allowed.
		/// </exception>
		public void SetTAPControllerState(TAPControllerState state)
		{
			if (isDisposed != 0)
			{
				throw new System.ObjectDisposedException(this.ToString());
			}

			if (!isOpened)
			{
				throw new System.InvalidOperationException("JTAG chain is not opened.");
			}

			// Asking for the current state sends no clocks.
			if (state == currentState) // Current state == specified state.
			{
				return;
			}

			// The default path includes the start state itself, so the walk begins at offset 1 to
			// skip a transition from a state to itself.
			int[] statePath = TAPController.GetDefaultStatePath(currentState, state);

			SetTAPControllerState(statePath, 1);
		}

		/// <summary>
		/// Sets the TAP controller into a specified stage.
		/// </summary>
		/// <param name="state">The state in which the TAP controller goes through (valid values are 0,1,2,...,15).</param>
		/// <exception cref="System.InvalidOperationException">
		/// Throws an InvalidOperationException object if the current or any state transition is not allowed.
		/// </exception>
		public void SetTAPControllerState(int state)
		{
			if (isDisposed != 0)
			{
				throw new System.ObjectDisposedException(this.ToString());
			}

			if (!isOpened)
			{
				throw new System.InvalidOperationException("JTAG chain is not opened.");
			}

			if (state == (int)currentState) // Current state == specified state.
			{
				return;
			}

			int[] statePath = TAPController.GetDefaultStatePath(currentState, (TAPControllerState)state);

			SetTAPControllerState(statePath, 1);
		}


		/// <summary>
		/// Resets the TAP controller to its initial state (TestLogicReset).
		/// </summary>
		/// <exception cref="System.InvalidOperationException">
		/// Throws an InvalidOperationException object if the current or any state transition is not allowed.
		/// </exception>
		public void ResetTAPController()
		{
			if (isDisposed != 0)
			{
				throw new System.ObjectDisposedException(this.ToString());
			}

			if (!isOpened)
			{
				throw new System.InvalidOperationException("JTAG chain is not opened.");
			}

			const byte resetTMSBuffer = 0xFF;
			const int resetTMSLength = 5;
			// This is the same five-pulse TMS-high sequence that Open uses, and it ends in
			// Test-Logic-Reset from any state.
			byte[] resetTMS = { resetTMSBuffer };
			byte[] dummyBuffer = new byte[(resetTMSLength + 7) / 8];

			theDevice.MPSSE_WriteTMSReadTDO(resetTMS, ref dummyBuffer, resetTMSLength, 1);
			currentState = TAPControllerState.TestLogicReset;
		}

		/// <summary>
		/// Forces the specified number of TCK pulses.
		/// </summary>
		/// <param name="runState">The state of TAP controller when TCK pulses are forced (IR-PAUSE,
		/// DR-PAUSE, RUN-TEST/IDLE or TEST-LOGIC-RESET).</param>
		/// <param name="clkCount">The number of TCK pulses to be forced.</param>
		/// <param name="endState">The end state after the TCK pulses are forced (IR-PAUSE, DR-PAUSE, RUN-TEST/IDLE
		/// or TEST-LOGIC-RESET).</param>
		/// <exception cref="System.ArgumentException">
		/// Throws an ArgumentException object if run or end state is invalid.
		/// </exception>
		/// <exception cref="System.ArgumentOutOfRangeException">
		/// Throws an ArgumentOutOfRangeException object if runCount is not positive.
		/// </exception>
		public void RunTest(TAPControllerState runState, long clkCount, TAPControllerState endState)
		{
			if (isDisposed != 0)
			{
				throw new System.ObjectDisposedException(this.ToString());
			}

			if (!isOpened)
			{
				throw new System.InvalidOperationException("JTAG chain is not opened.");
			}
			// At least one pulse is needed, because chunk sizes are worked out from clkCount.
			if (clkCount <= 0) // Invalid number of TCK pulse.
			{
				throw new System.ArgumentOutOfRangeException("clkCount", "Number of TCK pulses must be positive.");
			}
			if (runState != TAPControllerState.TestLogicReset &&
				runState != TAPControllerState.RunTestIdle &&
				runState != TAPControllerState.IRPause &&
				runState != TAPControllerState.DRPause) // Invalid run state.
			{
				throw new System.ArgumentException("Invalid RUN state.", "runState");
			}
			if (endState != TAPControllerState.TestLogicReset &&
				endState != TAPControllerState.RunTestIdle &&
				endState != TAPControllerState.IRPause &&
				endState != TAPControllerState.DRPause) // Invalid end state.
			{
				throw new System.ArgumentException("Invalid END state.", "endState");
			}

			// If the controller is already in runState, no TMS clocks are sent before the pulses.
			if (currentState != runState)
			{
				SetTAPControllerState(runState); // Move to run state.
			}

			// Pulses go out in chunks of at most MAX_TAP_CLK_COUNT. For 70000 pulses this gives
			// divCount 3, with sizes 32767, 32767 and 2466.
			int divCount = (int) ((clkCount + MAX_TAP_CLK_COUNT - 1) / MAX_TAP_CLK_COUNT);

			byte[][] tdiBuffer = new byte[divCount][];
			int[] buffersLength = new int[divCount];
			int size;
			for (int i = 0; i < divCount; i++)
			{
				if (i == divCount - 1)
				{
					// The last chunk takes whatever is left, so the total is exactly clkCount. The
					// cast is done in long to avoid int overflow when clkCount is large.
					size = (int) (clkCount - (long)(divCount - 1) * MAX_TAP_CLK_COUNT);
				}
				else
				{
					size = MAX_TAP_CLK_COUNT;
				}
				// The TDI buffers start zeroed, so every clock drives TDI low while the controller
				// stays in runState.
				tdiBuffer[i] = new byte[(size + 7) / 8];
				buffersLength[i] = size;
			}

			// Dummy TDO buffer.
			// 32767 bytes is more than the largest chunk needs, which is (32767 + 7) / 8 bytes of
			// TDO.
			byte[] dummyBuffer = new byte[MAX_TAP_CLK_COUNT];

			for (int i = 0; i < divCount; i++)
			{
				theDevice.MPSSE_WriteTDIReadTDO(tdiBuffer[i], ref dummyBuffer, buffersLength[i]);
			}

			// If runState and endState are the same, no move is made after the pulses.
			if (currentState != endState)
			{
				SetTAPControllerState(endState);
			}
		}

		/// <summary>
		/// Forces the specified number of TCK pulses.
		/// </summary>
		/// <param name="clkCount">The number of TCK pulses to be forced.</param>
		/// <exception cref="System.ArgumentOutOfRangeException">
		/// Throws an ArgumentOutOfRangeException object if runCount is not positive.
		/// </exception>
		/// <remarks>
		/// The method uses the current state as the run state and the end state.
		/// </remarks>
		public void RunTest(long clkCount)
		{
			// The current state is used as both run and end state. It must be one of the four
			// stable states, or the call throws ArgumentException.
			RunTest(currentState, clkCount, currentState);
		}

		/// <summary>
		/// Returns the default TCK frequency.
		/// </summary>
		/// <returns>
		/// The value of the default TCK frequency.
		/// </returns>
		public double SetDefaultTCKFrequency()
		{
			if (isDisposed != 0)
			{
				throw new System.ObjectDisposedException(this.ToString());
			}

			if (!isOpened)
			{
				throw new System.InvalidOperationException("JTAG chain is not opened.");
			}

			/* 1 MHz */
			return 1e6;
		}

		public void Abort()
		{
		}

		/// <summary>
		/// Raises the Finished event.
		/// </summary>
		public void ShutDown()
		{
			// The handler is called on the calling thread. When no handler is attached, nothing
			// happens.
			if (Finished != null)
			{
				Finished();
			}
		}

		/// <summary>
		/// Free all the resources.
		/// </summary>
		public void Dispose()
		{
			// Interlocked.Exchange lets only the first Dispose close the chain, even when it is
			// called at the same time from several threads. Later calls do nothing.
			if (System.Threading.Interlocked.Exchange(ref isDisposed, 1) == 0)
			{
				Close(true);
			}
		}

		#region Own Method

		// Enable JTAG interface.
		private bool EnableJTAGInterface()
		{
			// The FTDI device is opened and set to MPSSE mode before any TCK setting or TMS write
			// in Open.
			theDevice.openDevice();
			theDevice.setBitMode(0x0B, (byte)FT_BitMode.MPSSE); // 11(TCK, TDI, TMS, Set low) 2(MPSSE bit mode)
			theDevice.setLatencyTimer(0x02); // 2ms latency timer
			theDevice.setBaudRate(6000000); // 6MHz
			theDevice.MPSSE_SetBitsAndDirections(0x0B, 0x08); // 11(TCK, TDI, TMS, Set low) 8(TDO input, others output)

			return true;
		}

		// Disable JTAG interface.
		private void DisableJTAGInterface()
		{
			theDevice.closeDevice();
		}

		/// <summary>
		/// Setting the JTAG mode of FTDI chip.
		/// </summary>
		/// <remarks>
		/// Since all scanning methods work in the JTAG mode, no actual setting of the JTAG mode
		/// is performed by this method.
		/// </remarks>
		private bool SetJTAGMode(JTAGFunction function)
		{
			currentJTAGFunction = function;

			return true;
		}

		/// <summary>
		/// Select a device in the JTAG chain and build header/trailer data.
		/// </summary>
		/// <param name="index">The device index in the JTAG chain.</param>
		private void SelectJTAGDevice(int index)
		{
			// In a DR scan each unselected device sits in bypass and adds one bit. Devices with a
			// higher index go into the header and lower indexes into the trailer. For three
			// devices with index 1 selected, HDRLength = 1 and TDRLength = 1. HIRLength is the
			// instruction length of device 2, and TIRLength is that of device 0.
			HDRLength = deviceList.Count - index - 1;
			TDRLength = index;
			HIRLength = 0;
			TIRLength = 0;
			for (int i = index + 1; i < deviceList.Count; i++)
			{
				HIRLength += deviceList[i].InstructionRegisterLength;
			}
			for (int i = 0; i < index; i++)
			{
				TIRLength += deviceList[i].InstructionRegisterLength;
			}

			int bufferSize = 0;
			// Buffers are rebuilt only for non-zero lengths. When a length is 0, ComposeData and
			// the other walkers take 0 bits from whatever array is left there.
			if (HDRLength > 0)
			{
				bufferSize = (HDRLength + 7) / 8;
				HDRTdi = new byte[bufferSize];
				HDRTdo = new byte[bufferSize];
				HDRMask = new byte[bufferSize];
				HDRSmask = new byte[bufferSize];
				// DR header and trailer bits shift zeros into the bypassed devices. SMASK marks
				// every bit, and MASK is all zero, so bypass output is never compared.
				FillMaskWithAllCares(HDRSmask, 0, HDRLength);
				for (int i = 0; i < bufferSize; i++)
				{
					HDRTdi[i] = 0x00;
					HDRTdo[i] = 0x00;
					HDRMask[i] = 0x00;
				}
			}
			if (TDRLength > 0)
			{
				bufferSize = (TDRLength + 7) / 8;
				TDRTdi = new byte[bufferSize];
				TDRTdo = new byte[bufferSize];
				TDRMask = new byte[bufferSize];
				TDRSmask = new byte[bufferSize];
				FillMaskWithAllCares(TDRSmask, 0, TDRLength);
				for (int i = 0; i < bufferSize; i++)
				{
					TDRTdi[i] = 0x00;
					TDRTdo[i] = 0x00;
					TDRMask[i] = 0x00;
				}
			}
			if (HIRLength > 0)
			{
				bufferSize = (HIRLength + 7) / 8;
				HIRTdi = new byte[bufferSize];
				HIRTdo = new byte[bufferSize];
				HIRMask = new byte[bufferSize];
				HIRSmask = new byte[bufferSize];
				// IR header and trailer bits are all ones. Under IEEE 1149.1 the all-ones
				// instruction is BYPASS, which keeps the unselected devices in bypass while the
				// selected device gets the real instruction.
				FillMaskWithAllCares(HIRTdi, 0, HIRLength);
				FillMaskWithAllCares(HIRSmask, 0, HIRLength);
				for (int i = 0; i < bufferSize; i++)
				{
					HIRTdo[i] = 0x00;
					HIRMask[i] = 0x00;
				}
			}
			if (TIRLength > 0)
			{
				bufferSize = (TIRLength + 7) / 8;
				TIRTdi = new byte[bufferSize];
				TIRTdo = new byte[bufferSize];
				TIRMask = new byte[bufferSize];
				TIRSmask = new byte[bufferSize];
				FillMaskWithAllCares(TIRTdi, 0, TIRLength);
				FillMaskWithAllCares(TIRSmask, 0, TIRLength);
				for (int i = 0; i < bufferSize; i++)
				{
					TIRTdo[i] = 0x00;
					TIRMask[i] = 0x00;
				}
			}

			// The index and its data are updated together, so SelectedDeviceData always describes
			// SelectedDevice.
			selectedDevice = index;
			selectedDeviceData = deviceList[index];
		}

		/// <summary>
		/// The bytes of data from offset on (null stays null).
		/// </summary>
		private static byte[] SkipBytes(byte[] data, int offset)
		{
			if (data == null || offset == 0)
			{
				return data;
			}
			byte[] result = new byte[data.Length - offset];
			Array.Copy(data, offset, result, 0, result.Length);
			return result;
		}

		/// <summary>
		/// Fill up entire data structure with ones.
		/// </summary>
		private void FillMaskWithAllCares(byte[] data, int offset, int bitLength)
		{
			// Whole bytes become 0xFF, and a partial last byte gets only its low bits set. For
			// bitLength 11 this gives 0xFF, 0x07.
			int bufferSize = (bitLength + 7) / 8;

			if (bitLength <= 0)
			{
				throw new System.ArgumentOutOfRangeException("bitLength", "Length must be positive.");
			}
			if (data == null)
			{
				throw new System.ArgumentNullException("data");
			}
			if (data.Length < offset + bufferSize)
			{
				throw new System.ArgumentException("Invalid array size.", "data");
			}

			for (int i = 0; i < (bitLength / 8); i++)
			{
				data[offset + i] = 0xFF;
			}

			if (bitLength % 8 != 0)
			{
				int mask = 0x00;
				for (int i = 0; i < (bitLength % 8); i++)
				{
					mask <<= 1;
					mask |= 0x01;
				}
				data[offset + bufferSize - 1] = (byte)mask;
			}
		}

		/// <summary>
		/// Creates state path transition data from specified source to the desired destination of the TAP controller.
		/// </summary>
		/// <param name="first">The first state of the TAP controller.</param>
		/// <param name="last">The last desired state of the TAP controller.</param>
		/// <param name="data">A byte-array containing bit sequence that represents the state path of the TAP controller.</param>
		private void CreateStatePathData(TAPControllerState first, TAPControllerState last, out byte[] data)
		{
			int[] statePath = TAPController.GetDefaultStatePath(first, last);

			// One TMS bit is needed per transition, which is one fewer than the number of states
			// in the path. The bits are packed least-significant bit first, eight to a byte.
			int length = (statePath.Length - 1 + 7) / 8; // Total bit / 8
			data = new byte[length];
			int bitMask = 1;
			int buffer = 0;
			int element = 0;
			int bitCount = 0;
			int index = 0;

			for (int i = 0; i < statePath.Length - 1; ++i)
			{
				++bitCount;
				element = TAPController.GetStateMatrixElement(statePath[i], statePath[i + 1]);
				// A default path containing a transition that no single clock can make throws
				// here, in the constructor, and not at scan time.
				if (element == 0xFF) // Invalid state transition
				{
					throw new JTAGException("Invalid state transition.");
				}
				buffer |= bitMask * element;
				bitMask <<= 1;

				if (bitCount == 8)
				{
					data[index++] = (byte)buffer;
					bitCount = 0;
					bitMask = 1;
					buffer = 0;
				}
			}

			// The bits left over when the count is not a multiple of 8 are flushed into the last
			// byte.
			if (bitCount > 0)
			{
				data[index++] = (byte)buffer;
			}
		}

		/// <summary>
		/// Compose header, data and trailer in a byte array.
		/// </summary>
		/// <param name="HeaderLength">The header length.</param>
		/// <param name="HeaderTdi">The header data.</param>
		/// <param name="HeaderSmask">The header SMASK data (for serial data reading).</param>
		/// <param name="bitcount">Length of data.</param>
		/// <param name="TDI">The data.</param>
		/// <param name="SMASK">The parameter for SMASK register (for serial reading).</param>
		/// <param name="TrailerLength">The trailer length.</param>
		/// <param name="TrailerTdi">The trailer data.</param>
		/// <param name="TrailerSmask">The trailer SMASK data (for serial data reading).</param>
		/// <param name="DataLength">The length of the composed byte-array.</param>
		/// <param name="Data">The composed byte-array.</param>
		/// <param name="TDIVal">The TDI value (0 or 1).</param>
		/// <param name="lastBitIndex">The index of the last bit.</param>
		private void ComposeData(int HeaderLength, byte[] HeaderTdi, byte[] HeaderSmask, int bitcount, byte[] TDI, byte[] SMASK, int TrailerLength,
			byte[] TrailerTdi, byte[] TrailerSmask, ref int DataLength, ref byte[] Data, ref int TDIVal, ref int lastBitIndex, ref byte lastBitMask)
		{
			// Bits are packed in the order header, data, trailer, each one least-significant bit
			// first. For a header of 1 bit, 8 data bits and a trailer of 2 bits, DataLength is 11
			// and Data needs 2 bytes.
			DataLength = HeaderLength + bitcount + TrailerLength;
			Data = new byte[(DataLength + 7) / 8];
			int index = 0;
			byte mask = 1;
			byte[] dataArray;

			// An item whose array is null adds no bits, and its bit positions stay zero, because a
			// fresh array starts cleared.
			for (int itemIndex = 0; itemIndex < 3; dataArray = null, ++itemIndex)
			{
				int count = 0;
				if (itemIndex == 0)
				{
					dataArray = HeaderTdi;
					count = HeaderLength;
				}
				else if (itemIndex == 1)
				{
					dataArray = TDI;
					count = bitcount;
				}
				else
				{
					dataArray = TrailerTdi;
					count = TrailerLength;
				}

				int bitCount = 0;
				if (dataArray != null && count > 0)
				{
					for (int i = 0; i < dataArray.Length; ++i)
					{
						// Least-significant bit first.
						for (int j = 1, k = 7; j <= 128 && k >= 0; j *= 2, k--)
						{
							// TDIVal ends up as the value of the last bit written. The callers
							// send that bit on TDI together with the TMS pulse that leaves the
							// shift state.
							TDIVal = (dataArray[i] & j) / j;
							Data[index] |= (byte)(mask * TDIVal); // Build Data array 
							// lastBitIndex and lastBitMask record where the final bit sits. In the
							// 11-bit example these are byte 1 and mask 0x04, and the callers merge
							// the TDO bit read during the exit pulse at that spot.
							lastBitIndex = index;
							lastBitMask = mask;
							mask *= 2;

							// mask is a byte, so doubling 0x80 wraps to 0. That wrap is what moves
							// writing on to the next byte.
							if (mask == 0)
							{
								mask = 1;
								++index;
							}
							bitCount++;
							// Only count bits are taken from each array. Bits past bitSize in the
							// last byte of a caller's array are ignored.
							if (bitCount >= count)
							{
								break;
							}
						}
						if (bitCount >= count)
						{
							break;
						}
					}
				}
			}

			// The last bit is shifted out together with the TMS transition.
			DataLength = DataLength - 1;
		}

		/// <summary>
		/// Verify the data in specific segaments of the data array.
		/// </summary>
		/// <param name="HeaderLength">Partition Length.</param>
		/// <param name="HeaderTdo">The partition data.</param>
		/// <param name="HeaderMask">The mask data for each bit.</param>
		/// <param name="bitcount">TDO partition length.</param>
		/// <param name="TDO">Verification data.</param>
		/// <param name="MASK">Mask data of TDO partition.</param>
		/// <param name="TrailerLength">Partition length.</param>
		/// <param name="TrailerTdo">The partition data.</param>
		/// <param name="TrailerMask">The mask data for each bit.</param>
		/// <param name="DataLength">The length of the array.</param>
		/// <param name="Data">The data array.</param>
		/// <returns>True if all masked bits match the expected data.</returns>
		private bool VerifyData(int HeaderLength, byte[] HeaderTdo, byte[] HeaderMask, int bitcount, byte[] TDO, byte[] MASK, int TrailerLength,
			byte[] TrailerTdo, byte[] TrailerMask, int DataLength, byte[] Data)
		{
			int index = 0;
			byte bitMask = 1;
			int count = 0;
			byte[] dataArray = null;
			byte[] maskArray = null;
			bool pass = true;

			for (int itemIndex = 0; itemIndex < 3; dataArray = null, ++itemIndex)
			{
				if (itemIndex == 0)
				{
					dataArray = HeaderTdo;
					maskArray = HeaderMask;
					count = HeaderLength;
				}
				else if (itemIndex == 1)
				{
					dataArray = TDO;
					maskArray = MASK;
					count = bitcount;
				}
				else
				{
					dataArray = TrailerTdo;
					maskArray = TrailerMask;
					count = TrailerLength;
				}
				int bitCount = 0;

				if (dataArray != null && count > 0)
				{
					for (int i = 0; i < dataArray.Length; ++i)
					{
						for (int j = 1; j <= 128; j *= 2)
						{
								// A null maskArray compares every bit.
								if (maskArray == null || (maskArray[i] & j) != 0)
								{
									// Verify against Mask if the mask bit is 1, skip verification if the mask is 0.
									if ((Data[index] & bitMask) / bitMask != (dataArray[i] & j) / j)
									{
										// Verify against the predefined data.
										// Set pass to false if data mismatches.
										pass = false;
									}
								}
							// bitMask is a byte, and the wrap from 0x80 to 0 moves reading on to the
							// next byte of Data.
							bitMask *= 2;
							if (bitMask == 0)
							{
								bitMask = 1;
								++index;
							}
							bitCount++;
							if (bitCount >= count)
							{
								break;
							}
						}
						if (bitCount >= count)
						{
							break;
						}
					}
				}
				else
				{
					// A section without an array still takes its count bits of Data.
					for (int k = 0; k < count; ++k)
					{
						bitMask *= 2;
						if (bitMask == 0)
						{
							bitMask = 1;
							++index;
						}
					}
				}
			}
			return pass;
		}

		/// <summary>
		/// Decompose the data in specific segaments of the data array.
		/// </summary>
		/// <param name="HeaderLength">Partition Length.</param>
		/// <param name="HeaderTdo">The partition data.</param>
		/// <param name="HeaderMask">The mask data for each bit.</param>
		/// <param name="bitcount">TDO partition length.</param>
		/// <param name="TDO">Verification data.</param>
		/// <param name="MASK">Mask data of TDO partition.</param>
		/// <param name="TrailerLength">Partition length.</param>
		/// <param name="TrailerTdo">The partition data.</param>
		/// <param name="TrailerMask">The mask data for each bit.</param>
		/// <param name="DataLength">The length of the array.</param>
		/// <param name="Data">The data array.</param>
		private void DecomposeData(int HeaderLength, ref byte[] HeaderTdo, byte[] HeaderMask, int bitcount, ref byte[] TDO, byte[] MASK,
			int TrailerLength, ref byte[] TrailerTdo, byte[] TrailerMask, int DataLength, byte[] Data)
		{
			int index = 0;
			byte bitMask = 1;
			byte[] dataArray;
			byte[] maskArray;
			int count;

			for (int itemIndex = 0; itemIndex < 3; ++itemIndex)
			{
				if (itemIndex == 0)
				{
					dataArray = HeaderTdo;
					maskArray = HeaderMask;
					count = HeaderLength;
				}
				else if (itemIndex == 1)
				{
					dataArray = TDO;
					maskArray = MASK;
					count = bitcount;
				}
				else
				{
					dataArray = TrailerTdo;
					maskArray = TrailerMask;
					count = TrailerLength;
				}
				int bitCount = 0;
				if (dataArray != null && count > 0)
				{
					for (int i = 0; i < dataArray.Length; ++i)
					{
						// Each output byte is cleared first, so unmasked bits read back as 0 and
						// not as stale values.
						dataArray[i] = 0;
						for (int j = 1; j <= 128; j *= 2)
						{
							if (maskArray == null || (maskArray[i] & j) != 0)
							{
								// Each masked bit is added at its own bit position. The positions
								// never overlap, so the addition acts the same as OR.
								dataArray[i] += (byte)(j * ((Data[index] & bitMask) / bitMask));
							}
							bitMask *= 2;

							if (bitMask == 0)
							{
								bitMask = 1;
								++index;
							}
							bitCount++;

							if (bitCount >= count) // Ignore unused bitcount portion
							{
								break;
							}
						}
						if (bitCount >= count)
						{
							break;
						}
					}
				}
				else
				{
					// A section without an array still takes its count bits of Data.
					for (int k = 0; k < count; ++k)
					{
						bitMask *= 2;
						if (bitMask == 0)
						{
							bitMask = 1;
							++index;
						}
					}
				}
			}
		}

		#endregion

		/// <summary>
		/// 32767 is the largest chunk length RunTest passes in a single TDI write.
		/// </summary>
		private const int MAX_TAP_CLK_COUNT = 32767;

		private FTDIDevice theDevice;
		private JTAGDeviceDatabase deviceDatabase;
		private bool useCustomHeadersAndTrailers = false;
		private bool instructionLengthCheck = false;
		private TDOMode tdoMode = TDOMode.ReadWrite;
		private TAPControllerState currentState = TAPControllerState.TestLogicReset;
		private bool isOpened = false;
		private int selectedDevice;
		private JTAGDeviceData selectedDeviceData;
		private byte[] readData;
		private byte[] writeData;
		private JTAGFunction currentJTAGFunction = JTAGFunction.Idle;
		private int isDisposed = 0;

		// Header/trailer data for ScanIR and ScanDR.
		// These values are changed when SelectJTAGDevice() method is invoked.
		// If chain detection is disabled, these values will be used in ScanIR and ScanDR methods.
		private int HIRLength = 0;
		private byte[] HIRTdi = null;
		private byte[] HIRTdo = null;
		private byte[] HIRMask = null;
		private byte[] HIRSmask = null;

		private int HDRLength = 0;
		private byte[] HDRTdi = null;
		private byte[] HDRTdo = null;
		private byte[] HDRMask = null;
		private byte[] HDRSmask = null;

		private int TIRLength = 0;
		private byte[] TIRTdi = null;
		private byte[] TIRTdo = null;
		private byte[] TIRMask = null;
		private byte[] TIRSmask = null;

		private int TDRLength = 0;
		private byte[] TDRTdi = null;
		private byte[] TDRTdo = null;
		private byte[] TDRMask = null;
		private byte[] TDRSmask = null;

		private int customHIRLength = 0;
		private byte[] customHIRTdi = null;
		private byte[] customHIRTdo = null;
		private byte[] customHIRMask = null;
		private byte[] customHIRSmask = null;

		private int customHDRLength = 0;
		private byte[] customHDRTdi = null;
		private byte[] customHDRTdo = null;
		private byte[] customHDRMask = null;
		private byte[] customHDRSmask = null;

		private int customTIRLength = 0;
		private byte[] customTIRTdi = null;
		private byte[] customTIRTdo = null;
		private byte[] customTIRMask = null;
		private byte[] customTIRSmask = null;

		private int customTDRLength = 0;
		private byte[] customTDRTdi = null;
		private byte[] customTDRTdo = null;
		private byte[] customTDRMask = null;
		private byte[] customTDRSmask = null;

		private bool customHDRSet = false;
		private bool customHIRSet = false;
		private bool customTDRSet = false;
		private bool customTIRSet = false;

		// Data used for state path transition of the TAP controller from
		// "specific state" to "DR/IR shift stage".
		private byte[] resetToDRShift = null; // (Reset --> DR Shift)
		private byte[] resetToIRShift = null; // (Reset --> IR Shift)
		private byte[] idleToDRShift = null; // (Idle --> DR Shift)
		private byte[] idleToIRShift = null; // (Idle --> IR Shift)
		private byte[] DRPauseToDRShift = null; // (DR Pause --> DR Shift)
		private byte[] DRPauseToIRShift = null; // (DR Pause --> IR Shift)
		private byte[] IRPauseToDRShift = null; // (IR Pause --> DR Shift)
		private byte[] IRPauseToIRShift = null; // (IR Pause --> IR Shift)
		private byte[] DRExit1ToReset = null; // (DR Exit 1 --> Reset)
		private byte[] DRExit1ToIdle = null; // (DR Exit 1 --> Idle)
		private byte[] DRExit1ToDRPause = null; // (DR Exit 1 --> DR Pause)
		private byte[] DRExit1ToIRPause = null; // (DR Exit 1 --> IR Pause)
		private byte[] IRExit1ToReset = null; // (IR Exit 1 --> Reset)
		private byte[] IRExit1ToIdle = null; // (IR Exit 1 --> Idle)
		private byte[] IRExit1ToDRPause = null; // (IR Exit 1 --> DR Pause)
		private byte[] IRExit1ToIRPause = null; // (IR Exit 1 --> IR Pause)

		private enum JTAGFunction
		{
			Idle = 0,
			ReadWrite = 1,
			Verify = 2,
		}
	}
}
