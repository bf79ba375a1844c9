/*
 * Adds two DeviceIoControl overloads to the partial Win32API class, one for the driver's transfer
 * block and one for the transfer-size block. Each runs the native call between BeginRequest and
 * EndRequest on an OVERLAPPED object. The file also re-exports ERROR_IO_PENDING into the ZalteFen
 * namespace.
 */
using System;
using System.Runtime.InteropServices;
using ZalteFen;

namespace ZalteFen
{
	/// <summary>Win32 constants the ZalteFen classes compare against.</summary>
	internal static class ZalteFenWinAPI
	{
		/// <summary>
		/// Same value as the Win32API constant, so ZalteFen code can compare against it without
		/// naming the other namespace.
		/// </summary>
		public const int ERROR_IO_PENDING = Utils.AsynchronousIO.Win32API.ERROR_IO_PENDING;
	}
}

namespace Utils.AsynchronousIO
{
	/// <summary>The DeviceIoControl shapes that pass ZalteFen driver structures.</summary>
	public static partial class Win32API
	{
		/// <summary>
		/// Both externs bind to the same DeviceIoControl entry point and differ only in buffer
		/// types, so overload resolution picks the marshalling.
		/// </summary>
		[DllImport("kernel32.dll", EntryPoint = "DeviceIoControl", SetLastError = true)]
		private static extern int DeviceIoControlNative(IntPtr hDevice, uint dwIoControlCode, ZalteFenTransferData lpInBuffer, int nInBufferSize,
			byte[] lpOutBuffer, int nOutBufferSize, out int lpBytesReturned, IntPtr lpOverlapped);

		/// <summary>
		/// [In, Out] on both buffers copies the endpoint address and size to the driver and copies
		/// its values back into the managed objects after the call.
		/// </summary>
		[DllImport("kernel32.dll", EntryPoint = "DeviceIoControl", SetLastError = true)]
		private static extern int DeviceIoControlNative(IntPtr hDevice, uint dwIoControlCode, [In, Out] ZalteFenSetTransferSize lpInBuffer, int nInBufferSize,
			[In, Out] ZalteFenSetTransferSize lpOutBuffer, int nOutBufferSize, out int lpBytesReturned, IntPtr lpOverlapped);

		internal static int DeviceIoControl(IntPtr hDevice, uint ioControlCode, ZalteFenTransferData inBuffer, int inBufferSize,
			byte[] outBuffer, int outBufferSize, out int bytesReturned, OVERLAPPED overlapped)
		{
			// BeginRequest runs on the OVERLAPPED before the native call, and EndRequest gets its
			// raw return value; the caller receives whatever EndRequest returns.
			BeginRequest(overlapped);
			return EndRequest(DeviceIoControlNative(hDevice, ioControlCode, inBuffer, inBufferSize, outBuffer, outBufferSize, out bytesReturned, overlapped.UnmanagedPointer), overlapped);
		}

		/// <summary>
		/// Public form for the get and set transfer-size requests, with the same Begin/End order as
		/// the transfer overload.
		/// </summary>
		public static int DeviceIoControl(IntPtr hDevice, uint ioControlCode, ZalteFenSetTransferSize inBuffer, int inBufferSize,
			ZalteFenSetTransferSize outBuffer, int outBufferSize, out int bytesReturned, OVERLAPPED overlapped)
		{
			BeginRequest(overlapped);
			return EndRequest(DeviceIoControlNative(hDevice, ioControlCode, inBuffer, inBufferSize, outBuffer, outBufferSize, out bytesReturned, overlapped.UnmanagedPointer), overlapped);
		}
	}
}
