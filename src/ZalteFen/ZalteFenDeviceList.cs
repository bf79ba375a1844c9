using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;

using Utils.PnPMessage;
using Utils.AsynchronousIO;
using Overlapped = Utils.AsynchronousIO.OVERLAPPED;
using Win32API = Utils.AsynchronousIO.Win32API;

namespace ZalteFen
{
	/// <summary>Raised when the device list has changed.</summary>
	public delegate void DeviceListChangedDelegate(object sender, EventArgs e);

	/// <summary>
	/// Provides a list of connected ZalteFen Driver devices.
	/// </summary>
	/// <remarks>
	/// Provides properties for accessing individual ZalteFen devices, like vendor
	/// ID, product ID, or the friendly name of a device.
	/// </remarks>
	public class ZalteFenDeviceList
	{
		/// <summary>Event is raised when the device list is changed.</summary>
		public event DeviceListChangedDelegate DeviceListChanged;

		private PnPMessageHandler pnpMsgHandler;

		private Dictionary<string, ZalteFenDeviceListItem> devices = new Dictionary<string, ZalteFenDeviceListItem>();
		private List<ZalteFenDeviceListItem> deviceList = new List<ZalteFenDeviceListItem>();
		private List<Guid> interfaceGuids = new List<Guid>();

		private object lockObject = new object();

		/// <summary>Number of connected devices.</summary>
		/// <value>Number of currently connected ZalteFen devices.</value>
		public int Count
		{
			get
			{
				int retVal;

				lock (lockObject) { retVal = deviceList.Count; }
				return retVal;
			}
		}

		/// <summary>Provides an array of ZalteFenDeviceListItem objects.</summary>
		/// <value>Returns an array of ZalteFenDeviceListItem objects containing all currently connected ZalteFen devices.</value>
		public ZalteFenDeviceListItem[] ConnectedDevices
		{
			get
			{
				ZalteFenDeviceListItem[]	retVal;

				lock (lockObject)
				{
					if (deviceList.Count == 0) { retVal = new ZalteFenDeviceListItem[0]; }
					else
					{
						retVal = deviceList.ToArray();
					}
				}
				return retVal;
			}
		}

		/// <summary>Provides access to ZalteFen devices.</summary>
		/// <remarks>Provides access to ZalteFen devices in the order they were added (connected).</remarks>
		/// <param name="i">Index of the device (0..Count-1).</param>
		/// <value>Returns the device information, null if the index is outside the valid range.</value>
		public ZalteFenDeviceListItem this[int i]
		{
			get
			{
				ZalteFenDeviceListItem retVal;

				lock (lockObject)
				{
					if (i < 0 || i >= deviceList.Count) { retVal = null; }
					else { retVal = deviceList[i]; }
				}
				return retVal;
			}
		}

		/// <summary>Provides access to ZalteFen devices.</summary>
		/// <remarks>Provides access to ZalteFen devices according to a given friendly name.</remarks>
		/// <param name="friendlyName">Friendly name</param>
		/// <value>Returns the device information, null if the device is not found.</value>
		public ZalteFenDeviceListItem this[string friendlyName]
		{
			get
			{
				lock (lockObject)
				{
					for (int i = 0; i < deviceList.Count; i++)
					{
						ZalteFenDeviceListItem listItem = deviceList[i];

						if (listItem.FriendlyName == friendlyName) return listItem;
					}
					return null;
				}
			}
		}

		/// <summary>
		/// Provides access to ZalteFen devices.
		/// </summary>
		/// <param name="VID">Vendor ID</param>
		/// <param name="PID">Product ID</param>
		/// <value>Returns the requested device, null if not found.</value>
		public ZalteFenDeviceListItem this[ushort VID, ushort PID]
		{
			get
			{
				lock (lockObject)
				{
					for (int i = 0; i < deviceList.Count; i++)
					{
						ZalteFenDeviceListItem item = deviceList[i];

						if (item.DeviceDescriptor.idVendor == VID && item.DeviceDescriptor.idProduct == PID) return item;
					}
					return null;
				}
			}
		}

		public ZalteFenDeviceList(PnPMessageHandler pnpMsgHandler)
		{
			this.pnpMsgHandler = pnpMsgHandler;

			if (pnpMsgHandler != null)
			{
				pnpMsgHandler.PnPEvent += new PnPEventDelegate(PnPEventHandler);
			}
		}

		// Adds another device interface GUID. Note that the device interface GUID is not the same as the device setup class GUID.
		public void AddGuid(Guid interfaceGuid, bool register)
		{
			// Check to see if we already have this GUID registered.
			lock (lockObject)
			{
				if (!interfaceGuids.Contains(interfaceGuid))
				{
					// Add the GUID to the GUID list.
					interfaceGuids.Add(interfaceGuid);

					if (pnpMsgHandler != null)
					{
						// Register the GUID for plug and play notification messages.
						if (register)
						{
							pnpMsgHandler.RegisterInterface(interfaceGuid);
						}
					}
				}
			}
		}

		public void Refresh()
		{
			lock (lockObject)
			{
				// Refresh the device list.
				for (int i = 0; i < interfaceGuids.Count; i++)
				{
					RefreshDeviceList(interfaceGuids[i]);
				}
			}
			RaiseDeviceListChangedEvent();
		}

		// Handler for PnP events.
		private void PnPEventHandler(object sender, PnPEventArgs e)
		{
			if (e.eventInformation != PnPEventInformation.InterfaceGUID) return;

			lock (lockObject)
			{
				if (!interfaceGuids.Contains(e.interfaceGuid)) return;

				// Refresh the device list.
				RefreshDeviceList(e.interfaceGuid);
			}
			RaiseDeviceListChangedEvent();
		}

		/// <summary>
		/// Refreshes host USB device list according to the specified GUID.
		/// </summary>
		/// <param name="guid">GUID of devices which are going to be used by the host application.</param>
		private void RefreshDeviceList(Guid guid)
		{
			List<string> removedDevices = new List<string>();
			List<string> addedDevices = new List<string>();
			
			// First remove the non-existent devices.
			string[] symbolicLinks = SymbolicLink.GetSymbolicLinks(guid).ToArray();

			foreach (string deviceLink in devices.Keys)
			{
				// Devices found through another interface GUID are not in this GUID's list.
				if (devices[deviceLink].DriverGuid != guid) continue;

				bool found = false;

				for (int i = 0; i < symbolicLinks.Length; i++)
				{
					if (symbolicLinks[i] == deviceLink)
					{
						found = true;
						break;
					}
				}

				// This device is not in the up-to-date list so remove it from the device list.
				if (!found)
				{
					removedDevices.Add(deviceLink);
				}
			}

			// Insert the newly inserted devices into their collection.
			foreach (string deviceLink in symbolicLinks)
			{
				if (!devices.ContainsKey(deviceLink))
				{
					addedDevices.Add(deviceLink);
				}
			}

			// Remove the removed devices.
			for (int i = 0; i < removedDevices.Count; i++)
			{
				string deviceLink = removedDevices[i];
				ZalteFenDeviceListItem deviceInfo = devices[deviceLink];

				devices.Remove(deviceLink);
				deviceList.Remove(deviceInfo);
			}
			
			// Create Overlapped structures in order to make the USB transfers asynchronous.
			Overlapped			overlapped = new Overlapped();
			ManualResetEvent	completionEvent = new ManualResetEvent(false);
			
			try
			{
				// Insert new devices
				for (int i = 0; i < addedDevices.Count; i++)
				{
					IntPtr handle = new IntPtr(-1);
					string					deviceLink = addedDevices[i];
					int						index = 0;
					int						bytesReturned = 0;
					int						success = 0;

					ZalteFenDeviceListItem deviceInfo = null;
					ZalteFenInterfaceListItem ifInfo = null;
					ushort					langId = 0;

					try
					{
						// Open the USB device to access its USB descriptors.
						handle = Win32API.CreateFile(deviceLink, Win32API.GENERIC_WRITE | Win32API.GENERIC_READ, Win32API.FILE_SHARE_READ | Win32API.FILE_SHARE_WRITE, IntPtr.Zero, Win32API.OPEN_EXISTING, Win32API.FILE_FLAG_OVERLAPPED, IntPtr.Zero);

						if (handle == new IntPtr(-1)) throw new ZalteFenException("Unable to open the USB device.");

						// Retrieve the device descriptor.
						byte[] devDscrBytes = new byte[18];

						// Initialize the Overlapped structure.
						overlapped.Initialize(completionEvent);

						success = Win32API.DeviceIoControl(handle, 0x0022000Cu, IntPtr.Zero, 0, devDscrBytes, devDscrBytes.Length, out bytesReturned, overlapped);

						if (success == 0)
						{
							if (Marshal.GetLastWin32Error() != ZalteFenWinAPI.ERROR_IO_PENDING) throw new ZalteFenException("Unable to query the USB device descriptor.");

							// Wait for the completion.
							completionEvent.WaitOne();

							success = Win32API.GetOverlappedResult(handle, overlapped, out bytesReturned, false);
						}

						if (success == 0 || bytesReturned != devDscrBytes.Length) throw new ZalteFenException("Unable to query the USB device descriptor.");

						// Convert the byte array into a USB device descriptor.
						USBDeviceDescriptor devDscr = new USBDeviceDescriptor(devDscrBytes, 0);

						// Retrieve the configuration descriptor (first 9 bytes which contain the wTotalLength field).
						byte[] confDscrBytes = new byte[USBDescriptorSize.USB_CONFIGURATION_DESCRIPTOR];

						// Initialize the Overlapped structure.
						overlapped.Initialize(completionEvent);

						success = Win32API.DeviceIoControl(handle, 0x00220010u, IntPtr.Zero, 0, confDscrBytes, confDscrBytes.Length, out bytesReturned, overlapped);

						if (success == 0)
						{
							if (Marshal.GetLastWin32Error() != ZalteFenWinAPI.ERROR_IO_PENDING) throw new ZalteFenException("Unable to query the USB configuration descriptor.");

							// Wait for the completion.
							completionEvent.WaitOne();

							success = Win32API.GetOverlappedResult(handle, overlapped, out bytesReturned, false);
						}

						if (success == 0 || bytesReturned != confDscrBytes.Length) throw new ZalteFenException("Unable to query the USB configuration descriptor.");

						// Convert the byte array into a USB configuration descriptor.
						USBConfigurationDescriptor confDscr = new USBConfigurationDescriptor(confDscrBytes, 0);

						// Only devices with exactly one interface are supported.
						if (confDscr.bNumInterfaces != 1) throw new ZalteFenException("Only one interface is supported.");

						// Retrieve the rest of the USB configuration descriptor.
						confDscrBytes = new byte[confDscr.wTotalLength];

						// Initialize the Overlapped structure.
						overlapped.Initialize(completionEvent);

						success = Win32API.DeviceIoControl(handle, 0x00220010u, IntPtr.Zero, 0, confDscrBytes, confDscrBytes.Length, out bytesReturned, overlapped);

						if (success == 0)
						{
							if (Marshal.GetLastWin32Error() != ZalteFenWinAPI.ERROR_IO_PENDING) throw new ZalteFenException("Unable to query the USB configuration descriptor.");

							// Wait for the completion.
							completionEvent.WaitOne();

							success = Win32API.GetOverlappedResult(handle, overlapped, out bytesReturned, false);
						}

						if (success == 0 || bytesReturned != confDscrBytes.Length) throw new ZalteFenException("Unable to query the USB configuration descriptor.");

						// Retrieve the language ID (the first one supported by the device).
						ushort[] languages = ZalteFenUtils.GetLanguageIds(handle);

						if (languages != null && languages.Length > 0) langId = languages[0];

						// Device info initialization.
						deviceInfo = new ZalteFenDeviceListItem(guid, deviceLink, devDscr, confDscr, handle, langId);

						// Iterate through the interface descriptors, and push them to the device info.
						index = USBDescriptorSize.USB_CONFIGURATION_DESCRIPTOR;

						while (index < confDscr.wTotalLength)
						{
							if (index + USBDescriptorSize.USB_INTERFACE_DESCRIPTOR > confDscrBytes.Length)
							{
								throw new ZalteFenException("Invalid USB configuration descriptor length.");
							}

							USBInterfaceDescriptor ifDscr = new USBInterfaceDescriptor(confDscrBytes, index);

							index += USBDescriptorSize.USB_INTERFACE_DESCRIPTOR;

							if (ifDscr.bDescriptorType != (byte)USBDescriptorType.Interface)
							{
								throw new ZalteFenException("Invalid descriptor type. USB interface descriptor is expected.");
							}

							// Push the interface descriptor to the device info.
							ifInfo = deviceInfo.Add(ifDscr, handle, langId);

							for (int j = 0; j < ifDscr.bNumEndpoints; j++)
							{
								if (index + USBDescriptorSize.USB_ENDPOINT_DESCRIPTOR > confDscrBytes.Length)
								{
									throw new ZalteFenException("Invalid USB configuration descriptor length.");
								}

								USBEndpointDescriptor epDscr = new USBEndpointDescriptor(confDscrBytes, index);

								index += USBDescriptorSize.USB_ENDPOINT_DESCRIPTOR;

								if (epDscr.bDescriptorType != (byte)USBDescriptorType.Endpoint)
								{
									throw new ZalteFenException("Invalid descriptor type. USB endpoint descriptor is expected.");
								}
								ifInfo.Add(epDscr);
							}

						}

						// Insert the added device to the collections.
						devices.Add(deviceLink, deviceInfo);
						deviceList.Add(deviceInfo);
					}
					catch (ZalteFenException)
					{
						// A device that cannot be queried or is not supported is left out; the others are still added.
					}
					finally
					{
						if (handle != new IntPtr(-1)) Win32API.CloseHandle(handle);
					}
				}
			}
			finally
			{
				if (completionEvent != null) completionEvent.Close();
				if (overlapped != null) overlapped.Dispose();
			}
		}

		/// <summary>
		/// This method raises DeviceListChanged event.
		/// </summary>
		private void RaiseDeviceListChangedEvent()
		{
			DeviceListChangedDelegate deleg = DeviceListChanged;

			if(deleg != null)
			{
				deleg(this, EventArgs.Empty);
			}
		}
	}
}
