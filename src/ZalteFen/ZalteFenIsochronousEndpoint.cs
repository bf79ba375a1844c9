using System.Runtime.InteropServices;

namespace ZalteFen
{
	/// <summary>
	/// Isochronous USB endpoint
	/// </summary>
	public class ZalteFenIsochronousEndpoint : ZalteFenEndpoint
	{
		/// <summary>
		/// Creates a new isochronous endpoint
		/// </summary>
		/// <param name="usbDevice">USB device for the endpoint</param>
		/// <param name="endpointData">A USB endpoint description</param>
		internal ZalteFenIsochronousEndpoint(ZalteFenDevice usbDevice, ZalteFenEndpointListItem endpointData) : base(usbDevice, endpointData)
		{
		}

		/// <summary>
		/// Begins a transfer
		/// </summary>
		/// <param name="data">Data buffer</param>
		/// <param name="offset">Offset in the buffer</param>
		/// <param name="len">Number of bytes to transfer</param>
		/// <param name="transferData">Transfer handle</param>
		/// <returns>True on succeess, false otherwise.</returns>
		public override bool BeginTransfer(byte[] data, int offset, int len, ZalteFenTransfer transferData)
		{
			// Every transfer on this endpoint type throws instead of returning false, so callers
			// must catch the exception.
			throw new ZalteFenEndpointException("Isochronous endpoints not supported.");
		}

		/// <summary>
		/// Begins a transfer
		/// </summary>
		/// <param name="data">Data buffer</param>
		/// <param name="offset">Offset in the buffer</param>
		/// <param name="len">Number of bytes to transfer</param>
		/// <param name="transferData">Transfer handle</param>
		/// <param name="gcHandle">GCHandle</param>
		/// <returns>True on succeess, false otherwise.</returns>
		public override bool BeginTransfer(byte[] data, int offset, int len, ZalteFenTransfer transferData, GCHandle gcHandle)
		{
			throw new ZalteFenEndpointException("Isochronous endpoints not supported.");
		}
		/// <summary>
		/// Finish a transfer
		/// </summary>
		/// <param name="transferData">Transfer handle</param>
		public override void FinishTransfer(ZalteFenTransfer transferData)
		{
			// Finishing also throws, since no isochronous transfer can have been started.
			throw new ZalteFenEndpointException("Isochronous endpoints not supported.");
		}

	}
}
