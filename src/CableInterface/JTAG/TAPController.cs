namespace CableInterface.JTAG
{
    /// <summary>
    /// The IEEE 1149.1 TAP controller state machine: the TMS value of a one-clock transition and
    /// the shortest state path between two states, which is the SVF default path.
    /// </summary>
    public static class TAPController
    {
        /// <summary>
        /// The next state of each state (indexed by its value) for TMS = 0 and TMS = 1.
        /// </summary>
        private static readonly TAPControllerState[,] nextState = new TAPControllerState[,]
        {
            { TAPControllerState.RunTestIdle, TAPControllerState.TestLogicReset },  // TestLogicReset
            { TAPControllerState.RunTestIdle, TAPControllerState.SelectDRScan },    // RunTestIdle
            { TAPControllerState.CaptureDR, TAPControllerState.SelectIRScan },      // SelectDRScan
            { TAPControllerState.ShiftDR, TAPControllerState.DRExit1 },             // CaptureDR
            { TAPControllerState.ShiftDR, TAPControllerState.DRExit1 },             // ShiftDR
            { TAPControllerState.DRPause, TAPControllerState.UpdateDR },            // DRExit1
            { TAPControllerState.DRPause, TAPControllerState.DRExit2 },             // DRPause
            { TAPControllerState.ShiftDR, TAPControllerState.UpdateDR },            // DRExit2
            { TAPControllerState.RunTestIdle, TAPControllerState.SelectDRScan },    // UpdateDR
            { TAPControllerState.CaptureIR, TAPControllerState.TestLogicReset },    // SelectIRScan
            { TAPControllerState.ShiftIR, TAPControllerState.IRExit1 },             // CaptureIR
            { TAPControllerState.ShiftIR, TAPControllerState.IRExit1 },             // ShiftIR
            { TAPControllerState.IRPause, TAPControllerState.UpdateIR },            // IRExit1
            { TAPControllerState.IRPause, TAPControllerState.IRExit2 },             // IRPause
            { TAPControllerState.ShiftIR, TAPControllerState.UpdateIR },            // IRExit2
            { TAPControllerState.RunTestIdle, TAPControllerState.SelectDRScan }     // UpdateIR
        };

        /// <summary>
        /// Gets the TMS value that moves the TAP controller from one state to another in one clock.
        /// </summary>
        /// <param name="from">The current state (0..15).</param>
        /// <param name="to">The next state (0..15).</param>
        /// <returns>0 or 1, or 0xFF if no single clock joins the two states.</returns>
        public static byte GetStateMatrixElement(int from, int to)
        {
            if (from < 0 || from > 15)
            {
                return 0xFF;
            }
            for (int tms = 0; tms < 2; ++tms)
            {
                if ((int)nextState[from, tms] == to)
                {
                    return (byte)tms;
                }
            }
            return 0xFF;
        }

        /// <summary>
        /// Gets the shortest state path from one state to another, found breadth first with TMS = 0
        /// tried before TMS = 1. Between stable states and into Shift-DR/Shift-IR it is the SVF
        /// default path, e.g. DRPause, DRExit2, UpdateDR, SelectDRScan, SelectIRScan, CaptureIR, ShiftIR.
        /// </summary>
        /// <param name="from">The first state.</param>
        /// <param name="to">The last state.</param>
        /// <returns>The states of the path as ints, from the first to the last, one clock apart.</returns>
        public static int[] GetDefaultStatePath(TAPControllerState from, TAPControllerState to)
        {
            int[] previous = new int[16];
            for (int i = 0; i < 16; ++i)
            {
                previous[i] = -1;
            }
            int[] queue = new int[16];
            int head = 0;
            int tail = 0;
            queue[tail++] = (int)from;
            previous[(int)from] = (int)from;
            while (head < tail && previous[(int)to] < 0)
            {
                int state = queue[head++];
                for (int tms = 0; tms < 2; ++tms)
                {
                    int next = (int)nextState[state, tms];
                    if (previous[next] < 0)
                    {
                        previous[next] = state;
                        queue[tail++] = next;
                    }
                }
            }

            int length = 1;
            for (int state = (int)to; state != (int)from; state = previous[state])
            {
                ++length;
            }
            int[] path = new int[length];
            int index = length - 1;
            for (int state = (int)to; index >= 0; state = previous[state])
            {
                path[index--] = state;
            }
            return path;
        }
    }
}
