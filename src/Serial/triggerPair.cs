/*
 * Pairs a time with an edge value.
 */
using CableInterface.Serial;

namespace Serial{
internal struct triggerPair {
	
	internal long time;
	internal edge data;
	
	internal triggerPair (long newTime, edge newData)
	{
		time=newTime;
		data=newData;
	}
}
}
