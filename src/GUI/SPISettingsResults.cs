/*
 * Groups the clock edge, bit order, data width, parity and frame check choices for a serial link,
 * and reset restores one default set.
 */
using System.Windows.Forms;


namespace GUI
{
    /// <summary>
    /// Structure to SPI settings.
    /// </summary>
    struct SPISettingsResults
    {
        internal CableInterface.Serial.edge   DOedge;
        internal CableInterface.Serial.edge   DIedge;
        internal Serial.bitfirst    DOBitFirst;
        internal Serial.bitfirst    DIBitFirst;
        internal int                dataBitNum;
        internal Serial.parity      dataParity;
        internal bool               FrameCheck;

        /// <summary>
        /// Reset
        /// </summary>
        internal void reset()
        {
            // By default, output and input use opposite clock edges, and the other fields are MSB
            // first, 8 bits, no parity and no frame check.
            DOedge = CableInterface.Serial.edge.rising;
            DIedge = CableInterface.Serial.edge.falling;
            DOBitFirst = Serial.bitfirst.MSB;
            DIBitFirst = Serial.bitfirst.MSB;
            dataBitNum = 8;
            dataParity = Serial.parity.None;
            FrameCheck = false;
        }
    }
}
