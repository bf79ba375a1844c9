using System;
using System.Collections.Generic;

namespace ZalteFen
{
	/// <summary>
	/// Represents a USB interface list item.
	/// </summary>
	/// <remarks>
	/// Interface properties are read from a ZalteFenInterfaceListItem object.
	/// </remarks>

	public class ZalteFenInterfaceListItem
	{
		private List<ZalteFenEndpointListItem> endpointList;

		/// <summary>Interface descriptor.</summary>
		private USBInterfaceDescriptor ifDscr;
		/// <summary>Interface description.</summary>
		private string description = "n.a.";

		/// <summary>Intrface descriptor.</summary>
		/// <value>USB interface descriptor.</value>
		public USBInterfaceDescriptor Descriptor
		{
			get { return ifDscr; }
		}

		/// <summary>Interface description.</summary>
		/// <value>Interface description.</value>
		public string Description
		{
			get { return description; }
		}

		/// <summary>Provides access to the USB endpoints.</summary>
		/// <param name="i">Endpoint index.</param>
		/// <value>USB endpoint.</value>
		public ZalteFenEndpointListItem this[int i]
		{
			get
			{
				if (i < 0 || i >= endpointList.Count) return null;
				return endpointList[i];
			}
		}

		/// <summary>Provides access to the USB endpoints.</summary>
		/// <remarks>
		/// Provides access to the endpoint of the interface as defined by the address and direction parameters.
		/// If direction is set to 0x80 then the endpoint will be the IN endpoint with the given address.
		/// If direction is set to 0x00 then the endpoint will be the OUT endpoint with the given address.
		/// Direction parameter can be one of the following: USBEndpointDirection type values.
		/// </remarks>
		/// <param name="address">Endpoint address.</param>
		/// <param name="dir">USB endpoint direction.</param>
		/// <value>Endpoint at the specified address and direction.</value>
		public ZalteFenEndpointListItem this[byte address, USBEndpointDirection dir]
		{
			get
			{
				for (int i = 0; i < endpointList.Count; i++)
				{
					ZalteFenEndpointListItem item = endpointList[i];

					if ((item.Descriptor.bEndpointAddress & 0x7F) == (address & 0x7F) && item.Direction == dir) return item;
				}
				return null;
			}
		}

		internal ZalteFenInterfaceListItem(USBInterfaceDescriptor ifDscr, IntPtr handle, ushort langId)
		{
			this.ifDscr = ifDscr;

			if (ifDscr.iInterface != 0)
			{
				description = ZalteFenUtils.GetStringDescriptor(handle, ifDscr.iInterface, langId);
			}
			endpointList = new List<ZalteFenEndpointListItem>();
		}

		// Adds an endpoint descriptor to the endpoint list contained by the interface.
		internal ZalteFenEndpointListItem Add(USBEndpointDescriptor epDscr)
		{
			ZalteFenEndpointListItem epInfo = new ZalteFenEndpointListItem(epDscr);

			endpointList.Add(epInfo);

			return epInfo;
		}
	}
}
