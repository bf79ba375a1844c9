/*
 * The state of the bit-bang serial window (SerialGUI).
 */
namespace GUI
{
    /// <summary>
    /// Communication mode of the SerialGUI. The values follow the order of the mode tabs.
    /// </summary>
    internal enum Mode { DODI, USRT };

    /// <summary>
    /// Whether a direction works on the interactive boxes or on a file.
    /// </summary>
    internal enum Interaction { Interactive, UseFile };

    /// <summary>
    /// Whether a transfer is running in a direction.
    /// </summary>
    internal enum ProcessState { Idle, Busy };
}
