using System;

namespace CableInterface.Serial
{
    #region Enums

    /// <summary>
    /// A single bit on a line. error marks a bit that could not be received correctly.
    /// </summary>
    public enum bit : byte
    {
        zero = 0,
        one = 1,
        error = 2
    }

    /// <summary>
    /// An extended bit for the output queues: low and high are plain bits, Noop repeats the last
    /// bit, Invert toggles it. A clock entry toggles the line, so clk equals Invert.
    /// </summary>
    public enum ebit : byte
    {
        low = 0,
        high = 1,
        Noop = 2,
        Invert = 3,
        clk = Invert
    }

    /// <summary>
    /// The edge on which a line is synchronized. continuous (0) means no synchronization; both
    /// marks the clock source line of a SyncConfig.
    /// </summary>
    public enum edge
    {
        continuous = 0,
        rising = 1,
        falling = 2,
        both = 3
    }

    /// <summary>
    /// The serial lines. The values of clk, ext, rst and asy are the queue and output connector
    /// indexes; di is the data input.
    /// </summary>
    public enum line
    {
        clk = 0,
        ext = 1,
        rst = 2,
        asy = 3,
        di = 4
    }

    /// <summary>
    /// SERIAL: the interface is a SerialCable. BITBANG: it is a BitBangDevice.
    /// </summary>
    public enum SerialInterfaceType
    {
        SERIAL,
        BITBANG
    }

    #endregion

    #region Delegates and exceptions

    public delegate void errorProcDelegate(Exception ex);

    /// <summary>
    /// Thrown when a cable fails to carry out a serial request.
    /// </summary>
    public class CableException : ApplicationException
    {
        public CableException(string message) : base(message)
        {
        }
    }

    #endregion

    #region Interfaces

    /// <summary>
    /// Any interface a cable hands out for serial use.
    /// </summary>
    public interface SerialInterface
    {
        SerialInterfaceType getSerialInterfaceType();
    }

    /// <summary>
    /// A cable that times the serial lines itself.
    /// </summary>
    public interface SerialCable
    {
        event errorProcDelegate Error;
        Specifications getSpecifications();
        void setFreq(int domain, int clkfreq, int asyncfreq);
        void setSyncConfig(int config);
        FreqStatus getFreq();
        int getSyncConfig();
        void reset();
        void start();
        void close();
        OutputConnector[] getOutputConnectors();
        InputConnector[] getInputConnectors();
        GraphConnector getGraphConnector();
    }

    /// <summary>
    /// Draws the lines' waveforms.
    /// </summary>
    public interface Graph
    {
        /// <param name="length">the queue length, -1 for an infinite pattern</param>
        void refresh(line theLine, int length);
        void refresh(line theLine, outputPair[] pattern);
        void extendTo(long time);
        void enable();
        void disable();
        void shutDown();
    }

    /// <summary>
    /// A source of output bits.
    /// </summary>
    public interface OutputBitstream
    {
        /// <summary>
        /// May return fewer than num bits.
        /// </summary>
        bit[] fetch(int num);

        /// <summary>
        /// -1 while an infinite pattern is active.
        /// </summary>
        int getLength();
    }

    /// <summary>
    /// A sink for input bits.
    /// </summary>
    public interface InputBitstream
    {
        void putBits(bit[] data);
    }

    #endregion

    #region Data classes

    /// <summary>
    /// A bit and the time (in 1e-9 s) at which it is put on a line.
    /// </summary>
    public struct outputPair
    {
        public long time;
        public bit data;

        public outputPair(long time, bit data)
        {
            this.time = time;
            this.data = data;
        }
    }

    /// <summary>
    /// The bit masks of the lines on the device's port.
    /// </summary>
    public class LineMask
    {
        public byte CLK;
        public byte DO;
        public byte RST;
        public byte DI;

        public LineMask(byte CLK, byte DO, byte RST, byte DI)
        {
            this.CLK = CLK;
            this.DO = DO;
            this.RST = RST;
            this.DI = DI;
        }
    }

    /// <summary>
    /// The edge of each line (indexed like line) in one synchronization configuration.
    /// </summary>
    public class SyncConfig
    {
        public edge[] lines;
    }

    /// <summary>
    /// A frequency range (Hz) and the sync configurations allowed in it.
    /// </summary>
    public class FreqDomain
    {
        public int low;
        public int high;
        public string name;
        public SyncConfig[] configs;

        public override string ToString()
        {
            return name;
        }
    }

    /// <summary>
    /// The frequency domains a cable supports.
    /// </summary>
    public class Specifications
    {
        public FreqDomain[] domains;
    }

    /// <summary>
    /// The current frequency domain index and the clock and asynchronous frequencies.
    /// </summary>
    public class FreqStatus
    {
        public int domain;
        public int clkfreq;
        public int asyncfreq;

        public FreqStatus(int domain, int clkfreq, int asyncfreq)
        {
            this.domain = domain;
            this.clkfreq = clkfreq;
            this.asyncfreq = asyncfreq;
        }
    }

    #endregion
}
