/*
 * Runs the FTDI cable code against a simulated two-channel device. Discovery must pair the
 * channels into one cable, and a bit-bang read longer than the data returned must fail. JTAG Open
 * must detect the two-device chain and play a small SVF. Custom headers and a reopen must still
 * read the IDCODE, and errors from chain detection and SVF verification must reach the caller.
 */
using System;
using System.IO;
using CableInterface.Cable;
using CableInterface.JTAG;
using CableInterface.Serial;
using CableInterface.Serial.BitBang;
using DeviceDatabase;
using FTDI;
using SVF;
using Xunit;

namespace HardwareTool.Tests
{
    /// <summary>
    /// The FTDI cable against the simulated FT2232 (stubs/libFTD2XX.so, serials FTSIM001A/B) and
    /// the chain of stubs/jtagchain.conf: XC3S200 (IR 6, IDCODE 0x01414093) at TDI, then XCF02S
    /// (IR 8, IDCODE 0x05045093) at TDO.
    /// </summary>
    public class FtdiTests
    {
        /// <summary>
        /// SVF with a {0} slot for the expected TDO. It loads 09 into the first device's six-bit
        /// IR, shifts 32 DR bits, compares them with {0} under mask 0FFFFFFF, then idles 100
        /// clocks.
        /// </summary>
        private const string IdcodeSvf =
            "! IDCODE of the first device\n" +
            "ENDIR IDLE;\nENDDR IDLE;\nSTATE RESET;\nSTATE IDLE;\n" +
            "SIR 6 TDI (09);\n" +
            "SDR 32 TDI (00000000) TDO ({0}) MASK (0FFFFFFF);\n" +
            "RUNTEST 100 TCK;\n";

        /// <summary>
        /// Builds a database of the chain devices, each with mask 0x0FFFFFFF. Without the PROM, the
        /// chain holds a device the database cannot match. The path only names the database; these
        /// tests never save it.
        /// </summary>
        private static JTAGDeviceDatabase Database(bool withProm)
        {
            JTAGDeviceDatabase db = new JTAGDeviceDatabase(Path.Combine(Path.GetTempPath(), "FtdiTests-none.dat"));
            Add(db, "XC3S200", 6, 0x01414093);
            if (withProm)
            {
                Add(db, "XCF02S", 8, 0x05045093);
            }
            return db;
        }

        private static void Add(JTAGDeviceDatabase db, string name, int irLength, uint idCode)
        {
            JTAGDeviceData data = new JTAGDeviceData(db);
            data.DeviceName = name;
            data.InstructionRegisterLength = irLength;
            data.DeviceIDCode = idCode;
            data.DeviceIDMask = 0x0FFFFFFF;
            db.AddDeviceData(data);
        }

        /// <summary>
        /// Init then GetConnectedCables must report exactly one cable, formed from the simulated
        /// channels A and B together.
        /// </summary>
        private static FTDICable FindCable()
        {
            FTDICableManager manager = new FTDICableManager();
            manager.Init();
            Cable[] cables = manager.GetConnectedCables();
            Assert.Single(cables);
            return (FTDICable)cables[0];
        }

        private static SVFFile LoadSvf(string expectedIdcode)
        {
            // The file name carries the expected IDCODE, so the two SVF variants use separate
            // files.
            string path = Path.Combine(Path.GetTempPath(), "FtdiTests-" + expectedIdcode + ".svf");
            File.WriteAllText(path, string.Format(IdcodeSvf, expectedIdcode));
            SVFFile svf = new SVFFile();
            svf.Load(path);
            return svf;
        }

        [Fact]
        public void ManagerPairsChannelsAAndBIntoOneCable()
        {
            FTDICable cable = FindCable();
            // The channel letter of FTSIM001A/B is gone from the serial, and the expected
            // description keeps its trailing space.
            Assert.Equal("FTSIM001", cable.getSerialNumber());
            Assert.Equal("Simulated FT2232 ", cable.getDescription());
            // A rescan finds the cable again by its stripped serial and description.
            Assert.Same(cable, FindCable());
        }

        [Fact]
        public void BitBangReadOfMoreBytesThanArriveFails()
        {
            FTDICable cable = FindCable();
            BitBangDevice device = (BitBangDevice)cable.getSerialInterface();
            try
            {
                OverlappedWrite write = device.write(new byte[2], 0);
                write.StartIO();
                write.WaitForIO();
                // Two bytes come back for the two written; the read of four times out short.
                OverlappedRead read = device.read(4);
                // StartIO and WaitForIO both sit inside the lambda, so an exception from either
                // one satisfies the assertion.
                Assert.Throws<CableException>(() => { read.StartIO(); read.WaitForIO(); });
            }
            finally
            {
                // Closes the bit-bang device even when an assertion fails.
                device.close();
            }
        }

        [Fact]
        public void JtagDetectsChainAndPlaysSvf()
        {
            FTDICable cable = FindCable();
            IJTAG jtag = cable.getJtagInterface(Database(true));
            // Taking the JTAG interface marks the JTAG mode Running; the last assertion checks it
            // returns to Available after ShutDown.
            Assert.Equal(CableModeStatus.Running, cable.getCableStatus()[(int)Mode.JTAG]);
            try
            {
                jtag.TDOMode = TDOMode.Verify;
                jtag.Open();
                // Open scans the chain and names each device from the database by IDCODE, with
                // index 0 the device nearest TDI.
                Assert.Equal(2, jtag.DeviceCount);
                Assert.Equal("XC3S200", jtag[0].DeviceName);
                Assert.Equal("XCF02S", jtag[1].DeviceName);
                // With TDOMode.Verify the SDR TDO is compared. 01414093 is the XC3S200's IDCODE,
                // so playback completes without throwing.
                LoadSvf("01414093").Process(jtag);
            }
            finally
            {
                jtag.Close();
                // Close ends the session and ShutDown releases the JTAG mode; both run even if an
                // assertion fails.
                jtag.ShutDown();
            }
            Assert.Equal(CableModeStatus.Available, cable.getCableStatus()[(int)Mode.JTAG]);
        }

        /// <summary>
        /// IDCODE of the first device read back: ScanIR selects it (the PROM in BYPASS), ScanDR
        /// reads it back with no MASK.
        /// </summary>
        private static uint ReadIdcode(IJTAG jtag)
        {
            jtag.ScanIR(new byte[] { 0x09 }, 0, null, 0, null, 0, null, 0, 6);
            byte[] tdo = new byte[4];
            jtag.ScanDR(new byte[4], 0, tdo, 0, null, 0, null, 0, 32, ScanDRMode.Header);
            // Masking with 0x0FFFFFFF drops the four version bits, as the database masks do;
            // BitConverter reads the bytes in machine order.
            return BitConverter.ToUInt32(tdo, 0) & 0x0FFFFFFF;
        }

        [Fact]
        public void JtagReadsBackWithCustomHeaderWithoutTdoAndAfterReopen()
        {
            FTDICable cable = FindCable();
            IJTAG jtag = cable.getJtagInterface(Database(true));
            try
            {
                jtag.Open();
                // The PROM's bypass bit as a custom DR header with no TDO; the IR framing as built.
                jtag.SetHIR(new byte[] { 0xFF }, null, null, null, 8);
                jtag.SetTIR(null, null, null, null, 0);
                jtag.SetHDR(new byte[1], null, null, null, 1);
                jtag.SetTDR(null, null, null, null, 0);
                ((FTDI_JTAG)jtag).UseCustomHeadersAndTrailers = true;
                // With the custom framing in place, the read must still return the XC3S200 IDCODE.
                Assert.Equal(0x01414093u, ReadIdcode(jtag));
                jtag.Close();
                // A second Open after Close must read the same IDCODE.
                jtag.Open();
                Assert.Equal(0x01414093u, ReadIdcode(jtag));
            }
            finally
            {
                jtag.Close();
                jtag.ShutDown();
            }
        }

        [Fact]
        public void JtagErrorsReachTheCaller()
        {
            FTDICable cable = FindCable();
            IJTAG jtag = cable.getJtagInterface(Database(false));
            try
            {
                // The mode is taken until ShutDown.
                Assert.Throws<ApplicationException>(() => cable.getJtagInterface(Database(true)));
                // Without XCF02S in the database, the chain holds an IDCODE with no match and Open
                // throws with this message.
                JTAGException unknown = Assert.Throws<JTAGException>(() => jtag.Open());
                Assert.Equal("Unknown device found in the JTAG chain.", unknown.Message);
            }
            finally
            {
                // Only ShutDown here, since Open failed; it frees the mode for the second
                // getJtagInterface call below.
                jtag.ShutDown();
            }

            jtag = cable.getJtagInterface(Database(true));
            try
            {
                jtag.TDOMode = TDOMode.Verify;
                jtag.Open();
                // 01414094 differs in the lowest bit, inside the mask, so verification fails and
                // the SVF layer carries the JTAGException as its InnerException.
                SVFException mismatch = Assert.Throws<SVFException>(() => LoadSvf("01414094").Process(jtag));
                Assert.IsType<JTAGException>(mismatch.InnerException);
                Assert.Equal("Verify error.", mismatch.InnerException.Message);
            }
            finally
            {
                jtag.Close();
                // Releases the mode after the second session, even when an assertion above fails.
                jtag.ShutDown();
            }
        }
    }
}
