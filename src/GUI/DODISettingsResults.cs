/*
 * Groups the clock edge and bit order choices of the MOSI-MISO (DODI) mode, and reset restores the
 * default set.
 */
namespace GUI
{
    /// <summary>
    /// Structure to MOSI-MISO settings.
    /// </summary>
    struct DODISettingsResults
    {
        internal CableInterface.Serial.edge   DOedge;
        internal CableInterface.Serial.edge   DIedge;
        internal Serial.bitfirst    DOBitFirst;
        internal Serial.bitfirst    DIBitFirst;

        /// <summary>
        /// Reset
        /// </summary>
        internal void reset()
        {
            // Data goes out on the leading clock edge and is read on the trailing one, MSB first.
            DOedge = CableInterface.Serial.edge.rising;
            DIedge = CableInterface.Serial.edge.falling;
            DOBitFirst = Serial.bitfirst.MSB;
            DIBitFirst = Serial.bitfirst.MSB;
        }
    }
}
