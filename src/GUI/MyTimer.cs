/*
 * Measures elapsed time with the Windows high-resolution performance counter: Start records a
 * counter reading, and each GetElapsedTime call compares a fresh reading with it without resetting
 * it.
 */
using System.Runtime.InteropServices;

namespace GUI
{
    public class MyTimer
    {
        private long freq;
        private long p_time1;
        private long p_time2;

        [DllImport("kernel32", SetLastError = true)]
        static extern int QueryPerformanceFrequency(ref long lpFrequency);

        [DllImport("kernel32", SetLastError = true)]
        static extern int QueryPerformanceCounter(ref long lpPerformanceCount);

        public MyTimer()
        {
            // The counter rate, in ticks per second, is read once here, and a zero return makes
            // construction fail.
            if (QueryPerformanceFrequency(ref freq) == 0)
            {
                throw new MyTimerException("Use of performance counter not supported.");
            }
        }

        public void Start()
        {
            QueryPerformanceCounter(ref p_time1);
        }

        public long GetElapsedTime_ms()
        {
            QueryPerformanceCounter(ref p_time2);

            long time = p_time2 - p_time1;
            if (time < 0) // overflow, let's set it positive
                time = ~time;

            // Ticks divided by the rate give seconds: with a rate of 10,000,000 and 25,000 ticks,
            // this returns 2, because the 2.5 ms is truncated.
            return (long)((double)time / (double)freq * 1000.0);
        }

        public long GetElapsedTime_us()
        {
            QueryPerformanceCounter(ref p_time2);

            long time = p_time2 - p_time1;
            if (time < 0) // overflow, let's set it positive
                time = ~time;

            return (long)((double)time / (double)freq * 1000000.0);
        }
    }
}
