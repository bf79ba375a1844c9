using System;
using CableInterface.Serial;
using System.Collections;

namespace Serial {

/// <summary>
/// Takes sampled input bits and passes them to a destination, limited by a scheduled bit count. In
/// SPI mode each frame is a start bit (zero), data bits, optional parity and a stop bit.
/// </summary>
internal class Postprocessing : InputBitstream{
	
	Destination theDestination;
	Graph theGraph;
	
	/// <summary>
	/// Bits still to deliver; -1 means no limit.
	/// </summary>
	private int diNum;
	private int disabledDiNum;
	
	private serialMode diSerialMode;
	private int spiDataBitNum;
	private parity spiParity;
	private bool spiFrameCheck;	

	private bool disabled;
	
	private line whichLine;

	
	private spiState currentSpiState;
	private int spiBitsLeft;
	private int currentParity;
	
	internal Postprocessing (Destination destination, InputConnector inputLine, Graph graph, line whichLine)
	{
		theGraph=graph;
		theDestination=destination;
		theDestination.open();
		inputLine.connectInputBitstream(this);
		
		this.whichLine=whichLine;
		disabled=false;
		
		currentSpiState=spiState.WAIT_START;
		
	}
	
	internal void purge()
	{
		diNum=0;
		disabledDiNum=0;
		
		theGraph.refresh(whichLine,diNum);
	}
	
	internal void enable()
	{
		if(disabled){
			diNum=disabledDiNum;
			disabled=false;
		}
	}
	
	/// <summary>
	/// Saves the remaining count so enable can restore it. Meanwhile the count is 0.
	/// </summary>
	internal void disable()
	{
		if(!disabled){
			disabledDiNum=diNum;
			diNum=0;
			disabled=true;
		}
	}
	
	internal void schedule(int num)
	{
		if(disabled)
			disabledDiNum+=num;
		else
			diNum+=num;
		theGraph.refresh(whichLine,diNum);
	}
	
	internal void scheduleInfinite()
	{
		if(disabled)
			disabledDiNum=-1;
		else
			diNum=-1;
		theGraph.refresh(whichLine,diNum);
	}
	
	public void putBits(bit[] data)
	{
			
		System.Collections.Queue posBits=new System.Collections.Queue();
		int numBits=data.Length;
		// When a count is set, only that many input bits are looked at. In SPI mode, start, parity
		// and stop bits use up input without lowering the count, so the whole batch is looked at
		// up to the end of the frame that completes the count.
		if(diNum >=0 && diNum < data.Length && diSerialMode!=serialMode.SPI)
			numBits=diNum;
		for(int i=0; i < numBits; i++){
			if(diSerialMode==serialMode.SPI){
				if(diNum==0 && currentSpiState==spiState.WAIT_START)
					break;
				switch(currentSpiState){
					case spiState.WAIT_START:
						if(data[i]==bit.zero){
							// The frame takes spiDataBitNum data bits, since the first one also
							// goes through READING before the counter is checked.
							spiBitsLeft=spiDataBitNum - 1;
							currentSpiState=spiState.READING;
							currentParity=0;
						}
						break;
					case spiState.READING:
						if(diNum != 0)
							posBits.Enqueue(data[i]);
						if (data[i]==bit.one){
							currentParity++;
						}
						if (spiBitsLeft>0){
							spiBitsLeft--;
						}else{						
							if(spiParity != parity.None){
								currentSpiState=spiState.WAIT_PARITY;
							}else{
								currentSpiState=spiState.WAIT_STOP;
							}
						}
						if(diNum > 0){
							diNum--;
						}
						break;
					case spiState.WAIT_PARITY:
						bit expectedParity;
						// Even parity expects the count of ones mod 2. For example, 3 ones gives
						// bit.one.
						if(spiParity==parity.Even){
							expectedParity=(bit) (currentParity % 2);
						}else{
							expectedParity=(bit) ((currentParity + 1) % 2);
						}
						if(data[i] != expectedParity){
							// An error bit is put into the data stream to mark a parity error.
							posBits.Enqueue(bit.error);  //P_ERROR
						}
						currentSpiState=spiState.WAIT_STOP;
						break;
					case spiState.WAIT_STOP:
						// Stop bits are checked only when frame checking is on. A failed check
						// also puts an error bit in the stream.
						if( spiFrameCheck && data[i]!=bit.one){
							posBits.Enqueue(bit.error);  //P_ERROR
						}
						currentSpiState=spiState.WAIT_START;
						break;
				}
			}else{
				posBits.Enqueue(data[i]);
				if(diNum > 0)
					diNum--;
			}
		}
		
		
		bit[] posData=new bit[posBits.Count];
		posBits.CopyTo(posData,0);
		theDestination.putBits(posData);
		
		theGraph.refresh(whichLine,diNum);
		
	}
	
	internal void setProperties(serialMode serialmode, int spiDataBitNum, bool spiFrameCheck, parity spiParity)
	{
		this.diSerialMode=serialmode;
		this.spiDataBitNum=spiDataBitNum;
		this.spiFrameCheck=spiFrameCheck;
		this.spiParity=spiParity;
	}
	
	internal void close()
	{
		theGraph.refresh(whichLine,0);		
		theDestination.close();
	}
	
}}
