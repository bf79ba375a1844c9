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
		System.UInt32 ftHandle , out System.UInt32 lpdwVersion);
	[ DllImport("FTD2XX.dll")]
	public static extern System.UInt32 FT_GetLibraryVersion(
		out System.UInt32 lpdwVersion);
	[ DllImport("FTD2XX.dll")]
	public static extern System.UInt32 FT_Open(
		int deviceNumber , out System.UInt32 ftHandle);
	/// <summary>
	/// pvArg1 is a 32-bit value. A pointer passed here must fit in 32 bits.
	/// </summary>
	[ DllImport("FTD2XX.dll")]
	public static extern System.UInt32 FT_OpenEx(System.UInt32 pvArg1 ,
		System.UInt32 dwFlags , out System.UInt32 ftHandle);
	[ DllImport("FTD2XX.dll")]
	public static extern System.UInt32 FT_Close(
		System.UInt32 ftHandle);
	[ DllImport("FTD2XX.dll")]
	public static extern System.UInt32 FT_Read(
		System.UInt32 ftHandle , out byte lpBuffer ,
		System.UInt32 dwBuffSize , out System.UInt32 lpdwBytesReturned);
	[ DllImport("FTD2XX.dll")]
	public static extern System.UInt32 FT_Write(
		System.UInt32 ftHandle , out byte lpBuffer ,
		System.UInt32 dwBuffSize , out System.UInt32 lpdwBytesWritten);
	[ DllImport("FTD2XX.dll")]
	public static extern System.UInt32 FT_IoCtl(uint ftHandle,
		uint dwIoControlCode , System.IntPtr lpInBuf ,
		uint nInBufSize , System.IntPtr lpOutBuf ,
		uint nOutBufSize , ref uint lpBytesReturned , System.IntPtr lpOverlapped);
	[ DllImport("FTD2XX.dll",EntryPoint="FT_SetBaudRate")]
	public static extern System.UInt32 FT_SetBaudRate(
		System.UInt32 ftHandle , System.UInt32 dwBaudRate);
	[ DllImport("FTD2XX.dll")]
	public static extern System.UInt32 FT_SetDivisor(
		System.UInt32 ftHandle , System.UInt16 usDivisor);
	[ DllImport("FTD2XX.dll")]
	public static extern System.UInt32 FT_SetDataCharacteristics(
		System.UInt32 ftHandle , System.Byte uWordLength ,
		System.Byte uStopBits , System.Byte uParity);
	[ DllImport("FTD2XX.dll")]
	public static extern System.UInt32 FT_SetFlowControl(
		System.UInt32 ftHandle , System.UInt16 usFlowControl ,
		System.Byte uXon , System.Byte uXoff);
	[ DllImport("FTD2XX.dll")]
	public static extern System.UInt32 FT_ResetDevice(
		System.UInt32 ftHandle);
	[ DllImport("FTD2XX.dll")]
	public static extern System.UInt32 FT_SetDtr(
		System.UInt32 ftHandle);
	[ DllImport("FTD2XX.dll")]
	public static extern System.UInt32 FT_ClrDtr(
		System.UInt32 ftHandle);
	[ DllImport("FTD2XX.dll")]
	public static extern System.UInt32 FT_SetRts(
		System.UInt32 ftHandle);
	[ DllImport("FTD2XX.dll")]
	public static extern System.UInt32 FT_ClrRts(
		System.UInt32 ftHandle);
	[ DllImport("FTD2XX.dll")]
	public static extern System.UInt32 FT_SetChars(
		System.UInt32 ftHandle , System.Byte uEventCh , System.Byte uEventChEn ,
		System.Byte uErrorCh , System.Byte uErrorChEn);
	[ DllImport("FTD2XX.dll")]
	public static extern System.UInt32 FT_Purge(
		System.UInt32 ftHandle , System.UInt32 dwMask);
	[ DllImport("FTD2XX.dll")]
	public static extern System.UInt32 FT_SetTimeouts(
		System.UInt32 ftHandle , System.UInt32 dwReadTimeout ,
		System.UInt32 dwWriteTimeout);
	[ DllImport("FTD2XX.dll")]
	public static extern System.UInt32 FT_GetQueueStatus(
		System.UInt32 ftHandle , ref System.UInt32 lpdwAmountInRxQueue);
	[ DllImport("FTD2XX.dll")]
	public static extern System.UInt32 FT_SetBreakOn(
		System.UInt32 ftHandle);
	[ DllImport("FTD2XX.dll")]
	public static extern System.UInt32 FT_SetBreakOff(
		System.UInt32 ftHandle);
	[ DllImport("FTD2XX.dll")]
	public static extern System.UInt32 FT_GetStatus(
		System.UInt32 ftHandle , ref System.UInt32 lpdwAmountInRxQueue ,
		ref System.UInt32 lpdwAmountInTxQueue ,
		ref System.UInt32 lpdwEventStatus);
	[ DllImport("FTD2XX.dll")]
	public static extern System.UInt32 FT_ListDevices(
		out System.UInt32 pvArg1 , out System.UInt32 pvArg2 , System.UInt32 dwFlags);
	[ DllImport("FTD2XX.dll")]
	public static extern System.UInt32 FT_SetDeadmanTimeout(
		System.UInt32 ftHandle , System.UInt32 dwDeadmanTimeout);
	// Win32 API calls wrapped
	[ DllImport("FTD2XX.dll" , CharSet=CharSet.Ansi ,SetLastError=true) ]
	public static extern uint FT_W32_CreateFile(uint lpszFileName , uint dwAccess ,
		uint dwShareMode ,IntPtr lpSecurity , uint dwCreate ,uint dwAttrsAndFlags ,
		IntPtr hTemplate);
	[ DllImport("FTD2XX.dll" , CharSet=CharSet.Ansi ,SetLastError=true) ]
	public static extern bool FT_W32_GetCommState(uint nFT_Handle , IntPtr lpDCB);
	[ DllImport("FTD2XX.dll" , CharSet=CharSet.Ansi ,SetLastError=true) ]
	public static extern bool FT_W32_SetCommState(uint nFT_Handle , IntPtr lpDCB);
	[ DllImport("FTD2XX.dll" , CharSet=CharSet.Ansi ,SetLastError=true) ]
	public static extern bool FT_W32_GetCommTimeouts(uint nFT_Handle , out IntPtr pTimeouts);
	[ DllImport("FTD2XX.dll" , CharSet=CharSet.Ansi ,SetLastError=true) ]
	public static extern bool FT_W32_SetCommTimeouts(uint nFT_Handle , IntPtr pTimeouts);
	[ DllImport("FTD2XX.dll" , CharSet=CharSet.Ansi ,SetLastError=true) ]
	public static extern bool FT_W32_PurgeComm(uint nFT_Handle , uint nMask);
	[ DllImport("FTD2XX.dll" , CharSet=CharSet.Ansi ,SetLastError=true) ]
	public static extern bool FT_W32_CloseHandle(uint nFT_Handle);
	[ DllImport("FTD2XX.dll" , CharSet=CharSet.Ansi ,SetLastError=true) ]
	public static extern bool FT_W32_EscapeCommFunction(uint nFT_Handle , uint nFunc);
	[ DllImport("FTD2XX.dll" , CharSet=CharSet.Ansi ,SetLastError=true) ]
	public static extern bool FT_W32_ClearCommBreak(uint nFT_Handle);
	[ DllImport("FTD2XX.dll" , CharSet=CharSet.Ansi ,SetLastError=true) ]
	public static extern bool FT_W32_SetCommBreak(uint nFT_Handle);
	[ DllImport("FTD2XX.dll" , CharSet=CharSet.Ansi ,SetLastError=true) ]
	public static extern uint FT_W32_GetLastError(uint nFT_Handle);
	/// <summary>
	/// bWait is nonzero in getOverlappedResult, so that call blocks until the I/O completes. A zero
	/// return means failure.
	/// </summary>
	[ DllImport("FTD2XX.dll" , CharSet=CharSet.Ansi ,SetLastError=true) ]
	public static extern uint FT_W32_GetOverlappedResult(uint nFT_Handle , IntPtr Overlapped ,
		ref uint nBytesReturned , uint bWait);
	[ DllImport("FTD2XX.dll" , CharSet=CharSet.Ansi ,SetLastError=true) ]
	public static extern uint FT_W32_WriteFile(uint nFT_Handle , IntPtr lpBuffer ,
		uint nBufferSize , ref uint nBytesWritten , IntPtr lpOverlapped);
	/// <summary>
	/// A zero return with GetLastError of 997 means the operation is pending, not that it failed.
	/// </summary>
	[ DllImport("FTD2XX.dll" , CharSet=CharSet.Ansi ,SetLastError=true) ]
	public static extern uint FT_W32_ReadFile(uint nFT_Handle , IntPtr lpBuffer ,
		uint nBufferSize , ref uint nBytesRead , IntPtr lpOverlapped);
	#endregion
}

}
