/*
 * Checks the TAP controller tables four ways. Every default path between the sixteen states must
 * follow legal single-clock steps. Five clocks with TMS high must reach Test-Logic-Reset from any
 * state, and Run-Test/Idle must not jump straight to Shift-DR. The default paths must equal the
 * SVF routes listed in SvfPaths.
 */
using CableInterface.JTAG;
using Xunit;

namespace HardwareTool.Tests
{
    public class CableInterfaceTests
    {
        /// <summary>
        /// Short aliases keep the path tables below readable.
        /// </summary>
        private const TAPControllerState RESET = TAPControllerState.TestLogicReset;
        private const TAPControllerState IDLE = TAPControllerState.RunTestIdle;
        private const TAPControllerState DRSELECT = TAPControllerState.SelectDRScan;
        private const TAPControllerState DRCAPTURE = TAPControllerState.CaptureDR;
        private const TAPControllerState DRSHIFT = TAPControllerState.ShiftDR;
        private const TAPControllerState DREXIT1 = TAPControllerState.DRExit1;
        private const TAPControllerState DRPAUSE = TAPControllerState.DRPause;
        private const TAPControllerState DREXIT2 = TAPControllerState.DRExit2;
        private const TAPControllerState DRUPDATE = TAPControllerState.UpdateDR;
        private const TAPControllerState IRSELECT = TAPControllerState.SelectIRScan;
        private const TAPControllerState IRCAPTURE = TAPControllerState.CaptureIR;
        private const TAPControllerState IRSHIFT = TAPControllerState.ShiftIR;
        private const TAPControllerState IREXIT1 = TAPControllerState.IRExit1;
        private const TAPControllerState IRPAUSE = TAPControllerState.IRPause;
        private const TAPControllerState IREXIT2 = TAPControllerState.IRExit2;
        private const TAPControllerState IRUPDATE = TAPControllerState.UpdateIR;

        // State paths of the SVF specification (STATE command, SIR/SDR moves into and out of Shift).
        private static readonly TAPControllerState[][] SvfPaths = new TAPControllerState[][]
        {
            new[] { RESET, IDLE },
            new[] { RESET, IDLE, DRSELECT, DRCAPTURE, DREXIT1, DRPAUSE },
            new[] { RESET, IDLE, DRSELECT, IRSELECT, IRCAPTURE, IREXIT1, IRPAUSE },
            new[] { IDLE, DRSELECT, IRSELECT, RESET },
            new[] { IDLE, DRSELECT, DRCAPTURE, DREXIT1, DRPAUSE },
            new[] { IDLE, DRSELECT, IRSELECT, IRCAPTURE, IREXIT1, IRPAUSE },
            new[] { DRPAUSE, DREXIT2, DRUPDATE, DRSELECT, IRSELECT, RESET },
            new[] { DRPAUSE, DREXIT2, DRUPDATE, IDLE },
            new[] { DRPAUSE, DREXIT2, DRUPDATE, DRSELECT, IRSELECT, IRCAPTURE, IREXIT1, IRPAUSE },
            new[] { IRPAUSE, IREXIT2, IRUPDATE, DRSELECT, IRSELECT, RESET },
            new[] { IRPAUSE, IREXIT2, IRUPDATE, IDLE },
            new[] { IRPAUSE, IREXIT2, IRUPDATE, DRSELECT, DRCAPTURE, DREXIT1, DRPAUSE },
            new[] { RESET, IDLE, DRSELECT, DRCAPTURE, DRSHIFT },
            new[] { IDLE, DRSELECT, IRSELECT, IRCAPTURE, IRSHIFT },
            new[] { DRPAUSE, DREXIT2, DRSHIFT },
            new[] { DRPAUSE, DREXIT2, DRUPDATE, DRSELECT, IRSELECT, IRCAPTURE, IRSHIFT },
            new[] { IRPAUSE, IREXIT2, IRUPDATE, DRSELECT, DRCAPTURE, DRSHIFT },
            new[] { DREXIT1, DRUPDATE, IDLE },
            new[] { DREXIT1, DRUPDATE, DRSELECT, IRSELECT, RESET },
            new[] { IREXIT1, IRPAUSE },
            new[] { IREXIT1, IRUPDATE, DRSELECT, DRCAPTURE, DREXIT1, DRPAUSE },
        };

        [Fact]
        public void TapPathsReachTargetAndMatchSvfDefaults()
        {
            // Every path runs from its first to its last state, one legal clock per step.
            for (int from = 0; from < 16; ++from)
            {
                for (int to = 0; to < 16; ++to)
                {
                    // Casting the loop indexes to TAPControllerState assumes the states are
                    // numbered 0 to 15, and the int path is compared with those same numbers.
                    int[] path = TAPController.GetDefaultStatePath((TAPControllerState)from, (TAPControllerState)to);
                    Assert.Equal(from, path[0]);
                    Assert.Equal(to, path[path.Length - 1]);
                    for (int i = 1; i < path.Length; ++i)
                    {
                        // An entry of 0xFF marks a pair of states with no single-clock step; the
                        // reset walk below reads an entry of 1 as the TMS-high step.
                        Assert.NotEqual(0xFF, TAPController.GetStateMatrixElement(path[i - 1], path[i]));
                    }
                }
            }

            // Five clocks with TMS = 1 reset the TAP controller from any state.
            for (int from = 0; from < 16; ++from)
            {
                // Walks the matrix by hand: on each clock the next state is the first whose entry
                // is 1. From Shift-DR this goes Exit1-DR, Update-DR, Select-DR-Scan,
                // Select-IR-Scan, Test-Logic-Reset.
                int state = from;
                for (int clock = 0; clock < 5; ++clock)
                {
                    int next = 0;
                    // The search stops only at an entry equal to 1, so every state needs a
                    // TMS-high successor for the loop to end in range.
                    while (TAPController.GetStateMatrixElement(state, next) != 1)
                    {
                        ++next;
                    }
                    state = next;
                }
                Assert.Equal((int)RESET, state);
            }
            // Idle reaches Shift-DR only through Select-DR-Scan and Capture-DR, so the direct
            // entry must be 0xFF.
            Assert.Equal(0xFF, TAPController.GetStateMatrixElement((int)IDLE, (int)DRSHIFT));

            foreach (TAPControllerState[] svf in SvfPaths)
            {
                // Converts each SVF route to state numbers so it can be compared element by
                // element with the int array from GetDefaultStatePath.
                int[] expected = new int[svf.Length];
                for (int i = 0; i < svf.Length; ++i)
                {
                    expected[i] = (int)svf[i];
                }
                // Length and every intermediate state must match, so a path that is legal but
                // differs from the SVF route fails here.
                Assert.Equal(expected, TAPController.GetDefaultStatePath(svf[0], svf[svf.Length - 1]));
            }
        }
    }
}
