using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;
using Utils.AsynchronousIO;
using Utils.PnPMessage;
using Overlapped = Utils.AsynchronousIO.OVERLAPPED;
using Win32API = Utils.AsynchronousIO.Win32API;

namespace ZalteFen
{
	/// <summary>
	/// Represents a ZalteFen device list item.
	/// </summary>
	/// <remarks>
	/// Device properties are read from a ZalteFenDeviceListItem object.
	/// </remarks>
	public class ZalteFenDeviceListItem
	{
		/// <summary>Device interface GUID.</summary>
		private Guid driverGuid;
		/// <summary>Full path of the selected device.</summary>
		private string symbolicLink;
		/// <summary>List of the interfaces supported by the selected device.</summary>
		private List<ZalteFenInterfaceListItem>	interfaceList;
		/// <summary>Device descriptor.</summary>
		private USBDeviceDescriptor devDscr;
		/// <summary>Configuration descriptor.</summary>
		private USBConfigurationDescriptor cfgDscr;

		/// <summary>Manufacturer name.</summary>
		private string manufacturerName = "n.a.";
		/// <summary>Product name.</summary>
		private string productName = "n.a.";
		/// <summary>Serial number.</summary>
		private string serialNumber = "n.a.";
		/// <summary>Description of the configuration.</summary>
		private string configurationDescription = "n.a.";
		/// <summary>Friendly name.</summary>
		private string friendlyName = "n.a.";

		/// <summary>Number of interface alternate settings.</summary>
		private int alternateSettingCount;

		/// <summary>True if the device is remote wakeup capable.</summary>
		private bool isRemoteWakeupCapable;
		/// <summary>True if the device is capable to work in high speed mode.</summary>
		private bool isHighSpeed;
		/// <summary>True if the device is self-powered.</summary>
		private bool isSelfPowered;

		// The DriverGuid property returns the device interface GUID which was used to find the device hardware ID.
		/// <summary>Device interface GUID.</summary>
		/// <value>Device interface GUID.</value>
		public Guid DriverGuid
		{
			get { return driverGuid; }
		}

		/// <summary>Device symbolic link.</summary>
		/// <value>Device symbolic link.</value>
		public string SymbolicLink
		{
			get { return String.Copy(symbolicLink); }
		}

		/// <summary>Device descriptor.</summary>
		/// <value>USB device descriptor.</value>
		public USBDeviceDescriptor DeviceDescriptor
		{
			get { return devDscr; }
		}

		/// <summary>Configuration descriptor.</summary>
		/// <value>Configuration descriptor</value>
		public USBConfigurationDescriptor ConfigurationDescriptor
		{
			get { return cfgDscr; }
		}

		/// <summary>Number of interface alternate settings.</summary>
		/// <value>Number of interface alternate settings.</value>
		public int AlternateSettingCount
		{
			get { return alternateSettingCount; }
		}

		/// <summary>Device manufacturer name.</summary>
		/// <value>Manufacturer name.</value>
		public string ManufacturerName
		{
			get { return manufacturerName; }
		}

		/// <summary>Device product name.</summary>
		/// <value>Product name.</value>
		public string ProductName
		{
			get { return productName; }
		}

		/// <summary>Device serial number.</summary>
		/// <value>Serial number string.</value>
		public string SerialNumber
		{
			get { return serialNumber; }
		}

		/// <summary>Configuration description.</summary>
		/// <value>Configuration description.</value>
		public string ConfigurationDescription
		{
			get { return configurationDescription; }
		}

		/// <summary>Device friendly name.</summary>
		/// <value>Friendly name.</value>
		public string FriendlyName
		{
			get { return friendlyName; }
		}

		/// <summary>True if the device allows remote wakeup.</summary>
		/// <value>True if the device is remote wakeup capable.</value>
		public bool IsRemoteWakeupCapable
		{
			get { return isRemoteWakeupCapable; }
		}

		/// <summary>True if the device is high speed capable.</summary>
		/// <value>True if the device is high speed capable.</value>
		public bool IsHighSpeed
		{
			get { return isHighSpeed; }
		}

		/// <summary>True if the device is self-powered.</summary>
		/// <value>True if the device is self-powered.</value>
		public bool IsSelfPowered
		{
			get { return isSelfPowered; }
		}

		/// <summary>Provides access to the USB interfaces of the device.</summary>
		/// <remarks>Provides access to the USB interfaces of the device with a given alternate setting.</remarks>
		/// <value>Requested USB interface.</value>
		/// <param name="altSetting">Alternate setting.</param>
		public ZalteFenInterfaceListItem this[byte altSetting]
		{
			get
			{
				for (int i = 0; i < interfaceList.Count; i++)
				{
					ZalteFenInterfaceListItem item = interfaceList[i];
					if (item.Descriptor.bAlternateSetting == altSetting) return item;
				}
				return null;
			}
		}

		internal ZalteFenDeviceListItem(Guid driverGuid, string symbolicLink, USBDeviceDescriptor devDscr, USBConfigurationDescriptor cfgDscr, IntPtr handle, ushort langId)
		{
			object	deviceDesc = null;
			int		bytesReturned = 0;
			int		success;
			UInt32	capabilities = 0;

			this.driverGuid		= driverGuid;
			this.symbolicLink	= symbolicLink;
			this.devDscr		= devDscr;
			this.cfgDscr		= cfgDscr;

			// Read string descriptors if available.
			if (devDscr.iManufacturer != 0)
			{
				manufacturerName = ZalteFenUtils.GetStringDescriptor(handle, devDscr.iManufacturer, langId);
			}
			if (devDscr.iProduct != 0)
			{
				productName = ZalteFenUtils.GetStringDescriptor(handle, devDscr.iProduct, langId);
			}
			if (devDscr.iSerialNumber != 0)
			{
				serialNumber = ZalteFenUtils.GetStringDescriptor(handle, devDscr.iSerialNumber, langId);
			}
			if (cfgDscr.iConfiguration != 0)
			{
				configurationDescription = ZalteFenUtils.GetStringDescriptor(handle, cfgDscr.iConfiguration, langId);
			}

			// Try to find a device description in the registry which is the friendly name.
			deviceDesc = Utils.PnPMessage.SymbolicLink.GetDeviceRegistryValue(symbolicLink, null, "DeviceDesc");

			if (deviceDesc != null)
			{
				friendlyName = (string)deviceDesc;
			}

			Overlapped			overlapped = new Overlapped();
			ManualResetEvent	completionEvent = new ManualResetEvent(false);
			
			try
			{
				// Retrieve the USB device capabilities by sending custom-control requets to the device.
				overlapped.Initialize(completionEvent);

				success = Win32API.DeviceIoControl(handle, 0x00220008u, ref capabilities, sizeof(UInt32), ref capabilities, sizeof(UInt32), out bytesReturned, overlapped);

				if (success == 0)
				{
					if (Marshal.GetLastWin32Error() != ZalteFenWinAPI.ERROR_IO_PENDING) throw new ZalteFenException("Unable to query the device capabilities.");

					// Wait the completion of the transfer.
					completionEvent.WaitOne();

					success = Win32API.GetOverlappedResult(handle, overlapped, out bytesReturned, false);
				}

				if (success == 0 || bytesReturned != sizeof(UInt32)) throw new ZalteFenException("Unable to query the device capabilities.");
			}
			finally
			{
				if (completionEvent != null) completionEvent.Close();
				if (overlapped != null) overlapped.Dispose();
			}

			// Parse the device capabilities
			if ((capabilities & 0x01) != 0) isRemoteWakeupCapable = true;
			if ((capabilities & 0x02) != 0) isHighSpeed = true;
			if ((capabilities & 0x04) != 0) isSelfPowered = true;

			interfaceList = new List<ZalteFenInterfaceListItem>();
		}

		// Adds an interface descriptor to the interface contained by the device.
		internal ZalteFenInterfaceListItem Add(USBInterfaceDescriptor ifDscr, IntPtr handle, ushort langId)
		{
			// Create a new ZalteFenInterfaceListItem object.
			ZalteFenInterfaceListItem ifInfo = new ZalteFenInterfaceListItem(ifDscr, handle, langId);

			// Add it to the list of available interfaces.
			interfaceList.Add(ifInfo);

			// Increment number of alternate settings.
			alternateSettingCount += 1;

			// Return the created object.
			return ifInfo;
		}
	}
}
