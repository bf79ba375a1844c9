/*
 * Drives one connected Teltarex cable through each of its interfaces: control clock and reset, the
 * mode status it shares with UxRT, JTAG chain detection and scans, bit-level serial transfers, and
 * power measurement. Each test gets its cable from a fresh manager through FindCable, which fails
 * unless exactly one cable is found. The JTAG test builds a throwaway device database holding the
 * two chain parts so the chain can be identified. The shared-mode, JTAG, serial and power tests
 * release what they hold in finally blocks, so later tests can claim the same modes again.
 */
using System;
using System.IO;
using System.Threading;
using CableInterface.Cable;
using CableInterface.Control;
using CableInterface.JTAG;
using CableInterface.Power;
using CableInterface.Serial;
using CableInterface.UxRT;
using DeviceDatabase;
using Teltarex;
using Xunit;

namespace HardwareTool.Tests
{
    /// <summary>
    /// The Teltarex cable on the ZalteFen driver stand-in (stubs/zaltefen.c), whose JTAG chain is
    /// stubs/jtagchain.conf: XC3S200 (IR 6, IDCODE 0x01414093) at TDI, XCF02S (IR 8, 0x05045093) at TDO.
    /// </summary>
    public class TeltarexTests
    {
        /// <summary>
        /// Init runs before GetConnectedCables; Assert.Single fails the test when zero cables or
        /// more than one cable are found.
        /// </summary>
        private static Cable FindCable()
        {
            TeltarexCableManager manager = new TeltarexCableManager();
            manager.Init();
            Cable[] cables = manager.GetConnectedCables();
            Assert.Single(cables);
            return cables[0];
        }

        private static JTAGDeviceDatabase ChainDatabase()
        {
            // A new GUID gives every database its own path under the temp directory, so separate
            // calls never share a file.
            JTAGDeviceDatabase db = new JTAGDeviceDatabase(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dat"));
            uint[] codes = new uint[] { 0x01414093, 0x05045093 };
            int[] irLengths = new int[] { 6, 8 };

            // Index i pairs each IDCODE with its IR length: 6 bits for 0x01414093 and 8 bits for
            // 0x05045093.
            for (int i = 0; i < codes.Length; i++)
            {
                JTAGDeviceData data = new JTAGDeviceData(db);
                data.DeviceIDCode = codes[i];
                data.InstructionRegisterLength = irLengths[i];
                db.AddDeviceData(data);
            }
            return db;
        }

        [Fact]
        public void ManagerFindsCableWithNameFromProduct()
        {
            Cable cable = FindCable();

            Assert.Equal("AVR Development Cable", cable.getDescription());
            Assert.Equal("SIM00001", cable.getSerialNumber());
            // The status array is indexed by casting a Mode value to int.
            Assert.Equal(CableModeStatus.Available, cable.getCableStatus()[(int)Mode.JTAG]);
        }

        [Fact]
        public void ControlRoundTripsThroughCable()
        {
            ControlInterface control = FindCable().getControlInterface();
            int changes = 0;
            // The anonymous delegate only counts events; the test later requires at least five of
            // them.
            control.ControlChanged += delegate { changes++; };

            control.SetCLK(CLKState.ON);
            control.SetRST(RSTState.ON);
            Assert.Equal(CLKState.ON, control.GetCLK());
            Assert.Equal(RSTState.ON, control.GetRST());

            // 16 MHz / prescaler / (TOP + 1) / 2, TOP truncated, clamped to 0.2 Hz .. 8 MHz.
            control.SetCLKFreq(7000);
            // With prescaler 1, TOP = 16e6 / 2 / 7000 - 1 = 1141.86, which truncates to 1141, so
            // the clock is 8e6 / 1142, about 7005.25 Hz. The check uses 6 decimal places.
            Assert.Equal(16e6 / 2 / 1142, control.GetCLKFreq(), 6);
            control.SetCLKFreq(3e6);
            // TOP = 8e6 / 3e6 - 1 = 1.67 truncates to 1, so 3 MHz comes out as 8e6 / 2 = 4 MHz.
            Assert.Equal(4e6, control.GetCLKFreq());
            control.SetCLKFreq(2e7);
            // 20 MHz is above the 8 MHz ceiling, so it is clamped to 8 MHz.
            Assert.Equal(8e6, control.GetCLKFreq());
            control.SetCLKFreq(0.01);
            // 0.01 Hz is below the 0.2 Hz floor. With prescaler 1024, 15625 / 39062 / 2 gives
            // about 0.2 Hz.
            Assert.Equal(16e6 / 1024 / 39062 / 2, control.GetCLKFreq(), 9);
            // Changing the frequency leaves the clock running.
            Assert.Equal(CLKState.ON, control.GetCLK());
            Assert.True(changes >= 5);

            control.SetCLK(CLKState.OFF);
            control.SetRST(RSTState.OFF);
            Assert.Equal(CLKState.OFF, control.GetCLK());
            Assert.Equal(RSTState.OFF, control.GetRST());
        }

        /// <summary>
        /// The running clock and the second USRT cable (UART) each hold SPI and the first USRT
        /// cable busy; releasing one leaves them busy while the other still runs.
        /// </summary>
        [Fact]
        public void ClockAndSecondUsrtCableKeepSharedModesBusy()
        {
            Cable cable = FindCable();
            ControlInterface control = cable.getControlInterface();
            UxRTInterface uxrt = cable.getUxRTInterface();
            // The array is read once and then checked after each step, so the asserts expect the
            // cable to update this same array in place.
            CableModeStatus[] status = cable.getCableStatus();
            try
            {
                // The clock runs while the UART is taken and released, and SPI and USRT_Cable1
                // stay Busy because the clock still holds them.
                control.SetCLK(CLKState.ON);
                uxrt.getUxRT(false);
                uxrt.releaseUxRT();
                Assert.Equal(CableModeStatus.Running, status[(int)Mode.Control]);
                Assert.Equal(CableModeStatus.Busy, status[(int)Mode.SPI]);
                Assert.Equal(CableModeStatus.Busy, status[(int)Mode.USRT_Cable1]);

                // The order is reversed here: the UART is taken, then the clock is stopped. The
                // UART alone keeps both modes Busy until it is released.
                uxrt.getUxRT(false);
                control.SetCLK(CLKState.OFF);
                Assert.Equal(CableModeStatus.Busy, status[(int)Mode.SPI]);
                Assert.Equal(CableModeStatus.Busy, status[(int)Mode.USRT_Cable1]);
                uxrt.releaseUxRT();
                Assert.Equal(CableModeStatus.Available, status[(int)Mode.SPI]);
            }
            finally
            {
                // This runs even if an assert fails, so Control is not left running for later
                // tests.
                control.SetCLK(CLKState.OFF);
            }
        }

        [Fact]
        public void JtagDetectsChainAndReadsIdcode()
        {
            Cable cable = FindCable();
            IJTAG jtag = cable.getJtagInterface(ChainDatabase());
            jtag.Open();
            try
            {
                Assert.Equal(2, jtag.DeviceCount);
                Assert.Equal(0x01414093u, jtag[0].DeviceIDCode);
                Assert.Equal(0x05045093u, jtag[1].DeviceIDCode);

                // XC3S200 is selected; the XCF02S is bypassed by the header.
                byte[] ir = new byte[1];
                byte[] id = new byte[4];
                // 0x09 is loaded into the XC3S200's 6-bit IR. IEEE 1149.1 requires the captured IR
                // to end in binary 01, which is why 0x01 is expected.
                jtag.ScanIR(new byte[] { 0x09 }, 0, ir, 0, null, 0, null, 0, 6);
                jtag.ScanDR(new byte[4], 0, id, 0, null, 0, null, 0, 32, ScanDRMode.Header);
                Assert.Equal(0x01, ir[0]);
                // BitConverter reads the four bytes in the machine's byte order; on little-endian
                // hosts byte 0 holds the lowest bits.
                Assert.Equal(0x01414093u, BitConverter.ToUInt32(id, 0));
                // Clocks 10000 cycles in Run-Test/Idle and ends in that same state.
                jtag.RunTest(TAPControllerState.RunTestIdle, 10000, TAPControllerState.RunTestIdle);

                jtag.TDOMode = TDOMode.Verify;
                // In Verify mode, id still holds the IDCODE just read, so this scan matches and
                // does not throw.
                jtag.ScanDR(new byte[4], 0, id, 0, new byte[] { 0xFF, 0xFF, 0xFF, 0xFF }, 0, null, 0, 32, ScanDRMode.Header);
                // Flipping one bit of byte 3 makes the next identical scan mismatch and throw
                // JTAGException.
                id[3] ^= 0x10;
                Assert.Throws<JTAGException>(delegate { jtag.ScanDR(new byte[4], 0, id, 0, new byte[] { 0xFF, 0xFF, 0xFF, 0xFF }, 0, null, 0, 32, ScanDRMode.Header); });
                // While this JTAG interface is open, asking the cable for another one throws.
                Assert.Throws<ApplicationException>(delegate { cable.getJtagInterface(ChainDatabase()); });

                // Reopening resets the TAP, and the next scan starts from Test-Logic-Reset.
                jtag.TDOMode = TDOMode.ReadWrite;
                jtag.Close();
                jtag.Open();
                // ir is cleared first, so the assert proves the new scan wrote to it.
                ir[0] = 0;
                jtag.ScanIR(new byte[] { 0x09 }, 0, ir, 0, null, 0, null, 0, 6);
                Assert.Equal(0x01, ir[0]);
            }
            finally
            {
                jtag.Close();
                jtag.ShutDown();
            }
            // After Close and ShutDown, the cable reports JTAG as Available again.
            Assert.Equal(CableModeStatus.Available, cable.getCableStatus()[(int)Mode.JTAG]);
        }

        /// <summary>
        /// putBits writes each bit as its int value, so a one followed by a zero appends "10". The
        /// lock serializes calls that may arrive from the read task.
        /// </summary>
        private class BitText : global::Serial.Destination
        {
            public string Text = "";
            public void putBits(bit[] data) { lock (this) foreach (bit b in data) Text += (int)b; }
            public void open() { }
            public void close() { }
            public void setBitFirst(global::Serial.bitfirst val) { }
        }

        /// <summary>
        /// DI follows DO on the stand-in. A DO bit sent with a single clock bit holds the line for
        /// the transfers after it, and an odd number of clock bits is sent without error.
        /// </summary>
        [Fact]
        public void SerialHoldsDoAfterSingleClockBitAndTakesOddClockCounts()
        {
            global::Serial.Serial serial = new global::Serial.Serial(FindCable().getSerialInterface(), new GraphConnector());
            Exception error = null;
            // Only the last reported exception is kept; the test later expects none.
            serial.Error += delegate(Exception ex) { error = ex; };
            try
            {
                serial.setFreq(0, 100, 100);
                serial.sendBit(line.ext, bit.one);
                serial.sendBit(line.clk, bit.zero);
                // The pause gives the queued line changes time to reach the cable before reading
                // starts.
                Thread.Sleep(300);
                BitText di = new BitText();
                serial.readDiBits(di, global::Serial.serialMode.DODI, 2, 8, true, global::Serial.parity.Even);
                serial.pulseClk(2);
                // Polls every 100 ms for up to 50 rounds, about 5 seconds, until two bits have
                // arrived.
                for (int i = 0; i < 50 && di.Text.Length < 2; i++)
                    Thread.Sleep(100);
                serial.stopReadTask();
                // Both sampled bits are one, because DI follows the line set high before the read.
                Assert.Equal("11", di.Text);

                serial.sendBit(line.clk, bit.one);
                serial.pulseClk(1);
                // Any error from the single-bit clock pulse is given 300 ms to be raised before
                // the check.
                Thread.Sleep(300);
                Assert.Null(error);
            }
            finally
            {
                serial.shutDown();
            }
        }

        [Fact]
        public void MeasurementsFollowPowerState()
        {
            Cable cable = FindCable();
            PowerInterface power = cable.getPowerInterface();
            MeasurementResult[] latest = null;
            // The handler stores the newest results and then signals, so each WaitOne consumes
            // exactly one measurement.
            AutoResetEvent measured = new AutoResetEvent(false);
            power.MeasurementDone += delegate(MeasurementResult[] results) { latest = results; measured.Set(); };
            power.EnableMeasurement();
            try
            {
                // While this power interface is held, a second request throws.
                Assert.Throws<ApplicationException>(delegate { cable.getPowerInterface(); });
                foreach (PowerLineState state in new PowerLineState[] { PowerLineState.On, PowerLineState.Off })
                {
                    power.SetPower(new PowerLineState[] { state });
                    measured.Reset();
                    // The second result after the change was measured after it.
                    Assert.True(measured.WaitOne(2000) && measured.WaitOne(2000));
                    // Every checked value must be nominal when the power is on and zero when it is
                    // off.
                    double scale = state == PowerLineState.On ? 1.0 : 0.0;

                    Assert.Equal("vccOut", latest[0].Name);
                    // Values are compared to one decimal place. latest[3] is not checked.
                    Assert.Equal(5.0 * scale, latest[0].Value, 1);
                    Assert.Equal(3.3 * scale, latest[1].Value, 1);
                    Assert.Equal(3.3 * scale, latest[2].Value, 1);
                    Assert.Equal(20.0 * scale, latest[4].Value, 1);
                    Assert.Equal(state, power.QueryPower()[0]);
                }
            }
            finally
            {
                // Measurement is stopped before the interface is closed.
                power.DisableMeasurement();
                power.ClosePowerInterface();
            }
        }
    }
}
