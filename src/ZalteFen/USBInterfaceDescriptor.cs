/*
 * Decodes the nine-byte USB interface descriptor from a byte array at a given offset into
 * read-only fields, one byte each in descriptor order.
 */
using System;

namespace ZalteFen
{
	public class USBInterfaceDescriptor
	{
		public readonly byte bLength;
		public readonly byte bDescriptorType;
		public readonly byte bInterfaceNumber;
		public readonly byte bAlternateSetting;
		public readonly byte bNumEndpoints;
		public readonly byte bInterfaceClass;
		public readonly byte bInterfaceSubClass;
		public readonly byte bInterfaceProtocol;
		public readonly byte iInterface;

		internal USBInterfaceDescriptor(byte[] data, int offset)
		{
			// Rejects the array unless all nine bytes from offset fit. Offset 0 needs at least
			// nine bytes, so the final read at offset 8 stays in range.
			if (offset + USBDescriptorSize.USB_INTERFACE_DESCRIPTOR > data.Length)
				throw new ArgumentException("Invalid data size.");

			bLength = data[offset++];
			bDescriptorType = data[offset++];
			bInterfaceNumber = data[offset++];
			bAlternateSetting = data[offset++];
			// The count is stored as read; nothing here compares it with the endpoint descriptors
			// that follow.
			bNumEndpoints = data[offset++];
			bInterfaceClass = data[offset++];
			bInterfaceSubClass = data[offset++];
			bInterfaceProtocol = data[offset++];
			iInterface = data[offset];
		}
	}
}
