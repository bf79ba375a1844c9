/*
 * Decodes the fixed nine-byte USB configuration descriptor from a byte array at a given offset
 * into read-only fields, reading the bytes in descriptor order.
 */
using System;

namespace ZalteFen
{
	public class USBConfigurationDescriptor
	{
		public readonly byte bLength;
		public readonly byte bDescriptorType;
		public readonly UInt16 wTotalLength;
		public readonly byte bNumInterfaces;
		public readonly byte bConfigurationValue;
		public readonly byte iConfiguration;
		public readonly byte bmAttributes;
		public readonly byte bMaxPower;

		internal USBConfigurationDescriptor(byte[] data, int offset)
		{
			// All nine bytes must fit before any is read. With a 20-byte array, offset 11 passes
			// (11 + 9 = 20) and the last read is index 19; offset 12 throws.
			if (offset + USBDescriptorSize.USB_CONFIGURATION_DESCRIPTOR > data.Length)
				throw new ArgumentException("Invalid data size.");

			bLength = data[offset++];
			bDescriptorType = data[offset++];
			// The field is little-endian, low byte first, so bytes 0x20, 0x00 give 32.
			wTotalLength = (UInt16)(data[offset++] + (data[offset++] << 8));
			bNumInterfaces = data[offset++];
			bConfigurationValue = data[offset++];
			iConfiguration = data[offset++];
			bmAttributes = data[offset++];
			bMaxPower = data[offset];
		}
	}
}
