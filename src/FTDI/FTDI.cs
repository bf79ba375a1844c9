/*
 * Binds functions of the native FTD2XX.dll as static extern methods of one internal class, with no
 * managed logic between the caller and the library. The FT_ functions return a 32-bit status,
 * which FT_Status in FTDI_API.cs names, with 0 meaning success, and they hand results back through
 * out or ref parameters. The FT_W32_ functions mirror Win32 file and comm calls: they return bool,
 * a handle or a uint that is nonzero on success, and they report errors through
 * FT_W32_GetLastError or, since they set SetLastError, through Marshal.GetLastWin32Error.
 * FTDIDevice opens, configures and transfers through the FT_W32_ set plus FT_IoCtl.
 */
using System;
using System.Runtime.InteropServices;

namespace FTDI {

/// <summary>
/// The externed method wrappers for FTDI D2XX. This is a semi-1:1
/// wrapper onto FTDI D2XX API.
/// </summary>
internal class FTDI   {
	#region externed method wrappers
	[ DllImport("FTD2XX.dll")]
	[ return: MarshalAs(UnmanagedType.Bool) ]
	public static extern bool IsInvalidHandle(System.IntPtr handle);
	[ DllImport("FTD2XX.dll")]
	public static extern System.UInt32 FT_GetDriverVersion(
		System.IntPtr ftHandle , out System.UInt32 lpdwVersion);
	[ DllImport("FTD2XX.dll")]
	public static extern System.UInt32 FT_GetLibraryVersion(
		out System.UInt32 lpdwVersion);
	[ DllImport("FTD2XX.dll")]
	public static extern System.UInt32 FT_Open(
		int deviceNumber , out System.IntPtr ftHandle);
	/// <summary>
	/// How pvArg1 is read depends on dwFlags: with the open-by-serial-number or open-by-description
	/// flags it points to a null-terminated ANSI string, and with open-by-location it carries the
	/// location value itself.
	/// </summary>
	[ DllImport("FTD2XX.dll")]
	public static extern System.UInt32 FT_OpenEx(System.IntPtr pvArg1 ,
		System.UInt32 dwFlags , out System.IntPtr ftHandle);
	[ DllImport("FTD2XX.dll")]
	public static extern System.UInt32 FT_Close(
		System.IntPtr ftHandle);
	/// <summary>
	/// lpdwBytesReturned receives the count actually transferred, which can be smaller than
	/// dwBuffSize when the read timeout set with FT_SetTimeouts runs out, so a status of 0 alone
	/// does not mean the buffer was filled.
	/// </summary>
	[ DllImport("FTD2XX.dll")]
	public static extern System.UInt32 FT_Read(
		System.IntPtr ftHandle , out byte lpBuffer ,
		System.UInt32 dwBuffSize , out System.UInt32 lpdwBytesReturned);
	[ DllImport("FTD2XX.dll")]
	public static extern System.UInt32 FT_Write(
		System.IntPtr ftHandle , out byte lpBuffer ,
		System.UInt32 dwBuffSize , out System.UInt32 lpdwBytesWritten);
	/// <summary>
	/// Every buffer here is a raw pointer that the caller allocates and sizes; setBitMode and
	/// setLatencyTimer pass a two-byte input, an OVERLAPPED pointer and no output buffer.
	/// </summary>
	[ DllImport("FTD2XX.dll")]
	public static extern System.UInt32 FT_IoCtl(IntPtr ftHandle,
		uint dwIoControlCode , System.IntPtr lpInBuf ,
		uint nInBufSize , System.IntPtr lpOutBuf ,
		uint nOutBufSize , ref uint lpBytesReturned , System.IntPtr lpOverlapped);
	[ DllImport("FTD2XX.dll",EntryPoint="FT_SetBaudRate")]
	public static extern System.UInt32 FT_SetBaudRate(
		System.IntPtr ftHandle , System.UInt32 dwBaudRate);
	[ DllImport("FTD2XX.dll")]
	public static extern System.UInt32 FT_SetDivisor(
		System.IntPtr ftHandle , System.UInt16 usDivisor);
	[ DllImport("FTD2XX.dll")]
	public static extern System.UInt32 FT_SetDataCharacteristics(
		System.IntPtr ftHandle , System.Byte uWordLength ,
		System.Byte uStopBits , System.Byte uParity);
	[ DllImport("FTD2XX.dll")]
	public static extern System.UInt32 FT_SetFlowControl(
		System.IntPtr ftHandle , System.UInt16 usFlowControl ,
		System.Byte uXon , System.Byte uXoff);
	[ DllImport("FTD2XX.dll")]
	public static extern System.UInt32 FT_ResetDevice(
		System.IntPtr ftHandle);
	[ DllImport("FTD2XX.dll")]
	public static extern System.UInt32 FT_SetDtr(
		System.IntPtr ftHandle);
	[ DllImport("FTD2XX.dll")]
	public static extern System.UInt32 FT_ClrDtr(
		System.IntPtr ftHandle);
	[ DllImport("FTD2XX.dll")]
	public static extern System.UInt32 FT_SetRts(
		System.IntPtr ftHandle);
	[ DllImport("FTD2XX.dll")]
	public static extern System.UInt32 FT_ClrRts(
		System.IntPtr ftHandle);
	[ DllImport("FTD2XX.dll")]
	public static extern System.UInt32 FT_SetChars(
		System.IntPtr ftHandle , System.Byte uEventCh , System.Byte uEventChEn ,
		System.Byte uErrorCh , System.Byte uErrorChEn);
	/// <summary>
	/// dwMask takes the FT_PurgeConst bits, RX = 1 and TX = 2, which can be ORed to 3 to clear both
	/// queues in one call.
	/// </summary>
	[ DllImport("FTD2XX.dll")]
	public static extern System.UInt32 FT_Purge(
		System.IntPtr ftHandle , System.UInt32 dwMask);
	[ DllImport("FTD2XX.dll")]
	public static extern System.UInt32 FT_SetTimeouts(
		System.IntPtr ftHandle , System.UInt32 dwReadTimeout ,
		System.UInt32 dwWriteTimeout);
	[ DllImport("FTD2XX.dll")]
	public static extern System.UInt32 FT_GetQueueStatus(
		System.IntPtr ftHandle , ref System.UInt32 lpdwAmountInRxQueue);
	[ DllImport("FTD2XX.dll")]
	public static extern System.UInt32 FT_SetBreakOn(
		System.IntPtr ftHandle);
	[ DllImport("FTD2XX.dll")]
	public static extern System.UInt32 FT_SetBreakOff(
		System.IntPtr ftHandle);
	[ DllImport("FTD2XX.dll")]
	public static extern System.UInt32 FT_GetStatus(
		System.IntPtr ftHandle , ref System.UInt32 lpdwAmountInRxQueue ,
		ref System.UInt32 lpdwAmountInTxQueue ,
		ref System.UInt32 lpdwEventStatus);
	[ DllImport("FTD2XX.dll")]
	public static extern System.UInt32 FT_ListDevices(
		out System.UInt32 pvArg1 , out System.UInt32 pvArg2 , System.UInt32 dwFlags);
	[ DllImport("FTD2XX.dll")]
	public static extern System.UInt32 FT_SetDeadmanTimeout(
		System.IntPtr ftHandle , System.UInt32 dwDeadmanTimeout);
	/// <summary>
	/// Builds the driver's device list and writes its length to lpdwNumDevs; FT_GetDeviceInfoList
	/// reads that list, so this call comes first and pDest is sized for lpdwNumDevs entries.
	/// </summary>
	[ DllImport("FTD2XX.dll")]
	public static extern uint FT_CreateDeviceInfoList(ref uint lpdwNumDevs);
	[ DllImport("FTD2XX.dll")]
	public static extern uint FT_GetDeviceInfoList(IntPtr pDest , ref uint lpdwNumDevs);
	// Win32 API calls wrapped
	[ DllImport("FTD2XX.dll" , CharSet=CharSet.Ansi ,SetLastError=true) ]
	public static extern IntPtr FT_W32_CreateFile(IntPtr lpszFileName , uint dwAccess ,
		uint dwShareMode ,IntPtr lpSecurity , uint dwCreate ,uint dwAttrsAndFlags ,
		IntPtr hTemplate);
	/// <summary>
	/// lpDCB must point to caller-owned unmanaged memory large enough for the DCB the library
	/// writes; openDevice passes an 80-byte buffer and keeps it for later FT_W32_SetCommState
	/// calls.
	/// </summary>
	[ DllImport("FTD2XX.dll" , CharSet=CharSet.Ansi ,SetLastError=true) ]
	public static extern bool FT_W32_GetCommState(IntPtr nFT_Handle , IntPtr lpDCB);
	[ DllImport("FTD2XX.dll" , CharSet=CharSet.Ansi ,SetLastError=true) ]
	public static extern bool FT_W32_SetCommState(IntPtr nFT_Handle , IntPtr lpDCB);
	[ DllImport("FTD2XX.dll" , CharSet=CharSet.Ansi ,SetLastError=true) ]
	public static extern bool FT_W32_GetCommTimeouts(IntPtr nFT_Handle , IntPtr pTimeouts);
	[ DllImport("FTD2XX.dll" , CharSet=CharSet.Ansi ,SetLastError=true) ]
	public static extern bool FT_W32_SetCommTimeouts(IntPtr nFT_Handle , IntPtr pTimeouts);
	[ DllImport("FTD2XX.dll" , CharSet=CharSet.Ansi ,SetLastError=true) ]
	public static extern bool FT_W32_PurgeComm(IntPtr nFT_Handle , uint nMask);
	[ DllImport("FTD2XX.dll" , CharSet=CharSet.Ansi ,SetLastError=true) ]
	public static extern bool FT_W32_CloseHandle(IntPtr nFT_Handle);
	[ DllImport("FTD2XX.dll" , CharSet=CharSet.Ansi ,SetLastError=true) ]
	public static extern bool FT_W32_EscapeCommFunction(IntPtr nFT_Handle , uint nFunc);
	[ DllImport("FTD2XX.dll" , CharSet=CharSet.Ansi ,SetLastError=true) ]
	public static extern bool FT_W32_ClearCommBreak(IntPtr nFT_Handle);
	[ DllImport("FTD2XX.dll" , CharSet=CharSet.Ansi ,SetLastError=true) ]
	public static extern bool FT_W32_SetCommBreak(IntPtr nFT_Handle);
	/// <summary>
	/// Takes the device handle and returns the last error of the FT_W32 calls made on it;
	/// FTDIOverlappedRead checks it for ERROR_IO_PENDING after FT_W32_ReadFile returns 0.
	/// </summary>
	[ DllImport("FTD2XX.dll" , CharSet=CharSet.Ansi ,SetLastError=true) ]
	public static extern uint FT_W32_GetLastError(IntPtr nFT_Handle);
	/// <summary>
	/// A nonzero bWait makes the call block until the overlapped transfer ends, after which
	/// nBytesReturned holds the final count; a return of 0 means failure.
	/// </summary>
	[ DllImport("FTD2XX.dll" , CharSet=CharSet.Ansi ,SetLastError=true) ]
	public static extern uint FT_W32_GetOverlappedResult(IntPtr nFT_Handle , IntPtr Overlapped ,
		ref uint nBytesReturned , uint bWait);
	/// <summary>
	/// With an OVERLAPPED pointer the call may return 0 while the transfer is still pending, so a 0
	/// must be checked against FT_W32_GetLastError before it is treated as failure.
	/// </summary>
	[ DllImport("FTD2XX.dll" , CharSet=CharSet.Ansi ,SetLastError=true) ]
	public static extern uint FT_W32_WriteFile(IntPtr nFT_Handle , IntPtr lpBuffer ,
		uint nBufferSize , ref uint nBytesWritten , IntPtr lpOverlapped);
	/// <summary>
	/// A nonzero return means the read finished inside the call and nBytesRead is final; a 0 return
	/// follows the same pending rule as FT_W32_WriteFile.
	/// </summary>
	[ DllImport("FTD2XX.dll" , CharSet=CharSet.Ansi ,SetLastError=true) ]
	public static extern uint FT_W32_ReadFile(IntPtr nFT_Handle , IntPtr lpBuffer ,
		uint nBufferSize , ref uint nBytesRead , IntPtr lpOverlapped);
	#endregion
}

}
