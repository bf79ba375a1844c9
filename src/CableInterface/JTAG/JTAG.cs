using System;
using DeviceDatabase;

namespace CableInterface.JTAG
{
    #region Enums

    /// <summary>
    /// The 16 states of the IEEE 1149.1 TAP controller. The values follow the order of the SVF
    /// state keywords (RESET, IDLE, DRSELECT, ..., IRUPDATE), so 0..15 can be passed as an int.
    /// </summary>
    public enum TAPControllerState
    {
        TestLogicReset = 0,
        RunTestIdle = 1,
        SelectDRScan = 2,
        CaptureDR = 3,
        ShiftDR = 4,
        DRExit1 = 5,
        DRPause = 6,
        DRExit2 = 7,
        UpdateDR = 8,
        SelectIRScan = 9,
        CaptureIR = 10,
        ShiftIR = 11,
        IRExit1 = 12,
        IRPause = 13,
        IRExit2 = 14,
        UpdateIR = 15
    }

    /// <summary>
    /// What a scan does with TDO: ReadWrite reads the captured bits back into the TDO buffer,
    /// Verify compares them with the expected TDO under the mask.
    /// </summary>
    public enum TDOMode
    {
        ReadWrite = 0,
        Verify = 1
    }

    /// <summary>
    /// Which part of a data register scan a ScanDR call makes.
    /// </summary>
    public enum ScanDRMode
    {
        /// <summary>A complete scan (header, data, trailer): moves into Shift-DR before and to the DR end state after.</summary>
        Header = 0,
        /// <summary>The first segment (header and data): moves into Shift-DR before and stays there.</summary>
        DataRegister = 1,
        /// <summary>A middle segment (data only): starts and stays in Shift-DR.</summary>
        ExitHeaderNoDataRegisterTrailerNoSubsequentDataRegister = 2,
        /// <summary>The last segment (data and trailer): starts in Shift-DR and moves to the DR end state after.</summary>
        DataRegisterTrailer = 3
    }

    #endregion

    /// <summary>
    /// Thrown when a JTAG operation fails.
    /// </summary>
    public class JTAGException : ApplicationException
    {
        public JTAGException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// A JTAG chain behind a cable.
    /// </summary>
    public interface IJTAG
    {
        #region Properties

        bool DetectJTAGChain { get; set; }
        bool StateTransitionBeforeShift { get; set; }
        bool StateTransitionAfterShift { get; set; }
        bool InstructionLengthCheck { get; set; }
        bool StableStateCheck { get; set; }
        TDOMode TDOMode { get; set; }
        double TCKFrequency { get; set; }
        TAPControllerState IREndState { get; set; }
        TAPControllerState DREndState { get; set; }

        /// <summary>
        /// Timeout in milliseconds, -1 for infinite.
        /// </summary>
        int TimeOut { get; set; }
        int DeviceCount { get; }
        int SelectedDevice { get; set; }
        JTAGDeviceData this[int i] { get; }

        #endregion

        #region Methods

        void Open();
        void Close();
        void ScanIR(byte[] tdi, int tdiOffset, byte[] tdo, int tdoOffset, byte[] mask, int maskOffset, byte[] smask, int smaskOffset, int bitSize);
        void ScanDR(byte[] tdi, int tdiOffset, byte[] tdo, int tdoOffset, byte[] mask, int maskOffset, byte[] smask, int smaskOffset, int bitSize, ScanDRMode mode);
        void SetHDR(byte[] tdi, byte[] tdo, byte[] mask, byte[] smask, int bitSize);
        void SetHIR(byte[] tdi, byte[] tdo, byte[] mask, byte[] smask, int bitSize);
        void SetTDR(byte[] tdi, byte[] tdo, byte[] mask, byte[] smask, int bitSize);
        void SetTIR(byte[] tdi, byte[] tdo, byte[] mask, byte[] smask, int bitSize);
        void SetTAPControllerState(int[] statePath);

        /// <param name="state">the state to go to, 0..15 as TAPControllerState</param>
        void SetTAPControllerState(int state);
        void ResetTAPController();
        void RunTest(TAPControllerState runState, long clkCount, TAPControllerState endState);
        double SetDefaultTCKFrequency();
        void ShutDown();

        #endregion
    }
}
