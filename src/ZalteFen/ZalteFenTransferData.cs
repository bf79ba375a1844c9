using System;
using System.Runtime.InteropServices;

namespace ZalteFen
{
	/// <summary>
	/// The transfer block of the ZalteFen driver (IOCTL 0x22002F) as a formatted class: the setup
	/// packet, the endpoint address, and the NtStatus and USBDStatus the driver writes back.
	/// Same layout as the unmanaged block of <see cref="ZalteFenTransfer"/>.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal class ZalteFenTransferData
	{
		private byte bmRequestType;
		private byte bRequest;
		private UInt16 wValue;
		private UInt16 wIndex;
		private UInt16 wLength;
		private byte endpointAddress;
		private UInt32 ntStatus;
		private UInt32 usbdStatus;

		public USBTransferDirection SetupPacket_Direction
		{
			set { bmRequestType = (byte)((bmRequestType & 0x7f) | ((byte)value << 7)); }
		}

		public USBRequestType SetupPacket_RequestType
		{
			set { bmRequestType = (byte)((bmRequestType & 0x9f) | (((byte)value & 0x03) << 5)); }
		}

		public Recipient SetupPacket_Recipient
		{
			set { bmRequestType = (byte)((bmRequestType & 0xfc) | ((byte)value & 0x03)); }
		}

		public byte SetupPacket_bRequest
		{
			set { bRequest = value; }
		}

		public UInt16 SetupPacket_wValue
		{
			set { wValue = value; }
		}

		public UInt16 SetupPacket_wIndex
		{
			set { wIndex = value; }
		}

		public UInt16 SetupPacket_wLength
		{
			set { wLength = value; }
		}

		public byte EndpointAddress
		{
			set { endpointAddress = value; }
		}

		/// <summary>Size of the block in bytes.</summary>
		public int Size
		{
			get { return Marshal.SizeOf(this); }
		}
	}

	/// <summary>
	/// In and out buffer of the get/set transfer size requests (IOCTL 0x220030/0x220034).
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public class ZalteFenSetTransferSize
	{
		public UInt32 EndpointAddress;
		public UInt32 TransferSize;
	}
}
