/*
 * Parses a USB endpoint descriptor from a raw byte buffer into read-only fields and renders them
 * as a labelled text block, in the same way as the device descriptor.
 */
using System;
using System.Text;

namespace ZalteFen
{
	public class USBEndpointDescriptor
	{
		public readonly byte bLength;
		public readonly byte bDescriptorType;
		public readonly byte bEndpointAddress;
		public readonly byte bmAttributes;
		public readonly UInt16 wMaxPacketSize;
		public readonly byte bInterval;

		internal USBEndpointDescriptor(byte[] data, int offset)
		{
			// The required length comes from USBDescriptorSize.USB_ENDPOINT_DESCRIPTOR. A buffer
			// too short to hold it from offset onwards is rejected before any read.
			if (offset + USBDescriptorSize.USB_ENDPOINT_DESCRIPTOR > data.Length)
				throw new ArgumentException("Invalid data size.");

			bLength = data[offset++];
			bDescriptorType = data[offset++];
			bEndpointAddress = data[offset++];
			bmAttributes = data[offset++];
			// The packet size is assembled low byte first, so bytes 0x00, 0x02 give 512.
			wMaxPacketSize = (UInt16)(data[offset++] + (data[offset++] << 8));
			bInterval = data[offset++];
		}

		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();

			builder.AppendLine("USB endpoint descriptor:");
			builder.AppendLine("------------------------");

			builder.Append("-bLength         : ");
			builder.Append(bLength);
			builder.AppendLine();

			builder.Append("-bDescriptorType : 0x");
			builder.Append(bDescriptorType.ToString("x2"));
			builder.AppendLine();

			builder.Append("-bEndpointAddress: 0x");
			builder.Append(bEndpointAddress.ToString("x2"));
			builder.AppendLine();

			builder.Append("-bmAttributes    : 0x");
			builder.Append(bmAttributes.ToString("x2"));
			builder.AppendLine();

			// The address and attributes print as hex. The packet size and interval print in
			// decimal.
			builder.Append("-wMaxPacketSize  : ");
			builder.Append(wMaxPacketSize);
			builder.AppendLine();

			builder.Append("-bInterval       : ");
			builder.Append(bInterval);
			builder.AppendLine();

			return builder.ToString();
		}
	}
} 
