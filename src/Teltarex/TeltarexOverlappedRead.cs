/*
 * Runs a cable read as an overlapped operation: StartIO begins a transfer into the base buffer,
 * and WaitForIO must follow to finish it and record the byte count and timing.
 */
using System;
using ZalteFen;

namespace Teltarex
{
	class TeltarexOverlappedRead : CableInterface.Serial.BitBang.OverlappedRead
	{
		TeltarexCable theCable;
		ZalteFenTransfer rdTransfer;

		public TeltarexOverlappedRead(TeltarexCable theCable, int bytesToRead) : base(bytesToRead)
		{
			this.theCable=theCable;
		}

		override public void  StartIO()
		{
			p_Started=true;
			IOStart=DateTime.Now.Ticks;
			try
			{
				rdTransfer = theCable.BeginReadTransfer(p_buf);				
			}
			catch(Exception e)
			{
				throw new CableInterface.Serial.CableException(e.Message);
			}
		}

		override public void WaitForIO()
		{
			// Repeat calls return at once, so the transfer is waited on only once.
			if(p_Complete)
				return;
			try
			{
				p_BytesTransferred=theCable.WaitForReadTransfer(p_buf, rdTransfer);
			}			
			catch(Exception e)
			{
				throw new CableInterface.Serial.CableException(e.Message);
			}
			p_Complete=true;
			IOEnd=DateTime.Now.Ticks;			
		}

		public override byte[] getData()
		{
			if(p_Complete)
				return p_buf;
			// Until WaitForIO has finished, callers get null instead of a partly filled buffer.
			return null;
		}
	}
}
