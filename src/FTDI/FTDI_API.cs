/*
 * Drives a device through the FT_W32 calls of FTD2XX.dll. openDevice opens an overlapped handle by
 * serial number, raises Opened, loads the comm state into an FTDCB and sets fixed timeouts;
 * closeDevice releases the handle and raises Closed, and every other call needs the handle that
 * openDevice stored. processOutputTiming turns timed bit changes from several patterns into a byte
 * stream and a baud rate, carrying the last byte into the next call, and processInputTiming
 * samples returned bytes using the same byte length. Each MPSSE helper writes a command buffer
 * through FTDIOverlappedWrite and, when a reply is expected, reads a fixed byte count with
 * FTDIOverlappedRead, waiting on each step before starting the next.
 */
using System;
using System.Runtime.InteropServices;
using CableInterface.Serial;
using CableInterface.Serial.BitBang;

namespace FTDI {

// Declaration of the delegate that may be specified as
// an exit procedure
public delegate void FinishedDelegate();

internal enum FT_PurgeConst : int {
    FT_PURGE_RX                         = 0x1,
    FT_PURGE_TX                         = 0x2,
}
internal enum FT_Status : int {
    FT_OK                               = 0x00,
    FT_INVALID_HANDLE                   = 0x01,
    FT_DEVICE_NOT_FOUND                 = 0x02,
    FT_DEVICE_NOT_OPENED                = 0x03,
    FT_IO_ERROR                         = 0x04,
    FT_INSUFFICIENT_RESOURCES           = 0x05,
    FT_INVALID_PARAMETER                = 0x06,
    FT_INVALID_BAUD_RATE                = 0x07,
    FT_DEVICE_NOT_OPENED_FOR_ERASE      = 0x08,
    FT_DEVICE_NOT_OPENED_FOR_WRITE      = 0x09,
    FT_FAILED_TO_WRITE_DEVICE           = 0x0A,
    FT_EEPROM_READ_FAILED               = 0x0B,
    FT_EEPROM_WRITE_FAILED              = 0x0C,
    FT_EEPROM_ERASE_FAILED              = 0x0D,
    FT_EEPROM_NOT_PRESENT               = 0x0E,
    FT_EEPROM_NOT_PROGRAMMED            = 0x0F,
    FT_INVALID_ARGS                     = 0x10,
    FT_NOT_SUPPORTED                    = 0x11,
    FT_OTHER_ERROR                      = 0x12
};
internal enum FT_BitMode : int  {
    Reset               = 0x00,
    AsyncBitBang        = 0x01,
    MPSSE               = 0x02,
    SyncBitBang         = 0x04,
    MCUHostEmulation    = 0x08,
    OptoIsolated        = 0x10
};
/// <summary>
/// Combined into the flags argument of FT_W32_CreateFile, where the Win32 attribute and overlapped
/// bits share one word with the FT_OPEN_BY bits that say how the name pointer is read. Every value
/// fits in 32 bits, so the cast to uint loses nothing.
/// </summary>
internal enum W32_FT_FileFlagsAndAttributes : ulong {
    FILE_ATTRIBUTE_NORMAL = 0x00000080,
    FT_OPEN_BY_SERIAL_NUMBER = 0x00000001,
    FT_OPEN_BY_DESCRIPTION = 0x00000002,
    FT_OPEN_BY_LOCATION = 0x00000004,
    FILE_FLAG_OVERLAPPED = 0x40000000
};

internal delegate void OpenDelegate(System.IntPtr DriverHandle);
internal delegate void ClosedDelegate();

internal class FTDIDevice : BitBangDevice, SerialInterface {
    private OpenDelegate OpenedEvent;
    private ClosedDelegate ClosedEvent;
    private string mySerial;
	/// <summary>
	/// These are milliseconds for the COMMTIMEOUTS totals; with both multipliers 0, every read or
	/// write gets the same 2000 ms limit whatever its length.
	/// </summary>
	private const uint ReadTimeout = 2000;
	private const uint WriteTimeout = 2000;
    /// <summary>
    /// These are folded into each MPSSE shift opcode as readclockmask shifted left by 2, ORed with
    /// writeclockmask. With 0 and 1 only bit 0 is added, so 0x38 becomes 0x39, 0x3a becomes 0x3b
    /// and 0x6a becomes 0x6b, and data is clocked out on the negative edge.
    /// </summary>
    private const byte p_MPSSE_readclockmask=0;
    private const byte p_MPSSE_writeclockmask=1;

    internal event OpenDelegate Opened {
        add {
            OpenedEvent += value;
        }
        remove {
            OpenedEvent -= value;
        }
    }
    internal event ClosedDelegate Closed {
        add {
            ClosedEvent += value;
        }
        remove {
            ClosedEvent -= value;
        }
    }
    /// <summary>
    /// Holds the last byte produced by processOutputTiming, which becomes the starting line levels
    /// of the next call, so levels continue across calls; it is 0 before the first call.
    /// </summary>
    byte lastByteOut;
    FTDCB theFTDCB;
    WinAPI.COMMTIMEOUTS theCOMMTIMEOUTS;
    bool open;
    IntPtr W32Handle;
    internal bool Open {
        get {
            return open;
        }
    }
    internal FTDIDevice(string mySerial) {
        this.mySerial=mySerial;
        open=false;
    }
	internal void openDevice() {
		// Each char is cast to a byte, keeping its low 8 bits, and a zero byte is appended because
		// the library reads the name as a null-terminated ANSI string.
		byte[] SerialBytes = new byte[mySerial.Length+1];
		int i;
		for(i = 0; i < mySerial.Length; i++) {
			SerialBytes[i]=(byte)mySerial[i];
		}
		SerialBytes[SerialBytes.Length-1]=0; // Add termination character
		IntPtr serialPtr;
		serialPtr = Marshal.AllocHGlobal(SerialBytes.Length);
		Marshal.Copy(SerialBytes,0,serialPtr,SerialBytes.Length);
		W32Handle=FTDI.FT_W32_CreateFile(
			serialPtr,
			Utils.AsynchronousIO.Win32API.GENERIC_READ | Utils.AsynchronousIO.Win32API.GENERIC_WRITE,
			0,
			System.IntPtr.Zero,
			Utils.AsynchronousIO.Win32API.OPEN_EXISTING,
			(uint)(W32_FT_FileFlagsAndAttributes.FILE_FLAG_OVERLAPPED|W32_FT_FileFlagsAndAttributes.FILE_ATTRIBUTE_NORMAL|W32_FT_FileFlagsAndAttributes.FT_OPEN_BY_SERIAL_NUMBER),
			System.IntPtr.Zero);
		Marshal.FreeHGlobal(serialPtr);
		if(W32Handle == new IntPtr(-1)) {
			throw new CableException("openDevice: FT_W32_CreateFile failed. Error code: "+Marshal.GetLastWin32Error());
		}
		// Treats the W32 handle value as an address and reads the pointer-sized value 8 bytes past
		// it; Opened subscribers receive that value before the comm state is read.
		IntPtr pDriverHandle = Marshal.ReadIntPtr((System.IntPtr)((long)W32Handle+8));
		if(OpenedEvent != null) OpenedEvent(pDriverHandle);
		// Get the current DCB.
		IntPtr dcbPtr = Marshal.AllocHGlobal(80);
		// FTDCB wraps this buffer, which is larger than a DCB. setBaudRate later writes it back
		// through pFTDCB.
		if(!FTDI.FT_W32_GetCommState(W32Handle,dcbPtr)) {
			// The handle is closed before throwing, so a failed open leaves no handle behind and
			// open stays false.
			FTDI.FT_W32_CloseHandle(W32Handle);
			throw new CableException("openDevice: FT_W32_GetCommState failed. Error code: "+Marshal.GetLastWin32Error());
		}
		theFTDCB = new FTDCB(dcbPtr);
		// Set the read and write timeouts
		theCOMMTIMEOUTS = new WinAPI.COMMTIMEOUTS();
		// Because ReadIntervalTimeout and both multipliers are 0, the limit is the constant alone:
		// a 32000-byte MPSSE reply and a 1-byte reply both get 2000 ms.
		theCOMMTIMEOUTS.ReadTotalTimeoutConstant = ReadTimeout;
		theCOMMTIMEOUTS.WriteTotalTimeoutConstant = WriteTimeout;
		theCOMMTIMEOUTS.ReadTotalTimeoutMultiplier = 0;
		theCOMMTIMEOUTS.WriteTotalTimeoutMultiplier = 0;
		theCOMMTIMEOUTS.ReadIntervalTimeout = 0;
		IntPtr timeoutsPtr = Marshal.AllocHGlobal(Marshal.SizeOf(theCOMMTIMEOUTS));
		Marshal.StructureToPtr(theCOMMTIMEOUTS,timeoutsPtr,false);
		FTDI.FT_W32_SetCommTimeouts(W32Handle, timeoutsPtr);
        open=true;
	}
    public void closeDevice() {
        // Returns at once when the device is not open, so a second call does nothing. Exceptions
        // from closing are swallowed so that open is still cleared and Closed is still raised,
        // with handlers seeing Open as false.
        if(!open) return;
        try {
            FTDI.FT_W32_CloseHandle(W32Handle);
        } catch {}
        open = false;
        if(ClosedEvent !=null) ClosedEvent();
    }

    public OverlappedWrite write(byte[] data, uint BaudRate) {
        return new FTDIOverlappedWrite(this,data,BaudRate);
    }
    public OverlappedRead read(int BytesToRead) {
        return new FTDIOverlappedRead(this,BytesToRead);
    }
    public int getMaxBaudRate() {
        return 40*1000;
    }
    public int getMinBaudRate() {
        return 768;
    }

    public void close() {
        // setBitMode needs W32Handle, so the bit mode is reset here while the handle is still
        // open, before closeDevice runs.
        setBitMode(0x0d,(byte)FT_BitMode.Reset);
        closeDevice();
    }
    public LineMask getLineMask() {
        return new LineMask(0x08,0x01,0x04,0x02);
    }
	// making MPSSE compatible.
	// Now, we take whatever the last output was, and if there it differs
	// from what it was last time, we output it for the proper time.
	public processedOutputData processOutputTiming(qualifiedOutputPattern[] outputpatterns, long startTime, long endTime) {
		// Merges the changes of all patterns in time order, takes the shortest positive gap as the
		// preferred rate, clamps it, sizes the buffer to span startTime to endTime, then fills
		// each byte with the levels in force. Times are treated as nanoseconds, since 1000000000
		// divided by a period gives a rate per second. Each pattern must be sorted by time.
		if(endTime==startTime) {
			return new processedOutputData(new byte[0],getMaxBaudRate(),0);
		}
		int pos=0;
		// Find the total length of data segments passed in...
		int totallen=0;
		int maxlen=0;
		int i;
		for(i=0;i<outputpatterns.Length;i++) {
			totallen+=outputpatterns[i].pattern.Length;
			if(outputpatterns[i].pattern.Length>maxlen) maxlen=outputpatterns[i].pattern.Length; 
		}
		// allocate it
		long[] changetimes = new long[totallen+1];
		// Each change is stored as +mask to set or -mask to clear, so a mask of 0x04 becomes 4 for
		// a one and -4 for a zero.
		int[] changevalues = new int[totallen];
		int insertionpoint=0;
		int[] indices = new int[outputpatterns.Length];
		int[] masks = new int[outputpatterns.Length];
		for(i=0;i<outputpatterns.Length;i++) {
			masks[i]=outputpatterns[i].mask;
			indices[i]=0;
		}
		// create a sorted list of changetimes and changevalues...
		long earliestTime;
		int earliestIndex;
		int j;
		// Each pass takes the pattern whose next unused change is earliest and advances only that
		// pattern; the strict comparison sends ties to the lowest pattern index.
		for(pos=0;pos<totallen;pos++) {
			earliestTime=long.MaxValue;
			earliestIndex=int.MaxValue;
			for(i=0;i<outputpatterns.Length;i++) {
				if(indices[i]<outputpatterns[i].pattern.Length) {
					if(outputpatterns[i].pattern[indices[i]].time<earliestTime) {
						earliestTime=outputpatterns[i].pattern[indices[i]].time;
						earliestIndex=i;
					}
				}
			}
			changetimes[insertionpoint]=outputpatterns[earliestIndex].pattern[indices[earliestIndex]].time;
			if(outputpatterns[earliestIndex].pattern[indices[earliestIndex]].data==bit.one) {
				changevalues[insertionpoint]=masks[earliestIndex];
			} else {
				changevalues[insertionpoint]=-(masks[earliestIndex]);
			}
			indices[earliestIndex]++;
			insertionpoint++;
		}
		// Find the shortest time between two consecutive changetimes (at least one time has to be > 0)
		long shortestPeriod=long.MaxValue;
		long period;
		i=1;
		while(i<totallen) {
			period=changetimes[i]-changetimes[i-1];
			if(period>0) {
				if(period<shortestPeriod) {
					shortestPeriod=period;
				}
			}
			i++;
		}
		// A shortest gap of 50,000 ns gives 20,000, which is inside the range, while a gap of
		// 10,000 ns gives 100,000, which is cut to 40,000.
		int PreferredBaudRate = (int)(1000000000/shortestPeriod);
		int BaudRate=PreferredBaudRate;
		if(PreferredBaudRate<getMinBaudRate()) {
			BaudRate=getMinBaudRate();
		} else if(PreferredBaudRate>getMaxBaudRate()) {
			BaudRate=getMaxBaudRate();
		}
		// Find number of bytes...
		long TimePerByte;
		try {			
			TimePerByte = 1000000000/BaudRate;
		} catch(DivideByZeroException) {
			TimePerByte = long.MaxValue;
		}
		// let's see... If this is larger than the total time available, make it equal to the total time available...
		// this probably only happens if there's only one bit in the whole data chunk, but hey
		if(TimePerByte>endTime-startTime) {
			TimePerByte=endTime-startTime;
		}
		// so now compute the length of the buffer...
		int ByteCount = (int)System.Math.Ceiling((double)(endTime-startTime)/TimePerByte);
		// The +1 rounds the byte length up so that every time before endTime maps below ByteCount.
		// For example, a 1,000,000 ns window at 25,000 ns per byte gives 40 bytes of 25,001 ns,
		// and endTime maps to byte 39.
		TimePerByte = (endTime-startTime)/ByteCount+1; // the byte length processInputTiming reads back with
		//Create the actual bit pattern!!
		processedOutputData newOutputData = new processedOutputData(new byte[ByteCount],BaudRate,0);
		byte initialByte=lastByteOut;
		// This endTime sentinel also stops the startTime loop below when every change lies at
		// startTime, since endTime differs from startTime here.
		changetimes[changetimes.Length-1]=endTime;
		// apply the initial values
		for(i=0;changetimes[i]==startTime;i++) {
			// clear bits set/cleared at this time.
			initialByte &= (byte)(~System.Math.Abs(changevalues[i]));
			if(changevalues[i]>0)
				initialByte |= (byte)changevalues[i];
		}
		int startbyte=0;
		// Bytes up to and including the one holding the first change keep the old levels, so a
		// change shows from the next byte. With 25,001 ns per byte and a first change 60,000 ns
		// in, bytes 0 to 2 keep initialByte.
		int endbyte=(int)System.Math.Floor((double)((changetimes[0]-startTime)/TimePerByte));
		for(j=startbyte;j<=endbyte && j<ByteCount;j++) {
			newOutputData.data[j]=initialByte;
		}
		byte outByte = initialByte;
		// For each change, the bytes after the previous run, up to the byte holding the next
		// change time or endTime, get the new levels. When the next change falls in the same byte,
		// endbyte does not move and the range is empty, so changes shorter than a byte merge.
		for(int changeIndex=0;changeIndex<totallen;changeIndex++) {
			startbyte=endbyte+1;
			endbyte=(int)System.Math.Floor((double)((changetimes[changeIndex+1]-startTime)/TimePerByte));
			outByte&=(byte)(~System.Math.Abs(changevalues[changeIndex]));
			if(changevalues[changeIndex]>0)
				outByte |= (byte)changevalues[changeIndex];

			for(j=startbyte;j<=endbyte && j<ByteCount;j++) {
				newOutputData.data[j]=outByte;
			}
		}
		lastByteOut = newOutputData.data[newOutputData.data.Length-1];
		return newOutputData;
	}
    public outputPair[][] processInputTiming(byte[] data, qualifiedInputPattern[] inputpatterns, long startTime, long endTime) {
        outputPair[][] retVal = new outputPair[inputpatterns.Length][];
        if(data.Length==0) {
            for(int i=0;i<retVal.Length;i++) {
                retVal[i] = new outputPair[0];
            }
            return retVal;
        }
        // This matches the byte length processOutputTiming ends with for the same window and byte
        // count, so 40 bytes over 1,000,000 ns give 25,001 again.
        long byteLen = (endTime-startTime)/data.Length+1;
        for(int i=0;i<inputpatterns.Length;i++) {
            retVal[i] = new outputPair[inputpatterns[i].pattern.Length];
            for(int j=0;j<retVal[i].Length;j++) {
                retVal[i][j].time=inputpatterns[i].pattern[j];
                // A sample time picks byte (time-startTime)/byteLen, so times must lie between
                // startTime and endTime; time startTime+60,000 reads byte 2. The result is one
                // only when every mask bit is set, so mask 0x06 with byte 0x04 gives zero.
                if((byte)(data[(inputpatterns[i].pattern[j]-startTime)/byteLen]&inputpatterns[i].mask)==inputpatterns[i].mask) {
                    retVal[i][j].data=bit.one;
                } else {
                    retVal[i][j].data=bit.zero;
                }
            }
        }
        return retVal;
    }

    public SerialInterfaceType getSerialInterfaceType() {
        return SerialInterfaceType.BITBANG;
    }

    internal void setBitMode(byte mask, byte enable) {
        WinAPI.OVERLAPPED theOverlapped = new WinAPI.OVERLAPPED();
        IntPtr overlappedPtr = Marshal.AllocHGlobal(Marshal.SizeOf(theOverlapped));
        Marshal.StructureToPtr(theOverlapped , overlappedPtr , false);
        // The enable value goes in the high byte and the mask in the low byte, so close gives
        // 0x000D. Four bytes are written but the length passed is 2, so the call reads the mask
        // byte, then the mode byte.
        uint data = (enable*256u)+mask; // enable output on select pins.
        IntPtr dataPtr = Marshal.AllocHGlobal(Marshal.SizeOf(data));
        Marshal.WriteInt32(dataPtr, (int)data);
        uint n = 0;
        FTDI.FT_IoCtl(W32Handle,0x220178,dataPtr,2,System.IntPtr.Zero,0,ref n , overlappedPtr);
    }
    internal void setLatencyTimer(byte timer) {
        // Set packet Latency timer
        WinAPI.OVERLAPPED theOverlapped = new WinAPI.OVERLAPPED();
        IntPtr overlappedPtr = Marshal.AllocHGlobal(Marshal.SizeOf(theOverlapped));
        Marshal.StructureToPtr(theOverlapped , overlappedPtr , false);
        uint data = timer;
        IntPtr dataPtr = Marshal.AllocHGlobal(Marshal.SizeOf(data));
        Marshal.WriteInt32(dataPtr, (int)data);
        uint n = 0;
        FTDI.FT_IoCtl(W32Handle,0x220170,dataPtr,2,System.IntPtr.Zero,0,ref n , overlappedPtr);
    }

    internal void setBaudRate(uint BaudRate) {
        // The DCB holds a quarter of the requested rate by integer division, so 40,000 gives
        // 10,000 and 1,001 gives 250. It is written back only when that value changes.
        uint QuarterBaudRate = BaudRate/4;
        if(QuarterBaudRate!=theFTDCB.BaudRate) {
            theFTDCB.BaudRate=QuarterBaudRate;
            FTDI.FT_W32_SetCommState(W32Handle,theFTDCB.pFTDCB);
        }
    }
    internal uint doWrite(IntPtr bufPtr, uint BytesToTransfer, ref uint BytesTransferred, IntPtr OverlappedPtr) {
        // Returns nonzero when the write finishes inside the call, and 0 when it failed or is
        // still pending; getLastError tells these two apart.
        return FTDI.FT_W32_WriteFile(W32Handle,bufPtr,BytesToTransfer,ref BytesTransferred,OverlappedPtr);
    }
    internal uint doRead(IntPtr bufPtr, uint BytesToTransfer, ref uint BytesTransferred, IntPtr OverlappedPtr) {
        return FTDI.FT_W32_ReadFile(W32Handle,bufPtr,BytesToTransfer,ref BytesTransferred,OverlappedPtr);
    }
    /// <summary>
    /// Used to get the last Error after an overlapped I/O command first returned that it was. used.
    /// </summary>
    /// <returns></returns>
    internal uint getLastError() {
        return FTDI.FT_W32_GetLastError(W32Handle);
    }
    internal uint getOverlappedResult(IntPtr OverlappedPtr, ref uint BytesTransferred) {
        return FTDI.FT_W32_GetOverlappedResult(W32Handle ,OverlappedPtr,ref BytesTransferred ,1);
    }
	/// <summary>
	/// Write a number of bits to, and read a number of bits from the TDI/TDO lines.
	/// This is done following a negative clock edge on TCK, which is the correct thing to do when
    /// attempting to talk to JTAG, although it's not very useful to talk to.
    /// 
	/// </summary>
    /// <param name="writebuffer">
    /// bytes to write
    /// </param>
    /// <param name="readbuffer">
    /// bytes to read to.
    /// </param>
    /// <param name="bitcount">
    /// only the first bitcount bits of writebuffer is written to TDI, and the first bitcount bits in
    /// readbuffer is read from TDO
    /// </param>
    /// <exception cref="CableException">
    /// if either read or write buffer are too small.
    /// </exception>
	internal void MPSSE_WriteTDIReadTDO(byte[] writebuffer, ref byte[] readbuffer, int bitcount) {
		// We'll need a maximum of 64k bytes per data packet.
        // Write
        int numbytes = bitcount/8;
		// Whole bytes go out in blocks of at most 32000, found by ceiling division: 70,000 bytes
		// make blocks of 32000, 32000 and 6000. Bitcount 21 gives 2 whole bytes and 5 trailing
		// bits.
		int numdatabloks = (numbytes+32000-1)/32000;
		byte endbits = (byte)(bitcount%8);
		byte[][] theinsts = new byte[numdatabloks][];
		byte[] trailinginsts = new byte[3];
        // Read.
		byte[][] readbuf = new byte[numdatabloks][];
		byte[] trailingreads = new byte[1];
		int pos=0;
		if(numbytes>0) {
            // Prepare data to write
			for(int i=0;i<numdatabloks;i++) {
				int numthis=32000;
				if(numbytes-pos<numthis)
					numthis=numbytes-pos;
				theinsts[i] = new byte[numthis+3];
                readbuf[i] = new byte[numthis];
				theinsts[i][0]=(byte)(0x38|((p_MPSSE_readclockmask<<2)|p_MPSSE_writeclockmask));
				if(numbytes>writebuffer.Length)
					throw new CableException("MPSSE_WriteTDIReadTDO_LSB: write buffer smaller than byte count.");
				if(numbytes>readbuffer.Length)
					throw new CableException("MPSSE_WriteTDIReadTDO_LSB: read buffer smaller than byte count.");
				// The length field holds the byte count minus 1, low byte first, so 32000 is sent
				// as 31999, that is 0xFF then 0x7C.
				theinsts[i][1]=(byte)((numthis-1)%256);
				theinsts[i][2]=(byte)((numthis-1)/256);
				for(int j=0;j<numthis;j++) {
					theinsts[i][3+j]=writebuffer[pos+j];
				}
				pos+=numthis;
			}
		}
		if(endbits>0) { // Support for a short byte
			// Opcode 0x3b shifts single bits, and its length field holds the bit count minus 1, so
			// 5 bits send 4.
			trailinginsts[0]=(byte)(0x3a|((p_MPSSE_readclockmask<<2)|p_MPSSE_writeclockmask));
			trailinginsts[1]=(byte)((endbits-1)%256);
			trailinginsts[2]=writebuffer[numbytes];
		}
		// Each block is written and its reply read before the next block is sent, and each reply
		// has the same length as that block's data.
		for(int i=0;i<numdatabloks;i++) {
            FTDIOverlappedWrite theWrite = new FTDIOverlappedWrite(this,theinsts[i],0);
            theWrite.StartIO();
            theWrite.WaitForIO();
            FTDIOverlappedRead theRead= new FTDIOverlappedRead(this,readbuf[i].Length);
            theRead.StartIO();
            theRead.WaitForIO();
            readbuf[i] = theRead.getData();
		}
        if(endbits>0) {
            FTDIOverlappedWrite theWrite = new FTDIOverlappedWrite(this,trailinginsts,0);
            theWrite.StartIO();
            theWrite.WaitForIO();
            FTDIOverlappedRead theRead = new FTDIOverlappedRead(this,trailingreads.Length);
            theRead.StartIO();
            theRead.WaitForIO();
            trailingreads = theRead.getData();
		}
		pos=0;
		for(int i=0;i<numdatabloks;i++) {
			for(int j=0;j<readbuf[i].Length;j++) {
				readbuffer[pos++] = readbuf[i][j];
			}
		}
        // get it aligned.
		if(endbits>0) {
			// In bit mode the bits read arrive at the top of the reply byte, and halving it
			// 8-endbits times moves them to the bottom. With 5 bits, 0b10110000 becomes
			// 0b00010110.
			for(int j=0;j<8-endbits;j++) {
				trailingreads[0] = (byte)(trailingreads[0] / 2);
			}
			readbuffer[numbytes] = trailingreads[0];
		}
    }
	internal void MPSSE_WriteTMSReadTDO(byte[] writebuffer, ref byte[] readbuffer, int bitcount, int TDI) {
		byte[] byteinsts = new byte[3];
		byte[] readbyte = new byte[1];
		// One data byte carries at most 7 TMS bits, because bit 7 holds the TDI level.
		if(bitcount>7) {
			throw new CableException("MPSSE_WriteTMSReadTDO: bitcount > 7.");
		}
		if(TDI!=0 && TDI!=1)
			throw new CableException("MPSSE_WriteTMSReadTDO: TDI value must be 0 or 1.");
        // Write data
		byteinsts[0] = (byte)(0x6a|((p_MPSSE_readclockmask<<2)|p_MPSSE_writeclockmask));
		byteinsts[1] = (byte)(bitcount-1);
		// TDI goes in bit 7. Bit 7 of writebuffer[0] is ORed rather than replaced, so if it is
		// set, bit 7 stays set even when TDI is 0.
		byteinsts[2] = (byte)(writebuffer[0] | (TDI*0x80));
        FTDIOverlappedWrite theWrite = new FTDIOverlappedWrite(this,byteinsts,0);
        theWrite.StartIO();
        theWrite.WaitForIO();
        // Read byte
        FTDIOverlappedRead theread = new FTDIOverlappedRead(this , readbyte.Length);
        theread.StartIO();
        theread.WaitForIO();
        readbyte = theread.getData();
        // get it aligned
        for(int i=0; i < 8 - bitcount; i ++) {
            readbyte[0] = (byte)(readbyte[0]/2);
        }
        readbuffer[0] = readbyte[0];
    }

    internal void MPSSE_SetBitsAndDirections(int dir, int val) {
        byte[] command = new byte[3];
        command[0] = 0x80;
        // Command 0x80 takes the pin values first and the direction bits second.
        command[1] = (byte)(val);
        command[2] = (byte)(dir);
        FTDIOverlappedWrite theWrite = new FTDIOverlappedWrite(this,command,0);
        theWrite.StartIO();
        theWrite.WaitForIO();
    }

    internal void MPSSE_SetBitsAndDirectionsHigh(int dir, int val) {
        byte[] command = new byte[3];
        command[0] = 0x82;  // 0x82 Sets I/O of the Upper port.
        command[1] = (byte)(val);
        command[2] = (byte)(dir);
        FTDIOverlappedWrite theWrite = new FTDIOverlappedWrite(this,command,0);
        theWrite.StartIO();
        theWrite.WaitForIO();
    }

    internal int MPSSE_ReadBits() {
        byte[] command = new byte[1];
        byte[] reply = new byte[1];
        command[0]=0x81; // 0x81 Read Data bits (lower port)
        FTDIOverlappedWrite theWrite = new FTDIOverlappedWrite(this,command,0);
        theWrite.StartIO();
        theWrite.WaitForIO();
        // Read byte
        FTDIOverlappedRead theread = new FTDIOverlappedRead(this , reply.Length);
        theread.StartIO();
        theread.WaitForIO();
        reply = theread.getData();
        return reply[0];
    }

    internal int MPSSE_ReadBitsHigh() {
        byte[] command = new byte[1];
        byte[] reply = new byte[1];
        command[0]=0x83; // 0x83 Read Data bits (upper port)
        FTDIOverlappedWrite theWrite = new FTDIOverlappedWrite(this,command,0);
        theWrite.StartIO();
        theWrite.WaitForIO();
        // Read byte
        FTDIOverlappedRead theread = new FTDIOverlappedRead(this , reply.Length);
        theread.StartIO();
        theread.WaitForIO();
        reply = theread.getData();
        return reply[0];
    }
    internal void MPSSE_EnableLoopback() {
        byte[] command = new byte[1];
        command[0] = 0x84;// Enable Internal Loopback
        FTDIOverlappedWrite theWrite = new FTDIOverlappedWrite(this,command,0);
        theWrite.StartIO();
        theWrite.WaitForIO();
    }
    internal void MPSSE_DisableLoopback() {
        byte[] command = new byte[1];
        command[0] = 0x85; // Disable Internal Loopback
        FTDIOverlappedWrite theWrite = new FTDIOverlappedWrite(this,command,0);
        theWrite.StartIO();
        theWrite.WaitForIO();
    }
    internal void MPSSE_SetTCKFreq(int freq) {
        byte[] command = new byte[3];
        if(freq < 92 || freq > 6000000) {
            throw new CableException("MPSSE_SetTCKFreq: Invalid TCK Frequency (must be between 92 and 6000000)");
        }
        // The divisor is 6,000,000/freq - 1, sent as a 16-bit value low byte first: 1,000,000
        // gives 5 and 92 gives 65,216 (0xFEC0). A frequency of 91 would give 65,933, which needs
        // more than 16 bits.
        uint divisor = (uint)(6000000/freq - 1);
        command[2] = (byte)(divisor/0x100);
        command[1] = (byte)(divisor%0x100);
        command[0] = 0x86; // Enable TCK Freq
        FTDIOverlappedWrite theWrite = new FTDIOverlappedWrite(this,command,0);
        theWrite.StartIO();
        theWrite.WaitForIO();
    }

}

/// <summary>
/// Reads one block into unmanaged memory and copies it into the managed buffer. StartIO must run
/// before WaitForIO, and getData returns data only after a full read.
/// </summary>
internal class FTDIOverlappedRead : OverlappedRead {
    protected FTDIDevice p_theDevice;
    protected WinAPI.OVERLAPPED p_theOverlapped;
    protected IntPtr p_OverlappedPtr;
    protected IntPtr p_bufPtr;

    public override byte[] getData() {
        if(p_Complete) return p_buf;
        return null;
    }
    internal FTDIOverlappedRead(FTDIDevice theDevice, int bytesToRead):base(bytesToRead) {
        p_theDevice = theDevice;
    }
    public override void StartIO() {
        p_Started = true;
        IOStart = System.DateTime.Now.Ticks;
        // Allocate a buffer to hold the data
        p_bufPtr = Marshal.AllocHGlobal((int)p_BytesToTransfer);
        // Perform an overlapped Read
        p_theOverlapped = new WinAPI.OVERLAPPED();
        p_OverlappedPtr = Marshal.AllocHGlobal(Marshal.SizeOf(p_theOverlapped));
        Marshal.StructureToPtr(p_theOverlapped ,p_OverlappedPtr,true);
        if(p_theDevice.doRead(p_bufPtr,p_BytesToTransfer,ref p_BytesTransferred,p_OverlappedPtr)==0) {
            uint status = p_theDevice.getLastError();
            // ERROR_IO_PENDING means the read is still pending, and WaitForIO finishes it.
            if(status == Utils.AsynchronousIO.Win32API.ERROR_IO_PENDING) {
                // The buffers stay allocated for WaitForIO, which copies from them and frees them.
                return;
            } else {
                // On any other error the buffers are freed before throwing, so WaitForIO must not
                // follow.
                cleanup();
                throw new CableException("StartIO: FT_W32_ReadFile failed. Error code: "+status);
            }
        } else {
            // Copy from the buffer to the managed buffer
            Marshal.Copy(p_bufPtr,p_buf,0,(int)p_BytesTransferred);
            cleanup();
            // Fewer bytes than asked means the read timed out.
            if(p_BytesTransferred<p_BytesToTransfer) {
                throw new CableException("StartIO: FT_W32_ReadFile timed out. Bytes read: "+p_BytesTransferred);
            }
            p_Complete = true;
            IOEnd = System.DateTime.Now.Ticks;
        }
    }
    public override void WaitForIO() {
        // A read that finished at once inside StartIO has freed its unmanaged buffers there.
        if (p_Complete) return;
        uint status = p_theDevice.getOverlappedResult(p_OverlappedPtr,ref p_BytesTransferred);
        if(status!=0) {
            // Success
            // Copy from the buffer to the managed buffer
            Marshal.Copy(p_bufPtr,p_buf,0,(int)p_BytesTransferred);
            cleanup();
            // A short read throws after copying; p_Complete stays false, so getData still returns
            // null.
            if(p_BytesTransferred<p_BytesToTransfer) {
                throw new CableException("WaitForIO: FT_W32_ReadFile timed out. Bytes read: "+p_BytesTransferred);
            }
            p_Complete = true;
            IOEnd = System.DateTime.Now.Ticks;
        } else {
            cleanup();
            throw new CableException("WaitForIO: FT_W32_GetOverlappedResult failed. Error code: "+status);
        }
    }
    private void cleanup() {
        Marshal.FreeHGlobal(p_bufPtr);
        Marshal.FreeHGlobal(p_OverlappedPtr);
    }
}

}
