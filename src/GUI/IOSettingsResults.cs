/*
 * Groups the buffer sizes, read threshold and timeouts that IOSettingsForm edits. A timeout of
 * zero means the timeout is off.
 */

namespace GUI
{
    /// <summary>
    /// Structure to IO settings.
    /// </summary>
    struct IOSettingsResults
    {
        internal int ReadBuffer;
        internal int WriteBuffer;
        internal int ReadThreshold;
        internal int ReadTimeout;
        internal int WriteTimeout;
    }
}
