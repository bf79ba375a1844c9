using System;
using System.Threading;
using System.Collections;
using CableInterface.Serial;
using CableInterface.Serial.BitBang;

namespace Serial {

/// <summary>
/// Runs a producer that renders line waveforms in fixed time slices and starts overlapped
/// write/read, and a consumer that waits for that I/O and feeds the sampled data back.
/// </summary>
internal class SerialIOManager {

	public event errorProcDelegate Error;

	private Line[] lines;
	private OutputLine[] outputLines;
	private InputLine diInputLine;
	
	private Graph theGraph;
	private BitBangDevice theCable;
	
	private Thread IOProducerThread;
	private Thread IOConsumerThread;
	
	private LineMask linemask;
	
	/// <summary>
	/// Slice length, in the same time unit as Line periods, where 1e9 units make one second at
	/// setFreq. Its value is 100144000, and the producer's throttle reuses it as 1.00144e6 ticks
	/// (100 ns each), the same 0.100144 s.
	/// </summary>
	private const long SchedulePeriod=100144000;
	
	/// <summary>
	/// Number of slices queued without throttling, so a few slices of lead build up before pacing
	/// begins.
	/// </summary>
	private const int DataQueueLatency=5;
	
	private const int PollingInterval=10;
	
	private System.Collections.Queue DataQueue; 
	
	private bool shuttingdown=false;
	
	internal SerialIOManager (Line[] lines, OutputLine[] outputLines, InputLine diInputLine, BitBangDevice theCable, Graph theGraph)
	{
		this.lines=lines;
		this.outputLines=outputLines;
		this.diInputLine=diInputLine;
		this.theCable=theCable;
		this.theGraph=theGraph;
		
		linemask=theCable.getLineMask();
	
		
		DataQueue=new System.Collections.Queue();
		
		IOProducerThread =new Thread(new ThreadStart(this.IOProducer));
		IOConsumerThread =new Thread(new ThreadStart(this.IOConsumer));
		
		IOProducerThread.Priority=ThreadPriority.Highest;
		IOConsumerThread.Priority=ThreadPriority.Highest;

	}
	
	internal void start()
	{
		IOProducerThread.Start();
		IOConsumerThread.Start();
		
		
	}
	
	/// <summary>
	/// shuttingdown is set first so the abort does not get reported through Error.
	/// </summary>
	internal void shutDown()
	{
		shuttingdown=true;
		IOProducerThread.Abort();
		IOConsumerThread.Abort();
		theCable.close();
		
	}
	
	private void IOConsumer()
	{
		bool queueEmpty;
		dataPack datapack=new dataPack();
		
		// The consumer takes slices in FIFO order, so sample data is applied in the order the
		// slices were written.
		
		try{
		while(true){
			queueEmpty=false;
			lock(DataQueue){
				if (DataQueue.Count>0){
						datapack=(dataPack)DataQueue.Dequeue();
				}else{ 
					queueEmpty=true;
				}
				
			}
			if(queueEmpty){
				Thread.Sleep(PollingInterval);
				continue;
			}
			datapack.ow.WaitForIO();
			datapack.or.WaitForIO();
			// The input timing window starts at the slice start plus the error that output
			// processing reported for that slice.
			CableInterface.Serial.outputPair[][] retpairs=theCable.processInputTiming(datapack.or.getData(),datapack.qip,(datapack.startTime+datapack.error),datapack.endTime);
			diInputLine.putReadPattern(retpairs[0]);
			theGraph.extendTo(datapack.endTime);
		}
		}catch(CableException e){
			if(!shuttingdown && Error != null)
				this.Error(e);
		}
	}
	
	private void IOProducer()
	{
		long startTime=0;
		
		dataPack datapack;
		
		long lasttime=DateTime.Now.Ticks;
		
		int iter=DataQueueLatency;
		
		// Short start-up delay before the first slice is scheduled.
		Thread.Sleep(50);
		
		int j=0;
		
		double multip=1;
		
		try{
		while(true){		
			// All lines must advance to the slice end before getData and getSampleTimes take their
			// contents up to that time.
			foreach(Line line in lines){
				line.runTo(startTime+SchedulePeriod);
			}
			
			datapack=new dataPack();
			datapack.startTime=startTime;
			datapack.endTime=startTime+SchedulePeriod;
			qualifiedOutputPattern[] qop={
					new qualifiedOutputPattern(outputLines[0].getData((startTime+SchedulePeriod)),linemask.CLK),
					new qualifiedOutputPattern(outputLines[1].getData((startTime+SchedulePeriod)),linemask.DO),
					new qualifiedOutputPattern(outputLines[2].getData((startTime+SchedulePeriod)),linemask.RST)
					};
						
			datapack.qop=qop;
			// ASYNC_CLK is not written to the device, but its record is drained the same way.
			outputLines[3].getData(startTime+SchedulePeriod);
			
			qualifiedInputPattern[] qip={new qualifiedInputPattern(diInputLine.getSampleTimes(startTime+SchedulePeriod),linemask.DI)};
		

			datapack.qip=qip;
			
			processedOutputData conf=theCable.processOutputTiming(datapack.qop,startTime,startTime+SchedulePeriod);
			
			datapack.error=conf.error;
			
			// The read asks for as many elements as are written, so each written sample gets one
			// read sample back.
			datapack.ow=theCable.write(conf.data,(uint)conf.baudRate);
			datapack.or=theCable.read(conf.data.Length);
			
			datapack.ow.StartIO();
			datapack.or.StartIO();
			
			lock(DataQueue){
				DataQueue.Enqueue(datapack);
				multip=DataQueue.Count;
			}
			if(iter==0){
				long actdiff=DateTime.Now.Ticks-lasttime;
				// Throttle. Queue depth divided by latency scales the wait. For example, 10 queued
				// slices with latency 5 give 2 × 1.00144e6 ticks; any of that not yet elapsed
				// since the last pass is slept, after dividing the tick difference by 1e4 to get
				// milliseconds.
				multip=multip/DataQueueLatency;
				long adddelay=(long)(1.00144e6*multip);
				if(actdiff<adddelay){
					Thread.Sleep((int) (adddelay-actdiff)/10000);
				}
				lasttime=DateTime.Now.Ticks;
			}else{
				iter--;
			}
			startTime=datapack.endTime;
			j++;

		}}catch(CableException e){
			if(!shuttingdown && Error != null)
				this.Error(e);
		}	
	} 
}
}
