using System;
using System.Runtime.InteropServices;

namespace FTDI {
    /// <summary>
    /// One node of the D2XX device information list (FT_GetDeviceInfoList). A class, because
    /// FTDICableManager fills it with Marshal.PtrToStructure(IntPtr, object).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
    internal class FT_DEVICE_LIST_INFO_NODE {
        public uint Flags;
        public uint Type;
        public uint ID;
        public uint LocId;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=16)]
        public byte[] SerialNumber = new byte[16];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=64)]
        public byte[] Description = new byte[64];
        public IntPtr ftHandle;

        /// <summary>
        /// Returns the description, or null while the driver has not filled it in yet.
        /// </summary>
        internal string GetDescriptionString() {
            string s = ToString(Description);
            if(s.Length == 0) return null;
            return s;
        }

        internal string GetSerialNumberString() {
            return ToString(SerialNumber);
        }

        /* The bytes up to the terminating zero, one character each. */
        private static string ToString(byte[] bytes) {
            int n = Array.IndexOf(bytes, (byte)0);
            if(n < 0) n = bytes.Length;
            return System.Text.Encoding.ASCII.GetString(bytes, 0, n);
        }
    }
}
