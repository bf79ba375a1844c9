using System;
using System.Runtime.InteropServices;
using WinAPI;

namespace FTDI{
    /* Object-Oriented version of the COMSTAT that resides in unmanaged
     * memory. */
    internal sealed class FTCOMSTAT{

        /* pFTCOMSTAT is the way to give the address of the allocated
         * unmanaged COMSTAT For use in things like COMM.DLL calls. */
        private COMSTAT theCOMSTAT;
        private IntPtr p_pFTCOMSTAT;
        /// <summary>
        /// Native calls write status through this pointer. Call load() afterwards, or the
        /// properties return old values.
        /// </summary>
        internal IntPtr pFTCOMSTAT{ get{return p_pFTCOMSTAT;} }

        /* fCtsHold is true if transmission is waiting in the CTS signal */
        internal bool fCtsHold{
            get{
                if(theCOMSTAT.fCtsHold == 0){
                    return false;
                }
                else{
                    return true;
                }
            }
        }

        /* fDsrHold is true if transmission is waiting for the DSR signal */
        internal bool fDsrHold{
            get{
                if(theCOMSTAT.fDsrHold == 0){
                    return false;
                }
                else{
                    return true;
                }
            }
        }

        /* fRlsdHold is true if trans is waiting for the RLSD signal */
        internal bool fRlsdHold{
            get{
                if(theCOMSTAT.fRlsdHold == 0){
                    return false;
                }
                else{
                    return true;
                }
            }
        }

        /* fXoffHold is true if trans is waiting because the XOFF char
         * is received */
        internal bool fXoffHold{
            get{
                if(theCOMSTAT.fXoffHold == 0){
                    return false;
                }
                else{
                    return true;
                }
            }
        }

        /* fXofSent is true if transmission waits because the XOFF char 
         * is transmitted. */
        internal bool fXoffSent{
            get{
                if(theCOMSTAT.fXoffSent == 0){
                    return false;
                }
                else{
                    return true;
                }
            }
        }
        
        /* Essentially ignore this, it says true if the EOF char is received */
        internal bool fEof{
            get{
                if(theCOMSTAT.fEof == 0){
                    return false;
                }
                else{
                    return true;
                }
            }
        }

        /* If true, then a char has been placed in the transmit queue and
         * followed by an immediate char. */ 
        internal bool fTxim{
            get{
                if(theCOMSTAT.fTxim == 0){
                    return false;
                }
                else{
                    return true;
                }
            }
        }

        /* Number of bytes received except those in the event queue */
        internal uint cbInQue{
            get{ return theCOMSTAT.cbInQue; }
        }

        /* Number of bytes in the driver output queue */
        internal uint cbOutQue{
            get{ return theCOMSTAT.cbOutQue; }
        }

        /* Constructor used when object is created in normal .NET way */
        internal FTCOMSTAT(){
            theCOMSTAT = new COMSTAT();
            // The block is allocated but not initialised. Values read before a native call fills
            // it and load() runs are undefined.
            p_pFTCOMSTAT =
                Marshal.AllocHGlobal(Marshal.SizeOf(theCOMSTAT));
        }

        /* Constructor used when GetCommStat is called */
        internal FTCOMSTAT(IntPtr fromPointer){
            theCOMSTAT = new COMSTAT();
            p_pFTCOMSTAT = fromPointer;

            load();
        }

        /* Load is used to read updated values from the windows representation
         * stored as an object in unmanaged memory with p_pCOMSTAT as the
         * address */
        internal void load(){
            Marshal.PtrToStructure( p_pFTCOMSTAT, theCOMSTAT);
        }

        /* Destructor handles removing the allocated unmanaged memory. */ 
        ~FTCOMSTAT(){
            Marshal.FreeHGlobal(p_pFTCOMSTAT);
        }
    }

}
