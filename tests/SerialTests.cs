using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using CableInterface.Serial;
using Xunit;

namespace HardwareTool.Tests
{
    /// <summary>
    /// The bit-bang serial engine (007) and the serial window's file source and destination.
    /// </summary>
    public class SerialTests
    {
        #region helpers

        private class ArraySource : global::Serial.Source
        {
            private bit[] data;
            public ArraySource(bit[] data) { this.data = data; }
            public bit[] getBits() { return (bit[])data.Clone(); }
            public void open() { }
            public void close() { }
            public void setBitFirst(global::Serial.bitfirst val) { }
        }

        private class ListDestination : global::Serial.Destination
        {
            public List<bit> Bits = new List<bit>();
            public void putBits(bit[] data) { lock (Bits) Bits.AddRange(data); }
            public void open() { }
            public void close() { }
            public void setBitFirst(global::Serial.bitfirst val) { }
        }

        /// <summary>
        /// Keeps the time of the last bit drawn on each line.
        /// </summary>
        private class LastTimeGraph : Graph
        {
            public long[] Last = new long[5];
            public void refresh(line theLine, int length) { }
            public void refresh(line theLine, outputPair[] pattern) { lock (Last) Last[(int)theLine] = pattern[pattern.Length - 1].time; }
            public void extendTo(long time) { }
            public void enable() { }
            public void disable() { }
            public void shutDown() { }
        }

        private static bit[] Bits(string s)
        {
            bit[] ret = new bit[s.Length];
            for (int i = 0; i < s.Length; i++)
                ret[i] = (s[i] == '1') ? bit.one : (s[i] == '0') ? bit.zero : bit.error;
            return ret;
        }

        private static string Text(IEnumerable<bit> bits)
        {
            string s = "";
            foreach (bit b in bits)
                s += (b == bit.one) ? '1' : (b == bit.zero) ? '0' : 'E';
            return s;
        }

        private static void SetFile(Control c, string path, string format, int wordSize)
        {
            ((TextBox)c.Controls.Find("textFileName", true)[0]).Text = path;
            ((ComboBox)c.Controls.Find("comboFileMode", true)[0]).SelectedItem = format;
            ((NumericUpDown)c.Controls.Find("numericBitSize", true)[0]).Value = wordSize;
        }

        #endregion

        [Theory]
        [InlineData("Raw", 8, "10100101" + "00000000" + "11111111")]
        [InlineData("Bin", 5, "10011" + "00001" + "11111")]
        [InlineData("Hex", 10, "1111111111" + "0000101010" + "1000000001")]
        [InlineData("Dec", 13, "1111111111111" + "0000000000000" + "1001000110100")]
        public void FileDestinationWritesWhatFileSourceReadsBack(string format, int wordSize, string bits)
        {
            string path = Path.GetTempFileName();
            try
            {
                GUI.guiFileDestination dst = new GUI.guiFileDestination();
                SetFile(dst, path, format, wordSize);
                dst.open();
                dst.putBits(Bits(bits));
                dst.close();

                GUI.guiFileSource src = new GUI.guiFileSource();
                SetFile(src, path, format, wordSize);
                src.open();
                bit[] read = src.getBits();
                src.close();

                Assert.Equal(bits, Text(read));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void FileDestinationMarksTheWordBeforeAnErrorAndKeepsItsWordSize()
        {
            string path = Path.GetTempFileName();
            try
            {
                GUI.guiFileDestination dst = new GUI.guiFileDestination();
                GUI.guiFileSource src = new GUI.guiFileSource();
                foreach (Control c in new Control[] { dst, src })
                {
                    SetFile(c, path, "Bin", 5);
                    ((ComboBox)c.Controls.Find("comboFileMode", true)[0]).SelectedItem = "Hex";
                    Assert.Equal(5m, ((NumericUpDown)c.Controls.Find("numericBitSize", true)[0]).Value);
                }
                SetFile(dst, path, "Bin", 4);
                dst.open();
                dst.putBits(Bits("1010E0101"));
                dst.close();
                Assert.Equal("! 1010 0101", File.ReadAllText(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// A USRT frame is a 0 start bit, the data bits, the parity bit if any and a 1 stop bit.
        /// Reading checks parity always and the stop bit when frame checking is on, and puts an
        /// error marker after the data of a bad frame.
        /// </summary>
        [Fact]
        public void UsrtFramesCarryParityAndStopBitsAndAreCheckedOnRead()
        {
            global::Serial.Queue q = new global::Serial.Queue(new GraphConnector(), line.ext);
            new global::Serial.Preprocessing(new ArraySource(Bits("1011001001101010")), q, 1, 0,
                global::Serial.serialMode.SPI, 8, global::Serial.parity.Even, global::Serial.action.none);
            Assert.Equal("0" + "10110010" + "0" + "1" + "0" + "01101010" + "0" + "1", Text(q.fetch(100)));

            q = new global::Serial.Queue(new GraphConnector(), line.ext);
            new global::Serial.Preprocessing(new ArraySource(Bits("1011")), q, 1, 0,
                global::Serial.serialMode.SPI, 4, global::Serial.parity.Odd, global::Serial.action.none);
            Assert.Equal("0" + "1011" + "0" + "1", Text(q.fetch(100)));

            string good = "0" + "10110010" + "0" + "1";
            string badParity = "0" + "10110010" + "1" + "1";
            string badStop = "0" + "10110010" + "0" + "0";
            Assert.Equal("10110010", Read(good, true, -1));
            Assert.Equal("10110010E", Read(badParity, true, -1));
            Assert.Equal("10110010E", Read(badStop, true, -1));
            Assert.Equal("10110010", Read(badStop, false, -1));
            // A finite read counts data bits only: the start, parity and stop bits of the first
            // frame do not cut off the second one, and nothing past the count is delivered.
            Assert.Equal("1011001010110010", Read("111" + good + "1" + good + good, true, 16));
        }

        /// <summary>
        /// A read scheduled while the input is disabled waits for enable, and a purge while
        /// disabled (as reset does) is not undone by enable.
        /// </summary>
        [Fact]
        public void ReadScheduledOrPurgedWhileDisabledTakesEffectAtEnable()
        {
            InputConnector ic = new InputConnector();
            ListDestination dst = new ListDestination();
            global::Serial.Postprocessing pp = new global::Serial.Postprocessing(dst, ic, new GraphConnector(), CableInterface.Serial.line.di);
            pp.disable();
            pp.schedule(4);
            ic.putBits(Bits("1010"));
            pp.enable();
            ic.putBits(Bits("110011"));
            Assert.Equal("1100", Text(dst.Bits));

            pp.schedule(4);
            pp.disable();
            pp.purge();
            pp.enable();
            ic.putBits(Bits("1111"));
            Assert.Equal("1100", Text(dst.Bits));
        }

        /// <summary>
        /// Data out is wired back to data in on every simulated cable. A value sent MOSI-MISO (data
        /// out on the rising clock edge, read on the falling one) comes back on DI as the same
        /// value. USRT frames with even parity (both lines on the rising edge, data out idling
        /// high) come back as their data bits without error markers.
        /// </summary>
        [Fact]
        public void ValuesSentThroughEachCableSerialInterfaceComeBack()
        {
            CableInterface.Cable.CableManager[] managers = {
                new FTDI.FTDICableManager(), new Teltarex.TeltarexCableManager() };
            foreach (CableInterface.Cable.CableManager manager in managers)
            {
                manager.Init();
                try
                {
                    CableInterface.Cable.Cable[] cables = manager.GetConnectedCables();
                    Assert.NotEmpty(cables);
                    global::Serial.Serial serial = new global::Serial.Serial(cables[0].getSerialInterface(), new GraphConnector());
                    try
                    {
                        serial.setFreq(0, 100, 100);
                        SelectConfig(serial, edge.rising, edge.falling);
                        Assert.Equal(manager + " 1011001001101010", manager + " " + SendAndRead(serial, global::Serial.serialMode.DODI, "1011001001101010", 16, 16));

                        SelectConfig(serial, edge.rising, edge.rising);
                        serial.sendBit(line.ext, bit.one);
                        SendAndRead(serial, global::Serial.serialMode.DODI, "", 2, 2);
                        Assert.Equal(manager + " 1011001001101010", manager + " " + SendAndRead(serial, global::Serial.serialMode.SPI, "1011001001101010", 16, 24));
                    }
                    finally
                    {
                        serial.shutDown();
                    }
                }
                finally
                {
                    manager.ShutDown();
                }
            }
        }

        /// <summary>
        /// The asynchronous clock runs at eight times the clock's rate at every clock frequency,
        /// so clock pulses end on both lines at about the same time (0.1 s for 20 cycles at 200 Hz).
        /// </summary>
        [Fact]
        public void AsyncClockKeepsStepWithClockAbove100Hz()
        {
            FTDI.FTDICableManager manager = new FTDI.FTDICableManager();
            manager.Init();
            try
            {
                LastTimeGraph graph = new LastTimeGraph();
                global::Serial.Serial serial = new global::Serial.Serial(manager.GetConnectedCables()[0].getSerialInterface(), graph);
                try
                {
                    serial.setFreq(0, 200, 200);
                    serial.pulseClk(20);
                    for (int i = 0; i < 100 && !(serial.queues[0].Empty && serial.queues[3].Empty); i++)
                        System.Threading.Thread.Sleep(100);
                    System.Threading.Thread.Sleep(300);
                    lock (graph.Last)
                        Assert.InRange(graph.Last[(int)line.asy] - graph.Last[(int)line.clk], -200000000L, 200000000L);
                }
                finally
                {
                    serial.shutDown();
                }
            }
            finally
            {
                manager.ShutDown();
            }
        }

        /// <summary>
        /// Picks the first configuration of the domain with the given data out and data in edges,
        /// as the serial window does.
        /// </summary>
        private static void SelectConfig(global::Serial.Serial serial, edge doEdge, edge diEdge)
        {
            SyncConfig[] configs = serial.getSpecifications().domains[0].configs;
            for (int i = 0; i < configs.Length; i++)
            {
                if (configs[i].lines[1] == doEdge && configs[i].lines[4] == diEdge)
                {
                    serial.setSyncConfig(i);
                    return;
                }
            }
            Assert.True(false, "no configuration with these edges");
        }

        private static string SendAndRead(global::Serial.Serial serial, global::Serial.serialMode mode, string data, int count, int clocks)
        {
            ListDestination dst = new ListDestination();
            serial.readDiBits(dst, mode, count, 8, true, global::Serial.parity.Even);
            serial.sendDo(new ArraySource(Bits(data)), mode, 1, 0, 8, global::Serial.parity.Even, global::Serial.action.none);
            serial.pulseClk(clocks);
            for (int i = 0; i < 100 && dst.Bits.Count < count; i++)
                System.Threading.Thread.Sleep(100);
            serial.stopReadTask();
            lock (dst.Bits) return Text(dst.Bits);
        }

        private static string Read(string line, bool frameCheck, int count)
        {
            InputConnector ic = new InputConnector();
            ListDestination dst = new ListDestination();
            global::Serial.Postprocessing pp = new global::Serial.Postprocessing(dst, ic, new GraphConnector(), CableInterface.Serial.line.di);
            pp.setProperties(global::Serial.serialMode.SPI, 8, frameCheck, global::Serial.parity.Even);
            if (count < 0)
                pp.scheduleInfinite();
            else
                pp.schedule(count);
            ic.putBits(Bits(line));
            return Text(dst.Bits);
        }
    }
}
