using System;
using System.Runtime.InteropServices;

namespace WinAPI {

/* Win32 structures and enums used by the FTD2XX W32 calls (FTDCB, FTTIMEOUTS, FTCOMSTAT and the
 * overlapped I/O). DCB, COMMTIMEOUTS and COMSTAT are formatted classes, because their wrappers
 * read them back with Marshal.PtrToStructure(IntPtr, object). */
    #region API Structures
/// <summary>
/// The 28-byte Win32 DCB. The bit fields of the flags dword are properties.
/// </summary>
[StructLayout(LayoutKind.Sequential,CharSet=CharSet.Ansi)]
public class DCB {
    public uint DCBlength = 28 ; /* sizeof(DCB)                     */
    public uint BaudRate ; /* current baud rate               */
    private uint Flags ; /* flags:bit                     */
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
    private ushort Reserved2 ; /* reserved; do not use                     */
    public ushort XonLim ; /* transmit XON threshold                     */
    public ushort XoffLim ; /* transmit XOFF threshold                     */
    public byte ByteSize ; /* number of bits/byte, 4-8                     */
    public byte Parity ; /* 0-4=no,odd,even,mark,space               */
    public byte StopBits ; /* 0,1,2 = 1, 1.5, 2                       */
    public char XonChar ; /* Tx and Rx XON character                     */
    public char XoffChar ; /* Tx and Rx XOFF character                     */
    public char ErrorChar ; /* error replacement character                     */
    public char EofChar ; /* end of input character                     */
    public char EvtChar ; /* received event character                     */
    private System.UInt16 Reserved3 ; /* reserved; do not use                     */

    public uint fParity { get{ return GetBits(1,1); } set{ SetBits(1,1,value); } }
    public uint fOutxCtsFlow { get{ return GetBits(2,1); } set{ SetBits(2,1,value); } }
    public uint fOutxDsrFlow { get{ return GetBits(3,1); } set{ SetBits(3,1,value); } }
    public uint fDtrControl { get{ return GetBits(4,3); } set{ SetBits(4,3,value); } }
    public uint fDsrSensitivity { get{ return GetBits(6,1); } set{ SetBits(6,1,value); } }
    public uint fTXContinueOnXoff { get{ return GetBits(7,1); } set{ SetBits(7,1,value); } }
    public uint fOutX { get{ return GetBits(8,1); } set{ SetBits(8,1,value); } }
    public uint fInX { get{ return GetBits(9,1); } set{ SetBits(9,1,value); } }
    public uint fErrorChar { get{ return GetBits(10,1); } set{ SetBits(10,1,value); } }
    public uint fRtsControl { get{ return GetBits(12,3); } set{ SetBits(12,3,value); } }
    public uint fAbortOnError { get{ return GetBits(14,1); } set{ SetBits(14,1,value); } }

    private uint GetBits(int shift, uint mask) {
        return (Flags >> shift) & mask;
    }
    private void SetBits(int shift, uint mask, uint value) {
        Flags = (Flags & ~(mask << shift)) | ((value & mask) << shift);
    }
};
    public enum W32_DTRFlow { DTR_CONTROL_DISABLE = 0, DTR_CONTROL_ENABLE = 1, DTR_CONTROL_HANDSHAKE = 2 }
    public enum W32_RTSFlow { RTS_CONTROL_DISABLE = 0, RTS_CONTROL_ENABLE = 1, RTS_CONTROL_HANDSHAKE = 2, RTS_CONTROL_TOGGLE = 3 }
    public enum W32_Parity { NOPARITY = 0, ODDPARITY = 1, EVENPARITY = 2, MARKPARITY = 3, SPACEPARITY = 4 }
    /// <summary>
    /// Size 20 covers five 32-bit fields in the Win32 COMMTIMEOUTS order. The order must not
    /// change, because StructureToPtr copies them in this sequence.
    /// </summary>
    [StructLayout(LayoutKind.Sequential,Size=20)]
    public class COMMTIMEOUTS {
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
        IntPtr Internal;
        IntPtr InternalHigh;
        uint Offset;
        uint OffsetHigh;
        public System.IntPtr hEvent;
    }
    /// <summary>
    /// The Win32 COMSTAT: the status bits of the first dword, then the queue counts.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class COMSTAT {
        private uint Flags;
        public uint cbInQue;
        public uint cbOutQue;
        public uint fCtsHold { get{ return Flags & 1; } }
        public uint fDsrHold { get{ return (Flags >> 1) & 1; } }
        public uint fRlsdHold { get{ return (Flags >> 2) & 1; } }
        public uint fXoffHold { get{ return (Flags >> 3) & 1; } }
        public uint fXoffSent { get{ return (Flags >> 4) & 1; } }
        public uint fEof { get{ return (Flags >> 5) & 1; } }
        public uint fTxim { get{ return (Flags >> 6) & 1; } }
    }
    #endregion
}
