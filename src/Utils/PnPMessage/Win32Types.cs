namespace Utils.PnPMessage {
	using System;
	using System.Runtime.InteropServices;

	#pragma warning disable 1591

	/// <summary>
	/// Header common to all WM_DEVICECHANGE broadcast structures.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal class DEV_BROADCAST_HEADER {
		public int dbch_size;
		public uint dbch_devicetype;
		public uint dbch_reserved;
	}

	/// <summary>
	/// Device interface broadcast: notification filter and message data for an interface class.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal class DEV_BROADCAST_DEVICEINTERFACE {
		public int dbcc_size;
		public uint dbcc_devicetype;
		public uint dbcc_reserved;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
		public byte[] dbcc_classguid = new byte[16];
		public short dbcc_name;
	}

	/// <summary>
	/// File handle broadcast: notification filter and message data for an opened device.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal class DEV_BROADCAST_HANDLE {
		public int dbch_size;
		public uint dbch_devicetype;
		public uint dbch_reserved;
		public IntPtr dbch_handle;
		public IntPtr dbch_hdevnotify;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
		public byte[] dbch_eventguid = new byte[16];
		public int dbch_nameoffset;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
		public byte[] dbch_data = new byte[1];
	}

	/// <summary>
	/// A device interface in a device information set.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal class SP_DEVICE_INTERFACE_DATA {
		public int cbSize;
		public Guid InterfaceClassGuid;
		public int Flags;
		public IntPtr Reserved;
	}

	/// <summary>
	/// A device in a device information set.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal class SP_DEVINFO_DATA {
		public int cbSize;
		public Guid ClassGuid;
		public int DevInst;
		public IntPtr Reserved;
	}

	#pragma warning restore 1591
}
