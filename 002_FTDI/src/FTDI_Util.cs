using System;
using System.Runtime.InteropServices;

namespace FTDI {

/// <summary>
/// Win32 API externs and structures. used by the rest of the program.
/// </summary>
class WinAPI {
    /// <summary>
    /// Win32 API external functions
    /// </summary>
	#region API functions
	[ DllImport("kernel32")]
	[ return: MarshalAs(UnmanagedType.Bool) ]
	public static extern bool ReadFileEx (
		System.IntPtr hFile ,
		System.IntPtr lpBuffer ,
		uint nNumberOfBytesToRead ,
		System.IntPtr lpOverlapped,
        System.IntPtr lpCompletionRoutine);

    [DllImport("kernel32")]
    [ return: MarshalAs(UnmanagedType.Bool) ]
    public static extern bool ReadFile (
        System.IntPtr hFile ,
        System.IntPtr lpBuffer ,
        uint nNumberOfBytesToRead ,
        System.IntPtr lpNumberOfBytesRead,
        IntPtr lpOverlapped);
	#endregion
    #region API Structures
	/// <summary>
	/// These mirror the top-level enums in the same namespace, but they are public.
	/// </summary>
	public enum FT_PurgeConst {
		FT_PURGE_RX                         = 0x1,
		FT_PURGE_TX                         = 0x2
	}
	public enum FT_Status {
		FT_OK                               = 0x00,
		FT_INVALID_HANDLE                   = 0x01,
		FT_DEVICE_NOT_FOUND                 = 0x02,
		FT_DEVICE_NOT_OPENED                = 0x03,
		FT_IO_ERROR                         = 0x04,
		FT_INSUFFICIENT_RESOURCES           = 0x05,
		FT_INVALID_PARAMETER                = 0x06,
		FT_INVALID_BAUD_RATE                = 0x07,
		FT_DEVICE_NOT_OPENED_FOR_ERASE      = 0x08,
		FT_DEVICE_NOT_OPENED_FOR_WRITE      = 0x09,
		FT_FAILED_TO_WRITE_DEVICE           = 0x0A,
		FT_EEPROM_READ_FAILED               = 0x0B,
		FT_EEPROM_WRITE_FAILED              = 0x0C,
		FT_EEPROM_ERASE_FAILED              = 0x0D,
		FT_EEPROM_NOT_PRESENT               = 0x0E,
		FT_EEPROM_NOT_PROGRAMMED            = 0x0F,
		FT_INVALID_ARGS                     = 0x10,
		FT_NOT_SUPPORTED                    = 0x11,
		FT_OTHER_ERROR                      = 0x12
	};
	public enum FT_BitMode  {
		Reset               = 0x00,
		AsyncBitBang        = 0x01,
		MPSSE               = 0x02,
		SyncBitBang         = 0x04,
		MCUHostEmulation    = 0x08,
		OptoIsolated        = 0x10
	};

/// <summary>
/// The size is fixed at 80 bytes to match the buffer that openDevice allocates for GetCommState.
/// </summary>
[StructLayout(LayoutKind.Sequential,Size=80)]
public struct FTDCB {
    public uint mDCBlength ; /* sizeof(DCB)                     */
    public uint BaudRate ; /* current baud rate               */
    public uint AdditionalFlags ; /* additional flags:bit                     */
                /*  0: fBinary, binary mode assumed (should be 1)                     */
                /*  1: fParity, enable parity checking                     */
                /*  2: fOutxCtsFlow, enable CTS protocol                     */
                /*  3: fOutxDsrFlow, enable DSR protocol                     */
                /*  4-5: fDtrControl, DTR flow control type (00:Disable, 01:Enable, 10:Handshake)                     */
                /*  6: fDsrSensitivity, only receive when DSR is high                     */
                /*  7: fTXContinueOnXoff, Xoff continues Tx                     */
                /*  8: fOutX, Xon/Xoff out flow control                     */
                /*  9: fInX, Xon/Xoff in flow control                     */
                /* 10: fErrorChar, enable error replacement                     */
                /* 11: fNull, enable null stripping                     */
                /* 12-13: fRtsControl, RTS flow control (00:Disable, 01:Enable, 10:Handshake, 11:Toggle)                     */
                /* 14: fAbortOnError, abort all reads and writes on error                     */
                /* 15: fDummy2, reserved                     */
    public uint Reserved2 ; /* reserved; do not use                     */
    public uint XonLim ; /* transmit XON threshold                     */
    public uint XoffLim ; /* transmit XOFF threshold                     */
    public byte ByteSize ; /* number of bits/byte, 4-8                     */
    public byte Parity ; /* 0-4=no,odd,even,mark,space               */
    public byte StopBits ; /* 0,1,2 = 1, 1.5, 2                       */
    public sbyte XonChar ; /* Tx and Rx XON character                     */
    public sbyte XoffChar ; /* Tx and Rx XOFF character                     */
    public sbyte ErrorChar ; /* error replacement character                     */
    public sbyte EofChar ; /* end of input character                     */
    public sbyte EvtChar ; /* received event character                     */
    public System.UInt16 Reserved3 ; /* reserved; do not use                     */
};
    /// <summary>
    /// Size 20 covers five 32-bit fields in the Win32 COMMTIMEOUTS order. The order must not
    /// change, because StructureToPtr copies them in this sequence.
    /// </summary>
    [StructLayout(LayoutKind.Sequential,Size=20)]
    public struct COMMTIMEOUTS {
        public uint ReadIntervalTimeout;
        public uint ReadTotalTimeoutMultiplier;
        public uint ReadTotalTimeoutConstant; 
        public uint WriteTotalTimeoutMultiplier; 
        public uint WriteTotalTimeoutConstant; 
    };
    /// <summary>
    /// The field order follows the Win32 OVERLAPPED layout. Only hEvent is public.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct OVERLAPPED {
        uint Internal;
        uint InternalHigh;
        uint Offset;
        uint OffsetHigh;
        public System.IntPtr hEvent;
    }
    #endregion
}
}
