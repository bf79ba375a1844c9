/*
 * Links a follower line to the edges of another line. Construction locks the follower, so an
 * OutputLine skips runTo; edges then triggers it at the matching edge times, and destroy unlocks
 * it.
 */
using CableInterface.Serial;

namespace Serial
{
    internal class Synchronization
    {
        private Line theLine;
        private edge theEdge;
        internal Synchronization(Line theLine, edge theEdge)
        {
            this.theLine = theLine;
            this.theEdge = theEdge;
            this.theLine.lockLine();
        }
        internal void edges(triggerPair[] triggerpattern)
        {
            int numEdges = 0;
            // The first pass counts matches to size the times array; the second fills it in the
            // order the edges arrived.
            foreach (triggerPair pair in triggerpattern)
            {
                if (pair.data == theEdge)
                    numEdges++;
            }
            if (numEdges > 0)  // don't trigger if there were no edges
            {
                long[] times = new long[numEdges];
                int i = 0;
                foreach (triggerPair pair in triggerpattern)
                {
                    if (pair.data == theEdge)
                        times[i++] = pair.time;
                }
                theLine.trigger(times);
            }
        }
        internal void destroy()
        {
            theLine.unlockLine();
        }
    }
}
