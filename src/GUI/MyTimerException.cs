using System;

namespace GUI
{
    /// <summary>
    /// Thrown by MyTimer when the performance counter cannot be used.
    /// </summary>
    public class MyTimerException : Exception
    {
        public MyTimerException(string message)
            : base(message)
        {
        }
    }
}
