/*
 * Plays SVF text through the SVF player against a recording JTAG interface and checks both the
 * calls the player makes and the errors it reports. RecordingJTAG logs each call as a line of text
 * and checks TDO bits against fixed captured values, so a file can be verified without a cable.
 * Play writes the text to a temp file, subscribes to progress, loads and processes it, and deletes
 * the file even when processing throws. One test compares the whole call log for a file using most
 * commands, and the other checks that a failing command's message ends with its line.
 */
using System;
using System.Collections.Generic;
using System.IO;

using CableInterface.JTAG;
using DeviceDatabase;
using SVF;
using Xunit;

namespace HardwareTool.Tests
{
    /// <summary>
    /// Test helper: an IJTAG that records the calls it gets. Its one device captures 0001 in the
    /// instruction register and 0x10001013 in every data register, and a scan with TDO throws
    /// JTAGException on a mismatch, as the cables do in Verify mode.
    /// </summary>
    internal class RecordingJTAG : IJTAG
    {
        /// <summary>
        /// Calls are appended in order, so a test can compare the whole sequence at once.
        /// </summary>
        public List<string> Log = new List<string>();
        private double frequency;

        public bool DetectJTAGChain { get; set; }
        public bool StateTransitionBeforeShift { get; set; }
        public bool StateTransitionAfterShift { get; set; }
        public bool InstructionLengthCheck { get; set; }
        public bool StableStateCheck { get; set; }
        public TDOMode TDOMode { get; set; }
        /// <summary>
        /// Setting the frequency is logged, but SetDefaultTCKFrequency changes the field without
        /// logging.
        /// </summary>
        public double TCKFrequency { get { return frequency; } set { frequency = value; Log.Add("FREQUENCY " + value); } }
        public TAPControllerState IREndState { get; set; }
        public TAPControllerState DREndState { get; set; }
        public int TimeOut { get; set; }
        public int DeviceCount { get { return 1; } }
        public int SelectedDevice { get; set; }
        /// <summary>
        /// One device is reported, and the indexer returns null for any index.
        /// </summary>
        public JTAGDeviceData this[int i] { get { return null; } }

        public void Open() { }
        public void Close() { }
        public void ShutDown() { }
        public void ResetTAPController() { Log.Add("RESET"); }
        public double SetDefaultTCKFrequency() { frequency = 1e6; return frequency; }
        /// <summary>
        /// The single-state overload logs the enum name and the path overload logs raw numbers, as
        /// in STATE DRPause versus STATE 0,1.
        /// </summary>
        public void SetTAPControllerState(int state) { Log.Add("STATE " + (TAPControllerState)state); }
        public void SetTAPControllerState(int[] statePath) { Log.Add("STATE " + string.Join(",", statePath)); }
        public void RunTest(TAPControllerState runState, long clkCount, TAPControllerState endState) { Log.Add("RUNTEST " + runState + " " + clkCount + " " + endState); }
        public void SetHDR(byte[] tdi, byte[] tdo, byte[] mask, byte[] smask, int bitSize) { Log.Add("HDR " + bitSize); }
        public void SetHIR(byte[] tdi, byte[] tdo, byte[] mask, byte[] smask, int bitSize) { Log.Add("HIR " + bitSize); }
        /// <summary>
        /// Only TIR and TDR log their TDI bytes. HIR and HDR log just the length.
        /// </summary>
        public void SetTDR(byte[] tdi, byte[] tdo, byte[] mask, byte[] smask, int bitSize) { Log.Add("TDR " + bitSize + " " + Hex(tdi)); }
        public void SetTIR(byte[] tdi, byte[] tdo, byte[] mask, byte[] smask, int bitSize) { Log.Add("TIR " + bitSize + " " + Hex(tdi)); }

        public void ScanIR(byte[] tdi, int tdiOffset, byte[] tdo, int tdoOffset, byte[] mask, int maskOffset, byte[] smask, int smaskOffset, int bitSize)
        {
            // The captured IR is the one byte 0x01, so a 4-bit scan reads back 0001. The offsets
            // are ignored.
            Scan("SIR", new byte[] { 0x01 }, tdi, tdo, mask, bitSize);
        }

        public void ScanDR(byte[] tdi, int tdiOffset, byte[] tdo, int tdoOffset, byte[] mask, int maskOffset, byte[] smask, int smaskOffset, int bitSize, ScanDRMode mode)
        {
            // BitConverter lays 0x10001013 out in machine byte order, lowest byte first on
            // little-endian machines. That matches the order in which the player's TDO bytes are
            // logged, 13-10-00-10.
            Scan("SDR", BitConverter.GetBytes(0x10001013u), tdi, tdo, mask, bitSize);
        }

        private void Scan(string name, byte[] captured, byte[] tdi, byte[] tdo, byte[] mask, int bitSize)
        {
            // Both end states are logged on each scan, so the test sees which ENDIR and ENDDR
            // values were in force.
            Log.Add(name + " " + bitSize + " " + Hex(tdi) + " " + Hex(tdo) + " " + Hex(mask) + " " + DREndState + " " + IREndState);

            // Bit i is bit i%8 of byte i/8, least significant first; for example, bit 9 is 0x02 of
            // byte 1. Captured bytes past the array read as 0, and nothing is checked when TDO is
            // null.
            for (int i = 0; tdo != null && i < bitSize; i++)
            {
                int bit = 1 << (i % 8);
                int got = (i / 8 < captured.Length) ? captured[i / 8] & bit : 0;

                // Only bits set in the mask are compared, so the mask must be non-null whenever
                // tdo is.
                if ((mask[i / 8] & bit) != 0 && got != (tdo[i / 8] & bit))
                {
                    throw new JTAGException("Verify error.");
                }
            }
        }

        private static string Hex(byte[] data)
        {
            return (data == null) ? "-" : BitConverter.ToString(data);
        }
    }

    public class SvfTests
    {
        private static void Play(string text, RecordingJTAG jtag, List<int> progress)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, text);

            try
            {
                SVFFile svf = new SVFFile();
                // Every reported percent is collected, so a test can check the last one.
                svf.ProgressChanged += new SVFProgressEventDelegate(delegate(object sender, SVFProgressEventArgs e) { progress.Add(e.Percent); });
                svf.Load(path);
                svf.Process(jtag);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ProcessPlaysEveryCommandThroughTheCable()
        {
            string text =
                "! a small SVF file\n" +
                "frequency 1E6 HZ;\n" +
                "TRST OFF;\r\n" +
                "ENDIR IDLE;\n" +
                "ENDDR DRPAUSE;\n" +
                "HIR 0;\n" +
                "HDR 0;\n" +
                "TIR 2 TDI (3);\n" +
                "TDR 1 TDI (1);\n" +
                "SIR 4 TDI (1) TDO (1) MASK (3);   // IDCODE\n" +
                "SDR 32 TDI (00000000)\n" +
                "    TDO (1000\n" +
                "    1013) MASK (0FFFFFFF);\n" +
                "RUNTEST IDLE 1.0E-3 SEC MAXIMUM 1 SEC ENDSTATE DRPAUSE;\n" +
                "RUNTEST 3000 TCK;\n" +
                "STATE RESET IDLE\n" +
                "    ;\n" +
                "STATE DRPAUSE;\n";
            RecordingJTAG jtag = new RecordingJTAG();
            List<int> progress = new List<int>();

            Play(text, jtag, progress);

            // Comment lines and CR LF endings are skipped, and the TDO value split across two
            // lines is joined. ENDIR IDLE and ENDDR DRPAUSE show up as the end states on each
            // scan. 1.0E-3 SEC at 1 MHz becomes 1000 clocks, and STATE RESET IDLE becomes the path
            // 0,1.
            Assert.Equal(new string[] {
                "RESET",
                "FREQUENCY 1000000",
                "HIR 0",
                "HDR 0",
                "TIR 2 03",
                "TDR 1 01",
                "SIR 4 01 01 03 DRPause RunTestIdle",
                "SDR 32 00-00-00-00 13-10-00-10 FF-FF-FF-0F DRPause RunTestIdle",
                "RUNTEST RunTestIdle 1000 DRPause",
                "RUNTEST RunTestIdle 3000 DRPause",
                "STATE 0,1",
                "STATE DRPause" }, jtag.Log);
            // Progress ends at 100 once the whole file has been processed.
            Assert.Equal(100, progress[progress.Count - 1]);
        }

        [Theory]
        [InlineData("SIR 4 TDI (1);\nSDR 32 TDI (00000000)\n TDO (10001012);\n", "line 3.")]   // TDO mismatch
        [InlineData("SIR 4 TDI (1);\n\nRUNTEST 10 TCK MAXIMUM 1 SEC;\n", "line 3.")]           // invalid keyword
        [InlineData("RUNTEST 3000000000 TCK;\n", "line 1.")]                                    // number above 2^31
        public void ProcessReportsTheLineOfABadCommand(string text, string line)
        {
            SVFException e = Assert.Throws<SVFException>(() => Play(text, new RecordingJTAG(), new List<int>()));
            Assert.EndsWith(line, e.Message);
        }
    }
}
