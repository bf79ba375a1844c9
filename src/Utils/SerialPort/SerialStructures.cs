using System;
using System.Runtime.InteropServices;

namespace Utils.SerialPort
{
	/// <summary>
	/// SERIAL_LINE_CONTROL (IOCTL_SERIAL_GET/SET_LINE_CONTROL): stop bits, parity and data bits.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class SERIAL_LINE_CONTROL
	{
		private byte stopBits;
		private byte parity;
		private byte wordLength;

		public SERIAL_LINE_CONTROL()
		{
			SetDefaultValues();
		}

		public SERIAL_LINE_CONTROL(SERIAL_LINE_CONTROL lineControl)
		{
			CopyFrom(lineControl);
		}

		public StopBits StopBits
		{
			get { return (StopBits)stopBits; }
			set { stopBits = (byte)value; }
		}

		public Parity Parity
		{
			get { return (Parity)parity; }
			set { parity = (byte)value; }
		}

		public byte WordLength
		{
			get { return wordLength; }
			set { wordLength = value; }
		}

		public void CopyFrom(SERIAL_LINE_CONTROL lineControl)
		{
			stopBits = lineControl.stopBits;
			parity = lineControl.parity;
			wordLength = lineControl.wordLength;
		}

		/// <summary>
		/// 8 data bits, no parity, one stop bit.
		/// </summary>
		public void SetDefaultValues()
		{
			stopBits = (byte)StopBits.One;
			parity = (byte)Parity.None;
			wordLength = 8;
		}
	}

	/// <summary>
	/// SERIAL_HANDFLOW (IOCTL_SERIAL_GET/SET_HANDFLOW): handshake and flow control.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public class SERIAL_HANDFLOW
	{
		private uint controlHandShake;
		private uint flowReplace;
		public int XonLimit;
		public int XoffLimit;

		public SERIAL_HANDFLOW()
		{
			SetDefaultValues();
		}

		public SERIAL_HANDFLOW(SERIAL_HANDFLOW handflow)
		{
			CopyFrom(handflow);
		}

		/// <summary>
		/// Sets the handshake lines and XON/XOFF flow control. Lines that take no part in the
		/// handshake are held on.
		/// </summary>
		public Handshake Handshake
		{
			set
			{
				controlHandShake &= ~(uint)(ControlHandShake.DTRMask | ControlHandShake.OutHandshakeMask);
				flowReplace &= ~(uint)(FlowReplace.RTSMask | FlowReplace.AutoTransmit | FlowReplace.AutoReceive);
				controlHandShake |= (uint)(((value & Handshake.HardwareDTR) != 0) ? ControlHandShake.DTRHandShake : ControlHandShake.DTRControl);
				flowReplace |= (uint)(((value & Handshake.HardwareRTS) != 0) ? FlowReplace.RTSHandShake : FlowReplace.RTSControl);
				if ((value & Handshake.HardwareCTS) != 0) controlHandShake |= (uint)ControlHandShake.CTSHandShake;
				if ((value & Handshake.HardwareDSR) != 0) controlHandShake |= (uint)ControlHandShake.DSRHandShake;
				if ((value & Handshake.HardwareDCD) != 0) controlHandShake |= (uint)ControlHandShake.DCDHandShake;
				if ((value & Handshake.TransmitXonXoff) != 0) flowReplace |= (uint)FlowReplace.AutoTransmit;
				if ((value & Handshake.ReceiveXonXoff) != 0) flowReplace |= (uint)FlowReplace.AutoReceive;
			}
		}

		/// <summary>
		/// Null characters are discarded on receipt.
		/// </summary>
		public bool StripNullChars
		{
			set
			{
				flowReplace &= ~(uint)FlowReplace.NullStripping;
				if (value) flowReplace |= (uint)FlowReplace.NullStripping;
			}
		}

		/// <summary>
		/// Reads and writes are aborted when an error occurs.
		/// </summary>
		public bool AbortOnError
		{
			set
			{
				controlHandShake &= ~(uint)ControlHandShake.ErrorAbort;
				if (value) controlHandShake |= (uint)ControlHandShake.ErrorAbort;
			}
		}

		public void CopyFrom(SERIAL_HANDFLOW handflow)
		{
			controlHandShake = handflow.controlHandShake;
			flowReplace = handflow.flowReplace;
			XonLimit = handflow.XonLimit;
			XoffLimit = handflow.XoffLimit;
		}

		/// <summary>
		/// No handshake, DTR and RTS on.
		/// </summary>
		public void SetDefaultValues()
		{
			controlHandShake = (uint)ControlHandShake.DTRControl;
			flowReplace = (uint)FlowReplace.RTSControl;
			XonLimit = 0;
			XoffLimit = 0;
		}
	}

	/// <summary>
	/// SERIAL_TIMEOUTS (IOCTL_SERIAL_GET/SET_TIMEOUTS), in milliseconds.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public class SERIAL_TIMEOUTS
	{
		public uint ReadIntervalTimeout;
		public uint ReadTotalTimeoutMultiplier;
		public uint ReadTotalTimeoutConstant;
		public uint WriteTotalTimeoutMultiplier;
		public uint WriteTotalTimeoutConstant;

		public SERIAL_TIMEOUTS()
		{
			SetDefaultValues();
		}

		public SERIAL_TIMEOUTS(SERIAL_TIMEOUTS timeouts)
		{
			CopyFrom(timeouts);
		}

		public void CopyFrom(SERIAL_TIMEOUTS timeouts)
		{
			ReadIntervalTimeout = timeouts.ReadIntervalTimeout;
			ReadTotalTimeoutMultiplier = timeouts.ReadTotalTimeoutMultiplier;
			ReadTotalTimeoutConstant = timeouts.ReadTotalTimeoutConstant;
			WriteTotalTimeoutMultiplier = timeouts.WriteTotalTimeoutMultiplier;
			WriteTotalTimeoutConstant = timeouts.WriteTotalTimeoutConstant;
		}

		/// <summary>
		/// No time-outs.
		/// </summary>
		public void SetDefaultValues()
		{
			ReadIntervalTimeout = 0;
			ReadTotalTimeoutMultiplier = 0;
			ReadTotalTimeoutConstant = 0;
			WriteTotalTimeoutMultiplier = 0;
			WriteTotalTimeoutConstant = 0;
		}
	}

	/// <summary>
	/// SERIAL_CHARS (IOCTL_SERIAL_GET/SET_CHARS): the special characters.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class SERIAL_CHARS
	{
		public byte EofChar;
		public byte ErrorChar;
		public byte BreakChar;
		public byte EventChar;
		public byte XonChar;
		public byte XoffChar;

		public SERIAL_CHARS()
		{
			SetDefaultValues();
		}

		public SERIAL_CHARS(SERIAL_CHARS chars)
		{
			CopyFrom(chars);
		}

		public void CopyFrom(SERIAL_CHARS chars)
		{
			EofChar = chars.EofChar;
			ErrorChar = chars.ErrorChar;
			BreakChar = chars.BreakChar;
			EventChar = chars.EventChar;
			XonChar = chars.XonChar;
			XoffChar = chars.XoffChar;
		}

		/// <summary>
		/// XON is DC1 (0x11), XOFF is DC3 (0x13), the others are 0.
		/// </summary>
		public void SetDefaultValues()
		{
			EofChar = 0;
			ErrorChar = 0;
			BreakChar = 0;
			EventChar = 0;
			XonChar = 0x11;
			XoffChar = 0x13;
		}
	}

	/// <summary>
	/// SERIAL_BAUD_RATE (IOCTL_SERIAL_GET/SET_BAUD_RATE).
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public class SERIAL_BAUD_RATE
	{
		public int BaudRate;
	}

	/// <summary>
	/// SERIAL_QUEUE_SIZE (IOCTL_SERIAL_SET_QUEUE_SIZE): driver buffer sizes in bytes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public class SERIAL_QUEUE_SIZE
	{
		public int InSize;
		public int OutSize;
	}

	/// <summary>
	/// SERIAL_STATUS (IOCTL_SERIAL_GET_COMMSTATUS): errors and queue fill, 20 bytes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public class SERIAL_STATUS
	{
		public SerialError Errors;
		private uint holdReasons;
		public int AmountInInQueue;
		public int AmountInOutQueue;
		[MarshalAs(UnmanagedType.U1)]
		public bool EofReceived;
		[MarshalAs(UnmanagedType.U1)]
		public bool WaitForImmediate;
	}

	/// <summary>
	/// SERIAL_COMMPROP (IOCTL_SERIAL_GET_PROPERTIES): the driver's properties, 64 bytes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public class SERIAL_COMMPROP
	{
		public ushort PacketLength;
		public ushort PacketVersion;
		public uint ServiceMask;
		public uint Reserved1;
		public int MaxTxQueue;
		public int MaxRxQueue;
		public int MaxBaud;
		public ProviderSubType ProvSubType;
		public ProviderCapability ProvCapabilities;
		public SettableParameter SettableParams;
		public SettableBaud SettableBaud;
		public ushort SettableData;
		public ushort SettableStopParity;
		public int CurrentTxQueueSize;
		public int CurrentRxQueueSize;
		public uint ProvSpec1;
		public uint ProvSpec2;
		public ushort ProvChar;
	}

	/// <summary>
	/// Data of the <see cref="SerialPort.DataReceived"/> event.
	/// </summary>
	public class SerialDataReceivedEventArgs : EventArgs
	{
		public int BytesInRxBuffer;
		public bool IsEventCharReceived;
		public bool IsEofCharReceived;
	}

	/// <summary>
	/// Data of the <see cref="SerialPort.ErrorReceived"/> event.
	/// </summary>
	public class SerialErrorReceivedEventArgs : EventArgs
	{
		public SerialError Error;
	}

	/// <summary>
	/// Data of the <see cref="SerialPort.PinChanged"/> event.
	/// </summary>
	public class SerialPinChangedEventArgs : EventArgs
	{
		public SerialPinChange PinChange;
	}
}
