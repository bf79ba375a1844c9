/*
 * Holds the timing state shared by a signal line. A frequency sets a period in units of which 1e9
 * make one second, timeLeft counts down to the next event, and currentTime marks how far the line
 * has run.
 */
using CableInterface.Serial;

namespace Serial{
internal abstract class Line {
	
	protected Graph theGraph;
	
	protected int freq;
		
	protected line whichLine;
	
	protected long period;
	
	protected long timeLeft;
	
	protected long currentTime;
	
	protected bool locked=false;
		
	internal abstract void runTo(long time);
	
	internal int Freq{
		get{
			return freq;
		}
	}
		
	internal abstract void trigger(long[] triggertimes);
	
	internal Line (Graph graph, long startTime, line whichLine)
	{
		theGraph=graph;
		this.whichLine=whichLine;
		this.currentTime=startTime;
		timeLeft=0;
	}
	
	public void setFreq(int freq)
	{
		this.freq=freq;
		// For example, 20 gives 50000000; a freq of zero throws DivideByZeroException.
		period=1000000000 / this.freq;
		timeLeft=0;
	}
	
	internal void lockLine(){
		locked=true;
		timeLeft=0;
	}
	
	internal void unlockLine(){
		locked=false;
		timeLeft=0;
	}

}
}
