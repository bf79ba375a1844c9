/*
 * Builds the whole output schedule in the constructor. It reads the source's bits once, then
 * queues doNum repetitions of them, each followed by doGap low entries. In DODI mode each
 * repetition goes out as one block; otherwise the bits are framed in chunks of spiDataBitNum with
 * a start bit, optional parity and a stop bit. Between repetitions, dataAction changes the bits
 * for the next pass, with index 0 as the least significant bit.
 */
using CableInterface.Serial;

namespace Serial
{
    internal class Preprocessing
    {
        private const int LFSR_size = 17; // defines the length of the LFSR (Maximum sequence)
        private Source theSource;
        private Queue theQueue;
        /// <summary>
        /// Taps at indices 16 and 13; on each rnd step their XOR becomes the new top bit.
        /// </summary>
        private int[] LFSR_feedback = { (LFSR_size - 1), 13 }; // the bits fed back to build the LSFR bit pattern
        internal Preprocessing(Source source, Queue queue, int doNum, int doGap, serialMode serialmode, int spiDataBitNum, parity spiParity, action dataAction)
        {
            theSource = source;
            theQueue = queue;
            theSource.open();
            bit[] data = theSource.getBits();
            theSource.close();
            int j;
            bit[] LFSR = new bit[LFSR_size];
            for (j = 0; j < System.Math.Min(data.Length, LFSR.Length - 1); j++)
            {
                LFSR[j] = data[j];
            }
            // The LFSR is seeded from at most the first 16 data bits, and its top bit is forced to
            // one so the register never starts all zero.
            LFSR[LFSR.Length - 1] = bit.one;
            for (int i = 0; i < doNum; i++)
            {
                bit carry;
                if (serialmode == serialMode.DODI)
                {
                    theQueue.put(data);
                }
                else
                {
                    for (int l = 0; l < data.Length; l += spiDataBitNum)
                    {
                        int pc = 0;
                        theQueue.put(new bit[] { bit.zero });
                        for (int k = 0; k < spiDataBitNum; k++)
                        {
                            if ((l + k) < data.Length)
                            {
                                carry = data[l + k];
                            }
                            else
                            {
                                // A last chunk shorter than spiDataBitNum is padded by repeating
                                // the final data bit.
                                carry = data[data.Length - 1];
                            }
                            theQueue.put(new bit[] { carry });
                            if (carry == bit.one) pc++;
                        }
                        if (spiParity == parity.Even)
                        {
                            // Even parity makes the count of ones, parity included, even: a frame
                            // with 3 ones gets parity 1, while odd parity gives 0 for the same
                            // frame.
                            theQueue.put(new bit[] { (bit)(byte)((pc) % 2) });
                        }
                        else if (spiParity == parity.Odd)
                        {
                            theQueue.put(new bit[] { (bit)(byte)((pc + 1) % 2) });
                        }
                        // Stop bit; with parity None the frame holds only the start, data and stop
                        // bits.
                        theQueue.put(new bit[] { bit.one });
                    }
                }
                ebit[] gap = new ebit[doGap];
                for (int k = 0; k < doGap; k++)
                {
                    gap[k] = ebit.low;
                }
                theQueue.put(gap);
                switch (dataAction)
                {
                    case action.inc:
                        // Ripple add of one from index 0 upward. Example: 1, 1, 0 becomes 0, 0, 1,
                        // and all ones wraps to all zeros.
                        carry = bit.one;
                        for (j = 0; j < data.Length; j++)
                        {
                            int x, y;
                            x = (byte)data[j];
                            y = (byte)carry;
                            data[j] = (bit)(byte)((x + y) % 2);
                            carry = (bit)(byte)((x + y) / 2);
                        }
                        break;
                    case action.dec:
                        carry = bit.zero;
                        for (j = 0; j < data.Length; j++)
                        {
                            int x, y;
                            x = (byte)data[j];
                            y = (byte)carry;
                            // Adds all ones, which subtracts one. Example: 0, 0, 1 becomes 1, 1,
                            // 0, undoing the increment, and all zeros wraps to all ones.
                            data[j] = (bit)(byte)((x + y + 1) % 2);
                            carry = (bit)(byte)((x + y + 1) / 2);
                        }
                        break;
                    case action.shl:
                        // Here continue moves straight to the next repetition, so empty data is
                        // left as it is.
                        if (data.Length == 0) continue;
                        for (j = data.Length - 1; j > 0; j--)
                        {
                            data[j] = data[j - 1];
                        }
                        // Bits move toward higher indices and a zero enters index 0.
                        data[0] = bit.zero;
                        break;
                    case action.shr:
                        if (data.Length == 0) continue;
                        for (j = 0; j < data.Length - 1; j++)
                        {
                            data[j] = data[j + 1];
                        }
                        // Bits move toward index 0 and a zero enters the top.
                        data[data.Length - 1] = bit.zero;
                        break;
                    case action.rol:
                        if (data.Length == 0) continue;
                        // The top bit wraps around into index 0.
                        carry = data[data.Length - 1];
                        for (j = data.Length - 1; j > 0; j--)
                        {
                            data[j] = data[j - 1];
                        }
                        data[0] = carry;
                        break;
                    case action.ror:
                        if (data.Length == 0) continue;
                        // The bit at index 0 wraps around into the top position.
                        carry = data[0];
                        for (j = 0; j < data.Length - 1; j++)
                        {
                            data[j] = data[j + 1];
                        }
                        data[data.Length - 1] = carry;
                        break;
                    case action.rnd:
                        int n = 0;
                        for (j = 0; j < LFSR_feedback.Length; j++)
                        {
                            if (LFSR[LFSR_feedback[j]] == bit.one)
                            {
                                n++;
                            }
                        }
                        for (j = 0; j < LFSR.Length - 1; j++)
                        {
                            LFSR[j] = LFSR[j + 1];
                        }
                        LFSR[LFSR.Length - 1] = (bit)(byte)(n % 2);
                        // The data is replaced by the low LFSR bits, so its length becomes at most
                        // 16 and never grows again.
                        data = new bit[System.Math.Min(data.Length, LFSR.Length - 1)];
                        for (j = 0; j < data.Length; j++)
                        {
                            data[j] = LFSR[j];
                        }
                        break;
                    default:
                        continue;
                }
            }
        }
    }
}
