using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Runtime.InteropServices;
using Utils.PnPMessage;
using Utils.AsynchronousIO;
using Win32API = Utils.AsynchronousIO.Win32API;

using System.Windows.Forms;

namespace Utils.SerialPort
{
    /// <summary>
    /// Represents the <see cref="SerialPort.DataReceived"/> event handler.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e"><see cref="SerialDataReceivedEventArgs"/> objects that contains the event data.</param>
    public delegate void SerialDataReceivedEventHandler(object sender, SerialDataReceivedEventArgs e);
    /// <summary>
    /// Represents the <see cref="SerialPort.ErrorReceived"/> event handler.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e"><see cref="SerialErrorReceivedEventArgs"/> objects that contains the event data.</param>
    public delegate void SerialErrorReceivedEventHandler(object sender, SerialErrorReceivedEventArgs e);
    /// <summary>
    /// Represents the <see cref="SerialPort.PinChanged"/> event handler.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e"><see cref="SerialPinChangedEventArgs"/> objects that contains the event data.</param>
    public delegate void SerialPinChangedEventHandler(object sender, SerialPinChangedEventArgs e);

    /// <summary>
    /// Provides a serial port implementation.
    /// </summary>
    public class SerialPort : IDisposable
    {
        #region Win32 constants
        private const uint GENERIC_READ = 0x80000000;
        private const uint GENERIC_WRITE = 0x40000000;
        private const uint OPEN_EXISTING = 3;
        private const uint FILE_FLAG_OVERLAPPED = 0x40000000;

        private const int ERROR_IO_PENDING = 997;

        private const uint IOCTL_SERIAL_SET_BAUD_RATE = 0x001B0004;
        private const uint IOCTL_SERIAL_SET_QUEUE_SIZE = 0x001B0008;
        private const uint IOCTL_SERIAL_SET_LINE_CONTROL = 0x001B000C;
        private const uint IOCTL_SERIAL_SET_TIMEOUTS = 0x001B001C;
        private const uint IOCTL_SERIAL_GET_TIMEOUTS = 0x001B0020;
        private const uint IOCTL_SERIAL_SET_DTR = 0x001B0024;
        private const uint IOCTL_SERIAL_CLR_DTR = 0x001B0028;
        private const uint IOCTL_SERIAL_SET_RTS = 0x001B0030;
        private const uint IOCTL_SERIAL_CLR_RTS = 0x001B0034;
        private const uint IOCTL_SERIAL_SET_WAIT_MASK = 0x001B0044;
        private const uint IOCTL_SERIAL_WAIT_ON_MASK = 0x001B0048;
        private const uint IOCTL_SERIAL_PURGE = 0x001B004C;
        private const uint IOCTL_SERIAL_GET_BAUD_RATE = 0x001B0050;
        private const uint IOCTL_SERIAL_GET_LINE_CONTROL = 0x001B0054;
        private const uint IOCTL_SERIAL_GET_CHARS = 0x001B0058;
        private const uint IOCTL_SERIAL_SET_CHARS = 0x001B005C;
        private const uint IOCTL_SERIAL_GET_HANDFLOW = 0x001B0060;
        private const uint IOCTL_SERIAL_SET_HANDFLOW = 0x001B0064;
        private const uint IOCTL_SERIAL_GET_MODEMSTATUS = 0x001B0068;
        private const uint IOCTL_SERIAL_GET_COMMSTATUS = 0x001B006C;
        private const uint IOCTL_SERIAL_GET_PROPERTIES = 0x001B0074;
        private const uint IOCTL_SERIAL_GET_DTRRTS = 0x001B0078;

        private const uint PURGE_TXABORT = 0x0001;
        private const uint PURGE_RXABORT = 0x0002;
        private const uint PURGE_TXCLEAR = 0x0004;
        private const uint PURGE_RXCLEAR = 0x0008;

        private const uint SERIAL_DTR_STATE = 0x0001;
        private const uint SERIAL_RTS_STATE = 0x0002;

        private const uint MS_CTS_ON = 0x0010;
        private const uint MS_DSR_ON = 0x0020;
        private const uint MS_RING_ON = 0x0040;
        private const uint MS_RLSD_ON = 0x0080;
        #endregion

        /// <summary>
        /// Occurs when data is received through the port.
        /// </summary>
        public event SerialDataReceivedEventHandler DataReceived;
        /// <summary>
        /// Occurs when an error is detected.
        /// </summary>
        public event SerialErrorReceivedEventHandler ErrorReceived;
        /// <summary>
        /// Occurs when pin is changed.
        /// </summary>
        public event SerialPinChangedEventHandler PinChanged;

        /// <summary>
        /// Holds -1, the invalid handle value, whenever no port handle is open.
        /// </summary>
        private IntPtr serialPortHandle = new IntPtr(-1);
        private bool isOpened;
        /// <summary>
        /// An int rather than a bool so that Interlocked.Exchange can test and set it in one step.
        /// </summary>
        private int isDisposed;
        private string portName = "COM1";
        private ManualResetEvent evKillEventThread = new ManualResetEvent(false);
        private Thread eventThread;
        private int receivedBytesThreshold = 1;
        /// <summary>
        /// Guards receivedBytesThreshold and serialPortErrors, which the event thread shares with
        /// user threads.
        /// </summary>
        private object threadLockObject = new object();
        /// <summary>
        /// Captured on the constructing thread. Events and async callbacks are delivered through it
        /// when it is not null.
        /// </summary>
        private SynchronizationContext synchronizationContext;
        private SerialError serialPortErrors;

        /// <summary>
        /// While the port is closed, each setter stores its value here and sets its flag. Open
        /// applies only the flagged values.
        /// </summary>
        private bool setBaudRateOnOpen;
        private bool setLineCodingOnOpen;
        private bool setHandflowOnOpen;
        private bool setDtrStateOnOpen;
        private bool dtrStateOnOpen;
        private bool setRtsStateOnOpen;
        private bool rtsStateOnOpen;
        private bool setTimeoutsOnOpen;
        private bool setSpecialCharsOnOpen;

        /// <summary>
        /// Default returned by BaudRate while closed and nothing has been set.
        /// </summary>
        private int baudRateOnOpen = 9600;
        private SERIAL_LINE_CONTROL lineCodingOnOpen = new SERIAL_LINE_CONTROL();
        private SERIAL_HANDFLOW handflowOnOpen = new SERIAL_HANDFLOW();
        private SERIAL_TIMEOUTS timeoutsOnOpen = new SERIAL_TIMEOUTS();
        private SERIAL_CHARS specialCharsOnOpen = new SERIAL_CHARS();

        /// <summary>
        /// Determines whether the port is opened.
        /// </summary>
        public bool IsOpened
        {
            get { return isOpened; }
        }

        /// <summary>
        /// Determines whether the port is disposed.
        /// </summary>
        public bool IsDisposed
        {
            get { return (isDisposed != 0); }
        }

        /// <summary>
        /// Gets or sets the serial port name ("COM1", "COM2", etc.).
        /// </summary>
        public string PortName
        {
            get { return portName; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("PortName");
                }
                // The name can change only while closed, because it is used only by Open.
                if (isOpened)
                {
                    throw new InvalidOperationException();
                }
                portName = value;
            }
        }

        /// <summary>
        /// Gets or sets the threshold in bytes of the serial port receive buffer 
        /// that causes a <see cref="SerialPort.DataReceived"/> event. Must be at least 1.
        /// </summary>
        public int ReceivedBytesThreshold
        {
            get { return receivedBytesThreshold; }
            set
            {
                if (value < 1)
                {
                    throw new ArgumentOutOfRangeException("ReceivedByteTreshold");
                }
                // The event thread reads this value under the same lock on each received-character
                // event.
                lock (threadLockObject)
                {
                    receivedBytesThreshold = value;
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SerialPort"/> class with
        /// the SerialPort device defaults and the default name ("COM1").
        /// </summary>
        public SerialPort()
        {
            // A thread with no context, such as a console or pool thread, leaves this null. Events
            // then run directly on the event thread.
            synchronizationContext = SynchronizationContext.Current;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SerialPort"/> class with
        /// the SerialPort device defaults and the specified port name.
        /// </summary>
        /// <param name="portName">The name of the serial port (for exampe "COM1").</param>
        public SerialPort(string portName)
        {
            if (portName == null)
            {
                throw new ArgumentNullException("portName");
            }
            synchronizationContext = SynchronizationContext.Current;
            this.portName = portName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SerialPort"/> class, 
        /// allocates specified serial port resources, and assigns specified communication settings.
        /// </summary>
        /// <param name="portName">The name of the serial port (for exampe "COM1").</param>
        /// <param name="baudRate">Communications baud rate.</param>
        /// <param name="lineCoding">Count of data bits (number of bits to transmit or receive) and
        /// the parity and stop bit (character frame) usage.</param>
        /// <param name="handflow">Character values and handshake flow control settings.</param>
        /// <remarks>
        /// The setting of the DTR and RTS output lines is set to the states that are true by default.
        /// They both can be changed on the created instance of this class.
        /// </remarks>
        public SerialPort(string portName, int baudRate, SERIAL_LINE_CONTROL lineCoding, SERIAL_HANDFLOW handflow)
        {
            if (portName == null)
            {
                throw new ArgumentNullException("portName");
            }
            synchronizationContext = SynchronizationContext.Current;
            this.portName = portName;

            setBaudRateOnOpen = true;
            baudRateOnOpen = baudRate;

            setLineCodingOnOpen = true;
            // Copied, so later changes to the caller's object do not alter the settings stored for
            // Open.
            lineCodingOnOpen.CopyFrom(lineCoding);

            setHandflowOnOpen = true;
            handflowOnOpen.CopyFrom(handflow);
        }

        /// <summary>
        /// Releases unmanaged resources and performs other cleanup operations
        /// before the <see cref="SerialPort"/> is reclaimed by garbage collection.
        /// </summary>
        ~SerialPort()
        {
            Dispose(false);
        }

        /// <summary>
        /// Retrieves the serial port names available on the system.
        /// </summary>
        /// <returns>Array of strings containing serial port names, such as "COM1".</returns>
        public static string[] GetPortNames()
        {
            // Device-interface class whose symbolic links are listed. Each link is then resolved
            // to its port name in the registry.
            Guid classGuid = new Guid("{86e0d1e0-8089-11d0-9ce4-08003e301f73}");
            List<string> serialPortSymbolicNames = SymbolicLink.GetSymbolicLinks(classGuid);

            string[] serialPortNames = new string[serialPortSymbolicNames.Count];
            for (int i = 0; i < serialPortSymbolicNames.Count; i++)
            {
                object registryValue = SymbolicLink.GetDeviceRegistryValue(serialPortSymbolicNames[i], "Device Parameters", "PortName");
                // A registry value that is missing or not a string becomes a null entry. The array
                // length still equals the number of links found.
                serialPortNames[i] = registryValue as string;
            }
            if (serialPortNames.Length > 0)
            {
                // Null entries are ordered before all names by Array.Sort.
                Array.Sort(serialPortNames);
            }
            return serialPortNames;
        }

        /// <summary>
        /// Opens the port for communications.
        /// </summary>
        public void Open()
        {
            if (isDisposed != 0)
            {
                throw new ObjectDisposedException(null);
            }
            if (isOpened)
            {
                throw new InvalidOperationException("The serial port is already opened.");
            }

            try
            {
                // The device-namespace prefix opens the port by its device name. Overlapped mode
                // is required by every DeviceIoControl, ReadFile and WriteFile call in this class,
                // each of which passes an OVERLAPPED.
                serialPortHandle = Win32API.CreateFile(@"\\.\" + portName,
                    GENERIC_READ | GENERIC_WRITE, // dwDesiredAccess 
                    0,                            // shared mode must be FILE_SHARE_NONE
                    IntPtr.Zero,                  // lpSecurityAttributes - passing "NULL"
                    OPEN_EXISTING,                // dwCreationDisposition
                    FILE_FLAG_OVERLAPPED,         // dwFlagsAndAttributes - to request overlapped I/O
                    IntPtr.Zero);                 // hTemplateFile

                // -1 is the invalid handle value returned when the open fails. The same value
                // marks "no handle" throughout this class.
                if (serialPortHandle == new IntPtr(-1))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error(), "Unable to open the serial port.");
                }
                // Set before the stored settings are applied. Each property setter checks
                // isOpened, so setting it later would only store the values again instead of
                // sending them to the driver.
                isOpened = true;

                // Set the DTR and RTS output lines.
                if (setRtsStateOnOpen)
                {
                    RtsState = rtsStateOnOpen;
                }
                if (setDtrStateOnOpen)
                {
                    DtrState = dtrStateOnOpen;
                }
                // Set the communication properties.
                if (setBaudRateOnOpen)
                {
                    BaudRate = baudRateOnOpen;
                }
                if (setLineCodingOnOpen)
                {
                    LineCoding = lineCodingOnOpen;
                }
                if (setHandflowOnOpen)
                {
                    Handflow = handflowOnOpen;
                }
                if (setTimeoutsOnOpen)
                {
                    Timeouts = timeoutsOnOpen;
                }
                if (setSpecialCharsOnOpen)
                {
                    SpecialChars = specialCharsOnOpen;
                }

                // Start the thread that listens on the serial port events.
                evKillEventThread.Reset();
                eventThread = new Thread(new ThreadStart(EventThreadProc));
                eventThread.IsBackground = true;
                eventThread.Start();
                
                // Reset the inner variables.
                setRtsStateOnOpen = false;
                rtsStateOnOpen = false;
                setDtrStateOnOpen = false;
                dtrStateOnOpen = false;

                setBaudRateOnOpen = false;
                baudRateOnOpen = 9600;

                setLineCodingOnOpen = false;
                lineCodingOnOpen.SetDefaultValues();

                setHandflowOnOpen = false;
                handflowOnOpen.SetDefaultValues();

                setTimeoutsOnOpen = false;
                timeoutsOnOpen.SetDefaultValues();

                setSpecialCharsOnOpen = false;
                specialCharsOnOpen.SetDefaultValues();
            }
            catch (Exception ex)
            {
                // After a failed open with a valid handle, the handle is closed and the instance
                // is marked disposed. It cannot be opened again; a new instance is needed.
                if (serialPortHandle != new IntPtr(-1))
                {
                    Win32API.CloseHandle(serialPortHandle);
                    isOpened = false;
                    isDisposed = 1; // TRUE
                }
                throw ex;
            }
        }

        /// <summary>
        /// Closes the port connection and flushes the port's buffers.
        /// </summary>
        public void Close()
        {
            if (isDisposed != 0)
            {
                throw new ObjectDisposedException(null);
            }
            if (!isOpened)
            {
                throw new InvalidOperationException("The serial port is not opened.");
            }

            // Kill the event thread.
            if (eventThread != null && eventThread.IsAlive)
            {
                // The kill event lets the thread leave its WaitAny normally. Abort covers the case
                // where it is blocked elsewhere, such as inside an event handler. Join waits until
                // its finally block has cancelled its I/O.
                evKillEventThread.Set();
                eventThread.Abort();
                eventThread.Join();
            }

            // Purge.
            OVERLAPPED overlapped = null;
            ManualResetEvent completionEvent = null;
            try
            {
                overlapped = new OVERLAPPED();
                completionEvent = new ManualResetEvent(false);

                // All four flags together abort pending reads and writes and empty both driver
                // buffers.
                uint data = PURGE_TXABORT | PURGE_RXABORT | PURGE_TXCLEAR | PURGE_RXCLEAR;
                // Reuses the interruptible helper with a single event, so the completion index is
                // 0.
                DeviceIoControlUint(IOCTL_SERIAL_PURGE, ref data, true, overlapped, new EventWaitHandle[] { completionEvent }, 0, "Unable to execute the purge operation.");
            }
            catch (Exception)
            {
                // Ignore any exception when closing.
            }
            finally
            {
                if (overlapped != null)
                {
                    overlapped.Dispose();
                }
                if (completionEvent != null)
                {
                    completionEvent.Close();
                }
            }

            // isOpened is cleared before the handle closes, so late callbacks and queued events
            // see a closed port.
            if (serialPortHandle != new IntPtr(-1))
            {
                isOpened = false;
                Win32API.CloseHandle(serialPortHandle);
                serialPortHandle = new IntPtr(-1);
            }
        }

        /// <summary>
        /// Implements the Disposable pattern.
        /// </summary>
        /// <param name="disposing">Determiness whether resources are being cleaned up or garbage-collected.</param>
        protected virtual void Dispose(bool disposing)
        {
            // The exchange makes cleanup run only once, even if Dispose and the finalizer race or
            // Dispose is called again.
            if (Interlocked.Exchange(ref isDisposed, 1) == 0)
            {
                // Managed objects (the thread, events and OVERLAPPED) are touched only from
                // Dispose. The finalizer path only closes the native handle.
                if (disposing)
                {
                    OVERLAPPED overlapped = null;
                    ManualResetEvent completionEvent = null;
                    try
                    {
                        // Kill the event thread.
                        if (eventThread != null && eventThread.IsAlive)
                        {
                            evKillEventThread.Set();
                            eventThread.Abort();
                            eventThread.Join();
                        }
                        // The kill event is closed only after the thread has been joined, because
                        // the thread waits on it.
                        evKillEventThread.Close();

                        // Purge.
                        overlapped = new OVERLAPPED();
                        completionEvent = new ManualResetEvent(false);

                        uint data = PURGE_TXABORT | PURGE_RXABORT | PURGE_TXCLEAR | PURGE_RXCLEAR;
                        DeviceIoControlUint(IOCTL_SERIAL_PURGE, ref data, true, overlapped, new EventWaitHandle[] { completionEvent }, 0, "Unable to execute the purge operation.");
                    }
                    catch (Exception)
                    {
                        // Ignore any exception when closing.
                    }
                    finally
                    {
                        if (overlapped != null)
                        {
                            overlapped.Dispose();
                        }
                        if (completionEvent != null)
                        {
                            completionEvent.Close();
                        }
                    }
                }

                // Close the serial port.
                if (serialPortHandle != new IntPtr(-1))
                {
                    isOpened = false;
                    Win32API.CloseHandle(serialPortHandle);
                    serialPortHandle = new IntPtr(-1);
                }
            }
        }
        #region Serial port device interface
        /// <summary>
        /// Gets or sets the serial baud rate.
        /// </summary>
        public int BaudRate
        {
            get
            {
                if (!isOpened)
                {
                    // While closed, returns the stored value for Open, or 9600 if none was set.
                    return baudRateOnOpen;
                }

                int baudRate = 9600;
                DeviceIoControlBaudRate(ref baudRate, false, "Unable to query the baud rate.");
                return baudRate;
            }
            set
            {
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException("BaudRate");
                }
                if (!isOpened)
                {
                    // Only the value is stored. Range checks beyond being positive happen in the
                    // driver at Open, which then throws.
                    setBaudRateOnOpen = true;
                    baudRateOnOpen = value;
                    return;
                }
                DeviceIoControlBaudRate(ref value, true, "Unable to set the baud rate.");
            }
        }

        /// <summary>
        /// Pattern shared by the DeviceIoControl helpers. Each one uses its own event and
        /// OVERLAPPED, so property calls do not share state with the event thread or with each
        /// other. A call that returns pending is waited on, and its result is then read.
        /// </summary>
        private void DeviceIoControlBaudRate(ref int baudRate, bool set, string exceptionMsg)
        {
            if (isDisposed != 0 || !isOpened)
            {
                throw new ObjectDisposedException(null, "Cannot access a closed SerialPort object.");
            }

            OVERLAPPED overlapped = null;
            ManualResetEvent completionEvent = null;
            int result = 0;
            int bytesReturned = 0;
            int error = 0;
            try
            {
                // Create the objects.
                completionEvent = new ManualResetEvent(false);
                overlapped = new OVERLAPPED();
                overlapped.Initialize(completionEvent);
                SERIAL_BAUD_RATE serialBaudRate = new SERIAL_BAUD_RATE();
                serialBaudRate.BaudRate = baudRate;
                // Execute the operation.
                uint ioControlCode = IOCTL_SERIAL_GET_BAUD_RATE;
                if (set)
                {
                    ioControlCode = IOCTL_SERIAL_SET_BAUD_RATE;
                }
                // The same structure is both the input and the output buffer. For a set it carries
                // the new value. For a get it is overwritten by the driver.
                result = Win32API.DeviceIoControl(serialPortHandle, ioControlCode, serialBaudRate,
                    Marshal.SizeOf(serialBaudRate), serialBaudRate, Marshal.SizeOf(serialBaudRate), out bytesReturned, overlapped);
                error = Marshal.GetLastWin32Error();
                if (result == 0)
                {
                    if (error != ERROR_IO_PENDING)
                    {
                        throw new Win32Exception(error, exceptionMsg);
                    }
                    // Blocks until the driver completes the request. The result is then read
                    // without waiting again.
                    completionEvent.WaitOne();
                    result = Win32API.GetOverlappedResult(serialPortHandle, overlapped.UnmanagedPointer, out bytesReturned, false);
                    error = Marshal.GetLastWin32Error();
                }
                // Check the result.
                if (result == 0 || (!set && bytesReturned != Marshal.SizeOf(serialBaudRate)))
                {
                    throw new Win32Exception(error, exceptionMsg);
                }
                if (!set)
                {
                    baudRate = serialBaudRate.BaudRate;
                }
            }
            finally
            {
                if (overlapped != null)
                {
                    overlapped.Dispose();
                }
                if (completionEvent != null)
                {
                    completionEvent.Close();
                }
            }
        }

        /// <summary>
        /// Gets or sets the serial line control settings.
        /// </summary>
        public SERIAL_LINE_CONTROL LineCoding
        {
            get
            {
                if (!isOpened)
                {
                    // Returns a copy, so editing the result does not change the settings stored
                    // for Open.
                    return new SERIAL_LINE_CONTROL(lineCodingOnOpen);
                }

                SERIAL_LINE_CONTROL lineCoding = new SERIAL_LINE_CONTROL();
                DeviceIoControlLineCoding(lineCoding, false, "Unable to query the line coding.");
                return lineCoding;
            }
            set
            {
                if (!isOpened)
                {
                    setLineCodingOnOpen = true;
                    // Stored by copy, and applied at Open.
                    lineCodingOnOpen.CopyFrom(value);
                    return;
                }
                DeviceIoControlLineCoding(value, true, "Unable to set the line coding.");
            }
        }

        private void DeviceIoControlLineCoding(SERIAL_LINE_CONTROL lineCoding, bool set, string exceptionMsg)
        {
            if (isDisposed != 0 || !isOpened)
            {
                throw new ObjectDisposedException(null, "Cannot access a closed SerialPort object.");
            }

            OVERLAPPED overlapped = null;
            ManualResetEvent completionEvent = null;

            int result = 0;
            int bytesReturned = 0;
            int error = 0;
            try
            {
                // Create the objects.
                completionEvent = new ManualResetEvent(false);
                overlapped = new OVERLAPPED();
                overlapped.Initialize(completionEvent);
                uint ioControlCode;
                // Execute the operation.
                if (!set)
                {
                    ioControlCode = IOCTL_SERIAL_GET_LINE_CONTROL;
                }
                else
                {
                    ioControlCode = IOCTL_SERIAL_SET_LINE_CONTROL;
                }
                result = Win32API.DeviceIoControl(serialPortHandle, ioControlCode, lineCoding,
                    Marshal.SizeOf(lineCoding), lineCoding, Marshal.SizeOf(lineCoding), out bytesReturned, overlapped);
                error = Marshal.GetLastWin32Error();
                // Wait for the operation to complete.
                if (result == 0)
                {
                    if (error != ERROR_IO_PENDING)
                    {
                        throw new Win32Exception(error, exceptionMsg);
                    }
                    completionEvent.WaitOne();
                    result = Win32API.GetOverlappedResult(serialPortHandle, overlapped.UnmanagedPointer, out bytesReturned, false);
                    error = Marshal.GetLastWin32Error();
                }
                // Check the result and get the value.
                if (result == 0 || (!set && bytesReturned != Marshal.SizeOf(lineCoding)))
                {
                    throw new Win32Exception(error, exceptionMsg);
                }
            }
            finally
            {
                if (overlapped != null)
                {
                    overlapped.Dispose();
                }
                if (completionEvent != null)
                {
                    completionEvent.Close();
                }
            }
        }

        /// <summary>
        /// Gets or sets the handshake flow control settings.
        /// </summary>
        public SERIAL_HANDFLOW Handflow
        {
            get
            {
                if (!isOpened)
                {
                    // Copy of the stored value, for the same reason as LineCoding.
                    return new SERIAL_HANDFLOW(handflowOnOpen);
                }

                SERIAL_HANDFLOW handflow = new SERIAL_HANDFLOW();
                DeviceIoControlHandflow(handflow, false, "Unable to query the handshake flow control settings.");
                return handflow;
            }
            set
            {
                if (!isOpened)
                {
                    setHandflowOnOpen = true;
                    handflowOnOpen.CopyFrom(value);
                    return;
                }
                DeviceIoControlHandflow(value, true, "Unable to set the handshake flow control settings.");
            }
        }

        private void DeviceIoControlHandflow(SERIAL_HANDFLOW handflow, bool set, string exceptionMsg)
        {
            if (isDisposed != 0 || !isOpened)
            {
                throw new ObjectDisposedException(null, "Cannot access a closed SerialPort object.");
            }

            OVERLAPPED overlapped = null;
            ManualResetEvent completionEvent = null;
            int result = 0;
            int bytesReturned = 0;
            int error = 0;
            try
            {
                // Create the objects.
                completionEvent = new ManualResetEvent(false);
                overlapped = new OVERLAPPED();
                overlapped.Initialize(completionEvent);
                uint ioControlCode;
                // Execute the operation.
                if (!set)
                {
                    ioControlCode = IOCTL_SERIAL_GET_HANDFLOW;
                }
                else
                {
                    ioControlCode = IOCTL_SERIAL_SET_HANDFLOW;
                }
                result = Win32API.DeviceIoControl(serialPortHandle, ioControlCode, handflow,
                    Marshal.SizeOf(handflow), handflow, Marshal.SizeOf(handflow), out bytesReturned, overlapped);
                error = Marshal.GetLastWin32Error();
                // Wait for the operation to complete.
                if (result == 0)
                {
                    if (error != ERROR_IO_PENDING)
                    {
                        throw new Win32Exception(error, exceptionMsg);
                    }
                    completionEvent.WaitOne();
                    result = Win32API.GetOverlappedResult(serialPortHandle, overlapped.UnmanagedPointer, out bytesReturned, false);
                    error = Marshal.GetLastWin32Error();
                }
                // Check the result and get the value.
                if (result == 0 || (!set && bytesReturned != Marshal.SizeOf(handflow)))
                {
                    throw new Win32Exception(error, exceptionMsg);
                }
            }
            finally
            {
                if (overlapped != null)
                {
                    overlapped.Dispose();
                }
                if (completionEvent != null)
                {
                    completionEvent.Close();
                }
            }
        }

        /// <summary>
        /// Gets or sets the DTR (data-terminal-ready) signal state.
        /// </summary>
        public bool DtrState
        {
            get
            {
                if (!isOpened)
                {
                    // While closed, reports the state to be applied at Open, not the physical
                    // line.
                    return dtrStateOnOpen;
                }
                
                uint data = 0;
                DeviceIoControlUint(IOCTL_SERIAL_GET_DTRRTS, ref data, false, "Unable to query the DTR line state.");
                // The driver returns one bit mask for both lines. Only the DTR bit is tested here.
                return ((data & SERIAL_DTR_STATE) != 0);
            }
            set
            {
                if (!isOpened)
                {
                    setDtrStateOnOpen = true;
                    dtrStateOnOpen = value;
                    return;
                }
                // Set and clear are separate control codes with no data buffer.
                uint ioctl = IOCTL_SERIAL_SET_DTR;
                if (!value)
                {
                    ioctl = IOCTL_SERIAL_CLR_DTR;
                }
                DeviceIoControlNone(ioctl, "Unable to set the DTR line state.");
            }
        }

        /// <summary>
        /// Gets or sets the value of the RTS (request-to-send) signal.
        /// </summary>
        public bool RtsState
        {
            get
            {
                if (!isOpened)
                {
                    return rtsStateOnOpen;
                }
                
                uint data = 0;
                DeviceIoControlUint(IOCTL_SERIAL_GET_DTRRTS, ref data, false, "Unable to query the RTS line state.");
                // Same shared mask as DtrState; only the RTS bit is tested.
                return ((data & SERIAL_RTS_STATE) != 0);
            }
            set
            {
                if (!isOpened)
                {
                    setRtsStateOnOpen = true;
                    rtsStateOnOpen = value;
                    return;
                }
                uint ioctl = IOCTL_SERIAL_SET_RTS;
                if (!value)
                {
                    ioctl = IOCTL_SERIAL_CLR_RTS;
                }
                DeviceIoControlNone(ioctl, "Unable to set the RTS line state.");
            }
        }

        /// <summary>
        /// Gets the state of the CTS (clear-to-send) line.
        /// </summary>
        public bool CtsState
        {
            get
            {
                // Input lines are read from the driver. There is no stored value, so this throws
                // ObjectDisposedException while the port is closed.
                uint data = 0;
                DeviceIoControlUint(IOCTL_SERIAL_GET_MODEMSTATUS, ref data, false, "Unable to query the modem status.");
                return ((data & MS_CTS_ON) != 0);
            }
        }

        /// <summary>
        /// Gets the state of the DSR (data-set-ready) line.
        /// </summary>
        public bool DsrState
        {
            get
            {
                uint data = 0;
                DeviceIoControlUint(IOCTL_SERIAL_GET_MODEMSTATUS, ref data, false, "Unable to query the modem status.");
                return ((data & MS_DSR_ON) != 0);
            }
        }

        /// <summary>
        /// Gets the state of the RI (ring-indicator) line.
        /// </summary>
        public bool RiState
        {
            get
            {
                uint data = 0;
                DeviceIoControlUint(IOCTL_SERIAL_GET_MODEMSTATUS, ref data, false, "Unable to query the modem status.");
                return ((data & MS_RING_ON) != 0);
            }
        }

        /// <summary>
        /// Gets the state of the carrier-detect line.
        /// </summary>
        public bool DcdState
        {
            get
            {
                uint data = 0;
                DeviceIoControlUint(IOCTL_SERIAL_GET_MODEMSTATUS, ref data, false, "Unable to query the modem status.");
                // RLSD is the carrier-detect signal.
                return ((data & MS_RLSD_ON) != 0);
            }
        }

        /// <summary>
        /// Gets or sets the serial communication timeouts.
        /// </summary>
        public SERIAL_TIMEOUTS Timeouts
        {
            get
            {
                if (!isOpened)
                {
                    // Copy of the stored timeouts, which are applied at Open.
                    return new SERIAL_TIMEOUTS(timeoutsOnOpen);
                }

                SERIAL_TIMEOUTS timeouts = new SERIAL_TIMEOUTS();
                DeviceIoControlTimeouts(timeouts, false, "Unable to query the timeout values.");
                return timeouts;
            }
            set
            {
                if (!isOpened)
                {
                    setTimeoutsOnOpen = true;
                    timeoutsOnOpen.CopyFrom(value);
                    return;
                }
                DeviceIoControlTimeouts(value, true, "Unable to set the timeout values.");
            }
        }

        private void DeviceIoControlTimeouts(SERIAL_TIMEOUTS timeouts, bool set, string exceptionMsg)
        {
            if (isDisposed != 0 || !isOpened)
            {
                throw new ObjectDisposedException(null, "Cannot access a closed SerialPort object.");
            }

            OVERLAPPED overlapped = null;
            ManualResetEvent completionEvent = null;

            int result = 0;
            int bytesReturned = 0;
            int error = 0;
            try
            {
                // Create the objects.
                completionEvent = new ManualResetEvent(false);
                overlapped = new OVERLAPPED();
                overlapped.Initialize(completionEvent);
                uint ioControlCode = IOCTL_SERIAL_GET_TIMEOUTS;
                if (set)
                {
                    ioControlCode = IOCTL_SERIAL_SET_TIMEOUTS;
                }
                // Execute the operation.
                result = Win32API.DeviceIoControl(serialPortHandle, ioControlCode, timeouts,
                    Marshal.SizeOf(timeouts), timeouts, Marshal.SizeOf(timeouts), out bytesReturned, overlapped);
                error = Marshal.GetLastWin32Error();
                if (result == 0)
                {
                    if (error != ERROR_IO_PENDING)
                    {
                        throw new Win32Exception(error, exceptionMsg);
                    }
                    completionEvent.WaitOne();
                    result = Win32API.GetOverlappedResult(serialPortHandle, overlapped.UnmanagedPointer, out bytesReturned, false);
                    error = Marshal.GetLastWin32Error();
                }
                if (result == 0 || (!set && bytesReturned != Marshal.SizeOf(timeouts)))
                {
                    throw new Win32Exception(error, exceptionMsg);
                }
            }
            finally
            {
                if (overlapped != null)
                {
                    overlapped.Dispose();
                }
                if (completionEvent != null)
                {
                    completionEvent.Close();
                }
            }
        }

        /// <summary>
        /// Gets or sets the special characters.
        /// </summary>
        public SERIAL_CHARS SpecialChars
        {
            get
            {
                if (!isOpened)
                {
                    // Copy of the stored special characters, which are applied at Open.
                    return new SERIAL_CHARS(specialCharsOnOpen);
                }

                SERIAL_CHARS specialChars = new SERIAL_CHARS();
                DeviceIoControlChars(specialChars, false, "Unable to query the special characters.");
                return specialChars;
            }
            set
            {
                if (!isOpened)
                {
                    setSpecialCharsOnOpen = true;
                    specialCharsOnOpen.CopyFrom(value);
                    return;
                }
                DeviceIoControlChars(value, true, "Unable to set the special characters.");
            }
        }

        private void DeviceIoControlChars(SERIAL_CHARS specialChars, bool set, string exceptionMsg)
        {
            if (isDisposed != 0 || !isOpened)
            {
                throw new ObjectDisposedException(null, "Cannot access a closed SerialPort object.");
            }

            OVERLAPPED overlapped = null;
            ManualResetEvent completionEvent = null;

            int result = 0;
            int bytesReturned = 0;
            int error = 0;
            try
            {
                // Create the objects.
                completionEvent = new ManualResetEvent(false);
                overlapped = new OVERLAPPED();
                overlapped.Initialize(completionEvent);
                uint ioControlCode;
                if (!set)
                {
                    ioControlCode = IOCTL_SERIAL_GET_CHARS;
                }
                else
                {
                    ioControlCode = IOCTL_SERIAL_SET_CHARS;
                }
                // Execute the operation.
                result = Win32API.DeviceIoControl(serialPortHandle, ioControlCode, specialChars, 
                    Marshal.SizeOf(specialChars), specialChars, Marshal.SizeOf(specialChars), out bytesReturned, overlapped);
                error = Marshal.GetLastWin32Error();
                // Wait for the operation to complete.
                if (result == 0)
                {
                    if (error != ERROR_IO_PENDING)
                    {
                        throw new Win32Exception(error, exceptionMsg);
                    }
                    completionEvent.WaitOne();
                    result = Win32API.GetOverlappedResult(serialPortHandle, overlapped.UnmanagedPointer, out bytesReturned, false);
                    error = Marshal.GetLastWin32Error();
                }
                // Check the result and get the value.
                if (result == 0 || (!set && bytesReturned != Marshal.SizeOf(specialChars)))
                {
                    throw new Win32Exception(error, exceptionMsg);
                }
            }
            finally
            {
                if (overlapped != null)
                {
                    overlapped.Dispose();
                }
                if (completionEvent != null)
                {
                    completionEvent.Close();
                }
            }
        }

        /// <summary>
        /// Gets the number of bytes in the output buffer that have not been sent yet.
        /// </summary>
        public int BytesInTxBuffer
        {
            get
            {
                // Works only while open. The query also adds any reported line errors to those
                // pending for ErrorReceived.
                SERIAL_STATUS serialStatus = new SERIAL_STATUS();
                DeviceIoControlStatus(serialStatus, "Unable to query the serial port status.");
                return serialStatus.AmountInOutQueue;
            }
        }

        /// <summary>
        /// Gets the number of bytes received through the port but not read by the stream object.
        /// </summary>
        public int BytesInRxBuffer
        {
            get
            {
                SERIAL_STATUS serialStatus = new SERIAL_STATUS();
                DeviceIoControlStatus(serialStatus, "Unable to query the serial port status.");
                return serialStatus.AmountInInQueue;
            }
        }

        /// <summary>
        /// Gets or sets the size of the serial port output buffer.
        /// </summary>
        public int TxBufferSize
        {
            get
            {
                SERIAL_COMMPROP properties = new SERIAL_COMMPROP();
                DeviceIoControlProperties(properties, "Unable to query the serial port properties.");
                return properties.CurrentTxQueueSize;
            }
            set
            {
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException("TxBufferSize");
                }

                // The driver sets both sizes at once, so the current receive size is read first
                // and sent back unchanged. For example, if the receive size is 4096 and the
                // transmit size is set to 2048, the request sends in 4096 and out 2048.
                SERIAL_COMMPROP properties = new SERIAL_COMMPROP();
                DeviceIoControlProperties(properties, "Unable to query the serial port properties.");
                DeviceIoControlSetBufferSize(value, properties.CurrentRxQueueSize, "Unable to set the buffer size.");
            }
        }

        /// <summary>
        /// Gets or sets the size of the serial port input buffer.
        /// </summary>
        public int RxBufferSize
        {
            get
            {
                SERIAL_COMMPROP properties = new SERIAL_COMMPROP();
                DeviceIoControlProperties(properties, "Unable to query the serial port properties.");
                return properties.CurrentRxQueueSize;
            }
            set
            {
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException("RxBufferSize");
                }

                // Mirror of TxBufferSize: the current transmit size is kept.
                SERIAL_COMMPROP properties = new SERIAL_COMMPROP();
                DeviceIoControlProperties(properties, "Unable to query the serial port properties.");
                DeviceIoControlSetBufferSize(properties.CurrentTxQueueSize, value, "Unable to set the buffer size.");
            }
        }

        private void DeviceIoControlSetBufferSize(int txBufferSize, int rxBufferSize, string exceptionMsg)
        {
            if (isDisposed != 0 || !isOpened)
            {
                throw new ObjectDisposedException(null, "Cannot access a closed SerialPort object.");
            }

            OVERLAPPED overlapped = null;
            ManualResetEvent completionEvent = null;

            int result = 0;
            int bytesReturned = 0;
            int error = 0;
            try
            {
                // Create the objects.
                completionEvent = new ManualResetEvent(false);
                overlapped = new OVERLAPPED();
                overlapped.Initialize(completionEvent);
                // InSize is the receive size and OutSize the transmit size. The request returns no
                // data, so only success is checked.
                SERIAL_QUEUE_SIZE serialQueueSize = new SERIAL_QUEUE_SIZE();
                serialQueueSize.InSize = rxBufferSize;
                serialQueueSize.OutSize = txBufferSize;
                // Execute the operation.
                result = Win32API.DeviceIoControl(serialPortHandle, IOCTL_SERIAL_SET_QUEUE_SIZE,serialQueueSize,
                    Marshal.SizeOf(serialQueueSize), serialQueueSize, Marshal.SizeOf(serialQueueSize), out bytesReturned, overlapped);
                error = Marshal.GetLastWin32Error();
                if (result == 0)
                {
                    if (error != ERROR_IO_PENDING)
                    {
                        throw new Win32Exception(error, exceptionMsg);
                    }
                    completionEvent.WaitOne();
                    result = Win32API.GetOverlappedResult(serialPortHandle, overlapped.UnmanagedPointer, out bytesReturned, false);
                    error = Marshal.GetLastWin32Error();
                }
                if (result == 0)
                {
                    throw new Win32Exception(error, exceptionMsg);
                }
            }
            finally
            {
                if (overlapped != null)
                {
                    overlapped.Dispose();
                }
                if (completionEvent != null)
                {
                    completionEvent.Close();
                }
            }
        }

        /// <summary>
        /// Fluska porten.
        /// </summary>
        /// <param name="abortTx">Om true avslutas alla pågående skrivningar och returnerar
        /// direkt med bytesWritten noll.</param>
        /// <param name="abortRx">Om true avslutas alla pågående läsningar och returnerar
        /// direkt med bytesRead noll.</param>
        /// <param name="clearTx">Om true töms transmiterings(skrivnings)-bufferten.</param>
        /// <param name="clearRx">Om true töms mottagnings(läsnings)-bufferten.</param>
        public void Purge(bool abortTx, bool abortRx, bool clearTx, bool clearRx)
        {
            // Flags are combined bitwise. With every argument false, the request is still sent,
            // with a mask of 0.
            uint data = 0;
            if (abortTx)
            {
                data |= PURGE_TXABORT;
            }
            if (abortRx)
            {
                data |= PURGE_RXABORT;
            }
            if (clearTx)
            {
                data |= PURGE_TXCLEAR;
            }
            if (clearRx)
            {
                data |= PURGE_RXCLEAR;
            }
            // Requires an open port. Abort flags complete pending reads and writes early, so their
            // End call returns.
            DeviceIoControlUint(IOCTL_SERIAL_PURGE, ref data, true, "Unable to execute the purge operation.");
        }

        /// <summary>
        /// Gets the serial properties.
        /// </summary>
        public SERIAL_COMMPROP Properties
        {
            get
            {
                SERIAL_COMMPROP properties = new SERIAL_COMMPROP();
                DeviceIoControlProperties(properties, "Unable to query the serial port properties.");
                return properties;
            }
        }

        #endregion
        #region Asynchronous serial port communication
        /// <summary>
        /// Runs on a thread-pool thread when a pending read or write signals its wait handle, and
        /// on the starting thread when it completed at once. timedOut is never true here.
        /// </summary>
        private void OnAsyncOperationCompleted(object state, bool timedOut)
        {
            object[] transferAndCallback = state as object[];
            SerialPortTransfer serialPortTransfer = transferAndCallback[0] as SerialPortTransfer;
            AsyncCallback callback = transferAndCallback[1] as AsyncCallback;

            serialPortTransfer.IsCompleted = true;
            if (serialPortTransfer.WaitHandle != null)
            {
                // Unregistering with no handle releases the registration. It was registered to run
                // once, so it will not fire again.
                serialPortTransfer.WaitHandle.Unregister(null);
            }

            // If the port was closed while the operation was pending, the transfer is released
            // here and no callback is made.
            if (isDisposed != 0 || !isOpened)
            {
                serialPortTransfer.Dispose();
                return;
            }
            if (callback != null)
            {
                // The callback is moved off the registered-wait thread. It is posted to the
                // context captured at construction, such as a Windows Forms UI thread, or queued
                // to the pool when none was captured.
                if (synchronizationContext != null)
                {
                    synchronizationContext.Post(OnAsyncOperationCompleted, state);
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(OnAsyncOperationCompleted, state);
                }
            }
        }

        /// <summary>
        /// Second stage of completion, running on the target context or a pool thread. The port is
        /// checked again because it may have closed in the meantime.
        /// </summary>
        private void OnAsyncOperationCompleted(object state)
        {
            object[] transferAndCallback = state as object[];
            SerialPortTransfer serialPortTransfer = transferAndCallback[0] as SerialPortTransfer;
            AsyncCallback callback = transferAndCallback[1] as AsyncCallback;

            if (isDisposed != 0 || !isOpened)
            {
                serialPortTransfer.Dispose();
                return;
            }
            // The callback is expected to call EndRead or EndWrite, which releases the transfer.
            callback(serialPortTransfer);
        }

        /// <summary>
        /// Begins an asynchronous write operation.
        /// </summary>
        /// <param name="buffer">An array of type <see cref="Byte"/> that contains
        /// the data to write to the port.</param>
        /// <param name="offset">The zero-based byte offset in the <paramref name="buffer"/>
        /// parameter at which to begin copying bytes to the port.</param>
        /// <param name="count">An <see cref="Int32"/> that represents the number of
        /// bytes to be written to the port.</param>
        /// <param name="callback">An optional <see cref="AsyncCallback"/> delegate
        /// that references the method to be invoked when this asynchronous write operation is completed.
        /// Please notice that the callback is called even if the write operation completes
        /// synchronously! Please check the <see cref="IAsyncResult.CompletedSynchronously"/> property
        /// in such a case, and perform that case actions there. The callback must call the
        /// <see cref="EndWrite"/> method.</param>
        /// <param name="state">An optional user-defined object that qualifies or contains
        /// information about an asynchronous operation.
        /// Passed to the <paramref name="callback"/> parameter.</param>
        /// <returns>A <see cref="SerialPortTransfer"/>, which implements the
        /// <see cref="IAsyncResult"/> interface, that represents the asynchronous write,
        /// which could still be pending.</returns>
        public IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }
            // An empty buffer is always rejected, because no offset can be below its length. For
            // example, with a length of 10, offset 4 and count 6 pass, but count 7 fails the check
            // below.
            if (offset < 0 || offset >= buffer.Length)
            {
                throw new ArgumentOutOfRangeException("offset");
            }
            if (buffer.Length < offset + count)
            {
                throw new ArgumentException("Buffer is too small.", "buffer");
            }

            int result = 0;
            int bytesWritten = 0;
            int error = 0;

            SerialPortTransfer serialPortTransfer = new SerialPortTransfer(this, false, state);

            try
            {
                // The buffer is pinned for the life of the transfer, and the returned pointer
                // already points at buffer[offset]. The driver may write to it after this method
                // returns, so it must stay pinned until the transfer is disposed.
                IntPtr bufferPointer = serialPortTransfer.LockAndGetPointer(buffer, offset);
                result = Win32API.WriteFile(serialPortHandle, bufferPointer, count, 
                    out bytesWritten, serialPortTransfer.Overlapped);
                error = Marshal.GetLastWin32Error();

                if (result == 0)
                {
                    if (error != ERROR_IO_PENDING)
                    {
                        throw new Win32Exception(error, "Unable to start the write operation.");
                    }
                    object[] transferAndCallback = new object[] { serialPortTransfer, callback };
                    // Only pending operations get a registered wait. The -1 timeout means it waits
                    // forever, and true means it fires only once.
                    serialPortTransfer.WaitHandle = ThreadPool.RegisterWaitForSingleObject(
                        serialPortTransfer.AsyncWaitHandle, OnAsyncOperationCompleted, transferAndCallback, -1, true);
                }
                else
                {
                    // A write that finished at once is complete. The transfer is released
                    // immediately and keeps only the result flags and byte count for EndWrite.
                    serialPortTransfer.Dispose();
                    serialPortTransfer.CompletedSynchronously = true;
                    serialPortTransfer.IsCompleted = true;
                    serialPortTransfer.BytesTransferred = bytesWritten;
                    OnAsyncOperationCompleted(new object[] { serialPortTransfer, callback }, false);
                }
                return serialPortTransfer;
            }
            catch (Exception ex)
            {
                if (serialPortTransfer != null)
                {
                    serialPortTransfer.Dispose();
                }
                throw ex;
            }
        }

        /// <summary>
        /// Handles the End of an asynchronous write. 
        /// </summary>
        /// <param name="asyncResult">A <see cref="SerialPortTransfer"/> representing the
        /// operation to end.</param>
        /// <remarks>This method blocks until the operation is completed.</remarks>
        /// <returns>The number of bytes written to the port.</returns>
        public int EndWrite(IAsyncResult asyncResult)
        {
            SerialPortTransfer serialPortTransfer = asyncResult as SerialPortTransfer;

            /// Validate.
            if (asyncResult == null)
            {
                throw new ArgumentNullException("asyncResult");
            }
            if (serialPortTransfer == null || (serialPortTransfer.SerialPort != this) || serialPortTransfer.IsRead)
            {
                throw new ArgumentException("The IAsyncResult object was not created by calling BeginWrite() on this class.", "asyncResult");
            }
            // Each transfer can be ended only once, because ending it disposes the OVERLAPPED and
            // unpins the buffer.
            if(serialPortTransfer.IsEndReadWriteCalled())
            {
                throw new ArgumentException("The EndWrite() method has been already called with this IAsyncResult object.", "asyncResult");
            }

            int result = 0;
            int bytesWritten = 0;
            int error = 0;
            try
            {
                // If asynchronous operation is pending, wait on its completion.
                if (!serialPortTransfer.CompletedSynchronously)
                {
                    // Wait for the operation to complete.
                    serialPortTransfer.AsyncWaitHandle.WaitOne();
                    serialPortTransfer.IsCompleted = true;

                    // Passing false for waiting is correct here because the wait handle has
                    // already signalled completion.
                    result = Win32API.GetOverlappedResult(serialPortHandle, serialPortTransfer.Overlapped, out bytesWritten, false);
                    error = Marshal.GetLastWin32Error();
                    if (result == 0)
                    {
                        throw new Win32Exception(error, "Write error.");
                    }
                    return bytesWritten;
                }
                // Synchronous path: the byte count was stored by BeginWrite, and no OVERLAPPED
                // result is read.
                return serialPortTransfer.BytesTransferred;
            }
            finally
            {
                serialPortTransfer.Dispose();
            }
        }

        /// <summary>
        /// Writes a specified number of bytes to the serial port.
        /// </summary>
        /// <param name="buffer">An array of type <see cref="Byte"/> that contains
        /// the data to write to the port.</param>
        /// <param name="offset">The zero-based byte offset in the <paramref name="buffer"/>
        /// parameter identifying from where to start reading bytes to write.</param>
        /// <param name="count">An <see cref="Int32"/> that represents the number of
        /// bytes to be written to the port.</param>
        /// <remarks>The Write method blocks until the specified number of bytes have
        /// been written or until a time-out has occurred.</remarks>
        /// <returns>The number of bytes written to the port.</returns>
        public int Write(byte[] buffer, int offset, int count)
        {
            IAsyncResult asyncResult = BeginWrite(buffer, offset, count, null, null);
            // Write is BeginWrite plus EndWrite. EndWrite would also wait, so this extra wait
            // changes no result.
            if (!asyncResult.CompletedSynchronously)
            {
                asyncResult.AsyncWaitHandle.WaitOne();
            }
            return EndWrite(asyncResult);
        }

        /// <summary>
        /// Begins an asynchronous read operation.
        /// </summary>
        /// <param name="buffer">An array of type <see cref="Byte"/> that is the location
        /// to store data received from the port.</param>
        /// <param name="offset">The zero-based byte offset in the <paramref name="buffer"/>
        /// parameter at which to begin storing the data read from the port.</param>
        /// <param name="count">The maximum number of bytes to be read from the port.</param>
        /// <param name="callback">An optional <see cref="AsyncCallback"/> delegate
        /// that references the method to be invoked when this asynchronous read operation is completed.
        /// Please notice that the callback is called even if the read operation completes
        /// synchronously! Please check the <see cref="IAsyncResult.CompletedSynchronously"/> property
        /// in such a case, and perform that case actions there. The callback must call the
        /// <see cref="EndRead"/> method.</param>
        /// <param name="state">An optional user-defined object that qualifies or contains
        /// information about an asynchronous operation.
        /// Passed to the <paramref name="callback"/> parameter.</param>
        /// <returns>A <see cref="SerialPortTransfer"/>, which implements the
        /// <see cref="IAsyncResult"/> interface, that represents the asynchronous read,
        /// which could still be pending.</returns>
        public IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }
            if (offset < 0 || offset >= buffer.Length)
            {
                throw new ArgumentOutOfRangeException("offset");
            }
            if (buffer.Length < offset + count)
            {
                throw new ArgumentException("Buffer is too small.", "buffer");
            }

            int result = 0;
            int bytesRead = 0;
            int error = 0;

            SerialPortTransfer serialPortTransfer = new SerialPortTransfer(this, true, state);

            try
            {
                // Same pinning rule as in BeginWrite: the driver fills buffer[offset..] possibly
                // after this method returns.
                IntPtr bufferPointer = serialPortTransfer.LockAndGetPointer(buffer, offset);
                result = Win32API.ReadFile(serialPortHandle, bufferPointer, count,
                    out bytesRead, serialPortTransfer.Overlapped);
                error = Marshal.GetLastWin32Error();

                if (result == 0)
                {
                    if (error != ERROR_IO_PENDING)
                    {
                        throw new Win32Exception(error, "Unable to start the read operation.");
                    }
                    object[] transferAndCallback = new object[] { serialPortTransfer, callback };
                    serialPortTransfer.WaitHandle = ThreadPool.RegisterWaitForSingleObject(
                        serialPortTransfer.AsyncWaitHandle, OnAsyncOperationCompleted, transferAndCallback, -1, true);
                }
                else
                {
                    // A read that finished at once keeps only its byte count. How long ReadFile
                    // blocks before finishing depends on the Timeouts in effect.
                    serialPortTransfer.Dispose();
                    serialPortTransfer.CompletedSynchronously = true;
                    serialPortTransfer.IsCompleted = true;
                    serialPortTransfer.BytesTransferred = bytesRead;
                    OnAsyncOperationCompleted(new object[] { serialPortTransfer, callback }, false);
                }
                return serialPortTransfer;
            }
            catch (Exception ex)
            {
                if (serialPortTransfer != null)
                {
                    serialPortTransfer.Dispose();
                }
                throw ex;
            }
        }

        /// <summary>
        /// Handles the End of an asynchronous read. 
        /// </summary>
        /// <param name="asyncResult">A <see cref="SerialPortTransfer"/> representing the
        /// operation to end.</param>
        /// <remarks>This method blocks until the operation is completed.</remarks>
        /// <returns>Number of bytes read from the port.</returns>
        public int EndRead(IAsyncResult asyncResult)
        {
            SerialPortTransfer serialPortTransfer = asyncResult as SerialPortTransfer;

            /// Validate.
            if (asyncResult == null)
            {
                throw new ArgumentNullException("asyncResult");
            }
            if (serialPortTransfer == null || serialPortTransfer.SerialPort != this || !serialPortTransfer.IsRead)
            {
                throw new ArgumentException("The IAsyncResult object was not created by calling BeginRead() on this class.", "asyncResult");
            }
            // A second EndRead on the same transfer is rejected, because the first call disposed
            // it.
            if (serialPortTransfer.IsEndReadWriteCalled())
            {
                throw new ArgumentException("The EndRead() method has been already called with this IAsyncResult object.", "asyncResult");
            }

            int result = 0;
            int bytesRead = 0;
            int error = 0;
            try
            {
                // If asynchronous operation is pending, wait on its completion.
                if (!serialPortTransfer.CompletedSynchronously)
                {
                    // Wait for the operation to complete.
                    serialPortTransfer.AsyncWaitHandle.WaitOne();
                    result = Win32API.GetOverlappedResult(serialPortHandle, serialPortTransfer.Overlapped, out bytesRead, false);
                    error = Marshal.GetLastWin32Error();
                    if (result == 0)
                    {
                        throw new Win32Exception(error, "Read error.");
                    }
                    return bytesRead;
                }
                // Synchronous path: the byte count was stored by BeginRead.
                return serialPortTransfer.BytesTransferred;
            }
            finally
            {
                serialPortTransfer.Dispose();
            }
        }

        /// <summary>
        /// Reads a specified number of bytes from the serial port.
        /// </summary>
        /// <param name="buffer">An array of type <see cref="Byte"/> that is the location
        /// to store data received from the port.</param>
        /// <param name="offset">The zero-based byte offset in the <paramref name="buffer"/>
        /// parameter identifying where to start storing bytes.</param>
        /// <param name="count">An <see cref="Int32"/> that represents the number of
        /// bytes to be read.</param>
        /// <remarks>The Read method blocks until the specified number of bytes have
        /// been read or until a time-out has occurred.</remarks>
        /// <returns>The number of bytes read from the port.</returns>
        public int Read(byte[] buffer, int offset, int count)
        {
            IAsyncResult asyncResult = BeginRead(buffer, offset, count, null, null);
            if (!asyncResult.CompletedSynchronously)
            {
                // Same as in Write: EndRead would wait by itself.
                asyncResult.AsyncWaitHandle.WaitOne();
            }
            return EndRead(asyncResult);
        }
        #endregion
        #region Serial port device interface
        /// <summary>
        /// For control codes that carry no data in either direction, such as setting or clearing
        /// DTR and RTS.
        /// </summary>
        private void DeviceIoControlNone(uint ioctlCode, string exceptionMsg)
        {
            if (isDisposed != 0 || !isOpened)
            {
                throw new ObjectDisposedException(null, "Cannot access a closed SerialPort object.");
            }

            OVERLAPPED overlapped = null;
            ManualResetEvent completionEvent = null;
            int result = 0;
            int bytesReturned = 0;
            int error = 0;
            try
            {
                // Create completion event.
                completionEvent = new ManualResetEvent(false);
                overlapped = new OVERLAPPED();
                overlapped.Initialize(completionEvent);

                result = Win32API.DeviceIoControl(serialPortHandle, ioctlCode, IntPtr.Zero, 0,
                    IntPtr.Zero, 0, out bytesReturned, overlapped);
                error = Marshal.GetLastWin32Error();
                if (result == 0)
                {
                    if (error != ERROR_IO_PENDING)
                    {
                        throw new Win32Exception(error, exceptionMsg);
                    }
                    // Wait for the operation to complete.
                    completionEvent.WaitOne();
                    result = Win32API.GetOverlappedResult(serialPortHandle, overlapped.UnmanagedPointer, out bytesReturned, false);
                    error = Marshal.GetLastWin32Error();
                }
                if (result == 0)
                {
                    throw new Win32Exception(error, exceptionMsg);
                }
            }
            finally
            {
                if (overlapped != null)
                {
                    overlapped.Dispose();
                }
                if (completionEvent != null)
                {
                    completionEvent.Close();
                }
            }
        }

        /// <summary>
        /// Self-contained form of the 4-byte helper. With a single event, the only possible return
        /// is completion or an exception.
        /// </summary>
        private void DeviceIoControlUint(uint ioctlCode, ref uint data, bool set, string exceptionMsg)
        {
            if (isDisposed != 0 || !isOpened)
            {
                throw new ObjectDisposedException(null, "Cannot access a closed SerialPort object.");
            }

            OVERLAPPED overlapped = null;
            ManualResetEvent completionEvent = null;
            try
            {
                // Create the objects.
                overlapped = new OVERLAPPED();
                completionEvent = new ManualResetEvent(false);
                DeviceIoControlUint(ioctlCode, ref data, set, overlapped, new EventWaitHandle[] { completionEvent }, 0, exceptionMsg);
            }
            finally
            {
                if (overlapped != null)
                {
                    overlapped.Dispose();
                }
                if (completionEvent != null)
                {
                    completionEvent.Close();
                }
            }
        }

        /// <summary>
        /// Shared helper for control codes that carry a single 4-byte value, and for callers that
        /// must be interruptible. It waits on every handle in events, not only on the completion
        /// event. If another handle fires first, it returns that handle's index at once and leaves
        /// the request pending in the driver. The caller must then cancel the request before the
        /// OVERLAPPED or the completion event is released. It returns completionEventIndex only
        /// when the request has finished and its result has been checked.
        /// </summary>
        private int DeviceIoControlUint(uint ioctlCode, ref uint data, bool set, OVERLAPPED overlapped,
                EventWaitHandle[] events, int completionEventIndex, string exceptionMsg)
        {
            int result = 0;
            int bytesReturned = 0;
            int error = 0;
            // The OVERLAPPED is reset on every call so it can be reused across requests, as the
            // event thread does.
            overlapped.Initialize(events[completionEventIndex]);
            // Execute the operation.
            result = Win32API.DeviceIoControl(serialPortHandle, ioctlCode, ref data, 4,
                    ref data, 4, out bytesReturned, overlapped);
            error = Marshal.GetLastWin32Error();
            // Wait for the operation to complete.
            if (result == 0)
            {
                if (error != ERROR_IO_PENDING)
                {
                    throw new Win32Exception(error, exceptionMsg);
                }
                // WaitAny returns the lowest index that is signalled. In the event thread the kill
                // event sits at index 0, so a stop request wins even if the completion event is
                // signalled at the same moment.
                int retValue = WaitHandle.WaitAny(events);
                if (retValue != completionEventIndex)
                {
                    // Early exit with the request still outstanding. bytesReturned and data are
                    // not valid here.
                    return retValue;
                }
                result = Win32API.GetOverlappedResult(serialPortHandle, overlapped.UnmanagedPointer, out bytesReturned, false);
                error = Marshal.GetLastWin32Error();
            }
            // Check the result and get the value.
            if (result == 0 || (!set && bytesReturned != 4))
            {
                throw new Win32Exception(error, exceptionMsg);
            }
            return completionEventIndex;
        }

        /// <summary>
        /// Self-contained status query, used by the byte-count getters.
        /// </summary>
        private void DeviceIoControlStatus(SERIAL_STATUS status, string exceptionMsg)
        {
            OVERLAPPED overlapped = null;
            ManualResetEvent completionEvent = null;
            try
            {
                overlapped = new OVERLAPPED();
                completionEvent = new ManualResetEvent(false);
                DeviceIoControlStatus(status, overlapped, new EventWaitHandle[] { completionEvent }, 0, exceptionMsg);
            }
            finally
            {
                if (overlapped != null)
                {
                    overlapped.Dispose();
                }
                if (completionEvent != null)
                {
                    completionEvent.Close();
                }
            }
        }

        /// <summary>
        /// Same early-exit rule as the 4-byte helper: any index other than completionEventIndex
        /// means the status request may still be pending. The error flags are merged only when the
        /// query has fully completed.
        /// </summary>
        private int DeviceIoControlStatus(SERIAL_STATUS status, OVERLAPPED overlapped, 
                EventWaitHandle[] events, int completionEventIndex, string exceptionMsg)
        {
            if (isDisposed != 0 || !isOpened)
            {
                throw new ObjectDisposedException(null, "Cannot access a closed SerialPort object.");
            }

            int result = 0;
            int bytesReturned = 0;
            int error = 0;
            overlapped.Initialize(events[completionEventIndex]);
            // Execute the operation.
            result = Win32API.DeviceIoControl(serialPortHandle, IOCTL_SERIAL_GET_COMMSTATUS,
                    status, Marshal.SizeOf(status), status, Marshal.SizeOf(status), out bytesReturned, overlapped);
            error = Marshal.GetLastWin32Error();
            // Wait for the operation to complete.
            if (result == 0)
            {
                if (error != ERROR_IO_PENDING)
                {
                    throw new Win32Exception(error, exceptionMsg);
                }
                int retValue = WaitHandle.WaitAny(events);
                if (retValue != completionEventIndex)
                {
                    return retValue;
                }
                result = Win32API.GetOverlappedResult(serialPortHandle, overlapped.UnmanagedPointer, out bytesReturned, false);
                error = Marshal.GetLastWin32Error();
            }
            // Check the result and get the value.
            if (result == 0 || bytesReturned != Marshal.SizeOf(status))
            {
                throw new Win32Exception(error, exceptionMsg);
            }
            // Errors seen by any status query (the BytesInTxBuffer and BytesInRxBuffer getters as
            // well as the event thread) are collected here. They are then reported together with
            // the next ErrorReceived event, so an error picked up by a user's status query is not
            // lost.
            lock (threadLockObject)
            {
                // Save only errors occurring on read/write operations.
                serialPortErrors |= status.Errors;
            }
            return completionEventIndex;
        }

        private void DeviceIoControlProperties(SERIAL_COMMPROP properties, string exceptionMsg)
        {
            if (isDisposed != 0 || !isOpened)
            {
                throw new ObjectDisposedException(null, "Cannot access a closed SerialPort object.");
            }

            OVERLAPPED overlapped = null;
            ManualResetEvent completionEvent = null;

            int result = 0;
            int bytesReturned = 0;
            int error = 0;
            try
            {
                // Creat the objects. 
                completionEvent = new ManualResetEvent(false);
                overlapped = new OVERLAPPED();
                overlapped.Initialize(completionEvent);
                // Execute the operation.
                result = Win32API.DeviceIoControl(serialPortHandle, IOCTL_SERIAL_GET_PROPERTIES, properties,
                    Marshal.SizeOf(properties), properties, Marshal.SizeOf(properties), out bytesReturned, overlapped);
                error = Marshal.GetLastWin32Error();
                // Wait for the operation to complete.
                if (result == 0)
                {
                    if (error != ERROR_IO_PENDING)
                    {
                        throw new Win32Exception(error, exceptionMsg);
                    }
                    completionEvent.WaitOne();
                    result = Win32API.GetOverlappedResult(serialPortHandle, overlapped.UnmanagedPointer, out bytesReturned, false);
                    error = Marshal.GetLastWin32Error();
                }
                // Check the result and get the value.
                if (result == 0 || bytesReturned != Marshal.SizeOf(properties))
                {
                    throw new Win32Exception(error, exceptionMsg);
                }
            }
            finally
            {
                if (overlapped != null)
                {
                    overlapped.Dispose();
                }
                if (completionEvent != null)
                {
                    completionEvent.Close();
                }
            }
        }
        #endregion
        #region Serial port events
        private void OnDataReceived(object state)
        {
            // A handler may still be queued after Close or Dispose. This check drops it, so no
            // event is raised for a closed port.
            if (isDisposed != 0 || !isOpened)
            {
                return;
            }

            SerialDataReceivedEventHandler dataReceivedHandler = DataReceived;
            if (dataReceivedHandler != null)
            {
                object[] eventData = state as object[];

                SerialDataReceivedEventArgs serialDataReceivedEventArgs = new SerialDataReceivedEventArgs();
                // Array layout is fixed by the caller below: [0] queued byte count, [1] event
                // character seen, [2] end-of-file character seen.
                serialDataReceivedEventArgs.BytesInRxBuffer = (int)eventData[0];
                serialDataReceivedEventArgs.IsEventCharReceived = (bool)eventData[1];
                serialDataReceivedEventArgs.IsEofCharReceived = (bool)eventData[2];
                dataReceivedHandler(this, serialDataReceivedEventArgs);
            }  
        }

        private void OnDataReceived(int bytesInRxBuffer, bool isEventCharReceived, bool isEofCharReceived)
        {
            object[] data = new object[] { bytesInRxBuffer, isEventCharReceived, isEofCharReceived };

            if (synchronizationContext != null)
            {
                // Send is synchronous, so the event thread does not wait for the next port event
                // until the handler has returned on the captured context.
                synchronizationContext.Send(OnDataReceived, data);
            }
            else
            {
                OnDataReceived(data);
            }
        }

        private void OnErrorReceived(object state)
        {
            if (isDisposed != 0 || !isOpened)
            {
                return;
            }

            SerialErrorReceivedEventHandler errorReceivedHandler = ErrorReceived;
            if (errorReceivedHandler != null)
            {
                SerialErrorReceivedEventArgs serialErrorReceivedEventArgs = new SerialErrorReceivedEventArgs();
                serialErrorReceivedEventArgs.Error = (SerialError)state;
                errorReceivedHandler(this, serialErrorReceivedEventArgs);
            }
        }

        private void OnErrorReceived(SerialError error)
        {
            if (synchronizationContext != null)
            {
                synchronizationContext.Send(OnErrorReceived, error);
            }
            else
            {
                OnErrorReceived((object)error);
            }
        }

        private void OnPinChanged(object state)
        {
            if (isDisposed != 0 || !isOpened)
            {
                return;
            }

            SerialPinChangedEventHandler pinChangedHandler = PinChanged;
            if (pinChangedHandler != null)
            {
                SerialPinChangedEventArgs serialPinChangedEventArgs = new SerialPinChangedEventArgs();
                serialPinChangedEventArgs.PinChange = (SerialPinChange)state;
                pinChangedHandler(this, serialPinChangedEventArgs);
            }
        }

        private void OnPinChanged(SerialPinChange pinChange)
        {
            if (synchronizationContext != null)
            {
                synchronizationContext.Send(OnPinChanged, pinChange);
            }
            else
            {
                OnPinChanged((object)pinChange);
            }
        }

        private void EventThreadProc()
        {
            OVERLAPPED overlapped = null;
            ManualResetEvent completionEvent = null;

            SERIAL_STATUS serialStatus = new SERIAL_STATUS();
            int returnValue = 0;

            EventWaitHandle[] events;
            SerialEvent serialEvents;
            uint pinEventMask;
            uint waitMask;
            uint eventDataUint;

            try
            {
                overlapped = new OVERLAPPED();
                completionEvent = new ManualResetEvent(false);
                serialStatus = new SERIAL_STATUS();
                // Index order is a rule the loop below depends on: kill event at 0, completion
                // event at 1. Every call passes 1 as the completion index, so a return value other
                // than 1 always means the thread was told to stop.
                events = new EventWaitHandle[] { evKillEventThread, completionEvent };

                // Set monitored eVents.
                serialEvents = (SerialEvent.CTSChanged | SerialEvent.DSRChanged | SerialEvent.RLSDChanged |
                    SerialEvent.BreakReceived | SerialEvent.Ring);
                // pinEventMask holds only the modem-line and break events. It is used later to decide
                // whether PinChanged is raised at all.
                pinEventMask = (uint)serialEvents;
                serialEvents |= SerialEvent.RxChar | SerialEvent.RxFlag | SerialEvent.Error;
                // waitMask is the full wait mask sent to the driver. It adds received-character,
                // event-character and line-error events to the pin events in pinEventMask.
                waitMask = (uint)serialEvents;

                returnValue = DeviceIoControlUint(IOCTL_SERIAL_SET_WAIT_MASK, 
                    ref waitMask, true, overlapped, events, 1, "Unable to set the wait mask.");
                // The kill event fired before the mask was set. Returning still runs the finally
                // block, which cancels the pending request.
                if (returnValue != 1)
                {
                    return;
                }

                // Event thread loop.
                while (true)
                {
                    // Reset each pass so a wait that returns without data cannot reuse the
                    // previous pass's event bits.
                    eventDataUint = 0;

                    returnValue = DeviceIoControlUint(IOCTL_SERIAL_WAIT_ON_MASK, ref eventDataUint, 
                        false, overlapped, events, 1, "WaitOnMask error.");
                    if (returnValue != 1)
                    {
                        return;
                    }

                    // One status query per wake-up supplies both the queue count used by
                    // DataReceived and the error flags used by ErrorReceived. It reuses the same
                    // OVERLAPPED, which is safe because the wait above has already completed.
                    returnValue = DeviceIoControlStatus(serialStatus,overlapped, events, 1, "Unable to query the serial port status.");
                    if (returnValue != 1)
                    {
                        return;
                    }

                    // Error occurred on the port?
                    if ((eventDataUint & (uint)SerialEvent.Error) != 0)
                    {
                        // Errors from this wake-up are combined with those gathered by other
                        // status queries. The shared set is then cleared under the lock, so each
                        // error is reported once.
                        SerialError serialError = serialStatus.Errors;
                        lock (threadLockObject)
                        {
                            serialError |= serialPortErrors;
                            serialPortErrors = SerialError.None;
                        }
                        OnErrorReceived(serialError);
                    }

                    // Serial port events?
                    if ((eventDataUint & pinEventMask) != 0)
                    {
                        SerialPinChange serialPinChange = SerialPinChange.None;
                        if ((eventDataUint & (uint)SerialEvent.CTSChanged) != 0)
                        {
                            serialPinChange |= SerialPinChange.CTSChanged;
                        }
                        if ((eventDataUint & (uint)SerialEvent.DSRChanged) != 0)
                        {
                            serialPinChange |= SerialPinChange.DSRChanged;
                        }
                        if ((eventDataUint & (uint)SerialEvent.RLSDChanged) != 0)
                        {
                            // RLSD is the carrier-detect line, so its change is reported as
                            // CDChanged.
                            serialPinChange |= SerialPinChange.CDChanged;
                        }
                        if ((eventDataUint & (uint)SerialEvent.Ring) != 0)
                        {
                            serialPinChange |= SerialPinChange.Ring;
                        }
                        if ((eventDataUint & (uint)SerialEvent.BreakReceived) != 0)
                        {
                            // Break has no signal line of its own, but it is delivered through
                            // PinChanged together with the line changes.
                            serialPinChange |= SerialPinChange.Break;
                        }

                        OnPinChanged(serialPinChange);
                    }

                    if ((eventDataUint & (uint)SerialEvent.RxChar) != 0)
                    {
                        // The threshold is copied under the lock because the setter can run on
                        // another thread while this loop reads it.
                        int receivedBytesThreshold = 1;
                        // The event-character flag is only reported alongside a received-character
                        // event. It is not raised on its own.
                        bool isEventCharReceived = ((eventDataUint & (uint)SerialEvent.RxFlag) != 0);
                        lock (threadLockObject)
                        {
                            receivedBytesThreshold = this.receivedBytesThreshold;
                        }
                        // The event is raised only once enough bytes are queued. For example, with
                        // a threshold of 8, a wake-up with 5 bytes queued raises nothing. A later
                        // wake-up with 9 bytes raises DataReceived reporting 9.
                        if (serialStatus.AmountInInQueue >= receivedBytesThreshold)
                        {
                            OnDataReceived(serialStatus.AmountInInQueue, isEventCharReceived, serialStatus.EofReceived);
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception)
            {
            }
            finally 
            {
                // If an exception has occurred inside the try block,
                // we have to cancel all pending I/O and wait until they are completed. 

                try
                {
                    // If this close is called from the abortion, it raises an exception
                    // at Thread.IsAlive property.
                    eventDataUint = 0;
                    // Clearing the wait mask makes the driver complete any outstanding
                    // WAIT_ON_MASK request, so the thread does not stay blocked on it. This uses
                    // the self-contained overload, with its own OVERLAPPED and event, because the
                    // thread's own pair may still be in use by a pending request.
                    DeviceIoControlUint(IOCTL_SERIAL_SET_WAIT_MASK, ref eventDataUint, 
                        true, "Unable to set the wait mask.");
                }
                catch (Exception) 
                {
                }
                // CancelIo cancels only I/O that this thread started. The wait on completionEvent
                // then ensures the driver has finished with the thread's OVERLAPPED before it is
                // disposed below. Releasing it earlier would let the driver write into freed
                // memory.
                if (Win32API.CancelIo(serialPortHandle) != 0)
                {
                    // Wait for the pending I/O operation to get the ERROR_OPERATION_ABORTED error.
                    completionEvent.WaitOne();
                }

                if (overlapped != null)
                {
                    overlapped.Dispose();
                }
                if (completionEvent != null)
                {
                    completionEvent.Close();
                }
            }
        }
        #endregion

        #region Dispose implementation
        /// <summary>
        /// Releases the resources used by the <see cref="SerialPort"/> class.
        /// </summary>
        public void Dispose()
        {
            // Finalization is suppressed only after cleanup has finished, so the finalizer does
            // not run it again.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
