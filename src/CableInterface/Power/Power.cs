namespace CableInterface.Power
{
    public enum PowerLineState
    {
        On,
        Off
    }

    public enum AlertType
    {
        none,
        overcurrent,
        overtemperature
    }

    /// <summary>
    /// A power line of a cable.
    /// </summary>
    public class PowerLine
    {
    }

    /// <summary>
    /// One measured value with its allowed range.
    /// </summary>
    public class MeasurementResult
    {
        public string Name;
        public double Value;
        public double Min;
        public double Max;
    }

    public delegate void PowerChangedDelegate();
    public delegate void MeasurementDoneDelegate(MeasurementResult[] results);
    public delegate void AlertDelegate(AlertType type);

    /// <summary>
    /// The power supply and measurement of a cable.
    /// </summary>
    public interface PowerInterface
    {
        event MeasurementDoneDelegate MeasurementDone;
        event AlertDelegate Alert;
        event PowerChangedDelegate PowerChanged;
        void ClosePowerInterface();
        void SetPower(PowerLineState[] stat);
        PowerLineState[] GetPower();
        PowerLineState[] QueryPower();
        void EnableMeasurement();
        void DisableMeasurement();
        bool isMeasurementCapable();
        bool isPowerLimitCapable();

        /// <returns>the selectable power limits in mA</returns>
        int[] GetPowerLimits();
        void SetPowerLimit(int mA);
        int GetPowerLimit();
        PowerLine[] GetPrimaryPowerLines();
    }
}
