using System;

namespace ZalteFen
{
	/// <summary>
	/// Represents a ZalteFen endpoint list item.
	/// </summary>
	/// <remarks>
	/// Endpoint properties are read from a ZalteFenEndpointListItem object.
	/// </remarks>

	public class ZalteFenEndpointListItem
	{
		/// <summary>Endpoint descriptor.</summary>
		private USBEndpointDescriptor epDscr;

		/// <summary>Endpoint descriptor.</summary>
		/// <value>USB endpoint descriptor.</value>
		public USBEndpointDescriptor Descriptor
		{
			get { return epDscr; }
		}

		/// <summary>Endpoint type.</summary>
		/// <value>Endpoint transfer type.</value>
		public USBEndpointType Type
		{
			get { return (USBEndpointType)(epDscr.bmAttributes & 3); }
		}

		/// <summary>Endpoint direction.</summary>
		/// <value>Endpoint transfer direction.</value>
		public USBEndpointDirection Direction
		{
			get
			{
				if ((epDscr.bEndpointAddress & 0x80) == 0)
				{
					return USBEndpointDirection.OUT;
				}
				else
				{
					return USBEndpointDirection.IN;
				}
			}
		}

		internal ZalteFenEndpointListItem(USBEndpointDescriptor epDscr)
		{
			this.epDscr = epDscr;
		}
	}
}
