using System;
using System.Runtime.InteropServices;

namespace Utils.PnPMessage
{
    static class WinAPI
    {
        public const uint DEVICE_NOTIFY_WINDOW_HANDLE = 0x00000000;
        /// <summary>
        /// devicetype DBT_DEVTYP_DEVICEINTERFACE
        /// </summary>
        public const uint DBT_DEVTYP_DEVICEINTERFACE = 0x00000005;
        public const uint DBT_DEVTYP_HANDLE = 0x00000006;  // file system handle

        /// <summary>
        /// device change window message
        /// </summary>
        public const int WM_DEVICECHANGE = 0x0219;

        public const int DBT_DEVICEARRIVAL = 0x8000;
        public const int DBT_DEVICEREMOVECOMPLETE = 0x8004;

        public const int DIGCF_PRESENT = 0x00000002;  // Return only devices that are currently present.
        public const int DIGCF_INTERFACEDEVICE = 0x00000010;  // Return devices that support device interfaces for the specified device interface classes.

        #region method imports

        [DllImport("user32", SetLastError = true) ]
        public static extern IntPtr RegisterDeviceNotification(
            IntPtr hRecipient,  // handle to the window or service
            DevBroadcastDeviceinterface NotificationFilter,   // pointer to the notification filter
            uint Flags  // notification flags
          );

       
        [DllImport("user32", SetLastError = true)]
        public static extern IntPtr RegisterDeviceNotification(
            IntPtr hRecipient,  // handle to the window or service
            DevBroadcastHandle NotificationFilter,   // pointer to the notification filter
            uint Flags  // notification flags
          );


        [DllImport("user32", SetLastError = true)]
        public static extern int UnregisterDeviceNotification(
            IntPtr hRecipient  // handle returned by RegisterDeviceNotification
          );

       
        [DllImport("setupapi", SetLastError = true)]
        public static extern IntPtr SetupDiGetClassDevs(
            byte[] ClassGuid, // pointer to the class GUID
            IntPtr Enumerator,  // pointer to an identifier
            IntPtr wndParent,  // handle to the top-level window that is to be used for any user interface that is related to enumerating the devices
            int Flags   // flags that specify the scope of the device enumeration
        );


        [DllImport("setupapi", SetLastError = true)]
        public static extern int SetupDiEnumDeviceInterfaces(
            IntPtr DeviceInfoSet,// A handle to a device information set
            IntPtr DeviceInfoData, // A pointer to an SP_DEVINFO_DATA structure that specifies a device information element in DeviceInfoSet.
            byte[] InterfaceClassGuid,  // A pointer to a GUID that specifies the device interface class for the requested interface.
            int MemberIndex, // A zero-based index into the list of interfaces in the device information set.
            [In, Out] SpDeviceInterfaceData DeviceInterfaceData  // A pointer to a caller-allocated buffer that contains, on successful return, a completed SP_DEVICE_INTERFACE_DATA structure
        );



        [DllImport("setupapi", SetLastError = true)]
        public static extern int SetupDiGetDeviceInterfaceDetail(
            IntPtr DeviceInfoSet,
            SpDeviceInterfaceData DeviceInterfaceData,
            IntPtr DeviceInterfaceDetailData,  // A pointer to an SP_DEVICE_INTERFACE_DETAIL_DATA structure to receive information about the specified interface.
            int DeviceInterfaceDetailDataSize,  // The size of the DeviceInterfaceDetailData buffer.
            out int RequiredSize,  // A pointer to a variable of type DWORD that receives the required size of the DeviceInterfaceDetailData buffer.
            [In, Out] SpDevinfoData DeviceInfoData  // A pointer to a buffer that receives information about the device that supports the requested interface.
        );


        [DllImport("setupapi", SetLastError = true)]
        public static extern int SetupDiDestroyDeviceInfoList(IntPtr DeviceInfoSet);
        #endregion
    }
}
