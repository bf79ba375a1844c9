using System;
using System.Runtime.InteropServices;
using System.Threading;
using Utils.AsynchronousIO;

namespace ZalteFen
{
	/// <summary>  
	/// Control transfer class.  
	/// </summary>  
	/// <remarks>  
	/// This class provides the functionality to send and receive data to and from the control endpoint of the USB device.  
	/// </remarks>  

	public class ZalteFenControlEndpoint : ZalteFenEndpoint
	{
		internal ZalteFenControlEndpoint(ZalteFenDevice usbDevice, ZalteFenEndpointListItem endpointData) : base(usbDevice, endpointData)
		{
		}

		// Begins a new transfer by sending the provided data buffer, and returns immediately.
		public unsafe override bool BeginTransfer(byte[] data, int offset, int len, ZalteFenTransfer transferData)
		{
			if (offset < 0)
			{
				throw new ArgumentOutOfRangeException("offset", "Offset must be non-negative.");
			}

			if (len < 0 || len > 4096)
			{
				throw new ArgumentOutOfRangeException("len", "Length must be between 0 and 4096 byte(s).");
			}

			if (transferData == null)
			{
				throw new ArgumentNullException("transferData");
			}

			if (data == null && len != 0)
			{
				throw new ArgumentNullException("data");
			}

			if ((data != null) && (data.Length < offset + len))
			{
				throw new ArgumentException("Data buffer is too small.");
			}

			if (transferData.TransferState == USBTransferState.Pending)
			{
				throw new ZalteFenTransferException("Invalid transfer state.");
			}

			if (transferData.EndpointAddress != 0)
			{
				throw new ZalteFenTransferException("Invalid endpoint address.");
			}

			if ((data == null) && (transferData.SetupPacket.Direction == USBTransferDirection.DeviceToHost))
			{
				throw new ZalteFenTransferException("In case of IN transfer the data buffer must be non-null.");
			}

			// Lock the pending transfer list.
			lock (pendingTransfers)
			{
				// Initialize the transfer object.
				transferData.Initialize();

				// Set the setup packet wLength field.
				transferData.SetupPacket.wLength = (ushort)len;

				// Begin the transfer.
				int bytesReturned = 0;
				int success = 0;

				IntPtr buffer;

				if (data != null)
				{
					buffer = (IntPtr)((long)transferData.LockAndGetPointer(data) + offset);
				}
				else
				{
					buffer = IntPtr.Zero;
				}

				success = Win32API.DeviceIoControl(usbDevice.DeviceHandle, 0x0022002Fu, transferData.UnmanagedPointer, ZalteFenTransfer.Size, buffer, len, out bytesReturned, transferData.Overlapped);

				if ((success == 0) && (Marshal.GetLastWin32Error() != ZalteFenWinAPI.ERROR_IO_PENDING))
				{
					transferData.TransferState = USBTransferState.Error;
					transferData.Unlock();
					return false;
				}

				// Data transfer is pending.
				transferData.TransferState = USBTransferState.Pending;

				// Add the current transfer object to the pending transfer list.
				pendingTransfers.Add(transferData);
			}

			return true;
		}

		// Begins a new transfer by sending the provided data buffer, and returns immediately.
		public unsafe override bool BeginTransfer(byte[] data, int offset, int len, ZalteFenTransfer transferData, GCHandle gcHandle)
		{
			if (offset < 0)
			{
				throw new ArgumentOutOfRangeException("offset", "Offset must be non-negative.");
			}

			if (len < 0 || len > 4096)
			{
				throw new ArgumentOutOfRangeException("len", "Length must be between 0 and 4096 byte(s).");
			}

			if (transferData == null)
			{
				throw new ArgumentNullException("transferData");
			}

			if (data == null && len != 0)
			{
				throw new ArgumentNullException("data");
			}

			if ((data != null) && (data.Length < offset + len))
			{
				throw new ArgumentException("Data buffer is too small.");
			}

			if (transferData.TransferState == USBTransferState.Pending)
			{
				throw new ZalteFenTransferException("Invalid transfer state.");
			}

			if (transferData.EndpointAddress != 0)
			{
				throw new ZalteFenTransferException("Invalid endpoint address.");
			}

			if ((data == null) && (transferData.SetupPacket.Direction == USBTransferDirection.DeviceToHost))
			{
				throw new ZalteFenTransferException("In case of IN transfer the data buffer must be non-null.");
			}

			// Lock the pending transfer list.
			lock (pendingTransfers)
			{
				// Initialize the transfer object.
				transferData.Initialize();

				// Set the setup packet wLength field.
				transferData.SetupPacket.wLength = (ushort)len;

				// Begin the transfer.
				int bytesReturned = 0;
				int success = 0;

				IntPtr buffer;

				if (data != null)
				{
					buffer = (IntPtr)((long)gcHandle.AddrOfPinnedObject() + offset);
				}
				else
				{
					buffer = IntPtr.Zero;
				}

				success = Win32API.DeviceIoControl(usbDevice.DeviceHandle, 0x0022002Fu, transferData.UnmanagedPointer, ZalteFenTransfer.Size, buffer, len, out bytesReturned, transferData.Overlapped);

				if ((success == 0) && (Marshal.GetLastWin32Error() != ZalteFenWinAPI.ERROR_IO_PENDING))
				{
					transferData.TransferState = USBTransferState.Error;
					return false;
				}

				// Data transfer is pending.
				transferData.TransferState = USBTransferState.Pending;

				// Add the current transfer object to the pending transfer list.
				pendingTransfers.Add(transferData);
			}

			return true;
		}

		// Finishes a pending transfer.
		public override void FinishTransfer(ZalteFenTransfer transferData)
		{
			if (transferData == null)
			{
				throw new ArgumentNullException("transferData");
			}

			if (transferData.TransferState != USBTransferState.Pending)
			{
				throw new ZalteFenTransferException("Invalid transfer state.");
			}

			if (!transferData.CompletionEvent.WaitOne(0, false))
			{
				// The transfer is still in progress.
				throw new ZalteFenTransferException("The transfer has not finished yet.");
			}

			// At this point we are sure that the transfer has completed.
			// Lock the pending transfer list.
			lock (pendingTransfers)
			{
				int bytesReturned = 0;
				Win32API.GetOverlappedResult(usbDevice.DeviceHandle, transferData.Overlapped, out bytesReturned, false);

				// Update the TransferredBytes property.
				transferData.TransferredBytes = bytesReturned;

				// Remove the completed transfer from the pending transfer list.
				pendingTransfers.Remove(transferData);

				// Unlock the allocated data buffer.
				transferData.Unlock();

				// Set the transfer state of the completed transfer.
				if (transferData.NtStatus == 0)
				{
					// The transfer was successfully completed.
					transferData.TransferState = USBTransferState.Completed;
				}
				else
				{
					// An error occurred while transferring the data.
					transferData.TransferState = USBTransferState.Error;
				}
			}
		}
	}
}
