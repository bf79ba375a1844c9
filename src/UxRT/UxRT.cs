/*
 * Wraps a serial port, chosen through a UxRTInterface, as a UART that reports through events
 * instead of exceptions. The constructor claims the UxRT from the interface, opens nothing yet and
 * sets no handshake; Connect opens the port and hooks the port's DataReceived, whose handler reads
 * the waiting bytes into a reused buffer, rewrites line ends in TextMode and raises this class's
 * DataReceived. Output goes either synchronously through Send and WriteRawData or through
 * RegisterForWrite, which starts a chain of asynchronous writes that asks the registered delegate
 * for each next chunk until it returns null. Sent and Received count bytes as they pass the port.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using CableInterface.UxRT;
using Utils.SerialPort;

namespace UxRT
{
  public class UxRT
  {
    public delegate void UARTConnectedDelegate();
    public delegate void UARTDataReceivedDelegate(byte[] data, int length);
    public delegate void UARTDisconnectedDelegate();
    public delegate void UARTErrorDelegate(string message);
    public delegate byte[] UARTReadyToSendDelegate(int maxLength);

    private UxRTInterface theUxrtInterface;
    private SerialPort theSerialPort;
    private int writeBufferSize;
    private int readBufferSize;
    /// <summary>
    /// Kept beside the port's own word length so the receive handler can test for 9 data bits
    /// without querying the driver on every event.
    /// </summary>
    private int dataBitNum = 8;
    private string p_DeviceName;
    private int p_Sent;
    private int p_Received;
    private UARTConnectedDelegate connected;
    private UARTDisconnectedDelegate disconnected;
    private UARTErrorDelegate error;
    private UARTDataReceivedDelegate dataReceived;
    private UARTReadyToSendDelegate readyToSend;
    /// <summary>
    /// Receive buffer reused by every DataReceived event; it only grows, e.g. 5000 waiting bytes
    /// with 4096 here gives Math.Max(8192, 5000) = 8192.
    /// </summary>
    byte[] rawRxData = new byte[4096];
    /// <summary>
    /// Twice the raw size because ProcessReadData can turn each received byte into the two bytes CR
    /// LF.
    /// </summary>
    byte[] processedRxData = new byte[4096 * 2];

    /// <summary>
    /// Used by ProcessReadData: a received CR (ExpectPerR) or LF (ExpectPerN) is expanded to CR LF;
    /// with both true the data passes unchanged.
    /// </summary>
    public bool ExpectPerR = true;
    public bool ExpectPerN = true;
    /// <summary>
    /// Used by ProcessSendData to build the line end that replaces each CR or LF sent in TextMode:
    /// CR if SendPerR, then LF if SendPerN.
    /// </summary>
    public bool SendPerR = true;
    public bool SendPerN = true;
    public bool TextMode = true;

    #region Configuration

    public string DeviceName
    {
      get
      {
        return (p_DeviceName);
      }
    }

    public int Sent
    {
      get
      {
        return (p_Sent);
      }
    }

    public int Received
    {
      get
      {
        return (p_Received);
      }
    }

    public bool IsConnected
    {
      get
      {
        return (theSerialPort.IsOpened);
      }
    }

    public int BaudRate
    {
      get
      {
        return (theSerialPort.BaudRate);
      }
      // On failure the Error event is raised and the exception is swallowed, so the caller sees no
      // exception.
      set
      {
        try
        {
          theSerialPort.BaudRate = value;
        }
        catch (System.Exception ex) { OnError("Error setting baud rate."); }
      }
    }

    public Parity ParitySettings
    {
      get
      {
        return (theSerialPort.LineCoding.Parity);
      }
      set
      {
        try
        {
          // Reads the whole line control, changes one field and writes it back, so stop bits and
          // word length keep their current values.
          SERIAL_LINE_CONTROL lineCoding = theSerialPort.LineCoding;
          lineCoding.Parity = value;
          theSerialPort.LineCoding = lineCoding;
        }
        catch (System.Exception ex) { OnError("Error setting parity."); }
      }
    }

    public int DataBitNum
    {
      get
      {
        return (theSerialPort.LineCoding.WordLength);
      }
      set
      {
        try
        {
          SERIAL_LINE_CONTROL lineCoding = theSerialPort.LineCoding;
          lineCoding.WordLength = (byte)value;
          theSerialPort.LineCoding = lineCoding;
          // Updated only after the port accepted the new word length; a value of 9 makes the
          // receive handler stop reading.
          dataBitNum = value;
        }
        catch (System.Exception ex) { OnError("Error setting data bit number."); }
      }
    }

    public int StopBitNum
    {
      get
      {
        switch (theSerialPort.LineCoding.StopBits)
        {
          case StopBits.One:
            return (1);
          case StopBits.Two:
            return (2);
          default:
            // Any stop bit setting other than one or two is reported as -1.
            return (-1);
        }
      }
      set
      {
        try
        {
          SERIAL_LINE_CONTROL lineCoding = theSerialPort.LineCoding;
          switch (value)
          {
            case 1:
              lineCoding.StopBits = StopBits.One;
              break;
            case 2:
              lineCoding.StopBits = StopBits.Two;
              break;
            default:
              // Values other than 1 or 2 are thrown here only to reach the catch below and raise
              // Error; the port is left unchanged.
              throw new System.Exception();
          }
          theSerialPort.LineCoding = lineCoding;
        }
        catch (System.Exception ex) { OnError("Error setting stop bit number."); }
      }
    }

    public int ReadTimeout
    {
      get
      {
        return ((int)theSerialPort.Timeouts.ReadTotalTimeoutConstant);
      }
      set
      {
        try
        {
          SERIAL_TIMEOUTS timeouts = theSerialPort.Timeouts;
          // Only the constant part of the read timeout is set; the interval and multiplier fields
          // are written back as they were.
          timeouts.ReadTotalTimeoutConstant = (uint)value;
          theSerialPort.Timeouts = timeouts;
        }
        catch (System.Exception ex) { OnError("Error setting read timeout."); }
      }
    }

    public int WriteTimeout
    {
      get
      {
        return ((int)theSerialPort.Timeouts.WriteTotalTimeoutConstant);
      }
      set
      {
        try
        {
          SERIAL_TIMEOUTS timeouts = theSerialPort.Timeouts;
          // Only the constant part of the write timeout is set; the write multiplier is written
          // back unchanged.
          timeouts.WriteTotalTimeoutConstant = (uint)value;
          theSerialPort.Timeouts = timeouts;
        }
        catch (System.Exception ex) { OnError("Error setting write timeout."); }
      }
    }

    public int ReadBuffer
    {
      get
      {
        return (readBufferSize);
      }
      set
      {
        try
        {
          theSerialPort.RxBufferSize = value;
          // The cached size changes only after the port accepted it; AsyncWriteDone caps each
          // chunk at the smaller of the two cached sizes.
          readBufferSize = value;
        }
        catch (System.Exception ex) { OnError("Error setting read buffer size."); }
      }
    }

    public int WriteBuffer
    {
      get
      {
        return (writeBufferSize);
      }
      set
      {
        try
        {
          theSerialPort.TxBufferSize = value;
          writeBufferSize = value;
        }
        catch (System.Exception ex) { OnError("Error setting write buffer size."); }
      }
    }


    #endregion
    #region Control
    /// <summary>
    /// Claims the UxRT from the interface before asking it for the COM port name, then creates the
    /// port without opening it. Any failure here is rethrown as a general exception, so afterwards
    /// theSerialPort is always set.
    /// </summary>
    public UxRT(UxRTInterface theUxrtInterface, bool USRT)
    {
      this.theUxrtInterface = theUxrtInterface;
      theUxrtInterface.getUxRT(USRT);
      this.p_DeviceName = theUxrtInterface.getCOMPortName(USRT);

      try
      {
        this.theSerialPort = new SerialPort(p_DeviceName);
        // Handshake.None leaves DTRControl and RTSControl set, so DTR and RTS are held on with no
        // flow control, null bytes are kept and errors do not abort transfers.
        SERIAL_HANDFLOW handflow = new SERIAL_HANDFLOW();
        handflow.Handshake = Handshake.None;
        handflow.StripNullChars = false;
        handflow.AbortOnError = false;
        theSerialPort.Handflow = handflow;
      }
      catch (System.Exception ex)
      {
        throw new System.Exception("Error initializing device!");
      }
    }

    /// <summary>
    /// Closes the port if open, raises Disconnected and releases the UxRT. If Close throws, Error
    /// is raised and the method returns before Disconnected and the release.
    /// </summary>
    public void ShutDown()
    {

      try
      {
        if (theSerialPort.IsOpened == true)
          theSerialPort.Close();
      }
      catch (System.Exception ex)
      {
        OnError("Error closing device");
        return;
      }

      OnDisconnected();

      theUxrtInterface.releaseUxRT();
    }

    public void Connect()
    {
      try
      {
        theSerialPort.Open();
        // The cached buffer sizes are read only after Open, from the values the driver now uses.
        readBufferSize = theSerialPort.RxBufferSize;
        writeBufferSize = theSerialPort.TxBufferSize;
        // The handler is added on each successful Connect.
        theSerialPort.DataReceived += new SerialDataReceivedEventHandler(theSerialPort_DataReceived);
      }
      catch (System.Exception ex)
      {
        OnError("Error opening device");
        return;
      }

      // Reached only when opening succeeded; a failure raises Error instead of Connected.
      OnConnected();
    }

    public void Disconnect()
    {
      try
      {
        if (theSerialPort.IsOpened == true)
          theSerialPort.Close();
      }
      catch (System.Exception ex)
      {
        OnError("Error closing device.");
        return;
      }

      // Raised also when the port was already closed, since only a throwing Close skips it.
      OnDisconnected();
    }

    #endregion
    #region I/O
    public void Send(byte[] data)
    {
      if (theSerialPort.IsOpened == false)
      {
        OnError("Device not open.");
        return;
      }

      // In TextMode data is replaced by a rewritten copy, so Sent counts the bytes actually
      // written, not the bytes passed in.
      if (TextMode)
        ProcessSendData(ref data);

      try
      {
        theSerialPort.Write(data, 0, data.Length);
        p_Sent += data.Length;
      }
      catch (System.Exception ex)
      {
        OnError("Error writing to device.");

        // if the error is unrecoverable
        if (theSerialPort.IsOpened == false)
          OnDisconnected();
      }
    }

    /// <summary>
    /// Writes the bytes as given: no line end rewriting and no change to Sent.
    /// </summary>
    public void WriteRawData(byte[] data)
    {
      if (theSerialPort.IsOpened == false)
      {
        OnError("Device not open.");
        return;
      }

      try
      {
        theSerialPort.Write(data, 0, data.Length);
      }
      catch (System.Exception ex)
      {
        OnError("Error writing to device.");

        // if the error is unrecoverable
        if (theSerialPort.IsOpened == false)
          OnDisconnected();
      }
    }

    /// <summary>
    /// Starts a read into the whole array; the callback gets the transfer as IAsyncResult, which
    /// must be passed to EndReadRawData to end it.
    /// </summary>
    public void BeginReadRawData(byte[] data, AsyncCallback callback, object state)
    {
      if (theSerialPort.IsOpened == false)
      {
        OnError("Device not open.");
        return;
      }

      try
      {
        theSerialPort.BeginRead(data, 0, data.Length, callback, state);
      }
      catch (System.Exception ex)
      {
        OnError("Error reading from device.");

        // if the error is unrecoverable
        if (theSerialPort.IsOpened == false)
          OnDisconnected();

        return;
      }
    }

    /// <summary>
    /// Returns the number of bytes read, or 0 when the port is closed or EndRead throws, in which
    /// case Error tells the two apart from an empty read.
    /// </summary>
    public int EndReadRawData(IAsyncResult asyncResult)
    {
      int readLen = 0;
      if (theSerialPort.IsOpened == false)
      {
        OnError("Device not open.");
        return 0;
      }

      try
      {
        readLen = theSerialPort.EndRead(asyncResult);
      }
      catch (System.Exception ex)
      {
        OnError("Error reading from device.");

        // if the error is unrecoverable
        if (theSerialPort.IsOpened == false)
          OnDisconnected();

        return 0;
      }
      return readLen;
    }

    /// <summary>
    /// Two passes over the data: the first counts the output length, the second fills an array of
    /// exactly that length, so both loops must apply the same rules. Each CR or LF becomes the
    /// configured line end, except that one directly after a CR is dropped. Example with both Send
    /// flags: 65,13,10,66 gives 1, +2, skip, +1 = 4 bytes 65,13,10,66; 10,10 gives two line ends, 4
    /// bytes; with both flags false line ends vanish.
    /// </summary>
    private void ProcessSendData(ref byte[] data)
    {
      int newLength = 0;
      byte prev = 0;
      for (int i = 0; i < data.Length; i++)
      {
        if (data[i] == 13 || data[i] == 10)
        {
          if (prev != 13)
          {
            if (SendPerR)
              newLength++;
            if (SendPerN)
              newLength++;
          }
        }
        else
        {
          newLength++;
        }
        prev = data[i];
      }

      byte[] processed = new byte[newLength];
      newLength = 0;
      prev = 0;
      for (int i = 0; i < data.Length; i++)
      {
        if (data[i] == 13 || data[i] == 10)
        {
          if (prev != 13)
          {
            if (SendPerR)
            {
              processed[newLength] = 13;
              newLength++;
            }
            if (SendPerN)
            {
              processed[newLength] = 10;
              newLength++;
            }
          }
        }
        else
        {
          processed[newLength] = data[i];
          newLength++;
        }
        prev = data[i];
      }
      data = processed;
    }

    private void theSerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
    {
      // With 9 data bits nothing is read here, so the bytes stay in the driver's buffer.
      if (dataBitNum == 9)
        return;

      try
      {
        int length = theSerialPort.BytesInRxBuffer;
        if (length == 0)
          return;

        if (rawRxData.Length < length)
          rawRxData = new byte[Math.Max(rawRxData.Length * 2, length)];

        byte[] data = rawRxData;
        try
        {
          // Read may return fewer bytes than BytesInRxBuffer reported; length is replaced by the
          // real count.
          length = theSerialPort.Read(data, 0, length);
        }
        catch (System.Exception ex)
        {
          OnError("Error reading from device.");

          // if the error is unrecoverable
          if (theSerialPort.IsOpened == false)
            OnDisconnected();

          return;
        }

        p_Received += length;

        if (TextMode)
          ProcessReadData(ref data, ref length);

        // The array passed on is a buffer reused by the next receive, so handlers must copy any
        // bytes they keep before returning.
        OnDataReceived(data, length);
      }
      catch (System.Exception ex)
      {
        if (theSerialPort.IsOpened == false)
          OnDisconnected();
      }
    }

    /// <summary>
    /// Rewrites in place of the caller's variables: data becomes processedRxData and length the new
    /// count. Example with only ExpectPerN: 65,10,66 (length 3) becomes 65,13,10,66 (length 4).
    /// </summary>
    private void ProcessReadData(ref byte[] data, ref int length)
    {
      if (ExpectPerN && ExpectPerR)
        return;

      // Each input byte writes at most two output bytes, so length * 2 always fits.
      if (processedRxData.Length < length * 2)
        processedRxData = new byte[Math.Max(processedRxData.Length * 2, length * 2)];

      byte[] processed = processedRxData;
      int newLength = 0;
      for (int i = 0; i < length; i++)
      {
        if ((data[i] == 13 && ExpectPerR) || (data[i] == 10 && ExpectPerN))
        {
          processed[newLength++] = 13;
          processed[newLength++] = 10;
        }
        else
        {
          processed[newLength++] = data[i];
        }
      }
      data = processed;
      length = newLength;
    }

    /// <summary>
    /// Only one write chain may run: a non-null readyToSend means one is pending.
    /// </summary>
    public void RegisterForWrite(UARTReadyToSendDelegate del)
    {
      if (theSerialPort.IsOpened == false)
      {
        OnError("Device not open.");
        return;
      }

      if (readyToSend != null)
      {
        OnError("Error writing: another write operation is pending.");
        return;
      }

      ReadyToSend += del;
      // Called with null to ask for the first chunk synchronously on the caller's thread; later
      // chunks are requested from the BeginWrite callback.
      AsyncWriteDone(null);
    }

    /// <summary>
    /// Completion of each BeginWrite: counts the bytes written, then asks the delegate for the next
    /// chunk of at most Math.Min(writeBufferSize, readBufferSize) bytes, e.g. 4096 and 1024 give
    /// 1024. A null chunk ends the chain; clearing readyToSend there or on any error lets
    /// RegisterForWrite start a new one.
    /// </summary>
    private void AsyncWriteDone(IAsyncResult result)
    {
      try
      {
        if (result != null)
          p_Sent += theSerialPort.EndWrite(result);
      }
      catch (System.Exception ex)
      {
        readyToSend = null;
        OnError("Error writing to device.");
        return;
      }

      byte[] data = readyToSend(Math.Min(writeBufferSize, readBufferSize));
      if (data == null)
      {
        readyToSend = null;
        return;
      }

      try
      {
        // In TextMode the chunk is rewritten after the size cap, so added CR or LF bytes can make
        // it longer than maxLength.
        if (TextMode)
          ProcessSendData(ref data);

        theSerialPort.BeginWrite(data, 0, data.Length, new AsyncCallback(AsyncWriteDone), null);
      }
      catch (System.Exception ex)
      {
        readyToSend = null;
        OnError("Error writing to device.");

        // if the error is unrecoverable
        if (theSerialPort.IsOpened == false)
          OnDisconnected();
      }
    }

    #endregion
    #region Events
    public event UARTConnectedDelegate Connected
    {
      add
      {
        UARTConnectedDelegate prevHandler;
        UARTConnectedDelegate newHandler;
        // Lock-free add: if another thread changed connected between the read and the exchange,
        // CompareExchange returns a different value and the combine is retried.
        do
        {
          prevHandler = connected;
          newHandler = Delegate.Combine(prevHandler, value) as UARTConnectedDelegate;
        }
        while (Interlocked.CompareExchange(ref connected, newHandler, prevHandler) != prevHandler);
      }
      remove
      {
        UARTConnectedDelegate prevHandler;
        UARTConnectedDelegate newHandler;
        do
        {
          prevHandler = connected;
          newHandler = Delegate.Remove(prevHandler, value) as UARTConnectedDelegate;
        }
        while (Interlocked.CompareExchange(ref connected, newHandler, prevHandler) != prevHandler);
      }
    }

    private void OnConnected()
    {
      // Copied to a local so a concurrent remove cannot leave the field null between the test and
      // the call.
      UARTConnectedDelegate del = connected;
      if (del != null) del();
    }

    public event UARTDisconnectedDelegate Disconnected
    {
      add
      {
        UARTDisconnectedDelegate prevHandler;
        UARTDisconnectedDelegate newHandler;
        // Same retry loop as Connected, on the disconnected field.
        do
        {
          prevHandler = disconnected;
          newHandler = Delegate.Combine(prevHandler, value) as UARTDisconnectedDelegate;
        }
        while (Interlocked.CompareExchange(ref disconnected, newHandler, prevHandler) != prevHandler);
      }
      remove
      {
        UARTDisconnectedDelegate prevHandler;
        UARTDisconnectedDelegate newHandler;
        do
        {
          prevHandler = disconnected;
          newHandler = Delegate.Remove(prevHandler, value) as UARTDisconnectedDelegate;
        }
        while (Interlocked.CompareExchange(ref disconnected, newHandler, prevHandler) != prevHandler);
      }
    }

    private void OnDisconnected()
    {
      // The local copy keeps the call valid if the last handler is removed concurrently.
      UARTDisconnectedDelegate del = disconnected;
      if (del != null) del();
    }

    public event UARTErrorDelegate Error
    {
      add
      {
        UARTErrorDelegate prevHandler;
        UARTErrorDelegate newHandler;
        // Same retry loop as Connected, on the error field.
        do
        {
          prevHandler = error;
          newHandler = Delegate.Combine(prevHandler, value) as UARTErrorDelegate;
        }
        while (Interlocked.CompareExchange(ref error, newHandler, prevHandler) != prevHandler);
      }
      remove
      {
        UARTErrorDelegate prevHandler;
        UARTErrorDelegate newHandler;
        do
        {
          prevHandler = error;
          newHandler = Delegate.Remove(prevHandler, value) as UARTErrorDelegate;
        }
        while (Interlocked.CompareExchange(ref error, newHandler, prevHandler) != prevHandler);
      }
    }

    private void OnError(string message)
    {
      // With no handler registered, errors are silently dropped.
      UARTErrorDelegate del = error;
      if (del != null) del(message);
    }

    public event UARTDataReceivedDelegate DataReceived
    {
      add
      {
        UARTDataReceivedDelegate prevHandler;
        UARTDataReceivedDelegate newHandler;
        // Same retry loop as Connected, on the dataReceived field.
        do
        {
          prevHandler = dataReceived;
          newHandler = Delegate.Combine(prevHandler, value) as UARTDataReceivedDelegate;
        }
        while (Interlocked.CompareExchange(ref dataReceived, newHandler, prevHandler) != prevHandler);
      }
      remove
      {
        UARTDataReceivedDelegate prevHandler;
        UARTDataReceivedDelegate newHandler;
        do
        {
          prevHandler = dataReceived;
          newHandler = Delegate.Remove(prevHandler, value) as UARTDataReceivedDelegate;
        }
        while (Interlocked.CompareExchange(ref dataReceived, newHandler, prevHandler) != prevHandler);
      }
    }

    private void OnDataReceived(byte[] data, int length)
    {
      UARTDataReceivedDelegate del = dataReceived;
      if (del != null) del(data, length);
    }

    public event UARTReadyToSendDelegate ReadyToSend
    {
      add
      {
        UARTReadyToSendDelegate prevHandler;
        UARTReadyToSendDelegate newHandler;
        // Same retry loop; AsyncWriteDone and RegisterForWrite also assign readyToSend directly.
        do
        {
          prevHandler = readyToSend;
          newHandler = Delegate.Combine(prevHandler, value) as UARTReadyToSendDelegate;
        }
        while (Interlocked.CompareExchange(ref readyToSend, newHandler, prevHandler) != prevHandler);
      }
      remove
      {
        UARTReadyToSendDelegate prevHandler;
        UARTReadyToSendDelegate newHandler;
        do
        {
          prevHandler = readyToSend;
          newHandler = Delegate.Remove(prevHandler, value) as UARTReadyToSendDelegate;
        }
        while (Interlocked.CompareExchange(ref readyToSend, newHandler, prevHandler) != prevHandler);
      }
    }

    /// <summary>
    /// Returns null when no delegate is registered, which is the same value that ends the write
    /// chain.
    /// </summary>
    private byte[] OnReadyToSend(int maxLength)
    {
      UARTReadyToSendDelegate del = readyToSend;
      if (del != null) return del(maxLength);
      return null;
    }

    #endregion
  }
}
