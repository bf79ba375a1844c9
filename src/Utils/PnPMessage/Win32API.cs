namespace Utils.PnPMessage {
	using System;
    using System.Runtime.InteropServices;

	/// <summary>
	/// Defines the type of a Plug and Play event.
	/// </summary>
	public enum PnPEventType {
		/// <summary>
		/// A device has been conneced.
		/// </summary>
		DeviceArrived,

		/// <summary>
		/// A device has been disconneced.
		/// </summary>
		DeviceRemoved
	}

	/// <summary>
	/// Defines the type of the additional information provided for a Plug and Play event.
	/// </summary>
	public enum PnPEventInformation {
		/// <summary>
		/// The additional information is an interface GUID.
		/// </summary>
		InterfaceGUID,

		/// <summary>
		/// The additional information is a device handle.
		/// </summary>
		DeviceHandle
	}

	/// <summary>
	/// Provides data for the Plug and Play events.
	/// </summary>
	public class PnPEventArgs : EventArgs {
		
		/// <summary>
		/// Represents the type of the occured Plug and Play event.
		/// </summary>
		public readonly PnPEventType eventType;

		/// <summary>
		/// Represents the type of the additional information provided for the occured Plug and Play event.
		/// </summary>
		public readonly PnPEventInformation eventInformation;

		/// <summary>
		/// Represents the interface GUID of the device which is related to the occured event.
		/// </summary>
		/// <remarks>
		/// This parameter is valid only for DeviceArrived and DeviceRemoved events when eventInformation parameter is set to InterfaceGUID.
		/// </remarks>
		public readonly Guid interfaceGuid;

		/// <summary>
		/// Represents the handle of the device which is related to the occured event.
		/// </summary>
		/// <remarks>
		/// This parameter is valid only for DeviceRemoved event when eventInformation parameter is set to DeviceHandle.
		/// </remarks>
		public readonly IntPtr deviceHandle;

		/// <summary>
		/// Creates a new instance of the PnPEventArgs for the specified parameters.
		/// </summary>
		/// <param name="type">Specifies the type of the Plug and Play event.</param>
		/// <param name="info">Spexifies the type of the provided additional information.</param>
		/// <param name="guid">Specifies the GUID of the device related to the Plug and Play event.</param>
		/// <param name="handle">Specifies the handle of the device related to the Plug and Play event.</param>
		public PnPEventArgs(PnPEventType type, PnPEventInformation info, Guid guid, IntPtr handle) {
			eventType = type;
			eventInformation = info;
			interfaceGuid = guid;
			deviceHandle = handle;
		}
	}

    /// <summary>
    /// Constants and entry points of user32 and setupapi used to register for WM_DEVICECHANGE
    /// notifications and to enumerate device interfaces.
    /// </summary>
    internal static class Win32API {
		public const uint DEVICE_NOTIFY_WINDOW_HANDLE		= 0x00000000;
		/// <summary>
		/// Device type values written into dbcc_devicetype or dbch_devicetype and read back from
		/// offset 4 of the broadcast header in MessageForm.
		/// </summary>
		public const uint DBT_DEVTYP_DEVICEINTERFACE		= 0x00000005;
		public const uint DBT_DEVTYP_HANDLE					= 0x00000006;
		/// <summary>
		/// The message the hidden MessageForm watches; its wParam holds one of the DBT_ event codes
		/// below.
		/// </summary>
		public const int WM_DEVICECHANGE					= 0x00000219;
		public const uint DBT_DEVICEARRIVAL					= 0x00008000;
		public const uint DBT_DEVICEREMOVECOMPLETE			= 0x00008004;
		public const int DIGCF_PRESENT						= 0x00000002;
		public const int DIGCF_INTERFACEDEVICE				= 0x00000010;

        #pragma warning disable 1591

		/// <summary>
		/// Two overloads pass either an interface filter or a handle filter; the filter class
		/// decides which kind of notification is registered.
		/// </summary>
		[DllImport ( "user32", SetLastError = true )]
		public static extern IntPtr RegisterDeviceNotification ( IntPtr hRecipient, DEV_BROADCAST_DEVICEINTERFACE NotificationFilter, uint Flags );
		
		[DllImport ( "user32", SetLastError = true )]
		public static extern IntPtr RegisterDeviceNotification ( IntPtr hRecipient, DEV_BROADCAST_HANDLE NotificationFilter, uint Flags );
		
		/// <summary>
		/// Takes the notification handle returned by RegisterDeviceNotification, not a window
		/// handle.
		/// </summary>
		[DllImport ( "user32", SetLastError = true )]
		public static extern int UnregisterDeviceNotification ( IntPtr hRecipient );
		
		/// <summary>
		/// The GUID is passed as a 16-byte array, as produced by Guid.ToByteArray.
		/// </summary>
		[DllImport ( "setupapi", SetLastError = true )]
		public static extern IntPtr SetupDiGetClassDevs ( byte[] ClassGuid, IntPtr Enumerator, IntPtr wndParent, int Flags );
		
		[DllImport ( "setupapi", SetLastError = true )]
		public static extern int SetupDiEnumDeviceInterfaces ( IntPtr DeviceInfoSet, IntPtr DeviceInfoData, byte[] InterfaceClassGuid, int MemberIndex,
			[In, Out] SP_DEVICE_INTERFACE_DATA DeviceInterfaceData );
		
		[DllImport ( "setupapi", SetLastError = true )]
		public static extern int SetupDiGetDeviceInterfaceDetail ( IntPtr DeviceInfoSet, SP_DEVICE_INTERFACE_DATA DeviceInterfaceData, IntPtr DeviceInterfaceDetailData,
			int DeviceInterfaceDetailDataSize, out int RequiredSize, [In, Out] SP_DEVINFO_DATA DeviceInfoData );
		
		[DllImport ( "setupapi", SetLastError = true )]
		public static extern int SetupDiDestroyDeviceInfoList ( IntPtr DeviceInfoSet );

        #pragma warning restore 1591
	}
}
