using System;
using System.Collections;
using CableInterface;
using CableInterface.Serial;
using CableInterface.Serial.BitBang;

namespace Serial
{
    public enum serialMode { DODI, SPI };
    public enum parity { None, Odd, Even }
    internal struct dataPack
    {
        internal long startTime;
        internal long endTime;
        internal long error;
        internal qualifiedOutputPattern[] qop;
        internal qualifiedInputPattern[] qip;
        internal OverlappedWrite ow;
        internal OverlappedRead or;
    }
    enum spiState { WAIT_START, READING, WAIT_PARITY, WAIT_STOP }
    /// <summary>
    /// Facade over the cable. Queue indexes follow the line enum values clk, ext, rst and asy, and
    /// the same order is used for the output connectors.
    /// </summary>
    public class Serial
    {
        public event errorProcDelegate Error;
        internal Queue[] queues;
        private SerialCable theCable;
        private Postprocessing diPostprocessing;
        private Graph theGraph;
        private Destination currentDestination;
        internal InputConnector diInputConnector;

        /// <summary>
        /// Releases the interface and finalizes the cable's operation
        /// </summary>
        public void shutDown()
        {
            theCable.close();
        }

        /// <summary>
        /// Creates a Serial instance using the provided SerialInterface
        /// </summary>
        /// <param name="si">The SerialInterface used to create the Serial Object</param>
        /// <param name="graph">the graph layer on which the Serial Object should draw</param>
        public Serial(SerialInterface si, Graph graph)
        {
            theGraph = graph;
            // Any other interface type leaves theCable null, and the next line then fails.
            if (si.getSerialInterfaceType() == SerialInterfaceType.SERIAL)
            {
                theCable = (SerialCable)si;
            }
            else if (si.getSerialInterfaceType() == SerialInterfaceType.BITBANG)
            {
                theCable = new SoftwareSerialCable((BitBangDevice)si);
            }
            theCable.Error += new errorProcDelegate(theCable_Error);
            queues = new Queue[4];
            queues[0] = new Queue(graph, line.clk);
            queues[1] = new Queue(graph, line.ext);
            queues[2] = new Queue(graph, line.rst);
            queues[3] = new Queue(graph, line.asy);
            OutputConnector[] ocs = theCable.getOutputConnectors();
            ocs[0].connectOutputBitstream(queues[0]);
            ocs[1].connectOutputBitstream(queues[1]);
            ocs[2].connectOutputBitstream(queues[2]);
            ocs[3].connectOutputBitstream(queues[3]);
            InputConnector[] ics = theCable.getInputConnectors();
            diInputConnector = ics[0]; // do
            GraphConnector gc = theCable.getGraphConnector();
            gc.connectGraph(theGraph);
            reset();
            theCable.start();
        }

        void theCable_Error(Exception ex)
        {
            if (Error != null)
            {
                Error(ex);
            }
        }

        /// <summary>
        /// Removes all scheduled data from the input or output queue specified
        /// </summary>
        /// <param name="theLine">the line on which to remove the queued data</param>
        public void clear(line theLine)
        {
            if (theLine == line.di)
            {
                if (diPostprocessing != null)
                {
                    diPostprocessing.purge();
                }
                return;
            }
            // The line value is used as the queue index, so it must be clk, ext, rst or asy.
            queues[(int)theLine].purge();
            if (theLine == line.clk)
            {
                // Clearing the clock also clears the asynchronous clock, so the pair stays in
                // step.
                queues[(int)line.asy].purge();
            }
        }

        /// <summary>
        /// Enables or disables the stream of either output or input data through the program on the specified line
        /// </summary>
        /// <param name="theLine">the line on which to set the enable/disable status</param>
        /// <param name="en">true to enable, false to disable</param>
        public void enableDisable(line theLine, bool en)
        {
            if (theLine != line.di)
            {
                if (en)
                {
                    queues[(int)theLine].enable();
                    if (theLine == line.clk)
                    {
                        queues[(int)line.asy].enable(); // enable asynchronous clock for the litte-used pulseClk function
                    }
                }
                else
                {
                    queues[(int)theLine].disable();
                    if (theLine == line.clk)
                    {
                        queues[(int)line.asy].disable(); // disable asynchronous clock for the litte-used pulseClk function
                    }
                }
            }
            else
            {
                if (en)
                {
                    // This requires a read to have been scheduled first; before that,
                    // diPostprocessing is null.
                    diPostprocessing.enable();
                }
                else
                {
                    diPostprocessing.disable();
                }
            }

        }

        /// <summary>
        /// Schedules an exact number of clock cycles to be written to the clock output
        /// </summary>
        /// <param name="count">number of clock cycles to pulse</param>
        public void pulseClk(int count)
        {
            // Each cycle takes two half-period entries, so count = 3 puts 6 clk entries.
            ebit[] data = new ebit[count * 2];
            for (int i = 0; i < count * 2; i++)
            {
                data[i] = ebit.clk;
            }
            queues[(int)line.clk].put(data);
            // The asynchronous queue gets the data four times, for 4 × count cycles.
            for (int i = 0; i < 4; i++)
            {
                queues[(int)line.asy].put(data);
            }
        }

        /// <summary>
        /// Pulses the reset line an exact number of clock cycles
        /// </summary>
        /// <param name="length">the duration to pulse the reset line</param>
        public void pulseRst(int length)
        {
            // The first and last entries are clk, with length − 1 low entries between them. This
            // needs length ≥ 1, and length 1 gives a single clk entry.
            ebit[] data = new ebit[length + 1];
            data[0] = ebit.clk;
            for (int i = 1; i < data.Length - 1; i++)
            {
                data[i] = ebit.low;
            }
            data[data.Length - 1] = ebit.clk;
            queues[(int)line.rst].put(data);
        }

        /// <summary>
        /// Schedules a finite number of bits to be read in from the digital input coupled with input clock edges
        /// </summary>
        /// <param name="destination">An instance of an object implementing the "Destination" interface: the destination to which the data will be sent</param>
        /// <param name="serialmode">whether to enable SPI mode</param>
        /// <param name="diNum">number of bits to input</param>
        /// <param name="spiDataBitNum">Number of bits that should be sampled for each byte</param>
        /// <param name="spiFrameCheck">Determines if frame errors should be checked for</param>
        /// <param name="spiParity">type of parity to check with SPI bytes</param>
        public void readDiBits(Destination destination, serialMode serialmode, int diNum, int spiDataBitNum, bool spiFrameCheck, parity spiParity)
        {
            // A new destination gets a new Postprocessing before the old destination is closed.
            // Passing the same destination keeps any pending state.
            if (destination != currentDestination)
            {
                diPostprocessing = new Postprocessing(destination, diInputConnector, theGraph, line.di);
                if (currentDestination != null)
                {
                    currentDestination.close();
                }
            }
            currentDestination = destination;
            diPostprocessing.setProperties(serialmode, spiDataBitNum, spiFrameCheck, spiParity);
            diPostprocessing.schedule(diNum);
        }
        
        /// <summary>
        /// Schedules an infinite number of bits to be read in from the digital input coupled with input clock edges
        /// </summary>
        /// <param name="destination">An instance of an object implementing the "Destination" interface: the destination to which the data will be sent</param>
        /// <param name="serialmode">whether to enable SPI mode</param>
        /// <param name="spiDataBitNum">Number of bits that should be sampled for each byte</param>
        /// <param name="spiFrameCheck">Determines if frame errors should be checked for</param>
        /// <param name="spiParity">type of parity to check with SPI bytes</param>
        public void readDiInfinite(Destination destination, serialMode serialmode, int spiDataBitNum, bool spiFrameCheck, parity spiParity)
        {
            if (destination != currentDestination)
            {
                diPostprocessing = new Postprocessing(destination, diInputConnector, theGraph, line.di);
                if (currentDestination != null)
                {
                    currentDestination.close();
                }
            }
            currentDestination = destination;
            diPostprocessing.setProperties(serialmode, spiDataBitNum, spiFrameCheck, spiParity);
            diPostprocessing.scheduleInfinite();
        }
        
        /// <summary>
        /// resets all scheduling queues, ends synchronization tasks, and purges input queue
        /// </summary>
        public void reset()
        {
            if (diPostprocessing != null)
            {
                // The input goes back to DODI framing with 8 bits, frame checking on and no
                // parity.
                diPostprocessing.setProperties(serialMode.DODI, 8, true, parity.None);
                diPostprocessing.purge();
                diPostprocessing.enable();
            }
            foreach (Queue theQueue in queues)
            {
                theQueue.enable();
            }
            theCable.reset();
        }

        /// <summary>
        /// Sends the specified bit to the specified line
        /// </summary>
        /// <param name="theLine">the line to modify</param>
        /// <param name="val">the bit value to send, 0 or 1</param>
        public void sendBit(line theLine, bit val)
        {
            Queue queue = queues[(int)theLine];
            // The 0 or 1 bit is cast directly to ebit, so its value picks the matching ebit value.
            ebit[] data = { (ebit)val };
            queue.put(data);
        }

        /// <summary>
        /// Uses the scheduler to send data bits out on the serial output
        /// </summary>
        /// <param name="source">An instance of an object implementing the "Source" interface: source providing the digital pattern.</param>
        /// <param name="serialmode">whether to enable SPI mode</param>
        /// <param name="doNum">Number of times to repeat source bitstream.</param>
        /// <param name="doGap">Number of bit durations to pause between repetitions</param>
        /// <param name="spiDataBitNum">Number of bits in each SPI data byte frame</param>
        /// <param name="spiParity">Parity type to use in SPI mode</param>
        /// <param name="dataAction">An action to perform on the data between repetitions.
        ///            0: no action,
        ///            1: increment data,
        ///            2: decrement data,
        ///            3: unsigned right shift,
        ///            4: unsigned left shift,
        ///            5: rotate right,
        ///            6: rotate left,
        ///            7: use 16 bit Linear Feedback Shift Register (LFSR) pattern for next repetition (overwrites part of data pattern and ignores except for Length)</param>
        public void sendDo(Source source, serialMode serialmode, int doNum, int doGap, int spiDataBitNum, parity spiParity, action dataAction)
        {
            // The constructor does all the scheduling at once, so no instance is kept.
            new Preprocessing(source, queues[(int)line.ext], doNum, doGap, serialmode, spiDataBitNum, spiParity, dataAction);
        }

        /// <summary>
        /// Calls the cable's getSpecifications function and returns the cable specifications
        /// </summary>
        /// <returns>the SerialSpecifications struct, containing information about the current serial interface</returns>
        public Specifications getSpecifications()
        {
            return theCable.getSpecifications();
        }

        /// <summary>
        /// Sets the cable's configurator frequencies meant to emulate a serial device
        /// </summary>
        /// <param name="domain">this sets the frequency domain</param>
        /// <param name="clkfreq">the synchronous clock frequency in hertz</param>
        /// <param name="asyncfreq">the asynchronous clock frequency in hertz</param>
        public void setFreq(int domain, int clkfreq, int asyncfreq)
        {
            theCable.setFreq(domain, clkfreq, asyncfreq);
        }

        /// <summary>
        /// Sets the configuration number (which specifies IO properties, but keeps frequency configuration)
        /// </summary>
        /// <param name="config">the configuration number that you would like to enable</param>
        public void setSyncConfig(int config)
        {
            theCable.setSyncConfig(config);
        }

        /// <summary>
        /// Gets the Frequency Domains as well as the actual frequency rates for clock and async
        /// </summary>
        /// <returns>the FreqStatus struct, containing information about the clock frequency domains and frequency rates</returns>
        public FreqStatus getFreq()
        {
            return theCable.getFreq();
        }

        /// <summary>
        /// Gets the Configuration Number which specifies only the IO properties, but not frequency
        /// </summary>
        /// <returns>an int indicating the synchronization configuration of a connected bus controler</returns>
        public int getSyncConfig()
        {
            return theCable.getSyncConfig();
        }

        /// <summary>
        /// Schedules an infinite number of clock pulses on the cable to start, the clock does not physically start until an edge other than clk is written or some preprogrammed number of bits have been written on an output
        /// </summary>
        public void startClock()
        {
            queues[(int)line.clk].putInfinite(new ebit[] { ebit.clk, ebit.clk });
            queues[(int)line.asy].putInfinite(new ebit[] { ebit.clk, ebit.clk });
        }

        /// <summary>
        /// Purges both the peiodic and asynchronous clock queue
        /// </summary>
        public void stopClock()
        {
            queues[(int)line.clk].purge();
            queues[(int)line.asy].purge();
        }

        /// <summary>
        /// purges the input queue
        /// </summary>
        public void stopDiInfinite()
        {
            // This requires a read to have been scheduled first; otherwise diPostprocessing is
            // null.
            diPostprocessing.purge();
        }

        /// <summary>
        /// aborts the current read task
        /// </summary>
        public void stopReadTask()
        {
            // After this, the next read always creates a new Postprocessing, even for the same
            // destination.
            diPostprocessing.close();
            diPostprocessing = null;
            currentDestination = null;
        }
    }
}
