using System;
using System.Runtime.InteropServices;
using WinAPI;

namespace FTDI {
    /* Object Oriented Version of the COMMTIMEOUTS struct that resides in
     * the unmanaged memory of the computer. */
    internal sealed class FTTIMEOUTS{
        private COMMTIMEOUTS theCOMMTIMEOUTS;
        private IntPtr p_pFTTIMEOUTS;

        /* The value here is the address of the COMMTIMEOUTS object
         * that resides in the unmanaged memory of the computer. Use this
         * value when making COMM.DLL calls. */ 
        internal IntPtr pFTTIMEOUTS{ get{return p_pFTTIMEOUTS;} }

        /* The time out between when we receive major chunks, or the
         * maximum time between bytes.  If set to zero then there is no
         * timeout. */
        internal uint ReadIntervalTimeout{
            get{ return theCOMMTIMEOUTS.ReadIntervalTimeout; }
            set{ theCOMMTIMEOUTS.ReadIntervalTimeout = value; }
        }

        /* The time out of (bytesToRead * ReadTotalTimeoutMultiplier)
         * where bytesToRead is the number of bytes asked for.
         * If set to zero then there is no multiplier. */ 
        internal uint ReadTotalTimeoutMultiplier{
            get{ return theCOMMTIMEOUTS.ReadTotalTimeoutMultiplier; }
            set{ theCOMMTIMEOUTS.ReadTotalTimeoutMultiplier = value; }
        }

        /* The dead time added to ReadTotalTimeoutMultiplier*bytesToRead 
         * for the total time-out.
         * Same as with previous to, if it is zero neither a dead time nor
         * a multiplier for the read operation. */ 
        internal uint ReadTotalTimeoutConstant{
            get{ return theCOMMTIMEOUTS.ReadTotalTimeoutConstant; }
            set{ theCOMMTIMEOUTS.ReadTotalTimeoutConstant = value; }
        }

        /* Similar to ReadTotalTimeoutMultiplier, multiplier for time out
         * for write operations. */ 
        internal uint WriteTotalTimeoutMultiplier{
            get{ return theCOMMTIMEOUTS.WriteTotalTimeoutMultiplier; }
            set{ theCOMMTIMEOUTS.WriteTotalTimeoutMultiplier = value; }
        }

        /* The constant/dead time for write operation time out,
         * same as for read but for writing. */
        internal uint WriteTotalTimeoutConstant{
            get{ return theCOMMTIMEOUTS.WriteTotalTimeoutConstant; }
            set{ theCOMMTIMEOUTS.WriteTotalTimeoutConstant = value; }
        }

        /* Constructor used when object is created in the normal .NET way */
        internal FTTIMEOUTS(){
            theCOMMTIMEOUTS = new COMMTIMEOUTS();
            // The block is not initialised here. It is filled only by native code that writes
            // through pFTTIMEOUTS.
            p_pFTTIMEOUTS = Marshal.AllocHGlobal(
                Marshal.SizeOf(theCOMMTIMEOUTS) );
        }

        /* Constructor used when reading timeouts from unmanaged memory */ 
        internal FTTIMEOUTS(IntPtr fromPointer){
            theCOMMTIMEOUTS = new COMMTIMEOUTS();
            p_pFTTIMEOUTS = fromPointer;
            load();
        }

        /* Load this objects data from the actual data in unmanaged memory */
        internal void load(){
            Marshal.PtrToStructure(p_pFTTIMEOUTS, theCOMMTIMEOUTS);
        }

        ~FTTIMEOUTS(){
            Marshal.FreeHGlobal(p_pFTTIMEOUTS);
        }
    }
}
