/*
 * Drives one simulated output line. Each time the line advances, it draws one bit per clock period
 * from a connected bitstream and records (time, bit) pairs for graphing and for getData. Changes
 * in level become rising or falling edges, which are passed to the linked Synchronization objects.
 * Those objects trigger the lines that are locked to this one, so a locked line skips runTo and
 * steps only at the edge times of the line it follows.
 */
using System.Collections;
using CableInterface.Serial;

namespace Serial
{
    internal class OutputLine:Line
    {
        private OutputBitstream theOutputBitstream;
        /// <summary>
        /// Synchronization links keyed by the linked line's hash code, so each linked line has at
        /// most one link here.
        /// </summary>
        private Hashtable synchronizationLinks;
        /// <summary>
        /// Recorded pairs that getData has not yet taken, in the order they were appended.
        /// </summary>
        private outputPair[] outputpattern;
        /// <summary>
        /// Last output level, kept across calls so an edge is still detected when the change falls
        /// between two batches.
        /// </summary>
        private bit currentValue;
        internal OutputLine(Graph graph, long startTime, line whichLine)
            : base(graph, startTime, whichLine)
        {
            synchronizationLinks = new Hashtable();
            currentValue = bit.zero;
            outputpattern = new outputPair[1];
            // Seeds the pattern with a low level at the start time, so the first getData also
            // reports the initial state.
            outputpattern[0] = new outputPair(startTime, bit.zero);
        }
        internal override void runTo(long time)
        {
            if (!locked) // only if not locked by StartSync
            {
                int numCycles = 0;
                long oldTimeLeft = timeLeft;
                // Elapsed time reaches the next cycle boundary. Example: period 10, timeLeft 3,
                // currentTime 100 and time 125 give 3 cycles at 103, 113 and 123, and timeLeft 8,
                // so the next cycle is at 133.
                if ((time - currentTime) >= timeLeft)
                {
                    numCycles = (int)((time - currentTime - timeLeft) / period + 1);
                    timeLeft = period - (time - currentTime - timeLeft) % period;
                }
                else
                {
                    timeLeft -= (time - currentTime);
                }
                long[] times = new long[numCycles];
                for (int i = 0; i < numCycles; i++)
                {
                    times[i] = (i * period) + currentTime + oldTimeLeft;
                }
                bit[] result = new bit[0];
                if (theOutputBitstream != null)
                {
                    result = theOutputBitstream.fetch(numCycles);
                }
                // Edges are stamped half a period after each bit time.
                processData(result, times, period / 2);
                
            }
            // Time advances even while locked, so the span spent locked is not replayed after
            // unlocking.
            currentTime = time;
        }

        internal override void trigger(long[] triggertimes)
        {
            if (!locked)
                return;     // ignore if not locked by this executing task
            // One bit is fetched per trigger time, and the line's time moves to the last trigger.
            currentTime = triggertimes[triggertimes.Length - 1];
            bit[] result = new bit[0];
            if (theOutputBitstream != null)
            {
                result = theOutputBitstream.fetch(triggertimes.Length);
            }
            processData(result, triggertimes, period / 2);
        }

        /// <summary>
        /// Sets the specified line to synchronize to the edge (must be clk or sync) on the current line
        /// </summary>
        /// <param name="theLine">line to synchronize, must be clk or sync</param>
        /// <param name="theEdge">edge to synchronize to, must be rising or falling</param>
        public void synchronizeLine(Line theLine, edge theEdge)
        {
            int hc = theLine.GetHashCode();
            // A continuous edge only removes any existing link; any other edge replaces it.
            // Destroying the old link first unlocks its line before the new Synchronization locks
            // it again.
            if (theEdge == edge.continuous)
            {
                if (synchronizationLinks.Contains(hc))
                {
                    ((Synchronization)synchronizationLinks[hc]).destroy();
                    synchronizationLinks.Remove(hc);
                }
                return;
            }
            else
            {
                if (synchronizationLinks.Contains(hc))
                {
                    ((Synchronization)synchronizationLinks[hc]).destroy();
                    synchronizationLinks.Remove(hc);
                }
                synchronizationLinks.Add(hc, new Synchronization(theLine, theEdge));
            }
        }

        /// <summary>
        /// Splits the pattern at endTime: pairs at or before it are removed and returned in their
        /// stored order, and the rest are kept. The first pass counts them so both arrays can be
        /// sized.
        /// </summary>
        internal outputPair[] getData(long endTime)
        {
            int j = 0;
            for (int i = 0; i < outputpattern.Length; i++)
            {
                if (outputpattern[i].time <= endTime)
                {
                    j++;
                }
            }
            outputPair[] firstPattern = new outputPair[j];
            outputPair[] secondPattern = new outputPair[(outputpattern.Length - j)];
            int x = 0;
            int y = 0;
            for (int i = 0; i < outputpattern.Length; i++)
            {
                if (outputpattern[i].time <= endTime)
                {
                    firstPattern[x] = outputpattern[i];
                    x++;
                }
                else
                {
                    secondPattern[y] = outputpattern[i];
                    y++;
                }
            }
            outputpattern = secondPattern;
            return firstPattern;
        }
        private outputPair[] append(outputPair[] in1, outputPair[] in2)
        {
            outputPair[] combine = new outputPair[in1.Length + in2.Length];
            for (int i = 0; i < in1.Length; i++)
            {
                combine[i] = in1[i];
            }
            for (int j = 0; j < in2.Length; j++)
            {
                combine[j + in1.Length] = in2[j];
            }
            return combine;
        }

        /// <summary>
        /// Each bit pairs with the time at the same index, so times must hold at least as many
        /// entries as the bitstream.
        /// </summary>
        private void processData(bit[] bitstream, long[] times, long tProp)
        {
            outputPair[] newData = new outputPair[0]; // used this bit stream later for graphing
            if (bitstream.Length > 0)
            {
                newData = new outputPair[bitstream.Length];
                System.Collections.Queue tempqueue = new System.Collections.Queue();
                for (int i = 0; i < bitstream.Length; i++)
                {
                    newData[i] = new outputPair(times[i], bitstream[i]);
                    // Example: with currentValue zero, bits 1, 1, 0 at times 103, 113, 123 and
                    // tProp 5, a rising edge is queued at 108 and a falling edge at 128.
                    if (newData[i].data != currentValue) // check for changes in the data
                    {
                        if (newData[i].data == bit.one) // new rising edge
                        {
                            tempqueue.Enqueue(new triggerPair(newData[i].time + tProp, edge.rising));
                        }
                        else // new falling edge
                        {
                            tempqueue.Enqueue(new triggerPair(newData[i].time + tProp, edge.falling));
                        }
                    }
                    currentValue = newData[i].data;
                }
                // do linked sync lines here
                triggerPair[] linkLinesData = new triggerPair[tempqueue.Count];
                // Edges keep the order of the bits that caused them when they reach each linked
                // line.
                tempqueue.CopyTo(linkLinesData, 0);
                foreach(DictionaryEntry de in synchronizationLinks)
                {
                    ((Synchronization)de.Value).edges(linkLinesData);
                }
                // end do linked sync lines
                theGraph.refresh(whichLine, newData);
            }
            outputpattern = append(outputpattern, newData);
        }

        /// <summary>
        /// Connects an object supporting the OutputBitstream interface in order to send data on this output line.
        /// </summary>
        /// <param name="theOutputBitstream">An instance of an object implementing the "OutputBitstream" interface</param>
        public void connectOutputBitstream(OutputBitstream theOutputBitstream)
        {
            this.theOutputBitstream = theOutputBitstream;
        }

        /// <summary>
        /// Nulls out the OutputBitstream that this line is outputting.
        /// </summary>
        public void disconnectOutputBitstream()
        {
            theOutputBitstream = null;
        }
    }
}
