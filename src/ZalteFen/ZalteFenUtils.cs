using System;
using System.Runtime.InteropServices;
using System.Threading;
using Utils.AsynchronousIO;
using Overlapped = Utils.AsynchronousIO.OVERLAPPED;

namespace ZalteFen
{
	/// <summary>
	/// Implements utility methods which support to obtain basic USB device properties from their descritors.
	/// </summary>
	/// <remarks>
	/// The class is statically accessed methods do not require an instance.
	/// It provides: 
	/// - Language-ID queries,
	/// - USB string descriptor queries.
	/// </remarks>
	static class ZalteFenUtils
	{
		// Gets and returns the supported language ID codes.
		public static ushort[]  GetLanguageIds(IntPtr handle)
		{
			Int32	bytesReturned = 0;
			Int32	success = 0;
			byte[]	buffer = new byte[2];

			ZalteFenTransferData	transferData = new ZalteFenTransferData();
			Overlapped				overlapped = new Overlapped();
			ManualResetEvent		completionEvent = new ManualResetEvent(false);

			try
			{
				// Set up the transfer data.
				transferData.SetupPacket_Direction		= USBTransferDirection.DeviceToHost;
				transferData.SetupPacket_RequestType	= USBRequestType.Standard;
				transferData.SetupPacket_Recipient		= Recipient.Device;
				transferData.SetupPacket_bRequest		= (byte)USBDeviceRequests.GET_DESCRIPTOR;
				transferData.SetupPacket_wValue			= (ushort)(((int)USBDescriptorType.String << 8) + 0);
				transferData.SetupPacket_wIndex			= 0;
				transferData.SetupPacket_wLength		= (ushort)buffer.Length;
				transferData.EndpointAddress			= 0;

				// Initialize the Overlapped structure.
				overlapped.Initialize(completionEvent);

				// Retrieve the the size of the language ID descriptor.
				success = Win32API.DeviceIoControl(handle, 0x0022002Fu, transferData, transferData.Size, buffer, buffer.Length, out bytesReturned, overlapped);

				if (success == 0)
				{
					if (Marshal.GetLastWin32Error() != ZalteFenWinAPI.ERROR_IO_PENDING)
					{
						return null;
					}

					// Wait for the completion of the transfer.
					completionEvent.WaitOne();

					success = Win32API.GetOverlappedResult(handle, overlapped, out bytesReturned, false);
				}

				if (success == 0 || bytesReturned != buffer.Length)
				{
					throw new ZalteFenException("Unable to query the language-ID codes.");
				}

				// Retrieve the language ID descriptor.
				int length = buffer[0] & 0xFE;	// LangId = Length - 2.

				if (length < 2)
				{
					throw new ZalteFenException("Unable to query the language-ID codes.");
				}

				buffer = new byte[length];
				ushort[] languages = new ushort[(length - 2) / 2];

				// Set up the transfer data.
				transferData.SetupPacket_Direction		= USBTransferDirection.DeviceToHost;
				transferData.SetupPacket_RequestType	= USBRequestType.Standard;
				transferData.SetupPacket_Recipient		= Recipient.Device;
				transferData.SetupPacket_bRequest		= (byte)USBDeviceRequests.GET_DESCRIPTOR;
				transferData.SetupPacket_wValue			= (ushort)(((int)USBDescriptorType.String << 8) + 0);
				transferData.SetupPacket_wIndex			= 0;
				transferData.SetupPacket_wLength		= (ushort)buffer.Length;
				transferData.EndpointAddress			= 0;

				// Initialize the Overlapped structure.
				overlapped.Initialize(completionEvent);

				// Retrieve the string descriptor.
				success = Win32API.DeviceIoControl(handle, 0x0022002Fu, transferData, transferData.Size, buffer, buffer.Length, out bytesReturned, overlapped);

				if (success == 0)
				{
					if (Marshal.GetLastWin32Error() != ZalteFenWinAPI.ERROR_IO_PENDING)
					{
						throw new ZalteFenException("Unable to query the language-ID codes.");
					}

					// Wait for the completion of the transfer.
					completionEvent.WaitOne();

					success = Win32API.GetOverlappedResult(handle, overlapped, out bytesReturned, false);
				}

				if (success == 0 || bytesReturned != buffer.Length)
				{
					throw new ZalteFenException("Unable to query the language-ID codes.");
				}

				// Convert the byte array into language ID codes.
				for (int i = 0; i < languages.Length; i++)
				{
					languages[i]	= (ushort)(buffer[2 * i + 2] + (buffer[2 * i + 3] << 8));
				}

				return languages;
			}
			finally
			{
				if (completionEvent != null) completionEvent.Close();
				if (overlapped != null) overlapped.Dispose();
			}
		}

		// Simple helper method to read the descriptors from an arbitrary device.
		public static string GetStringDescriptor(IntPtr handle, byte index, ushort langId)
		{
			Int32	bytesReturned = 0;
			Int32	success = 0;
			byte[]	buffer = new byte[2];

			ZalteFenTransferData	transferData = new ZalteFenTransferData();
			Overlapped				overlapped = new Overlapped();
			ManualResetEvent		completionEvent = new ManualResetEvent(false);

			try
			{
				// Set up the transfer data.
				transferData.SetupPacket_Direction		= USBTransferDirection.DeviceToHost;
				transferData.SetupPacket_RequestType	= USBRequestType.Standard;
				transferData.SetupPacket_Recipient		= Recipient.Device;
				transferData.SetupPacket_bRequest		= (byte)USBDeviceRequests.GET_DESCRIPTOR;
				transferData.SetupPacket_wValue			= (ushort)(((int)USBDescriptorType.String << 8) + index);
				transferData.SetupPacket_wIndex			= langId;
				transferData.SetupPacket_wLength		= (ushort)buffer.Length;
				transferData.EndpointAddress			= 0;

				// Initialize the Overlapped structure.
				overlapped.Initialize(completionEvent);

				// Retrieve the size of the string descriptor.
				success = Win32API.DeviceIoControl(handle, 0x0022002Fu, transferData, transferData.Size, buffer, buffer.Length, out bytesReturned, overlapped);

				if (success == 0)
				{
					if (Marshal.GetLastWin32Error() != ZalteFenWinAPI.ERROR_IO_PENDING)
					{
						throw new ZalteFenException("Unable to query the USB string descriptor.");
					}

					// Wait for the completion of the transfer.
					completionEvent.WaitOne();

					success = Win32API.GetOverlappedResult(handle, overlapped, out bytesReturned, false);
				}

				if (success == 0 || bytesReturned != buffer.Length)
				{
					throw new ZalteFenException("Unable to query the USB string descriptor.");
				}

				// Retrieve the string descriptor.
				int	length = buffer[0] & 0xFE;	// CharCount = Length - 2.

				if (length < 2)
				{
					throw new ZalteFenException("Unable to query the USB string descriptor.");
				}

				buffer = new byte[length];
				char[] chars = new char[(length - 2) / 2];

				// Set up the transfer data.
				transferData.SetupPacket_Direction		= USBTransferDirection.DeviceToHost;
				transferData.SetupPacket_RequestType	= USBRequestType.Standard;
				transferData.SetupPacket_Recipient		= Recipient.Device;
				transferData.SetupPacket_bRequest		= (byte)USBDeviceRequests.GET_DESCRIPTOR;
				transferData.SetupPacket_wValue			= (ushort)(((int)USBDescriptorType.String << 8) + index);
				transferData.SetupPacket_wIndex			= langId;
				transferData.SetupPacket_wLength		= (ushort)buffer.Length;
				transferData.EndpointAddress			= 0;

				// Initialize the Overlapped structure.
				overlapped.Initialize(completionEvent);

				// Retrieve the string descriptor.
				success = Win32API.DeviceIoControl(handle, 0x0022002Fu, transferData, transferData.Size, buffer, buffer.Length, out bytesReturned, overlapped);

				if (success == 0)
				{
					if (Marshal.GetLastWin32Error() != ZalteFenWinAPI.ERROR_IO_PENDING)
					{
						throw new ZalteFenException("Unable to query the USB string descriptor.");
					}

					// Wait for the completion of the transfer.
					completionEvent.WaitOne();

					success = Win32API.GetOverlappedResult(handle, overlapped, out bytesReturned, false);
				}

				if (success == 0 || bytesReturned != buffer.Length)
				{
					throw new ZalteFenException("Unable to query the USB string descriptor.");
				}

				// Convert the byte array into an unicode string.
				for (int i = 0; i < chars.Length; i++)
				{
					chars[i] = (char)(buffer[2 * i + 2] + (buffer[2 * i + 3] << 8));
				}

				return new string(chars);
			}
			finally
			{
				if (completionEvent != null) completionEvent.Close();
				if (overlapped != null) overlapped.Dispose();
			}
		}
	}
}
