/*
 * Describes one pin as a name, the port it belongs to and its bit index within that port; all
 * three are set only from inside the assembly through internal setters.
 */
using System;

namespace DeviceDatabase.BSDL
{
    public class PinData
    {
        /// <summary>
        /// Starts as an empty string rather than null, so a new pin reports an empty name.
        /// </summary>
        private string pinName = "";
        private PortData port;
        private int index;

        internal PinData()
        {            
        }

        /// <summary>
        /// Gets the name of the pin.
        /// </summary>
        public string PinName
        {
            get { return pinName; }
            internal set { pinName = value; }
        }

        /// <summary>
        /// Gets the port data of the pin.
        /// </summary>
        public PortData Port
        {
            get { return port; }
            internal set { port = value; }
        }

        /// <summary>
        /// Gets the bit index of the pin inside the port.
        /// </summary>
        public int Index
        {
            get { return index; }
            internal set { index = value; }
        }
    }
}
