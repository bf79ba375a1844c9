/*
 * Collects the times at which the input line must be sampled and passes on what was read at those
 * times. While unlocked, runTo turns the inherited period and timeLeft into evenly spaced sample
 * times. While locked, trigger appends the times it is given instead. getSampleTimes removes and
 * returns the pending times up to an end time. putReadPattern refreshes the graph and forwards the
 * read data bits to any connected bitstream.
 */
using CableInterface.Serial;

namespace Serial {
internal class InputLine:Line {
	
	private InputBitstream theInputBitstream;
	private long[] inputPattern;
		
	internal InputLine (Graph graph, long startTime, line whichLine):base(graph,startTime,whichLine) 
	{
		inputPattern=new long[0];
		
	}
	
	/// <summary>
	/// Builds a new array, so neither input is changed. For example, {1,2} and {3} give {1,2,3}.
	/// </summary>
	private long[] append(long[] in1, long[] in2){
		long[] ret=new long[in1.Length+in2.Length];
		for(int i=0;i < in1.Length;i++){
			ret[i]=in1[i];
		}
		for(int i=0;i < in2.Length;i++){
			ret[i+in1.Length]=in2[i];
		}
		return ret;
	}
	
	internal override void runTo(long time)
	{
		long[] locInputPattern=new long[0];
		if(!locked){
			int numSamples=0;
			long timeLeftOld=timeLeft;
			// timeLeft is the time until the next sample. For example, with period 10, timeLeft 3
			// and a 25-unit step, samples fall at +3, +13, +23, numSamples is 3, and the new timeLeft is
			// 8.
			if(time-currentTime>=timeLeft){
				numSamples=(int)(((time-currentTime)-timeLeft)/period+1);
				timeLeft=period-(((time-currentTime)-timeLeft) % period);	
			}else
				timeLeft-=(time-currentTime);
			locInputPattern=new long[numSamples];
			for(int i=0;i< numSamples;i++){
				// timeLeftOld is used because timeLeft has already been overwritten. With
				// currentTime 100, timeLeftOld 3 and period 10, this gives 103, 113 and 123.
				locInputPattern[i]=(i*period)+currentTime+timeLeftOld;
			}
		}
		// Advances even when locked, so the next unlocked step counts only from here.
		currentTime=time;
		inputPattern=append(inputPattern,locInputPattern);
	}
	
	internal override void trigger(long[] triggertimes)
	{
		if(!locked)
			return;
		// triggertimes must not be empty; its last entry is taken as the current time.
		currentTime=triggertimes[triggertimes.Length-1];
		long[] locInputPattern=(long[])triggertimes.Clone();
		inputPattern=append(inputPattern,locInputPattern);
	}
	
	internal long[] getSampleTimes(long endTime)
	{
		
		// A first pass counts the due times to size both arrays, and a second pass splits them in
		// their original order. For example, {5,12,20} with endTime 12 returns {5,12} and keeps
		// {20}.
		int dueCount=0;
		for(int i=0;i<inputPattern.Length;i++){
			if(inputPattern[i] <= endTime){
				dueCount++;
			}
		}
		long[] retpattern=new long[dueCount];
		long[] remainingpattern= new long[inputPattern.Length-dueCount];
		
		int j=0;
		int k=0;
		for(int i=0;i<inputPattern.Length;i++){
			if(inputPattern[i] <= endTime){
				retpattern[j]=inputPattern[i];
				j++;
			}else{
				remainingpattern[k]=inputPattern[i];
				k++;
			}
		}
		
		inputPattern=remainingpattern;
		
		return retpattern;
		
	}
	
	internal void putReadPattern(outputPair[] readPattern)
	{
		// The graph is refreshed even when no bitstream is connected.
		theGraph.refresh(whichLine,readPattern);
		
		if(theInputBitstream!=null){
			bit[] retbits=processReadPattern(readPattern);
			theInputBitstream.putBits(retbits);
		}
	}
	public void connectInputBitstream(InputBitstream theInputBitstream) {
		this.theInputBitstream=theInputBitstream;
	}
	
	public void disconnectInputBitstream(){
		theInputBitstream=null;
	}
	
	private bit[] processReadPattern(outputPair[] readPattern)
	{
		bit[] ret = new bit[readPattern.Length];
		for(int i=0;i<readPattern.Length;i++){
			ret[i]=readPattern[i].data;
		}
		return ret;	
	}
}}
