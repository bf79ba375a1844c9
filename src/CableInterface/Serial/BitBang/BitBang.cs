namespace CableInterface.Serial.BitBang
{
    /// <summary>
    /// A device whose port pins are written and sampled at a baud rate; the serial timing is done
    /// in software.
    /// </summary>
    public interface BitBangDevice
    {
        LineMask getLineMask();
        processedOutputData processOutputTiming(qualifiedOutputPattern[] outputpatterns, long startTime, long endTime);
        outputPair[][] processInputTiming(byte[] data, qualifiedInputPattern[] inputpatterns, long startTime, long endTime);
        OverlappedWrite write(byte[] data, uint BaudRate);
        OverlappedRead read(int BytesToRead);
        void close();
    }

    /// <summary>
    /// An asynchronous transfer: StartIO starts it, WaitForIO blocks until it is done.
    /// </summary>
    public abstract class OverlappedIO
    {
        protected bool p_Started;
        protected bool p_Complete;
        protected long IOStart;
        protected long IOEnd;
        protected byte[] p_buf;
        protected uint p_BytesToTransfer;
        protected uint p_BytesTransferred;

        public abstract void StartIO();
        public abstract void WaitForIO();
    }

    /// <summary>
    /// An asynchronous write of data at a baud rate (0 keeps the current rate).
    /// </summary>
    public abstract class OverlappedWrite : OverlappedIO
    {
        protected uint p_BaudRate;

        protected OverlappedWrite(byte[] data, uint BaudRate)
        {
            p_buf = data;
            p_BytesToTransfer = (uint)data.Length;
            p_BaudRate = BaudRate;
        }
    }

    /// <summary>
    /// An asynchronous read into a buffer of bytesToRead bytes.
    /// </summary>
    public abstract class OverlappedRead : OverlappedIO
    {
        protected OverlappedRead(int bytesToRead)
        {
            p_buf = new byte[bytesToRead];
            p_BytesToTransfer = (uint)bytesToRead;
        }

        /// <summary>
        /// The data read, or null until the read has completed.
        /// </summary>
        public abstract byte[] getData();
    }

    /// <summary>
    /// The port bytes to write, the baud rate to write them at and the timing error (in 1e-9 s).
    /// </summary>
    public class processedOutputData
    {
        public byte[] data;
        public int baudRate;
        public long error;

        public processedOutputData(byte[] data, int baudRate, long error)
        {
            this.data = data;
            this.baudRate = baudRate;
            this.error = error;
        }
    }

    /// <summary>
    /// An output pattern and the port bit mask of its line.
    /// </summary>
    public class qualifiedOutputPattern
    {
        public outputPair[] pattern;
        public int mask;

        public qualifiedOutputPattern(outputPair[] pattern, int mask)
        {
            this.pattern = pattern;
            this.mask = mask;
        }
    }

    /// <summary>
    /// The sample times of an input line and the port bit mask of that line.
    /// </summary>
    public class qualifiedInputPattern
    {
        public long[] pattern;
        public int mask;

        public qualifiedInputPattern(long[] pattern, int mask)
        {
            this.pattern = pattern;
            this.mask = mask;
        }
    }
}
