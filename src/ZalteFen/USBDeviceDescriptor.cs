/*
 * Parses a USB device descriptor from a raw byte buffer into read-only fields and formats them as
 * a labelled text block, one field per line. The fields are set once, in the internal constructor,
 * so instances can only be created inside this assembly and do not change afterwards.
 */
using System;
using System.Text;

namespace ZalteFen
{
	public class USBDeviceDescriptor
	{
		public readonly byte bLength;
		public readonly byte bDescriptorType;
		public readonly UInt16 bcdUSB;
		public readonly byte bDeviceClass;
		public readonly byte bDeviceSubClass;
		public readonly byte bDeviceProtocol;
		public readonly byte bMaxPacketSize0;
		public readonly UInt16 idVendor;
		public readonly UInt16 idProduct;
		public readonly UInt16 bcdDevice;
		public readonly byte iManufacturer;
		public readonly byte iProduct;
		public readonly byte iSerialNumber;
		public readonly byte bNumConfigurations;

		internal USBDeviceDescriptor(byte[] data, int offset)
		{
			// The descriptor takes 18 bytes starting at offset. A buffer that ends earlier is
			// rejected before any field is read, so the reads below cannot run past its end.
			if (offset + 18 > data.Length)
				throw new ArgumentException("Invalid data size.");

			bLength = data[offset++];
			bDescriptorType = data[offset++];
			// Two-byte fields are stored low byte first. C# evaluates the operands left to right,
			// so the first offset++ yields the low byte: bytes 0x00, 0x02 give 0x0200.
			bcdUSB = (UInt16)(data[offset++] + (data[offset++] << 8));
			bDeviceClass = data[offset++];
			bDeviceSubClass = data[offset++];
			bDeviceProtocol = data[offset++];
			bMaxPacketSize0 = data[offset++];
			idVendor = (UInt16)(data[offset++] + (data[offset++] << 8));
			idProduct = (UInt16)(data[offset++] + (data[offset++] << 8));
			bcdDevice = (UInt16)(data[offset++] + (data[offset++] << 8));
			iManufacturer = data[offset++];
			iProduct = data[offset++];
			iSerialNumber = data[offset++];
			// The last field reads offset without advancing it, because nothing follows it in the
			// 18 bytes.
			bNumConfigurations = data[offset];
		}

		/// <summary>
		/// Type, class, protocol, BCD and ID fields print as zero-padded lowercase hex: two digits
		/// for bytes and four for 16-bit values, so idVendor 0x04b4 prints as "0x04b4". Lengths,
		/// packet size, string indices and the configuration count print in decimal.
		/// </summary>
		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();

			builder.AppendLine("USB device descriptor:");
			builder.AppendLine("----------------------");

			builder.Append("-bLength           : ");
			builder.Append(bLength);
			builder.AppendLine();

			builder.Append("-bDescriptorType   : 0x");
			builder.Append(bDescriptorType.ToString("x2"));
			builder.AppendLine();

			builder.Append("-bcdUSB            : 0x");
			builder.Append(bcdUSB.ToString("x4"));
			builder.AppendLine();

			builder.Append("-bDeviceClass      : 0x");
			builder.Append(bDeviceClass.ToString("x2"));
			builder.AppendLine();

			builder.Append("-bDeviceSubClass   : 0x");
			builder.Append(bDeviceSubClass.ToString("x2"));
			builder.AppendLine();

			builder.Append("-bDeviceProtocol   : 0x");
			builder.Append(bDeviceProtocol.ToString("x2"));
			builder.AppendLine();

			builder.Append("-bMaxPacketSize0   : ");
			builder.Append(bMaxPacketSize0);
			builder.AppendLine();

			builder.Append("-idVendor          : 0x");
			builder.Append(idVendor.ToString("x4"));
			builder.AppendLine();

			builder.Append("-idProduct         : 0x");
			builder.Append(idProduct.ToString("x4"));
			builder.AppendLine();

			builder.Append("-bcdDevice         : 0x");
			builder.Append(bcdDevice.ToString("x4"));
			builder.AppendLine();

			builder.Append("-iManufacturer     : ");
			builder.Append(iManufacturer);
			builder.AppendLine();

			builder.Append("-iProduct          : ");
			builder.Append(iProduct);
			builder.AppendLine();

			builder.Append("-iSerialnumber     : ");
			builder.Append(iSerialNumber);
			builder.AppendLine();

			builder.Append("-bNumConfigurations: ");
			builder.Append(bNumConfigurations);
			builder.AppendLine();

			return builder.ToString();
		}
	}
}
