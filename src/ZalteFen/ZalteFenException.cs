/*
 * Declares four exception types: general, device, endpoint and transfer errors. Each derives
 * directly from ApplicationException and not from ZalteFenException, so catching ZalteFenException
 * does not catch the other three. Each offers the usual empty, message, and
 * message-with-inner-exception constructors.
 */
using System;

namespace ZalteFen
{
    public class ZalteFenException : ApplicationException
    {
        public ZalteFenException()
            : base()
        {
        }
        public ZalteFenException(string message)
            : base(message)
        {
        }
        public ZalteFenException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    };

    /// <summary>
    /// Thrown by the bulk endpoint when a transfer-size query or update fails.
    /// </summary>
    public class ZalteFenDeviceException : ApplicationException
    {
        public ZalteFenDeviceException()
            : base()
        {
        }
        public ZalteFenDeviceException(string message)
            : base(message)
        {
        }
        public ZalteFenDeviceException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    };

    public class ZalteFenEndpointException : ApplicationException
    {
        public ZalteFenEndpointException()
            : base()
        {
        }
        public ZalteFenEndpointException(string message)
            : base(message)
        {
        }
        public ZalteFenEndpointException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    };
    /// <summary>
    /// Thrown for invalid transfer use, such as starting a transfer that is still Pending,
    /// finishing one that has not completed, or pinning a buffer twice.
    /// </summary>
    public class ZalteFenTransferException : ApplicationException
    {
        public ZalteFenTransferException()
            : base()
        {
        }
        public ZalteFenTransferException(string message)
            : base(message)
        {
        }
        public ZalteFenTransferException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    };
}
