using System;
using System.Runtime.InteropServices;
using WinAPI;
using CableInterface.Serial;
using CableInterface.Serial.BitBang;

namespace FTDI {
    internal class FTDIOverlappedWrite : OverlappedWrite {

        protected FTDIDevice p_theDevice;

        protected WinAPI.OVERLAPPED p_theOverlapped;
        protected IntPtr p_OverlappedPtr;
        protected IntPtr p_bufPtr;

        /// <summary>
        /// The data is copied to unmanaged memory, because an overlapped write may finish after
        /// this call returns. The buffer and the OVERLAPPED block must stay valid until WaitForIO.
        /// </summary>
        public override void StartIO(){

            p_Started = true;
            IOStart = DateTime.Now.Ticks;
            // A baud rate of 0 leaves the device's current rate unchanged.
            if(p_BaudRate != 0){
                p_theDevice.setBaudRate(p_BaudRate);
            }
            p_bufPtr = Marshal.AllocHGlobal((int)p_BytesToTransfer);
            Marshal.Copy(p_buf,0,p_bufPtr,(int)p_BytesToTransfer);

            p_theOverlapped = new OVERLAPPED();
            p_OverlappedPtr = Marshal.AllocHGlobal(
                Marshal.SizeOf(p_theOverlapped));
            Marshal.StructureToPtr(p_theOverlapped, p_OverlappedPtr,true);

            if(p_theDevice.doWrite(p_bufPtr,p_BytesToTransfer,
                ref p_BytesTransferred,p_OverlappedPtr)==0){

                uint err = p_theDevice.getLastError();

                /* ERROR_IO_PENDING is what should pop up if the write actually is
                 * overlapping such that we should wait til later on to make
                 * sure the write occurs. */

                if(err == Utils.AsynchronousIO.Win32API.ERROR_IO_PENDING){
                    return;
                }
                cleanup();
                throw new CableException(
                    "StartIO: FT_W32_WriteFile failed. Error code: "
                    + err.ToString());

            }

            /* This must be a synchronous write so it's done already. */
            cleanup();
            p_Complete = true;
            IOEnd = DateTime.Now.Ticks;
        }

        public override void WaitForIO(){

            /* We don't need to wait because the write was synchronous. */
            if(this.p_Complete){
                return;
            }
            uint result = p_theDevice.getOverlappedResult(p_OverlappedPtr,
                ref p_BytesTransferred);

            // Here a result of zero means failure, so result is nonzero on success and zero in the
            // error text.
            if(result != 0){
                p_Complete = true;
                IOEnd = DateTime.Now.Ticks;
            }
            else{
                /* failed */
                cleanup();
                throw new CableException(
                    "WaitForIO: FT_W32_GetOverlappedResult failed. "
                    + "Error code: "+ result.ToString());
            }
            cleanup();
        }

        /* Clean up when the write is finished, either releasing memory to the
         * system */ 
        private void cleanup(){
            Marshal.FreeHGlobal(p_bufPtr);
            Marshal.FreeHGlobal(p_OverlappedPtr);
        }

        internal FTDIOverlappedWrite(FTDIDevice theDevice,
            byte[] data,uint BaudRate):base(data,BaudRate){

            p_theDevice = theDevice;
        }
    }
}
