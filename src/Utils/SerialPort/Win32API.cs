/*
 * Defines the internal I/O control codes for serial port requests and the bit flags used in their
 * handshake and flow-control words. Callers combine and mask the flags with bitwise operators.
 */
namespace Utils.SerialPort {
    using System;

	/// <summary>
	/// Contains values used by the IOCT (Input/Output Control) functions.
	/// </summary>
	internal static class IOCTLCode {

		// The type of device being defined.
		private const uint FILE_DEVICE_SERIAL_PORT	= 0x0000001b;

        // The I/O operation will be performed by the I/O manager.
		private const uint METHOD_BUFFERED = 0x00000000;

        // No file system to check the validity of a request.
		private const uint FILE_ANY_ACCESS = 0x00000000;

		/// <summary>
		/// Each code is built from the private constants: the high word is FILE_DEVICE_SERIAL_PORT
		/// (0x1B), the access bits are FILE_ANY_ACCESS and the low two bits are METHOD_BUFFERED, so
		/// the function number starts at bit 2. For example, 0x001B0004 is function 1.
		/// </summary>
		public const uint SetBaudRate			=	0x001B0004;
		public const uint SetQueueSize			=	0x001B0008;
		public const uint SetLineControl		=	0x001B000C;
		public const uint SetBreakOn			=	0x001B0010;
		public const uint SetBreakOff			=	0x001B0014;
		public const uint SendImmediateChar		=	0x001B0018;
		public const uint SetTimeouts			=	0x001B001C;
		public const uint GetTimeouts			=	0x001B0020;
		public const uint SetDTR				=	0x001B0024;
		public const uint ClearDTR				=	0x001B0028;
		public const uint ResetDevice			=	0x001B002C;
		public const uint SetRTS				=	0x001B0030;
		public const uint ClearRTS				=	0x001B0034;
		public const uint SetXOFF				=	0x001B0038;
		public const uint SetXON				=	0x001B003C;
		public const uint GetWaitMask			=	0x001B0040;
		public const uint SetWaitMask			=	0x001B0044;
		public const uint WaitOnMask			=	0x001B0048;
		public const uint Purge					=	0x001B004C;
		public const uint GetBaudRate			=	0x001B0050;
		public const uint GetLineControl		=	0x001B0054;
		public const uint GetChars				=	0x001B0058;
		public const uint SetChars				=	0x001B005C;
		public const uint GetHandflow			=	0x001B0060;
		public const uint SetHandflow			=	0x001B0064;
		public const uint GetModemStatus		=	0x001B0068;
		public const uint GetCommStatus			=	0x001B006C;
		public const uint XOFFCounter			=	0x001B0070;
		public const uint GetProperties			=	0x001B0074;
		public const uint GetDTRRTS				=	0x001B0078;
		public const uint LSRMSTInsert			=	0x001B007C;
		/// <summary>
		/// The function numbers skip here: 0x8C shifted right by 2 is 35, while LSRMSTInsert above
		/// is 31.
		/// </summary>
		public const uint GetStats				=	0x001B008C;
		public const uint ClearStats			=	0x001B0090;
		public const uint GetModemControl		=	0x001B0094;
		public const uint SetModemControl		=	0x001B0098;
		public const uint SetFIFOControl		=	0x001B009C;
	}

	[FlagsAttribute()]
	internal enum ControlHandShake : uint {
		None = 0x00000000,
		DTRControl = 0x00000001,
		DTRHandShake = 0x00000002,
		/// <summary>
		/// DTRMask is DTRControl plus DTRHandShake, so masking with it isolates the two-bit DTR
		/// mode.
		/// </summary>
		DTRMask = 0x00000003,
		CTSHandShake = 0x00000008,
		DSRHandShake = 0x00000010,
		DCDHandShake = 0x00000020,
		/// <summary>
		/// OutHandshakeMask combines CTSHandShake, DSRHandShake and DCDHandShake (0x8 + 0x10 + 0x20
		/// = 0x38).
		/// </summary>
		OutHandshakeMask = 0x00000038,
		DSRSensitivity = 0x00000040,
		ErrorAbort = 0x80000000
	}

	[FlagsAttribute()]
	internal enum FlowReplace : uint {
		None = 0x00000000,
		AutoTransmit = 0x00000001,
		AutoReceive = 0x00000002,
		ErrorChar = 0x00000004,
		NullStripping = 0x00000008,
		BreakChar = 0x00000010,
		RTSControl = 0x00000040,
		RTSHandShake = 0x00000080,
		RTSMask = 0x000000c0,
		/// <summary>
		/// TransmitToggle equals RTSMask, with both RTS bits set, so it is a mode to compare
		/// against after masking rather than a separate bit.
		/// </summary>
		TransmitToggle = 0x000000c0,
		XoffContinue = 0x80000000
	}
}
