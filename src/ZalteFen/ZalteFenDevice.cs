using System;
using System.Collections.Generic;
using Utils.AsynchronousIO;
using Utils.PnPMessage;
using Win32API = Utils.AsynchronousIO.Win32API;

namespace ZalteFen
{
	/// <summary>Raised when the opened device has been removed from the system.</summary>
	public delegate void ZalteFenDeviceRemovedDelegate(object sender, EventArgs e);

	/// <summary>
	/// An opened ZalteFen device with its control endpoint and the endpoints of interface 0.
	/// </summary>
	public class ZalteFenDevice
	{
		/// <summary>Event is raised when the device is removed.</summary>
		public event ZalteFenDeviceRemovedDelegate DeviceRemoved;

		private IntPtr deviceHandle = new IntPtr(-1);
		private IntPtr notificationHandle = IntPtr.Zero;
		private PnPMessageHandler pnpMsgHandler;
		private bool isRemoved;

		private ZalteFenControlEndpoint controlEndpoint;
		private List<ZalteFenEndpoint> endpoints = new List<ZalteFenEndpoint>();

		/// <summary>Handle of the opened device.</summary>
		public IntPtr DeviceHandle
		{
			get { return deviceHandle; }
		}

		/// <summary>True once the device has been removed.</summary>
		public bool IsRemoved
		{
			get { return isRemoved; }
		}

		/// <summary>The default control endpoint (EP0).</summary>
		public ZalteFenControlEndpoint ControlEndpoint
		{
			get { return controlEndpoint; }
		}

		/// <summary>Provides access to the endpoints of the device.</summary>
		/// <param name="address">Endpoint address (the direction bit is ignored).</param>
		/// <param name="dir">USB endpoint direction.</param>
		/// <value>The endpoint, null if the device has no such endpoint.</value>
		public ZalteFenEndpoint this[byte address, USBEndpointDirection dir]
		{
			get
			{
				for (int i = 0; i < endpoints.Count; i++)
				{
					ZalteFenEndpoint ep = endpoints[i];

					if ((ep.Descriptor.bEndpointAddress & 0x7F) == (address & 0x7F) && ep.Direction == dir) return ep;
				}
				return null;
			}
		}

		/// <summary>Opens the device of a list item and registers for its removal.</summary>
		public ZalteFenDevice(ZalteFenDeviceListItem listItem, PnPMessageHandler pnpMsgHandler)
		{
			deviceHandle = Win32API.CreateFile(listItem.SymbolicLink, Win32API.GENERIC_WRITE | Win32API.GENERIC_READ, Win32API.FILE_SHARE_READ | Win32API.FILE_SHARE_WRITE, IntPtr.Zero, Win32API.OPEN_EXISTING, Win32API.FILE_FLAG_OVERLAPPED, IntPtr.Zero);

			if (deviceHandle == new IntPtr(-1)) throw new ZalteFenDeviceException("Unable to open the USB device.");

			// EP0 has no descriptor of its own: make one from the device descriptor.
			byte[] ep0Dscr = new byte[] { (byte)USBDescriptorSize.USB_ENDPOINT_DESCRIPTOR, (byte)USBDescriptorType.Endpoint, 0, (byte)USBEndpointType.Control, listItem.DeviceDescriptor.bMaxPacketSize0, 0, 0 };
			controlEndpoint = new ZalteFenControlEndpoint(this, new ZalteFenEndpointListItem(new USBEndpointDescriptor(ep0Dscr, 0)));

			ZalteFenInterfaceListItem ifItem = listItem[0];

			for (int i = 0; ifItem != null && ifItem[i] != null; i++)
			{
				if (ifItem[i].Type == USBEndpointType.Isochronous) endpoints.Add(new ZalteFenIsochronousEndpoint(this, ifItem[i]));
				else endpoints.Add(new ZalteFenBulkEndpoint(this, ifItem[i]));
			}

			if (pnpMsgHandler != null)
			{
				this.pnpMsgHandler = pnpMsgHandler;
				pnpMsgHandler.PnPEvent += new PnPEventDelegate(PnPEventHandler);
				notificationHandle = pnpMsgHandler.RegisterDevice(deviceHandle);
			}
		}

		/// <summary>Aborts the pending transfers, stops the removal notification and closes the device.</summary>
		public void Close()
		{
			if (pnpMsgHandler != null)
			{
				pnpMsgHandler.PnPEvent -= new PnPEventDelegate(PnPEventHandler);
				PnPMessageHandler.Unregister(notificationHandle);
				notificationHandle = IntPtr.Zero;
				pnpMsgHandler = null;
			}

			if (deviceHandle != new IntPtr(-1))
			{
				AbortAndFinishPendingTransfers();
				Win32API.CloseHandle(deviceHandle);
				deviceHandle = new IntPtr(-1);
			}
		}

		// Handler for PnP events: the removal of this device.
		private void PnPEventHandler(object sender, PnPEventArgs e)
		{
			if (e.eventType != PnPEventType.DeviceRemoved || e.eventInformation != PnPEventInformation.DeviceHandle || e.deviceHandle != deviceHandle) return;

			// The message form has already unregistered the notification.
			notificationHandle = IntPtr.Zero;
			isRemoved = true;
			AbortAndFinishPendingTransfers();

			ZalteFenDeviceRemovedDelegate deleg = DeviceRemoved;

			if (deleg != null)
			{
				deleg(this, EventArgs.Empty);
			}
		}

		private void AbortAndFinishPendingTransfers()
		{
			controlEndpoint.AbortAndFinishPendingTransfers(deviceHandle);
			for (int i = 0; i < endpoints.Count; i++)
			{
				endpoints[i].AbortAndFinishPendingTransfers(deviceHandle);
			}
		}
	}
}
