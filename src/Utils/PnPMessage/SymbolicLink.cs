namespace Utils.PnPMessage {
	using System;
	using System.Collections.Generic;
	using System.Runtime.InteropServices;
	using Microsoft.Win32;

	/// <summary>
	/// Finds the symbolic links (device interface paths) of the devices of an interface class,
	/// and reads the registry values of such a device.
	/// </summary>
	public static class SymbolicLink {

		/// <summary>
		/// Lists the symbolic links of the present devices of an interface class.
		/// </summary>
		/// <param name="interfaceGuid">Device interface GUID.</param>
		/// <returns>The symbolic links, which CreateFile can open.</returns>
		public static List<string> GetSymbolicLinks(Guid interfaceGuid) {
			List<string> links = new List<string>();
			byte[] guid = interfaceGuid.ToByteArray();
			IntPtr devInfoSet = Win32API.SetupDiGetClassDevs(guid, IntPtr.Zero, IntPtr.Zero, Win32API.DIGCF_PRESENT | Win32API.DIGCF_INTERFACEDEVICE);

			if(devInfoSet == new IntPtr(-1)) {
				return links;
			}

			try {
				SP_DEVICE_INTERFACE_DATA ifData = new SP_DEVICE_INTERFACE_DATA();
				ifData.cbSize = Marshal.SizeOf(ifData);

				for(int i = 0; Win32API.SetupDiEnumDeviceInterfaces(devInfoSet, IntPtr.Zero, guid, i, ifData) != 0; i++) {
					int size;

					// The first call only returns the size of the detail data.
					Win32API.SetupDiGetDeviceInterfaceDetail(devInfoSet, ifData, IntPtr.Zero, 0, out size, null);
					IntPtr detail = Marshal.AllocHGlobal(size);

					try {
						// cbSize of SP_DEVICE_INTERFACE_DETAIL_DATA_A; the path follows it at offset 4.
						Marshal.WriteInt32(detail, IntPtr.Size == 8 ? 8 : 5);
						if(Win32API.SetupDiGetDeviceInterfaceDetail(devInfoSet, ifData, detail, size, out size, null) != 0) {
							links.Add(Marshal.PtrToStringAnsi(new IntPtr(detail.ToInt64() + 4)));
						}
					}
					finally {
						Marshal.FreeHGlobal(detail);
					}
				}
			}
			finally {
				Win32API.SetupDiDestroyDeviceInfoList(devInfoSet);
			}

			return links;
		}

		/// <summary>
		/// Reads a value of the registry key of a device (HKLM\SYSTEM\CurrentControlSet\Enum\...).
		/// </summary>
		/// <param name="symbolicLink">Symbolic link of the device, such as \\?\usb#vid_xxxx&amp;pid_xxxx#instance#{guid}.</param>
		/// <param name="subKey">Subkey of the device key, such as "Device Parameters"; null for the device key.</param>
		/// <param name="valueName">Name of the value.</param>
		/// <returns>The value, null if it does not exist.</returns>
		public static object GetDeviceRegistryValue(string symbolicLink, string subKey, string valueName) {
			string[] parts = symbolicLink.Split('#');

			if(parts.Length < 3) {
				return null;
			}

			string key = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\" + parts[0].Substring(4) + @"\" + parts[1] + @"\" + parts[2];

			if(subKey != null) {
				key += @"\" + subKey;
			}

			return Registry.GetValue(key, valueName, null);
		}
	}
}
