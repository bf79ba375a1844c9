namespace CableInterface.Serial
{
    /// <summary>
    /// Hands the bits of the connected output bitstream to the cable. Without one it gives none.
    /// </summary>
    public class OutputConnector : OutputBitstream
    {
        private OutputBitstream theBitstream;

        public void connectOutputBitstream(OutputBitstream bitstream)
        {
            theBitstream = bitstream;
        }

        public bit[] fetch(int num)
        {
            if (theBitstream == null)
                return new bit[0];
            return theBitstream.fetch(num);
        }

        public int getLength()
        {
            if (theBitstream == null)
                return 0;
            return theBitstream.getLength();
        }
    }

    /// <summary>
    /// Hands the bits the cable receives to the connected input bitstream. Without one they are dropped.
    /// </summary>
    public class InputConnector : InputBitstream
    {
        private InputBitstream theBitstream;

        public void connectInputBitstream(InputBitstream bitstream)
        {
            theBitstream = bitstream;
        }

        public void putBits(bit[] data)
        {
            if (theBitstream != null)
                theBitstream.putBits(data);
        }
    }

    /// <summary>
    /// Forwards the cable's drawing calls to the connected graph. Without one they are dropped.
    /// </summary>
    public class GraphConnector : Graph
    {
        private Graph theGraph;

        public void connectGraph(Graph graph)
        {
            theGraph = graph;
        }

        public void refresh(line theLine, int length)
        {
            if (theGraph != null)
                theGraph.refresh(theLine, length);
        }

        public void refresh(line theLine, outputPair[] pattern)
        {
            if (theGraph != null)
                theGraph.refresh(theLine, pattern);
        }

        public void extendTo(long time)
        {
            if (theGraph != null)
                theGraph.extendTo(time);
        }

        public void enable()
        {
            if (theGraph != null)
                theGraph.enable();
        }

        public void disable()
        {
            if (theGraph != null)
                theGraph.disable();
        }

        public void shutDown()
        {
            if (theGraph != null)
                theGraph.shutDown();
        }
    }
}
