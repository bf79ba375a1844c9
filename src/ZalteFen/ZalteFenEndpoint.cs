/*
 * Shared base for USB endpoints. It exposes the endpoint's descriptor, direction and type, runs
 * blocking transfers on top of the subclasses' BeginTransfer and FinishTransfer, and sends
 * endpoint-level reset and abort requests. pendingTransfers holds each transfer that has started
 * but not finished, and it is also the lock object the subclasses and the abort path share. A
 * blocking transfer calls BeginTransfer, waits on the transfer's CompletionEvent, aborts the
 * endpoint on timeout, then calls FinishTransfer once the request has begun.
 */
using System;
using System.Collections.Generic;
using Utils.AsynchronousIO;
using System.Threading;
using System.Runtime.InteropServices;
using Overlapped = Utils.AsynchronousIO.OVERLAPPED;

namespace ZalteFen
{
    public abstract class ZalteFenEndpoint
    {
        protected ZalteFenEndpointListItem endpointData;
        protected ZalteFenDevice usbDevice;

        /// <summary>
        /// Transfers are added by BeginTransfer and removed by FinishTransfer or
        /// AbortAndFinishPendingTransfers, each under a lock on this list.
        /// </summary>
        protected List<ZalteFenTransfer> pendingTransfers = new List<ZalteFenTransfer>();

        public USBEndpointDescriptor Descriptor
        {
            get
            {
                return endpointData.Descriptor;
            }
        }
        public USBEndpointDirection Direction
        {
            get
            {
                return endpointData.Direction;
            }
        }
        public USBEndpointType Type
        {
            get
            {
                return endpointData.Type;
            }
        }

        internal ZalteFenEndpoint(ZalteFenDevice usbDevice, ZalteFenEndpointListItem endpointData)
	    {
            this.usbDevice = usbDevice;
            this.endpointData = endpointData;
	    }

        /// <summary>
        /// Blocks until the transfer ends. If BeginTransfer reports an immediate failure, the
        /// method returns quietly and TransferState is Error, so callers must check it. A timeout
        /// of 1000 waits one second, then aborts the endpoint and waits without limit for the
        /// request to finish. FinishTransfer then collects it, so an aborted transfer still leaves
        /// the pending list.
        /// </summary>
        public void TransferData(byte[] data, int offset, int len, ZalteFenTransfer transferData, int timeout)
        {
            if (!BeginTransfer(data, offset, len, transferData))
                return;

            if (!transferData.CompletionEvent.WaitOne(timeout, false))
            {
                Abort();
                transferData.CompletionEvent.WaitOne();
            }

            FinishTransfer(transferData);
        }
        /// <summary>
        /// Runs the same sequence, passing a caller-pinned GCHandle to BeginTransfer.
        /// </summary>
        public void TransferData(byte[] data, int offset, int len, ZalteFenTransfer transferData, GCHandle gcHandle, int timeout)
        {
            if (!BeginTransfer(data, offset, len, transferData, gcHandle))
                return;

            if (!transferData.CompletionEvent.WaitOne(timeout, false))
            {
                Abort();
                transferData.CompletionEvent.WaitOne();
            }

            FinishTransfer(transferData);
        }

        public abstract bool BeginTransfer(byte[] data, int offset, int len, ZalteFenTransfer transferData);
        public abstract bool BeginTransfer(byte[] data, int offset, int len, ZalteFenTransfer transferData, GCHandle gcHandle);
        public abstract void FinishTransfer(ZalteFenTransfer transferData);


        /// <summary>
        /// Sends control code 0x220024 with this endpoint's address and waits for it. Returns false
        /// if the device is removed or the request fails immediately. Returns true once the request
        /// completes at once, or is queued and its event fires.
        /// </summary>
        public bool Reset()
        {
            if (usbDevice.IsRemoved)
                return false;

            byte endpointAddress = endpointData.Descriptor.bEndpointAddress;
            int result = 0;
            int bytesReturned = 0;

            Overlapped overlapped = new Overlapped();
            ManualResetEvent resetEvent = new ManualResetEvent(false);

            try
            {
                overlapped.Initialize(resetEvent);

                // The single address byte is both the input and the output buffer.
                result = Win32API.DeviceIoControl(usbDevice.DeviceHandle, 0x220024u, ref endpointAddress, sizeof(byte), ref endpointAddress, 1, out bytesReturned, overlapped);
                if (result == 0)
                {
                    if (Marshal.GetLastWin32Error() != Win32API.ERROR_IO_PENDING)
                        return false;

                    resetEvent.WaitOne();
                }

                return true;
            }
            finally
            {
                if (resetEvent != null)
                    resetEvent.Close();
                if (overlapped != null)
                    overlapped.Dispose();
            }
        }

        /// <summary>
        /// Follows the same pattern as Reset with control code 0x220028, the code
        /// AbortAndFinishPendingTransfers also sends. It leaves pendingTransfers untouched, so
        /// aborted transfers still need FinishTransfer.
        /// </summary>
        public bool Abort()
        {
            if (usbDevice.IsRemoved)
                return false;

            byte endpointAddress = endpointData.Descriptor.bEndpointAddress;
            int result = 0;
            int bytesReturned = 0;

            Overlapped overlapped = new Overlapped();
            ManualResetEvent resetEvent = new ManualResetEvent(false);

            try
            {
                overlapped.Initialize(resetEvent);

                result = Win32API.DeviceIoControl(usbDevice.DeviceHandle, 0x220028u, ref endpointAddress, sizeof(byte), ref endpointAddress, 1, out bytesReturned, overlapped);
                if (result == 0)
                {
                    if (Marshal.GetLastWin32Error() != Win32API.ERROR_IO_PENDING)
                        return false;

                    resetEvent.WaitOne();
                }
                return true;
            }
            finally
            {
                if (resetEvent != null)
                    resetEvent.Close();
                if (overlapped != null)
                    overlapped.Dispose();
            }
        }

        /// <summary>
        /// Public form that passes the device's current handle.
        /// </summary>
        public void AbortAndFinishPendingTransfers()
        {
            AbortAndFinishPendingTransfers(usbDevice.DeviceHandle);
        }

        /// <summary>
        /// The handle arrives as a parameter instead of being read from usbDevice. Unlike Abort,
        /// this path does not check IsRemoved.
        /// </summary>
        internal void AbortAndFinishPendingTransfers(IntPtr deviceHandle)
        {
            byte endpointAddress = endpointData.Descriptor.bEndpointAddress;
            int result = 0;
            int bytesReturned = 0;

            lock (pendingTransfers)
            {
                // With nothing pending, no request is sent.
                if (pendingTransfers.Count == 0)
                    return;

                result = 0;

                Overlapped overlapped = new Overlapped();
                ManualResetEvent resetEvent = new ManualResetEvent(false);
                try
                {
                    overlapped.Initialize(resetEvent);

                    // Whatever this request returns, the loop below goes on to wait for every
                    // pending transfer.
                    result = Win32API.DeviceIoControl(deviceHandle, 0x220028u, ref endpointAddress, sizeof(byte), ref endpointAddress, 1, out bytesReturned, overlapped);
                    if (result == 0)
                    {
                        if (Marshal.GetLastWin32Error() == Win32API.ERROR_IO_PENDING)
                            resetEvent.WaitOne();
                    }
                }
                finally
                {
                    if (resetEvent != null)
                        resetEvent.Close();
                    if (overlapped != null)
                        overlapped.Dispose();
                }

                // Each transfer is waited for without a timeout, then unpinned and marked Error,
                // and TransferredBytes is left unchanged. Because the list is cleared and none of
                // these transfers is Pending any more, FinishTransfer would throw on them.
                for (int i = 0; i < pendingTransfers.Count; i++)
                {
                    ZalteFenTransfer transferData = pendingTransfers[i];

                    transferData.CompletionEvent.WaitOne();
                    transferData.Unlock();
                    transferData.TransferState = USBTransferState.Error;
                }

                pendingTransfers.Clear();
            }

        }
    }
}
