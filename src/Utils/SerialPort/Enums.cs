namespace Utils.SerialPort {
    using System;
        
    /// <summary>
    /// Contains informations about a provider's capabilities.
    /// </summary>
    [FlagsAttribute()]
    public enum ProviderCapability {
            
        /// <summary>
        /// Unspecified.
        /// </summary>
        None = 0,
            
        /// <summary>
        /// Supports the use of the DTR (data-terminal-ready) and DSR (data-set-ready) circuits for hardware flow control.
        /// </summary>
        DtrDsr = 1,
            
        /// <summary>
        /// Supports the use of the RTS (request-to-send) and CTS (clear-to-send) circuits for hardware flow control.
        /// </summary>
        RtsCts = 2,
            
        /// <summary>
        /// Supports the use of the DCD (data-carrier-detect) circuit for hardware flow control.
        /// </summary>
        Cd = 4,
            
        /// <summary>
        /// Supports parity checking.
        /// </summary>
        ParityCheck = 8,
            
        /// <summary>
        /// Supports XON/XOFF flow control.
        /// </summary>
        XonXoff = 16,
            
        /// <summary>
        /// Provides a method to set the characters used for XON and XOFF.
        /// </summary>
        SetXChar = 32,
            
        /// <summary>
        /// Provides a method to set limited-time behavior.
        /// </summary>
        TotalTimeouts = 64,
            
        /// <summary>
        /// Provides a method to set the interval timeout.
        /// </summary>
        IntTimeouts = 128,
            
        /// <summary>
        /// Supports special or extended characters. For example, 8-bit instead of 7-bit.
        /// </summary>
        SpecialChars = 256,
        
        /// <summary>
        /// Supports 16-bit mode.
        /// </summary>
        SixteenBitMode = 512,
    }
        
    /// <summary>
    /// Contains informations about a provider's subtype.
    /// </summary>
    public enum ProviderSubType {
        
        /// <summary>
        /// Unspecified.
        /// </summary>
        Unspecified = 0,
        
        /// <summary>
        /// Serial device. This type applies to all devices that use the serial (RS-232) binary transmission technology.
        /// </summary>
        RS232 = 1,
        
        /// <summary>
        /// Parallel device. This type applies to all devices that use the standard Centronics 36-pin, 8-bit parallel interface.
        /// </summary>
        Parallel = 2,
        
        /// <summary>
        /// Serial device. This type applies to all devices that use the RS-422 technology.
        /// </summary>
        RS422 = 3,
        
        /// <summary>
        /// Serial device. This type applies to all devices that use the RS-423 technology.
        /// </summary>
        RS423 = 4,
        
        /// <summary>
        /// Serial device. This type applies to all devices that use the RS-449 technology.
        /// </summary>
        RS449 = 5,
        
        /// <summary>
        /// Modem device.
        /// </summary>
        Modem = 6,
        
        /// <summary>
        /// Serial device that supports all the capabilities required by a modem device.
        /// </summary>
        Fax = 0x00000021,
        
        /// <summary>
        /// Scanner. A scanner communicates with a host by means of either the facilities of a host's installable unit driver or a modem.
        /// </summary>
        Scanner = 0x00000022,
        
        /// <summary>
        /// A bridge between clients.
        /// </summary>
        Bridge = 0x00000100,
        
        /// <summary>
        /// Serial device. This type applies to all devices supporting LAT protocol. These devices are not able to use the standard serial communication services.
        /// </summary>
        Lat = 0x00000101,
        
        /// <summary>
        /// Serial device. This type applies to all devices supporting connection in a telnet environment.
        /// </summary>
        Telnet = 0x00000102,
        
        /// <summary>
        /// Serial device. This type applies to all devices connected by means of an X.25 communication environment.
        /// </summary>
        X25 = 0x00000103,
    }
    
    /// <summary>
    /// Contains settable values for the Provider.ProviderBaud property.
    /// </summary>
    [FlagsAttribute()]
    public enum SettableBaud {
        
        /// <summary>
        /// Unspecified.
        /// </summary>
        None = 0,
        
        /// <summary>
        /// 75 bits per second (bit/s).
        /// </summary>
        Baud075 = 1,
        
        /// <summary>
        /// 110 bit/s.
        /// </summary>
        Baud110 = 2,
        
        /// <summary>
        /// 134.5 bit/s.
        /// </summary>
        Baud134_5 = 4,
        
        /// <summary>
        /// 150 bit/s.
        /// </summary>
        Baud150 = 8,
        
        /// <summary>
        /// 300 bit/s.
        /// </summary>
        Baud300 = 16,
        
        /// <summary>
        /// 600 bit/s.
        /// </summary>
        Baud600 = 32,
        
        /// <summary>
        /// 1200 bit/s.
        /// </summary>
        Baud1200 = 64,
        
        /// <summary>
        /// 1800 bit/s.
        /// </summary>
        Baud1800 = 128,
        
        /// <summary>
        /// 2400 bit/s.
        /// </summary>
        Baud2400 = 256,
        
        /// <summary>
        /// 4800 bit/s.
        /// </summary>
        Baud4800 = 512,
        
        /// <summary>
        /// 7200 bit/s.
        /// </summary>
        Baud7200 = 1024,
        
        /// <summary>
        /// 9600 bit/s.
        /// </summary>
        Baud9600 = 2048,
        
        /// <summary>
        /// 14400 bit/s.
        /// </summary>
        Baud14400 = 4096,
        
        /// <summary>
        /// 19200 bit/s.
        /// </summary>
        Baud19200 = 8192,
        
        /// <summary>
        /// 38400 bit/s.
        /// </summary>
        Baud38400 = 16384,
        
        /// <summary>
        /// 56K bit/s.
        /// </summary>
        Baud56K = 32768,
        
        /// <summary>
        /// 128k bit/s.
        /// </summary>
        Baud128K = 65536,
        
        /// <summary>
        /// 115200 bit/s.
        /// </summary>
        Baud115200 = 131072,
        
        /// <summary>
        /// 57600 bit/s.
        /// </summary>
        Baud57600 = 262144,
        
        /// <summary>
        /// Any bit-per-second (bit/s) rate that the provider or underlying hardware supports, including non-standard rates.
        /// </summary>
        BaudUser = 268435456,
    }
        
    /// <summary>
    /// Contains settable values for the Provider.ProviderDataBits property.
    /// </summary>
    [FlagsAttribute()]
    public enum SettableDataBits {
        
        /// <summary>
        /// Unspecified.
        /// </summary>
        None = 0,
        
        /// <summary>
        /// 5 data bits.
        /// </summary>
        DataBits5 = 1,
        
        /// <summary>
        /// 6 data bits.
        /// </summary>
        DataBits6 = 2,
        
        /// <summary>
        /// 7 data bits.
        /// </summary>
        DataBits7 = 4,
        
        /// <summary>
        /// 8 data bits.
        /// </summary>
        DataBits8 = 8,
        
        /// <summary>
        /// 16 data bits.
        /// </summary>
        DataBits16 = 16,
        
        /// <summary>
        /// 16 data bits for special mode.
        /// </summary>
        DataBits16X = 32,
    }
        
    /// <summary>
    /// Contains settable values for the Provider.ProviderStopParity property.
    /// </summary>
    [FlagsAttribute()]
    public enum SettableStopParity {
        
        /// <summary>
        /// Unspecified.
        /// </summary>
        None = 0,
        
        /// <summary>
        /// 1 stop bit.
        /// </summary>
        StopBits10 = 1,
        
        /// <summary>
        /// 1.5 stop bits.
        /// </summary>
        StopBits15 = 2,
        
        /// <summary>
        /// 2 stop bits.
        /// </summary>
        StopBits20 = 4,
        
        /// <summary>
        /// No parity bit.
        /// </summary>
        ParityNone = 256,
        
        /// <summary>
        /// Odd parity bit.
        /// </summary>
        ParityOdd = 512,
        
        /// <summary>
        /// Even parity bit.
        /// </summary>
        ParityEven = 1024,
        
        /// <summary>
        /// Mark parity bit.
        /// </summary>
        ParityMark = 2048,
        
        /// <summary>
        /// Space parity bit.
        /// </summary>
        ParitySpace = 4096,
    }
        
    /// <summary>
    /// Contains settable stop bit values.
    /// </summary>
    public enum StopBits {
        
        /// <summary>
        /// 1 stop bit.
        /// </summary>
        One,
        
        /// <summary>
        /// 1.5 stop bits.
        /// </summary>
        OnePointFive,
        
        /// <summary>
        /// 2 stop bits.
        /// </summary>
        Two = 2,
    }
        
    /// <summary>
    /// Contains settable handshmaking values.
    /// </summary>
    [FlagsAttribute()]
    public enum Handshake {
        
        /// <summary>
        /// No handshaking.
        /// </summary>
        None = 0,
        
        /// <summary>
        /// Hardware handshaking using RTS lead.
        /// </summary>
        HardwareRTS = 1,
        
        /// <summary>
        /// Hardware handshaking using CTS lead.
        /// </summary>
        HardwareCTS = 2,
        
        /// <summary>
        /// Hardware handshaking using RTS and CTS lead.
        /// </summary>
        HardwareRtsCts = 3,
        
        /// <summary>
        /// Hardware handshaking using DTR lead.
        /// </summary>
        HardwareDTR = 4,
        
        /// <summary>
        /// Hardware handshaking using DSR lead.
        /// </summary>
        HardwareDSR = 8,
        
        /// <summary>
        /// Hardware handshaking using DTSR and CTS lead.
        /// </summary>
        HardwareDtrDsr = 12,
        
        /// <summary>
        /// Hardware handshaking using DCD lead.
        /// </summary>
        HardwareDCD = 16,
        
        /// <summary>
        /// Software handshaking for transmit.
        /// </summary>
        TransmitXonXoff = 32,
        
        /// <summary>
        /// Software handsaking for receive.
        /// </summary>
        ReceiveXonXoff = 64,
        
        /// <summary>
        /// Software handshaking for both transmit and receive.
        /// </summary>
        XonXoff = 96,
    }
        
    /// <summary>
    /// The parity-checking method.
    /// </summary>
    public enum Parity {
        
        /// <summary>
        /// No parity.
        /// </summary>
        None = 0,
        
        /// <summary>
        /// Odd parity.
        /// </summary>
        Odd = 1,
        
        /// <summary>
        /// Even parity.
        /// </summary>
        Even = 2,
        
        /// <summary>
        /// Mark parity.
        /// </summary>
        Mark = 3,
        
        /// <summary>
        /// Space parity.
        /// </summary>
        Space = 4,
    }
      
    /// <summary>
    /// Contains settable values for Provider.ProviderParameterChecking property.
    /// </summary>
    [FlagsAttribute()]
    public enum SettableParameter {
        
        /// <summary>
        /// Unspecified. If this value is specified, no parameters can be changed by the client and the provider will return an error.
        /// </summary>
        None = 0,
        
        /// <summary>
        /// Parity can be changed by the client.
        /// </summary>
        Parity = 1,
        
        /// <summary>
        /// Baud rate can be changed by the client.
        /// </summary>
        Baud = 2,
        
        /// <summary>
        /// Data bits can be changed by the client.
        /// </summary>
        DataBits = 4,
        
        /// <summary>
        /// Stop bit can be changed by the client.
        /// </summary>
        StopBits = 8,
        
        /// <summary>
        /// Handshaking can be changed by the client.
        /// </summary>
        Handshaking = 16,
        
        /// <summary>
        /// Parity check can be changed by the client.
        /// </summary>
        ParityCheck = 32,
        
        /// <summary>
        /// Carrier detection can be changed by the client.
        /// </summary>
        CarrierDetect = 64,
    }
        
    /// <summary>
    /// Contains values which represent errors that occur during the communication.
    /// </summary>
    [FlagsAttribute()]
    public enum SerialError {
        
        /// <summary>
        /// Unspecified.
        /// </summary>
        None = 0,
        
        /// <summary>
        /// The hardware detected a break condition.
        /// </summary>
        Break = 1,
        
        /// <summary>
        /// The hardware detected a framing error.
        /// </summary>
        Frame = 2,
        
        /// <summary>
        /// A character-buffer overrun has occurred. The next character is lost.
        /// </summary>
        Overrun = 4,
        
        /// <summary>
        /// An input buffer overflow has occurred. There is either no room in the input buffer, or a character was received after the end-of-file (EOF) character.
        /// </summary>
        BufferOverrun = 8,
        
        /// <summary>
        /// The hardware detected a parity error.
        /// </summary>
        Parity = 16,
    }
        
    /// <summary>
    /// Specifies the conditions for pin's state change.
    /// </summary>
    [FlagsAttribute()]
    public enum SerialPinChange  {
        
        /// <summary>
        /// Unspecified.
        /// </summary>
        None = 0,
        
        /// <summary>
        /// The state CTS (clear-to-send) pin has changed.
        /// </summary>
        CTSChanged = 1,
        
        /// <summary>
        /// The state of the DSR (data-set-ready) pin has changed.
        /// </summary>
        DSRChanged = 2,
        
        /// <summary>
        /// The state of the CD (carrier-detect) pin has changed.
        /// </summary>
        CDChanged = 4,
        
        /// <summary>
        /// A ring indicator has been detected.
        /// </summary>
        Ring = 8,
        
        /// <summary>
        /// A break state has been detected.
        /// </summary>
        Break = 16,
    }
        
    /// <summary>
    /// Specifies the holding status of a communication port.
    /// </summary>
    [FlagsAttribute()]
    enum HoldReason  : uint {
        
        /// <summary>
        /// The communication port is unspecified.
        /// </summary>
        None = 0,
        
        /// <summary>
        /// Transmission is waiting for the CTS (clear-to-send) signal.
        /// </summary>
        TxWaitingForCTS = 1,
        
        /// <summary>
        /// Transmission is waiting for the DSR (data-set-ready) signal.
        /// </summary>
        TxWaitingForDSR = 2,
        
        /// <summary>
        /// Transmission is waiting for the DCD (data carrier detect) signal.
        /// </summary>
        TxWaitingForDCD = 4,
        
        /// <summary>
        /// Transmission is waiting for the XON character.
        /// </summary>
        TxWaitingForXON = 8,
        
        /// <summary>
        /// Transmission is waiting because an XOFF character has bee send.
        /// </summary>
        TxWaitingForXOFFSent = 0x10,
        
        /// <summary>
        /// Transmission is waiting for a break character.
        /// </summary>
        TxWaitingForBreak = 0x20,
        
        /// <summary>
        /// Reception is waiting for the DSR (data-set-ready) signal.
        /// </summary>
        RxWaitingForDSR = 0x40,
    }
        
    /// <summary>
    /// Specifies parameters about events that occurred on a device.
    /// </summary>
    [FlagsAttribute()]
    enum SerialEvent  : uint {
        
        /// <summary>
        /// Unspecified.
        /// </summary>
        None = 0,
        
        /// <summary>
        /// A character has been received and placed in the input buffer of the device.
        /// </summary>
        RxChar = 1,
        
        /// <summary>
        /// Special character has been received.
        /// </summary>
        RxFlag = 2,
        
        /// <summary>
        /// Last character in the device's output buffer has been transmitted.
        /// </summary>
        TxEmpty = 4,
        
        /// <summary>
        /// Clear-to-send (CTS) signal changed state.
        /// </summary>
        CTSChanged = 8,
        
        /// <summary>
        /// Data-set-ready (DSR) signal changed state.
        /// </summary>
        DSRChanged = 16,
        
        /// <summary>
        /// Communication line detect (CD) signal changed state.
        /// </summary>
        RLSDChanged = 32,
        
        /// <summary>
        /// A break condition has been detected.
        /// </summary>
        BreakReceived = 64,
        
        /// <summary>
        /// Line-status error has occurred.
        /// </summary>
        Error = 128,
        
        /// <summary>
        /// Ring indicator has been detected.
        /// </summary>
        Ring = 256,
        
        /// <summary>
        /// The printer error has occurs.
        /// </summary>
        PrinterError = 512,
        
        /// <summary>
        /// Eighty percent of the communication queue is filled.
        /// </summary>
        Rx80Full = 1024,
        
        /// <summary>
        /// The first provider-specific event occurred.
        /// </summary>
        Event1 = 2048,
        
        /// <summary>
        /// The second provider-specific event occurred.
        /// </summary>
        Event2 = 4096,
    }

	/// <summary>
	/// Specifies parameters about the queues, such as the purge mask (used when purging queues) in the PURGE_COMM function.
	/// </summary>
	[FlagsAttribute()]
	enum PurgeMask : uint {
		/// <summary>
		/// Abort all write operations and return immediately as completed, even if they are not complete. Do not use this value with the PURGE_TXCLEAR value.
		/// <summary>
		TxAbort = 1,
		/// <summary>
		/// Abort all read operations and return immediately as completed, even if they are not complete. Do not use this value with the PURGE_RXCLEAR value.
		/// <summary>
		RxAbort = 2,
		/// <summary>
		/// Discard the character in the output buffer for the serial port and clear the output buffer after aborting all pending write operations.
		/// <summary>
		TxClear = 4,
		/// <summary>
		/// Discard the characters in the information (input) buffer of the serial port and clear the input buffer after aborting all pending read operations.
		/// <summary>
		RxClear = 8
	}
}
