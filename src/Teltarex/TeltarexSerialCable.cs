/*
 * Moves data over a clocked serial link through the Teltarex cable. A background thread loops: it
 * takes clock bits from output connector 0 and DO and RST bits from connectors 1 and 2, and packs
 * them into one byte per clock bit. It writes those bytes while reading the same number back, then
 * turns the read bytes into DI bits for the input connector. The selected SyncConfig sets which
 * clock edge each data line follows, and setFreq sets how many bits a pass moves. The config
 * reaches the thread under a lock on this object, and every pass also time-stamps its bits for the
 * graph connector.
 */
using System;
using System.Threading;
using CableInterface.Serial;
using ZalteFen;

namespace Teltarex
{
    internal class TeltarexSerialCable : SerialCable, SerialInterface
    {
        /// <summary>
        /// Each field is one bit of the byte written or read per clock slot; TransferThreadProc ORs
        /// DO and RST into written bytes and tests DI in read bytes.
        /// </summary>
        private LineMask linemask = new LineMask(0x20, 0x08, 0x10, 0x04);  // Clock = DTR = DO; Data out = RTS = RST; Data in = CTS = DI;

        /// <summary>
        /// Caps curmyfreq, so one block pass moves at most 256 clock bits and 256 bytes each way.
        /// </summary>
        const int MaxWrite = 128;

        public event SerialCableClosedDelegate SerialCableClosed;

        public event errorProcDelegate Error;
        private TeltarexCable theCable;
        private OutputConnector[] outputconnectors;
        private InputConnector[] inputconnectors;
        private GraphConnector graphconnector;
        /// <summary>
        /// Indexes 1 and 2 hold the last DO and RST bit sent; that level is repeated in every slot
        /// that gets no new bit and carries over to the next pass.
        /// </summary>
        private bit[] lastvalues;
        /// <summary>
        /// Edge and time of the final clock bit of the previous pass; a first DI bit for that same
        /// edge in the next pass is stamped with lastCLKtime.
        /// </summary>
        private edge lastCLKedge;
        private long lastCLKtime;
        private SyncConfig currentconfig;
        private FreqDomain currentfreqdomain;
        /// <summary>
        /// Clock rate from setFreq; it sets both the bits per pass and the graph's half-period
        /// step, and the range check keeps it at least 1, so that step never divides by zero.
        /// </summary>
        private int currentfreq;
        private Specifications specs;



        /// <summary>
        /// Created in the constructor and run by start; a Thread can be started only once, so a
        /// second start call throws.
        /// </summary>
        private Thread TransferThread;

        public TeltarexSerialCable(TeltarexCable theCable)
        {
            this.theCable = theCable;

            outputconnectors = new OutputConnector[4];
            lastvalues = new bit[3];
            graphconnector = new GraphConnector();

            outputconnectors[0] = new OutputConnector();
            outputconnectors[1] = new OutputConnector();
            outputconnectors[2] = new OutputConnector();
            outputconnectors[3] = new OutputConnector();

            lastvalues[0] = bit.zero;
            lastvalues[1] = bit.zero;
            lastvalues[2] = bit.zero;
            lastCLKedge = edge.rising;

            inputconnectors = new InputConnector[1];
            inputconnectors[0] = new InputConnector();

            specs = new Specifications();
            //One standard domain
            specs.domains = new FreqDomain[1];
            specs.domains[0] = new FreqDomain();
            specs.domains[0].low = 1;
            specs.domains[0].high = 1000;
            specs.domains[0].name = "Low frequency";

            //And 8 standard configs
            specs.domains[0].configs = new SyncConfig[8];
            // Slot 0 is the clock, always both; slot 1 is DO, slot 2 is RST and slot 4 is DI, and
            // slot 3 keeps the enum default. The eight configs cover every rising and falling mix:
            // DO is falling in odd indexes, RST in 2, 3, 6 and 7, and DI in 4 to 7.
            specs.domains[0].configs[0] = new SyncConfig();
            specs.domains[0].configs[0].lines = new edge[5];
            specs.domains[0].configs[0].lines[0] = edge.both;
            specs.domains[0].configs[0].lines[1] = edge.rising;
            specs.domains[0].configs[0].lines[2] = edge.rising;
            specs.domains[0].configs[0].lines[4] = edge.rising;

            specs.domains[0].configs[1] = new SyncConfig();
            specs.domains[0].configs[1].lines = new edge[5];
            specs.domains[0].configs[1].lines[0] = edge.both;
            specs.domains[0].configs[1].lines[1] = edge.falling;
            specs.domains[0].configs[1].lines[2] = edge.rising;
            specs.domains[0].configs[1].lines[4] = edge.rising;

            specs.domains[0].configs[2] = new SyncConfig();
            specs.domains[0].configs[2].lines = new edge[5];
            specs.domains[0].configs[2].lines[0] = edge.both;
            specs.domains[0].configs[2].lines[1] = edge.rising;
            specs.domains[0].configs[2].lines[2] = edge.falling;
            specs.domains[0].configs[2].lines[4] = edge.rising;

            specs.domains[0].configs[3] = new SyncConfig();
            specs.domains[0].configs[3].lines = new edge[5];
            specs.domains[0].configs[3].lines[0] = edge.both;
            specs.domains[0].configs[3].lines[1] = edge.falling;
            specs.domains[0].configs[3].lines[2] = edge.falling;
            specs.domains[0].configs[3].lines[4] = edge.rising;

            specs.domains[0].configs[4] = new SyncConfig();
            specs.domains[0].configs[4].lines = new edge[5];
            specs.domains[0].configs[4].lines[0] = edge.both;
            specs.domains[0].configs[4].lines[1] = edge.rising;
            specs.domains[0].configs[4].lines[2] = edge.rising;
            specs.domains[0].configs[4].lines[4] = edge.falling;

            specs.domains[0].configs[5] = new SyncConfig();
            specs.domains[0].configs[5].lines = new edge[5];
            specs.domains[0].configs[5].lines[0] = edge.both;
            specs.domains[0].configs[5].lines[1] = edge.falling;
            specs.domains[0].configs[5].lines[2] = edge.rising;
            specs.domains[0].configs[5].lines[4] = edge.falling;

            specs.domains[0].configs[6] = new SyncConfig();
            specs.domains[0].configs[6].lines = new edge[5];
            specs.domains[0].configs[6].lines[0] = edge.both;
            specs.domains[0].configs[6].lines[1] = edge.rising;
            specs.domains[0].configs[6].lines[2] = edge.falling;
            specs.domains[0].configs[6].lines[4] = edge.falling;

            specs.domains[0].configs[7] = new SyncConfig();
            specs.domains[0].configs[7].lines = new edge[5];
            specs.domains[0].configs[7].lines[0] = edge.both;
            specs.domains[0].configs[7].lines[1] = edge.falling;
            specs.domains[0].configs[7].lines[2] = edge.falling;
            specs.domains[0].configs[7].lines[4] = edge.falling;

            // Must follow the specs setup, since both calls inside reset read specs; it leaves
            // domain 0, rate 10 and config 0 selected before the thread can start.
            reset(); //to standard config.


            TransferThread = new Thread(new ThreadStart(TransferThreadProc));
        }

        void OnError(Exception ex)
        {
            if (Error != null) Error(ex);
        }

        public Specifications getSpecifications()
        {
            return specs;
        }

        /// <summary>
        /// The range check uses clkfreq only: with domain 0, a value of 0 or 1001 throws
        /// CableException. The domain and rate are stored before the cable call, so a cable failure
        /// goes to Error while the stored rate has already changed.
        /// </summary>
        public void setFreq(int domain, int clkfreq, int asyncfreq)
        {
            if (clkfreq < specs.domains[domain].low || clkfreq > specs.domains[domain].high)
            {
                throw (new CableException("Frequency outside given domain!"));
            }
            currentfreqdomain = specs.domains[domain];
            currentfreq = clkfreq;
            try
            {
                theCable.setCLKFreq(clkfreq);
            }
            catch (Exception e) { OnError(e); }
        }

        /// <summary>
        /// The config is picked from the currently selected domain, so setFreq must have run first;
        /// an index outside 0 to 7 throws. The lock is the one TransferThreadProc holds while it
        /// copies the config and runs its cable transfers, so a change waits for a running
        /// transfer.
        /// </summary>
        public void setSyncConfig(int config)
        {
            lock (this)
            {
                currentconfig = currentfreqdomain.configs[config];
            }
        }

        public OutputConnector[] getOutputConnectors()
        {
            return outputconnectors;
        }

        public InputConnector[] getInputConnectors()
        {
            return inputconnectors;
        }


        public GraphConnector getGraphConnector()
        {
            return graphconnector;
        }

        /// <summary>
        /// The thread is aborted before serial is disabled and the closed event is raised; the
        /// resulting ThreadAbortException is caught and dropped in TransferThreadProc.
        /// </summary>
        public void close()
        {
            TransferThread.Abort();
            theCable.DisableSerial();
            SerialCableClosed();
        }

        public void start()
        {
            TransferThread.Start();
        }

        public SerialInterfaceType getSerialInterfaceType()
        {
            return SerialInterfaceType.SERIAL;
        }

        /// <summary>
        /// setFreq must run before setSyncConfig, which reads currentfreqdomain.
        /// </summary>
        public void reset()
        {
            setFreq(0, 10, 10);
            setSyncConfig(0);
        }



        /// <summary>
        /// Matches the current domain by reference and reports currentfreq as both the clock and
        /// the async rate; it returns null only if that domain is not in specs.domains.
        /// </summary>
        public FreqStatus getFreq()
        {
            for (int i = 0; i < specs.domains.Length; i++)
            {
                if (specs.domains[i] == currentfreqdomain) return new FreqStatus(i, currentfreq, currentfreq);
            }
            return null;
        }

        /// <summary>
        /// Finds the current config by reference within the current domain and returns -1 when it
        /// is not there.
        /// </summary>
        public int getSyncConfig()
        {
            for (int i = 0; i < currentfreqdomain.configs.Length; i++)
            {
                if (currentconfig == currentfreqdomain.configs[i]) return i;
            }
            return -1;
        }

        /// <summary>
        /// Each pass moves a single clock bit, a block of up to curmyfreq * 2 clock bits, or
        /// nothing, then graphs what moved. Any exception other than ThreadAbortException is passed
        /// to Error and ends the loop.
        /// </summary>
        private void TransferThreadProc()
        {
            try
            {
                // Graph time in units where one second is 1,000,000,000, matching both the
                // half-period step below and the 100,000,000 added per 100 ms sleep.
                long curtime = 0;
                
                while (true)
                {
                    SyncConfig config;
                    int clkLength = outputconnectors[0].getLength(); // before the config, so clocks put after setSyncConfig get the new one
                    lock (this)
                    {
                        config = currentconfig; // Make a local copy here for thread safety
                    }
                    bit[] BufDO = new bit[0];
                    bit[] BufRST = new bit[0];
                    bit[] BufDI = new bit[0];
                    bit[] BufCLK = new bit[0];
                    // All eight built-in configs set slot 0 to both, so with them this branch runs
                    // on every pass.
                    if (config.lines[0] != edge.continuous)
                    { //Zero lines must always be continuous
                        //We have a clock that we have to resolve
                        int numbits = 0;
                        // Half of one tenth of the rate, rounded up and capped at 128: rate 10
                        // gives ceil(0.5) = 1, so two clock bits a pass, and rate 1000 gives 50,
                        // so 100 bits.
                        int curmyfreq = (int)Math.Min(Math.Ceiling(((double)currentfreq) / 2.0 / 10.0), MaxWrite);
                        // A length of 0 matches neither inner branch and leaves numbits at 0, so
                        // the pass idles in the sleep below.
                        if (clkLength != -1)
                        {
                            //We have some bits
                            if (clkLength == 1)
                            { //Only one bit
                                BufCLK = outputconnectors[0].fetch(1);
                                //detect sync state
                                edge clkedge = edge.continuous;
                                // A clock bit of one counts as a falling edge and zero as a rising
                                // edge; the DO, RST and DI slots of the config are compared with
                                // this edge.
                                if(BufCLK[0]==bit.one) {clkedge = edge.falling;}
                                if(BufCLK[0]==bit.zero) {clkedge = edge.rising;}
                                // DO and RST take a new bit only on their configured edge and only
                                // if one is queued; otherwise bitDO and bitRST repeat lastvalues.
                                if(config.lines[1]==clkedge && outputconnectors[1].getLength() > 0) {BufDO = outputconnectors[1].fetch(1);};
                                if(config.lines[2]==clkedge && outputconnectors[2].getLength() > 0) {BufRST = outputconnectors[2].fetch(1);};
                                bit bitDO = lastvalues[1];
                                if(BufDO.Length > 0) {bitDO = BufDO[0]; lastvalues[1] = bitDO;};
                                bit bitRST = lastvalues[2];
                                if(BufRST.Length > 0) {bitRST = BufRST[0]; lastvalues[2] = bitRST;};
                                byte[] bcmd = new byte[1];
                                byte[] brcd = new byte[1];
                                if(bitDO == bit.one) {bcmd[0] |= linemask.DO;}
                                if(bitRST == bit.one) {bcmd[0] |= linemask.RST;}
                                // Do read and write transfers simultaneously for speed!
                                ZalteFenTransfer wr, rd;
                                // Holding the lock over both the begin and wait calls keeps
                                // setSyncConfig from running while this pair is in flight.
                                lock (this)
                                {
                                    wr = theCable.BeginWriteTransfer(bcmd);
                                    rd = theCable.BeginReadTransfer(brcd);  // Careful about the order of these calls to prevent the rd buffer from being read before the wr one is written
                                    theCable.WaitForWriteTransfer(bcmd, wr);
                                    theCable.WaitForReadTransfer(brcd, rd);
                                }

                                bit bitDI;
                                if ((brcd[0] & linemask.DI) == linemask.DI) bitDI = bit.one;
                                else bitDI = bit.zero;
                                // DI is read on every single-bit step but reported only when the
                                // clock bit is DI's edge.
                                if (config.lines[4] == clkedge)
                                {
                                    BufDI = new bit[1];
                                    BufDI[0] = bitDI;
                                    inputconnectors[0].putBits(BufDI);
                                };
                                // A numbits of 0 sends this pass to the 100 ms sleep, so
                                // single-bit steps run at most about ten times a second.
                                numbits = 0;
                            }
                            else
                                if (clkLength > 1)
                                { //Only use MODI!
                                    // Takes at most curmyfreq * 2 of the queued bits: 5 queued at
                                    // rate 10 gives 2, and 5 queued at rate 1000 gives 5.
                                    numbits = Math.Min(clkLength, curmyfreq * 2);
                                    //Subtract the half-unknown stuff
                                    BufCLK = outputconnectors[0].fetch(Math.Min(numbits, clkLength));
                                }
                        }
                        else
                        { //Unknown length, nothing to subtract, yay! :-)
                            // With an unknown length the full block is requested; at rate 10 that
                            // is 2 clock bits.
                            numbits = curmyfreq * 2;
                            BufCLK = outputconnectors[0].fetch(numbits);
                        }
                        if (numbits > 0)
                        {
                            // One byte per clock bit; each byte carries the DO and RST levels for
                            // that slot, and readBuffer, filled by the paired read, has the same
                            // length.
                            byte[] buffer = new byte[numbits];
                            byte[] readBuffer = new byte[numbits];

                            int i = 0;
                            int j = 0;
                            //Fetch data
                            BufDO = outputconnectors[1].fetch(numbits / 2);
                            // DO gets numbits / 2 bits, one for every two clock bits, so each data
                            // bit spans a rising and a falling clock bit.
                            if (BufDO.Length > 0)
                            {
                                //DO
                                if (BufCLK[0] == bit.one && config.lines[1] == edge.rising)
                                {
                                    // When the first clock bit is not DO's edge, slot 0 repeats
                                    // the previous DO level and new bits start at slot 1, one
                                    // clock bit later.
                                    j = 1;
                                    if (lastvalues[1] == bit.one) buffer[0] |= linemask.DO;
                                }
                                if (BufCLK[0] == bit.zero && config.lines[1] == edge.falling)
                                {
                                    j = 1;
                                    if (lastvalues[1] == bit.one) buffer[0] |= linemask.DO;
                                }
                                i = 0;
                                // Each DO bit fills two slots, and writes past the end are
                                // skipped: with numbits 4, j starting at 1 and bits one then zero,
                                // slots 1 and 2 are set, slot 3 stays clear and slot 4 is dropped.
                                while (i < BufDO.Length)
                                {
                                    if (j < buffer.Length && BufDO[i] == bit.one)
                                        buffer[j] |= linemask.DO;
                                    if (j + 1 < buffer.Length && BufDO[i] == bit.one)
                                        buffer[j + 1] |= linemask.DO;
                                    i++;
                                    j += 2;
                                }
                                lastvalues[1] = BufDO[BufDO.Length - 1];
                            }
                            // Slots not reached by fetched bits keep the held DO level; when no
                            // bits were fetched, that is every slot.
                            while (j < buffer.Length) { if (lastvalues[1] == bit.one) buffer[j] |= linemask.DO; j++; }

                            //Reset fetched status for DO

                            i = 0;
                            j = 0;
                            // RST is packed the same way as DO, using linemask.RST and
                            // lastvalues[2], with j reset so that it starts at slot 0 again.
                            BufRST = outputconnectors[2].fetch(numbits / 2);
                            if (BufRST.Length > 0)
                            {
                                if (BufCLK[0] == bit.one && config.lines[2] == edge.rising)
                                {
                                    j = 1;
                                    if (lastvalues[2] == bit.one) buffer[0] |= linemask.RST;
                                }
                                if (BufCLK[0] == bit.zero && config.lines[2] == edge.falling)
                                {
                                    j = 1;
                                    if (lastvalues[2] == bit.one) buffer[0] |= linemask.RST;
                                }
                                i = 0;
                                while (i < BufRST.Length)
                                {
                                    if (j < buffer.Length && BufRST[i] == bit.one)
                                        buffer[j] |= linemask.RST;
                                    if (j + 1 < buffer.Length && BufRST[i] == bit.one)
                                        buffer[j + 1] |= linemask.RST;
                                    i++;
                                    j += 2;
                                }
                                lastvalues[2] = BufRST[BufRST.Length - 1];
                            }
                            while (j < buffer.Length) { if (lastvalues[2] == bit.one) buffer[j] |= linemask.RST; j++; }
                            //Write data
                            if (buffer.Length > 0)
                            {
                                ZalteFenTransfer wr, rd;
                                lock (this)
                                {
                                    wr = theCable.BeginWriteTransfer(buffer);
                                    rd = theCable.BeginReadTransfer(readBuffer);  // Careful about the order of these calls to prevent the rd buffer from being read before the wr one is written
                                    theCable.WaitForWriteTransfer(buffer, wr);
                                    theCable.WaitForReadTransfer(readBuffer, rd);
                                }
                            }

                            //step 2: DI
                            j = 0;
                            // DI reads start at slot 1 when the first clock bit is DI's own edge,
                            // otherwise at slot 0, and then take every second slot.
                            if (BufCLK[0] == bit.one && config.lines[4] == edge.falling) j = 1;
                            if (BufCLK[0] == bit.zero && config.lines[4] == edge.rising) j = 1;
                            // (length - j + 1) / 2 counts those slots: length 4 gives 2 for j of 0
                            // or 1, and length 5 with j of 0 gives 3.
                            BufDI = new bit[(readBuffer.Length - j + 1) / 2];
                            int cnt = 0;
                            while (j < readBuffer.Length)
                            {
                                if ((readBuffer[j] & linemask.DI) == linemask.DI)
                                    BufDI[cnt] = bit.one;
                                else BufDI[cnt] = bit.zero;
                                cnt++;
                                j += 2;

                            }
                            inputconnectors[0].putBits(BufDI);
                        }
                        else
                        {
                            // Nothing was clocked as a block, so the graph time advances by the
                            // 100 ms slept.
                            Thread.Sleep(100);
                            //System time passes
                            curtime += 100000000;
                        }
                        outputPair[][] towrite = new outputPair[5][];
                        towrite[0] = new outputPair[BufCLK.Length];
                        towrite[1] = new outputPair[BufDO.Length];
                        towrite[4] = new outputPair[BufDI.Length];
                        towrite[2] = new outputPair[BufRST.Length];
                        towrite[3] = new outputPair[BufCLK.Length * 2];

                        int clkPos = 0;
                        int doPos = 0;
                        int rstPos = 0;
                        int diPos = 0;
                        long pulseTime = curtime;

                        // A first DI bit whose edge matches the last clock edge of the previous
                        // pass is stamped with that clock bit's time instead of a new one.
                        if (diPos < BufDI.Length && config.lines[4] == lastCLKedge)
                        {
                            towrite[4][diPos].data = BufDI[diPos];
                            towrite[4][diPos].time = lastCLKtime;
                            diPos++;
                        }


                        // Walks the clock bits in order and hands DO, DI and RST bits, one each,
                        // to the clock bits whose edge matches their slot, stamped with that clock
                        // bit's time.
                        for (clkPos = 0; clkPos < BufCLK.Length; clkPos++)
                        {

                            towrite[0][clkPos].data = BufCLK[clkPos];
                            towrite[0][clkPos].time = pulseTime;


                            edge clockedge = edge.continuous;
                            if (BufCLK[clkPos] == bit.one) clockedge = edge.falling;
                            if (BufCLK[clkPos] == bit.zero) clockedge = edge.rising;
                            if (doPos < BufDO.Length && config.lines[1] == clockedge)
                            {
                                towrite[1][doPos].data = BufDO[doPos];
                                towrite[1][doPos].time = pulseTime;
                                doPos++;
                            }
                            if (diPos < BufDI.Length && config.lines[4] == clockedge)
                            {
                                towrite[4][diPos].data = BufDI[diPos];
                                towrite[4][diPos].time = pulseTime;
                                diPos++;
                            }
                            if (rstPos < BufRST.Length && config.lines[2] == clockedge)
                            {
                                towrite[2][rstPos].data = BufRST[rstPos];
                                towrite[2][rstPos].time = pulseTime;
                                rstPos++;
                            }
                            lastCLKedge = clockedge;
                            lastCLKtime = pulseTime;
                            // Half a clock period in graph units: rate 10 gives 50,000,000 and
                            // rate 1000 gives 500,000.
                            pulseTime += 1000000000 / (currentfreq * 2);
                        }
                        graphconnector.refresh(line.clk, towrite[0]);
                        graphconnector.refresh(line.ext, towrite[1]);
                        graphconnector.refresh(line.di, towrite[4]);
                        graphconnector.refresh(line.rst, towrite[2]);
                        // The next pass starts its stamps where this one ended, so the graph's
                        // time runs on without gaps.
                        curtime = pulseTime;
                        graphconnector.extendTo(curtime);
                    }
                     
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception e) { OnError(e); }
        }
    }
}
