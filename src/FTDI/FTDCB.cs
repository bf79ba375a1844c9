using System;
using System.Runtime.InteropServices;
using WinAPI;

namespace FTDI {
    /* This is a more or less .NET version of a windows Device Control
     * Block as described in MSDN. */
    internal sealed class FTDCB {
        /* pFTDCB gives you a way to get at the MSDN style DCB as
         * allocated in the normal way by Marshal.AllocHGlobal */ 
        private DCB theDCB;
        /// <summary>
        /// This unmanaged copy is what native calls read. Each setter below calls store() so the
        /// copy always matches theDCB.
        /// </summary>
        private IntPtr p_pFTDCB;
        internal IntPtr pFTDCB{ get{return p_pFTDCB;} }

        /* Baudrate must lie between 184 and 3000000; other values are
         * ignored. */ 
        internal uint BaudRate{
            get{
                return theDCB.BaudRate;
            }
            set{
                // A value out of range is dropped with no error, but store() still runs. So with
                // 100 the baud rate stays as it was.
                if(value >= 184 && value <= 3000000){
                    theDCB.BaudRate = value;
                }
                store();
            }
        }

        /* fParity is false for no parity check and true to enable parity
         * checking in a port. */
        internal bool fParity{
            get{
                if(theDCB.fParity==0){
                    return false;
                }
                else{
                    return true;
                }
            }
            set{
                if(value){
                    theDCB.fParity = 1;
                }
                else{
                    theDCB.fParity = 0;
                }
                store();
            }
        }

        /* fOutxCtsFlow is false when the CTS line is not to be monitored
         * as part of the flow control and true if it is monitored for
         * flow control */ 
        internal bool fOutxCtsFlow
        {
            get{
                if(theDCB.fOutxCtsFlow==0){
                    return false;
                }
                else{
                    return true;
                }
            }
            set{
                if(value){
                    theDCB.fOutxCtsFlow = 1;
                }
                else{
                    theDCB.fOutxCtsFlow = 0;
                }
                store();
            }
        }

        /* fOutxDsrFlow is false when the DSR line is not to be monitored
         * as part of the flow control and true if it is monitored for
         * flow control */
        internal bool fOutxDsrFlow{
            get{
                if(theDCB.fOutxDsrFlow==0){
                    return false;
                }
                else{
                    return true;
                }
            }
            set{
                if(value){
                    theDCB.fOutxDsrFlow = 1;
                }
                else{
                    theDCB.fOutxDsrFlow = 0;
                }
                store();
            }
        }

        /* fDtrControl flow control states; see the W32_DTRFlow enum
         * in WinAPI; DTR_CONTROL_DISABLE, DTR_CONTROL_ENABLE
         * or DTR_CONTROL_HANDSHAKE */
        internal W32_DTRFlow fDtrControl{
            get{
                return (W32_DTRFlow)theDCB.fDtrControl;
            }
            set{
                theDCB.fDtrControl = (uint)value;
                store();
            }
        }

        /* fDsrSensitivity is false if the driver ignores the state of 
         * the DSR modem status line, and true if it does not receive bytes
         * when the DSR modem input line is low. */
        internal bool fDsrSensitivity{
            get{
                if(theDCB.fDsrSensitivity==0){
                    return false;
                }
                else{
                    return true;
                }
            }
            set{
                if(value){
                    theDCB.fDsrSensitivity = 1;
                }
                else{
                    theDCB.fDsrSensitivity = 0;
                }
                store();
            }
        }

        /* fTXContinueOnXoff inicates the behavior of the drive if the input
         * buffer is full and the driver has transmitted XoffChar to stop
         * reception of bytes. If set then the driver sends Xoff
         * character even if the input buffer is full. The driver must
         * function as if fInX is set since fTXContinueOnXoff is applicable
         * only when inbound flow control is enables. 
         * If false, the driver sends the XoffChar, and then the driver
         * waits to receive the Xon charaacter before continuing operation.*/
        internal bool fTXContinueOnXoff{
            get{
                if(theDCB.fTXContinueOnXoff==0){
                    return false;
                }
                else{
                    return true;
                }
            }
            set{
                if(value){
                    theDCB.fTXContinueOnXoff = 1;
                }
                else{
                    theDCB.fTXContinueOnXoff = 0;
                }
                store();
            }
        }

        /* fOutX sets Xon/Xoff flow control is enabled during transmission
         * if true, a received XoffChar causes the driver to stop
         * sending bytes and a received XonChar causes the driver to
         * resume sending bytes.
         * if false, Xon/Xoff flow control is disabled during transmission */
        internal bool fOutX{
            get{
                if(theDCB.fOutX==0){
                    return false;
                }
                else{
                    return true;
                }
            }
            set{
                // fInX and fOutX are always set together. Setting either one also turns the other
                // on or off.
                if(value){
                    // Since must be set for fOutX and fInX
                    theDCB.fInX = 1;
                    theDCB.fOutX = 1;
                }
                else{
                    theDCB.fInX = 0;
                    theDCB.fOutX = 0;
                }
                store();
            }
        }

        /* fInX sets Xon/Xoff flow control is enabled during reception
         * if true, the XoffChar character is sent when the input buffer
         * comes within XoffLim byte of being full, and the XonChar
         * is sent when the input buffer comes within XonLim bytes of
         * being empty.
         *if false, Xon/Xoff flow control is disabled during reception */
        internal bool fInX{
            get{
                if(theDCB.fInX==0){
                    return false;
                }
                else{
                    return true;
                }
            }
            // This mirrors fOutX. Turning off reception flow control also turns off transmission
            // flow control.
            set{
                if(value){
                    // Since must be set for fOutX and fInX
                    theDCB.fInX = 1;
                    theDCB.fOutX = 1;
                }
                else{
                    theDCB.fInX = 0;
                    theDCB.fOutX = 0;
                }
                store();
            }
        }

        /* fErrorChar enabled byte replacement. Characters received with
         * parity errors are replaced with ErrorChar if true, the
         * replacement occurs.
         * False otherwise. */
        internal bool fErrorChar{
            get{
                if(theDCB.fErrorChar==0){
                    return false;
                }
                else{
                    return true;
                }
            }
            set{
                if(value){
                    theDCB.fErrorChar = 1;
                }
                else{
                    theDCB.fErrorChar = 0;
                }
                store();
            }
        }

        /* fRtsControl is the flow control for the RTS line, Can take on the
         * values RTS_CONTROL_DISABLE, RTS_CONTROL_ENABLE,
         * RTS_CONTROL_HANDSHAKE, or RTS_CONTROL_TOGGLE. See
         * the W32_RTSFlow enum in WinAPI */
        internal W32_RTSFlow fRtsControl{
            get{
                return (W32_RTSFlow)theDCB.fRtsControl;
            }
            set{
                theDCB.fRtsControl = (uint)value;
                store();
            }
        }

        /* If fAbortOnError is true, the driver terminates all read and write
         * operations with an error status if an error occurs. The driver
         * will not accept any further communications operations until the
         * application has acknowledged the error by calling the
         * ClearCommError function. */
        internal bool fAbortOnError{
            get{
                if(theDCB.fAbortOnError==0){
                    return false;
                }
                else{
                    return true;
                }
            }
            set{
                if(value){
                    theDCB.fAbortOnError = 1;
                }
                else{
                    theDCB.fAbortOnError = 0;
                }
                store();
            }
        }

        /* XonLim Minimum number of bytes in use allowed in the input
         * buffer before the XonChar character is sent to the other
         * device. */
        internal ushort XonLim{
            get{
                return theDCB.XonLim;
            }
            set{
                theDCB.XonLim = value;
                store();
            }
        }

        /* XoffLim Used like XonLim but XoffChar is sent to other devices
         * to stop sending bytes. */
        internal ushort XoffLim{
            get{
                return theDCB.XoffLim;
            }
            set{
                theDCB.XoffLim = value;
                store();
            }
        }

        /* You guess Between 5 and 8, inclusive. */
        internal byte ByteSize{
            get{
                return theDCB.ByteSize;
            }
            set{
                // A byte size outside 5 to 8 is ignored and the old value is kept.
                if(value>=5 && value <= 8){
                    theDCB.ByteSize = value;
                }
                store();
            }
        }

        /* Parity Can take the values EVENPARITY, MARKPARITY, NOPARITY, ODDPARITY,
         * SPACEPARITY. See the W32_Parity enum in WinAPI */
        internal W32_Parity Parity{
            get{
                return (W32_Parity)theDCB.Parity;
            }
            set{
                theDCB.Parity = (byte)value;
                store();
            }
        }

        /* StopBits Can take the values ONESTOPBIT, ONE5STOPBITS or TWOSTOPBITS/
         * See the W32_StopBits enum in WinAPI */
        internal byte StopBits{
            get{
                return theDCB.StopBits;
            }
            set{
                // Only 0, 1 and 2 are accepted. Any other value leaves StopBits as it was.
                if(value <=2){
                    theDCB.StopBits = value;
                }
                store();
            }
        }

        /* XonChar Used as both transmit and receive and control character */
        internal char XonChar{
            get{
                return theDCB.XonChar;
            }
            set{
                theDCB.XonChar = value;
                store();
            }
        }

        /* XoffChar same as XonChar above. */
        internal char XoffChar{
            get{
                return theDCB.XoffChar;
            }
            set{
                theDCB.XoffChar = value;
                store();
            }
        }

        /* ErrorChar Used to replace bytes received with a parity error. Only
         * used when fErrorChar is true. */
        internal char ErrorChar{
            get{
                return theDCB.ErrorChar;
            }
            set{
                theDCB.ErrorChar = value;
                store();
            }
        }

        /* EvtChar character used to signal an event. */ 
        internal char EvtChar{
            get{
                return theDCB.EvtChar;
            }
            set{
                theDCB.EvtChar = value;
                store();
            }
        }

        /* Constructor for when an object is created in the normal .NET
         * way. */
        internal FTDCB(){
            theDCB = new DCB();

            /* Maximum baud rate accepted by BaudRate. */ 
            theDCB.BaudRate = 3000000;
            theDCB.XonLim = 0;
            theDCB.XoffLim =0;
            theDCB.ByteSize = 8;
            theDCB.Parity = 0;
            theDCB.StopBits =0;
            theDCB.XonChar = (char)0;
            theDCB.XoffChar =(char)0;
            theDCB.ErrorChar= (char)0;
            theDCB.EofChar= (char)0;
            theDCB.EvtChar= (char)0;           

            /* Allocate memory for an MSDN style DCB and free it when the
             * object is destroyed. */
            p_pFTDCB = Marshal.AllocHGlobal(Marshal.SizeOf(theDCB));
            store();
        }

        /* The constructor to use when getting a DCB from outside,
         * E.g. fromPointer = result of GetCommState */
        internal FTDCB(IntPtr fromPointer){
            theDCB = new DCB();
            p_pFTDCB = fromPointer;
            this.load();
        }

        /* store places the values in the .NET representation of the
         * MSDN DCB in the block of unmanaged memory allocated for it.
         * This would be the method to call to send the settings to
         * the DCB. */
        private void store(){
            // The last argument is false because the block may hold data that is not a valid
            // structure. The DCB holds no references to release in any case.
            Marshal.StructureToPtr(theDCB,p_pFTDCB,false);
        }

        /* load is what should be called to load values from an MSDN
         * representation of a DCB into an object-oriented variant */  
        internal void load(){
            // Call load() after a native call writes the block. The properties read only the
            // managed copy.
            Marshal.PtrToStructure(p_pFTDCB, theDCB);
        }

        ~FTDCB(){
            Marshal.FreeHGlobal(p_pFTDCB);
        }

    }

}
