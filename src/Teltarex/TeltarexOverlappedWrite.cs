/*
 * Runs one write to the Teltarex cable in two steps. StartIO begins the transfer and stamps the
 * start time. WaitForIO later blocks on that transfer, stores the byte count and stamps the end
 * time, so StartIO must come first.
 */
using System;
using CableInterface.Serial;
using CableInterface.Serial.BitBang;
using ZalteFen;

namespace Teltarex
{
    class TeltarexOverlappedWrite: OverlappedWrite
    {
        TeltarexCable theCable;

        ZalteFenTransfer wrTransfer;

        public TeltarexOverlappedWrite(TeltarexCable theCable, byte[] data, uint BaudRate)
            :base(data, BaudRate)
        {
            this.theCable = theCable;
        }

        public override void StartIO()
        {
            p_Started = true;
            IOStart = DateTime.Now.Ticks;
            try
            {
                wrTransfer = theCable.BeginWriteTransfer(p_buf);
            }
            catch (Exception e) { throw new CableException(e.Message); }
        }

        public override void WaitForIO()
        {
            // A second call after completion returns at once instead of waiting on the same
            // transfer again.
            if (p_Complete) return;
            try
            {
                p_BytesTransferred = theCable.WaitForWriteTransfer(p_buf, wrTransfer);
            }
            catch (Exception e) { throw new CableException(e.Message); }
            p_Complete = true;
            IOEnd = DateTime.Now.Ticks;
        }


    }
}
