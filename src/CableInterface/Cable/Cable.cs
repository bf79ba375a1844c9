using DeviceDatabase;

namespace CableInterface.Cable
{
    /// <summary>
    /// The status of one mode of a cable: Available (free to start), Running, Busy (blocked by
    /// another running mode) or Unavailable (not supported).
    /// </summary>
    public enum CableModeStatus
    {
        Available,
        Unavailable,
        Busy,
        Running
    }

    /// <summary>
    /// The modes of a cable; the values index the array getCableStatus returns.
    /// </summary>
    public enum Mode
    {
        SPI = 0,
        JTAG = 1,
        USRT_Cable1 = 2,
        USRT_Cable2 = 3,
        TeltarexBlock = 4,
        Power = 5,
        Control = 6
    }

    public enum CableType
    {
        STK500_2
    }

    public delegate void ChangedDelegate();

    /// <summary>
    /// A connected cable and the interfaces of its modes.
    /// </summary>
    public interface Cable
    {
        event ChangedDelegate StatusChanged;
        string getDescription();
        string getSerialNumber();

        /// <returns>the status of each mode, indexed by (int)Mode</returns>
        CableModeStatus[] getCableStatus();
        CableInterface.Serial.SerialInterface getSerialInterface();
        CableInterface.JTAG.IJTAG getJtagInterface(JTAGDeviceDatabase devDB);
        CableInterface.Power.PowerInterface getPowerInterface();
        CableInterface.UxRT.UxRTInterface getUxRTInterface();
        CableInterface.Control.ControlInterface getControlInterface();
    }

    /// <summary>
    /// Finds the cables of one kind and reports when they change.
    /// </summary>
    public interface CableManager
    {
        event ChangedDelegate Changed;
        void Init();
        void ShutDown();
        Cable[] GetConnectedCables();
    }
}
