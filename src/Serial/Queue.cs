/*
 * Stores the output bits for one line and hands them out through fetch. put fills a finite queue.
 * putInfinite loads a pattern, and fetch replays it in a loop by enqueueing each bit again after
 * taking it. myQueue points at the active queue, and put is ignored while it points at the looping
 * one. lastElement carries the latest level between calls. After each change the graph gets the
 * finite count, or -1 while looping.
 */
using System;
using CableInterface.Serial;
using System.Collections;

namespace Serial {

internal class Queue : OutputBitstream {
	
	Graph theGraph;
	line whichLine;
	
	//Queues
	private System.Collections.Queue myQueue;
	private System.Collections.Queue realQueue;
	private System.Collections.Queue infiniteQueue;
	
	private bit lastElement;
	private bool disabled;
	
	//Accessors
	internal bool Empty{
		get{
			// A disabled queue reports empty, and fetch returns nothing from it.
			if(disabled)
				return true;
			if(realQueue.Count==0 && infiniteQueue.Count ==0)
					return true;
			return false;
		}
	}

	internal Queue (Graph graph, line whichLine)
	{
		theGraph=graph;
		this.whichLine=whichLine;
		realQueue=new System.Collections.Queue();
		infiniteQueue=new System.Collections.Queue();
		myQueue=realQueue;
		lastElement=bit.zero;
	}
	
	internal void put(ebit[] bits)
	{
		if(myQueue == infiniteQueue) //Don't do anything if in infinite mode
			return;
		for(int i=0;i<bits.Length;i++){
			switch(bits[i]){
				case ebit.Noop:
					// Noop repeats the last level.
					myQueue.Enqueue(lastElement);
					break;
				case ebit.Invert:
					lastElement=(bit)(1-(byte)lastElement);
					myQueue.Enqueue(lastElement);
					break;
				default:
					// Any other value is cast to bit by its number and becomes the new level.
					lastElement=(bit)bits[i];
					myQueue.Enqueue(lastElement);
					break;
			}			
		}
		theGraph.refresh(whichLine,myQueue.Count);
		
	}
	
	internal void put(bit[] bits)
	{
		if(myQueue == infiniteQueue) //Don't do anything if in infinite mode
			return;
		for(int i=0;i<bits.Length;i++){
			lastElement=bits[i];
			myQueue.Enqueue(lastElement);
		}
		theGraph.refresh(whichLine,myQueue.Count);
		
	}
	
	internal void putInfinite(ebit[] bits)
	{
		// The new pattern replaces the old one. Bits left in realQueue stay there, but fetch does
		// not reach them while the loop runs.
		infiniteQueue.Clear();
		for(int i=0;i<bits.Length;i++){
			switch(bits[i]){
				case ebit.Noop:
					infiniteQueue.Enqueue(lastElement);
					break;
				case ebit.Invert:
					lastElement=(bit)(1-(byte)lastElement);
					infiniteQueue.Enqueue(lastElement);
					break;
				default:
					lastElement=(bit)bits[i];
					infiniteQueue.Enqueue(lastElement);
					break;	
			}	
		}
		myQueue=infiniteQueue;
		
		theGraph.refresh(whichLine,-1);
	}
	
	internal void putInfinite(bit[] bits)
	{
		infiniteQueue.Clear();
		for(int i=0;i<bits.Length;i++){
			lastElement=bits[i];
			infiniteQueue.Enqueue(lastElement);
		}
		myQueue=infiniteQueue;
		theGraph.refresh(whichLine,-1);
	}
	
	internal void purge()
	{
		realQueue.Clear();
		infiniteQueue.Clear();
		// Purge also resets the carried level to zero and returns to finite mode.
		lastElement=bit.zero;
		myQueue=realQueue;
		theGraph.refresh(whichLine,myQueue.Count);
	}
	
	internal void enable()
	{
		disabled=false;
	}
	
	internal void disable()
	{
		disabled=true;
	}
	
	public bit[] fetch(int num)
	{
		if(disabled)
			return new bit[0];
		
		bit[] ret=new bit[num];
		//fetch bits
		int i=0;
		for(;i<num;i++){
			if(myQueue.Count > 0){
				ret[i]=(bit) myQueue.Dequeue();
				if(myQueue==infiniteQueue){
					// In loop mode each bit taken goes back to the tail, so the pattern {1,0}
					// fetched 5 times yields 1,0,1,0,1.
					myQueue.Enqueue(ret[i]);
				}
			}else{ //no more in current queue
				if (myQueue==infiniteQueue){ // we are out of bits forever
					// An empty loop pattern has nothing to repeat, so fetch switches back and
					// stops early.
					myQueue=realQueue;
					break;
				}else if (myQueue==realQueue){ //switch to infinite queue
					myQueue=infiniteQueue;
					// i-- retries the same slot from the loop queue. If both queues are empty, the
					// next pass switches back and breaks.
					i--;
				}
			}
		}
		
		//send update to graph
		if(myQueue==realQueue){
			theGraph.refresh(whichLine,myQueue.Count);
		}else{
			theGraph.refresh(whichLine,-1);
		}
		
		//shorten the result if fewer bits were fetched
		bit[] fetched=ret;
		// A short read returns only the i bits actually taken.
		if(i<num){
			fetched=new bit[i];
			for(int j=0;j<i;j++)
				fetched[j]=ret[j];
		}

		return fetched;
		
	}
	public int getLength()
	{
		if(myQueue==realQueue)
			return myQueue.Count;
		// -1 means the line is looping without end.
		return -1;
	} 
	
}}
