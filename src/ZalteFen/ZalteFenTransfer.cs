/*
 * Holds the state of one USB transfer. This is a 20-byte unmanaged header that endpoints pass to
 * the driver, an OVERLAPPED bound to a manual-reset completion event, a state and byte count, and
 * an optional pin on the data buffer. The header starts with the 8-byte setup packet, which
 * USBSetupPacket edits in place. Then come the endpoint address at byte 8, NtStatus at 12 and
 * USBDStatus at 16. Endpoints call Initialize before each request, LockAndGetPointer to pin data,
 * and Unlock when the request ends.
 */
using Utils.AsynchronousIO;
using System;
using System.Threading;
using System.Runtime.InteropServices;
using Overlapped = Utils.AsynchronousIO.OVERLAPPED;

namespace ZalteFen
{
    /// <summary>
    /// A view over 8 bytes at ptr+offset. It owns no memory and writes straight into its owner's
    /// header.
    /// </summary>
    public class USBSetupPacket
    {
        private IntPtr ptr;
        private int offset;

        public USBTransferDirection Direction
        {
            internal get
            {
                // Reads bit 7 of the first byte, so 0xA1 reads as 1.
                return (USBTransferDirection)((Marshal.ReadByte(ptr, offset) & 0x80) >> 7);
            }
            set
            {
                // Clears bit 7 and sets it from the value, leaving bits 0 to 6 alone: value 1
                // turns 0x21 into 0xA1.
                byte val = (byte)(Marshal.ReadByte(ptr, offset) & 0x7f);
                val |= (byte)((byte)value << 7);

                Marshal.WriteByte(ptr, offset, val);
            }
        }

        public USBRequestType RequestType
        {
            set
            {
                // Mask 0x9f clears bits 5 and 6, which then take the low two bits of the value.
                // Value 1 sets 0x20, and higher bits of larger values are dropped.
                byte val = (byte)(Marshal.ReadByte(ptr, offset) & 0x9f);
                val |= (byte)(((byte)value & 0x03) << 5);
                Marshal.WriteByte(ptr, offset, val);
            }
        }

        public Recipient Recipient
        {
            set
            {
                // Mask 0xfc keeps bits 2 to 7 and replaces bits 0 and 1 with the low two bits of
                // the value.
                byte val = (byte)(Marshal.ReadByte(ptr, offset) & 0xfc);
                val |= (byte)((byte)value & 0x03);

                Marshal.WriteByte(ptr, offset, val);
            }
        }

        /// <summary>
        /// Overwrites the whole first byte, replacing whatever the three bit setters above wrote.
        /// </summary>
        public byte bmRequestType
        {
            set
            {
                Marshal.WriteByte(ptr, offset, value);
            }
        }

        public byte bRequest
        {
            set
            {
                Marshal.WriteByte(ptr, offset + 1, value);
            }
        }

        /// <summary>
        /// wValue, wIndex and wLength sit at byte offsets 2, 4 and 6. The cast to short keeps the
        /// bit pattern, so 0xFFFF is stored unchanged.
        /// </summary>
        public UInt16 wValue
        {
            set
            {
                Marshal.WriteInt16(ptr, offset + 2, (short)value);
            }
        }

        public UInt16 wIndex
        {
            set
            {
                Marshal.WriteInt16(ptr, offset + 4, (short)value);
            }
        }

        internal UInt16 wLength
        {
            set
            {
                Marshal.WriteInt16(ptr, offset + 6, (short)value);
            }
        }

        public static int Size
        {
            get
            {
                return 8;
            }
        }

        internal USBSetupPacket(IntPtr ptr, int offset)
        {
            this.ptr = ptr;
            this.offset = offset;
        }
    }

    public class ZalteFenTransfer : IDisposable
    {
        private IntPtr ptr;
        private USBSetupPacket setupPacket;
        private Overlapped overlapped;
        private EventWaitHandle completionEvent;

        private USBTransferState transferState;
        private int transferredBytes;

        /// <summary>
        /// Guards transferState, the pin fields and the disposed checks in the methods that take
        /// it. Most property getters check isDisposed without it.
        /// </summary>
        private object lockObject = new object();
        private bool isLocked;
        private GCHandle lockHandle;

        /// <summary>
        /// Is an int so that Interlocked.Exchange in Dispose can flip it atomically.
        /// </summary>
        private int isDisposed;

        public USBSetupPacket SetupPacket
        {
            get
            {
                if (isDisposed != 0)
                    throw new ObjectDisposedException(ToString());

                return setupPacket;
            }
        }

        internal Overlapped Overlapped
        {
            get
            {
                if (isDisposed != 0)
                    throw new ObjectDisposedException(ToString());

                return overlapped;
            }
        }

        public byte EndpointAddress
        {
            internal get
            {
                if (isDisposed != 0)
                    throw new ObjectDisposedException(ToString());

                // The address byte follows the 8-byte setup packet, at offset 8.
                return Marshal.ReadByte(ptr, USBSetupPacket.Size);
            }
            set
            {
                if (isDisposed != 0)
                    throw new ObjectDisposedException(ToString());

                Marshal.WriteByte(ptr, USBSetupPacket.Size, value);
            }
        }

        public uint NtStatus
        {
            get
            {
                if (isDisposed != 0)
                    throw new ObjectDisposedException(ToString());

                // NtStatus sits at 8 + 4 = 12 and USBDStatus at 8 + 8 = 16. Bytes 9 to 11 stay
                // zero.
                return (uint)Marshal.ReadInt32(ptr, USBSetupPacket.Size + sizeof(uint));
            }
            internal set
            {
                if (isDisposed != 0)
                    throw new ObjectDisposedException(ToString());

                Marshal.WriteInt32(ptr, USBSetupPacket.Size + sizeof(uint), (int)value);
            }
        }

        public uint USBDStatus
        {
            get
            {
                if (isDisposed != 0)
                    throw new ObjectDisposedException(ToString());

                return (uint)Marshal.ReadInt32(ptr, USBSetupPacket.Size + 2 * sizeof(uint));
            }
            internal set
            {
                if (isDisposed != 0)
                    throw new ObjectDisposedException(ToString());

                Marshal.WriteInt32(ptr, USBSetupPacket.Size + 2 * sizeof(uint), (int)value);
            }
        }

        public EventWaitHandle CompletionEvent
        {
            get
            {
                if (isDisposed != 0)
                    throw new ObjectDisposedException(ToString());

                return completionEvent;
            }
        }

        public USBTransferState TransferState
        {
            get
            {
                USBTransferState tmpTransferState;

                lock (lockObject)
                {
                    if (isDisposed != 0)
                        throw new ObjectDisposedException(ToString());

                    tmpTransferState = transferState;
                }

                return tmpTransferState;
            }
            internal set
            {
                lock (lockObject)
                {
                    if (isDisposed != 0)
                        throw new ObjectDisposedException(ToString());

                    transferState = value;
                }
            }
        }

        public int TransferredBytes
        {
            get
            {
                if (isDisposed != 0)
                    throw new ObjectDisposedException(ToString());

                return transferredBytes;
            }
            internal set
            {
                if (isDisposed != 0)
                    throw new ObjectDisposedException(ToString());

                transferredBytes = value;
            }
        }

        internal IntPtr UnmanagedPointer
        {
            get
            {
                if (isDisposed != 0)
                    throw new ObjectDisposedException(ToString());

                return ptr;
            }
        }

        /// <summary>
        /// The header length passed to DeviceIoControl is 5 × 4 = 20 bytes, matching the 8 + 3 × 4
        /// allocated in the constructor.
        /// </summary>
        internal static int Size
        {
            get
            {
                return 5 * sizeof(uint);
            }
        }

        public ZalteFenTransfer()
        {
            // All 20 bytes are zero-filled, so the setup packet, address and status fields start
            // at zero.
            ptr = Marshal.AllocHGlobal(USBSetupPacket.Size + 3 * sizeof(uint));
            for (int i = 0; i < USBSetupPacket.Size + 3 * sizeof(uint); i++)
                Marshal.WriteByte(ptr, i, 0);

            completionEvent = new ManualResetEvent(false);

            setupPacket = new USBSetupPacket(ptr, 0);
            overlapped = new Overlapped();

            transferState = USBTransferState.NotStarted;
            transferredBytes = 0;

            NtStatus = 0;
            USBDStatus = 0;

            // Binding the OVERLAPPED to completionEvent is what makes a finished request visible
            // through CompletionEvent.
            overlapped.Initialize(completionEvent);
        }

        /// <summary>
        /// The finalizer path frees only the unmanaged header. The OVERLAPPED, the event and any
        /// pin are released only by Dispose(true).
        /// </summary>
        ~ZalteFenTransfer()
        {
            Dispose(false);
        }

        /// <summary>
        /// BeginTransfer calls this under the endpoint lock. It throws while Pending, so a transfer
        /// in flight cannot be restarted, and it re-initialises the OVERLAPPED with the same event.
        /// </summary>
        internal void Initialize()
        {
            lock (lockObject)
            {
                if (isDisposed != 0)
                    throw new ObjectDisposedException(ToString());

                if (transferState == USBTransferState.Pending)
                    throw new ZalteFenTransferException("The transfer has not finished yet.");

                transferState = USBTransferState.NotStarted;
                transferredBytes = 0;

                NtStatus = 0;
                USBDStatus = 0;
                overlapped.Initialize(completionEvent);
            }
        }

        internal IntPtr LockAndGetPointer(object obj)
        {
            IntPtr objectPtr;

            lock (lockObject)
            {
                if (isDisposed != 0)
                    throw new ObjectDisposedException(ToString());

                // Only one pin is allowed at a time, so a second call before Unlock throws.
                if (isLocked)
                    throw new ZalteFenTransferException("The data buffer is already locked.");

                lockHandle = GCHandle.Alloc(obj, GCHandleType.Pinned);
                isLocked = true;
                objectPtr = lockHandle.AddrOfPinnedObject();
            }

            return objectPtr;
        }

        internal void Unlock()
        {
            lock (lockObject)
            {
                if (isDisposed != 0)
                    throw new ObjectDisposedException(ToString());

                // Returning early lets paths call Unlock whether or not this object pinned
                // anything, as after the GCHandle overload.
                if (!isLocked)
                    return;

                lockHandle.Free();
                isLocked = false;
            }
        }

        /// <summary>
        /// With disposing true, a Pending transfer throws before anything is freed, so the header
        /// and pin stay in place while a request may still use them. The Interlocked exchange makes
        /// the cleanup run once, even if Dispose is called again.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (lockObject)
                {
                    if (transferState == USBTransferState.Pending)
                        throw new ZalteFenTransferException("The transfer has not finished yet.");
                }
            }

            if (Interlocked.Exchange(ref isDisposed, 1) == 0)
            {
                if (disposing)
                {
                    overlapped.Dispose();
                    completionEvent.Close();

                    lock (lockObject)
                    {
                        if (isLocked)
                        {
                            lockHandle.Free();
                            isLocked = false;
                        }
                    }
                }

                // The header is freed on both the Dispose and the finalizer paths.
                Marshal.FreeHGlobal(ptr);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
} 
