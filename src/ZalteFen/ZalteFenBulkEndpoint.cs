/*
 * Bulk endpoint on top of the shared endpoint base. It reads and writes a per-endpoint transfer
 * size and starts and finishes asynchronous transfers through DeviceIoControl on the device
 * handle. Each request uses an OVERLAPPED bound to an event. The transfer-size property waits on
 * that event itself, while BeginTransfer leaves the request in flight and records it in the base
 * class's pendingTransfers list. FinishTransfer, or the base class's abort path, later removes it
 * from that list and releases the pinned buffer, always under a lock on pendingTransfers.
 */
using Utils.AsynchronousIO;
using System;
using System.Threading;
using System.Runtime.InteropServices;
using Overlapped = Utils.AsynchronousIO.OVERLAPPED;

namespace ZalteFen
{
    public class ZalteFenBulkEndpoint : ZalteFenEndpoint
    {
        internal ZalteFenBulkEndpoint(ZalteFenDevice usbDevice, ZalteFenEndpointListItem endpointData)
            : base(usbDevice, endpointData)
        {
        }

        /// <summary>
        /// Getter and setter each send one request carrying a ZalteFenSetTransferSize for this
        /// endpoint's address. Each blocks until the request completes and throws
        /// ZalteFenDeviceException on failure.
        /// </summary>
        public int TransferSize
        {
            get
            {
                int result = 0;
                int bytesReturned = 0;

                ZalteFenSetTransferSize transSize = new ZalteFenSetTransferSize();
                // The same object is passed as both the input and the output buffer, and
                // TransferSize is read from it after the call.
                transSize.EndpointAddress = endpointData.Descriptor.bEndpointAddress;

                Overlapped overlapped = new Overlapped();
                ManualResetEvent resetEvent = new ManualResetEvent(false);

                try
                {
                    overlapped.Initialize(resetEvent);

                    result = Win32API.DeviceIoControl(usbDevice.DeviceHandle, 0x220030u, transSize, Marshal.SizeOf(transSize), transSize, Marshal.SizeOf(transSize), out bytesReturned, overlapped);
                    // A zero result with ERROR_IO_PENDING means the request was queued. The code
                    // then waits on the event and takes the final outcome from
                    // GetOverlappedResult. Any other error fails at once.
                    if (result == 0)
                    {
                        if (Marshal.GetLastWin32Error() != Win32API.ERROR_IO_PENDING)
                            throw new ZalteFenDeviceException("Unable to query the current transfer size.");

                        resetEvent.WaitOne();
                        result = Win32API.GetOverlappedResult(usbDevice.DeviceHandle, overlapped, out bytesReturned, false);
                    }

                    // A reply whose length differs from the structure size counts as failure, so a
                    // partly filled value is never returned.
                    if (result == 0 || bytesReturned != Marshal.SizeOf(transSize))
                        throw new ZalteFenDeviceException("Unable to query the current transfer size.");
                }
                finally
                {
                    // The event and OVERLAPPED are released on every path, including the throws
                    // above.
                    if (resetEvent != null)
                        resetEvent.Close();
                    if (overlapped != null)
                        overlapped.Dispose();
                }

                return (int)transSize.TransferSize;
            }
            set
            {
                // The value is sent as an unsigned 32-bit field, so negatives are rejected here;
                // otherwise -1 would go out as 4294967295.
                if (value < 0)
                    throw new ArgumentOutOfRangeException("TransferSize");

                int result = 0;
                int bytesReturned = 0;

                ZalteFenSetTransferSize transSize = new ZalteFenSetTransferSize();
                transSize.EndpointAddress = endpointData.Descriptor.bEndpointAddress;
                transSize.TransferSize = (uint)value;

                Overlapped overlapped = new Overlapped();
                ManualResetEvent resetEvent = new ManualResetEvent(false);

                try
                {
                    overlapped.Initialize(resetEvent);

                    // Uses the same handling as the getter for queued and immediate results, but
                    // only overall success is checked here.
                    result = Win32API.DeviceIoControl(usbDevice.DeviceHandle, 0x220034u, transSize, Marshal.SizeOf(transSize), transSize, Marshal.SizeOf(transSize), out bytesReturned, overlapped);
                    if (result == 0)
                    {
                        if (Marshal.GetLastWin32Error() != Win32API.ERROR_IO_PENDING)
                            throw new ZalteFenDeviceException("Unable to set the transfer size.");

                        resetEvent.WaitOne();
                        if (Win32API.GetOverlappedResult(usbDevice.DeviceHandle, overlapped, out bytesReturned, false) == 0)
                            throw new ZalteFenDeviceException("Unable to set the transfer size.");
                    }
                }
                finally
                {
                    if (resetEvent != null)
                        resetEvent.Close();
                    if (overlapped != null)
                        overlapped.Dispose();
                }
            }
        }

        /// <summary>
        /// Starts an asynchronous transfer and returns without waiting. It returns true once the
        /// request is queued or completed at once. It returns false if the request failed
        /// immediately, leaving the transfer in Error with its buffer unpinned. Bad arguments or
        /// state throw instead.
        /// </summary>
        public override unsafe bool BeginTransfer(byte[] data, int offset, int len, ZalteFenTransfer transferData)
        {
            if (offset < 0)
                throw new ArgumentOutOfRangeException("offset", "Offset must be non-negative.");
            if (len < 0)
                throw new ArgumentOutOfRangeException("len", "Length must be non-negative.");
            if (transferData == null)
                throw new ArgumentNullException("transferData");
            // A null buffer is allowed only for a zero-length OUT transfer. The check further down
            // rejects null for IN, where received data would have nowhere to go.
            if ((data == null) && (len != 0))
                throw new ArgumentNullException("data");
            if ((data != null) && (data.Length < offset + len))
                throw new ArgumentException("Data buffer is too small.");
            // A transfer object carries one request at a time, so reusing one that is still
            // Pending throws. Its endpoint address must also match: a transfer addressed to 0x81
            // cannot run on endpoint 0x02.
            if (transferData.TransferState == USBTransferState.Pending)
                throw new ZalteFenTransferException("Invalid transfer state.");
            if (transferData.EndpointAddress != Descriptor.bEndpointAddress)
                throw new ZalteFenTransferException("Invalid endpoint address.");
            if ((data == null) && (Direction == USBEndpointDirection.IN))
                throw new ZalteFenTransferException("In case of IN transfer the data buffer must be non-null.");

            // The lock stops begin, finish and abort paths from changing pendingTransfers or a
            // transfer's state at the same moment.
            lock (pendingTransfers)
            {
                // Resets state, byte count, status fields and the OVERLAPPED so a finished
                // transfer object can be reused.
                transferData.Initialize();

                int result = 0;
                int bytesReturned = 0;
                IntPtr inBufferPtr;

                // The array is pinned so the garbage collector cannot move it while the request
                // uses it. The pin lasts until Unlock is called by FinishTransfer, by the abort
                // path or on immediate failure. The address is advanced by offset, so offset 4
                // starts at data[4].
                if (data != null)
                    inBufferPtr = transferData.LockAndGetPointer(data) + offset;
                else
                    inBufferPtr = (IntPtr)0;

                // The transfer's 20-byte unmanaged header is the input buffer and the data region
                // of len bytes is the output buffer. The transfer's OVERLAPPED ties completion to
                // its CompletionEvent.
                result = Win32API.DeviceIoControl(usbDevice.DeviceHandle, 0x22002Fu, transferData.UnmanagedPointer, ZalteFenTransfer.Size, inBufferPtr, len, out bytesReturned, transferData.Overlapped);
                if ((result == 0) && (Marshal.GetLastWin32Error() != Win32API.ERROR_IO_PENDING))
                {
                    transferData.TransferState = USBTransferState.Error;
                    transferData.Unlock();
                    return false;
                }

                // An immediate success is handled like a queued request, so the caller still
                // collects the result through FinishTransfer.
                transferData.TransferState = USBTransferState.Pending;
                pendingTransfers.Add(transferData);
            }

            return true;
        }

        /// <summary>
        /// Works like the overload above, except that the caller supplies a GCHandle already
        /// pinning data. Nothing here pins or frees that handle, so Unlock in FinishTransfer finds
        /// no pin of its own.
        /// </summary>
        public override unsafe bool BeginTransfer(byte[] data, int offset, int len, ZalteFenTransfer transferData, GCHandle gcHandle)
        {
            if (offset < 0)
                throw new ArgumentOutOfRangeException("offset", "Offset must be non-negative.");
            if (len < 0)
                throw new ArgumentOutOfRangeException("len", "Length must be non-negative.");
            if (transferData == null)
                throw new ArgumentNullException("transferData");
            if ((data == null) && (len != 0))
                throw new ArgumentNullException("data");
            if ((data != null) && (data.Length < offset + len))
                throw new ArgumentException("Data buffer is too small.");
            if (transferData.TransferState == USBTransferState.Pending)
                throw new ZalteFenTransferException("Invalid transfer state.");
            if (transferData.EndpointAddress != Descriptor.bEndpointAddress)
                throw new ZalteFenTransferException("Invalid endpoint address.");
            if ((data == null) && (Direction == USBEndpointDirection.IN))
                throw new ZalteFenTransferException("In case of IN transfer the data buffer must be non-null.");

            lock (pendingTransfers)
            {
                transferData.Initialize();

                int result = 0;
                int bytesReturned = 0;
                IntPtr inBufferPtr;

                // The address comes from the handle, not from data, so the handle must be a pinned
                // handle on this same array. It is advanced by offset as in the other overload.
                if (data != null)
                    inBufferPtr = gcHandle.AddrOfPinnedObject() + offset;
                else
                    inBufferPtr = (IntPtr)0;

                result = Win32API.DeviceIoControl(usbDevice.DeviceHandle, 0x22002Fu, transferData.UnmanagedPointer, ZalteFenTransfer.Size, inBufferPtr, len, out bytesReturned, transferData.Overlapped);
                // On immediate failure there is nothing to unpin, because this overload took no
                // pin.
                if ((result == 0) && (Marshal.GetLastWin32Error() != Win32API.ERROR_IO_PENDING))
                {
                    transferData.TransferState = USBTransferState.Error;
                    return false;
                }

                transferData.TransferState = USBTransferState.Pending;
                pendingTransfers.Add(transferData);
            }

            return true;
        }

        /// <summary>
        /// Collects the result of a transfer whose CompletionEvent is already set. It does not
        /// wait, so callers wait on the event first, as the base class's TransferData does.
        /// </summary>
        public override void FinishTransfer(ZalteFenTransfer transferData)
        {
            if (transferData == null)
                throw new ArgumentNullException("transferData");
            if (transferData.TransferState != USBTransferState.Pending)
                throw new ZalteFenTransferException("Invalid transfer state.");
            // WaitOne with a zero timeout only polls the event, so an unfinished transfer throws
            // instead of blocking.
            if (!transferData.CompletionEvent.WaitOne(0, false))
                throw new ZalteFenTransferException("The transfer has not finished yet.");

            lock (pendingTransfers)
            {
                int bytesTransferred = 0;
                // bWait is false because the check above already showed the request has finished.
                // The reported count becomes TransferredBytes.
                Win32API.GetOverlappedResult(usbDevice.DeviceHandle, transferData.Overlapped, out bytesTransferred, false);

                transferData.TransferredBytes = bytesTransferred;
                pendingTransfers.Remove(transferData);

                transferData.Unlock();

                // Completed or Error is decided from the NtStatus value in the transfer header,
                // where zero means success.
                if (transferData.NtStatus == 0)
                    transferData.TransferState = USBTransferState.Completed;
                else
                    transferData.TransferState = USBTransferState.Error;
            }
        }
    }
} 
