namespace CableInterface.Control
{
    /// <summary>
    /// The state of the clock line. Undefined while the control mode is not usable.
    /// </summary>
    public enum CLKState
    {
        Undefined,
        ON,
        OFF
    }

    /// <summary>
    /// The state of the reset line. Undefined while the control mode is not usable.
    /// </summary>
    public enum RSTState
    {
        Undefined,
        ON,
        OFF
    }

    public delegate void ControlChangedDelegate();

    /// <summary>
    /// Direct control of a cable's clock and reset lines.
    /// </summary>
    public interface ControlInterface
    {
        event ControlChangedDelegate ControlChanged;
        void SetCLK(CLKState stat);
        void SetRST(RSTState stat);
        CLKState GetCLK();
        RSTState GetRST();

        /// <param name="freq">the clock frequency in Hz</param>
        void SetCLKFreq(double freq);
        double GetCLKFreq();
    }
}
