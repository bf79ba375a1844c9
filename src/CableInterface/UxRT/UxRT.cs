namespace CableInterface.UxRT
{
    /// <summary>
    /// The UART/USRT port of a cable.
    /// </summary>
    public interface UxRTInterface
    {
        /// <summary>
        /// Reserves the USRT (true) or UART (false) mode of the cable.
        /// </summary>
        void getUxRT(bool USRT);
        string getCOMPortName(bool USRT);
        void releaseUxRT();
    }
}
